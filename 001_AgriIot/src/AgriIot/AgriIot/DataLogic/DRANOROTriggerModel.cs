/*
 * Describes one alarm trigger on a device point for binding. Cdtn, AlarmLevel and Status are
 * stored as codes, and their setters fill display text: StrCdtn through DRANORO_Alarm_dictValues,
 * StrAlarmLevel through DRANORO_Alarm_Levels, and StrStatus and B_Status directly. Each of these
 * setters raises PropertyChanged for the derived names, while the remaining properties, including
 * ParamA and ParamB, raise nothing.
 */
using AgriIot.Api.Models;
using AgriIot.Common;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class DRANOROTriggerModel : INotifyPropertyChanged
    {
        public int DRANORO_DeviceId { get; set; }

        public string Id { get; set; }

        public string Name { get; set; }

        public string DeviceCode { get; set; }

        public string DeviceName { get; set; }

        public string PointName { get; set; }

        public string PointRegister { get; set; }


        private int m_cdtn; // 1 温度大于 2 温度小于 3 土温大于 4 土温小于 5 湿度大于 6 湿度小于 7 干湿差大于 8 干温差小于 25 设备关 26 设备开
        public int Cdtn
        {
            get { return m_cdtn; }
            set
            {
                m_cdtn = value;
                ConditionName conditionName;
                // For an unknown code, TryGetValue leaves conditionName null, so StrCdtn keeps its
                // previous text, yet the change event is still raised.
                ComConstants.DRANORO_Alarm_dictValues.TryGetValue(value, out conditionName);
                if (conditionName != null) { StrCdtn = conditionName.Name; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrCdtn"));
            }
        }

        public string StrCdtn { get; set; }

        public double ParamA { get; set; }

        public double ParamB { get; set; }

        private int m_alarmLevel; // 1 重要 2 普通

        public int AlarmLevel
        {
            get { return m_alarmLevel; }
            set
            {
                m_alarmLevel = value;
                ConditionName conditionName;
                // Same rule as Cdtn: an unknown level keeps the old StrAlarmLevel but still raises
                // the event.
                ComConstants.DRANORO_Alarm_Levels.TryGetValue(value, out conditionName);
                if (conditionName != null) { StrAlarmLevel = conditionName.Name; }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrAlarmLevel"));
            }
        }

        public string StrAlarmLevel { get; set; }

        private int m_status;

        public int Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // Any non-zero status counts as enabled.
                B_Status = m_status == 0 ? false : true;
                StrStatus = m_status == 0 ? "未启用" : "启用";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("B_Status"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStatus"));
            }
        }

        public bool B_Status { get; set; }

        public string StrStatus { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
