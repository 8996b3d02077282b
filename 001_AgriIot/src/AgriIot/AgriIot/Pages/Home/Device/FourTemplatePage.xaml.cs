/*
 * Shows a list of devices of one type, built from point readings returned by the API for the given
 * type id and grouped four at a time, so each row carries one device's details plus up to four
 * values and units. The first appearance loads the data, guarded by a volatile flag. Tapping a row
 * pushes a detail page and clears the selection. The back button pops the page at most once, under
 * a lock.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FourTemplatePage : ContentPage
    {
        /// <summary>
        /// Set after the back button pops the page, so further taps do not pop again.
        /// </summary>
        private bool m_disposed;
        private readonly int m_typeId;
        /// <summary>
        /// Keyed by device id, so TryAdd keeps the first group for an id and drops any later group
        /// with the same id.
        /// </summary>
        private readonly ConcurrentDictionary<int, FourDeviceTypeList> m_dictionary = new ConcurrentDictionary<int, FourDeviceTypeList>();
        /// <summary>
        /// Set after the first request returns, whether or not it succeeded, because
        /// RequestDeviceTypeData catches its own exceptions; after that, later appearances never
        /// reload.
        /// </summary>
        private int m_dataLoad;
        public FourTemplatePage(string name, int typeId)
        {
            InitializeComponent();
            m_typeId = typeId;
            lblTitle.Text = name;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is written only after the await, so an appearance while the first request
            // is still running starts another request.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData(m_typeId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }
        private async Task RequestDeviceTypeData(int DeviceTypeId)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetDevicePoints(DeviceTypeId);
                if (result.Status == 0 && result.Result != null)
                {
                    var array = result.Result;
                    m_dictionary.Clear();
                    // Steps by four: each row takes device fields from array[i] and the second to
                    // fourth values from i+1 to i+3 when present. With 10 points, rows start at 0,
                    // 4 and 8, and the last row gets only Value2.
                    for (var i = 0; i < array.Length; i+=4)
                    {
                        var item = array[i];
                        var obj = new FourDeviceTypeList
                        {
                            Id = item.DeviceId,
                            Name = item.DeviceName,
                            DeviceType = item.DeviceType,
                            ComCode = item.DeviceCode,
                            SignalType = item.SignalType,
                            DevImage = $"dt{item.DeviceTypeId}.png",
                            TypeId = item.DeviceTypeId,
                            Value = item.Value,
                            Status = item.DeviceStatus,
                            Unit = item.Unit,
                            PointId = item.Id,
                            PointName = item.Name,
                            UpdateTime = item.UpdateTime,
                            Power = item.DevicePower,
                            Signal = item.DeviceSignal
                        };
                        if (i + 1 < array.Length)
                        {
                            var one = array[i + 1];
                            obj.Unit2 = one.Unit;
                            obj.Value2 = one.Value;
                        }
                        if (i + 2 < array.Length)
                        {
                            var two = array[i + 2];
                            obj.Unit3 = two.Unit;
                            obj.Value3 = two.Value;
                        }
                        if (i + 3 < array.Length)
                        {
                            var three = array[i + 3];
                            obj.Unit4 = three.Unit;
                            obj.Value4 = three.Value;
                        }
                        // OrderNo is the index of the group's first point (0, 4, 8, …), used below
                        // to restore API order because dictionary values have no defined order.
                        obj.OrderNo = i;
                        m_dictionary.TryAdd(obj.Id, obj);
                    }
                    lvwPoints.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                    // The indicator is hidden only when the status is 0 and a result is present.
                    indicator.IsRunning = false;
                    indicator.IsVisible = false;
                }
            }
            catch (Exception)
            {
                // Any exception from the request or from building the rows ends in this short
                // network warning.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        private void LvwDevices_Tapped(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is FourDeviceTypeList item)
            {
                var page = new DeviceInfoPage(item.Name, item.Id, item.TypeId, item.IsOnline);
                Navigation.PushAsync(page);
            }
            // Clearing the selection lets the same row be tapped again.
            lvwPoints.SelectedItem = null;
        }
    }
}
