/*
 * Shows and edits the settings of one LED screen, identified by the device id and name given to
 * the constructor. On appearing, the page fetches the LED entity from ApiClient, binds it to
 * stack_content and sets both color pickers from its stored color numbers. The handlers for color,
 * power, brightness and delete first check ApiClient's Level, then call the matching API method
 * and report the outcome as a toast or dialog. The name, time and device taps push child pages and
 * hand them this page, whose IsDataReUpdate flag makes the next OnAppearing reload the data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.LED
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class LEDInfoPage : IDataUpdatable
    {
        /// <summary>
        /// Set by the first back tap so that later taps do not pop the page again.
        /// </summary>
        private bool m_disposed;
        private readonly int m_devId;
        private readonly string m_devName;
        /// <summary>
        /// Stays null until a load succeeds, and the tap, power and brightness handlers return
        /// early while it is null.
        /// </summary>
        private IotLED m_valueInfo;
        // 刷新标记
        private int m_dataLoad;

        /// <summary>
        /// Makes OnAppearing reload the data even after the first load, and OnAppearing clears it
        /// once the request finishes.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        /// <summary>
        /// A color's list index is its color number, so a stored NameColor of 3 selects "黄色". Index
        /// 0 is an empty entry.
        /// </summary>
        private readonly List<string> m_ledColor = new List<string>() { "", "红色", "绿色", "黄色", "蓝色", "紫色", "青色", "白色" };

        public LEDInfoPage(int id,string devName)
        {
            InitializeComponent();
            m_devId = id;
            m_devName = devName;
            // Each picker gets its own copy of the list.
            SexFontValue.ItemsSource = m_ledColor.ToList();
            SexNameValue.ItemsSource = m_ledColor.ToList();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // m_dataLoad is 0 until the first load, so only the first appearance or a set
            // IsDataReUpdate triggers a request.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestData();
                // RequestData catches its own exceptions, so the flag is reset and the page counts
                // as loaded even when the request failed.
                IsDataReUpdate = false;
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }

            // Only Level 1 sees the delete button, while the edit handlers below refuse only
            // levels above 3.
            if (ApiClient.GetInstance().Level == 1)
            {
                del_btn.IsVisible = true;
            }
            else
            {
                del_btn.IsVisible = false;
            }
        }

        private async Task RequestData()
        {
            try
            {
                var tmp = await ApiClient.GetInstance().GetLEDEntityAsync(m_devId);
                if (tmp.Status == 0)
                {
                    m_valueInfo = tmp.Result;
                    // When the model code has an entry in LED_Model, it is replaced by the mapped
                    // text; otherwise value comes back empty and the raw code stays.
                    ComConstants.LED_Model.TryGetValue(m_valueInfo.Model, out var value);
                    if (!string.IsNullOrEmpty(value))
                    {
                        m_valueInfo.Model = value;
                    }                   

                    // The entity is bound before the pickers are positioned, and the picker
                    // indexes come straight from the stored color numbers.
                    stack_content.BindingContext = m_valueInfo;
                    SexNameValue.SelectedIndex = m_valueInfo.NameColor;
                    SexFontValue.SelectedIndex = m_valueInfo.FontColor;
                }
                else
                {
                    // A non-zero status shows the server's own message.
                    DependencyService.Get<IMessage>().ShortAlert(tmp.Msg);
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        async void PicNameColor_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The selected picker index is sent as the title color number.
            int fontnum = ColorValue(SexNameValue.SelectedIndex);
            
            try
            {
                var tmp = await ApiClient.GetInstance().ModifyLEDNameColorAsync(m_devId, fontnum);
                if (tmp.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("标题颜色已修改");
                }
                else
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }


        }

        async void RemoveLED_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Only the "是" button returns true; "否" leaves the LED untouched.
                var del = await DisplayAlert(string.Empty, "是否删除LED?", "是", "否");

                if (del)
                {
                    var tmp = await ApiClient.GetInstance().DeleteLEDAsync(m_devId);
                    if (tmp.Status == 0)
                    {
                        //保证顺序
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                }

            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the m_disposed flag together let only one back tap call PopAsync.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void DeviceName_Tapped(object sender, EventArgs e)
        {
            if (m_valueInfo == null)
                return;

            // Hands over the current name and this page so the child page can work from the loaded
            // value.
            Navigation.PushAsync(new LEDNameModifyPage(m_devId, m_valueInfo.Name, this));
        }

        private void Time_Tapped(object sender, EventArgs e)
        {
            if (m_valueInfo == null)
                return;

            // Requires a loaded entity, since SwitchTime comes from it.
            Navigation.PushAsync(new LEDTimeModifyPage(m_devId, m_valueInfo.SwitchTime, this));
        }

        //修改内容颜色
        async void PicMode_Toggled(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            int fontnum = ColorValue(SexFontValue.SelectedIndex);
            try
            {
                var tmp = await ApiClient.GetInstance().ModifyLEDFontColorAsync(m_devId, fontnum);
                // Success is silent here; only a non-zero status shows a dialog.
                if (tmp.Status != 0)
                {
                    await DisplayAlert(string.Empty, "修改失败", "确定");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        /// <summary>
        /// Every case returns its own value, and values outside 1 to 7 fall through unchanged, so
        /// index 0 gives 0 and index 5 gives 5.
        /// </summary>
        int ColorValue(int Color)
        {
            int number = Color;
            switch (number)
            {
                case 1: number = 1; break;
                case 2: number = 2; break;
                case 3: number = 3; break;
                case 4: number = 4; break;
                case 5: number = 5; break;
                case 6: number = 6; break;
                case 7: number = 7; break;
            }
            return number;
        }


        async void OnSwitch_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (m_valueInfo == null)
                    return;

                //获取switch状态
                if (!swOnwork.IsToggled)
                {
                    // The switch still shows the old state, so when it is off a power-up request
                    // is sent.
                    var tmp = await ApiClient.GetInstance().ModifyLEDPowerUpAsync(m_devId);
                    if (tmp.Status == 0)
                    {
                        // The switch flips only when the status is 0, so a failed request leaves
                        // it showing the previous state.
                        swOnwork.IsToggled = !swOnwork.IsToggled;
                        DependencyService.Get<IMessage>().ShortAlert("开机成功");
                    }
                }
                else
                {
                    if (swOnwork.IsToggled)
                    {
                        // When the switch is on, a power-off request is sent, and the switch flips
                        // back only if the status is 0.
                        var tmp = await ApiClient.GetInstance().ModifyLEDPowerOffAsync(m_devId);
                        if (tmp.Status == 0)
                        {
                            swOnwork.IsToggled = !swOnwork.IsToggled;
                            DependencyService.Get<IMessage>().ShortAlert("关机成功");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (m_valueInfo == null)
                return;
            // Passes the region count from the loaded entity together with the device name.
            Navigation.PushAsync(new LEDDevicePage(m_devId, m_devName, m_valueInfo.RegionCount, this));
        }

        //修改屏幕亮度
        async void Slider_DragCompleted(object sender, EventArgs e)
        {
            Slider slider = sender as Slider;
            if (slider != null)
            {
                // Convert.ToInt32 rounds the slider's double value to the nearest integer, and
                // halves go to the even neighbour: 42.5 becomes 42 and 43.5 becomes 44.
                int bright = Convert.ToInt32(slider.Value);
                await ModifyBrightnessAsync(bright);
            }
        }

        /// <summary>
        /// 修改亮度
        /// </summary>
        async Task ModifyBrightnessAsync(int bright)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (m_valueInfo == null)
                    return;

                // Uses the loaded entity's Id rather than m_devId, so nothing is sent until a load
                // has succeeded.
                var tmp = await ApiClient.GetInstance().ModifyLEDBrightnessAsync(m_valueInfo.Id, bright);
                if (tmp.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("亮度修改成功！");
                }
                else
                {
                    // On failure the server's message is shown in a dialog rather than fixed text.
                    await DisplayAlert(string.Empty, tmp.Msg, "确定");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }
    }
}
