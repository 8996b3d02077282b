/*
 * Builds the views for list items as two nested template classes. Each LoadDataTemplate call
 * constructs a new view tree and binds its label's text to a Name property of whatever binding
 * context it later receives. The row variant is a three-column grid framed by thin tinted strips,
 * while the cell variant is a centered label wrapped in a ViewCell.
 */
using AgriIot.DeviceApi.Model;
using AgriIot.Global;
using AgriIot.Helper;
using AgriIot.Pages.Command;
using AgriIot.Pages.Home.Administrator;
using AgriIot.Pages.Security;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Expert
{
    public partial class ExpertPage : ContentPage
    {
        private sealed partial class ItemRowTemplate
        {
            internal object LoadDataTemplate()
            {
                // A colour with zero alpha is fully transparent, so the row shows the background
                // behind it, and the fixed height of 50 keeps all rows the same size.
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 50,
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                // The outer columns are one unit wide, so the labels placed in them draw thin
                // vertical lines instead of showing text.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                var leftBorder = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.FromHex("#DFEBDF"),
                    IsVisible = false
                };
                // The left strip starts hidden, so only the right line shows unless IsVisible is
                // changed later, and column 0 keeps its one-unit width.
                Grid.SetColumn(leftBorder, 0);
                grid.Children.Add(leftBorder);

                var nameLabel = new Label
                {
                    MaxLines = 1,
                    Margin = new Thickness(0),
                    TextColor = Color.Black,
                    FontSize = 13,
                    BackgroundColor = new Color(0, 0, 0, 0),
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(nameLabel, 1);
                // Binding by path means a context without Name leaves the label empty instead of
                // throwing.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var rightBorder = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 13,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    BackgroundColor = Color.FromHex("#DFEBDF")
                };
                Grid.SetColumn(rightBorder, 2);
                grid.Children.Add(rightBorder);

                return grid;
            }
        }

        private sealed class ItemCellTemplate
        {
            internal object LoadDataTemplate()
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                // The label carries the same Name binding, but it is wrapped in a ViewCell because
                // cell-based lists need a Cell rather than a bare view.
                return new ViewCell { View = nameLabel };
            }
        }
    }
}
