/*
 * Drives a page of expert content for one crop at a time: a crop picker overlay, a three-way
 * section menu, and a shared list view that shows either technology entries or expert videos. On
 * first appearance, or when IsDataReUpdate is set, it loads the crop list, makes the first crop
 * current, installs the view model and fills the list for the selected menu type. Picking a crop
 * or a menu entry goes through UpdateListView, which routes to the request for that section. Row
 * taps open a detail page, whose title comes from m_currentSection.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Serve;
using AgriIot.ViewModels;
using AgriIot.DataLogic;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Pages.Home.Video;
using System.Linq;
using AgriIot.Pages.Home.Expert;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpertFunctionPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Stays 0 until the first load in OnAppearing finishes, so later appearances skip
        /// reloading unless IsDataReUpdate is set.
        /// </summary>
        private int m_dataLoad = 0;
        private Api.Models.Crop m_currentCrop;
        /// <summary>
        /// Read by Techno_ItemSelected to choose the detail page title, so it must match the
        /// section whose rows are shown.
        /// </summary>
        private Task_Technology_Enum m_currentSection= Task_Technology_Enum.Task_Seg_Dunbanliang;
        private List<Api.Models.Crop> m_crops = new List<Api.Models.Crop>();
        private List<ExpertTechnology> m_technologyList = new List<ExpertTechnology>();
        private List<ExpertVideo> m_expVideoList = new List<ExpertVideo>();

        public bool IsDataReUpdate { set; get; }

        public ExpertFunctionPage()
        {
            InitializeComponent();
            // Alpha 0.7 makes the crop picker's backdrop a 70% opaque black layer over the page.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (0 == m_dataLoad || IsDataReUpdate)
            {
                // Awaited first so m_currentCrop is set before UpdateListView, which returns early
                // while it is null.
                await CropsAlarmDatas();

                var viewModel = new ExpertFunctionViewModel("吨半粮技术","农业农村局技术","视频");
                m_currentSection = Task_Technology_Enum.Task_Seg_Nongcunju;
                BindingContext = viewModel;

                UpdateListView(viewModel.CurrentSelectTypeId);

                m_dataLoad = 1;

                IsDataReUpdate = false;
            }
        }

		#region  请求网络数据
		/// <summary>
		/// Refills m_crops and makes the first crop current. If the status is non-zero or the
		/// result is empty, the list stays empty and m_currentCrop keeps its earlier value. Any
		/// exception becomes a short network-problem alert.
		/// </summary>
		private async global::System.Threading.Tasks.Task CropsAlarmDatas()
        {
            try
            {
                m_crops.Clear();
                ArrayResult<Crop> sCrops = await ApiClient.GetInstance().GetCropsAsync();
                if (sCrops.Status == 0)
                {
                    if (sCrops.Result != null && sCrops.Result.Length > 0)
                    {
                        m_currentCrop = sCrops.Result[0];
                        lbl_crop.Text = sCrops.Result[0].Name;
                        m_crops.AddRange(sCrops.Result);
                    }
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async global::System.Threading.Tasks.Task RequestTechnologysAsync(string cropId, int section)
        {
            try
            {
                // Empties both backing lists and detaches the list view, so rows from the previous
                // section or crop are not left on screen.
                m_technologyList.Clear();
                m_expVideoList.Clear();
                lvw_tasks.ItemsSource = null;
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async global::System.Threading.Tasks.Task RequestVideoDatasAsync(string cropId)
        {
            try
            {
                m_technologyList.Clear();
                m_expVideoList.Clear();
                lvw_tasks.ItemsSource = null;

                //请求记录总数
                PageResult<ExpertVideo> techSPage = await ApiClient.GetInstance().GetExpertVideosAsync(1, 1, cropId, null);
                if (techSPage.Status != 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert(techSPage.Msg);
                    return;
                }

                if (techSPage.Result == null)
                {
                    return;
                }

                //请求所有数据
                PageResult<ExpertVideo> techPage = await ApiClient.GetInstance().GetExpertVideosAsync(1, techSPage.RecordCount, cropId, null);
                if (techPage.Status == 0)
                {
                    if (techPage.Result != null)
                    {
                        foreach (var info in techPage.Result)
                        {
                            m_expVideoList.Add(info);
                        }
                    }
                    // Sizes the list to show every row without its own scrolling. For example, 23
                    // videos with a RowHeight of 60 give 1380.
                    lvw_tasks.HeightRequest = m_expVideoList.Count * lvw_tasks.RowHeight;
                    lvw_tasks.ItemsSource = m_expVideoList;
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region  背景和种植链表
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(false);
        }

        /// <summary>
        /// Shows or hides the backdrop, the group container and the crop list together, so the
        /// overlay never appears half-open.
        /// </summary>
        private void ShowPlantsView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
        }

        private void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPlantsView(true);
            // Reassigned on each open so the picker shows the crops from the latest load.
            plant_listview.ItemsSource = m_crops;
        }

        private void Plants_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPlantsView(false);
            var crop = e.SelectedItem as Api.Models.Crop;
            if (crop != null)
            {
                m_currentCrop = crop;
                lbl_crop.Text = crop.Name;
                var viewModel = this.BindingContext as ExpertFunctionViewModel;
                if (viewModel != null)
                {
                    UpdateListView(viewModel.CurrentSelectTypeId);
                }
            }

            // Clearing the selection raises ItemSelected again with a null item, which the null
            // check skips. This lets the same crop be picked again later.
            plant_listview.SelectedItem = null;
        }
        #endregion

        #region  菜单栏
        private void collect_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var data = e.CurrentSelection.FirstOrDefault() as ConditionName;
            if (data != null)
            {
                var viewModel = this.BindingContext as ExpertFunctionViewModel;
                if (viewModel != null)
                {
                    // The selected entry's Id is cast straight to the menu enum, so the menu item
                    // Ids must match its values.
                    viewModel.ChangeCollectionStatus((Task_Condition_TypeEnum)data.Id);
                    UpdateListView(viewModel.CurrentSelectTypeId);
                }
            }
        }

        /// <summary>
        /// async void, so callers do not wait for the list to fill. Nothing happens until a crop is
        /// current. The video case leaves m_currentSection unchanged.
        /// </summary>
        private async void UpdateListView(Task_Condition_TypeEnum taskType)
        {
            if (m_currentCrop == null)
            {
                return;
            }

            switch (taskType)
            {
                case Task_Condition_TypeEnum.Task_Seg_First:
                    {
                        m_currentSection = Task_Technology_Enum.Task_Seg_Dunbanliang;
                        await RequestTechnologysAsync(m_currentCrop.Id, Convert.ToInt32(m_currentSection));
                   
                    }
                    break;
                case Task_Condition_TypeEnum.Task_Seg_Second:
                    {
                        m_currentSection = Task_Technology_Enum.Task_Seg_Nongcunju;
                        await RequestTechnologysAsync(m_currentCrop.Id, Convert.ToInt32(m_currentSection));
                    }
                    break;
                case Task_Condition_TypeEnum.Task_Seg_Third:
                    {
                        await RequestVideoDatasAsync(m_currentCrop.Id);
                    }
                    break;
            }
        }
        #endregion

        #region  内容区域
        private void Techno_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var techno = e.SelectedItem as Api.Models.ExpertTechnology;
            if (techno != null)
            {
                // Any section other than Dunbanliang gets the agriculture bureau title.
                if (m_currentSection == Task_Technology_Enum.Task_Seg_Dunbanliang)
                {
                    Navigation.PushAsync(new KnowlageInfoPage(techno,"吨半粮种植技术"));
                }
                else
                {
                    Navigation.PushAsync(new KnowlageInfoPage(techno,"农业农村局技术"));
                }
                // Resets the selection so the same row can be tapped again. The video branch does
                // not reset it.
                lvw_tasks.SelectedItem = null;
            }
            else
            {
                var expVideo = e.SelectedItem as ExpertVideo;
                if (expVideo != null)
                {
                    Navigation.PushAsync(new ExpertVideoInfoPage(expVideo));
                }
            }
        }
        #endregion

        #region  顶栏按钮
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // Returns to the previous page in the navigation stack.
            Navigation.PopAsync();
        }

        void Expert_Click(object sender, EventArgs e)
        {
            // Pushes the experts list on top of this page.
            Navigation.PushAsync(new ExpertsListPage());
        }
        #endregion
    }
}
