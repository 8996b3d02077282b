/*
 * Lets the user enter handling text for one alarm, optionally attach a photo, and submit both to
 * the server. Tapping the add-image control offers camera or gallery, uploads the chosen file at
 * once, and keeps the returned server path in m_imagesNames. Saving later sends that path together
 * with the trimmed text and the alarm's category. When the server returns status 0, the previous
 * page's IDataUpdatable is flagged and this page pops itself; otherwise the server message is
 * shown.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmHandlePage : ContentPage
    {
        /// <summary>
        /// The alarm being handled; its Id addresses the update call and its Category is sent back
        /// unchanged.
        /// </summary>
        readonly AlarmDataModel m_alarmModel;
        /// <summary>
        /// Holds only the latest uploaded path, since each successful upload overwrites it, so at
        /// most one image goes with the save; it stays empty if nothing was uploaded.
        /// </summary>
        String m_imagesNames = string.Empty;                                // 文件服务器返回的带文件名的图片路径,用于上传时传入
        List<ConditionName> m_collectionImages = new List<ConditionName>(); // 绑定在用于上传图片的listView上的图片名称集合
        /// <summary>
        /// Its reload flag is set only after a successful save, so the caller can tell the data
        /// changed.
        /// </summary>
        IDataUpdatable m_parentReload;                                      // 前一个界面，数据更新用

        public AlarmHandlePage(AlarmDataModel alarmModel, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            m_alarmModel = alarmModel;
            m_parentReload = dataUpdatable;

            // Subscribed after InitializeComponent because edtValue exists only once the XAML
            // layout is loaded.
            edtValue.TextChanged += EdtValue_TextChanged;
        }

        // 返回
        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        // 输入文本的同时，按钮颜色给变
        void EdtValue_TextChanged(object Sender, TextChangedEventArgs e)
        {
            // Only the first text change while the button is disabled does any work; later
            // keystrokes find it already enabled.
            if (!(btnSave.IsEnabled))
            {
                btnSave.BackgroundColor = Color.FromHex("#FFFFFF");
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Empty or whitespace-only input stops here with a prompt, so no request is sent.
            string text = edtValue.Text.Trim();
            if (string.IsNullOrEmpty(text))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入报警处理信息");
                return;
            }

            IotHandleInput iot = new IotHandleInput() { Category = m_alarmModel.Category, Content = text, Image = m_imagesNames };
            try
            {
                // Any exception from this call, such as a network failure, lands in the catch
                // below and is reported as a weak-network message.
                Result result = await ApiClient.GetInstance().PutHandleAlarmAsync(m_alarmModel.Id, iot);
                if(result.Status == 0)
                {
                    // The flag is set before popping, so it is already true when the previous page
                    // becomes visible again.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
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

        /// <summary>
        /// 点击加号图片
        /// 获取相机
        /// </summary>
        void ImageRecognizer_Tapped(object sender, EventArgs e)
        {
            PhotoClickAsync();
        }

        // 获取相机的权限
        async void PhotoClickAsync()
        {
            // The returned string is the text of the tapped option and is matched against the two
            // case labels below; any other result, such as dismissing the sheet, matches neither
            // case, so pickFile stays null and nothing is uploaded.
            string data = await DisplayActionSheet("", "", "", "拍照", "从相册选择");

            Plugin.Media.Abstractions.MediaFile pickFile = null;

            switch (data)
            {
                case "拍照":
                    if (await LocalPermission.CheckPermissionCammer())
                    {
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert("错误提示", "未找到可用摄像头", "确认");
                            return;
                        }
                        // Captures a small photo under a fixed directory and file name; a null
                        // result means the capture was cancelled.
                        var result = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            Directory = "SjBIdrPics",
                            Name = "SjBIdr.jpg"
                        });
                        if (result == null) return;
                        pickFile = result;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
                case "从相册选择":
                    if (await LocalPermission.CheckPermissionCammer())
                    {
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert("错误提示", "未获得权限读取相册", "确认");
                            return;
                        }
                        // Picks at medium size, unlike the small size used for camera captures;
                        // null again means cancelled.
                        var result = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium,
                        });
                        if (result == null) return;
                        pickFile = result;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
            }

            if (pickFile != null)
            {
                try
                {
                    // Cleared before the upload, so after a success the list holds exactly one
                    // entry, whose Id is 0.
                    m_collectionImages.Clear();
                    // A nonzero Code or null Data leaves m_imagesNames unchanged and shows no
                    // message.
                    ImageFileModel imgRes = await ApiClient.GetInstance().PostImagesFile(pickFile, "alarm");
                    if (imgRes.Code == 0 && imgRes.Data != null)
                    {
                        m_imagesNames = imgRes.Data.Src;
                        m_collectionImages.Add(new ConditionName() { Id = m_collectionImages.Count, Name = m_imagesNames });
                        UploadCollectionImages();
                    }
                }
                catch
                {
                    await DisplayAlert(string.Empty, "设备图像上传失败", "确定");
                }
            }
        }

        void UploadCollectionImages()
        {
            // Clearing ItemsSource first forces a rebind, because a plain List raises no change
            // notifications and reassigning the same instance alone may not refresh the view.
            colle_images.ItemsSource = null;
            colle_images.ItemsSource = m_collectionImages;
        }

        // 图片上传集合选择
        void Images_SelectionChanged(Object sender, SelectionChangedEventArgs e)
        {

        }
    }
}
