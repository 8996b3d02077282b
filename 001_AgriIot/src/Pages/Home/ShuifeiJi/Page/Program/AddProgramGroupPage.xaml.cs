/*
 * A page for building one rounding group for a program: the user names it, picks an open span with
 * a time picker, and chooses valve control points fetched from the device; the group is then
 * posted. Points are tracked by "DeviceCode,Register" keys, which start with the points of the
 * existing groups and grow as points are committed, so the picker hides points already in use. The
 * points load once when the page first appears; the overlay stages checked points until Confirm
 * commits them. A successful post flags the parent for reload and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProgramGroupPage : ContentPage
    {
        private readonly int m_deviceId;
        /// <summary>
        /// Fetched points, minus any whose name contains "30°" or "60°"; items are only ever
        /// appended, which is why loading is guarded to run once.
        /// </summary>
        private List<PointIdentity> m_orgPointList = new List<PointIdentity>();
        /// <summary>
        /// 0 until the first point request finishes, then 1, even if that request failed, so later
        /// appearances do not refetch.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Points checked in the overlay but not yet committed; cleared on confirm, cancel or
        /// background tap.
        /// </summary>
        private List<PointIdentity> m_selectValvePoints = new List<PointIdentity>();
        /// <summary>
        /// Points committed to the new group, bound to lvwPoint and sent as ValvePoints.
        /// </summary>
        private List<RoundingProgramValvePoint> m_finalSelectValvePoints = new List<RoundingProgramValvePoint>();
        /// <summary>
        /// Keys of points in existing groups plus committed ones; Remove drops only the first
        /// matching key.
        /// </summary>
        private readonly List<string> m_finalSelectControlPointKeys = new List<string>();
        private TimeSpan m_startTime;
        /// <summary>
        /// Set once the page has been popped, so a second back or success does not pop again.
        /// </summary>
        private bool m_disposed;
        private DataLogic.DRANORORoundingComminProgramModel m_currentProgram;
        private Serve.IDataUpdatable m_parentReload;
        /// <summary>
        /// Open span from the time picker; it stays zero if no time is ever confirmed, giving
        /// OpenSpan 0.
        /// </summary>
        private TimeSpan m_timeSpan;

        public AddProgramGroupPage(int id, DataLogic.DRANORORoundingComminProgramModel model, 
            List<DRANORORoundingGroupModel> roundingGroups, Serve.IDataUpdatable dataReload)
        {
            InitializeComponent();
            // Black at 0.7 alpha, the dimmed backdrop behind both overlays.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            m_deviceId = id;
            m_currentProgram = model;
            m_parentReload = dataReload;
            // Seeds the used-point keys before any point list is shown.
            InitRoundingGroupData(roundingGroups);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (0 == Thread.VolatileRead(ref m_dataLoad))
            {
                await RequestControlPointData(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void InitRoundingGroupData(List<DRANORORoundingGroupModel> roundingGroups)
        {
            // Null or empty input leaves the key list empty, so every fetched point is offered.
            if (roundingGroups == null || 0 == roundingGroups.Count)
            {
                return;
            }

            foreach (var groupItem in roundingGroups)
            {
                foreach (var valveItem in groupItem.ValvePoints)
                {
                    // Key format, e.g. DeviceCode "A1" and Register 7 give "A1,7"; the same format
                    // is built wherever keys are compared.
                    m_finalSelectControlPointKeys.Add(valveItem.DeviceCode + "," + valveItem.Register);
                }
            }
        }

        /// <summary>
        /// 启动气阀测点请求
        /// </summary>
        /// <returns></returns>
        public async Task RequestControlPointData(int id)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerControlPointsAsync(id);
                // Status 0 means success; any other status shows the server's Msg.
                if (0 == result.Status)
                {
                    if (result.Result != null)
                    {
                        var pointArray = result.Result;
                        if (pointArray != null)
                        {
                            foreach (var pointItem in pointArray)
                            {
                                // Points whose name contains either angle marker are never added
                                // and so never offered.
                                if (!pointItem.Name.Contains("30°") && !pointItem.Name.Contains("60°"))
                                {
                                    m_orgPointList.Add(pointItem);
                                }
                            }
                            return;
                        }
                    }
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // Any exception, network or otherwise, ends in the same generic alert and leaves
                // the list as loaded so far.
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async void AddTiming_Tapped(object sender, EventArgs e)
        {
           // lbl_name holds the group name despite the variable's name.
           var timeLen = lbl_name.Text;


            if (String.IsNullOrEmpty(timeLen))
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请输入分组名称");
                return;
            }

            // TotalMinutes of an hh:mm value is whole, e.g. 01:30 gives 90.
            int time =Convert.ToInt32(m_timeSpan.TotalMinutes);
            // Name is checked before points; the span is not checked, so zero is accepted.
            if (m_finalSelectValvePoints.Count == 0)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }

            DRANORORoundingGroup groupModel = new DRANORORoundingGroup()
            {
                Name = timeLen,
                OpenSpan = time,
                ValvePoints = m_finalSelectValvePoints.ToArray()
            };

            await RequestPostRoundGroups(groupModel);
        }

        private async Task RequestPostRoundGroups(DRANORORoundingGroup group)
        {
            try
            {
                // Posts under the current program's Id, so the model passed to the constructor
                // must be non-null.
                var result = await ApiClient.GetInstance().PostDRANORORoundProgramGroupsAsync(m_deviceId, m_currentProgram.Id, group);
                if (0 == result.Status)
                {
                    // Flagged before popping so the parent reloads when it reappears.
                    m_parentReload.IsDataReUpdate = true;
                    //返回前一个页面
                    PopLastPage();
                    return;
                }

                // On a non-zero status the page stays open with its selections, so the user can
                // retry.
                DependencyService.Get<Serve.IMessage>().ShortAlert(result.Msg);
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            ShowMorePointDataView(true);
            // Cleared first so the list rebinds and drops check states from the last time it was
            // open.
            more_point_listview.ItemsSource = null;
            //相同测点迁移出来
            if (m_finalSelectControlPointKeys.Count > 0)
            {
                // E.g. fetched keys "A,1", "A,2" with "A,1" already used: only "A,2" is listed.
                var sourceData = new List<PointIdentity>();
                foreach (var item in m_orgPointList)
                {
                    if (!m_finalSelectControlPointKeys.Contains(item.DeviceCode + "," + item.Register))
                    {
                        sourceData.Add(item);
                    }
                }

                more_point_listview.ItemsSource = sourceData;
            }
            else
            {
                // With no used keys the fetched list is bound directly.
                more_point_listview.ItemsSource = m_orgPointList;
            }

            //收隐藏键盘
            DependencyService.Get<Serve.IKeyboardHelper>().HideKeyboard();
        }

        private void Entry_Confirm_Clicked(object sender, EventArgs e)
        {
            //确定,把已选择的测点加入列表
            if (m_selectValvePoints.Count > 0)
            {
                RoundingProgramValvePoint final;
                foreach (var item in m_selectValvePoints)
                {
                    // Copies the display and addressing fields into the model the post expects.
                    final = new RoundingProgramValvePoint()
                    {
                        Name = item.Name,
                        Register = item.Register,
                        DeviceName = item.DeviceName,
                        DeviceCode = item.DeviceCode
                    };

                    m_finalSelectValvePoints.Add(final);
                    m_finalSelectControlPointKeys.Add(item.DeviceCode + "," + item.Register);
                }

                // List<T> raises no change events, so the source is nulled and reassigned to force
                // a redraw.
                lvwPoint.ItemsSource = null;
                lvwPoint.ItemsSource = m_finalSelectValvePoints;
            }

            // Cleared in every case so the next open starts with nothing staged.
            m_selectValvePoints.Clear();
           
            ShowMorePointDataView(false);
        }

        private void Entry_Cancel_Clicked(object sender, EventArgs e)
        {
            //取消
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
        }

        private void ShowMorePointDataView(bool show)
        {
            if (show)
            {
                //更多测点显示
                bgStack.IsVisible = true;
                pointStack.IsVisible = true;
                stack_btn.IsVisible = true;
                more_point_listview.IsVisible = true;
                groupView.IsVisible = true;
            }
            else
            {
                //更多测点隐藏
                bgStack.IsVisible = false;
                pointStack.IsVisible = false;
                groupView.IsVisible = false;
                more_point_listview.IsVisible = false;
                groupView.IsVisible = false;
            }
        }

        private void PopLastPage()
        {
            // Lock and flag together stop a double PopAsync when back and a successful post race;
            // PopAsync is not awaited.
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            PopLastPage();
        }

        /// <summary>
        /// A backdrop tap closes both overlays and discards staged points.
        /// </summary>
        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            m_selectValvePoints.Clear();
            ShowMorePointDataView(false);
            customView.IsVisible = false;
        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // A Level above 3 cannot remove points.
            if (ApiClient.GetInstance().Level>3)
            {
                await DisplayAlert(string.Empty,"您无权限进行此操作","确定");
                return;
            }
            var temp = sender as ImageButton;
            // The ViewCell is expected two parents above the button; any other layout gives null
            // and nothing happens.
            var cell = temp.Parent.Parent as ViewCell;
            if (null != cell)
            {
                var model = cell.BindingContext as RoundingProgramValvePoint;
                // A model not in the committed list is reported instead of removed.
                if (model != null && m_finalSelectValvePoints.Contains(model))
                {
                    m_finalSelectValvePoints.Remove(model);
                    m_finalSelectControlPointKeys.Remove(model.DeviceCode + "," + model.Register);
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectValvePoints;
                }
                else
                {
                    DependencyService.Get<Serve.IMessage>().ShortAlert("移除测点错误");
                }
            }
        }

        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            var model = checkBox.BindingContext as PointIdentity;

            if (null != model)
            {
                // Unchecking removes the point again, so only currently checked points are staged.
                if (checkBox.IsChecked)
                {
                    //选中
                    m_selectValvePoints.Add(model);
                }
                else
                {
                    //取消选中
                    m_selectValvePoints.Remove(model);
                }
            }
        }

        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            // Focusing the entry opens the time picker instead of text input; the keyboard is
            // hidden either way.
            if (sender is CustomEntry)
            {
                var temp = sender as CustomEntry;
                if (temp.IsFocused)
                {
                    //弹出时间选择器
                    ShowTimePicker(true);
                }
            }

            DependencyService.Get<Serve.IKeyboardHelper>().HideKeyboard();
        }

        private void ConfirmButton_Clicked(object sender, EventArgs e)
        {
            ShowTimePicker(false);
            //时间
            m_timeSpan = this.new_timepicker.ReciveTime;
            // Shown as hours and minutes, e.g. 01:30.
            lbl_timelen.Text = m_timeSpan.ToString(@"hh\:mm");
        }

        private void ShowTimePicker(bool bshow)
        {
            if (bshow)
            {
                //背景显示
                bgStack.IsVisible = true;
                customView.IsVisible = true;
                this.new_timepicker.IsShowTimePicker = true;
                // The picker is reset to zero on every open instead of showing the last chosen
                // span.
                this.new_timepicker.InitTime = TimeSpan.Parse("00:00:00");
                this.new_timepicker.IsInitTimePicker = true;
            }
            else
            {
                //取消
                bgStack.IsVisible = false;
                customView.IsVisible = false;
                this.new_timepicker.IsShowTimePicker = false;
            }
        }
    }
}
