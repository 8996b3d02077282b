/*
 * Models one irrigation program for binding and for schedule checks. Numeric codes such as start
 * minutes, status, timing mode, trigger mode and rain stop are turned into display values in their
 * setters, which raise PropertyChanged for the derived names. Three methods share one way of
 * estimating run length. Each valve's OpenSpan is scaled by a factor and queued on one of MaxV
 * parallel ValveChannel lists: the first MaxV valves go one per channel, and later ones go to
 * whichever channel has the least time so far. The busiest channel's total is one round, and
 * IntersectTime and CalculateRoundingTime use it to test overlap with another schedule or a time
 * window.
 */
using AgriIot.Api.Models;
using AgriIot.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class DRANORORoundingComminProgramModel : INotifyPropertyChanged
    {
        public string Id { get; set; }

        private string m_name;
        public string Name
        {
            get { return m_name; }
            set
            {
                m_name = value;
            }
        }

        private string m_startDate;
        public string StartDate
        {
            get { return m_startDate; }
            set
            {
                m_startDate = value;
                // DateTime.Parse throws on text it cannot read and on null, so StartDate must hold
                // a parsable date. The event names DtStartDate, not StartDate.
                DtStartDate = DateTime.Parse(value);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DtStartDate"));
            }
        }

        public DateTime DtStartDate { get; set; }

        private int m_startTime;

        public int StartTime
        {
            get { return m_startTime; }
            set
            {
                m_startTime = value;
                // StartTime counts minutes from midnight, so 450 gives 07:30. The hh format drops
                // whole days, so 1500 minutes (25 h) shows 01:00.
                StartTimeSpan = TimeSpan.FromMinutes(value);
                StrStartTime = StartTimeSpan.ToString(@"hh\:mm");

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStartTime"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StartTimeSpan"));
            }
        }

        public TimeSpan StartTimeSpan { get; set; }

        public string StrStartTime { get; set; }

        private int m_maxv;
        public int MaxV
        {
            get { return m_maxv; }
            set
            {
                m_maxv = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxV"));
            }
        }

        private int m_cyclecount;
        public int CycleCount
        {
            get { return m_cyclecount; }
            set
            {
                m_cyclecount = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CycleCount"));
            }
        }

        private int m_cycleInterval;
        public int CycleInterval
        {
            get { return m_cycleInterval; }
            set
            {
                m_cycleInterval = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CycleInterval"));
            }
        }

        public double Factor { get; set; }

        private int m_rainstop;

        public int RainStop
        {
            get { return m_rainstop; }
            set
            {
                m_rainstop = value;
                // Only 1 turns rain stop on; every other value reads as off.
                BRainStop = value == 1 ? true : false;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BRainStop"));
            }
        }

        public bool BRainStop { get; set; }

        public string FormulaId { get; set; }

        private int m_status; // 0 关闭 ，1启动

        public int Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // One code drives two mappings. Any non-zero status counts as running for BStatus,
                // StatusColor and StrExecStatus, while AllExecStatus names each code from 0 to 10
                // separately.
                switch (m_status)
                {
                    case 0:
                        StatusColor = Color.Black;
                        StrExecStatus = "未启用";
                        BStatus = false;
                        break;
                    default:
                        StatusColor = Color.Green;
                        StrExecStatus = "执行";
                        BStatus = true;
                        break;
                }
                // Codes outside 0–10 leave AllExecStatus unchanged, though its change event is
                // still raised below.
                switch (m_status)
                {
                    case 0: AllExecStatus = "程序关闭"; break;
                    case 1: AllExecStatus = "程序启用"; break;
                    case 2: AllExecStatus = "等待执行"; break;
                    case 3: AllExecStatus = "正在执行"; break;
                    case 4: AllExecStatus = "暂停"; break;
                    case 5: AllExecStatus = "下雨停止"; break;
                    case 6: AllExecStatus = "急停停止"; break;
                    case 7: AllExecStatus = "故障停止"; break;
                    case 8: AllExecStatus = "执行完毕"; break;
                    case 9: AllExecStatus = "断电停止"; break;
                    case 10: AllExecStatus = "（因时间过了）未执行"; break;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AllExecStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
            }
        }

        public bool BStatus { get; set; }

        public ProgramValvePoint[] ValvePoints { get; set; }

        public string StrExecStatus { get; set; }

        public string AllExecStatus { get; set; }

        public Color StatusColor { get; set; }

        /// <summary>
        /// 每天每隔天永久模式序号
        /// </summary>
        public int TimingModeIndex { get; set; }

        int m_timingMode; // 0 512 256 128
        /// <summary>
        /// 定时模式
        /// </summary>
        public int TimingMode
        {
            get { return m_timingMode; }
            set
            {
                m_timingMode = value;
                // Values under 128 are combined as bit sets (IntersectTime ANDs them) and all map
                // to index 0. 128, 256 and 512 map to indexes 1, 2 and 3. Any other value of 128
                // or more leaves TimingModeIndex at its previous value, so StrTimingModel shows
                // that earlier mode.
                if (value < 128)
                {
                    TimingModeIndex = 0;
                }
                else if (value == 128)
                {
                    TimingModeIndex = 1;
                }
                else if (value == 256)
                {
                    TimingModeIndex = 2;
                }
                else if (value == 512)
                {
                    TimingModeIndex = 3;
                }
                // If the timing list has no entry at this index, StrTimingModel keeps its old text
                // and no event is raised.
                if (ComConstants.DRANORO_Program_TimingList.Count > TimingModeIndex)
                {
                    StrTimingModel = ComConstants.DRANORO_Program_TimingList[TimingModeIndex];
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrTimingModel"));
                }
            }
        }

        public string StrTimingModel { get; private set; }

        /// <summary>
        /// 条件组
        /// </summary>
        public ProgramTriggerPoint[] TriggerPoints { get; set; }

        /// <summary>
        /// 起始值
        /// </summary>
        public double StartValue { get; set; }

        /// <summary>
        /// 截止值
        /// </summary>
        public double StopValue { get; set; }


        int m_triggerMode; //00 无 01 湿度 02 湿度和干湿差 03 干湿差
        public int TriggerMode
        {
            get { return m_triggerMode; }
            set
            {
                m_triggerMode = value;
                // TriggerMode indexes DRANORO_ConditionList directly; a value past its Count
                // leaves StrTriggerModel unchanged.
                if (ComConstants.DRANORO_ConditionList.Count > value)
                {
                    StrTriggerModel = ComConstants.DRANORO_ConditionList[value].Name;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrTriggerModel"));
                }
            }
        }

        public string StrTriggerModel { get; private set; }

        public int[] OpenTimes { get; set; }

        /// <summary>
        /// 0 定时 1 循环 2 条件
        /// </summary>
        public int ProgramType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 计算每阀按实际流量运行会耗时多久
        /// </summary>
        public int GetTaskTimeSpan(List<ProgramValvePoint> valvePoints, int maxV, double factor)
        {
            // Uses the parameters, not this instance's MaxV and ValvePoints. maxV must be at least
            // 1 and valvePoints must be non-empty, because First and Max throw on an empty
            // sequence. Example with maxV 2, factor 1 and spans 30, 20, 10: the channels fill as
            // 30 and 20, then 10 joins the 20 channel to make 30, so the result is 30.
            int m_nTotalChannelCount = 0;

            List<ValveChannel> m_channels = new List<ValveChannel>();
            for (int i = 0; i < maxV; i++)
            {
                m_channels.Add(new ValveChannel());
            }

            foreach (var vpoint in valvePoints)
            {
                if (m_nTotalChannelCount < maxV)
                {
                    // SwitchAction truncates OpenSpan × factor to an int, so a span of 25 with
                    // factor 0.5 adds 12.
                    m_channels[m_nTotalChannelCount++].Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
                else
                {
                    // OrderBy is stable, so when several channels have equal totals, the
                    // lowest-numbered one gets the valve.
                    m_channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
            }

            return m_channels.Max(t => t.Span);
        }

        /// <summary>
        /// 计算和时间表是否有交集
        /// </summary>
        public bool IntersectTime(int timingMode, List<int> openTimes, int span, double factor)
        {
            // Two bit-set modes that share no bit never overlap; for example, 3 AND 4 is 0, so the
            // method returns false.
            if (timingMode < 128 && this.TimingMode < 128)
            {
                if ((timingMode & (this.TimingMode)) == 0) { return false; }
            }

            // A caller mode of 128 returns false unless this program's mode is 256 or more,
            // including when both are 128. A caller mode of 256 returns false only against a
            // bit-set mode below 128. Every other pairing falls through to the time comparison.
            if (timingMode == 128 && this.TimingMode < 256)
            {
                return false;
            }

            if (timingMode == 256 && this.TimingMode < 128)
            {
                return false;
            }

            // Same channel packing as GetTaskTimeSpan, but with this program's MaxV and
            // ValvePoints. maxspan is a single round and ignores CycleCount and CycleInterval.
            int m_nTotalChannelCount = 0;

            List<ValveChannel> m_channels = new List<ValveChannel>();
            for (int i = 0; i < MaxV; i++)
            {
                m_channels.Add(new ValveChannel());
            }

            foreach (var vpoint in this.ValvePoints)
            {
                if (m_nTotalChannelCount < MaxV)
                {
                    m_channels[m_nTotalChannelCount++].Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
                else
                {
                    m_channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
            }

            int maxspan = m_channels.Max(t => t.Span);


            foreach (var otime in openTimes)
            {
                foreach (var titme in this.OpenTimes)
                {
                    // Three inclusive tests: the other start falls inside this window, the other
                    // end falls inside it, or the other run covers it entirely. Example: this
                    // start 480 with maxspan 60 gives 480–540; another start of 440 with span 40
                    // ends at 480, which is inside, so the result is true.
                    if ((otime >= titme && otime <= (titme + maxspan)) ||
                        ((otime + span) >= titme && (otime + span <= titme + maxspan)) ||
                        (otime <= titme && (otime + span) >= (titme + maxspan)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }



        public bool CalculateRoundingTime(DateTime startCheck, DateTime endCheck, double factor)
        {
            int m_nTotalChannelCount = 0;

            List<ValveChannel> m_channels = new List<ValveChannel>();
            for (int i = 0; i < MaxV; i++)
            {
                m_channels.Add(new ValveChannel());
            }

            foreach (var vpoint in this.ValvePoints)
            {
                if (m_nTotalChannelCount < MaxV)
                {
                    m_channels[m_nTotalChannelCount++].Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
                else
                {
                    m_channels.OrderBy(t => t.Span).First().Add(new SwitchAction(0, vpoint.OpenSpan, (factor)));
                }
            }

            // One round is the busiest channel's total. Cycles add CycleInterval between rounds
            // but not after the last, so singleRound 30, CycleCount 3 and CycleInterval 10 give
            // 3×30 + 10×2 = 110. With CycleCount 0, spans is 0 and the window collapses to the
            // start instant.
            int singleRound = m_channels.Max(t => t.Span);
            int roundSpans = 0;
            if (this.CycleCount >= 1)
            {
                roundSpans = this.CycleInterval * (this.CycleCount - 1);
            }

            int spans = this.CycleCount * singleRound + roundSpans;

            // Only the date part of StartDate is kept, and StartTime's minutes supply the time of
            // day. StartTime values of 1440 or more lose their whole days, because only Hours,
            // Minutes and Seconds are copied.
            DateTime oldDay = Convert.ToDateTime(this.StartDate);
            TimeSpan tsTime = TimeSpan.FromMinutes(this.StartTime);

            DateTime startTime = new DateTime(oldDay.Year, oldDay.Month, oldDay.Day, tsTime.Hours, tsTime.Minutes, tsTime.Seconds);
            // spans is added as minutes.
            DateTime stopTime = startTime.AddMinutes(spans);
            // 比较每天执行任务是否有交叉
            if (DateTime.Compare(startCheck, stopTime) < 0 && DateTime.Compare(endCheck, startTime) > 0)
            {
                // The bounds are strict, so a check window that only touches the run at an end
                // (startCheck equal to stopTime, or endCheck equal to startTime) is not counted as
                // overlapping.
                return true;
            }

            return false;
        }
    }
}
