/*
 * Builds the two item templates this page uses to render its lists: a timespan row with a grey "X"
 * delete mark, and a centred name cell. Each template is a factory that builds new views per item,
 * and binds label text by property name to whatever item object the row is bound to.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.CustomControl;
using AgriIot.Serve;
using PropertyChanged;
using AgriIot.AppData;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramCommonInfoPage : ContentPage,IDataReturnBack
    {
        private DataTemplate CreateTimespanItemTemplate()
        {
            // The factory runs once for each row it builds, so every row gets its own grid, labels
            // and tap recognizer instead of sharing views.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(4),
                    BackgroundColor = Color.White,
                    HeightRequest = 30,
                    ColumnSpacing = 0
                };
                // Star weights 2 and 1 split the width left after padding into thirds: a 300-wide
                // row less 8 of padding leaves 292, about 195 for the timespan and 97 for the
                // delete mark.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var timespanLabel = new Label
                {
                    BackgroundColor = Color.Green,
                    FontSize = 16,
                    TextColor = Color.White,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                // The path is resolved at runtime against the item bound to this row.
                timespanLabel.SetBinding(Label.TextProperty, "StrTimespan");
                Grid.SetColumn(timespanLabel, 0);
                grid.Children.Add(timespanLabel);

                var deleteLabel = new Label
                {
                    Text = "X",
                    FontSize = 18,
                    TextColor = Color.Gray,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(deleteLabel, 1);
                var deleteTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                // The label inherits the row's binding context, so the handler can tell which item
                // was tapped from the sender.
                deleteTap.Tapped += DeleteTime_Tapped;
                deleteLabel.GestureRecognizers.Add(deleteTap);
                grid.Children.Add(deleteLabel);

                return grid;
            });
        }

        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                // Unlike the timespan template, this one wraps its label in a ViewCell.
                return new ViewCell { View = nameLabel };
            });
        }
    }
}
