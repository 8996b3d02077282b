/*
 * Shows the list of linkage rules fetched from the cloud API, turning each rule's numeric
 * condition code into a readable Chinese description and binding the results to lv_trigger.
 * OnAppearing loads the list the first time the page appears, or whenever IsDataReUpdate is set,
 * and OnDisappearing clears the loaded flag so that the next appearance reloads. The back button
 * pops the page at most once, guarded by a lock. The add button and a tapped row push other pages
 * and hand them this page instance.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Linkage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OneMoreLinkPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Holds 0 until a load finishes and 1 afterwards; it is read and written with volatile
        /// calls.
        /// </summary>
        private int m_dataLoad = 0;
        private bool m_disposed = false;
        /// <summary>
        /// Keyed by the server Id, filled next to m_modelDataList during each load.
        /// </summary>
        private Dictionary<int, LinkageBrif> m_triggerDataDict = new Dictionary<int, LinkageBrif>();
        private List<LinkageModel> m_modelDataList = new List<LinkageModel>();

        public OneMoreLinkPage()
        {
            InitializeComponent();
        }

        public bool IsDataReUpdate { get; set; }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Reloads when the page has not loaded since it last appeared, or when another page
            // has set IsDataReUpdate.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                // 加载数据
                await GetLinkages();

                // GetLinkages catches its own exceptions, so this flag is set after any outcome,
                // including error statuses.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        // 页面消失后
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Resetting here makes every later appearance fetch the list again.
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // Repeated taps would otherwise call PopAsync several times; once set, the flag
                // stays true, so later taps do nothing.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        // ==================================================
        /**
         * 通过云平台获取联动列表
         */
        public async Task GetLinkages()
        {
            try
            {
                // 清空数据列表
                m_modelDataList.Clear();
                m_triggerDataDict.Clear();

                // One call with the fixed arguments 1 and 1000; no other pages are requested.
                PageResult<LinkageBrif> result = await ApiClient.GetInstance().GetLinkPageAsync(1, 1000);
                // Status 0 means success, -2 triggers the re-login path, and any other value shows
                // result.Msg.
                if (result.Status == 0)
                {
                    LinkageBrif[] serverData = result.Result;

                    if (serverData.Length > 0)
                    {
                        foreach (var item in serverData)
                        {
                            // The "F" format without a precision uses the culture's default
                            // decimal digits, so 25 becomes "25.00" when that default is two.
                            string v1 = string.Format("{0:F}", item.Param1);
                            string v2 = string.Format("{0:F}", item.Param2);

                            String condString;
                            // With Param1 20 and Param2 30, code 1 gives "低于20.00开阀，高于30.00关阀".
                            // Codes outside 0 to 9 give the text "NULL".
                            switch (item.Condition)
                            {
                                case 0:
                                    condString = "下雨关阀";
                                    break;
                                case 1:
                                    condString = "低于" + v1 + "开阀，高于" + v2 + "关阀";
                                    break;
                                case 2:
                                    condString = "开关OFF";
                                    break;
                                case 3:
                                    condString = "开关ON";
                                    break;
                                case 4:
                                    condString = "数值小于" + v1;
                                    break;
                                case 5:
                                    condString = "数值大于" + v1;
                                    break;
                                case 6:
                                    condString = "数值大于" + v1 + "且小于" + v2;
                                    break;
                                case 7:
                                    condString = "数值小于" + v1 + "或大于" + v2;
                                    break;
                                case 8:
                                    condString = "数值等于" + v1;
                                    break;
                                case 9:
                                    condString = "累积值到" + v1;
                                    break;
                                default:
                                    condString = "NULL";
                                    break;
                            }

                            // The numeric Id becomes a string, and IsEnabled maps to Status 1 or
                            // 0.
                            LinkageModel linkage = new LinkageModel
                            {
                                Id = item.Id.ToString(),
                                Name = item.Name,
                                Source = item.DeviceName,
                                PointName = item.PointName,
                                Condition = item.Condition,
                                StrCondition = condString,
                                Status = item.IsEnabled ? 1 : 0
                            };

                            m_modelDataList.Add(linkage);
                            // TryAdd keeps the first entry if the server returns a duplicate Id,
                            // where Add would throw.
                            m_triggerDataDict.TryAdd(item.Id, item);
                        }

                        // 注意这里，如果你没更改ItemsSource之前直接设定为null， 是没有空白行的

                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // The same list instance is assigned again, so ItemsSource is set to
                            // null first to make the view rebind.
                            lv_trigger.ItemsSource = null;
                            lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                    else
                    {
                        // An empty result still rebinds, so rows from an earlier load disappear.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            lv_trigger.ItemsSource = null;
                            lv_trigger.ItemsSource = m_modelDataList;
                        });
                    }
                }
                else if (result.Status == -2)
                {
                    // 通知重新登录
                    await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                    // Marks the user as logged out before returning to the root page.
                    CommonCache.GetInstance().Islogin = false;
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    // 如果获取不成功，这里提示错误消息
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any failure, including a bad response, shows this generic message and leaves
                // both collections empty.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        // 添加触发项目
        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            //在手机导航上添加页面跳转代码，相当于iOS或者wpf当中的Windows.Add(new Page());
            Navigation.PushAsync(new AddOneMorePage(this));
        }

        //每一项触发器点击跳转
        private void lv_trigger_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            LinkageModel data = e.SelectedItem as LinkageModel;
            // Clearing SelectedItem below raises this event again with a null item, and this check
            // ignores that call.
            if (data != null)
            {
                // Passes the rule's string Id and this page to the detail page.
                Navigation.PushAsync(new OneMoreInfoPage(data.Id, this));
            }
            //去除选择高亮状态
            lv_trigger.SelectedItem = null;
        }
    }
}
