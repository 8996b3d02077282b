/*
 * Shows pest image records for one device between two picked dates. On appearing, the page sets
 * the range to today through tomorrow, subscribes to both date pickers and loads records. The
 * protocol string picks the source: "CQCB" loads a PestImage list into collo_view, and any other
 * value loads a CQResultArray of PestImage1 into collo_view1. Each picker change checks the range
 * again and reloads through the same branch. Failures and empty results appear as short alerts
 * through the IMessage dependency service.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class  PlantConditionMorePage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so later taps do not pop it again.
        /// </summary>
        bool m_disposed = false;
        string m_devImei;
        string m_devName;
        /// <summary>
        /// Only the exact value "CQCB" selects RequestImages; any other value selects
        /// RequestImages1.
        /// </summary>
        string m_protocal;
        /// <summary>
        /// Used for both date parameters sent to the API: four-digit year, month and day joined by
        /// hyphens.
        /// </summary>
        string m_dateFormat = "yyyy-MM-dd";
        public PlantConditionMorePage(string imei, string name, string protocal)
        {
            InitializeComponent();
            m_devImei = imei;
            m_devName = name;
            lblTitle.Text = m_devName;
            m_protocal = protocal;
        }
        protected override async void OnAppearing()
        {
            
            base.OnAppearing();

            /////////////////////////////// 初始化
            await IntializeAsync();
        
        }
        private async Task IntializeAsync()
        {
            dpStartDate.Date = DateTime.Now;
            // The default span is one day, well within the 30-day limit checked when a date is
            // picked.
            dpEndDate.Date = DateTime.Now.AddDays(1);

            // Subscribed after the dates are set, so these initial assignments do not start a
            // second request on first appearance.
            dpStartDate.DateSelected += DatePicker_Selected;
            dpEndDate.DateSelected += DatePicker_Selected;

            bool bCQCB = true;
            if (m_protocal.Equals("CQCB"))
            {
                await RequestImages(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
            }
            else
            {
                bCQCB = false;
                await RequestImages1(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));              
            }

            // Only the view filled by the chosen branch is shown.
            collo_view.IsVisible = bCQCB;
            collo_view1.IsVisible = !bCQCB;

        }


        private async void DatePicker_Selected(object sender, DateChangedEventArgs e)
        {
            // Equal dates are accepted; only a start later than the end is rejected.
            if (dpStartDate.Date.CompareTo(dpEndDate.Date) > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
            }
            else
            {
                if (m_protocal.Equals("CQCB"))
                {
                    await RequestImages(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
                }
                else
                {
                    // This limit applies only to the non-CQCB path. A start on day 1 and an end on
                    // day 31 is 30 days and is accepted; an end on day 32 is rejected.
                    if((dpEndDate.Date - dpStartDate.Date).TotalDays > 30)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("开始、结束时间相差不能大于30天");
                    }
                    else
                    {
                        await RequestImages1(dpStartDate.Date.ToString(m_dateFormat), dpEndDate.Date.ToString(m_dateFormat));
                    }                   
                }               
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag let PopAsync run at most once, even with rapid repeated taps.
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }


        async Task RequestImages(string start, string end)
        {
            try
            {
                List<PestImage> pestImgList = await ApiClient.GetInstance().GetPestImgRecordByIdAsync(m_devImei, start, end);
                // A non-empty result fills collo_view and clears the other list. An empty result
                // clears collo_view and shows an alert.
                if (pestImgList.Count > 0)
                {
                    collo_view1.ItemsSource = null;
                    collo_view.ItemsSource = pestImgList;
                }
                else
                {
                    collo_view.ItemsSource = null;
                    DependencyService.Get<IMessage>().ShortAlert("当前记录个数为0");
                }
            }
            catch (Exception)
            {
                // Any exception shows the same alert and leaves both views as they were.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async Task RequestImages1(string start, string end)
        {
            try
            {
                CQResultArray<PestImage1> pestImgList1 = await ApiClient.GetInstance().GetPestImagesByIdAsync(m_devImei, start, end);
                // Only code 200 counts as success. Null or empty data then gives an empty list,
                // which clears the view without an alert.
                if (pestImgList1.code == 200)
                {
                    List<PestImage1> lst = new List<PestImage1>();
                    if (pestImgList1.data != null)
                    {
                        if(pestImgList1.data.Length != 0)
                        {
                            foreach (var item in pestImgList1.data)
                            {
                                // photoTime is converted by MD5.GetDateTime into a 24-hour display
                                // string stored in Time.
                                item.Time = MD5.GetDateTime(item.photoTime).ToString("yyyy-MM-dd HH:mm:ss");
                                lst.Add(item);
                            }
                        }                 
                    }
                    collo_view1.ItemsSource = null;
                    collo_view1.ItemsSource = lst;
                }
                else
                {
                    // Any code other than 200 clears the list and shows the zero-records alert.
                    collo_view1.ItemsSource = null;
                    DependencyService.Get<IMessage>().ShortAlert("当前记录个数为0");
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void collo_view_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the first selected item, or null when nothing is selected or the item is not a
            // PestImage.
            var vm = (e.CurrentSelection as IEnumerable<object>)?.FirstOrDefault() as PestImage;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Grid grid = sender as Grid;
            if(grid != null)
            {
                // This is null when the grid is bound to another type, such as PestImage1.
                var vm = grid.BindingContext as PestImage;
            }          
        }

    }
}
