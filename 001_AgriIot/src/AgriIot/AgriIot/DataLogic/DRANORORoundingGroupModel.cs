/*
 * Represents a named group of rounding valve points with an open duration in minutes. The setter
 * for that duration also fills a TimeSpan and an hh:mm string, and notifies the view of the
 * string.
 */
using AgriIot.Api.Models;
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class DRANORORoundingGroupModel : INotifyPropertyChanged
    {
        public long Id { get; set; }

        public string Name { get; set; }

        private int m_openspan;

        public int OpenSpan
        {
            get { return m_openspan; }
            set
            {
                m_openspan = value;
                // The hh format drops whole days, so 1500 minutes shows 01:00. The event names
                // only StrOpenTime.
                OpenTimeSpan = TimeSpan.FromMinutes(value);
                StrOpenTime = OpenTimeSpan.ToString(@"hh\:mm");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrOpenTime"));
            }
        }

        public TimeSpan OpenTimeSpan { get; private set; }

        public string StrOpenTime { get; private set; }

        public RoundingProgramValvePoint[] ValvePoints { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;


    }
}
