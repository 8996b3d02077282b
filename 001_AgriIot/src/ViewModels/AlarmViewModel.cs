/*
 * Sorts a list of alarm records into three display groups (today, yesterday and earlier) by
 * comparing each alarm's parsed time with midnight of the current day. The groups are built once
 * in the constructor and exposed through RealRowList. Its setter raises a change notification so a
 * bound list can swap in a new set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AgriIot.DataLogic;
using GalaSoft.MvvmLight;

namespace AgriIot.ViewModels
{
    public class AlarmViewModel : ViewModelBase
    {
        private ObservableCollection<RealAlarmGroup> m_alarmListGroup = new ObservableCollection<RealAlarmGroup>();


        /// <summary>
        ///     构造
        /// </summary>
        /// <param name="dataList">警报信息</param>
        public AlarmViewModel(List<AlarmDataModel> dataList)
        {
            // Replaces the collection made by the field initialiser and raises RealRowList's
            // change. When dataList is null, this empty collection with no groups is all the view
            // gets.
            RealRowList = new ObservableCollection<RealAlarmGroup>();
            if (dataList != null)
            {
                RealAlarmGroup toDay = new RealAlarmGroup {Name = "今天"},
                    yesterday = new RealAlarmGroup {Name = "昨天"},
                    HistoryAlarm = new RealAlarmGroup {Name = "更早"};

                foreach (AlarmDataModel model in dataList)
                {
                    // Formatting the current date and parsing it back in the current culture
                    // yields midnight today, so count below is measured in hours from that
                    // midnight.
                    DateTime dtCurr = DateTime.Parse(DateTime.Now.ToShortDateString());
                    if (DateTime.TryParse(model.AlarmTime, out DateTime dt))
                    {
                        // An alarm at 10:00 today gives 10 and goes to today, as does any future
                        // time. An alarm at 10:00 yesterday gives -14 and goes to yesterday.
                        // Exactly midnight yesterday gives -24 and still counts as yesterday.
                        double count = dt.Subtract(dtCurr).TotalHours; //得到dt与dtCurr之间的时间间隔
                        if (count >= 0)
                        {
                            toDay.Add(model);
                        }
                        else if (count >= -24)
                        {
                            yesterday.Add(model);
                        }
                        else
                        {
                            HistoryAlarm.Add(model);
                        }
                    }
                    else
                    {
                        // An AlarmTime that cannot be parsed is kept in the earlier group rather
                        // than dropped.
                        HistoryAlarm.Add(model);
                    }
                }

                // All three groups are added in this fixed order even when some of them are empty.
                m_alarmListGroup.Add(toDay);
                m_alarmListGroup.Add(yesterday);
                m_alarmListGroup.Add(HistoryAlarm);
            }
        }

        /// <summary>
        ///     数据列表
        /// </summary>
        public ObservableCollection<RealAlarmGroup> RealRowList
        {
            get => m_alarmListGroup;
            set
            {
                m_alarmListGroup = value;
                RaisePropertyChanged("RealRowList");
            }
        }
    }

    public class RealAlarmGroup : ObservableCollection<AlarmDataModel>
    {
        /// <summary>
        ///     分组名称
        /// </summary>
        public string Name { get; set; }
    }
}
