/*
 * Gives view models empty async load and unload hooks to override, and a SetProperty helper on a
 * Xamarin.Forms BindableObject.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AgriIot.CountDown
{
    public abstract class BaseViewModel : ExtendedBindableObject
    {
        public virtual Task LoadAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task UnloadAsync()
        {
            return Task.CompletedTask;
        }
    }

    public class ExtendedBindableObject : Xamarin.Forms.BindableObject
    {
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "")
        {
            // An equal value returns false without raising OnPropertyChanged. CallerMemberName
            // fills in the property name when this is called from a setter.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
