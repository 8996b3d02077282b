/*
 * Shows the per-valve statistics of one program run on one water-fertilizer device, identified by
 * the device id and program id passed to the constructor. When the page appears, GetProgramRecords
 * fetches the record from the API client and copies each valve entry into a model list. It then
 * binds that list to the list view on the main thread. A status of -2 ends the session and returns
 * to the root page.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Statistic
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DRANOROProgramRecordPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Zero means records must be fetched on the next appearance; it is set to 1 after a load
        /// and reset to 0 when the page disappears, so each return to the page fetches again.
        /// </summary>
        private volatile int m_dataLoad;

        /// <summary>
        /// Set after the first pop so repeated back taps call PopAsync only once.
        /// </summary>
        private bool m_disposed;

        private int m_deviceId;

        private string m_programId;

        private List<DRANOROProgramStatisticModel> m_modelDataList = new List<DRANOROProgramStatisticModel>();

        public DRANOROProgramRecordPage(int devId, string programId)
        {
            InitializeComponent();
            this.m_deviceId = devId;
            this.m_programId = programId;
        }


        public bool IsDataReUpdate { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Also reloads when IsDataReUpdate was set to true, even if data is already loaded.
            if(m_dataLoad == 0 || this.IsDataReUpdate)
            {
                await GetProgramRecords();
                m_dataLoad = 1;
                this.IsDataReUpdate = false;
            }
        }

        protected override void OnDisappearing()
		{
			base.OnDisappearing();
			this.m_dataLoad = 0;
		}

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        public async Task GetProgramRecords()
        {
            try
            {
                // Cleared before each request so repeated loads do not append duplicate rows.
                m_modelDataList.Clear();
                var result = await ApiClient.GetInstance().GetWaterFertilizerProgramRecordsAsync(m_deviceId, m_programId);
                // Status 0 is success, -2 is an expired login, and any other status shows the
                // server's message as a toast.
                if (result.Status == 0)
                {
                    var record = result.Result;
                    if(record != null)
                    {
                        if(record.ValveStatistics != null)
                        {
                            DRANOROProgramStatisticModel model;
                            foreach (var variable in record.ValveStatistics)
                            {
                                model = new DRANOROProgramStatisticModel
                                {
                                    Name = variable.Name,
                                    StartTime = variable.StartTime,
                                    EndTime = variable.EndTime,
                                    Span = variable.Span,
                                    Flow = variable.Flow
                                };
                                m_modelDataList.Add(model);
                            }
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // The same list instance is assigned again, so it is set to null first
                            // to make the list view rebind and show the new rows.
                            lv_statistic.ItemsSource = null;
                            lv_statistic.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else
                {
                    if (result.Status == -2)
                    {
                        await this.DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                        // Marks the user as logged out before returning to the root page.
                        Common.CommonCache.GetInstance().Islogin = false;
                        await this.Navigation.PopToRootAsync();
                        return;
                    }
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, including a failed request, is reported as a weak or broken
                // network.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        
    }
}
