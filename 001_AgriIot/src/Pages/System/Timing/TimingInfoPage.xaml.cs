/*
 * Shows the details of one timing program, fetched by id and bound as the page's BindingContext.
 * The data loads on first appearance and again after every disappearance, or whenever the shared
 * IDataUpdatable flag asks for it. The edit and delete actions pass that same update object on, so
 * the parent and the edit page can trigger reloads. m_disposed lets the back button and the
 * hardware back key leave the page only once.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Pages.Home;
using AgriIot.Serve;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingInfoPage : ContentPage
    {
        /// <summary>
        /// Set by the first back action of either kind, so later back actions are ignored.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// 0 means load on the next appearance, 1 means loaded; it is read and written with
        /// volatile access.
        /// </summary>
        private int m_dataLoad;
        private readonly string m_programId;
        /// <summary>
        /// Last program fetched with status 0; it stays null until such a fetch completes.
        /// </summary>
        private TimingProgramInput m_currentProgram;
        private IDataUpdatable m_parentUpdate;

        public TimingInfoPage(string id, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_programId = id;
            m_parentUpdate = dataUpdatable;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The shared flag is only read here, never cleared, so while it stays true every
            // appearance fetches again.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || m_parentUpdate.IsDataReUpdate)
            {
                await RequestProgramInfo();
                Thread.VolatileWrite(ref m_dataLoad , 1);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Resetting this makes returning from the edit or history page fetch fresh data.
            Thread.VolatileWrite(ref m_dataLoad , 0);
        }
        /// <summary>
        /// 请求程序详细
        /// </summary>
        private async Task RequestProgramInfo()
        {
            try
            {
                var queryResult = await ApiClient.GetInstance().GetTimingProgramAsync(m_programId);
                // Any other response keeps the previous binding and shows no message.
                if (queryResult.Status == 0 && queryResult.Result != null)
                {
                    m_currentProgram = queryResult.Result;
                    BindingContext = m_currentProgram;
                }
            }
            catch (Exception)
            {
                // Any exception from the request is shown to the user as a network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // A second tap finds the flag already set and does not pop again.
                if (m_disposed == false)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_disposed == false)
                {
                    m_disposed = true;
                }
                else
                {
                    // Returning true consumes the press, so only the first press reaches the base
                    // handling.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        private void SaveTiming_Tapped(object sender, EventArgs e)
        {
            // The edit page gets the program currently shown and the same update object.
            this.Navigation.PushAsync(new TimingEditPage(m_programId, m_currentProgram , m_parentUpdate));
        }
        /// <summary>
        /// 删除当前定时程序
        /// </summary>
        private async void Delete_Program_Tapped(object sender, EventArgs e)
        {
            // For example, level 4 gets the no-permission alert, and no confirmation dialog is
            // shown.
            if (ApiClient.GetInstance().Level > 3)
            {
                await this.DisplayAlert(string.Empty , "您无权限进行此操作" , "确定");
                return;
            }
            try
            {
                if (await this.DisplayAlert(string.Empty , "是否要删除计划?" , "是" , "否") == true)
                {
                    var queryResult = await ApiClient.GetInstance().DeleteTimingProgramsAsync(m_programId);
                    if (queryResult.Status == 0)
                    {
                        // The flag is set before popping, so the parent reloads when it reappears.
                        m_parentUpdate.IsDataReUpdate = true;
                        await this.Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        // A non-zero status shows the server's message and keeps this page open.
                        DependencyService.Get<IMessage>().ShortAlert(queryResult.Msg);
                    }
                }
            }
            catch
            {
            }
        }

        private void lvw_points_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DevicePoint point = e.SelectedItem as DevicePoint;
            if (point != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(point.Id, point.Name , ""));
            }
            // Clearing the selection lets the same point be tapped again; the null selection this
            // raises is skipped by the check above.
            lvw_points.SelectedItem = null;
        }
    }
}
