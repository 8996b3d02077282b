/*
 * A Xamarin.Forms page for submitting a question about a crop to an expert. On appearing, it loads
 * the crop list and then the expert list from ApiClient, preselecting the first of each and
 * showing its name in lbl_crop and lbl_expert. Either choice can be changed through one shared
 * popup list, type_listview: its ItemsSource is switched between m_crops and m_experts, and the
 * selection handler tells which list was picked from the selected item's type. A photo taken or
 * picked via CrossMedia is uploaded first, and the returned server path is kept. Saving needs a
 * description, that path and both selections, then posts a QuestionInput and pops the page on
 * success.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.EDMS
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EdmsAddPage : ContentPage
    {
        /// <summary>
        /// Set once the page has been popped, by the back button or after a successful submit, so a
        /// later back tap does not pop a second time.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Server path of the uploaded photo; empty until an upload returns data, and
        /// BtnSave_Clicked refuses to submit while it is empty.
        /// </summary>
        private string m_imagesName = string.Empty;
        private QuestionInput m_input = null;
        private Crop m_currentCrop = null;
        private Experts m_currentExpert = null;
        /// <summary>
        /// Holds the same uploaded path as m_imagesName; its Name is what is assigned to
        /// img_photo.Source for the preview.
        /// </summary>
        public ConditionName m_addImage = new ConditionName();

        /// <summary>
        /// Backing lists for the shared popup, cleared and refilled by the Request methods. The
        /// selection handlers index into them with SelectedItemIndex, so the popup must be showing
        /// the same list object.
        /// </summary>
        private List<Crop> m_crops = new List<Crop>();
        private List<Experts> m_experts = new List<Experts>();

        public EdmsAddPage()
        {
            InitializeComponent();
            // Black at 0.7 alpha, a dimming overlay behind the popup list.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
        }

        /// <summary>
        /// Runs on every appearance, so returning to this page reloads both lists and resets the
        /// selections to the first crop and first expert; the crop request finishes before the
        /// expert request starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await RequestCropsAsync();
            await RequestExpertsAsync();
        }

        // 返回按钮点击回调
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The check and the set happen together under the lock, so PopAsync is started at most
            // once; it is not awaited.
            lock (this)
            {
                if (!m_disposed)
                {
                    _ = this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        // 提交问题
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            string desc = entry_desc.Text;
            // Checks run in order (description, uploaded photo, then crop and expert), and the
            // first one that fails shows a short alert and stops the submit.
            if (string.IsNullOrEmpty(desc))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入问题");
                return;
            }

            if (m_imagesName.Length == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("图片信息为空，请添加图片");
                return;
            }

            if (m_currentCrop == null || m_currentExpert == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择作物和专家");
                return;
            }

            // Photo carries the server path returned by the upload, not a local file; the ids come
            // from the current selections.
            QuestionInput input = new QuestionInput()
            {
                CropId = m_currentCrop.Id,
                ExpertId = m_currentExpert.Id,
                Photo = m_imagesName,
                Asking = desc
            };

            await AddQuestionAsync(input);
        }

        // 添加问题
        private async Task AddQuestionAsync(QuestionInput input)
        {
            try
            {
                Result result = await ApiClient.GetInstance().AddQuestionsAsync(input);
                // Status 0 counts as success; the page is popped and m_disposed is set so the back
                // handler will not pop again.
                if (result.Status == 0)
                {
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                    m_disposed = true;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("添加失败");
                }
            }
            catch
            {
                // Any exception from the request is reported with the same network alert.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        // 图片识别
        private void ImageRecognizer_Tapped(object sender, EventArgs e)
        {
            // Started without awaiting; PhotoClickAsync catches upload errors itself.
            PhotoClickAsync();
        }

        //图片相关操作
        private async void PhotoClickAsync()
        {
            // The action sheet returns the text of the tapped button, so the case labels must
            // match the two option strings exactly. Any other result matches no case and leaves
            // pickFile null, so nothing is uploaded.
            string action = await this.DisplayActionSheet("", "", "", "拍照", "从相册选择");
            MediaFile? pickFile = null;
            switch (action)
            {
                case "拍照":
                    if (await LocalPermission.CheckPermissionCammer())
                    {
                        //拍照
                        if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                        {
                            await DisplayAlert(string.Empty, "未找到可用摄像头", "确认");
                            return;
                        }

                        // Captured photos are requested at PhotoSize.Small; a null result ends the
                        // method without uploading.
                        var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                        {
                            Directory = "CalteVikPics",
                            Name = "CalteVik.jpg",
                            PhotoSize = PhotoSize.Small,
                        });

                        if (file == null)
                            return;
                        pickFile = file;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("拍照权限被拒绝");
                    }
                    break;
                case "从相册选择":
                    if (await LocalPermission.CheckPermissionImg())
                    {
                        //选择已有相片
                        if (!CrossMedia.Current.IsPickPhotoSupported)
                        {
                            await DisplayAlert(string.Empty, "未获得权限读取相册", "确认");
                        }
                        // Gallery picks are requested at PhotoSize.Medium; a null result ends the
                        // method.
                        var picfile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                        {
                            PhotoSize = PhotoSize.Medium,
                        });

                        if (picfile == null)
                            return;

                        pickFile = picfile;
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
                    // Uploads with the string "expert". Only Code 0 with non-null Data replaces
                    // the stored path and the preview; otherwise the earlier photo stays in use.
                    ImageFileModel result = await ApiClient.GetInstance().PostImagesFile(pickFile, "expert");
                    if (result.Code == 0)
                    {
                        if (result.Data != null)
                        {
                            m_imagesName = result.Data.Src;
                            m_addImage.Name = result.Data.Src;  
                            img_photo.Source = m_addImage.Name; 
                        }
                    }
                }
                catch
                {
                    // An exception leaves m_imagesName unchanged, so any earlier upload remains
                    // the one submitted.
                    DependencyService.Get<IMessage>().ShortAlert("设备图像上传失败");
                }
            }
        }

        /// <summary>
        /// 专家选择
        /// </summary> 
        private void EdmsView_Focused(object sender, FocusEventArgs e)
        {
            // The popup opens only when the entry has just gained focus. The keyboard is hidden in
            // every case, since the entry is used to open a list rather than to take typing.
            CustomEntry selectView = sender as CustomEntry;

            if (selectView != null)
            {
                if (selectView.IsFocused)
                {
                    // Setting ItemsSource to null first makes the list rebind even if it already
                    // shows m_experts.
                    type_listview.ItemsSource = null;
                    type_listview.ItemsSource = m_experts;
                    ShowPopViews(true);
                }
            }
            IKeyboardHelper keyBoardHelper = DependencyService.Get<IKeyboardHelper>();
            keyBoardHelper.HideKeyboard();
        }

        //作物下拉选择
        private void CropView_Focused(object sender, FocusEventArgs e)
        {
            CustomEntry selectView = sender as CustomEntry;

            if (selectView != null)
            {
                if (selectView.IsFocused)
                {
                    ShowPopViews(true);
                    type_listview.ItemsSource = m_crops;
                }
            }
            IKeyboardHelper keyBoardHelper = DependencyService.Get<IKeyboardHelper>();
            keyBoardHelper.HideKeyboard();
        }

        /// <summary>
        /// Tap counterparts of the focus handlers; they open the popup and swap the source without
        /// touching the keyboard.
        /// </summary>
        private void Crop_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(true);
            type_listview.ItemsSource = m_crops;
        }

        //专家下拉选择
        private void Expert_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(true);
            type_listview.ItemsSource = m_experts;
        }

        //关闭下拉背景展示
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopViews(false);
        }

        /// <summary>
        /// The runtime type of the selected item shows which list is on screen. The index then
        /// fetches the stored object from that list, and the Count check skips any index past its
        /// end. For example, index 2 with an Experts item sets m_currentExpert to m_experts[2].
        /// </summary>
        private void DataType_listView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopViews(false);
            int index = e.SelectedItemIndex;
            var item = e.SelectedItem as Experts;
            if (item != null)
            {
                if (m_experts.Count > index)
                {
                    m_currentExpert = m_experts[index];
                    lbl_expert.Text = item.Name;
                }
            }
            else
            {
                var crop = e.SelectedItem as Crop;
                if (crop != null)
                {
                    if (m_crops.Count > index)
                    {
                        m_currentCrop = m_crops[index];
                        lbl_crop.Text = crop.Name;
                    }
                }
            }

        }

        /// <summary>
        /// Overlay, group container and list are always shown or hidden together.
        /// </summary>
        private void ShowPopViews(bool bshow)
        {
            bgStack.IsVisible = bshow;
            groupView.IsVisible = bshow;
            stack_list.IsVisible = bshow;
        }

        /// <summary>
        /// Uses the same type-based dispatch as DataType_listView_ItemSelected, returning after the
        /// first match.
        /// </summary>
        private void Lvw_expert_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopViews(false);
            int index = e.SelectedItemIndex;
            if (index > 0)
            {
                var item = e.SelectedItem as Experts;
                if (item != null)
                {
                    m_currentExpert = m_experts[index];
                    lbl_expert.Text = item.Name;
                    return;
                }
                var crop = e.SelectedItem as Crop;
                if (crop != null)
                {
                    m_currentCrop = m_crops[index];
                    lbl_crop.Text = crop.Name;
                    return;
                }
            }
        }

        private async Task RequestExpertsAsync()
        {
            try
            {
                // Clearing before the request means a failed or empty response leaves the list
                // empty rather than holding the old entries.
                m_experts.Clear();

                // The first call, with (1, 1), is used only for RecordCount. The second call
                // passes that count, so with 12 records it is GetExpertsAsync(1, 12), and its
                // Result fills the list.
                PageResult<Experts> result = await ApiClient.GetInstance().GetExpertsAsync(1, 1);
                if (result.Status == 0 && result.RecordCount > 0)
                {
                    PageResult<Experts> result1 = await ApiClient.GetInstance().GetExpertsAsync(1, result.RecordCount);
                    if (result1.Status == 0)
                    {
                        Experts[]? dataArr = result1.Result;
                        if (dataArr != null)
                        {
                            // The first returned expert becomes the default selection and label.
                            m_currentExpert = dataArr[0];
                            lbl_expert.Text = m_currentExpert.Name;
                            m_experts.AddRange(dataArr);
                        }
                    }
                }


            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestCropsAsync()
        {
            try
            {
                m_crops.Clear();

                ArrayResult<Crop> result = await ApiClient.GetInstance().GetCropsAsync();
                // A nonzero status shows the server's Msg text. An empty array leaves the previous
                // crop selection and label as they were.
                if (result.Status == 0)  // ok
                {
                    Crop[] resultArr = result.Result;
                    if (resultArr != null && resultArr.Length > 0)
                    {
                        m_currentCrop = resultArr[0];
                        lbl_crop.Text = m_currentCrop.Name;
                        m_crops.AddRange(resultArr);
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
    }

}
