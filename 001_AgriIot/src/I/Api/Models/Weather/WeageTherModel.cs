/*
 * Weather models for one forecast day and for today's conditions. Assigning PredictDate also fills
 * Weekdays and MonthDate, so the view reads ready-made text. StrTemp joins the day and night
 * temperatures on each read.
 */
using System;

namespace AgriIot.Api.Models.Weather
{
    public class Forecast7DaysInfoArray
    {
        public string Days { get; set; }
        public string Condition { get; set; }

        string m_temp = string.Empty;
        public string Temp { get => m_temp; set => m_temp = value; }
        /// <summary>
        /// Joins the day and night temperatures on each read; Temp "25" and TempNight "18" give
        /// "25~18℃".
        /// </summary>
        public string StrTemp { get => m_temp + "~" + m_tempNight + "℃"; }

        public string Icon { get; set; }
        public string ConditionNight { get; set; }

        string m_tempNight = string.Empty;
        public string TempNight { get => m_tempNight; set => m_tempNight = value; }
        public string IconNight { get; set; }
        string m_predictDate = string.Empty;
        public string PredictDate {
            get => m_predictDate;
            set
            {
                m_predictDate = value;
                Weekdays = CaculateWeekDay(System.Convert.ToDateTime(m_predictDate));

                System.DateTime objDt;
                // MonthDate falls back to "01-01" when the text does not parse as a date.
                if (System.DateTime.TryParse(m_predictDate, out objDt))
                {
                    MonthDate = objDt.ToString("MM-dd");
                }
                else
                {
                    MonthDate = "01-01";
                }
            }
        }
        public string MonthDate { get; set; }
        public string Weekdays { get; set; }

        public string CaculateWeekDay(System.DateTime dtNow)
        {
            string[] weekDays = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };
            // DayOfWeek counts Sunday as 0, which is why the array starts with "周日".
            return weekDays[(int)dtNow.DayOfWeek];
        }
    }
    public class TodayInfo
    {
        public string Position { get; set; }
        public string Condition { get; set; }
        public string Icon { get; set; }
        public string Humidity { get; set; }
        public string Pressure { get; set; }
        public string Temp { get; set; }
        public string Vis { get; set; }
        public string WindDir { get; set; }
        public string WindLevel { get; set; }
        public string WindSpeed { get; set; }
        public double Rainfall { get; set; }
        public string TM { get; set; }//due_update_time
    }
}
