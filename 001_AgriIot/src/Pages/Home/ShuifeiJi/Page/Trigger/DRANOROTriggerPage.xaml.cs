/*
 * Shows the water-fertilizer triggers of one device, fetched through the API client, and opens
 * detail or add pages from them. Each API record is turned into a display model with a readable
 * condition string, while the raw record is kept by Id so a tapped row can be mapped back to it.
 * Loading runs on appearing only when the load flag is clear or a reload was requested, and
 * disappearing clears the flag again. The page passes itself to the info and add pages it opens.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANOROTriggerPage : ContentPage,IDataUpdatable
    {
        private int m_deviceId = 0;
        /// <summary>
        /// 0 means the next OnAppearing must fetch; set to 1 once a fetch has finished.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Makes the back button pop the page at most once.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Raw records keyed by Id; TryAdd keeps the first record when Ids repeat.
        /// </summary>
        private Dictionary<string, DRANOROTrigger> m_triggerDataDict = new Dictionary<string, DRANOROTrigger>();
        private List<DRANOROTriggerModel> m_modelDataList = new List<DRANOROTriggerModel>();
        public DRANOROTriggerPage(int devId)
        {
            InitializeComponent();
            m_deviceId = devId;
        }
        /// <summary>
        /// When true, the next OnAppearing reloads even if the load flag is already set; it is
        /// cleared after that load.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0|| IsDataReUpdate)
            {
                await GetTriggers();
                // Set after the await, so the flag marks a finished fetch; GetTriggers catches its
                // own exceptions, so this also runs after a failed fetch.
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clearing the flag makes every return to this page, such as coming back from a pushed
            // page, fetch again.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and flag together keep rapid repeated taps from popping more than once.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        public async Task GetTriggers()
        {
            try
            {
                // Both collections are emptied before the request, so after a failure or a
                // non-zero status they stay empty.
                m_modelDataList.Clear();
                m_triggerDataDict.Clear();
                var result = await AgriIot.Api.ApiClient.GetInstance().GetWaterFertilizerTriggersAsync(m_deviceId);
                if (result.Status == 0)
                {
                    var models = result.Result;
                    if(models.Length > 0)
                    {
                        for (int i = 0; i < models.Length; i++)
                        {
                            var item = models[i];
                            var model = new DRANOROTriggerModel()
                            {
                                DRANORO_DeviceId = m_deviceId,
                                Id = item.Id,
                                Name = item.Name,
                                DeviceCode = item.DeviceCode,
                                PointName = item.PointName,
                                PointRegister = item.PointRegister,
                                DeviceName = item.DeviceName,
                                Cdtn = item.Cdtn, 
                                ParamA=item.ParamA,
                                ParamB=item.ParamB,
                                AlarmLevel=item.AlarmLevel,
                                Status=item.Status,
                            };
                            // "F" uses the culture's default precision, for example 12.5 becomes
                            // "12.50".
                            var str1 = string.Format("{0:F}", item.ParamA);
                            var str2 = string.Format("{0:F}", item.ParamB);
                            if (ComConstants.DRANORO_Alarm_dictValues.TryGetValue(item.Cdtn,out var cdtn))
                            {
                                var cdtnStr = cdtn.Name;
                                // Every "A" and "B" character in the template is replaced, so a
                                // template "A<x<B" with 1 and 2 gives "1.00<x<2.00"; if Cdtn has
                                // no entry, StrCdtn is left unset.
                                cdtnStr = cdtnStr.Replace("A", str1).Replace("B", str2);
                                model.StrCdtn = cdtnStr;
                            }

                            m_modelDataList.Add(model);
                            m_triggerDataDict.TryAdd(item.Id, item);
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // The same list instance is rebound, so nulling first makes the list
                            // view take the new contents.
                            lv_trigger.ItemsSource = null;
                            lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                    else
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lv_trigger.ItemsSource = null;
                        });
                    }
                }
                else if (result.Status == -2)
                {
                    // Status -2 clears the login flag after the alert and returns to the root
                    // page.
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception from the request or from building models ends here with a single
                // short message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var model = (e.SelectedItem as DRANOROTriggerModel);
            if (model != null)
            {
                if (m_triggerDataDict.TryGetValue(model.Id, out var item))
                {
                    // The detail page gets the raw API record, not the display model.
                    this.Navigation.PushAsync(new DRANOROTriggerInfoPage(m_deviceId, item, this));
                }
            }
            // Clearing the selection lets the same row be tapped again; this re-raises
            // ItemSelected with null, which the null check above ignores.
            lv_trigger.SelectedItem = null;
        }
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new AddDRANOROTriggerPage(m_deviceId, this));
        }
    }
}
