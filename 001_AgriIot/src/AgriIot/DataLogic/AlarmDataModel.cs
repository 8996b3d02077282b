/*
 * Display model for one alarm record whose numeric codes are turned into text as they are set. The
 * Category, Type, Level and Status setters each store the raw number, then pick a matching label
 * from the AlarmCategory, AlarmType, AlarmLevel and AlarmState enums, falling back to a fixed
 * default label for any unmatched value. Level also picks a hex colour string alongside its label.
 * Only the Status setter raises PropertyChanged, and only for StatusStr, so a bound view refreshes
 * the status text after a change but not the other labels.
 */
using AgriIot.Api.Models;
using System;
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    public class AlarmDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the four coded properties. The derived text is computed only when a
        /// value is assigned through the property, so the text properties stay null until their
        /// setter first runs.
        /// </summary>
        private int m_category;
        private int m_type;
        private int m_level;
        private int m_status;
        /// <summary>
        /// 记录id
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 报警时间
        /// </summary>
        public string AlarmTime { get; set; }
        /// <summary>
        /// 报警分类
        /// </summary>
        public int Category
        {
            get => m_category; 
            set
            {
                m_category = value;
                // A code matching none of the cases below keeps this default label.
                string strCategor = "未知报警";
                switch (m_category)
                {
                    case ((int)AlarmCategory.Sys):
                        strCategor = "系统报警";
                        break;
                    case ((int)AlarmCategory.Device):
                        strCategor = "设备报警";
                        break;
                    case ((int)AlarmCategory.Data):
                        strCategor = "数据报警";
                        break;
                    case ((int)AlarmCategory.Program):
                        strCategor = "程序报警";
                        break;
                    default:
                        break;
                }
                // CategoryStr is replaced on every assignment, even when the value is unchanged,
                // and no change event is raised for it.
                CategoryStr = strCategor;
            }
        }
        /// <summary>
        /// 到期时间
        /// </summary>
        public string DueTime { get; set; }
        /// <summary>
        /// 类型文本
        /// </summary>
        public string CategoryStr { get; set; }
        /// <summary>
        /// 报警异常类型
        /// </summary>
        public int Type
        {
            get => m_type;
            set
            {
                m_type = value;
                // Same pattern as Category: unmatched codes keep this default label, and TypeStr
                // is overwritten without a change event.
                string strType = "未知异常";
                switch (m_type)
                {
                    case ((int)AlarmType.Sys):
                        strType = "系统异常";
                        break;
                    case ((int)AlarmType.Status):
                        strType = "状态异常";
                        break;
                    case ((int)AlarmType.Fail):
                        strType = "操作失败";
                        break;
                    case ((int)AlarmType.Threshold):
                        strType = "数值超限";
                        break;
                    case ((int)AlarmType.Change):
                        strType = "变化超限";
                        break;
                    case ((int)AlarmType.Process):
                        strType = "过程异常";
                        break;
                    case ((int)AlarmType.Result):
                        strType = "结果异常";
                        break;
                    default:
                        break;
                }
                TypeStr = strType;
            }
        }
        /// <summary>
        /// 类型文本
        /// </summary>
        public string TypeStr { get; set; }
        /// <summary>
        /// 报警级别
        /// </summary>
        public int Level
        {
            get => m_level;
            set
            {
                m_level = value;
                // Each case sets both the label and the colour, so one assignment keeps the pair
                // in step. The default branch covers any value outside the three AlarmLevel
                // members.
                switch (value)
                {
                    case ((int)AlarmLevel.General):
                        LevelStr = "一般";
                        LevelColor = "#f8f359";
                        break;
                    case ((int)AlarmLevel.Important):
                        LevelStr = "重要";
                        LevelColor = "#fdaf17";
                        break;
                    case ((int)AlarmLevel.Urgency):
                        LevelStr = "紧急";
                        LevelColor = "#d92727";
                        break;
                    default:
                        LevelStr = "其他";
                        LevelColor = "#525252";
                        break;
                }
            }
        }

        /// <summary>
        /// Hex colour string chosen by the Level setter. Its setter is private, so assigning Level
        /// is the only way to change it from outside.
        /// </summary>
        public string LevelColor { get; private set; }
        /// <summary>
        /// 级别文本
        /// </summary>
        public string LevelStr { get; set; }
        /// <summary>
        /// 报警对象
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 报警来源
        /// </summary>
        public string Source { get; set; }
        /// <summary>
        /// 报警内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 报警状态
        /// </summary>
        public int Status
        {
            get => m_status;
            set
            {
                m_status = value;
                // Fallback status text for a code matching none of the AlarmState cases.
                string state = "其他";
                switch (m_status)
                {
                    case ((int)AlarmState.Generate):
                        state = "报警产生";
                        break;
                    case ((int)AlarmState.Answer):
                        state = "已响应";
                        break;
                    case ((int)AlarmState.Ignor):
                        state = "已忽略";
                        break;
                    case ((int)AlarmState.Handle):
                        state = "已处理";
                        break;
                    case ((int)AlarmState.Evaluation):
                        state = "已评价";
                        break;
                    default:
                        break;
                }
                StatusStr = state;
                // Tells listeners that StatusStr changed, so the text refreshes when, for example,
                // an alarm moves from Generate to Handle. No event is raised for Status itself.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusStr"));
            }
        }
        /// <summary>
        /// 状态文本
        /// </summary>
        public string StatusStr { get; set; }
        /// <summary>
        /// 响应人
        /// </summary>
        public string Acker { get; set; }
        /// <summary>
        /// 响应时间
        /// </summary>
        public string AckTime { get; set; }
        /// <summary>
        /// 处理时间
        /// </summary>
        public string HandleTime { get; set; }
        /// <summary>
        /// 评价分数
        /// </summary>
        public int GradeScore { get; set; }

        /// <summary>
        /// Raised only from the Status setter in this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
