/*
 * Builds a new common program from the form, validates it and posts it to the device through
 * ApiClient. BtnSave_Click checks inputs in a fixed order and stops at the first failure with a
 * short alert. A program with a condition Id above zero needs trigger points and a start value. A
 * program with condition Id zero instead gets a weekday bitmask and start times in minutes, and is
 * checked for time overlap against existing timed programs. AddPoint_Click and RemovePoin_Tapped
 * fill and trim m_finalSelectTriggerPoints, the list that the save copies into TriggerPoints, and
 * adding points needs a condition to be chosen first.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Serve;
using AgriIot.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    public partial class AddProgramPTPage : ContentPage, IDataReturnBack
    {
        private async void BtnSave_Click(object sender, EventArgs e)
        {
            // The existing program count is checked before any input is read, so a full list is
            // rejected even when the form is valid.
            if (this.m_dranoRoCommonPrograms.Count > 20)
            {
                DependencyService.Get<IMessage>().ShortAlert("普通程序个数不超过20个");
                return;
            }

            string entryName = this.entry_name.Text;
            if (string.IsNullOrEmpty(entryName))
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入程序名称");
                return;
            }

            // The name must not match any name in m_commonNames, and the match is exact; when
            // m_commonNames is null the check is skipped.
            if (null != m_commonNames && m_commonNames.Contains(entryName))
            {
                DependencyService.Get<IMessage>().ShortAlert("程序名称已存在，请输入新的程序名称");
                return;
            }

            if (m_selCondition == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择开启条件");
                return;
            }

            // stopValue is not read from the form, so it is sent as 0; startValue stays 0 for
            // timed programs.
            double startValue = 0;
            double stopValue = 0;
            int dayIndex = this.m_selDayIndex;

            List<int> timeOpen = new List<int>();

            // An Id above zero means a condition-triggered program, which needs at least one
            // trigger point and a numeric start value; Id zero means a timed program, handled in
            // the else branch.
            if (m_selCondition.Id > 0)
            {
                if (this.m_finalSelectTriggerPoints.Count == 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("请选择关联测点");
                    return;
                }

                var openOption = this.entry_open.Text?.ToString();
                if (!string.IsNullOrEmpty(openOption) && BitUtils.IsNumeric(openOption))
                {
                    startValue = Convert.ToDouble(openOption);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("请输入有效启动值");
                    return;
                }
            }
            else
            {
                //if not select everyday
                if (this.m_selDayIndex < 128)
                {
                    var dayViewModel = this.cg_collview.BindingContext as WeekDayViewModel;
                    if (dayViewModel != null)
                    {
                        foreach (var day in dayViewModel.WeekDayModels.ToList())
                        {
                            // A day counts as selected only when its Source equals SourceOn.
                            if (day.Source != day.SourceOn)
                            {
                                continue;
                            }

                            // Id 7 maps to bit 1 and Ids 1 to 6 map to bits 2 to 64; for example,
                            // with m_selDayIndex 0 and Ids 1 and 3 selected, dayIndex becomes 2 +
                            // 8 = 10.
                            switch (day.Id)
                            {
                                case 7:
                                    dayIndex += 1;
                                    break;
                                case 1:
                                    dayIndex += 2;
                                    break;
                                case 2:
                                    dayIndex += 4;
                                    break;
                                case 3:
                                    dayIndex += 8;
                                    break;
                                case 4:
                                    dayIndex += 16;
                                    break;
                                case 5:
                                    dayIndex += 32;
                                    break;
                                case 6:
                                    dayIndex += 64;
                                    break;
                            }
                        }
                    }
                }

                // If the binding context is not a TimeSpanViewModel, no start times are added and
                // timeOpen is left empty.
                TimeSpanViewModel viewModel = this.time_collection.BindingContext as TimeSpanViewModel;
                if (viewModel != null)
                {
                    var lstEnum = viewModel.StartTimeSpans.ToList();
                    if (lstEnum == null || lstEnum.Count == 0)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("请添加开启时间");
                        return;
                    }

                    foreach (var item in lstEnum)
                    {
                        // Each start time is stored as minutes since midnight; for example, 06:30
                        // becomes 390.
                        timeOpen.Add(Convert.ToInt32(item.Timespan.TotalMinutes));
                    }
                }
            }

            var maxV = this.entry_maxv.Text?.ToString();
            int max;
            // The alert asks for a value of at most 8, but only BitUtils.IsVoildInt decides
            // whether the text is accepted here.
            if (!string.IsNullOrEmpty(maxV) && BitUtils.IsVoildInt(maxV))
            {
                max = Convert.ToInt32(maxV);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("请输入有效最大开阀数(不大于8)");
                return;
            }

            if (this.m_selectRushenPoint.Count == 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("请添加阀门控制测点");
                return;
            }
            // Both modes build the same object; TriggerPoints is taken from
            // m_finalSelectTriggerPoints even for a timed program.
            var program = new DRANOROCommonProgram()
            {
                Name = entryName,
                TriggerMode = m_selCondition.Id,
                TimingMode = dayIndex,
                OpenTimes = timeOpen.ToArray(),
                TriggerPoints = this.m_finalSelectTriggerPoints.ToArray(),
                StartValue = startValue,
                StopValue = stopValue,
                MaxV = max,
                Factor = this.m_sliderValue,
                RainStop = 0,
                FormulaId = m_selectedFormula == null ? "" : m_selectedFormula.Id,
                Status = 1,                                   //default on
                ValvePoints = this.m_selectRushenPoint.ToArray(),
            };

            // Only timed programs are copied into a rounding model with ProgramType 1, so the
            // conflict check can use its scheduling helpers.
            if (m_selCondition.Id == 0)
            {
                DRANORORoundingComminProgramModel programModel = new DRANORORoundingComminProgramModel()
                {
                    Id = program.Id,
                    Name = program.Name,
                    TriggerMode = program.TriggerMode,
                    TimingMode = program.TimingMode,
                    OpenTimes = program.OpenTimes,
                    TriggerPoints = program.TriggerPoints,
                    StartValue = program.StartValue,
                    StopValue = program.StopValue,
                    MaxV = program.MaxV,
                    Factor = program.Factor,
                    FormulaId = program.FormulaId,
                    Status = program.Status,
                    ValvePoints = program.ValvePoints,
                    ProgramType = 1,
                };

                // The run length comes from the valve points, MaxV and Factor, and is then used to
                // test each start time for overlap.
                int timeSpan = programModel.GetTaskTimeSpan(program.ValvePoints.ToList(), program.MaxV, program.Factor);
                foreach (var item in this.m_dranoRoCommonPrograms)
                {
                    // Only other programs with TriggerMode 0 are compared, and programs with the
                    // same Id are skipped; the first overlap cancels the save.
                    if (item.Id != programModel.Id && item.TriggerMode == 0 && item.IntersectTime(programModel.TimingMode, timeOpen, timeSpan, programModel.Factor))
                    {
                        DependencyService.Get<IMessage>().ShortAlert("时间冲突，程序无效");
                        return;
                    }
                }
            }

            try
            {
                // A Status of 0 means success; any other status shows the server's Msg instead.
                var result = await ApiClient.GetInstance().PostCommonProgramDataAsync(m_deviceId, program);
                if (result.Status == 0)
                {
                    // The reload flag is set before the page is popped, so the page that holds
                    // m_parentReload is marked to refresh its data.
                    this.m_parentReload.IsDataReUpdate = true;
                    await this.Navigation.PopAsync();
                    DependencyService.Get<IMessage>().ShortAlert("添加成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {

                // Any exception from the request, including a network failure, leaves the page
                // open with an alert.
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
            // The point list is filtered by the first two characters of the selected condition's
            // name, so a condition must be chosen before this runs.
            this.more_point_listview.ItemsSource = Query(m_selCondition.Name.Substring(0, 2));
            ShowMorePointDataView(true);
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
        }

        /// <summary>
        /// 移除测点
        /// </summary>
        private async void RemovePoin_Tapped(object sender, EventArgs e)
        {
            // Users whose Level is above 3 may not remove points.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            // The tapped ImageButton is two levels below its ViewCell, whose BindingContext holds
            // the point.
            var vCell = (ViewCell)(sender as ImageButton).Parent.Parent;
            if (vCell != null)
            {
                var point = vCell.BindingContext as ProgramTriggerPoint;
                if (point != null && this.m_finalSelectTriggerPoints.Contains(point))
                {
                    this.m_finalSelectTriggerPoints.Remove(point);
                    // ItemsSource is set to null and then back to the same list, so the list view
                    // re-reads it after the removal.
                    this.lvwPoint.ItemsSource = null;
                    this.lvwPoint.ItemsSource = this.m_finalSelectTriggerPoints;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("移除测点错误");
                }
            }
        }
    }
}
