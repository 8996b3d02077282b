// Stands in for GalaSoft.MvvmLight.ViewModelBase: a view model that raises PropertyChanged for its bindings.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalaSoft.MvvmLight
{
    /// <summary>
    /// Unlike MvvmLight's base, this one has no Set helper or Cleanup, only RaisePropertyChanged.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
