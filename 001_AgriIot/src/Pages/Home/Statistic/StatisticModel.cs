/*
 * Holds one statistic row for binding; only the Status setter raises a change event, and that
 * event names StrStatus, the label derived from Status.
 */
using System;
using System.ComponentModel;

namespace AgriIot.Pages.Home.Statistic
{
    public class StatisticModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string Name { get; set; }

        public int DeviceId { get; set; }
        public String DeviceName { get; set; }
        public string PointName { get; set; }
        public double TodayValue { get; set; }

        private bool m_status;
        public bool Status
        {
            get { return m_status; }
            set
            {
                m_status = value;
                // True and false map to two fixed labels, so a value written to StrStatus directly
                // is replaced on the next Status assignment.
                StrStatus = value ? "开启" : "关闭";
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStatus"));
            } 
        }

        public string StrStatus { get; set; }
    }
}
