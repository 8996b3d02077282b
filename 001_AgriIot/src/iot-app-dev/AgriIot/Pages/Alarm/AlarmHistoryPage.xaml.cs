/*
 * Supplies the alarm history page with a list row template that shows each item's name as a
 * centered black label.
 */
using AgriIot.Utils;
using AgriIot.ViewModels.Alarm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Alarm
{
    public partial class AlarmHistoryPage : ContentPage
    {
        private DataTemplate CreateNameItemTemplate()
        {
            // The factory runs once per created cell, so each row gets its own label.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The path is resolved against each row's BindingContext, meaning the list item.
                nameLabel.SetBinding(Label.TextProperty, "Name");

                return new ViewCell
                {
                    View = nameLabel
                };
            });
        }
    }
}
