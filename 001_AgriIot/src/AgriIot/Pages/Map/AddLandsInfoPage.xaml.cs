/*
 * Shows a Xamarin.Forms form for a new land plot, lets the user pick a device group from a tree
 * and attach measurement points, then posts the plot through ApiClient and returns to the previous
 * page. Each time the page appears it resets the irrigation picker and loads the group tree and
 * the point list one after the other. The group, condition and point overlays share the bgStack
 * backdrop and groupView, and the Show helpers toggle them. Points ticked in the overlay wait in
 * m_selectPoints until confirmed into m_finalSelectPoints, and saving needs at least one confirmed
 * point and a current group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandsInfoPage : ContentPage
    {
        /// <summary>
        /// Irrigation mode labels for the WeaerType picker; their order must match the
        /// index-to-string switch in PicMode_Toggled.
        /// </summary>
        private readonly List<string> m_waterTypeMode = new List<string> { "漫灌","轮灌", "滴灌"  };
        private readonly string m_region = string.Empty;
        /// <summary>
        /// Irrigation mode sent as WaterType on save; OnAppearing sets it to the first entry.
        /// </summary>
        private string m_waterString = string.Empty;
        /// <summary>
        /// Group currently chosen in the tree; its Path is sent as GroupPath, and saving is refused
        /// while it is null.
        /// </summary>
        private DevGroup m_current;
        /// <summary>
        /// Top-level groups built from the API; replaced by one default DevGroup when the request
        /// fails.
        /// </summary>
        private List<DevGroup> m_root = new List<DevGroup>();
        /// <summary>
        /// Points offered in the add-point overlay; each load appends to this list.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// Checkbox picks still pending in the point overlay; cleared on confirm, cancel or a
        /// backdrop tap.
        /// </summary>
        private readonly List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Points confirmed for the plot; shown in lvwPoint and sent as Points on save.
        /// </summary>
        private readonly List<PointIdentity> m_finalSelectPoints = new List<PointIdentity>();
        /// <summary>
        /// Parent page told to reload after a successful save.
        /// </summary>
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// The region string is stored unchanged and sent as Region on save.
        /// </summary>
        public AddLandsInfoPage(string region, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();

            m_region = region;
            m_parentReload = dataUpdatable;

            // Semi-transparent black backdrop (alpha 0.7) placed behind every overlay.
            bgStack.BackgroundColor = new Color(0,0,0,0.7);
            entry_name.TextChanged += EdtValue_TextChanged;
        }

        /// <summary>
        /// Runs on every appearance of the page, so the picker goes back to its first mode each
        /// time and both loaders run again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            entry_name.Focus();
            WeaerType.ItemsSource = m_waterTypeMode;
            // Keeps the saved mode in step with the picker's initial selection at index 0.
            m_waterString = m_waterTypeMode[0];
            WeaerType.SelectedIndex = 0;

            // Groups load before points because the awaits are sequential; both loaders catch
            // their own exceptions.
            await InitalizeAsync();
            await RequestLandNoAlotPointsData();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        public async Task InitalizeAsync()
        {
            try
            {
                ArrayResult<DeviceGroup> res = await ApiClient.GetInstance().GetDeviceGroupAsync();
                // Status 0 means success; a null Result leaves m_root unchanged.
                if (res.Status == 0)
                {
                    if (res.Result != null)
                    {
                        foreach (DeviceGroup item in res.Result)
                        {
                            DevGroup devGroup = new DevGroup(item);
                            m_root.Add(devGroup);
                        }
                    }
                }
                else
                {
                    // A failed status replaces the whole list with one default group so the tree
                    // is not empty.
                    m_root = new List<DevGroup> { new DevGroup() };
                }

                // Selecting the first root group makes m_current non-null, so save can pass its
                // group check without the user opening the tree.
                if (m_root.Count > 0)
                {
                    SetCurrentGroup(m_root[0]);
                }
            }
            catch
            {
                // On an exception SetCurrentGroup is not called, so m_current keeps its earlier
                // value, which is null on a first load.
                m_root = new List<DevGroup> { new DevGroup() };
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        public async Task RequestLandNoAlotPointsData()
        {
            try
            {
                ArrayResult<PointIdentity> arrayList = await ApiClient.GetInstance().GetLandPointIdentitiesAsync();
                if (arrayList.Status == 0)
                {
                    if (arrayList.Result != null)
                    {
                        // Result is added only when it really is a PointIdentity array; other
                        // collection types are ignored.
                        if (arrayList.Result is PointIdentity[] point)
                        {
                            m_orgPointList.AddRange(point);
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(arrayList.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// The checks run in order and the first one that fails stops the save; an empty name, crop
        /// or soil type returns without any alert. For example, a wilting value of 12 and a field
        /// capacity of 30 pass, while 35 against 30 is rejected.
        /// </summary>
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // 地块名称
            string landName = entry_name.Text;
            if (string.IsNullOrEmpty(landName))
            {
                return;
            }

            // 地块作物
            string crop = entry_crop.Text;
            if (string.IsNullOrEmpty(crop))
            {
                return;
            }

            // 土壤类型
            string soilType = entry_type.Text;
            if (string.IsNullOrEmpty(soilType))
            {
                return;
            }
            // 地块面积
            if (!float.TryParse(entry_area.Text, out float area))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块面积输入有误，请重新输入");
                return;
            }
            // 凋萎系数
            if (!float.TryParse(entry_downdamp.Text, out float lowWet))
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数输入有误，请重新输入");
                return;
            }

            // 田间持水量
            if (!float.TryParse(entry_updamp.Text, out float highWet))
            {
                DependencyService.Get<IMessage>().ShortAlert("田间持水量输入有误，请重新输入");
                return;
            }

            // Equal values pass; only a wilting value strictly above field capacity is rejected.
            if (lowWet > highWet)
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数值不大于田间持水量，请重新输入");
                return;
            }

            if(m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加地块关联测点");
                return;
            }

            if (m_current == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择分组");
                return;
            }
            // OrderNo is always sent as 1.
            IotLandInput land = new IotLandInput
            {
                Name = landName,
                Crop = crop,
                Region = m_region,
                SoilType = soilType,
                Area = area,
                WaterType = m_waterString,
                LowHumi = lowWet,
                HighHumi = highWet,
                GroupPath = m_current.Path,
                OrderNo = 1,
                Points = m_finalSelectPoints.ToArray()
            };

            try
            {
                Result res = await ApiClient.GetInstance().AddLandsAsync(land);
                if (res.Status == 0)
                {
                    // The flag is set before popping, so the parent sees it when it reappears.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    // The success toast is shown after the page has been popped.
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                    return;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(res.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void LblAllGroup_Tapped(object sender, EventArgs e)
        {
            ShowDeviceGroupType(true);
            // Opens the group overlay at the top level of the tree.
            lvw_groups.ItemsSource = m_root;
        }

        /// <summary>
        /// Moves down one level: the tapped row becomes m_current and its children fill the list.
        /// Browsing alone therefore changes the chosen group even if the overlay is then closed.
        /// </summary>
        private void GroupNext_Tapped(object sender, EventArgs e)
        {
            StackLayout element = sender as StackLayout;
            if (element != null)
            {
                DevGroup group = element.BindingContext as DevGroup;
                if (group != null)
                {
                    SetCurrentGroup(group);
                    lvw_groups.ItemsSource = m_current.Children;
                }
            }
        }
        
        /// <summary>
        /// A null group is ignored, so moving up from a group with no Parent leaves the selection
        /// as it is.
        /// </summary>
        private void SetCurrentGroup(DevGroup group)
        {
            if (group == null)
            {
                return;
            }

            // 重置当前group
            m_current = group;

            entry_group.Text = m_current.Name;
        }

        /// <summary>
        /// Tapping a name picks that group and closes the overlay.
        /// </summary>
        private void GroupName_Tapped(object sender, EventArgs e)
        {
            Label element = sender as Label;
            if (element != null)
            {
                DevGroup group = element.BindingContext as DevGroup;
                if (group != null)
                {
                    SetCurrentGroup(group);
                    ShowDeviceGroupType(false);
                }
            }
        }

        private void ShowDeviceGroupType(bool bShow)
        {
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        /// <summary>
        /// The overlay closes only when some group is already current.
        /// </summary>
        private void ParentGroup_Tapped(object sender, EventArgs e)
        {
            if(m_current != null)
            {
              ShowDeviceGroupType(false);
            }
        }

        /// <summary>
        /// Moves up one level; nothing happens at a root group.
        /// </summary>
        private void IbtnGroupBack_Click(object sender, EventArgs e)
        {
            if ((m_current != null) && (!m_current.IsRoot))
            {
                SetCurrentGroup(m_current.Parent);
                lvw_groups.ItemsSource = m_current.Children;
            }
        }

        /// <summary>
        /// Any change to the name entry turns the save button back on.
        /// </summary>
        private void EdtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!btnSave.IsEnabled)
            {
                btnSave.IsEnabled = true;
            }
        }

        /// <summary>
        /// Maps the picker index to its label; any other index, such as -1 when nothing is
        /// selected, keeps the previous value.
        /// </summary>
        private void PicMode_Toggled(object sender, EventArgs e)
        {
            int index = WeaerType.SelectedIndex;
            switch (index)
            {
                case 0:
                    m_waterString = "漫灌";
                    break;
                case 1:
                    m_waterString = "轮灌";
                    break;
                case 2:
                    m_waterString = "滴灌";
                    break;
            }
        }

        /// <summary>
        /// Focus on the group entry opens the tree instead of typing; the keyboard is hidden
        /// whatever sent the event.
        /// </summary>
        private void group_entry_Focused(object sender, FocusEventArgs e)
        {
            if (sender is CustomEntry)
            {
                ShowDeviceGroupType(true);
                lvw_groups.ItemsSource = m_root;
            }
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// A backdrop tap closes every overlay and drops pending checkbox picks, while confirmed
        /// points stay.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
            groupStack.IsVisible = false;
        }

        /// <summary>
        /// Ticking adds the point and unticking removes the first equal entry from the pending
        /// list.
        /// </summary>
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var element = sender as CheckBox;
            
            if (element.BindingContext is PointIdentity data)
            {
                if (element.IsChecked)
                {
                    m_selectPoints.Add(data);
                }
                else
                {
                    m_selectPoints.Remove(data);
                }
            }
        }

        /// <summary>
        /// Pending picks are appended as they are, with no check for points already in the final
        /// list.
        /// </summary>
        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // 将选中的内容，添加到地块显示
            if (m_selectPoints.Count > 0)
            {
                m_finalSelectPoints.AddRange(m_selectPoints);

                // 更新地块显示部分
                lvwPoint.ItemsSource = null;
                // Clearing ItemsSource first makes the ListView re-read the same List instance,
                // which raises no change notifications of its own.
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }

            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            // 清空选择列表
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }
        /// <summary>
        /// Shows or hides the condition overlay and always hides the point overlay, so the two
        /// never show together.
        /// </summary>
        private void ShowConditionPopView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                conditionStack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                conditionStack.IsVisible = false;
                groupView.IsVisible = false;
            }

            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Shows or hides the point overlay with its buttons and always hides the condition
        /// overlay.
        /// </summary>
        private void ShowPointDataView(bool show)
        {
            if (show)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                stack_btn.IsVisible = true;
                point_stack.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                point_stack.IsVisible = false;
                groupView.IsVisible = false;
            }

            conditionStack.IsVisible = false;
        }

        /// <summary>
        /// Hides the keyboard and opens the condition list filled from a shared constant.
        /// </summary>
        private void State_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            ShowConditionPopView(true);

            condition_listview.ItemsSource = ComConstants.DRANORO_Land_StatusList;
        }

        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ConditionName condition = e.SelectedItem as ConditionName;

            // Picking any condition closes the overlay.
            ShowConditionPopView(false);
        }
        /// <summary>
        /// Rebinding through null makes the overlay list reflect m_orgPointList as it is now.
        /// </summary>
        private void AddPoint_Click(object sender, EventArgs e)
        {
            ShowPointDataView(true);
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = m_orgPointList;
        }

        /// <summary>
        /// Users whose Level is above 3 are refused. The cell is found two parents up from the
        /// button, so this relies on the row layout in the XAML. Removal happens only after
        /// confirmation, and only if the point is still in the confirmed list.
        /// </summary>
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            ImageButton imgButton = sender as ImageButton;
            ViewCell cell = imgButton.Parent.Parent as ViewCell;
            if (cell == null)
            {
                return;
            }

            PointIdentity point = cell.BindingContext as PointIdentity;
            bool remove = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
            if (remove)
            { 
               if ( m_finalSelectPoints.Contains(point))
                {
                    m_finalSelectPoints.Remove(point);

                    // 更新数据源
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }
    }
}
