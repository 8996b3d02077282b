/*
 * Data transfer models for rotation programs, statistics, timed programs, device and gateway
 * settings, password change and app version checks. A RoundingTS program holds groups, and each
 * group lists its points by PointId, so the whole program travels as one nested object.
 * TimingPrograms and TimingItem compute display strings in their setters when Status or OpenTime
 * is assigned; the rest are plain properties. TzSettingModel carries the fields of both TzDeviceEx
 * and TzGatewayEx in one object.
 */
using System;
using System.Collections.Generic;

namespace AgriIot.Api.Models
{
    public class RoundingTS
    {
        /// <summary>
        /// A long here, while IotRoundingProgramBrif keeps the program Id as a string.
        /// </summary>
        public long Id { get; set; }
        public string Name { get; set; }
        public string StartDate { get; set; }
        public string StartTime { get; set; }

        /// <summary>
        /// These counts mirror MaxV, CycleCount and CycleInterval in IotRoundingProgramBrif under
        /// different names.
        /// </summary>
        public int MaxVCount { get; set; }
        public int CycleTimes { get; set; }
        public int Interval { get; set; }
        /// <summary>
        /// 程序运行状态：0 未下发；1 等待执行；2 正在执行 ；3 程序暂停；4 程序结束
        /// </summary>
        public int Status { get; set; }
        public int RoundIndex { get; set; }
        public int GroupIndex { get; set; }
        public string ActTime { get; set; }
        public RoundingRegionTS[] Groups { get; set; }
    }

    public class RoundingRegionTS
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string OpenSpan { get; set; }

        /// <summary>
        /// Starts as an empty list, so a new group can have points added without a null check.
        /// </summary>
        public System.Collections.Generic.List<RoundingPointTS> Points { get; set; }
            = new System.Collections.Generic.List<RoundingPointTS>();
    }

    public class RoundingPointTS
    {
        public long Id { get; set; }
        public int PointId { get; set; }
    }
    /// <summary>
    /// One statistics setting. It links a measured point on a device, a formula and a unit, and may
    /// also link a switch point.
    /// </summary>
    public class Statistics
    {
        //统计设置
        public string Id { get; set; }
        public string Name { get; set; }
        public int DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int PointId { get; set; }
        public string PointName { get; set; }
        public int StsType { get; set; }
        /// <summary>
        /// 关联的开关点
        /// </summary>
        public int SwitchId { get; set; }
        /// <summary>
        /// 开关点的名称
        /// </summary>
        public string SwitchName { get; set; }
        public string Formula { get; set; }
        public string Unit { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// Holds today's computed value for this setting, in Unit.
        /// </summary>
        public double TodayValue { get; set; }
    }

    /// <summary>
    /// One measured span between a start and an end time, with its value and unit.
    /// </summary>
    public class TimeValue
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Span { get; set; }
        public double Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// One day's total, with Times holding a count for that day.
    /// </summary>
    public class DayValue
    {
        public string Day { get; set; }
        public string Span { get; set; }
        public int Times { get; set; }
        public double Value { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// 定时执行程序
    /// </summary>
    public class TimingPrograms
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int GatewayId { get; set; }
        public string GatewayMac { get; set; }
        public int WeekMode { get; set; }

        int m_status = 0;

        public string StatusString { get; set; }
        /// <summary>
        /// 程序状态：0 未下发 ， 1 启动 ， 2 停止
        /// </summary>
        public int Status {
            get => m_status;
            set
            {
                m_status = value;
                switch (m_status)
                {
                    case 0:
                        StatusString = "未下发";
                        break;
                    case 1:
                        StatusString = "启动";
                        break;
                    case 2:
                        StatusString = "停止";
                        break;
                }
            }
        }
        public string Description { get; set; }
        public string CreateTime { get; set; }
    }

    /// <summary>
    /// 编辑时的本机执行项模式
    /// </summary>
    public class TimingItem
    {
        public long Id { get; set; }

        int m_openTime = 0;
        /// <summary>
        /// The number is treated as minutes and formatted as hours:minutes, so 605 gives "10:05".
        /// It is not range-checked, so 1500 shows as "25:00".
        /// </summary>
        public int OpenTime { get => m_openTime;
            set
            {
                m_openTime = value;
                OpenTimeStr = $"{m_openTime / 60:00}:{m_openTime % 60:00}";
            }
        }
        /// <summary>
        /// Only the OpenTime setter writes this, so it stays null on a new item until OpenTime is
        /// assigned.
        /// </summary>
        public string OpenTimeStr { get; private set; }
        public int OpenSpan { get; set; }
        public int Channel { get; set; }
        public long PointId { get; set; }
    }
    /// <summary>
    /// 定时程序的时点集合
    /// </summary>
  
    public class TimingLocal
    {
        /// <summary>
        /// 定时控时：0关 ，1开
        /// </summary>
        public short Value { get; set; }
        /// <summary>
        /// 格式：HH:mm, 11:01
        /// </summary>
        public string Source { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// Background color chosen for this time point in the UI.
        /// </summary>
        public Xamarin.Forms.Color BgColr { get; set; }
        public int Index { get; set; }
    }

    public class TimingSpan
    {
        public string OpenTime { get; set; }
        public string OpenSpan { get; set; }
    }

    public class PostOperations
    {
        public long Id { get; set; }
        public OperationSpan[] Spans { get; set; }
    }

    public class OperationSpan
    {
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }

        /// <summary>
        /// Joins the two times with "----"; a null part is joined as empty text.
        /// </summary>
        public string RangeDate { get => OpenTime + "----"+ CloseTime; }
    }

    public class TzDeviceEx
    {
        public bool IsOnline { get; set; }
        public string GatewayMac { get; set; }
        public int FrePoint { get; set; }
        public int Signal { get; set; }
        public int Channel { get; set; }
        public int Power { get; set; }
        public string Version { get; set; }
        public float Temperature { get; set; }
    }

    public class TzGatewayEx
    {
        public bool IsOnline { get; set; }
        public int FrePoint1 { get; set; }
        public int FrePoint2 { get; set; }
        public int FrePoint3 { get; set; }
        public int FrePoint4 { get; set; }
        public string Version { get; set; }
        public string NetCard { get; set; }
    }

    /// <summary>
    /// Combines the fields of TzDeviceEx and TzGatewayEx, so one object can edit a device and its
    /// gateway together.
    /// </summary>
    public class TzSettingModel
    {
        public bool IsOnline { get; set; }
        public int FrePoint1 { get; set; }
        public int FrePoint2 { get; set; }
        public int FrePoint3 { get; set; }
        public int FrePoint4 { get; set; }
        public string Version { get; set; }
        public string NetCard { get; set; }
        public string GatewayMac { get; set; }
        public int FrePoint { get; set; }
        public int Signal { get; set; }
        public int Channel { get; set; }
        public int Power { get; set; }
        public float Temperature { get; set; }
    }

    public class PasswordInput
    {
        /// <summary>
        /// The current password and the new one, sent together for a change request.
        /// </summary>
        public string SrcPassword { get; set; }
        public string DstPassword { get; set; }
    }

    public class VersionModel
    {
        public int Status { get; set; }
        public string TrackId { get; set; }
        public string TrackViewUrl { get; set; }
        public string TrackName { get; set; }
        public string Version { get; set; }
        public string BuildKey { get; set; }
        public string BuildType { get; set; }
        public string BuildName { get; set; }
        public string BuildVersion { get; set; }
        public string BuildVersionNo { get; set; }
        public string BuildShortcutUrl { get; set; }
    }
    /// <summary>
    /// Wraps a VersionModel under Code and Message rather than the Status and Msg used by the
    /// Result types.
    /// </summary>
    public class VersionResult
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public VersionModel Data { get; set; }
    }

    public class AppVersion
    {
        public int Id { get; set; }
        public string PkgName { get; set; }
        public string Version { get; set; }
        public string CreatedTime { get; set; }
    }
}
