/*
 * Holds one weekday entry for a bindable view. Only Source raises PropertyChanged, so changes to
 * the other properties stay unseen by bindings.
 */
using System.ComponentModel;

public class WeekDayModel : INotifyPropertyChanged
{
    private string m_source;
    public int Id { get; set; }

    public string Source
    {
        get { return m_source; }
        // The event fires on every assignment, even when the new value equals the old one.
        set { m_source = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Source)));
        }
    }

    public string SourceNormal { get; set; }
    public string SourceOn { get; set; }
    public event PropertyChangedEventHandler PropertyChanged;
}
