/*
 * Lets the user edit a water-fertilizer device's system settings and view which of its host
 * devices are on, talking to the server through ApiClient for the device id given to the
 * constructor. Each time the page appears it loads the config (name plus two durations sent as
 * seconds), then a bitmask of device states that it turns into one list row per bit. The two
 * durations are picked in a shared time-picker popup; m_timeIndex records which entry opened it.
 * Save turns the durations back into whole seconds and PUTs the config. A second popup lists the
 * static volume choices.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Serve;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Setting
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLCPointSetingPage : ContentPage
    {
        /// <summary>
        /// Static, so one list is shared by every instance of the page; it is the item source of
        /// the volume popup.
        /// </summary>
        public static List<DataLogic.ConditionName> m_volume_values = new List<DataLogic.ConditionName> { new DataLogic.ConditionName { Name = "300" }, new DataLogic.ConditionName { Name = "500" }, new DataLogic.ConditionName { Name = "1000" }, new DataLogic.ConditionName { Name = "1500" }, new DataLogic.ConditionName { Name = "2000" }, new DataLogic.ConditionName { Name = "3000" }, new DataLogic.ConditionName { Name = "5000" } };
        private int m_deviceId;

        private DataLogic.ConditionName m_selectVolume;
        /// <summary>
        /// Which duration the open time picker edits: 0 is the pre-fertilizer water time, 1 is the
        /// post-fertilizer water time, -1 means none.
        /// </summary>
        private int m_timeIndex = -1;
        private TimeSpan m_timeSpan;
        private TimeSpan m_afterTimeSpan;

        public PLCPointSetingPage(int devId, string name)
        {

            InitializeComponent();
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lbl_title.Text = name;
            m_deviceId = devId;
        }
        /// <summary>
        /// Runs on every appearance, so returning to the page reloads both sets of data; the device
        /// request starts only after the config request has finished.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            await RequestGetConfig();
            await RequestGetHostDevices();
        }
        //获取系统配置
        private async Task RequestGetConfig()
        {
            try
            {
                // A non-zero Status is shown as the server's message; any exception, such as a
                // network failure, falls into the catch and shows a fixed network-error toast.
                EntityResult<SystemConfig> result = await ApiClient.GetInstance().GetWaterFertilizerWFMConfigDataAsync(m_deviceId);
                if (result.Status == 0)
                {
                    SystemConfig data = result.Result;
                    if (data != null)
                    {
                        entry_name.Text = data.Name;

                        // IfpDelay and IfpAdvance arrive as seconds. The full TimeSpan is kept for
                        // saving, but the entry shows only hours and minutes, e.g. 5400 s shows
                        // 01:30. Since hh is the hours component, a day or more wraps (90000 s
                        // shows 01:00).
                        m_timeSpan = TimeSpan.FromSeconds(data.IfpDelay);
                        entry_time.Text = m_timeSpan.ToString(@"hh\:mm");

                        m_afterTimeSpan = TimeSpan.FromSeconds(data.IfpAdvance);
                        entry_after_time.Text = m_afterTimeSpan.ToString(@"hh\:mm");
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        //获取设备列表
        private async Task RequestGetHostDevices()
        {
            try
            {
                // A result of 0 leaves report_type.ItemsSource as it was, so an earlier list stays
                // on screen.
                List<PageModel> values = new List<PageModel>();
                EntityResult<long> result = await ApiClient.GetInstance().GetWaterFertilizerHostDeviceDataAsync(m_deviceId);
                if (result.Status == 0)
                {
                    long realData = result.Result;
                    if (realData != 0)
                    {
                        // The binary string is used only for its length, which is the highest set
                        // bit's index plus one. Example: 5 is "101", so three rows: bit 0 true,
                        // bit 1 false, bit 2 true. A negative value yields 64 characters, so all
                        // 64 bits are read.
                        String bin = Convert.ToString(realData, 2);
                        for (int i = 0; i < bin.Length; i++)
                        {
                            bool value = ((realData >> i) & 1) == 1 ? true : false;
                            // Bit position i picks the label, so the row order follows the bit
                            // order of the server's value.
                            PageModel m = new PageModel { Name = GetReName(i), Status = value };
                            values.Add(m);
                        }
                        report_type.ItemsSource = values;
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Maps a bit index to a fixed label: EC and PH sensors, pressure gauges, flow meter, tank
        /// levels, per-tank flows, pumps, mother-liquor valves and fill valves in blocks of six.
        /// Any index above 41 gets the generic label.
        /// </summary>
        private string GetReName(int i)
        {

            if (i == 0)
                return "EC传感器1";
            if (i == 1)
                return "EC传感器2";
            if (i == 2)
                return "PH传感器1";
            if (i == 3)
                return "PH传感器2";
            if (i == 4)
                return "主管出口压力表";
            if (i == 5)
                return "主管入口压力表";
            if (i == 6)
                return "主管流量计";
            if (i == 7)
                return "蓄水池液位";
            if (i == 8)
                return "肥料桶1液位";
            if (i == 9)
                return "肥料桶2液位";
            if (i == 10)
                return "肥料桶3液位";
            if (i == 11)
                return "肥料桶4液位";
            if (i == 12)
                return "肥料桶5液位";
            if (i == 13)
                return "酸/碱桶6液位";
            if (i == 14)
                return "肥料桶1流量";
            if (i == 15)
                return "肥料桶2流量";
            if (i == 16)
                return "肥料桶3流量";
            if (i == 17)
                return "肥料桶4流量";
            if (i == 18)
                return "肥料桶5流量";
            if (i == 19)
                return "酸/碱桶6流量";
            if (i == 20)
                return "深井泵";
            if (i == 21)
                return "管道泵";
            if (i == 22)
                return "吸肥泵";
            if (i == 23)
                return "肥料桶1搅拌泵";
            if (i == 24)
                return "肥料桶2搅拌泵";
            if (i == 25)
                return "肥料桶3搅拌泵";
            if (i == 26)
                return "肥料桶4搅拌泵";
            if (i == 27)
                return "肥料桶5搅拌泵";
            if (i == 28)
                return "酸/碱桶6搅拌泵";
            if (i == 29)
                return "肥料桶1母液阀";
            if (i == 30)
                return "肥料桶2母液阀";
            if (i == 31)
                return "肥料桶3母液阀";
            if (i == 32)
                return "肥料桶4母液阀";
            if (i == 33)
                return "肥料桶5母液阀";
            if (i == 34)
                return "酸/碱桶6母液阀";
            if (i == 35)
                return "肥料桶1注水阀";
            if (i == 36)
                return "肥料桶2注水阀";
            if (i == 37)
                return "肥料桶3注水阀";
            if (i == 38)
                return "肥料桶4注水阀";
            if (i == 39)
                return "肥料桶5注水阀";
            if (i == 40)
                return "酸/碱桶6注水阀";
            if (i == 41)
                return "000000";
            return "其它";
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Only the name is validated here; the durations come from the picker or the last load,
        /// and both default to 00:00 if neither has set them.
        /// </summary>
        private async void Save_Tapped(object sender, EventArgs e)
        {
            string name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入系统名称");
                return;
            }
            int idelayvalue = 0;
            if (m_timeSpan != null)
            {
                // Rounds up to whole seconds, e.g. 90.2 s becomes 91, because the API takes int
                // seconds.
                idelayvalue = decimal.ToInt32(Math.Ceiling(Convert.ToDecimal(m_timeSpan.TotalSeconds)));
                    
            }
            
            int iadvanceValue = 0;
            if (m_timeSpan != null)
            {
                    

                iadvanceValue = decimal.ToInt32(Math.Ceiling(Convert.ToDecimal(m_afterTimeSpan.TotalSeconds)));
                    
            }
            
                await RequestPutConfig(name, idelayvalue, iadvanceValue);
        }

        private async Task RequestPutConfig(string name, int time, int afterTime)
        {
            try
            {
                // LogoUri is sent as null with every save.
                SystemConfig config = new SystemConfig { Name = name, LogoUri = null, IfpDelay = time, IfpAdvance = afterTime };

                Api.Models.Result result = await ApiClient.GetInstance().PutWaterFertilizerSystemConfigDataAsync(m_deviceId, config);
                if (result.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Only restyles the tapped label as a link (blue, underlined); it sends no request.
        /// </summary>
        private void NowWater_Tapped(object sender, EventArgs e)
        {
            Label lbl = sender as Label;
            if (lbl != null)
            {
                lbl.TextColor = Color.Blue;
                lbl.TextDecorations = TextDecorations.Underline;
            }
        }

        /// <summary>
        /// Only a CustomEntry sender opens the volume list; the keyboard is hidden either way so
        /// the popup replaces typing.
        /// </summary>
        private void Volume_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry)
            {
                peifang_listview.ItemsSource = m_volume_values;
                ShowPopPeifangView(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }
        /// <summary>
        /// The overlay, the group container and the list popup all share one visibility flag.
        /// </summary>
        private void ShowPopPeifangView(bool bShow)//显示配方弹出页
        {

            bgStack.IsVisible = groupView.IsVisible = pop_listview.IsVisible = bShow;
        }
        /// <summary>
        /// Tapping the dimmed overlay closes both popups. customView is hidden here because
        /// ShowPopPeifangView does not touch it.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopPeifangView(false);
            customView.IsVisible = false;
        }

        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowPopPeifangView(false);
            DataLogic.ConditionName data = e.SelectedItem as DataLogic.ConditionName;
            if (data != null)
            {
                // The chosen volume is kept only in this field; the entry text is not set here.
                m_selectVolume = data;
            }
            // Clearing the selection lets the same item fire again when tapped later. Clearing
            // also raises ItemSelected with a null item, which the null check above ignores.
            peifang_listview.SelectedItem = null;
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            CustomEntry entry = sender as CustomEntry;
            // The IsFocused check skips focus events raised after the entry has already lost
            // focus.
            if (entry != null && entry.IsFocused)
            {
                if (entry_time == entry)
                {
                    m_timeIndex = 0;
                }
                else if (entry_after_time == entry)
                {
                    m_timeIndex = 1;
                }

                // The picker is shown even if the entry is neither duration field, in which case
                // m_timeIndex keeps its old value.
                ShowTimePicker(true);
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            TimeSpan time = new_timepicker.ReciveTime;
            // Must run before ShowTimePicker(false), which resets m_timeIndex to -1; with -1 the
            // switch matches no case and nothing is stored.
            switch (m_timeIndex)
            {
                case 0://肥前水时长
                    m_timeSpan = time;
                    entry_time.Text = m_timeSpan.ToString(@"hh\:mm");
                    break;
                case 1://肥后水时长
                    m_afterTimeSpan = time;
                    entry_after_time.Text = m_afterTimeSpan.ToString(@"hh\:mm");
                    break;
            }
            ShowTimePicker(false);
        }

        private void ShowTimePicker(bool bshow)//显示时间选择控件
        {
            if (bshow)
            {
                // Every opening starts the picker at 00:00:00, not at the entry's current value.
                new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                // Resetting on close means a later confirm cannot write into the field that was
                // edited last time.
                m_timeIndex = -1;
            }
            bgStack.IsVisible = groupView.IsVisible = customView.IsVisible = bshow;
            new_timepicker.IsShowTimePicker = bshow;
        }


    }
}
