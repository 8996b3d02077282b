/*
 * Lets the user create a land record for one device, attach measuring points to it and send it to
 * the server. When the page appears it loads the device's control points into m_controlPoint. A
 * popup lists them with checkboxes; ticked points are staged in m_selectPoints and copied into
 * m_finalSelectPoints only on confirm. Save validates the entries, builds a DRANOROLand from them
 * and the committed points, and posts it through ApiClient; on success it flags the parent page
 * for reload and pops. Both popups share the bgStack/groupView overlay, so showing one hides the
 * other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Device id used both to fetch control points and as the target of the add request.
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// Parent page flag, set only after a successful add so the parent can reload.
        /// </summary>
        private IDataUpdatable m_parentReload;

        /// <summary>
        /// Points offered in the picker; stays empty, or keeps its earlier content, when the
        /// request fails.
        /// </summary>
        private List<PointIdentity> m_controlPoint = new List<PointIdentity>();
        /// <summary>
        /// Points ticked while the picker is open; every way of closing the picker clears it.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity>();
        /// <summary>
        /// Committed points that are sent with the land and bound to lvwPoint.
        /// </summary>
        private List<DRANOROLandPoint> m_finalSelectPoints = new List<DRANOROLandPoint>();
        public AddLandPage(int devId, IDataUpdatable dataUpdatable)
        {
            InitializeComponent();
            this.m_parentReload = dataUpdatable;
            this.m_deviceId = devId;
        }

        /// <summary>
        /// The request runs on every appearance, so returning to this page refetches and replaces
        /// m_controlPoint.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            await RequestControlPointData(this.m_deviceId);
        }

        void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void NowWater_Tapped(object sender, EventArgs e)
        {
            Label nowWater = sender as Label;
            if (nowWater != null)
            {
                nowWater.TextColor = Color.Blue;
                nowWater.TextDecorations = TextDecorations.Underline;
            }
        }

        /// <summary>
        /// Checks run in order and each returns at the first failure, so only one alert is shown
        /// per tap.
        /// </summary>
        async void BtnSave_Click(object sender, EventArgs e)
        {
            var name = entry_name.Text;
            if (String.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块名称输入有误，请重新输入");
                return;
            }

            var crop = entry_crop.Text;
            if (String.IsNullOrEmpty(crop))
            {
                DependencyService.Get<IMessage>().ShortAlert("作物输入有误，请重新输入");
                return;
            }

            var soilType = entry_type.Text;
            if (String.IsNullOrEmpty(soilType))
            {
                DependencyService.Get<IMessage>().ShortAlert("土壤类型输入有误，请重新输入");
                return;
            }

            var area = entry_area.Text;
            double mjArea;
            // TryParse with no culture argument uses the current culture, so the decimal separator
            // depends on device settings.
            if (!double.TryParse(area, out mjArea))
            {
                DependencyService.Get<IMessage>().ShortAlert("地块面积输入有误，请重新输入");
                return;
            }

            var dowm = entry_dowmdamp.Text;
            double dowmdamp;
            if (!double.TryParse(dowm, out dowmdamp))
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数输入有误，请重新输入");
                return;
            }

            var up = entry_updamp.Text;
            double updamp;
            if (!double.TryParse(up, out updamp))
            {
                DependencyService.Get<IMessage>().ShortAlert("田间持水量输入有误，请重新输入");
                return;
            }

            // Equal values pass: 10 and 10 is accepted, 12 and 10 is rejected.
            if (dowmdamp > updamp)
            {
                DependencyService.Get<IMessage>().ShortAlert("凋萎系数值不大于田间持水量，请重新输入");
                return;
            }

            // Only points committed through confirm count; ticked but unconfirmed points do not.
            if (m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加地块关联测点");
                return;
            }

            
            // LowHumi comes from entry_dowmdamp and HighHumi from entry_updamp; OrderNo and Status
            // are fixed at 1 and 0.
            DRANOROLand land = new DRANOROLand()
            {
                Name = name,
                Crop = crop,
                SoilType = soilType,
                Area = mjArea,
                LowHumi = dowmdamp,
                HighHumi = updamp,
                OrderNo = 1, Status = 0,
                Points = m_finalSelectPoints.ToArray()
            };

            // Any exception in this block, including one from navigation, ends in the same network
            // alert.
            try
            {
                Result result = await ApiClient.GetInstance().AddWaterFertilizerLandAsync(m_deviceId, land);
                // Status 0 is treated as success; any other status shows the server's Msg.
                if (result.Status == 0)
                {
                    // Set before popping so the flag is already true when the parent page is shown
                    // again.
                    m_parentReload.IsDataReUpdate = true;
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
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// On a non-zero status the server message is shown and m_controlPoint is left unchanged.
        /// </summary>
        public async Task RequestControlPointData(int id)
        {
            try
            {
                ArrayResult<PointIdentity> result = await ApiClient.GetInstance().GetWaterFertilizerControSensorlPointsAsync(id);
                if (result.Status == 0)
                {
                    if (result.Result != null)
                    {
                        if (result.Result != null)
                        {
                            m_controlPoint = result.Result.ToList();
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


        /// <summary>
        /// Tapping the dimmed background closes both popups and discards staged picks without
        /// committing them.
        /// </summary>
        void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
        }
        /// <summary>
        /// Adds or removes by the checkbox's new state; a binding context that is not a
        /// PointIdentity is ignored.
        /// </summary>
        void Point_CheckBox_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var point = checkbox.BindingContext as PointIdentity;

            if (point != null)
            {
                if (checkbox.IsChecked)
                {
                    m_selectPoints.Add(point);
                }
                else
                {
                    m_selectPoints.Remove(point);
                }
            }
        }

        void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            if(m_selectPoints.Count>0)
            {
                foreach(var point in m_selectPoints)
                {
                    // Copies only Name, Register, DeviceCode and DeviceName into the land's point
                    // type and appends it.
                    DRANOROLandPoint mp = new DRANOROLandPoint() { Name = point.Name, Register=point.Register, DeviceCode=point.DeviceCode,DeviceName=point.DeviceName };
                    m_finalSelectPoints.Add(mp);
                }

                // Setting ItemsSource to null first forces the ListView to rebind, because a List
                // raises no change notifications.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }

            m_selectPoints.Clear();
            ShowPointDataView(false);
        }
        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectPoints.Clear();
            ShowPointDataView(false);
        }

        /// <summary>
        /// Toggles the condition popup and always hides the point popup, so the two never show
        /// together.
        /// </summary>
        void ShowConditionPopView(bool show)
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
        /// Mirror of ShowConditionPopView for the point picker; stack_btn is only ever shown here.
        /// </summary>
        void ShowPointDataView(bool show)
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
        /// The keyboard is hidden so focusing the field opens the status list instead of accepting
        /// typed text.
        /// </summary>
        void State_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

            ShowConditionPopView(true);
            condition_listview.ItemsSource = ComConstants.DRANORO_Land_StatusList;
        }

        /// <summary>
        /// Any selection closes the popup.
        /// </summary>
        void ConditionListview_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            ShowConditionPopView(false);
            ConditionName state = e.SelectedItem as ConditionName;
        }

        /// <summary>
        /// Rebinding through null shows whatever m_controlPoint currently holds, including a list
        /// replaced on reappearing.
        /// </summary>
        void AddPoint_Click(object sender, EventArgs e)
        {
            ShowPointDataView(true);

            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = m_controlPoint;
        }

        async void RemovePoin_Tapped(object sender, EventArgs e)
        {

            // Users whose Level is above 3 are refused before any confirmation is asked.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Reaches the ViewCell by going two parents up from the button, so this depends on the
            // cell's XAML nesting.
            ViewCell cellItem = (ViewCell)((sender as ImageButton).Parent.Parent);
            if (cellItem != null)
            {
                DRANOROLandPoint item = cellItem.BindingContext as DRANOROLandPoint;

                var isConfirmRemove = await DisplayAlert(string.Empty, "是否要删除测点?", "是", "否");
                if (isConfirmRemove)
                {
                    // The bound item is the same instance stored in the list, so Contains and
                    // Remove find it by reference unless the type overrides Equals.
                    if (m_finalSelectPoints.Contains(item))
                    {
                        m_finalSelectPoints.Remove(item);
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
}
