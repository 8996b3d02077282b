/*
 * DataReload asks a page to reload its data by setting the IDataUpdatable flag, and it does
 * nothing for other pages. The two control subclasses add bindable TappedCommand and
 * TappedCommandParameter properties, so XAML can bind a command and its argument onto a
 * StackLayout or an ImageButton. These classes only store the bound values.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace AgriIot.Serve
{
    public class DataUpdatableHelper
    {
        public static void DataReload(Page page)
        {
            // A page that doesn't implement the interface is skipped, and so is a null page,
            // because the `is` test is false for null.
            if (page is IDataUpdatable)
            {
                ((IDataUpdatable)page).IsDataReUpdate = true;
            }
        }
    }
    //扩展点击方法，获取页面绑定参数
    public class StackLayoutExtended : StackLayout
    {
        /// <summary>
        /// The property is registered under the CLR property's name with a null default, so
        /// bindings by name resolve to the accessor pair below.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(StackLayoutExtended), null);

        public static readonly BindableProperty TappedCommandParameterProperty =
            BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(StackLayoutExtended), null);

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }
    }
    //扩展点击方法，获取页面绑定参数
    public class ImageButtonExtended : ImageButton
    {
        /// <summary>
        /// This works the same way as the StackLayout version, but the owner type is
        /// ImageButtonExtended, so the two registrations stay separate.
        /// </summary>
        public static readonly BindableProperty TappedCommandProperty =
            BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(ImageButtonExtended), null);

        public static readonly BindableProperty TappedCommandParameterProperty =
            BindableProperty.Create(nameof(TappedCommandParameter), typeof(object), typeof(ImageButtonExtended), null);

        public ICommand TappedCommand
        {
            get { return (ICommand)GetValue(TappedCommandProperty); }
            set { SetValue(TappedCommandProperty, value); }
        }

        public object TappedCommandParameter
        {
            get { return GetValue(TappedCommandParameterProperty); }
            set { SetValue(TappedCommandParameterProperty, value); }
        }
    }
}
