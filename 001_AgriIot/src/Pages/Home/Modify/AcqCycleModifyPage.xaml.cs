/*
 * Lets the user edit one device's acquisition cycle and save it through ApiClient. The constructor
 * fills the entry with the current cycle, and the first edit enables the save button. Saving
 * checks the user's level, then the entered text, before calling ModifyDeviceCycleAsync. On
 * success the parent's IsDataReUpdate flag is set to true before the page pops.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AcqCycleModifyPage : ContentPage
    {
        private int m_deviceId;
        private IDataUpdatable m_parentUpdate;
        public AcqCycleModifyPage(int devId, int acqCycle, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_deviceId = devId;
            m_parentUpdate = dataUpdatable;
            edtValue.Text = acqCycle.ToString();
            // The handler is attached after the initial Text is set, so filling in the current
            // value does not fire it and enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit enables the button; once it is enabled, later edits skip this
            // block.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users whose Level exceeds 3 are stopped before any validation or request.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入采集周期", "确定");
                return;
            }
            int cycle = 0;
            // This check runs before Convert.ToInt32, which throws on text it cannot parse.
            if (!BitUtils.IsVoildInt(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "采集周期无效,为正整数", "确定");
                return;
            }
            else
            {
                cycle = Convert.ToInt32(edtValue.Text);
                // Text such as "0" passes the integer check, converts to 0 and is rejected here.
                if (cycle <= 0)
                {
                    await DisplayAlert(string.Empty, "采集周期应大于0", "确定");
                    return;
                }
            }
            Result result = await ApiClient.GetInstance().ModifyDeviceCycleAsync(m_deviceId, cycle);
            // Status 0 is success and -2 is a login timeout. Any other status shows the server's
            // Msg and keeps the page open.
            if (result.Status == 0)
            {
                m_parentUpdate.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // Clears the cached login flag, then returns to the root page.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
