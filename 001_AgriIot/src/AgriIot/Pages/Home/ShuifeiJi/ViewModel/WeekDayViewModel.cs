/*
 * Builds seven weekday entries for binding, listed Sunday first, each with a normal and an "on"
 * image. Every entry's Source starts as its normal image.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace AgriIot.Pages.Home.ShuifeiJi.ViewModel
{
    public class WeekDayViewModel : ViewModelBase
    {
        /// <summary>
        /// These are the day Ids: Monday is 1 through Saturday 6, and Sunday is 7 even though it
        /// comes first in the list.
        /// </summary>
        private const int isValue1 = 1;
        private const int isValue2 = 2;
        private const int isValue3 = 3;
        private const int isValue4 = 4;
        private const int isValue5 = 5;
        private const int isValue6 = 6;
        private const int isValue7 = 7;

        ObservableCollection<WeekDayModel> m_weekDayModels = new ObservableCollection<WeekDayModel>();
        public WeekDayViewModel()
        {
            // Sunday is added first, so index 0 holds Id 7 and index 1 holds Id 1; list position
            // and Id don't match.
            m_weekDayModels.Add(new WeekDayModel { Id = isValue7, SourceNormal = "Sunday.png", SourceOn = "Sunday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue1, SourceNormal = "Monday.png", SourceOn = "Monday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue2, SourceNormal = "Tuesday.png", SourceOn = "Tuesday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue3, SourceNormal = "Wednesday.png", SourceOn = "Wednesday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue4, SourceNormal = "Thursday.png", SourceOn = "Thursday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue5, SourceNormal = "Friday.png", SourceOn = "Friday1.png" });
            m_weekDayModels.Add(new WeekDayModel { Id = isValue6, SourceNormal = "Saturday.png", SourceOn = "Saturday1.png" });

            // Only the normal image is applied here; SourceOn is stored but this class never
            // switches to it.
            foreach (var item in m_weekDayModels)
                item.Source = item.SourceNormal;
        }

        public ObservableCollection<WeekDayModel> WeekDayModels
        {
            get { return m_weekDayModels; }
            // A replacement list raises the change notice but does not get the seven defaults
            // added.
            set
            {
                m_weekDayModels = value;
                this.RaisePropertyChanged("WeekDayModels");
            }
        }
    }
}
