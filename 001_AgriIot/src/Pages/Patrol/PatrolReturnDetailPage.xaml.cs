/*
 * Shows one patrol feedback record and lets the user open its edit page or delete it. When the
 * page appears, it checks the parent's IsDataReUpdate flag. If the flag is set, it fetches the
 * record again by Id and copies the server fields into the same model object. It then binds the
 * page to that model and shows or hides measurement rows by GrowName. Deleting asks for
 * confirmation, calls the server, sets the parent flag on success and pops the page, while request
 * exceptions become a short network alert.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    // 巡园Tab,任务反馈详情页面
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolReturnDetailPage : ContentPage
    {
        #region 数据成员
        // 巡园反馈的实体
        PatrolResultModel m_currentModel;

        // 接口
        IDataUpdatable m_parentUpdate;
        #endregion

        #region 构造函数
        /// <summary>
        /// The model is kept and later changed in place by the refresh, while taskName is only
        /// written to the label and not stored.
        /// </summary>
        public PatrolReturnDetailPage (PatrolResultModel model, string taskName, IDataUpdatable dataUpdatable)
		{
			InitializeComponent ();
            m_currentModel = model;
            m_parentUpdate = dataUpdatable;
            lbl_taskname.Text = taskName;
        }
        #endregion

        #region 覆盖方法
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The record is refetched only when the parent flag is set. For record 42 the query
            // string is Id=42.
            if (m_parentUpdate.IsDataReUpdate)
            {
                await RequestPatrolTasks(string.Format("Id={0}", m_currentModel.Id));
            }
            // BindingContext and the row visibility are set after the awaited refresh, so both use
            // the refreshed values, including GrowName.
            BindingContext = m_currentModel;
            UpdateGrowViews(m_currentModel.GrowName);
        }
        #endregion

        #region 点击事件
        //点击返回按钮时触发
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        // 修改按钮
        private void BtnEdit_Click(object sender, EventArgs e)
        {
            if (m_currentModel == null)
                return;
            // The edit page gets the same model object and parent interface, not copies made here.
            Navigation.PushAsync(new PatrolReturnDetailEditPage(m_currentModel, m_parentUpdate));
        }

        // 删除按钮
        private async void Delete_Record_Tapped(object sender, EventArgs e)
        {
            // DisplayAlert returns true only for the first button, so nothing is sent unless the
            // user confirms.
            var result = await DisplayAlert(string.Empty, "是否删除反馈信息?", "是", "否");
            if (result == false)
                return;

            await RequestDeletePatrolResult();
        }
        #endregion

        #region 请求数据
        // 请求获取巡园反馈详情
        private async Task RequestPatrolTasks(string where)
        {
            try
            {
                var response = await ApiClient.GetInstance().GetFarmPatrolResultsAsync(where);
                // Status 0 is treated as success. Any other status, or a result array that is null
                // or does not hold exactly one record, leaves the model unchanged and shows no
                // message.
                if (response.Status == 0)
                {
                    var lists = response.Result;
                    if (lists != null && lists.Length == 1)
                    {
                        IotPatrolResult result = lists[0];
                        m_currentModel.Describe = result.Describe;
                        m_currentModel.LandId = result.LandId;
                        m_currentModel.LandName = result.LandName;
                        m_currentModel.PlantHeight = result.PlantHeight;
                        m_currentModel.PlantWidth = result.PlantWidth;
                        m_currentModel.LeafNum = result.LeafNum;
                        m_currentModel.EmeRate = result.EmeRate;
                        m_currentModel.User = result.User;
                        m_currentModel.PatrolTaskId = result.PatrolTaskId;
                        m_currentModel.CompanyId = result.CompanyId;
                        m_currentModel.CreatedTime = result.CreatedTime;
                        m_currentModel.GrowId = result.GrowId;
                        m_currentModel.GrowName = result.GrowName;
                        m_currentModel.GroupPath = result.GroupPath;
                        m_currentModel.Status = result.Status;

                        // ImagePath holds comma-separated paths. For example, "a.jpg,b.jpg" gives
                        // ImagePathFirst "a.jpg" and an ImagePaths list with both entries. A null
                        // or empty value only sets the default image and leaves ImagePaths as it
                        // was.
                        var tempImagePath = result.ImagePath;
                        if (string.IsNullOrEmpty(tempImagePath))
                        {
                            m_currentModel.ImagePathFirst = "task_default.png";
                        }
                        else
                        {
                            var list = new ObservableCollection<ConditionName>();
                            var str = tempImagePath.Split(",");
                            for (int i = 0; i < str.Length; ++i)
                            {
                                if (i == 0)
                                {
                                    m_currentModel.ImagePathFirst = str[i];
                                }
                                list.Add(new ConditionName { Name = str[i] });
                            }
                            m_currentModel.ImagePaths = list;
                        }
                    }
                }
            }
            catch
            {
                // Every exception from the request or the copying lands here and shows the same
                // network message, and the page keeps its current data.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 请求删除反馈信息、
        private async Task RequestDeletePatrolResult()
        {
            try
            {
                var response = await ApiClient.GetInstance().DelPatrolResultByIdAsync(m_currentModel.Id);
                if (response.Status == 0)
                {
                    // 刷新
                    if (m_parentUpdate != null)
                        m_parentUpdate.IsDataReUpdate = true;

                    // The parent flag is set before popping, the same flag OnAppearing checks when
                    // deciding to refetch.
                    await Navigation.PopAsync();
                }
                else
                {
                    // On a non-zero status the server's Msg is shown and the page stays open.
                    DependencyService.Get<IMessage>().ShortAlert(response.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        #endregion

        #region 辅助方法
        // 更改视图
        private void UpdateGrowViews(string growName)
        {
            // Toggles rows by the stage text. "播种期" hides the three measurement rows with their
            // divider lines and shows stack_chumiaolv. "苗期" shows all of them. Any other value,
            // null included since a null switch value falls to default, shows the three rows and
            // hides stack_chumiaolv.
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
        #endregion
    }
}
