/*
 * Holds the user's start times in a list capped at six entries, each given a rising Id. Add and
 * remove return an empty string on success and a message string on failure.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace AgriIot.Pages.Home.ShuifeiJi.ViewModel
{
    public class TimeSpanViewModel : ViewModelBase
    {
        public TimeSpanViewModel()
        {

        }

        private int m_id;
        ObservableCollection<TimeSpanModel> m_startTimespans = new ObservableCollection<TimeSpanModel>();
        public ObservableCollection<TimeSpanModel> StartTimeSpans
        {
            get { return m_startTimespans; }
            set
            {
                m_startTimespans = value;
                this.RaisePropertyChanged("StartTimeSpans");
            }
        }

        /// <summary>
        /// Count &lt;= 5 admits an add at 0 to 5 items, so the sixth add fills the list and the
        /// seventh returns the limit message.
        /// </summary>
        public string AddTimeSpanView(TimeSpanModel model)
        {
            if (m_startTimespans.Count <= 5)
            {
                // The counter never goes down, so after a removal the next add still gets a new,
                // higher Id.
                model.Id = ++m_id;
                m_startTimespans.Add(model);
                return "";
            }

            return "时间不超过6个";
        }

        public string RemoveTimeSpanView(TimeSpanModel model)
        {
            if (m_startTimespans.Contains(model))
            {
                m_startTimespans.Remove(model);
                return "";
            }
            return "不存在";
        }
    }

    public class TimeSpanModel
    {
        public int Id { get; set; }
        public TimeSpan Timespan { get; set; }
        public string StrTimespan { get; set; }
    }
}
