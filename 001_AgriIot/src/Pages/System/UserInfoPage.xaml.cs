/*
 * Shows the signed-in user's profile, keeps a stored push-speech switch, opens per-field edit
 * pages and replaces the head image. The constructor loads the saved switch state before it
 * subscribes to Toggled, so the first assignment is not written back. OnAppearing refetches the
 * user only when the parent updater's IsDataReUpdate flag is set, then rebinds the page and
 * refreshes the level label and head image. Edit pages get the same User object and the same
 * updater. A new head image is captured or picked, uploaded, and then saved through a full profile
 * update.
 */
using System;

using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.PlatServe;
using AgriIot.Serve;
using AgriIot.Utils;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserInfoPage : ContentPage
    {
        /// <summary>
        /// Set once the back button has popped the page, so later taps do nothing.
        /// </summary>
        private bool m_disposed;
        private User m_userInfo;
        /// <summary>
        /// Its IsDataReUpdate flag decides whether OnAppearing reloads the user from the server. It
        /// is handed on to every field edit page.
        /// </summary>
        private IDataUpdatable m_parentUpdate;

        public UserInfoPage(User user, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_userInfo = user;
            m_parentUpdate = dataUpdatable;
            // Runs before the Toggled subscription below, so setting the stored value here does
            // not call the handler and write the preference again.
            InitIsPush();
            swNetwork.Toggled += ChkRememberPassword_CheckedChanged;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // For example, when an edit page returns and the flag is set, the profile is fetched
            // again before anything is shown.
            if (m_parentUpdate.IsDataReUpdate)
            {
                await RequestUser();
            }
            // Assigned after the await, so the bindings see the refetched object and not the one
            // passed to the constructor.
            BindingContext = m_userInfo;
            UpdateUserViews();
        }

        private void ChkRememberPassword_CheckedChanged(object sender, ToggledEventArgs e)
        {
            var b = e.Value;
            swNetwork.IsToggled = b;
            var userPref = DependencyService.Get<IUserPreferences>();
            // Saved under the same key that InitIsPush reads, so the choice persists across visits
            // to this page.
            userPref.SetBoolean("isPushSpeech", b);
        }

        /// <summary>
        /// 从系统设置中加载参数
        /// </summary>
        private void InitIsPush()
        {
            var userPref = DependencyService.Get<IUserPreferences>();
            var isPushSpeech = userPref.GetBoolean("isPushSpeech");
            swNetwork.IsToggled = isPushSpeech;
        }

        private async global::System.Threading.Tasks.Task RequestUser()
        {
            try
            {
                var dt = await ApiClient.GetInstance().GetUserAsync();
                // Status 0 replaces the cached user. Status -10 shows a network alert. Any other
                // status keeps the previous user without a message.
                if (dt.Status == 0)
                {
                    m_userInfo = dt.Result;
                }
                else if (dt.Status == -10)
                {
                    DependencyService.Get<IMessage>().ShortAlert("网络异常");
                }
            }
            catch (Exception ex)
            {
                // Any exception shows the weak-network alert and leaves m_userInfo as it was.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void UpdateUserViews()
        {
            try
            {
                // Level is compared against the integer values of the enum. A level outside these
                // four cases leaves lblLevel with its previous text.
                switch (m_userInfo.Level)
                {
                    case (int)UserLevelCodeEnum.Manage:
                        lblLevel.Text = "管理员";
                        break;
                    case (int)UserLevelCodeEnum.Test:
                        lblLevel.Text = "测试账户";
                        break;
                    case (int)UserLevelCodeEnum.Operater:
                        lblLevel.Text = "操作员";
                        break;
                    case (int)UserLevelCodeEnum.Observer:
                        lblLevel.Text = "查看员";
                        break;
                }

                // An empty or null path falls back to the bundled default image.
                if (string.IsNullOrEmpty(m_userInfo.HeadPath))
                {
                    img_head.Source = "head_user.png";
                }
                else
                {
                    try
                    {
                        // Caching is off so that a newly uploaded head image is fetched again
                        // rather than served from cache. A relative or malformed path makes the
                        // Uri constructor throw, and the catch below falls back to the default
                        // image.
                        img_head.Source = new UriImageSource
                        {
                            CachingEnabled = false,
                            Uri = new Uri(m_userInfo.HeadPath)
                        };

                    }
                    catch(Exception ex)
                    {
                        img_head.Source = "head_user.png";
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures in the outer block, such as m_userInfo being null, with the same
                // network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together let only the first tap pop the page. Any later tap
            // finds m_disposed set and does nothing.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void RealName_Tapped(object sender, EventArgs e)
        {

            if (m_userInfo == null)
            {
                return;
            }
            // Each field editor gets the shared user, that field's current value, the enum member
            // that selects the field, and the parent updater.
            Navigation.PushAsync(new UserModifyPage(m_userInfo, m_userInfo.RealName, UserModifyEnum.U_RealName, m_parentUpdate));
        }

        private void Phone_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserModifyPage(m_userInfo, m_userInfo.Phone, UserModifyEnum.U_Phone, m_parentUpdate));
        }

        private void Email_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserModifyPage(m_userInfo, m_userInfo.Email, UserModifyEnum.U_Email, m_parentUpdate));
        }

        private void Wechat_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            Navigation.PushAsync(new UserModifyPage(m_userInfo, m_userInfo.Wechat, UserModifyEnum.U_Wechat, m_parentUpdate));
        }

        private void ModifyPassword_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }
            // The password page takes no user data, but the null check still runs first.
            Navigation.PushAsync(new PasswordModifyPage());
        }

        private void NickName_Tapped(object sender, EventArgs e)
        {
            if (m_userInfo == null)
            {
                return;
            }

            Navigation.PushAsync(new UserModifyPage(m_userInfo, m_userInfo.NickName, UserModifyEnum.U_NickName, m_parentUpdate));
        }

        private async void HeadImage_Tapped(object sender, EventArgs e)
        {
            // The action sheet returns the text of the tapped button. Only the two exact option
            // strings match a case. A dismissal falls through with pickFile still null, so nothing
            // is uploaded.
            string action = await DisplayActionSheet("", "", "", new string[] { "拍照", "从相册选择" });
            MediaFile pickFile = null;
            // The media plugin must be initialized before its availability flags below are read.
            await CrossMedia.Current.Initialize();
            switch (action)
            {
                case "拍照":
                    if (await LocalPermission.CheckPermissionCammer())
                    {
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert(string.Empty, "未找到可用摄像头", "确认");
                            return;
                        }
                        // Captures a medium-size photo saved under a fixed directory and file
                        // name. A null result means the user cancelled the camera.
                        MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium,
                            Directory = "SjBIdrPics",
                            Name = "SjBIdr.jpg"
                        });
                        if (file == null)
                        {
                            return;
                        }
                        else
                        {
                            pickFile = file;
                        }
                    }
                    else
                    {
                        // When permission is refused, pickFile stays null and the upload block is
                        // skipped.
                        DependencyService.Get<IMessage>().ShortAlert("拍照权限被拒绝");
                    }
                    break;
                case "从相册选择":
                    if (await LocalPermission.CheckPermissionImg())
                    {
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert(string.Empty, "未获得权限读取相册", "确认");
                        }

                        var pickedFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.MaxWidthHeight
                        }) ;

                        if (pickedFile == null)
                        {
                            return;
                        }
                        else
                        {
                            pickFile = pickedFile;
                        }
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
            }

            // Only a photo that was actually captured or picked reaches the upload.
            if(pickFile != null)
            {
                var successful = false;
                try
                {
                    // The image is uploaded first. Its returned Data.Src becomes the new HeadPath,
                    // while the other fields are copied from m_userInfo so the modify call sends
                    // them back unchanged.
                    var dt = await ApiClient.GetInstance().PostImagesFile(pickFile, "user");
                    if (dt.Code == 0 && dt.Data != null)
                    {
                        successful = true;
                        var input = new UserInput
                        {
                            RealName = m_userInfo.RealName,
                            Phone = m_userInfo.Phone,
                            Email = m_userInfo.Email,
                            NickName = m_userInfo.NickName,
                            Sign = m_userInfo.Sign,
                            Wechat = m_userInfo.Wechat,
                            HeadPath = dt.Data.Src
                        };
                        // A Status of 0 shows a success toast. Otherwise the server's Msg is shown
                        // in an alert.
                        var dt1 = await ApiClient.GetInstance().ModifyUserInfoAsync(input);
                        if (dt1.Status == 0)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("修改成功！");
                        }
                        else
                        {
                            await DisplayAlert(string.Empty, dt1.Msg, "确定");
                        }
                    }
                }
                catch
                {
                    await DisplayAlert(string.Empty, "设备图像上传失败", "确定");
                    successful = false;
                }

                // successful is set as soon as the upload returns data, separately from the modify
                // result. It is cleared only by the exception path.
                if(successful)
                {
                    try
                    {
                        // Shows the local picked file by reopening its stream each time the image
                        // loads, rather than loading the uploaded URL.
                        img_head.Source = ImageSource.FromStream(() =>
                        {
                            return pickFile.GetStream();
                        });
                    }
                    catch { }
                }
            }
        }
    }
}
