/*
 * Lets a user file a result for one patrol task: pick a land plot, a growth cycle and a return
 * status from one shared pop-up list, type measurements and a description, attach uploaded photos,
 * then post the result. On first appearance the page takes plots from the task model and fetches
 * growth cycles from the server. It preselects the first plot, the cycle whose name equals the
 * task's GrowName, and the first status. Each photo is uploaded as soon as it is taken or picked,
 * and its server path is kept both in the displayed collection and in a comma-joined string sent
 * with the result. Confirm only posts the result; Finish also marks the task done and records its
 * real end time, but only after a successful post. Server errors and exceptions are shown as short
 * alerts instead of being thrown.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PatrolReturnPage : ContentPage
    {
        /// <summary>
        /// First-load flag: 0 until OnAppearing has loaded the data, then 1. It is an int because
        /// Thread.VolatileRead and VolatileWrite have no bool overload.
        /// </summary>
        int m_dataLoad = 0;
        /// <summary>
        /// Set to true by RequestPatrolTaskConfirm only when the server accepts the result.
        /// Finish_Clicked resets it and reads it to decide whether to mark the task finished.
        /// </summary>
        bool m_resultPosted = false;
        /// <summary>
        /// Comma-joined server paths of the uploaded photos, for example "a.jpg,b.jpg". It is sent
        /// as ImagePath and kept in step with m_collectionImages by the add and delete handlers.
        /// While it is empty, both submit buttons refuse to post.
        /// </summary>
        string m_imagesNames = string.Empty;
        PatrolTaskModel m_currentModel = null;
        IotGrowCycle m_selectGrowCycle = null;
        IotMapLand m_selectGroup = null;
        ConditionName m_selectStatus = null;
        /// <summary>
        /// Growth cycles from the server, keyed by cycle name. TryAdd keeps the first cycle seen
        /// for a duplicate name.
        /// </summary>
        ConcurrentDictionary<string, IotGrowCycle> m_allGrowCycleDict = new ConcurrentDictionary<string, IotGrowCycle>();
        List<IotMapLand> m_allIotGroups = new List<IotMapLand>();
        /// <summary>
        /// Uploaded photos shown in colle_images. Each item's Name holds the server path, and its
        /// Id is the collection count at the time it was added.
        /// </summary>
        public ObservableCollection<ConditionName> m_collectionImages = new ObservableCollection<ConditionName>();
        /// <summary>
        /// Only stores the task. Data loading waits for OnAppearing, so building the page makes no
        /// network calls.
        /// </summary>
        public PatrolReturnPage(PatrolTaskModel model)
        {
            InitializeComponent();
            // Semi-transparent black (alpha 0.7) behind the pop-up list and the date picker.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_currentModel = model;
        }

        /// <summary>
        /// Runs every time the page appears, for example on return from the camera or the photo
        /// picker. The flag check makes the selection and fetch run only the first time, so
        /// returning does not reset what the user chose.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Plots come from the task itself, not from the server. With a null or empty list,
                // no plot is preselected and Confirm or Finish will ask for one.
                m_allIotGroups = m_currentModel.LandInputs;
                if (m_allIotGroups != null && m_allIotGroups.Count > 0)
                {
                    m_selectGroup = m_allIotGroups[0];
                    UpdateSelectLandView(m_selectGroup);
                }
                // Awaited before BindingContext is set, so the cycle that matches the task's
                // GrowName is already chosen and its fields already shown or hidden.
                await RequestIotGrowCycleData();
                BindingContext = m_currentModel;
                UploadCollectionImages();
                // Preselects the first status, so the Status sent with the result is normally that
                // entry's Id unless the user picks another.
                UpdateSelectStatusView(ComConstants.ReturnTaskStatusList[0]);
                // Set only after every awaited step has finished.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        /// <summary>
        /// Shows or hides the measurement rows for the chosen growth-stage name. "播种期" shows only
        /// the stack_chumiaolv row. "苗期" shows all four rows. Any other name shows every row except
        /// stack_chumiaolv.
        /// </summary>
        private void UpdateGrowViews(string growName)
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

        /// <summary>
        /// Loads all growth cycles of type 0 into m_allGrowCycleDict and selects the one whose Name
        /// equals the task's GrowName. A non-zero Status shows the server message. Any exception
        /// becomes a network alert, leaving no cycle selected and an empty picker.
        /// </summary>
        private async Task RequestIotGrowCycleData()
        {
            try
            {
                // The query string sent is "1=1&&type=0".
                var result = await ApiClient.GetInstance().GetFarmGroupCyclesAsync("1=1&&type=" + 0);
                if (result.Status == 0)
                {
                    var items = result.Result;
                    if (items != null && items.Length > 0)
                    {
                        foreach (var item in items)
                        {
                            // A case-sensitive match. If more than one item matches, the last one
                            // stays selected.
                            if (item.Name.Equals(m_currentModel.GrowName))
                            {
                                m_selectGrowCycle = item;
                                UpdateSelectGrowCycleView(item);
                            }
                            m_allGrowCycleDict.TryAdd(item.Name, item);
                        }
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

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Posts the result without changing the task status. The checks run in order: description,
        /// at least one photo, plot, cycle. The first one that fails shows an alert and stops the
        /// submit.
        /// </summary>
        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            var desc = entry_desc.Text;
            if (string.IsNullOrEmpty(desc))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入反馈信息");
                return;
            }
            if (m_imagesNames.Length == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("图片信息为空，请添加图片");
                return;
            }
            if (m_selectGroup == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("地块信息不能为空，请选择地块");
                return;
            }
            if (m_selectGrowCycle == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("作物生长周期不能为空，请选择生长周期");
                return;
            }
            // Each measurement is 0 unless its field is non-empty and passes BitUtils.IsNumeric.
            // For example, "12.5" becomes 12.5f, while blank or "abc" stays 0. Convert.ToSingle
            // parses with the current culture.
            float plantHeight = 0;
            float plantWidth = 0;
            float leafNum = 0;
            float emeRate = 0;
            string heightStr;
            string widthStr;
            string numStr;
            string rateStr;
            // The fields are chosen by the task's GrowName, not by the cycle picked in the list.
            // So the parsed values follow the task's stage even when the visible rows follow
            // another cycle.
            switch (m_currentModel.GrowName)
            {
                case "播种期":
                    rateStr = entry_chumiaolv.Text;
                    if (!string.IsNullOrEmpty(rateStr) && BitUtils.IsNumeric(rateStr))
                    {
                        emeRate = Convert.ToSingle(rateStr);
                    }
                    break;
                case "苗期":
                    heightStr = entry_zhugao.Text;
                    if (!string.IsNullOrEmpty(heightStr) && BitUtils.IsNumeric(heightStr))
                    {
                        plantHeight = Convert.ToSingle(heightStr);
                    }
                    widthStr = entry_zhukuan.Text;
                    if (!string.IsNullOrEmpty(widthStr) && BitUtils.IsNumeric(widthStr))
                    {
                        plantWidth = Convert.ToSingle(widthStr);
                    }
                    numStr = entry_yepianshu.Text;
                    if (!string.IsNullOrEmpty(numStr) && BitUtils.IsNumeric(numStr))
                    {
                        leafNum = Convert.ToSingle(numStr);
                    }
                    // In this branch only, leading whitespace is trimmed before the rate is
                    // checked.
                    rateStr = entry_chumiaolv.Text?.TrimStart();
                    if (!string.IsNullOrEmpty(rateStr) && BitUtils.IsNumeric(rateStr))
                    {
                        emeRate = Convert.ToSingle(rateStr);
                    }
                    break;
                default:
                    heightStr = entry_zhugao.Text;
                    if (!string.IsNullOrEmpty(heightStr) && BitUtils.IsNumeric(heightStr))
                    {
                        plantHeight = Convert.ToSingle(heightStr);
                    }
                    widthStr = entry_zhukuan.Text;
                    if (!string.IsNullOrEmpty(widthStr) && BitUtils.IsNumeric(widthStr))
                    {
                        plantWidth = Convert.ToSingle(widthStr);
                    }
                    numStr = entry_yepianshu.Text;
                    if (!string.IsNullOrEmpty(numStr) && BitUtils.IsNumeric(numStr))
                    {
                        leafNum = Convert.ToSingle(numStr);
                    }
                    break;
            }
            // Status falls back to 0 when no status is selected.
            IotPatrolResultInput input = new IotPatrolResultInput()
            {
                ImagePath = m_imagesNames,
                Describe = desc,
                LandId = m_selectGroup.Id,
                LandName = m_selectGroup.Name,
                GroupPath = m_selectGroup.GroupPath,
                PlantHeight = plantHeight,
                PlantWidth = plantWidth,
                LeafNum = leafNum,
                EmeRate = emeRate,
                User = m_currentModel.User,
                PatrolTaskId = m_currentModel.Id,
                GrowId = m_selectGrowCycle.Id,
                GrowName = m_selectGrowCycle.Name,
                Status = (m_selectStatus != null) ? m_selectStatus.Id : 0,
            };
            // On success, RequestPatrolTaskConfirm also pops this page.
            await RequestPatrolTaskConfirm(input);
        }

        /// <summary>
        /// Same checks and parsing as Confirm_Clicked, except that the "苗期" rate is not trimmed.
        /// After posting, the task is marked finished with status 2.
        /// </summary>
        private async void Finish_Clicked(object sender, EventArgs e)
        {
            var desc = entry_desc.Text;
            if (string.IsNullOrEmpty(desc))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入反馈信息");
                return;
            }
            if (m_imagesNames.Length == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("图片信息为空，请添加图片");
                return;
            }
            if (m_selectGroup == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("地块信息不能为空，请选择地块");
                return;
            }
            if (m_selectGrowCycle == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("作物生长周期不能为空，请选择生长周期");
                return;
            }
            float plantHeight = 0;
            float plantWidth = 0;
            float leafNum = 0;
            float emeRate = 0;
            string heightStr;
            string widthStr;
            string numStr;
            string rateStr;
            switch (m_currentModel.GrowName)
            {
                case "播种期":
                    rateStr = entry_chumiaolv.Text;
                    if (!string.IsNullOrEmpty(rateStr) && BitUtils.IsNumeric(rateStr))
                    {
                        emeRate = Convert.ToSingle(rateStr);
                    }
                    break;
                case "苗期":
                    heightStr = entry_zhugao.Text;
                    if (!string.IsNullOrEmpty(heightStr) && BitUtils.IsNumeric(heightStr))
                    {
                        plantHeight = Convert.ToSingle(heightStr);
                    }
                    widthStr = entry_zhukuan.Text;
                    if (!string.IsNullOrEmpty(widthStr) && BitUtils.IsNumeric(widthStr))
                    {
                        plantWidth = Convert.ToSingle(widthStr);
                    }
                    numStr = entry_yepianshu.Text;
                    if (!string.IsNullOrEmpty(numStr) && BitUtils.IsNumeric(numStr))
                    {
                        leafNum = Convert.ToSingle(numStr);
                    }
                    rateStr = entry_chumiaolv.Text;
                    if (!string.IsNullOrEmpty(rateStr) && BitUtils.IsNumeric(rateStr))
                    {
                        emeRate = Convert.ToSingle(rateStr);
                    }
                    break;
                default:
                    heightStr = entry_zhugao.Text;
                    if (!string.IsNullOrEmpty(heightStr) && BitUtils.IsNumeric(heightStr))
                    {
                        plantHeight = Convert.ToSingle(heightStr);
                    }
                    widthStr = entry_zhukuan.Text;
                    if (!string.IsNullOrEmpty(widthStr) && BitUtils.IsNumeric(widthStr))
                    {
                        plantWidth = Convert.ToSingle(widthStr);
                    }
                    numStr = entry_yepianshu.Text;
                    if (!string.IsNullOrEmpty(numStr) && BitUtils.IsNumeric(numStr))
                    {
                        leafNum = Convert.ToSingle(numStr);
                    }
                    break;
            }
            IotPatrolResultInput input = new IotPatrolResultInput()
            {
                ImagePath = m_imagesNames,
                Describe = desc,
                LandId = m_selectGroup.Id,
                LandName = m_selectGroup.Name,
                GroupPath = m_selectGroup.GroupPath,
                PlantHeight = plantHeight,
                PlantWidth = plantWidth,
                LeafNum = leafNum,
                EmeRate = emeRate,
                User = m_currentModel.User,
                PatrolTaskId = m_currentModel.Id,
                GrowId = m_selectGrowCycle.Id,
                GrowName = m_selectGrowCycle.Name,
                Status = (m_selectStatus != null ) ? m_selectStatus.Id : 0,
            };
            // Reset before posting, so a success flag left by an earlier submit cannot let a
            // failed post finish the task.
            m_resultPosted = false;
            await RequestPatrolTaskConfirm(input);
            // The post failed or threw. An alert has already been shown, so the task status is
            // left unchanged.
            if (!m_resultPosted)
            {
                return;
            }
            //进行巡田任务已完成
            await RequestPatrolTaskFinish(2);
        }

        /// <summary>
        /// Sets the task status. Only if the server accepts it does it send the device's local time
        /// as the real end time. A failure of that second call shows its own message, but the
        /// status change stays in place.
        /// </summary>
        private async Task RequestPatrolTaskFinish(int status)
        {
            try
            {
                var result = await ApiClient.GetInstance().PutFarmPatrolTaskStatusAsync(m_currentModel.Id, status);
                if (result.Status == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务已完成");
                    // Local time, formatted like "2024-01-05 14:03:09", with no time zone.
                    var endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    var result2 = await ApiClient.GetInstance().PutFarmPatrolTaskRealEndTimeAsync(m_currentModel.Id, endTime);
                    if (result2.Status != 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert(result2.Msg);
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

        /// <summary>
        /// Posts the result. On success it marks m_resultPosted, pops the page, then shows a
        /// confirmation. The pop is awaited, so in Finish_Clicked the page is already gone when the
        /// status update runs.
        /// </summary>
        private async Task RequestPatrolTaskConfirm(IotPatrolResultInput input)
        {
            try
            {
                var result = await ApiClient.GetInstance().PostFarmPatrolResultsAsync(input);
                if (result.Status == 0)
                {
                    m_resultPosted = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("任务反馈已提交");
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
        /// A null plot is ignored, so the earlier selection and text stay as they were.
        /// </summary>
        private void UpdateSelectLandView(IotMapLand group)
        {
            if (group != null)
            {
                m_selectGroup = group;
                this.entry_land.Text = group.Name;
            }
        }

        /// <summary>
        /// Switches the visible measurement rows to the chosen cycle before storing it and showing
        /// its name. A null cycle is ignored.
        /// </summary>
        private void UpdateSelectGrowCycleView(IotGrowCycle cycle)
        {
            if (cycle != null)
            {
                UpdateGrowViews(cycle.Name);
                m_selectGrowCycle = cycle;
                this.entry_cycle.Text = cycle.Name;
            }
        }

        /// <summary>
        /// Tapping a photo asks whether to delete it. A yes removes it and rebuilds m_imagesNames
        /// from the remaining items, so the string matches the collection again.
        /// </summary>
        private async void Colle_images_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = e.CurrentSelection.FirstOrDefault();
            if (selected is ConditionName record)
            {
                bool result = await DisplayAlert(string.Empty, $"是否删除此图片信息?", "是", "否");
                if (result)
                {
                    m_collectionImages.Remove(record);
                    m_imagesNames = string.Join(",", m_collectionImages.Select(img => img.Name));
                }
            }
            // Clearing the selection lets the same photo be tapped again. The event raised by this
            // clearing has no current selection, so the type check skips it.
            colle_images.SelectedItem = null;
        }

        private void ImageRecognizer_Tapped(object sender, EventArgs e)
        {
            PhotoClickAsync();
        }

        /// <summary>
        /// Gets one photo from the camera or the album and uploads it under the "patrol" category.
        /// Cancelling the action sheet or the picker, or denying permission, leaves pickFile null,
        /// so nothing is uploaded.
        /// </summary>
        private async void PhotoClickAsync()
        {
            var action = await DisplayActionSheet("", "", "", "拍照", "从相册选择");
            MediaFile pickFile = null;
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
                        // Every camera shot uses the same directory and file name, at small size.
                        // Album picks use medium size.
                        MediaFile cameraFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                        {
                            PhotoSize = PhotoSize.Small,
                            Directory = "SjBIdrPics",
                            Name = "SjBIdr.jpg"
                        });
                        if (cameraFile == null)
                            return;
                        pickFile = cameraFile;
                    }
                    else
                    {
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
                        MediaFile mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions() { PhotoSize = PhotoSize.Medium });
                        if (mediaFile == null) { return; }
                        pickFile = mediaFile;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的访问相册权限被拒绝");
                    }
                    break;
                default:
                    break;
            }
            // Only a Code of 0 with Data present adds the photo. Any other response is dropped
            // without an alert; exceptions show an upload-failure alert.
            if (pickFile != null)
            {
                try
                {
                    var fileEntity = await ApiClient.GetInstance().PostImagesFile(pickFile, "patrol");
                    if (fileEntity.Code == 0 && fileEntity.Data != null)
                    {
                        // Adds a comma only between entries: "" becomes "a.jpg", then
                        // "a.jpg,b.jpg".
                        if (m_imagesNames != null && m_imagesNames.Length > 0)
                        {
                            m_imagesNames += ",";
                        }
                        m_imagesNames += fileEntity.Data.Src;
                        m_collectionImages.Add(new ConditionName()
                        {
                            Id = m_collectionImages.Count,
                            Name = fileEntity.Data.Src
                        });
                        // Resets the items source so the list redraws with the new item.
                        UploadCollectionImages();
                    }
                }
                catch (Exception)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备图像上传失败");
                }
            }
        }

        private void UploadCollectionImages()
        {
            // Setting the source to null first forces colle_images to rebind even though it is the
            // same collection instance.
            this.colle_images.ItemsSource = null;
            this.colle_images.ItemsSource = m_collectionImages;
        }

        /// <summary>
        /// Shows or hides the overlay and the single list that serves as the plot, cycle and status
        /// picker.
        /// </summary>
        private void ShowPopLandViews(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            groupStack.IsVisible = bShow;
            lvw_land.IsVisible = bShow;
        }

        /// <summary>
        /// The list is shared, so the handler works out what was picked from the item's type: plot,
        /// growth cycle, or status (ConditionName). The pop-up is hidden first in every case.
        /// </summary>
        private void lvw_land_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ShowPopLandViews(false);
            var item = e.SelectedItem as IotMapLand;
            if (item != null)
            {
                UpdateSelectLandView(item);
                return;
            }
            var item2 = e.SelectedItem as IotGrowCycle;
            if (item2 != null)
            {
                UpdateSelectGrowCycleView(item2);
                return;
            }
            var item3 = e.SelectedItem as ConditionName;
            if (item3 != null)
            {
                UpdateSelectStatusView(item3);
            }
        }

        private void UpdateSelectStatusView(ConditionName name)
        {
            if (name != null)
            {
                m_selectStatus = name;
                this.entry_status.Text = name.Name;
            }
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopLandViews(false);
        }

        /// <summary>
        /// The plot, cycle and status entries act as pickers. Focusing one fills lvw_land with its
        /// choices, and the keyboard is hidden whether or not the entry reports focus.
        /// </summary>
        private void LandView_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry updateView)
            {
                if (updateView.IsFocused)
                {
                    lvw_land.ItemsSource = m_allIotGroups;
                    ShowPopLandViews(true);
                }
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void CycleView_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry updateView)
            {
                if (updateView.IsFocused)
                {
                    // Built fresh each time from the dictionary and sorted by StartTime, because
                    // the dictionary has no order.
                    var items = m_allGrowCycleDict.Values.OrderBy(item => item.StartTime).ToList();
                    lvw_land.ItemsSource = items;
                    ShowPopLandViews(true);
                }
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void ReturnStatus_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry updateView)
            {
                if (updateView.IsFocused)
                {
                    // Fills the shared list with the same status list that OnAppearing used for
                    // its default.
                    lvw_land.ItemsSource = ComConstants.ReturnTaskStatusList;
                    ShowPopLandViews(true);
                }
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        private void RiQiButton_Clicked(object sender, EventArgs e)
        {
            ShowDatePickerView(true);
        }

        /// <summary>
        /// Uses the same overlay as the picker list, but shows pop_datepcker instead of the list.
        /// </summary>
        private void ShowDatePickerView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            pop_datepcker.IsVisible = bShow;
        }
    }
}
