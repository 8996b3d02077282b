/*
 * Represents one timing schedule entry for binding, with start, end and creation dates kept as
 * strings. Only the Mode and Status setters raise PropertyChanged, each for the display fields it
 * fills.
 */
using AgriIot.Api.Models;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class TimingDataModel : INotifyPropertyChanged
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string StartDate { get; set; }


        public string EndDate { get; set; }


        private int m_mode;

        /// <summary>
        /// 几天一重复
        /// </summary>
        public int Mode
        {
            get { return m_mode; }
            set
            {
                m_mode = value;
                // 0 gets the fixed every-day label. Any other value, negatives included, is placed
                // between the two fixed parts of the every-N-days label, so 2 yields a label
                // containing 2.
                if (m_mode == 0)
                {
                    ModeString = " 每天";
                }
                else
                {
                    ModeString = "隔" + m_mode.ToString() + "天";
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ModeString"));
            }
        }

        public string ModeString { get; private set; }

        public string StrStatus { get; private set; }

        public bool BStatus { get; private set; }

        public Color StatusColor { get; set; }

        private int m_status;

        public int Status
        {
            get { return m_status; }
            set
            {

                m_status = value;
                // Only 0 and 1 set the fields. Other codes keep the previous color, text and flag,
                // though all three events still fire.
                switch (value)
                {
                    case 0:
                        StatusColor = Color.Black;
                        StrStatus = "关闭";
                        BStatus = false;
                        break;
                    case 1:
                        StatusColor = Color.Green;
                        StrStatus = "启用";
                        BStatus = true;
                        break;
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("BStatus"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusColor"));
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string CreateTime { get; set; }

    }
}
