/*
 * Lets a user edit an existing patrol result. On first appearance the page binds the passed model,
 * adopts its image collection and shows or hides the measurement rows to suit its growth stage.
 * Photos taken or picked are uploaded, and the returned paths are appended to that shared
 * collection; tapping an image offers to remove it. Saving parses the entry fields the stage shows
 * into floats, joins the image paths with commas and sends a PUT for the model's Id. On success it
 * flags the parent for reload and pops the page.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolReturnDetailEditPage : ContentPage
    {
        /// <summary>
        /// Zero until the first OnAppearing has bound the data, then 1; it is read and written only
        /// through Interlocked.
        /// </summary>
        private int m_dataLoad;

        /// <summary>
        /// Set after a successful save so the calling page knows to reload; it may be null, which
        /// the save path checks.
        /// </summary>
        private IDataUpdatable m_parentUpdate;

        private PatrolResultModel m_currentModel;

        /// <summary>
        /// Replaced by the model's own collection on first appearance, so uploads and removals then
        /// change that collection.
        /// </summary>
        public ObservableCollection<ConditionName> m_imagePaths = new ObservableCollection<ConditionName>();

        /// <summary>
        /// Only stores its arguments; binding is deferred to the first OnAppearing.
        /// </summary>
        public PatrolReturnDetailEditPage(PatrolResultModel model, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_currentModel = model;
            m_parentUpdate = dataUpdatable;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // CompareExchange with 0 and 0 is an atomic read of the flag. Only the first
            // appearance binds the model and sets up the rows, so later appearances keep the
            // entered values and added images.
            if (Interlocked.CompareExchange(ref m_dataLoad, 0, 0) == 0)
            {
                this.BindingContext = m_currentModel;

                m_imagePaths = m_currentModel.ImagePaths;

                UpdateGrowViews(m_currentModel.GrowName);

                Interlocked.Exchange(ref m_dataLoad, 1);
            }
        }


        void IbtnBack_Click(object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// "播种期" shows only the emergence-rate row. "苗期" shows all four rows. Any other value, null
        /// included, shows height, width and leaf rows and hides emergence rate. Each row's bottom
        /// line follows its row.
        /// </summary>
        void UpdateGrowViews(string growName)
        {
            switch (growName)
            {
                case "播种期":
                    stack_zhugao.IsVisible = false;
                    zhugao_bottom_line.IsVisible = false;
                    stack_zhukuan.IsVisible = false;
                    zhukuan_bottom_line.IsVisible = false;
                    stack_yepianshu.IsVisible = false;
                    yepianshu_bottom_line.IsVisible = false;
                    stack_chumiaolv.IsVisible = true;
                    break;
                case "苗期":
                    stack_zhugao.IsVisible = true;
                    zhugao_bottom_line.IsVisible = true;
                    stack_zhukuan.IsVisible = true;
                    zhukuan_bottom_line.IsVisible = true;
                    stack_yepianshu.IsVisible = true;
                    yepianshu_bottom_line.IsVisible = true;
                    stack_chumiaolv.IsVisible = true;
                    break;
                default:
                    stack_zhugao.IsVisible = true;
                    zhugao_bottom_line.IsVisible = true;
                    stack_zhukuan.IsVisible = true;
                    zhukuan_bottom_line.IsVisible = true;
                    stack_yepianshu.IsVisible = true;
                    yepianshu_bottom_line.IsVisible = true;
                    stack_chumiaolv.IsVisible = false;
                    break;
            }
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            await RequestModifyPatrolResult();
        }

        private async void Colle_images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection is used as a tap. Clearing SelectedItem below raises this handler again
            // with an empty selection, and FirstOrDefault then gives null, which the pattern check
            // skips.
            var currentSelection = e.CurrentSelection.FirstOrDefault();
            if (currentSelection is ConditionName model)
            {
                if (await DisplayAlert(string.Empty, $"是否删除此图片信息?", "是", "否"))
                {
                    m_imagePaths.Remove(model);
                }
            }
            // Resetting the selection lets the same image be tapped again later.
            colle_images.SelectedItem = null;
        }

        /// <summary>
        /// Reads the fields for the stage, builds the update request and sends it. Measurements the
        /// stage does not show are sent as 0.
        /// </summary>
        async global::System.Threading.Tasks.Task RequestModifyPatrolResult()
        {
            try
            {
                float plantHeight = 0;
                float plantWidth = 0;
                float leafNum = 0;
                float emeRate = 0;

                var growName = m_currentModel.GrowName;

                // These cases mirror UpdateGrowViews, so only the entries visible for the stage
                // are read.
                switch (growName)
                {
                    case "播种期":
                        string emeTextTemp = entry_chumiaolv.Text;
                        // Text that is empty or fails BitUtils.IsNumeric leaves the value at 0.
                        // For example, "85" becomes 85f, while "" or "abc" sends 0.
                        if (!string.IsNullOrEmpty(emeTextTemp) && BitUtils.IsNumeric(emeTextTemp))
                        {
                            emeRate = Convert.ToSingle(emeTextTemp);
                        }
                        break;
                    case "苗期":
                        string plantHeightTextTemp = entry_zhugao.Text;
                        if (!string.IsNullOrEmpty(plantHeightTextTemp) && BitUtils.IsNumeric(plantHeightTextTemp))
                        {
                            plantHeight = Convert.ToSingle(plantHeightTextTemp);
                        }
                        string plantWidthTextTemp = entry_zhukuan.Text;
                        if (!string.IsNullOrEmpty(plantWidthTextTemp) && BitUtils.IsNumeric(plantWidthTextTemp))
                        {
                            plantWidth = Convert.ToSingle(plantWidthTextTemp);
                        }
                        string leafNumTextTemp = entry_yepianshu.Text;
                        if (!string.IsNullOrEmpty(leafNumTextTemp) && BitUtils.IsNumeric(leafNumTextTemp))
                        {
                            leafNum = Convert.ToSingle(leafNumTextTemp);
                        }

                        string emeTextTemp1 = entry_chumiaolv.Text.TrimStart();
                        if (!string.IsNullOrEmpty(emeTextTemp1) && BitUtils.IsNumeric(emeTextTemp1))
                        {
                            emeRate = Convert.ToSingle(emeTextTemp1);
                        }
                        break;
                    default:
                        string plantHeightTextTemp1 = entry_zhugao.Text;
                        if (!string.IsNullOrEmpty(plantHeightTextTemp1) && BitUtils.IsNumeric(plantHeightTextTemp1))
                        {
                            plantHeight = Convert.ToSingle(plantHeightTextTemp1);
                        }
                        string plantWidthTextTemp1 = entry_zhukuan.Text;
                        if (!string.IsNullOrEmpty(plantWidthTextTemp1) && BitUtils.IsNumeric(plantWidthTextTemp1))
                        {
                            plantWidth = Convert.ToSingle(plantWidthTextTemp1);
                        }
                        string leafNumTextTemp1 = entry_yepianshu.Text;
                        if (!string.IsNullOrEmpty(leafNumTextTemp1) && BitUtils.IsNumeric(leafNumTextTemp1))
                        {
                            leafNum = Convert.ToSingle(leafNumTextTemp1);
                        }
                        break;
                }



                // Checked after parsing. With no images the request is not sent and the page stays
                // open.
                if (m_imagePaths.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请添加图片");
                    return;
                }
                // The separator is added after every item except the last. For example, "a.jpg"
                // and "b.jpg" give "a.jpg,b.jpg".
                string imagePaths = "";
                int index = 0;
                foreach (ConditionName item in m_imagePaths)
                {
                    imagePaths += item.Name;
                    if (index != m_imagePaths.Count - 1)
                    {
                        imagePaths += ",";
                    }
                    index++;
                }

                // Only the four measurements and the image list come from this page; every other
                // field is copied from m_currentModel.
                var inputData = new IotPatrolResultInput
                {
                    ImagePath = imagePaths,
                    Describe = m_currentModel.Describe,
                    LandId = m_currentModel.LandId,
                    LandName = m_currentModel.LandName,
                    GroupPath = m_currentModel.GroupPath,
                    PlantHeight = plantHeight,
                    PlantWidth = plantWidth,
                    LeafNum = leafNum,
                    EmeRate = emeRate,
                    User = m_currentModel.User,
                    PatrolTaskId = m_currentModel.PatrolTaskId,
                    GrowId = m_currentModel.GrowId,
                    GrowName = m_currentModel.GrowName
                };

                var resultData = await ApiClient.GetInstance().PutFarmPatrolResultsAsync(m_currentModel.Id, inputData);

                // Status 0 means success. Any other status shows the server's Msg and keeps the
                // page open for another try.
                if (resultData.Status == 0)
                {
                    if (m_parentUpdate != null)
                    {
                        m_parentUpdate.IsDataReUpdate = true;
                    }
                    await this.Navigation.PopAsync();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(resultData.Msg);
                }

            }
            catch
            {
                // Any exception raised in the try ends here, whether from parsing, the request or
                // navigation, and shows the weak-network message.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void ImageRecognizer_Tapped(object sender, EventArgs e)
        {
            // Not awaited. PhotoClickAsync is async void, so the handler returns at once and the
            // method reports its own errors.
            PhotoClickAsync();
        }

        /// <summary>
        /// 选择照片事件调度方法
        /// </summary>
        private async void PhotoClickAsync()
        {
            // The answer is the tapped label's text. Any other result matches no case, so pickFile
            // stays null and nothing is uploaded.
            var answer = await DisplayActionSheet("", "", "", new string[] { "拍照", "从相册选择" });
            MediaFile pickFile = null;
            switch (answer)
            {
                case "拍照":
                    if (await LocalPermission.CheckPermissionCammer())
                    {
                        // Missing camera support alerts the user and ends the method before any
                        // capture.
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert(string.Empty, "未找到可用摄像头", "确认");
                            return;
                        }
                        // Camera shots are taken at Small size with a fixed directory and file
                        // name; gallery picks below use Medium.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                        {
                            PhotoSize = PhotoSize.Small,
                            Directory = "CalteVikPics",
                            Name = "CalteVik.jpg"
                        });
                        // A null file means no photo came back, so the method ends without
                        // uploading.
                        if (file == null)
                        {
                            return;
                        }
                        pickFile = file;
                    }
                    else
                    {
                        // The toast is shown and pickFile stays null, so the upload step is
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
                        var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                        {
                            PhotoSize = PhotoSize.Medium
                        });

                        if (file == null)
                        {
                            return;
                        }

                        pickFile = file;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
            }

            // Uploads under "patrol". The returned Src is appended only when Code is 0 and Data is
            // non-null; other codes are ignored without a message.
            if (pickFile !=null)
            {
                try
                {
                    var data = await ApiClient.GetInstance().PostImagesFile(pickFile, "patrol");
                    if (data.Code == 0)
                    {
                        if (data.Data != null)
                        {
                            m_imagePaths.Add(new ConditionName { Name = data.Data.Src });
                        }
                    }
                }
                catch
                {
                    // An exception thrown during the upload call is reported here, and no path is
                    // added to the image list.
                    DependencyService.Get<IMessage>().ShortAlert("设备图像上传失败");
                }
            }
        }
    }
}
