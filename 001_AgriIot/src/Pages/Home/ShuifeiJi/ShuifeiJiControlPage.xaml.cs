/*
 * Acts as the hub page of one device. It keeps the name, id and online flag given to its
 * constructor, shows the name and a coloured online or offline label, and pushes one sub-page onto
 * the navigation stack for each tapped entry. Every sub-page gets the device id. The control,
 * pump-house and settings pages also get the name, and the pump-house page also gets the online
 * flag. The back button pops this page.
 */
using AgriIot.Pages.Home.ShuifeiJi.Page;
using AgriIot.Pages.Home.ShuifeiJi.Page.Program;
using AgriIot.Pages.Home.ShuifeiJi.Page.Setting;
using AgriIot.Pages.Home.ShuifeiJi.Page.Statistic;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi
{
    /// <summary>
    /// 水肥机(新接入, ComCode 以 05 开头)的主页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShuifeiJiControlPage : ContentPage
    {
        private readonly int m_deviceId;
        private readonly string m_deviceName;
        /// <summary>
        /// Read once at construction and never refreshed here, so the label always shows the state
        /// the caller passed in.
        /// </summary>
        private readonly bool m_isOnline;

        public ShuifeiJiControlPage(string name, int id, bool online)
        {
            InitializeComponent();
            m_deviceName = name;
            m_deviceId = id;
            m_isOnline = online;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set in OnAppearing rather than in the constructor, where the named labels already
            // exist after InitializeComponent, so the labels are written again each time the page
            // comes back to the top of the stack.
            lblTitle.Text = m_deviceName;
            lblOnline.Text = m_isOnline ? "在线" : "离线";
            lblOnline.TextColor = m_isOnline ? Color.FromHex("#23AC38") : Color.Red;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        //设备管理
        private void Control_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DeviceControlPage(m_deviceId, m_deviceName));
        }

        //程序设置
        private void Program_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ProgramSetingPage(m_deviceId));
        }

        //程序灌溉记录
        private void Records_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DRANORORecordsPage(m_deviceId));
        }

        //灌溉统计
        private void Statistic_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DRANORODataStatisticPage(m_deviceId));
        }

        //报警信息
        private void Alarms_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AlarmsPage(m_deviceId));
        }

        //日志管理
        private void Logs_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new LogsPage(m_deviceId));
        }

        //泵房设置
        private void BengFang_Tapped(object sender, EventArgs e)
        {
            // This is the only sub-page that receives the online flag, so it can show the same
            // state without asking again.
            Navigation.PushAsync(new BengFangSetingPage(m_deviceId, m_deviceName, m_isOnline));
        }

        //水肥机设置
        private void Setting_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ShuifeiJiSettingPage(m_deviceId, m_deviceName));
        }
    }
}
