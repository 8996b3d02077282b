/*
 * Shows a single patrol result and lets the user delete it. OnAppearing binds the page to
 * m_currentModel. RequestPatrolTasks fills that model from the patrol-results API, and
 * UpdateGrowViews shows or hides the measurement rows according to a growth-stage name. Deleting
 * goes from a confirmation dialog to the delete API. On success it sets IsDataReUpdate on the
 * IDataUpdatable passed into the constructor and pops the page. Network exceptions are caught and
 * shown as a short toast rather than thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Expert
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderReturnDetailPage : ContentPage
    {
        /// <summary>
        /// Model used as the page's BindingContext. The fetch copies server fields into it, and the
        /// delete sends its Id.
        /// </summary>
        private PatrolResultModel m_currentModel = null;
        /// <summary>
        /// Parent to be told to reload after a deletion. It may be null, in which case no flag is
        /// set.
        /// </summary>
        private IDataUpdatable m_parentUpdate = null;

        /// <summary>
        /// The parent is kept so that a successful delete can mark its data as stale before this
        /// page closes.
        /// </summary>
        public OrderReturnDetailPage(IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_parentUpdate = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The model is rebound each time the page appears, so the UI shows whatever the model
            // holds at that moment.
            BindingContext = m_currentModel;
        }

        private async Task RequestPatrolTasks(string where)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetFarmPatrolResultsAsync(where);
                // A Status of 0 means the request succeeded. Any other status is ignored silently
                // here, unlike the delete path, which shows result.Msg.
                if (result.Status == 0)
                {
                    // The model is updated only when exactly one record comes back. An empty
                    // array, a null array, or several matches all leave it unchanged.
                    if (result.Result != null && result.Result.Length == 1)
                    {
                        var data = result.Result[0];
                        m_currentModel.Describe = data.Describe;
                        m_currentModel.LandId = data.LandId;
                        m_currentModel.LandName = data.LandName;
                        m_currentModel.PlantHeight = data.PlantHeight;
                        m_currentModel.PlantWidth = data.PlantWidth;
                        m_currentModel.LeafNum = data.LeafNum;
                        m_currentModel.EmeRate = data.EmeRate;
                        m_currentModel.User = data.User;
                        m_currentModel.PatrolTaskId = data.PatrolTaskId;
                        m_currentModel.CompanyId = data.CompanyId;
                        m_currentModel.CreatedTime = data.CreatedTime;
                        m_currentModel.GrowId = data.GrowId;
                        m_currentModel.GrowName = data.GrowName;
                        m_currentModel.GroupPath = data.GroupPath;
                        m_currentModel.Status = data.Status;
                        var paths = data.ImagePath;
                        // With no images, a default picture is shown and ImagePaths keeps its
                        // previous value.
                        if (string.IsNullOrEmpty(paths))
                        {
                            m_currentModel.ImagePathFirst = "task_default.png";
                        }
                        else
                        {
                            var lists = new ObservableCollection<ConditionName>();
                            // For example, "a.png,b.png" gives ImagePathFirst "a.png" and two
                            // ConditionName entries. A trailing comma would add an empty name.
                            var arr = paths.Split(",");
                            for (var i = 0; i < arr.Length; i++)
                            {
                                if (i == 0)
                                {
                                    m_currentModel.ImagePathFirst = arr[i];
                                }
                                lists.Add(new ConditionName
                                {
                                    Name = arr[i]
                                });
                            }
                            m_currentModel.ImagePaths = lists;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown while filling the model, ends up here as a
                // generic "network signal weak or network error" toast.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// "播种期" (sowing stage) hides the height, width and leaf rows and shows stack_chumiaolv.
        /// "苗期" (seedling stage) shows every row. Any other stage shows the three measurement rows
        /// but hides stack_chumiaolv.
        /// </summary>
        private void UpdateGrowViews(string growName)
        {
            switch (growName)
            {
                case "播种期":
                    stack_zhugao.IsVisible = false;
                    zhugao_bottom_line.IsVisible = false;
                    stack_zhukuan.IsVisible = false;
                    zhukuan_bottom_line.IsVisible = false;
                    stack_yepianshu.IsVisible = false;
                    yepianshu_bottom_line.IsVisible = false;
                    stack_chumiaolv.IsVisible = true;
                    break;
                case "苗期":
                    stack_zhugao.IsVisible = true;
                    zhugao_bottom_line.IsVisible = true;
                    stack_zhukuan.IsVisible = true;
                    zhukuan_bottom_line.IsVisible = true;
                    stack_yepianshu.IsVisible = true;
                    yepianshu_bottom_line.IsVisible = true;
                    stack_chumiaolv.IsVisible = true;
                    break;
                default:
                    stack_zhugao.IsVisible = true;
                    zhugao_bottom_line.IsVisible = true;
                    stack_zhukuan.IsVisible = true;
                    zhukuan_bottom_line.IsVisible = true;
                    stack_yepianshu.IsVisible = true;
                    yepianshu_bottom_line.IsVisible = true;
                    stack_chumiaolv.IsVisible = false;
                    break;
            }
        }

        private void BtnEdit_Click(object sender, EventArgs e)
        {
        }

        private async void Delete_Record_Tapped(object sender, EventArgs e)
        {
            // Asks the user whether to delete the feedback record. The delete runs only if they
            // pick "是" (yes).
            var result = await DisplayAlert(string.Empty, "是否删除反馈信息?", "是", "否");
            if (result)
            {
                await RequestDeletePatrolResult();
            }
        }

        private async Task RequestDeletePatrolResult()
        {
            try
            {
                var result = await ApiClient.GetInstance().DelPatrolResultByIdAsync(m_currentModel.Id);
                if (result.Status == 0)
                {
                    // The parent reload flag is set before popping, so the previous page can check
                    // it when it reappears.
                    if (m_parentUpdate != null)
                    {
                        m_parentUpdate.IsDataReUpdate = true;
                    }
                    await Navigation.PopAsync();
                }
                else
                {
                    // When the server rejects the delete, its own message is shown and the page
                    // stays open.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
