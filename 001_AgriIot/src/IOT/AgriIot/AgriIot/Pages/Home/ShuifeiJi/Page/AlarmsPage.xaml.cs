/*
 * Shows a device's alarm records for a date range. When the page appears, and when the query
 * button is pressed, it reads the two date pickers and formats them as yyyy-MM-dd. It sends them
 * to the API and binds the returned alarms to a list view. An empty result shows a no-data label
 * instead of the list. The back button pops the page at most once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using AgriIot.Api.Models;
using AgriIot.Api;
using AgriIot.Serve;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsPage : ContentPage
    {
        int m_deviceId;
        private bool m_disposed;

        public AlarmsPage(int devId)
        {
			InitializeComponent();
            m_deviceId = devId;
            
            this.dpEndDate.Date = DateTime.Now;
            this.dpStartDate.Date = DateTime.Now.AddDays(-7); // 7天前开始
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs each time the page is shown, so coming back to it reloads using whatever
            // dates the pickers hold.
            await UpdateAlarmData(this.dpStartDate.Date.ToString("yyyy-MM-dd"), this.dpEndDate.Date.ToString("yyyy-MM-dd"));
        }
        async Task UpdateAlarmData(string start, string end)
        {
            try
            {
                List<AlarmDataModel> datas = new List<AlarmDataModel>();
                // 服务器查询
					ArrayResult<DRANOROAlarm> result = await Api.ApiClient.GetInstance().GetWaterFertilizerAlarmsDataAsync(m_deviceId, start, end);
					if (result.Status == 0)
					{
						datas = new List<AlarmDataModel>();
						if (result.Result != null)
						{
							foreach (var item in result.Result)
							{
								// Convert.ToDateTime parses the server's time string and reformats
								// it to seconds. A string it cannot parse throws, which ends in
								// the catch block below.
								AlarmDataModel data = new AlarmDataModel()
								{
									Id = item.Id,
									Name = item.Name,
									AlarmTime = Convert.ToDateTime(item.Time).ToString("yyyy-MM-dd HH:mm:ss"),
									Category = item.Category,
									Type = item.Type,
									Level = item.Level,
									Source = item.Source,
									Content = item.Content
								};
								datas.Add(data);
							}
						}
					}
					else
					{
						this.lvwAlarms.IsVisible = true;
                        this.lbl_nodata.IsVisible = false;
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
						return;
					}

                // A successful call that returns no alarms, or a null Result, lands here.
                if (datas == null || datas.Count == 0)
                {
                    this.lvwAlarms.IsVisible = false;
                    this.lbl_nodata.IsVisible = true;
                    return;
                }
                this.lvwAlarms.ItemsSource = datas;
                this.lvwAlarms.IsVisible = true;
                this.lbl_nodata.IsVisible = false;
            }catch(Exception)
            {
                // Any exception, whether network or parsing, gives this one message and leaves the
                // list's visibility as it was.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 返回
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is never reset, so repeated taps cannot pop more than one page.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        // 查询
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            DateTime startTime = this.dpStartDate.Date;
            DateTime endTime = this.dpEndDate.Date;

            // Only a start later than the end is rejected. Equal dates pass and query a single
            // day.
            if (startTime.CompareTo(endTime) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }
            await UpdateAlarmData(startTime.ToString("yyyy-MM-dd"), endTime.ToString("yyyy-MM-dd"));
        }
	}
}
