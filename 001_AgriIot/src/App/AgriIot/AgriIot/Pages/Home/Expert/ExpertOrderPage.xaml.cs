/*
 * Lets a user book an expert for a crop. When the page appears, it loads experts and then crops
 * from ApiClient, selects the first of each, and shows its name. Tapping the crop or expert row
 * opens one shared popup list, bound to m_crops or m_experts. The type of the selected item
 * decides which current selection changes. Saving checks the content, crop, expert and date order,
 * builds an OrderInput and posts it; on status 0 the page closes with a short alert.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertOrderPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has started popping the page, so that later taps do not pop it
        /// a second time.
        /// </summary>
        private bool m_disposed = false;

        //专家
        AgriIot.DataLogic.Experts m_currentExpert;
        //作物
        Api.Models.Crop m_currentCrop;

        //作物列表
        List<Api.Models.Crop> m_crops = new List<Api.Models.Crop>();

        //专家列表
        List<DataLogic.Experts> m_experts = new List<DataLogic.Experts>();

        public ExpertOrderPage()
        {
            InitializeComponent();
            // Semi-transparent black backdrop (alpha 0.7) shown behind the popup list.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);

            //初始化时间
            dpStartDate.Date = DateTime.Now;
            // The end defaults to now plus one day minus one minute, e.g. 10:00 today gives 09:59
            // tomorrow; only the date part is sent later.
            dpEndDate.Date = DateTime.Now.AddDays(1).AddMinutes(-1);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Experts are awaited before crops. Each request catches its own errors, so a failed
            // expert load still lets the crops load.
            await RequestExpertsAsync();
            await RequestCropsAsync();
        }


        async Task RequestAddOrderConfirm(OrderInput input)
        {
            try
            {
                // Status 0 means the order was accepted; any other status shows the server's Msg
                // instead.
                var result = await ApiClient.GetInstance().AddExpertOrderAsync(input);
                if (result.Status == 0)
                {
                    // The page is popped first, then the confirmation alert is shown.
                    await Navigation.PopAsync();

                    //提示预约成功
                    DependencyService.Get<IMessage>().ShortAlert("已预约");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 获取专家列表信息
        /// </summary>
        async Task RequestExpertsAsync()
        {
            try
            {
                // Cleared before fetching so that a repeated OnAppearing does not append duplicate
                // experts.
                m_experts.Clear();
                // The first call asks for page 1 with size 1 only to read RecordCount. The second
                // call then fetches every expert as one page of that size, e.g. 12 records gives
                // GetExpertsAsync(1, 12).
                var result = await ApiClient.GetInstance().GetExpertsAsync(1, 1);
                if (result.Status == 0 && result.RecordCount > 0)
                {
                    var experts = await ApiClient.GetInstance().GetExpertsAsync(1, result.RecordCount);

                    if (experts.Status == 0)
                    {
                        var _experts = experts.Result;

                        if (_experts != null)
                        {
                            // The first expert becomes the default selection until the user picks
                            // another one.
                            m_currentExpert = _experts[0];
                            lbl_expert.Text = m_currentExpert.Name;

                            m_experts.AddRange(_experts);
                        }
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //获取作物列表
        async Task RequestCropsAsync()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetCropsAsync();
                if (result.Status == 0)
                {
                    var crops = result.Result;
                    // A null or empty list leaves m_currentCrop null, so saving later prompts the
                    // user to choose a crop.
                    if (crops != null && crops.Length > 0)
                    {
                        m_currentCrop = crops[0];
                        lbl_crop.Text = m_currentCrop.Name;

                        m_crops.AddRange(crops);
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                //提示
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        #region 事件

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag is checked and set inside the lock, so that only the first tap reaches
                // PopAsync.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        //作物选择
        private void Crop_Tapped(object sender, EventArgs e)
        {
            // Crops and experts reuse the same popup list; whichever list is assigned to
            // ItemsSource is what the popup shows.
            ShowPopViews(true);

            //设置作物
            type_listview.ItemsSource = m_crops;
        }

        //专家选择
        private void Expert_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(true);

            //设置专家
            type_listview.ItemsSource = m_experts;
        }

        /// <summary>
        /// The backdrop, group and list are always shown or hidden together.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_list.IsVisible = bshow;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }


        //选择作物或专家
        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopViews(false);

            // SelectedItemIndex refers to the list currently bound, which is m_experts or m_crops
            // depending on the last tap. The Count checks keep it in range.
            int index = e.SelectedItemIndex;

            // The runtime type of the selected item tells which list is showing. Experts updates
            // the expert; otherwise the item is tried as a Crop.
            var item = e.SelectedItem as DataLogic.Experts;
            if (item != null)
            {
                if (m_experts.Count > index)
                {
                    m_currentExpert = m_experts[index];
                    lbl_expert.Text = item.Name;
                }
            }
            else
            {
                var crop = e.SelectedItem as Api.Models.Crop;
                if (crop != null)
                {
                    if (m_crops.Count > index)
                    {
                        //设置当前作物
                        m_currentCrop = m_crops[index];
                        lbl_crop.Text = crop.Name;
                    }
                }
            }

        }

        //预约按钮点击事件
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            //内容
            string content = editor_content.Text;
            // Checks run in order: content, crop, expert, then dates. The first failure shows an
            // alert and returns without sending.
            if (string.IsNullOrEmpty(content))
            {
                //提示
                DependencyService.Get<IMessage>().ShortAlert("请输入内容");
                return;
            }

            //检测是否设置作物
            if (m_currentCrop == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择作物");
                return;
            }

            //专家
            if (m_currentExpert == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择专家");
                return;
            }

            //开始时间
            var startDate = dpStartDate.Date;
            var endDate = dpEndDate.Date;

            // CompareTo compares the full DateTime values. Equal values pass, so the start and end
            // may fall on the same day.
            int iresult = startDate.CompareTo(endDate);
            if (iresult > 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("开始时间不能大于结束时间");
                return;
            }

            // Only the ids, the content and the yyyy-MM-dd date strings are sent; any time of day
            // is dropped.
            var input = new OrderInput()
            {
                CropId = m_currentCrop.Id,
                ExpertId = m_currentExpert.Id,
                Content = content,
                StartTime = startDate.ToString("yyyy-MM-dd"),
                EndTime = endDate.ToString("yyyy-MM-dd")
            };

            //发起请求
            await RequestAddOrderConfirm(input);
        }

        #endregion
    }
}
