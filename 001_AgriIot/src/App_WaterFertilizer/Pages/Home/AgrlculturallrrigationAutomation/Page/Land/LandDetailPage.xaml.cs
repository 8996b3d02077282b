/*
 * Shows one land record of a device for editing, and lets the user save it back to the server or
 * delete it. The land object becomes the binding context when the page appears, and its points are
 * copied into a working list that the user trims or extends. Extra points come from the device's
 * control points, fetched on each appearance and offered in an overlay with checkboxes. Saving
 * builds a new land object from the form and the working list. Both a successful save and a
 * successful delete set the parent's reload flag before popping the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks ;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.Serve ;
using AgriIot.DataLogic;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LandDetailPage : ContentPage
    {
        /// <summary>
        /// Device whose control points are fetched and under which the land is updated; the land's
        /// own Id is used to update or delete it.
        /// </summary>
        private int m_deviceId;
        private DRANOROLand m_currentLand;
        /// <summary>
        /// Candidate points offered in the add-point overlay; empty until the fetch in OnAppearing
        /// succeeds, and replaced wholesale by each later fetch.
        /// </summary>
        private List<PointIdentity> m_controlPoint = new List<PointIdentity> ();
        /// <summary>
        /// Points checked in the overlay but not yet confirmed; cleared whenever the overlay
        /// closes, whether by confirm, cancel or a backdrop tap.
        /// </summary>
        private List<PointIdentity> m_selectPoints = new List<PointIdentity> ();
        /// <summary>
        /// Working list of the land's points, edited by remove and confirm and sent as Points on
        /// save.
        /// </summary>
        private List<DRANOROLandPoint> m_finalSelectPoints = new List<DRANOROLandPoint> ();
        private IDataUpdatable m_parentReload;
        /// <summary>
        /// Only stores its arguments; nothing is bound or fetched until the page appears.
        /// </summary>
        public LandDetailPage (int id , DRANOROLand land, IDataUpdatable dataUpdatable)
        {
            InitializeComponent ();
            m_deviceId = id;
            m_currentLand = land;
            m_parentReload = dataUpdatable;
        }
        
        protected override async void OnAppearing ()
        {
            base.OnAppearing ();
            BindingContext = m_currentLand;

            // ToList makes a new list, so removing from the working list leaves the land's Points
            // array untouched. This runs on every appearance and rebuilds the list from the land,
            // dropping unsaved point edits; when Points is null the previous list is kept.
            if (m_currentLand.Points != null)
            {
                m_finalSelectPoints = m_currentLand.Points.ToList ();
            }
            await RequestControlPointData (m_deviceId);
        }
        /// <summary>
        /// back
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void IbtnBack_Click (object sender, EventArgs e)
        {
            await Navigation.PopAsync ();
        }
        /// <summary>
        /// 获取控制测点
        /// </summary>
        /// <returns></returns>
        public async Task RequestControlPointData (int id)
        {
            try
            {
                // On status 0 with a result the candidate list is replaced; any other status shows
                // the server message and leaves the old list in place.
                var response = await ApiClient.GetInstance ().GetWaterFertilizerControSensorlPointsAsync (id);
                if (response.Status == 0)
                {
                    if (response.Result != null)
                    {
                        var items = response.Result;
                        if (items != null)
                        {
                            m_controlPoint = items.ToList ();
                        }
                    }
                }
                else
                {
                    DependencyService.Get<IMessage> ().ShortAlert (response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage> ().ShortAlert ("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Removes the poin tapped.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void RemovePoin_Tapped (object sender, EventArgs e)
        {
            // Levels above 3 are refused, so 0 to 3 may edit points.
            if (ApiClient.GetInstance ().Level > 3)
            {
                await DisplayAlert (String.Empty, "您无权限进行此操作", "确定");
                return;
            }

            // Relies on the item template nesting the button two parents below the ViewCell; the
            // cast throws if that layout changes.
            var cell = (ViewCell)(sender as ImageButton).Parent.Parent ;
            if (cell != null)
            {
                var point = cell.BindingContext as DRANOROLandPoint ;
                bool answer = await DisplayAlert(String.Empty, "是否要删除测点?", "是", "否");
                if (answer)
                {
                    // Clearing ItemsSource before reassigning it makes the list view redraw, since
                    // a plain List raises no change notifications.
                    if (m_finalSelectPoints.Contains (point))
                    {
                        m_finalSelectPoints.Remove (point);
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectPoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage> ().ShortAlert ("移除测点错误");
                    }
                }

            }
        }

        private async void BtnSave_Click (object sender, EventArgs e)
        {
            string name = entry_name.Text;
            // Checks run in screen order and stop at the first failure, so only one alert shows
            // per tap.
            if (String.IsNullOrEmpty (name))
            {
                DependencyService.Get<IMessage> ().ShortAlert ("地块名称输入有误，请重新输入");
                return;
            }

            string crop = entry_crop.Text;
            if (String.IsNullOrEmpty(crop))
            {
                DependencyService.Get<IMessage>().ShortAlert("作物输入有误，请重新输入");
                return;
            }

            string soilType = entry_type.Text;
            if (String.IsNullOrEmpty (soilType))
            {
                DependencyService.Get<IMessage> ().ShortAlert ("土壤类型输入有误，请重新输入");
                return;
            }


            // Parsing uses the device's current culture for the decimal separator.
            if (!Double.TryParse (entry_area.Text, out var area))
            {
                DependencyService.Get<IMessage> ().ShortAlert ("地块面积输入有误，请重新输入");
                return;
            }

            //添加凋萎系数和田间持水量
            if (!Double.TryParse (entry_dowmdamp.Text, out var lowHumi))
            {
                DependencyService.Get<IMessage> ().ShortAlert ("凋萎系数输入有误，请重新输入");
                return;
            }

            if (!Double.TryParse (entry_updamp.Text, out var highHumi))
            {
                DependencyService.Get<IMessage> ().ShortAlert ("田间持水量输入有误，请重新输入");
                return;
            }

            // Equal values pass; for example 25 and 25 are accepted, while 30 and 25 are rejected.
            if (lowHumi > highHumi)
            {
                DependencyService.Get<IMessage> ().ShortAlert ("凋萎系数值不大于田间持水量，请重新输入");
                return;
            }

            if (m_finalSelectPoints.Count == 0)
            {
                DependencyService.Get<IMessage> ().ShortAlert ("请添加地块关联测点");
                return;
            }

            // OrderNo is always 1, and Status comes from the bound land object rather than from an
            // entry read here; ToArray snapshots the working list at this moment.
            DRANOROLand landInfo = new DRANOROLand ()
            {
                Name = name ,
                Crop = crop ,
                SoilType = soilType ,
                Area = area ,
                OrderNo = 1 ,
                Status = m_currentLand.Status, 
                LowHumi = lowHumi , 
                HighHumi = highHumi ,
                Points = m_finalSelectPoints.ToArray ()
            };

            await RequestModifyLand (landInfo);
        }

        private async Task RequestModifyLand (DRANOROLand dranoroLand)
        {
            try
            {
                var response = await ApiClient.GetInstance ().PutWaterFertilizerLandAsync (m_deviceId,  m_currentLand.Id, dranoroLand );
                if (response.Status == 0)
                {
                    // The flag is set before popping so the parent sees it when it reappears.
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync ();
                    DependencyService.Get <IMessage> ().ShortAlert ("地块修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage> ().ShortAlert (response.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage> ().ShortAlert ("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Deletes the land tapped.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void Delete_Land_Tapped (object sender, EventArgs e)
        {

            // Same level rule as point removal: only levels 0 to 3 may delete.
            if (ApiClient.GetInstance ().Level > 3)
            {
                await DisplayAlert (String.Empty , "您无权限进行此操作", "确定");
                return;
            }
            // The try also covers the confirmation dialog, so any exception from it or the delete
            // call ends up in the network alert.
            try
            {
                bool answer = await DisplayAlert (String.Empty, "是否要删除地块?", "是", "否");
                if (answer)
                {
                    var response = await ApiClient.GetInstance ().DeleteLandInfoAsync (m_currentLand.Id);
                    if (response.Status == 0)
                    {
                        // On success the page is popped without awaiting, after the parent is
                        // flagged to reload.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread (() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync ();
                            DependencyService.Get<IMessage> ().ShortAlert ("删除成功");
                        });

                    }
                    else
                    {
                        // A failed delete still leaves the page and then shows the server's
                        // message.
                        await Navigation.PopAsync ();
                        DependencyService.Get<IMessage> ().ShortAlert (response.Msg);
                    }
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage> ().ShortAlert ("您的网络信号弱或网络异常");
            }

        }

        /// <summary>
        /// State focused.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void State_Focused (object sender, FocusEventArgs e)
        {
            // Hiding the keyboard first stops it covering the status picker that the focused field
            // opens.
            DependencyService.Get <IKeyboardHelper> ().HideKeyboard ();
            ShowConditionPopView (true);

            condition_listview.ItemsSource = ComConstants.DRANORO_Land_StatusList;
        }

        /// <summary>
        /// Adds the point click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void AddPoint_Click (object sender, EventArgs e)
        {
            // If the fetch has not finished or has failed, the overlay lists whatever
            // m_controlPoint holds, possibly nothing.
            ShowPointDataView (true);
            more_point_listview.ItemsSource = null;
            more_point_listview.ItemsSource = m_controlPoint;
        }

        /// <summary>
        /// Background tapped.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void SlBackground_Tapped (object sender, EventArgs e)
        {
            // A backdrop tap discards pending checks and hides every overlay part, whichever panel
            // was open.
            m_selectPoints.Clear ();
            bgStack.IsVisible = false;
            groupView.IsVisible = false;
            conditionStack.IsVisible = false;
            point_stack.IsVisible = false;
        }

        /// <summary>
        /// Conditions the listview item selected.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void ConditionListview_ItemSelected (object sender, SelectedItemChangedEventArgs e)
        {
            // Only closes the picker; applying the chosen item is left to the bindings.
            ShowConditionPopView (false);
        }

        /// <summary>
        /// Points the check box checked changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Point_CheckBox_CheckedChanged (object sender, CheckedChangedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            var point = checkbox.BindingContext as PointIdentity;
            if (point != null)
            {
                if (checkbox.IsChecked)
                {
                    // Unchecking removes the point again; removing one not in the list does
                    // nothing.
                    m_selectPoints.Add (point);
                }
                else
                {
                    m_selectPoints.Remove (point);
                }
            }
        }

        /// <summary>
        /// Entry confirm clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Entry_Confirm_Clicked (object sender, EventArgs e)
        {
            if (m_selectPoints.Count > 0)
            {
                // Each checked point becomes a new DRANOROLandPoint copying name, register, device
                // code and device name. Nothing checks for points already in the working list, so
                // confirming the same point in two sessions adds it twice.
                foreach (PointIdentity identity in m_selectPoints)
                {
                    var item = new DRANOROLandPoint()
                    {
                        Name = identity.Name , 
                        Register = identity.Register ,
                        DeviceCode = identity.DeviceCode ,
                        DeviceName = identity.DeviceName 
                    };
                    m_finalSelectPoints.Add (item);
                }

                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectPoints;
            }

            // Cleared even when nothing was checked, so the next overlay session starts empty.
            m_selectPoints.Clear ();
            ShowPointDataView (false);
        }

        /// <summary>
        /// Entry cancel clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void Entry_Cancel_Clicked (object sender, EventArgs e)
        {
            m_selectPoints.Clear ();
            ShowPointDataView (false);
        }

        /// <summary>
        /// Toggles the status picker together with its backdrop, and always hides the point panel
        /// so the two never show at once.
        /// </summary>
        private void ShowConditionPopView (bool show)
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
        /// Toggles the point panel and its backdrop; the condition panel is always hidden. Hiding
        /// leaves stack_btn's own visibility as it was.
        /// </summary>
        private void ShowPointDataView (bool show)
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


    }
}
