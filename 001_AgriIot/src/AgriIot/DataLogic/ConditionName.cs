/*
 * Bindable record of an id, a name and a status code. Name and Status each raise PropertyChanged
 * with their own property name on every assignment, while Id raises nothing.
 */
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    public class ConditionName : INotifyPropertyChanged
    {       
        private int m_status;
        private string m_name;
        public int Id { get; set; }
        public string Name
        {
            get => m_name;
            set
            {
                m_name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
            }
        }
               
        public int Status
        {
            get => m_status; 
            set
            {
                m_status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
