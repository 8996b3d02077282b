/*
 * Builds the view for one device-type cell: a transparent grid with a single 100-unit column
 * holding a bold, centred label. The label's text and background come from bindings, so each
 * item's data fills them in.
 */
using GalaSoft.MvvmLight.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    public partial class DeviceControlPage : ContentPage
    {
        private sealed class DeviceTypeCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var grid = new Grid();
                // Alpha 0 makes the grid fully transparent, so only the label's bound background
                // shows.
                grid.BackgroundColor = new Color(0, 0, 0, 0);
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });

                var label = new Label();
                Grid.SetColumn(label, 0);
                label.Margin = new Thickness(3, 0, 3, 0);
                // Both paths resolve against the cell's BindingContext at runtime. An absent
                // property leaves the default value rather than throwing.
                label.SetBinding(VisualElement.BackgroundColorProperty, "BgkColor");
                label.SetBinding(Label.TextProperty, "DeviceType.Name");
                label.TextColor = Color.Black;
                label.FontSize = 13;
                label.FontAttributes = FontAttributes.Bold;
                label.HorizontalTextAlignment = TextAlignment.Center;
                label.VerticalTextAlignment = TextAlignment.Center;

                grid.Children.Add(label);
                return grid;
            }
        }
    }
}
