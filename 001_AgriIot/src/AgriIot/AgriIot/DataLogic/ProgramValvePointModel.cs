/*
 * Holds one valve's settings within a program for an editable list: open duration in minutes,
 * repeat count per round, seep time and a seep flag. OpenSpan keeps a cached hh:mm string that the
 * read-only StrOpenSpan returns. Seep decides which image file SeepImage names.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class ProgramValvePointModel : INotifyPropertyChanged
    {
        public string Name { get; set; }
        public string Register { get; set; }
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }

        /// <summary>
        /// 阀开启时长，单位分钟
        /// </summary>
        private int m_openSpan;
        public int OpenSpan
        {
            get { return m_openSpan; }
            set
            {
                m_openSpan = value;
                // The cache is rebuilt before the events are raised, so bound views read the new
                // text. It starts as 00:00 before any set, and hh drops whole days, so 1500
                // minutes shows 01:00.
                m_strOpenspan = TimeSpan.FromMinutes(value).ToString(@"hh\:mm");
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OpenSpan)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StrOpenSpan)));
            }
        }
        /// <summary>
        /// 每个轮回内循环执行次数
        /// </summary>
        public int CycleRun { get; set; }

        /// <summary>
        /// 清洗时间
        /// </summary>
        public int SeepSpan { get; set; }

        string m_strOpenspan = "00:00";
        public string StrOpenSpan
        {
            get { return m_strOpenspan; }
        }

        public string SeepImage
        {
            // Only 1 picks the on image; any other value picks the other file.
            get { return m_seep == 1 ? "rushen_on.png" : "rushen_no.png"; }
        }

        private int m_seep; // 是否允许冲洗

        public int Seep
        {
            get { return m_seep; }
            set
            {
                m_seep = value;
                // SeepImage is computed, so its event must be raised here for a bound image to
                // update; Seep itself raises no event.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SeepImage)));
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

    }
}
