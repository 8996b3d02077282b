/*
 * Lets the user rename one LED entry: the editor starts with the current name, the first edit
 * enables saving, and saving sends the id and new text through the shared API client. Success
 * flags the parent for reload and pops back; status -2 clears the cached login flag and returns to
 * the root page.
 */
using AgriIot.Api;
using AgriIot.Common;
using AgriIot.Serve;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LEDNameModifyPage : ContentPage
    {
        readonly int m_id;
        readonly IDataUpdatable m_parentReload;
        public LEDNameModifyPage(int id, string name, IDataUpdatable dataReload)
        {
            InitializeComponent();
            m_id = id;
            edtValue.Text = name;
            // Subscribed after the initial text is set, so loading the existing name does not
            // enable saving.
            edtValue.TextChanged += EdtValue_TextChanged;
            m_parentReload = dataReload;
        }

        private void IbtnBack_Click(Object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first change restyles and enables the button; later keystrokes skip this
            // block.
            if (false == btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users whose level is above 3 are refused before any validation or request.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入名称", "确定");
                return;
            }
            string strName = edtValue.Text;
            var returnValue = await ApiClient.GetInstance().ModifyLEDNameAsync(m_id, strName);
            if (returnValue.Status == 0)
            {
                m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (returnValue.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
            {
                // Any other status shows the server's message and leaves the page open for another
                // attempt.
                await DisplayAlert(string.Empty, returnValue.Msg, "确定");
            }
        }
    }
}
