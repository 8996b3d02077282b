/*
 * Form page for adding a video device: it checks the entered fields one by one, then sends them
 * with the chosen device type through ApiClient.PostVideoAsync and returns to the previous page on
 * success. The picker fills from m_TypeMode, and PicMode_Toggled copies the picked label into
 * TypeName, which the save handler requires. A separate overlay made of bgStack, groupStack and
 * group_listview is shown or hidden as a unit by UpdateGroupList and is bound to m_typeList.
 */
using AgriIot.Api;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Video
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoAddPage : ContentPage
    {
        /// <summary>
        /// Holds the picked type label; it stays empty until PicMode_Toggled runs, and saving is
        /// refused while it is empty.
        /// </summary>
        private string TypeName = string.Empty;
        private readonly List<ShowName> m_typeList = new List<ShowName>();
        private readonly List<string> m_TypeMode = new List<string>() {"球机","枪机" };
        /// <summary>
        /// Set once the page has been popped, so repeated back taps do not pop a second page.
        /// </summary>
        private bool m_disposed;

        public VideoAddPage()
        {
            InitializeComponent();

            entry_name.TextChanged += EdtValue_TextChanged;
            SexValue.ItemsSource = m_TypeMode;
            // Preselects the first of the two type labels in the picker.
            SexValue.SelectedItem = m_TypeMode[0];
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            entry_name.Focus();
        }

        /// <summary>
        /// Enables the save button on the first text change in the name field and sets its
        /// background; later changes find it enabled and do nothing.
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        private void InitVideoType()
        {
            m_typeList.Add(new ShowName { Name = "球机" });
            m_typeList.Add(new ShowName { Name = "枪机" });
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Checking and setting the flag under one lock lets only one back tap issue PopAsync.
            lock (this)
            {
                if (!m_disposed)
                {
                    // 回到主界面
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Users whose Level is above 3 are turned away before any field is read.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            try
            {
                // 校验输入
                string name = entry_name.Text;
                if (string.IsNullOrEmpty(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备名称");
                    return;
                }
                string code = entry_code.Text;
                if (string.IsNullOrEmpty(code))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备编码");
                    return;
                }
                string appKey = entry_key.Text;
                if (string.IsNullOrEmpty(appKey))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备APPKEY");
                    return;
                }
                string appSecret = entry_secret.Text;
                if (string.IsNullOrEmpty(appSecret))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备APPSECRET");
                    return;
                }
                string tdh = entry_TDH.Text;
                if (string.IsNullOrEmpty(tdh))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入设备通道号");
                    return;
                }
                // The channel number must pass BitUtils.IsVoildInt; otherwise the positive-integer
                // message is shown. The raw text, not a parsed number, is what gets sent.
                if (BitUtils.IsVoildInt(tdh))
                {
                    Convert.ToInt32(tdh);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("通道号为正整数");
                    return;
                }
                string addr = entry_addr.Text;
                if (string.IsNullOrEmpty(addr))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入播放地址");
                    return;
                }
                if (string.IsNullOrEmpty(TypeName))
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择设备类型");
                    return;
                }
                var res = await ApiClient.GetInstance().PostVideoAsync(name, code, TypeName, appKey, appSecret, tdh, addr);
                // Status 0 means the device was added; any other status shows the server's own
                // message and keeps the page open.
                if (0 == res.Status)
                {
                    // Popping and the toast are posted to the main thread because they touch the
                    // UI after the awaited call.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("设备添加成功");
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        #region 设备分组
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            UpdateGroupList(false);
        }

        private void group_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            UpdateGroupList(false);
        }
        #endregion

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            UpdateGroupList(true);
            // Clearing ItemsSource before assigning it again makes the list view reload the
            // current contents of m_typeList.
            group_listview.ItemsSource = null;
            group_listview.ItemsSource = m_typeList;
        }

        /// <summary>
        /// Shows or hides the backdrop, the panel and the list together, so they never show
        /// different states.
        /// </summary>
        private void UpdateGroupList(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                group_listview.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                group_listview.IsVisible = false;
            }
        }

        private void PicMode_Toggled(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is picked, so only indexes 0 to Count-1 are used;
            // for example, index 1 gives the second label.
            if(SexValue.SelectedIndex >= 0 && m_TypeMode.Count> SexValue.SelectedIndex)
            {
                TypeName = m_TypeMode[SexValue.SelectedIndex];
            }
        }
    }
}
