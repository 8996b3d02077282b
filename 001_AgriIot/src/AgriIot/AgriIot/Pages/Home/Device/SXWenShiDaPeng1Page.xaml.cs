/*
 * Edits the selected point's value from a popup. The click handler checks the user's level,
 * validates the entered text as numeric and sends it to the server for m_selectModel, changing the
 * local value only on success. It then closes the popup and hides the keyboard, and a background
 * tap also closes the popup.
 */
using System;
using AgriIot.Api;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
    public partial class SXWenShiDaPeng1Page
    {
        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Users above level 3 get the alert and return here, so the popup stays open.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty,"您无权限进行此操作","确定");
                return;
            }
            // Any sender other than the confirm control skips the update and only closes the
            // popup.
            if (sender == Entry_Confirm)
            {
                try
                {
                    string input = Entry_Number.Text;
                    if (string.IsNullOrEmpty(input))
                    {
                        ShowPopViews(false, "");
                        DependencyService.Get<IMessage>().ShortAlert("请输入值");
                        return;
                    }
                    if (BitUtils.IsNumeric(input))
                    {
                        // Status 0 counts as success; only then is the local value replaced, so it
                        // keeps matching the server.
                        if((await ApiClient.GetInstance().SetPointValueAsync(m_selectModel.Id,input)).Status==0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功");
                            m_selectModel.Value = input;
                        }
                        else
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改失败");
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请输入有效数字");
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改失败");
                }
            }
            // Reached after success, failure, an exception or a non-confirm sender.
            ShowPopViews(false, "");
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false,"");
        }
    }
}
