/*
 * Holds one device type's id, name, image path, label color and device count for the list. Only
 * DevCount and bShow raise PropertyChanged, and setting bShow also derives SelColor and announces
 * it.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.Pages.Map
{
    public class NameImageModel : INotifyPropertyChanged
    {
        public int Id
        { get; set; }
        public string Name
        { get; set; }
        public string Image
        { get; set; }

        /// <summary>
        /// Assigning SelColor directly raises no change event, so bound labels keep their old
        /// color; set bShow instead.
        /// </summary>
        public Color SelColor
        { get; set; }
        private int m_devCount;
        public int DevCount
        {
            get { return m_devCount; }
            set
            {
                m_devCount = value;
                // The event fires on every assignment, even when the value is unchanged.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DevCount"));
            }
        }

        private bool m_bShow;
        public bool bShow
        {
            get
            {
                return m_bShow;

            }
            set
            {
             
                m_bShow = value;
                // True gives green and false gives black.
                if (m_bShow)
                {
                    SelColor = Color.Green;
                }
                else
                {
                    SelColor = Color.Black;
                }
                
                // SelColor is already updated when this event fires, so listeners read the new
                // color.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelColor"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("bShow"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
