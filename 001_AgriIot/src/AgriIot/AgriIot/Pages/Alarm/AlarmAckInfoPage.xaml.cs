/*
 * Shows one alarm and lets the user acknowledge it, ignore it or go on to handle it, depending on
 * its status. When the page appears, it refetches the alarm from the server only if the parent's
 * IsDataReUpdate flag is set. It then binds the alarm and decides which buttons show. A successful
 * acknowledge or ignore changes the local status and reruns the button logic, and an ignore also
 * sets the parent's flag. The alarm model and the parent are passed on to AlarmHandlePage when the
 * user moves to handling.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    /// <summary>
    /// 报警信息页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmAckInfoPage : ContentPage
    {
        //当前报警
        private AlarmDataModel m_currentAlarm;
        //父窗口
        private readonly IDataUpdatable m_parentReload;

        public AlarmAckInfoPage(AlarmDataModel alarm,IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_currentAlarm = alarm;
            m_parentReload = dataUpdatable;
           
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The flag is true, for example, after RequestIgnoreAsync succeeds. In that case the
            // alarm is reloaded so the page shows the server's current state instead of the copy
            // it was constructed with.
            if (m_parentReload.IsDataReUpdate)
            {
                await RequestAlarmRecordAsync();
            }

            // The BindingContext is set after the await because a refetch replaces m_currentAlarm
            // with a new instance. Binding before the await would show the stale object.
            BindingContext = m_currentAlarm;
            UpdateButtonStatus();
        }

        /// <summary>
        /// 请求预警记录
        /// </summary>
        /// <returns></returns>
        private async Task RequestAlarmRecordAsync()
        {
            try
            {
                EntityResult<IotRecordEx> entity = await ApiClient.GetInstance().GetAlarmRecordByIdAsync(m_currentAlarm.Id); 
                // Status 0 means success, and any other status shows the server's message. If the
                // result is null or is not an IotRecordEx, the existing alarm is kept unchanged.
                if (entity.Status == 0) 
                {
                    if (entity.Result != null) 
                    {
                        var temp = entity.Result as IotRecordEx;
                        if (temp != null) 
                        {
                            // A new model is built instead of updating fields on the old one.
                            // After this, the object the caller passed in is no longer the one
                            // this page edits or hands to AlarmHandlePage.
                            m_currentAlarm = new AlarmDataModel()
                            {
                                Id = temp.Id,
                                AlarmTime = temp.AlarmTime,
                                Category = temp.Category,
                                Type = temp.Type,
                                Level = temp.Level,
                                Name = temp.Name,
                                Source = temp.Source,
                                Content = temp.Content,
                                Status = temp.Status,
                                HandleTime = temp.HandleTime
                            };
                        } 
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(entity.Msg);
                }

            }
            catch 
            { 
                // Any exception leaves m_currentAlarm as it was and shows a generic network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 请求报警确认
        /// </summary>
        /// <returns></returns>
        private async Task RequestAckAsync()
        {
            try
            {
                var apiResult = await ApiClient.GetInstance().PutAckAlarmAsync(m_currentAlarm.Id);
                if (apiResult.Status == 0)
                {
                    // The status is changed locally rather than refetched. UpdateButtonStatus then
                    // immediately swaps the ack/ignore grid for the handle button. Unlike an
                    // ignore, this path does not set the parent's reload flag.
                    m_currentAlarm.Status = (int)IotStatus.Acknowledged;
                    UpdateButtonStatus();

                    DependencyService.Get<IMessage>().ShortAlert("此报警已确认！");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(apiResult.Msg);
                }
            }
            catch (Exception) 
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 请求报警忽略
        /// </summary>
        /// <returns></returns>
        private async Task RequestIgnoreAsync()
        {
            try
            {
                // The ignore request carries the alarm's category together with its id.
                var ignoreInput = new IotIgnoreInput() { Category = m_currentAlarm.Category };
                var apiResult = await ApiClient.GetInstance().PutIgnoreAlarmAsync(m_currentAlarm.Id, ignoreInput);
                if (apiResult.Status == 0)
                {
                    // This marks the parent as needing a reload, which also causes this page to
                    // refetch on its next OnAppearing.
                    m_parentReload.IsDataReUpdate = true;
                    m_currentAlarm.Status = (int)IotStatus.Ignored;
                    UpdateButtonStatus();

                    DependencyService.Get<IMessage>().ShortAlert("此报警已忽略！");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(apiResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 更新按钮动态
        /// </summary>
        private void UpdateButtonStatus()
        {
            switch (m_currentAlarm.Status)
            {
                case (int)IotStatus.Todo:
                    btn_handle.IsVisible = false;
                    grid_btn.IsVisible = true;
                    break;
                case (int)IotStatus.Acknowledged:
                    btn_handle.IsVisible = true;
                    btn_handle.Text = "处理";
                    grid_btn.IsVisible = false;
                    break;
                case (int)IotStatus.Resolved:
                case (int)IotStatus.Ignored:
                default:
                    btn_handle.IsVisible = false;
                    grid_btn.IsVisible = false;
                    break;
            }
        }

        /// <summary>
        /// 返回
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IbtnBack_Click(object sender, EventArgs e) => Navigation.PopAsync();
        /// <summary>
        /// 处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Handle_Click(object sender, EventArgs e)
        {
            if (m_currentAlarm.Status == (int)IotStatus.Todo)
            {
                await RequestAckAsync();
            } 
            else 
            {
                await Navigation.PushAsync(new AlarmHandlePage(m_currentAlarm,m_parentReload));
            }      
        }

        /// <summary>
        /// 报警忽略
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Ignore_Tapped(object sender, EventArgs e)
        {
            // The status check stops a repeated request, so a second tap after a successful ignore
            // does nothing.
            if (m_currentAlarm.Status == (int)IotStatus.Todo) 
            {
                await RequestIgnoreAsync();
            }
            
        }
        /// <summary>
        /// 报警确认
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Ack_Tapped(object sender, EventArgs e)
        {
            if (m_currentAlarm.Status == (int)IotStatus.Todo) 
            {
                await RequestAckAsync();
            }
               
        }

    }
}
