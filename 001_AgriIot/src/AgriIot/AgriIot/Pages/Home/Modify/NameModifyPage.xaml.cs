/*
 * Lets the user rename one device: the editor starts with the current name, the save button
 * becomes enabled on the first edit, and saving sends the trimmed name through the API client. On
 * success the parent is flagged for reloading before this page closes, status -2 clears the cached
 * login flag and returns to the root page, and any other status shows the returned message.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Modify
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NameModifyPage : ContentPage
    {
        private int m_deviceId;
        private Serve.IDataUpdatable m_parentReload;
        public NameModifyPage(int devId, string name, Serve.IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            this.m_deviceId = devId;
            this.m_parentReload = dataUpdatable;
            this.edtValue.Text = name;
            // Subscribed after the text is prefilled, so setting the initial name does not enable
            // saving.
            this.edtValue.TextChanged += EdtValue_TextChanged;

        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!this.btnSave.IsEnabled)
            {
                this.btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                this.btnSave.IsEnabled = true;
            }
        }
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Blank or whitespace-only input is rejected before any request; otherwise the text is
            // trimmed, so "  Pump 1 " is sent as "Pump 1".
            if (string.IsNullOrWhiteSpace(this.edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            string content = this.edtValue.Text.Trim();
            Result result = await ApiClient.GetInstance().ModifyDeviceNameAsync(m_deviceId, new IotStringInput()
            {
                Value = content,
            });
            if (result.Status == 0)
            {
                this.m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                Common.CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                await DisplayAlert(string.Empty, result.Msg, "确定");
            }
        }
    }
}
