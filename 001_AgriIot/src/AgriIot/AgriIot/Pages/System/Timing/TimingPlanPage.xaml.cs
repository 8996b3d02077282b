/*
 * Shows the list of timing plans and lets the user open, add or enable/disable one. OnAppearing
 * fetches the plans through ApiClient, copies each one into a TimingDataModel in m_programs and
 * rebinds lvw_program on the main thread. m_dataLoad is set after a load and cleared in
 * OnDisappearing, so the list reloads each time the page comes back into view. The detail and add
 * pages receive this page, and toggling a row's checkbox sends the flipped enable state to the
 * server before updating the row's Status.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingPlanPage : ContentPage, IDataUpdatable
    {
        #region Fields
        /// <summary>
        /// 是否销毁
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// 数据加载
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// 重新更新数据
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        #endregion
        /// <summary>
        /// 定时集合
        /// </summary>
        private readonly List<TimingDataModel> m_programs = new List<TimingDataModel>();

        /// <summary>
        /// 构造页面
        /// </summary>
        public TimingPlanPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 显示调用
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loads when no load has happened since the page last disappeared, or when
            // IsDataReUpdate is true.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate == true)
            {
                await RequestTimingDatas();
                // The flag is set only after the request finishes, so a second OnAppearing during
                // the await would start another load.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// 隐藏调用
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Thread.VolatileWrite(ref m_dataLoad, 0);
        }

        /// <summary>
        /// 请求定时集合数据
        /// </summary>
        /// <returns></returns>
        private async Task RequestTimingDatas()
        {
            try
            {
                // The list is emptied before the request, so a failed or non-normal response
                // leaves it empty.
                m_programs.Clear();
                PageResult<TimingProgramBrif> result = await ApiClient.GetInstance().GetAllTimingPlanPageAsync();
                if (result.Status == (int)ApiErrorCode.Normal && result.Result != null)
                {
                    foreach (TimingProgramBrif item in result.Result)
                    {
                        TimingDataModel brif = new TimingDataModel
                        {
                            Id = item.Id,
                            Name = item.Name,
                            StartDate = item.StartDate,
                            EndDate = item.EndDate,
                            Mode = item.Mode,
                            Status = item.Status,
                            CreateTime = item.CreateTime
                        };
                        m_programs.Add(brif);
                    }

                    // Setting ItemsSource to null first makes the ListView rebind, because the
                    // same List instance raises no change notification when reassigned.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lvw_program.ItemsSource = null;
                        lvw_program.ItemsSource = m_programs;
                    });
                }
            }
            catch
            {
                /// 显示连接服务器超时...
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// 返回上级
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag lets only the first tap pop the page, so repeated taps cannot pop
                // further pages; it is never cleared.
                if (!m_disposed)
                {
                    _ = Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        /// <summary>
        /// 定时列表项选择事件
        /// </summary>
        private async void LvwDevices_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            TimingDataModel itemModel = e.SelectedItem as TimingDataModel;
            if (itemModel != null)
            {
                await Navigation.PushAsync(new TimingInfoPage(itemModel.Id, this));
            }
            // Clearing the selection lets the same row fire ItemSelected again when it is tapped
            // next.
            lvw_program.SelectedItem = null;
        }

        /// <summary>
        /// 添加定时程序
        /// </summary>
        private void AddTiming_Tapped(object sender, EventArgs e)
        {
            _ = Navigation.PushAsync(new AddTimingPage(this));
        }

        /// <summary>
        /// 修改定时状态
        /// </summary>
        private async void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            StackLayout stackLayout = sender as StackLayout;
            if (stackLayout != null)
            {
                TimingDataModel dm = stackLayout.BindingContext as TimingDataModel;
                if (dm != null)
                {
                    // The row's current status is passed, and ModifyTimingProgram sends the
                    // opposite enable state.
                    await ModifyTimingProgram(dm, dm.Status);
                }
            }
        }

        /// <summary>
        /// 修改定时程序
        /// </summary>
        private async Task ModifyTimingProgram(TimingDataModel itemModel, int status)
        {
            try
            {
                // Status 0 sends enable = true, and any other value sends false; for example,
                // status 1 sends false.
                Result result = await ApiClient.GetInstance().PutTimingProgramEnableAsync(itemModel.Id, status == 0 ? true : false);
                if (result.Status == (int)ApiErrorCode.Normal)
                {
                    // On success the status flips between 0 and 1; any non-zero status becomes 0.
                    itemModel.Status = status == 0 ? 1 : 0;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    // On a non-normal status, the server's message is shown and the row's status
                    // stays as it was.
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                /// 显示连接服务器超时...
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
