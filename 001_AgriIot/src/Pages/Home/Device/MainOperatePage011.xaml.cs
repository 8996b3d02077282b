/*
 * Shows a device's points in a list and keeps their values current from pushed "Digital" messages.
 * Each time the page appears, the points are fetched again and the dictionary and list are
 * rebuilt, then the message subscription is renewed. Both hold the same point objects, so pushed
 * values edit the bound items directly. Tapping a switch sends the opposite value to the server.
 * The shown code changes the point's value only when a message arrives, not on the tap.
 */
using AgriIot.DataLogic;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestControlPage : ContentPage
    {
        private bool m_disposed = false;
        private int m_deviceId;

        /// <summary>
        /// Keyed by point Id so pushed messages can find their point. Its values are the same
        /// objects given to the list.
        /// </summary>
        private Dictionary<long,PointDataModel> m_pointTionary = new Dictionary<long, PointDataModel>();
        public TestControlPage(int id)
        {
            InitializeComponent();
            m_deviceId = id;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            PointInit();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Rapid repeated taps pop the page and unsubscribe only once.
                if (m_disposed == false)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void Switch_Tapped(object sender, EventArgs e)
        {
            if (sender is AbsoluteLayout layout && layout.BindingContext is PointDataModel point)
            {
                // A true BooleanValue sends "0" and a false one sends "1".
                var ret = await Api.ApiClient.GetInstance().SetPointValueAsync(point.Id, point.BooleanValue ? "0" : "1");
                if (ret.Status != 0)
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert(ret.Msg);
                }
            }
        }

        private void LvwPoints_ItemSelected(object sender,SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is PointDataModel point)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name, point.Unit));
            }
            // Clearing the selection lets the same row be tapped again, since ItemSelected fires
            // only when the selection changes.
            lvwPoints.SelectedItem = null;
        }

        private async void PointInit()
        {
            var ret = await Api.ApiClient.GetInstance().GetDevicePointsAsync(m_deviceId);
            // On failure the list keeps its earlier contents, but the subscription below is still
            // renewed.
            if (ret.Status == 0 && ret.Result != null)
            {
                // OnAppearing runs again after returning from the history page, so old entries are
                // dropped first. A repeated Id keeps the last point.
                m_pointTionary.Clear();
                foreach (var point in ret.Result)
                {
                    m_pointTionary[point.Id] = new PointDataModel { Id = point.Id, Name = point.Name, SignalType = point.SignalType, DataType = point.DataType, RwMode = point.RwMode, Value = point.Value, Unit = point.Unit, UpdateTime = point.UpdateTime };
                }
                lvwPoints.ItemsSource = new List<PointDataModel>(m_pointTionary.Values);
            }

            //开关状态推送
            MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
            // The preceding Unsubscribe stops each reappearance from adding a second handler.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (s, model) =>
            {
                // Updates are moved to the main thread because the bound items are edited.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    if (m_pointTionary.TryGetValue(model.PointId, out var point))
                    {
                        point.Value = model.Value.ToString();
                        point.UpdateTime = model.Time;
                    }
                });
            });
        }
    }
}
