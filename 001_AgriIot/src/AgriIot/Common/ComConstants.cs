/*
 * Holds the app's fixed lookup tables: id-and-name lists and dictionaries for timing modes,
 * trigger modes, alarm conditions, alarm levels and categories, gateway types and link modes, land
 * status, inspection feedback and LED models, plus shared colors and five rating stars. Most
 * entries pair an integer Id with a display name, and each dictionary uses that same Id (a string
 * key for LED_Model) so a code maps straight to its label; for example,
 * DRANORO_Alarm_dictValues[4].Name is "数值大于A且小于B", and the indexer throws KeyNotFoundException for
 * a key outside 0 to 6. The fields are static readonly or const, but the collection objects stay
 * mutable and are shared by every reader.
 */
using AgriIot.DataLogic;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AgriIot.Common
{
    /// <summary>
    /// 公共常量
    /// </summary>
    public static class ComConstants
    {
        /// <summary>
        /// 推送消息类型(Falg 即开关量 Digital, AnalogInput 即模拟量 Analog)
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Unknown is 0, Digital 1 and Analog 2.
            /// </summary>
            Unknown,
            Digital,
            Analog,
            /// <summary>
            /// Falg and AnalogInput are aliases sharing the values 1 and 2, so a switch cannot have
            /// separate cases for an alias and its target, and ToString on such a value may return
            /// either name.
            /// </summary>
            Falg = Digital,
            AnalogInput = Analog
        }

        /// <summary>
        /// 网关条件弹窗的类别
        /// </summary>
        public enum DRANOROGatwayConditionType
        {
            /// <summary>
            /// Values 0, 1 and 2 in declaration order.
            /// </summary>
            Gateway,
            GatewayType,
            LinkType
        }

        /// <summary>
        /// Built once when the class is first used; Color is a struct, so readers get copies and
        /// cannot change these shared values.
        /// </summary>
        public static readonly Color Text_color_lvse = Color.FromHex("#8AC122");
        public static readonly Color Text_color_hongse = Color.Red;
        public static readonly Color Text_color_huise = Color.FromHex("#999999");

        /// <summary>
        /// 定时模式(序号 0 星期 1 奇数日 0x80 2 偶数日 0x100 3 每日 0x200)
        /// </summary>
        public static readonly List<string> DRANORO_Program_TimingList = new List<string> { "星期", "奇数日", "偶数日", "每日" };

        /// <summary>
        /// 触发模式 00 无 01 湿度 02 湿度和干湿差 03 干湿差
        /// </summary>
        public static readonly List<ConditionName> DRANORO_ConditionList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "无" },
            new ConditionName { Id = 1, Name = "湿度" },
            new ConditionName { Id = 2, Name = "湿度和干湿差" },
            new ConditionName { Id = 3, Name = "干湿差" }
        };

        /// <summary>
        /// 触发条件 0 开关OFF 1 开关ON(控制点) 2 数值小于A 3 数值大于A 4 数值大于A且小于B 5 数值小于A或大于B 6 数值等于A(采集点)
        /// </summary>
        public static readonly Dictionary<int, ConditionName> DRANORO_Alarm_dictValues = new Dictionary<int, ConditionName>
        {
            { 0, new ConditionName { Id = 0, Name = "开关OFF" } },
            { 1, new ConditionName { Id = 1, Name = "开关ON" } },
            { 2, new ConditionName { Id = 2, Name = "数值小于A" } },
            { 3, new ConditionName { Id = 3, Name = "数值大于A" } },
            { 4, new ConditionName { Id = 4, Name = "数值大于A且小于B" } },
            { 5, new ConditionName { Id = 5, Name = "数值小于A或大于B" } },
            { 6, new ConditionName { Id = 6, Name = "数值等于A" } }
        };

        /// <summary>
        /// 报警等级 1 重要 2 普通
        /// </summary>
        public static readonly Dictionary<int, ConditionName> DRANORO_Alarm_Levels = new Dictionary<int, ConditionName>
        {
            { 1, new ConditionName { Id = 1, Name = "重要" } },
            { 2, new ConditionName { Id = 2, Name = "普通" } }
        };

        /// <summary>
        /// 网关类别
        /// </summary>
        public static readonly List<ConditionName> DRANORO_Gateway_TypeList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "有线网关" },
            new ConditionName { Id = 1, Name = "无线网关" }
        };

        /// <summary>
        /// 网关连接方式 0 本地 1 无线云端
        /// </summary>
        public static readonly List<ConditionName> DRANORO_Gateway_LinkTypeList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "本地" },
            new ConditionName { Id = 1, Name = "无线云端" }
        };

        /// <summary>
        /// 设备类型分组名称: 气象站、控制类、采集类、PLC(终端设备)
        /// </summary>
        public const string DevType_First = "气象站";
        /// <summary>
        /// These are const strings, so their values are copied into calling code at compile time,
        /// and code comparing against them must match exactly, including the capitals of "PLC".
        /// </summary>
        public const string DevType_Second = "控制类";
        public const string DevType_Third = "采集类";
        public const string DevType_Four = "PLC";

        /// <summary>
        /// 地块状态 0 已关闭 1 已打开
        /// </summary>
        public static readonly List<ConditionName> DRANORO_Land_StatusList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "已关闭" },
            new ConditionName { Id = 1, Name = "已打开" }
        };

        /// <summary>
        /// 报警类别 0 系统预警 1 设备预警 2 数据预警 3 轮灌程序
        /// </summary>
        public static readonly List<ConditionName> Alarm_Category_Types = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "系统预警" },
            new ConditionName { Id = 1, Name = "设备预警" },
            new ConditionName { Id = 2, Name = "数据预警" },
            new ConditionName { Id = 3, Name = "轮灌程序" }
        };

        /// <summary>
        /// 报警评价的五颗星
        /// </summary>
        public static readonly ObservableCollection<WeekDayModel> Alarm_CollectionStars = new ObservableCollection<WeekDayModel>
        {
            new WeekDayModel { Id = 1, Source = "star_normal.png", SourceNormal = "star_normal.png", SourceOn = "star_on.png" },
            new WeekDayModel { Id = 2, Source = "star_normal.png", SourceNormal = "star_normal.png", SourceOn = "star_on.png" },
            new WeekDayModel { Id = 3, Source = "star_normal.png", SourceNormal = "star_normal.png", SourceOn = "star_on.png" },
            new WeekDayModel { Id = 4, Source = "star_normal.png", SourceNormal = "star_normal.png", SourceOn = "star_on.png" },
            new WeekDayModel { Id = 5, Source = "star_normal.png", SourceNormal = "star_normal.png", SourceOn = "star_on.png" }
        };

        /// <summary>
        /// 联动规则 0 相等 1 大于 2 小于 3 大于等于 4 小于等于 5 不相等 6 范围内 7 范围外(A 触发值, B 最大值)
        /// </summary>
        public static readonly Dictionary<int, ConditionName> Link_dictValues = new Dictionary<int, ConditionName>
        {
            { 0, new ConditionName { Id = 0, Name = "等于A" } },
            { 1, new ConditionName { Id = 1, Name = "大于A" } },
            { 2, new ConditionName { Id = 2, Name = "小于A" } },
            { 3, new ConditionName { Id = 3, Name = "大于等于A" } },
            { 4, new ConditionName { Id = 4, Name = "小于等于A" } },
            { 5, new ConditionName { Id = 5, Name = "不等于A" } },
            { 6, new ConditionName { Id = 6, Name = "在A和B之间" } },
            { 7, new ConditionName { Id = 7, Name = "小于A或大于B" } }
        };

        /// <summary>
        /// 巡检反馈状态 0 正常 1 异常
        /// </summary>
        public static readonly List<ConditionName> ReturnTaskStatusList = new List<ConditionName>
        {
            new ConditionName { Id = 0, Name = "正常" },
            new ConditionName { Id = 1, Name = "异常" }
        };

        /// <summary>
        /// LED 屏型号(型号编号, 型号名称)
        /// </summary>
        public static readonly Dictionary<string, string> LED_Model = new Dictionary<string, string>
        {
            { "1", "单色屏" },
            { "2", "双色屏" },
            { "3", "全彩屏" }
        };
    }
}
