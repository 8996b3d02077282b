/*
 * Holds one gateway's settings for binding and turns the numeric LinkMode and Category into
 * display strings as they are set. Only these two setters raise PropertyChanged, and only for the
 * derived string names. Category text is looked up by index in
 * ComConstants.DRANORO_Gateway_TypeList.
 */
using AgriIot.Api.Models;
using AgriIot.Common;
using System.ComponentModel;
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
    public class DRANOROGatewayModel : INotifyPropertyChanged
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Mac { get; set; }

        private int m_linkmodel;
        public int LinkMode
        {
            get { return m_linkmodel; }
            set
            {
                m_linkmodel = value;
                // 0 gives the first label and every other value gives the second. The event names
                // StrLinkMode only, not LinkMode.
                StrLinkMode = value == 0 ? "本地" : "无线云端";

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrLinkMode"));
            }
        }

        public string StrLinkMode { get; private set; }

        public int SerialPort { get; set; }

        public int OfflineLimit { get; set; }

        private int m_category;

        public int Category
        {
            get { return m_category; }
            set
            {
                m_category = value;
                // A lookup happens only for a value below the list's Count. An out-of-range value
                // or a null entry leaves StrCategory at its previous text and raises no event.
                if (ComConstants.DRANORO_Gateway_TypeList.Count > value)
                {
                    ConditionName name = ComConstants.DRANORO_Gateway_TypeList[value];
                    if (name != null)
                    {
                        StrCategory = name.Name;
                        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StrCategory"));
                    }
                }
            }
        }

        public string StrCategory { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
