/*
 * Lets the user edit one group of a device's rounding program: its name, open time and valve
 * points. The group can be saved with a PUT or deleted. The constructor gathers
 * "DeviceCode,Register" keys from every group of the program. OnAppearing then loads the device's
 * control points once and binds a copy of the group's valve points to lvwPoint. The add-point
 * picker lists only device points whose key is not yet taken; confirming appends the checked
 * points and their keys, and removing a point drops both. A successful save or delete sets the
 * parent's IsDataReUpdate flag before popping the page.
 */
using System.Collections.Generic;
using System.Linq;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Utils;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Threading;
using AgriIot.Serve;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramGroupsInfoPage : ContentPage
    {
        /// <summary>
        /// Set to true under lock(this) once a back path starts leaving the page, so a second back
        /// press or tap does not pop again.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Stays 0 until the first OnAppearing has loaded data, then 1, so reappearing after
        /// HistoricalDataPage does not reload and overwrite unsaved edits.
        /// </summary>
        private int m_dataLoad = 0;
        /// <summary>
        /// Read through Interlocked; while it reads 1, IbtnBack_Click returns without navigating.
        /// </summary>
        private int m_async = 0;

        /// <summary>
        /// The device's full control point list, replaced by RequestControlPointData only when the
        /// request returns Status 0 with a result.
        /// </summary>
        List<PointIdentity> m_orgPointList = new List<PointIdentity>();

        /// <summary>
        /// Points checked in the picker since it was opened; emptied on confirm, cancel or a
        /// background tap.
        /// </summary>
        List<PointIdentity> m_selectValvePoints = new List<PointIdentity>();
        /// <summary>
        /// The group's valve points as currently edited; bound to lvwPoint and sent as ValvePoints
        /// on save.
        /// </summary>
        List<RoundingProgramValvePoint> m_finalSelectValvePoints = new List<RoundingProgramValvePoint>();
        /// <summary>
        /// Keys of points already used by any group of the program, including this one, e.g.
        /// DeviceCode "A1" and Register 5 give "A1,5"; the picker hides points whose key is
        /// present.
        /// </summary>
        readonly List<string> m_finalSelectControlPointKeys = new List<string>();

        readonly int m_deviceId;
        readonly DRANORORoundingGroupModel m_currentGroup;
        readonly string m_programId;
        /// <summary>
        /// Copied from program.BStatus; while true, BtnSave_Click refuses to save.
        /// </summary>
        bool m_IsEnabled = false;
        IDataUpdatable m_parentReload;

        public ProgramGroupsInfoPage(int deviceId, DRANORORoundingComminProgramModel program, DRANORORoundingGroupModel group, List<DRANORORoundingGroupModel> roundGroupModels, IDataUpdatable dataReload)
        {
            InitializeComponent();

            // Semi-transparent black overlay (alpha 0.7) shown behind the point picker.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = deviceId;
            m_programId = program.Id;
            m_currentGroup = group;
            m_IsEnabled = program.BStatus;
            m_parentReload = dataReload;
            InitRoundingGroupData(roundGroupModels);
        }


        protected override async void OnAppearing()
        {
            // Only the first appearance loads; if the request fails, the flag is still set and the
            // load is not retried.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                // Awaited first so m_orgPointList is filled before the user can open the picker.
                await RequestControlPointData(m_deviceId);
                lbl_name.Text = m_currentGroup.Name;
                lbl_timelen.Text = m_currentGroup.StrOpenTime;
                if (m_currentGroup.ValvePoints != null)
                {
                    // ToList makes a new list, so adding or removing points leaves the group
                    // model's own collection untouched until a save.
                    m_finalSelectValvePoints = m_currentGroup.ValvePoints.ToList();
                    lvwPoint.ItemsSource = m_finalSelectValvePoints;
                }
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }


        void InitRoundingGroupData(List<DRANORORoundingGroupModel> roundingGroups)
        {
            // With null or no groups, no keys are recorded and the picker offers every device
            // point.
            if (roundingGroups == null || roundingGroups.Count == 0) { return; }
            foreach(var group in roundingGroups)
            {
                // Groups without valve points add no keys.
                if (group.ValvePoints == null) { continue; }
                foreach(var valvePoint in group.ValvePoints)
                {
                    m_finalSelectControlPointKeys.Add(valvePoint.DeviceCode + "," + valvePoint.Register);
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // If m_async reads 1, returns false without marking the page disposed.
            if (Interlocked.CompareExchange(ref m_async, 0, 0) == 1)
            {
                return false;
            }

            // The first press marks the page disposed and defers to the base handler; later
            // presses fall through to return true, consuming the press so no second pop happens.
            lock (this)
            {
                if (!m_disposed)
                {
                    m_disposed = true;
                    return base.OnBackButtonPressed();
                }
            }

            return true;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Checks m_disposed under the same lock as OnBackButtonPressed, so only one of the two
            // back paths pops the page.
            lock (this)
            {
                if (!m_disposed)
                {
                    //异步请求中...
                    if (Interlocked.CompareExchange(ref m_async, 0, 0) == 1)
                    {
                        return;
                    }

                    //回退到上级页面...
                    Navigation.PopAsync();
                    //标明页面已经销毁...
                    m_disposed = true;
                }
            }
        }

        async void Remove_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 get a no-permission alert and nothing is sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                if (await DisplayAlert(string.Empty, "是否要删除轮灌程序分组?", "是", "否"))
                {
                    Result result = await ApiClient.GetInstance().DeleteDRANORORoundProgramGroupsAsync(m_deviceId, m_programId, m_currentGroup.Id);
                    // Status 0 means success; the parent is told to reload.
                    if (result.Status == 0)
                    {
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("删除成功");
                    }
                    else
                    {
                        // On a non-zero status the page is still closed, and the server message is
                        // shown afterwards.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Fills m_orgPointList from the server; on a non-zero status or an exception it only shows
        /// a message and keeps the previous list.
        /// </summary>
        public async global::System.Threading.Tasks.Task RequestControlPointData(int id)
        {
            try
            {
                var queryResult = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);

                if (queryResult.Status == 0)
                {
                    var result = queryResult.Result;
                    if (result != null)
                    {
                        m_orgPointList = result.ToList();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(queryResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void AddPoint_Click(object sender, EventArgs e)
        {
            ShowMorePointDataView(true);
            // Cleared first so the list rebinds even if the same list instance is set again.
            more_point_listview.ItemsSource = null;
            // Example: with key "A1,5" recorded, device point A1/5 is left out of showList while
            // A1/6 is listed.
            if (m_finalSelectControlPointKeys.Count > 0)
            {
                var showList = new List<PointIdentity>();

                foreach (var item in m_orgPointList)
                {
                    if (!m_finalSelectControlPointKeys.Contains(item.DeviceCode + "," + item.Register))
                    {
                        showList.Add(item);
                    }
                }

                more_point_listview.ItemsSource = showList;
            }
            else
            {
                more_point_listview.ItemsSource = m_orgPointList;
            }
            // Hides the soft keyboard so it does not cover the overlay.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            // Each checked PointIdentity becomes a RoundingProgramValvePoint with its four fields
            // copied. Its key is appended so the point is hidden the next time the picker opens.
            if (m_selectValvePoints.Count > 0)
            {
                foreach (var point in m_selectValvePoints)
                {
                    RoundingProgramValvePoint valvePoint = new RoundingProgramValvePoint
                    {
                        Name = point.Name,
                        Register = point.Register,
                        DeviceName = point.DeviceName,
                        DeviceCode = point.DeviceCode
                    };
                    m_finalSelectValvePoints.Add(valvePoint);
                    m_finalSelectControlPointKeys.Add(point.DeviceCode + "," + point.Register);
                }

                // Set to null and then back to the list because a plain List raises no change
                // notifications.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectValvePoints;
            }

            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        void ShowMorePointDataView(bool show)
        {
            // Shows or hides the overlay, the picker panel, its list, its buttons and groupView
            // together.
            if (show)
            {
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                stack_btn.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                stack_btn.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // The checkbox's BindingContext is the PointIdentity of its row in
            // more_point_listview.
            CheckBox checkBox = sender as CheckBox;
            var bindObj = checkBox.BindingContext as PointIdentity;
            if (bindObj != null)
            {
                if (checkBox.IsChecked)
                {
                    m_selectValvePoints.Add(bindObj);
                }
                else
                {
                    // Unchecking removes the point so it is not added on confirm.
                    m_selectValvePoints.Remove(bindObj);
                }
            }
        }

        void LvwPoint_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var roundPoint = e.SelectedItem as RoundPointsList;
            if (roundPoint != null)
            {
                Navigation.PushAsync(new HistoricalDataPage(roundPoint.PointId, roundPoint.DeviceName, ""));
            }

            // Clearing the selection lets the same row be tapped again.
            lvwPoint.SelectedItem = null;
        }

        void SlBackground_Tapped(object sender, EventArgs e)
        {
            // Tapping the dimmed background acts like cancel and discards the checked points.
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        async void BtnSave_Click(object sender, EventArgs e)
        {
            // Checks run in order: name, open time, then running state. The first failure shows a
            // message and stops.
            string name = lbl_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入名称");
                return;
            }

            string strOpenSpan = lbl_timelen.Text;
            if (string.IsNullOrEmpty(strOpenSpan) || !BitUtils.IsVoildInt(strOpenSpan) )
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择有效时长");
                return;
            }

            // Runs only after BitUtils.IsVoildInt has accepted the text.
            int openSpan = Convert.ToInt32(strOpenSpan);

            if (m_IsEnabled)
            {
                DependencyService.Get<IMessage>().ShortAlert("当前任务状态正在执行，不支持编辑");
                return;
            }

            try
            {
                // Sends the edited name, open span and current valve point list under the existing
                // group Id.
                var roundGroup = new DRANORORoundingGroup
                {
                    Id = m_currentGroup.Id,
                    Name = name,
                    OpenSpan = openSpan,
                    ValvePoints = m_finalSelectValvePoints.ToArray(),
                };

                if (await DisplayAlert("提示", "是否要保存修改?", "是", "否"))
                {
                    // On a non-zero status the page stays open, so the user can retry.
                    Result result = await ApiClient.GetInstance().PutDRANORORoundProgramGroupsAsync(m_deviceId, m_programId, roundGroup);
                    if (result.Status == 0)
                    {
                        m_parentReload.IsDataReUpdate = true;
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert("修改成功");
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }
                }

            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        void RemovePoin_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Walks two parents up from the ImageButton to reach the row's ViewCell, so this
                // depends on that nesting in the row template.
                ViewCell viewCell = (sender as ImageButton).Parent.Parent as ViewCell;
                if (viewCell != null)
                {
                    var removeObj = viewCell.BindingContext as RoundingProgramValvePoint;
                    // The point must still be in the edited list; otherwise an error alert is
                    // shown and nothing changes.
                    if (removeObj != null && m_finalSelectValvePoints.Contains(removeObj))
                    {
                        m_finalSelectValvePoints.Remove(removeObj);
                        // Frees the point's key so the picker offers it again; List.Remove drops
                        // only the first matching key.
                        m_finalSelectControlPointKeys.Remove(removeObj.DeviceCode + "," + removeObj.Register);
                        // Rebinds for the same reason as in Entry_Confirm_Clicked.
                        lvwPoint.ItemsSource = null;
                        lvwPoint.ItemsSource = m_finalSelectValvePoints;
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
