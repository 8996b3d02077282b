/*
 * Settings page whose tap handlers push new device-type, timing-plan, trigger and LED pages onto
 * the navigation stack, and whose exit button clears the cached login and advanced-mode flags
 * before popping itself. On appearing, the page only records that it has been shown once; no data
 * is fetched there.
 */
using System;
using System.Threading;
using AgriIot.Pages.System.LED;
using AgriIot.Pages.System.Timing;
using AgriIot.Pages.System.Trigger;
using AgriIot.Serve;
using AgriIot.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System
{
    /// <summary>
    /// 系统设置界面。
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Zero until the first appearance, then one; accessed only through volatile reads and
        /// writes.
        /// </summary>
        private int m_dataLoad;
        private Api.Models.User m_userInfo;

        /// <summary>
        /// 获取或者设置是否强制更新状态。
        /// </summary>
        public bool IsDataReUpdate
        {
            get;
            set;
        }

        public SystemPage()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // True on the first appearance, or on any appearance while IsDataReUpdate is set,
            // since nothing here resets that property.
            if (Thread.VolatileRead(ref m_dataLoad) == 0
                || this.IsDataReUpdate)
            {
                Thread.VolatileWrite(ref this.m_dataLoad, 1);
            }
        }

        private void DeviceType_Tapped(object sender, EventArgs e)
        {
            // Not awaited, so the handler returns before navigation completes; each tap builds a
            // fresh page instance.
            this.Navigation.PushAsync(new IotDeviceTypePage());
        }

        private void TimingPlan_Tapped(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new TimingPlanPage());
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            // Both flags are cleared before the pop, so they are already reset when the previous
            // page reappears.
            AgriIot.Common.CommonCache.GetInstance().IsAdvancedMode = false;
            AgriIot.Common.CommonCache.GetInstance().Islogin = false;
            await this.Navigation.PopAsync();

        }

        

        private void Trigger_TapGestureRecognizer(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new TriggerPage());
        }

        private void LED_Tapped(object sender, EventArgs e)
        {
              this.Navigation.PushAsync(new LEDPage());
        }
    }
}
