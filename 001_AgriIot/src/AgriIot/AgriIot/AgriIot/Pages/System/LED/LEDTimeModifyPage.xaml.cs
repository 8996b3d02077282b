/*
 * Lets the user change the LED switch time for the item given by id, with the field prefilled from
 * the current time. The first edit enables and restyles Save. Saving checks the user level, then
 * requires a positive integer, then sends it through ApiClient. On success the parent page is
 * flagged to reload and this page closes. On a session timeout the login flag is cleared and
 * navigation returns to the root.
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
    public partial class LEDTimeModifyPage : ContentPage
    {
        private readonly int m_id;
        private IDataUpdatable m_parentReload;
        public LEDTimeModifyPage(int id,int time, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_id = id;
            edtValue.Text = Convert.ToString(time);
            // Subscribing after the prefill means setting the initial text does not enable Save,
            // so it only turns on after a real edit.
            edtValue.TextChanged += EdtValue_TextChanged;
            m_parentReload = dataUpdatable;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            _ = Navigation.PopAsync();
        }

        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only the first edit restyles and enables the button; later edits skip this block.
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users with a Level above 3 are refused before the input is validated.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            if (string.IsNullOrEmpty(edtValue.Text))
            {
                await DisplayAlert(string.Empty, "请输入切换时间", "确定");
                return;
            }

            // Surrounding spaces are tolerated, so " 30 " parses as 30.
            if (!int.TryParse(edtValue.Text.Trim(),out var time))
            {
                await DisplayAlert(string.Empty, "切换时间无效", "确定");
                return;
            }
            // Zero and negative values are refused.
            if (time <= 0)
            {
                await DisplayAlert(string.Empty, "切换时间应大于0", "确定");
                return;
            }

            var result = await ApiClient.GetInstance().ModifyLEDSwitchTimeAsync(m_id, time);
            if (result.Status == 0)
            {
                // Setting this flag on the caller's IDataUpdatable tells it to reload its data.
                m_parentReload.IsDataReUpdate = true;
                await Navigation.PopAsync();
            }
            else if (result.Status == -2)
            {
                await DisplayAlert(string.Empty, "登录超时，请重新登录", "确定");
                // Status -2 is handled as an expired login: the cached flag is cleared before
                // returning to the root page.
                CommonCache.GetInstance().Islogin = false;
                await Navigation.PopToRootAsync();
            }
            else
                await DisplayAlert(string.Empty, result.Msg, "确定");

        }
    }
}
