/*
 * Handles the editing page for a device's common program: checkbox toggles, adding and removing
 * trigger points, saving and deleting. Checkbox changes keep m_selectPoints in step with the
 * points picked in the list. AddPoint_Click and RemovePoin_Tapped work on the trigger point list
 * shown in lvwPoint. BtnSave_Click checks the form fields in a fixed order and stops at the first
 * failure. It then builds a DRANOROCommonProgram, rejects a timed program whose run window
 * overlaps another timed one, and sends the result to ApiClient. A successful save or delete sets
 * m_parentReload.IsDataReUpdate before the page is popped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Serve;
using AgriIot.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
    {
        private void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            // Only checkboxes whose binding context is a PointIdentity change the selection; any
            // other sender is ignored.
            if (checkbox.BindingContext is PointIdentity point)
            {
                // Checking adds the point and unchecking removes it, so m_selectPoints mirrors the
                // checked boxes.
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

        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // Saving is refused while BStatus is set on the current program.
            if (m_currentProgram.BStatus)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先停止程序的运行");
                return;
            }
            var name = entry_name.Text;
            if (string.IsNullOrEmpty(name))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }
            // The duplicate name check runs only when m_commonNames has been assigned; otherwise
            // any non-empty name passes.
            if (m_commonNames != null)
            {
                if (m_commonNames.Contains(name))
                {
                    DependencyService.Get<IMessage>().ShortAlert("程序名称已存在，请输入新的程序名称");
                    return;
                }
            }

            // A condition is required because its Id picks the branch below: above zero uses
            // sensor trigger points, otherwise a weekly timing.
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择开启条件");
                return;
            }

            double startVal = 0, stopVal = 0;
            var openTimes = new List<int>();
            if (m_selCondition.Id > 0)
            {
                // A triggered program needs at least one trigger point and a numeric start value
                // before anything else is checked.
                if (m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }
                var startValue = entry_open.Text.ToString();
                if (!string.IsNullOrEmpty(startValue) && BitUtils.IsNumeric(startValue))
                    startVal = Convert.ToDouble(startValue);
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }
            else
            {
                // The selected week days are rebuilt as a bit mask only when the stored value is
                // below 128; a value of 128 or more is kept unchanged.
                if (m_selDayIndex < 128)
                {
                    if (cg_collview.BindingContext is WeekDayViewModel weekModel)
                    {
                        // Id 7 sets bit 0 and Ids 1 to 6 set bits 1 to 6. For example, days with
                        // Id 7 and Id 3 give 1 + 8 = 9.
                        m_selDayIndex = 0;
                        var days = weekModel.WeekDayModels.ToList();
                        foreach (var weekDay in days)
                        {
                            // A day counts as selected when its current Source is the same as its
                            // SourceOn image.
                            if (weekDay.Source == weekDay.SourceOn)
                            {
                                if (weekDay.Id == 7)
                                    m_selDayIndex += 1;
                                else if (weekDay.Id == 1)
                                    m_selDayIndex += 2;
                                else if (weekDay.Id == 2)
                                    m_selDayIndex += 4;
                                else if (weekDay.Id == 3)
                                    m_selDayIndex += 8;
                                else if (weekDay.Id == 4)
                                    m_selDayIndex += 16;
                                else if (weekDay.Id == 5)
                                    m_selDayIndex += 32;
                                else if (weekDay.Id == 6)
                                    m_selDayIndex += 64;
                            }
                        }
                    }
                }

                // Each start time becomes whole minutes from its TimeSpan, so 06:30 is stored as
                // 390; at least one time is required.
                if (time_collection.BindingContext is TimeSpanViewModel timeModel)
                {
                    var times = timeModel.StartTimeSpans.ToList();
                    if (times == null || times.Count == 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请添加开启时间");
                        return;
                    }
                    foreach (var time in times)
                    {
                        openTimes.Add(Convert.ToInt32(time.Timespan.TotalMinutes));
                    }
                }
            }


            int maxv = 0;
            var maxvstr = entry_maxv.Text.ToString();
            // The maximum valve count must pass BitUtils.IsVoildInt before it is converted.
            if (!string.IsNullOrEmpty(maxvstr) && BitUtils.IsVoildInt(maxvstr))
                maxv = Convert.ToInt32(maxvstr);
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            // At least one valve control point is required, for both trigger modes.
            if (m_selectRushenPoint.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }
            // The request keeps the current program's Id and Status and sends RainStop as 0.
            // FormulaId is an empty string when no formula is selected.
            DRANOROCommonProgram waterFertilizerProgram = new DRANOROCommonProgram()
            {
                Id = m_currentProgram.Id,
                Name = name,
                TriggerMode = m_selCondition.Id,
                TimingMode = m_selDayIndex,
                OpenTimes = openTimes.ToArray(),
                TriggerPoints = m_finalSelectTriggerPoints.ToArray(),
                StartValue = startVal,
                StopValue = stopVal,
                MaxV = maxv,
                Factor = m_sliderValue,
                RainStop = 0,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = m_currentProgram.Status,
                ValvePoints = m_selectRushenPoint.ToArray()
            };

            // Only timed programs are checked for overlap. The copy with ProgramType 1 exists only
            // to compute the run length from the valve points, MaxV and Factor.
            if (m_selCondition.Id == 0)
            {
                var prog = new DRANORORoundingComminProgramModel()
                {
                    Id = waterFertilizerProgram.Id,
                    Name = waterFertilizerProgram.Name,
                    TriggerMode = waterFertilizerProgram.TriggerMode,
                    TimingMode = waterFertilizerProgram.TimingMode,
                    OpenTimes = waterFertilizerProgram.OpenTimes,
                    TriggerPoints = waterFertilizerProgram.TriggerPoints,
                    StartValue = waterFertilizerProgram.StartValue,
                    StopValue = waterFertilizerProgram.StopValue,
                    MaxV = waterFertilizerProgram.MaxV,
                    Factor = waterFertilizerProgram.Factor,
                    FormulaId = waterFertilizerProgram.FormulaId,
                    Status = waterFertilizerProgram.Status,
                    ValvePoints = waterFertilizerProgram.ValvePoints,
                    ProgramType = 1
                };
                var worktime = prog.GetTaskTimeSpan(waterFertilizerProgram.ValvePoints.ToList(), waterFertilizerProgram.MaxV, waterFertilizerProgram.Factor);
                foreach (var item in m_dranoRoCommonPrograms)
                {
                    // The program being edited, matched by Id, and any triggered program are
                    // skipped. The first overlap found aborts the save.
                    if (item.Id != prog.Id && item.TriggerMode == 0)
                    {
                        if (item.IntersectTime(prog.TimingMode, openTimes, worktime, prog.Factor))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("时间冲突，程序无效");
                            return;
                        }
                    }
                }
            }

            try
            {
                // Status 0 means success: the parent page is flagged to reload before this page is
                // popped. Any other status shows the server's message and keeps the page open.
                Result result = await ApiClient.GetInstance().PutCommonProgramDataAsync(m_deviceId, m_currentProgram.Id, waterFertilizerProgram);
                if (result.Status == 0)
                {
                    m_parentReload.IsDataReUpdate = true;
                    await Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("程序修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the request is reported as a network problem.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void AddPoint_Click(object sender, EventArgs e)
        {
            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请先选择开启条件");
                return;
            }
            // The first two characters of the condition name are the query key, so the name must
            // have at least two characters.
            string str = m_selCondition.Name.Substring(0,2);
            // The matching points fill the pop-up list, which is shown before the keyboard is
            // hidden.
            more_point_listview.ItemsSource = Query(str);
            ShowMorePointDataView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();

        }

        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 get a permission alert and cannot change anything.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The ViewCell is found two parents above the tapped ImageButton, so this depends on
            // the item template's layout.
            var viewCell = (ViewCell)((Element)sender as ImageButton).Parent.Parent;
            if (viewCell != null)
            {
                if (viewCell.BindingContext is ProgramTriggerPoint point && m_finalSelectTriggerPoints.Contains(point))
                {
                    m_finalSelectTriggerPoints.Remove(point);
                    // Setting ItemsSource to null and back makes the ListView re-read the changed
                    // collection.
                    lvwPoint.ItemsSource = null;
                    lvwPoint.ItemsSource = m_finalSelectTriggerPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }

        }

        private async void Delete_Program_Tapped(object sender, EventArgs e)
        {
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // Nothing is deleted unless the user confirms.
                bool bSure = await DisplayAlert(string.Empty, "是否要删除程序?", "是", "否");
                if (bSure)
                {
                    Result result = await ApiClient.GetInstance().DeleteWaterFertilizerCommonProgramAsync(m_deviceId, m_currentProgram.Id);
                    if (result.Status == 0)
                    {
                        // On success the reload flag, the pop and the alert are queued on the main
                        // thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_parentReload.IsDataReUpdate = true;
                            Navigation.PopAsync();
                            DependencyService.Get<IMessage>().ShortAlert("删除成功");
                        });
                    }
                    else
                    {
                        // On a failed delete the page still closes, then shows the server's
                        // message.
                        await Navigation.PopAsync();
                        DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                    }

                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
    }
}
