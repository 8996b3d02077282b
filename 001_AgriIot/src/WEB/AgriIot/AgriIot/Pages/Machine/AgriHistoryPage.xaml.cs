/*
 * Shows one machine's historical patrol path on a map for a chosen date range. The constructor
 * sets a default range of the previous day through today. Each time the page appears, it puts the
 * stored range into the pickers and requests the path. The query button reads the pickers, checks
 * the order of the dates, and requests again. A successful API result is drawn on the map, and any
 * failure raises a short alert.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace AgriIot.Pages.Machine
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AgriHistoryPage : ContentPage
    {
        private DataLogic.MechineModel m_currentMachine;
        private DateTime m_startDate;
        private DateTime m_endDate;
        private int m_cardIndex;
        private List<IotHistoryInput> m_historyDatas = new List<IotHistoryInput>();

        public AgriHistoryPage(DataLogic.MechineModel model)
        {
            InitializeComponent();
            // The search panel is white and the backdrop black, each at 0.7 alpha, so the map
            // stays partly visible behind them.
            grid_search.BackgroundColor = new Color(1, 1, 1, 0.7);
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_currentMachine = model;

            m_startDate = DateTimeUtility.GetStartDate(DateTime.Now.AddDays(-1));
            m_endDate = DateTimeUtility.GetEndDate(DateTime.Now);
        }
        /// <summary>
        /// This runs on every appearance, not just the first, so returning to the page reloads the
        /// path with the last stored range.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            start_timepicker.Date = m_startDate;
            end_timepicker.Date = m_endDate;
            await RequestHistoryPatrol(m_startDate, m_endDate);
        }
       

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            mapView.MarkerClicked -= MapView_MarkerClicked;
        }

        private void MapView_MarkerClicked(object sender, MarkerClickedEventArgs e)
        {
            
        }

        private async Task RequestHistoryPatrol(DateTime startTime, DateTime endTime)
        {
            try
            {
                // Both bounds are sent as 24-hour "yyyy-MM-dd HH:mm:ss" strings with no time-zone
                // offset, keyed by the machine's plate number.
                var result = await ApiClient.GetInstance().GetMachineHistoryPatrolDataAsync(m_currentMachine.PlateNumber, startTime.ToString("yyyy-MM-dd HH:mm:ss"), endTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // A status of 0 is taken as success; any other status shows the server's message
                // and leaves the map unchanged.
                if (result.Status == 0)
                {
                    mapView.PatrolPath(result.Result);
                }
                else {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }

            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Equal dates pass because CompareTo returns 0 for them; only a start strictly after the
        /// end fails.
        /// </summary>
        private bool DateCheck(DateTime startDate, DateTime endDate)
        {
            if (startDate.CompareTo(endDate) > 0)
            {
                return false;
            }
            return true;
        }
        #region --------PopView---------

    

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>
        /// The backdrop, group view and popup always change visibility together.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            if (bshow)
            {
                this.bgStack.IsVisible = true;
                this.groupView.IsVisible = true;
                this.pop_view.IsVisible = true;
            }
            else
            {
                this.bgStack.IsVisible = false;
                this.groupView.IsVisible = false;
                this.pop_view.IsVisible = false;
            }
        }


        #endregion
        #region ----------查询----------

        void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        async void Query_Clicked(object sender, EventArgs e)
        {
            // The stored fields are overwritten before validation, so a rejected range is still
            // what the pickers show when the page next appears.
            m_startDate = DateTimeUtility.GetStartDate(start_timepicker.Date);
            m_endDate = DateTimeUtility.GetEndDate(end_timepicker.Date);

            if (DateCheck(m_startDate, m_endDate))
            {
                await RequestHistoryPatrol(m_startDate, m_endDate);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
            }
        }
        #endregion
    }
}
