/*
 * Password-change page: typing in the confirmation entry enables the save button, and saving runs
 * checks on user level, three non-empty entries and a matching new and confirmation password
 * before asking the API to change the password. The API status picks the outcome: 0 leaves the
 * page, -2 clears the cached login flag and returns to the root page, and any other status shows
 * the server's message.
 */
using System;
using AgriIot.Api;
using AgriIot.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PasswordModifyPage : ContentPage
    {
        /// <summary>
        /// Set once the back handler has popped the page, so further back taps do nothing.
        /// </summary>
        bool m_disposed;

        public PasswordModifyPage()
        {
            InitializeComponent();
            // Only edits in the confirmation entry are wired to enable the save button.
            entDstPwd2.TextChanged += EdtValue_TextChanged;
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Acts only while the button is disabled, so later edits leave it unchanged.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Levels above 3 are refused before any input is read, so level 4 gets the alert and
            // no API call.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            if (string.IsNullOrEmpty(entSrcPwd.Text))
            {
                await DisplayAlert(string.Empty, "没有输入旧密码，请重新填写", "确定");
                return;
            }

            if (string.IsNullOrEmpty(entDstPwd.Text))
            {
                await DisplayAlert(string.Empty, "没有输入新密码，请重新填写", "确定");
                return;
            }

            if (string.IsNullOrEmpty(entDstPwd2.Text))
            {
                await DisplayAlert(string.Empty, "没有输入确认密码，请重新填写", "确定");
                return;
            }

            // Comparison and the API call use trimmed text, so "abc " and "abc" count as matching.
            string sOldPwd = entSrcPwd.Text.Trim();
            string sNewPwd = entDstPwd.Text.Trim();
            string sConfirmPwd = entDstPwd2.Text.Trim();
            if (!sNewPwd.Equals(sConfirmPwd))
            {
                await DisplayAlert(string.Empty, "两次密码输入不一致，请重新填写", "确定");
                return;
            }

            var result = await ApiClient.GetInstance().ModifyUserPasswordAsync(sOldPwd, sNewPwd);
            if (result.Status == 0)
            {
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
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
