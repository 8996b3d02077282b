/*
 * Shows the current alarm list. On first appearance, or when IsDataReUpdate has been set to true,
 * it fetches real-time alarms, copies each one into an AlarmDataModel with a reformatted time, and
 * binds the list through a new AlarmViewModel. Tapping a row opens an acknowledgement page, and a
 * button opens the history page; both pages are given this page.
 */
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    /// <summary>
    ///  消息列表页
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Set once the back button has popped the page, so further taps do not pop again.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// True only until the first load attempt finishes, whether or not that attempt succeeded.
        /// </summary>
        private bool m_firstLoad;
        public  bool IsDataReUpdate { get; set; }
        
        public AlarmPage()
        {
            InitializeComponent();

            m_firstLoad = true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (m_firstLoad || IsDataReUpdate)
            {
                await RequestAlarmDatas();
                // Both flags are cleared after the await even if the request failed, so a failed
                // load is not retried on the next appearance.
                IsDataReUpdate = false;
                m_firstLoad = false;
            }
        }

        private async Task RequestAlarmDatas()
        {
            try
            {
                List<AlarmDataModel> datas = new List<AlarmDataModel>();

                var result = await ApiClient.GetInstance().GetRealTimeAlarmAsync();
                // Status 0 counts as success. A success with a null Result leaves the current
                // binding context as it was.
                if (result.Status == 0)
                {
                    if(result.Result!=null)
                    {
                        foreach (var alarm in result.Result)
                        {
                            // Convert.ToDateTime throws on time text it cannot parse. The catch
                            // then drops the whole list and shows the network message.
                            AlarmDataModel data = new AlarmDataModel()
                            {
                                Id = alarm.Id,
                                Name = alarm.Name,
                                AlarmTime = Convert.ToDateTime(alarm.AlarmTime).ToString("yyyy-MM-dd HH:mm:ss"),
                                Category = alarm.Category,
                                Type = alarm.Type,
                                Level = alarm.Level,
                                DueTime = alarm.DueTime, 
                                Source = alarm.Source,
                                Content = alarm.Content,
                                Status=alarm.Status,
                                Acker=alarm.Acker,
                                AckTime=alarm.AckTime
                            };

                            datas.Add(data);
                        }

                        this.BindingContext = new AlarmViewModel(datas);
                    }
                  
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            AlarmDataModel item = e.Item as AlarmDataModel;
            if (item != null)
            {
                Navigation.PushAsync(new AlarmAckInfoPage(item,this));
            }

            // Clearing the selection lets the same row be tapped again.
            msg_listview.SelectedItem = null;
        }
      
        void IbtnBack_Click(object sender, EventArgs e)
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

        private void HistoryAlarm_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmHistoryPage(this));
        }
    }
}
