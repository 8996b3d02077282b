/*
 * Shows the detail of one linkage record passed in by the caller. When the page appears, the
 * record becomes the binding context, and its liaison list is fetched from the API by id and bound
 * to the list view. Status 0 means success, -2 clears the cached login flag and returns to the
 * root page, and any other status shows the server message as a short toast. Deleting requires a
 * permission level of 3 or lower, a confirmation and a status of 0 before the page is popped.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TriggerDetailPage : ContentPage
    {
        /// <summary>
        /// Set once the back handler has popped the page, so later back taps do not pop a second
        /// page.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Record supplied by the caller; its Id keys both the detail request and the delete
        /// request.
        /// </summary>
        private LinkageModel m_triggerModel;

        public TriggerDetailPage(LinkageModel model)
        {
            InitializeComponent();
            m_triggerModel = model;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The binding is set before the request, so fields bound to the passed-in record show
            // while the liaisons load.
            BindingContext = m_triggerModel;
            // Runs on every appearance, so returning to this page fetches the liaisons again.
            await RequestTriggerDetail();
        }

        public async Task RequestTriggerDetail()
        {
            try
            {
                var trigger = await ApiClient.GetInstance().GetTriggerInfoAsync(m_triggerModel.Id);
                switch (trigger.Status)
                {
                    case 0:
                        {
                            // A status of 0 with a null Result leaves the list as it was.
                            if (trigger.Result != null)
                            {
                                var triggerModel = trigger.Result;
                                lvw_liaison.ItemsSource = triggerModel.Liaisons;
                            }

                        }
                        break;
                    case -2:
                        {                            
                            await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                            CommonCache.GetInstance().Islogin = false;
                            //打开登录界面
                            await Navigation.PopToRootAsync();
                        }
                        break;
                    default:
                        {
                            DependencyService.Get<Serve.IMessage>().ShortAlert(trigger.Msg);//通过依赖服务弹出提示
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the alert or navigation calls, is reported
                // with the same network message.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");//通过依赖服务弹出提示
            }
        }

        //删除按钮处理
        async void btnSave_Clicked(object sender, EventArgs e)
        {
            // Higher numbers are refused: a level of 3 passes and a level of 4 gets the
            // no-permission alert.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (m_triggerModel != null)
                {
                    if (await DisplayAlert(string.Empty, "是否要删除预警设置?", "是", "否"))
                    {
                        var result = await ApiClient.GetInstance().DelTriggerAsync(m_triggerModel.Id);
                        if (result.Status == 0)
                        {
                            // PopAsync is not awaited, so the toast shows while the page is
                            // leaving.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.PopAsync();
                                DependencyService.Get<Serve.IMessage>().ShortAlert("删除成功");//通过依赖服务弹出提示
                            });
                        }
                        else
                            DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);//通过依赖服务弹出提示
                    }
                }
            }
            catch
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");//通过依赖服务弹出提示
            }
        }
        private void ShowAlertDialog()
        {
         
          
        }

        private void CallbackCancel()
        {
        }

        private async void CallbackConfirm(string input)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
           
        }

        //返回按钮处理
        void IbtnBack_Click(object sender, EventArgs e)
        {
            // Checking and setting the flag inside the lock makes the pop happen only once, even
            // if taps overlap.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }

        }
    }
}
