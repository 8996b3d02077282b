/*
 * Lets a user describe a new LED display and submit it through the API client. The constructor
 * fills three pickers and two switches with defaults and keeps the parent page's IDataUpdatable.
 * Typing a name enables the save button. The save handler checks the user's level, reads and
 * normalises the form, checks the name and code, and calls LEDAddAsync. On success it sets the
 * parent's reload flag and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLEDPage
    {
        /// <summary>
        /// Seven colour names shared as the item source of both colour pickers, so a picker's index
        /// is the same number for either colour.
        /// </summary>
        private readonly List<string> m_ColorMode = new List<string>
        {
            "红色",
            "绿色",
            "黄色",
            "蓝色",
            "紫色",
            "青色",
            "白色"
        };
        
        /// <summary>
        /// Set once the back handler has popped the page, so later back taps do nothing.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Parent page whose IsDataReUpdate flag is set after a successful add.
        /// </summary>
        private readonly IDataUpdatable m_parentReload;

        public AddLEDPage(IDataUpdatable updatable)
        {
            InitializeComponent();

            // Only the name box enables saving; editing other fields leaves the button as it is.
            lbl_LEDName.TextChanged += EdtValue_TextChanged;

            SexValue.ItemsSource = m_ColorMode;
            SexValue.SelectedItem = m_ColorMode[0];

            FontColor.ItemsSource = m_ColorMode;
            FontColor.SelectedItem = m_ColorMode[0];
            // Sorting by key makes picker index follow key order; reading index 0 throws if
            // LED_Model is empty.
            var lairdModelList =
                ComConstants.LED_Model.OrderBy(o => o.Key).ToDictionary(o => o.Key, p => p.Value)
                    .Values.ToList();
            Xinghao_Value.ItemsSource = lairdModelList;
            Xinghao_Value.SelectedItem = lairdModelList[0];
            swShowName.IsToggled = true;
            swShowTime.IsToggled = true;
            
            m_parentReload=updatable;
        }

        /// <summary>
        /// Runs on every keystroke but only changes the button the first time, while it is still
        /// disabled.
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (btnSave.IsEnabled == false)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Locking on the page together with the flag means repeated back taps pop at most
            // once.
            lock (this)
            {
                if (m_disposed==false)
                {
                    base.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnNext_Clicked(object sender, EventArgs e)
        {
            // Users above level 3 get a no-permission alert and nothing is read or sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty,"您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Empty or non-numeric text makes Convert.ToInt32 throw, which the catch below
                // reports with the network error alert.
                var screenCount = Convert.ToInt32(lbl_screenCount.Text);
                var regionCount = Convert.ToInt32(lbl_regionCount.Text);
                lbl_protocol.Text = "Led";
                var headColor = 0;
                var fontColor = 0;
                var model = 0;
                // Both branches amount to index plus one (index 0 gives 1, index 2 gives 3), so
                // the API gets 1-based codes; no selection, index -1, gives 0. The same holds for
                // the two pickers below.
                if (SexValue.SelectedIndex == 0)
                {
                    headColor = 1;
                }
                else
                {
                    headColor = SexValue.SelectedIndex + 1;
                }


                if (FontColor.SelectedIndex == 0)
                {
                    fontColor = 1;
                }
                else
                {
                    fontColor = FontColor.SelectedIndex + 1;
                }


                if (Xinghao_Value.SelectedIndex == 0)
                {
                    model = 1;
                }
                else
                {
                    model = Xinghao_Value.SelectedIndex + 1;
                }

                // Zero or negative counts fall back to defaults: entering -1 screens sends 2, and
                // 0 regions sends 4.
                if (screenCount == 0 || screenCount < 0)
                {
                    screenCount = 2;
                }

                if (regionCount == 0 || regionCount < 0)
                {
                    regionCount = 4;
                }

                var comType = 2;
                var name = lbl_LEDName.Text;

                if (string.IsNullOrEmpty(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败,名称不能为空");
                    return;
                }
                var comCode = lbl_comCode.Text;
                if (string.IsNullOrEmpty(comCode))
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败,编码不能为空");
                    return;
                }
                // The DTU code must be exactly 11 characters; a shorter or longer code stops the
                // save with an alert.
                if (lbl_comCode.Text.Length != 11)
                {
                    DependencyService.Get<IMessage>().ShortAlert("DTU编码长度为11位");
                    return;
                }
                // Built from the model number, not the colour: the second model gives "Color2".
                var headColorValue = "Color" + model.ToString();
                var result = await ApiClient.GetInstance().LEDAddAsync(name, comCode, comType, lbl_protocol.Text,
                    screenCount, regionCount, headColor, fontColor, swShowName.IsToggled,
                    swShowTime.IsToggled, headColorValue);
                // Status 0 means the add succeeded; any other status shows the server's message
                // and keeps the page open.
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate=true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                // Catches every exception from parsing or the API call and shows the same network
                // error alert.
                DependencyService.Get<IMessage>().ShortAlert("网络错误");
            }
        }

        private void PicMode_Toggled(object sender, EventArgs e)
        {
            var colorMode = string.Empty;
            var index = SexValue.SelectedIndex;
        }

        private void Switch_Tapped(object sender, EventArgs e)
        {
            // Tapping either row grid flips its switch; any other sender is ignored.
            var s = sender as Grid;
            if (s != null && s == layout_time)
            {
                swShowTime.IsToggled = !swShowTime.IsToggled;
            }
            else if (s != null && s == layout_name)
            {
                swShowName.IsToggled = !swShowName.IsToggled;
            }
        }
    }
}
