/*
 * Builds the row template for an editable list: each row shows two read-only text values, an
 * editable entry for the open span and a remove button. The template creates a new grid of
 * controls for each row, and the row's item feeds all bindings.
 */
using AgriIot.Common.Base;
using AgriIot.Common.Http;
using AgriIot.Common.Model;
using AgriIot.Entity.ShuifeiJi.Program;
using AgriIot.Pages.Home.ShuifeiJi.InteractivePage.Program;
using AgriIot.Services;
using AgriIot.Views.Components.Extensions;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {
        private DataTemplate CreateTimeLenItemTemplate()
        {
            // Passing the factory method rather than a built cell makes the template call it once
            // per row, so rows never share controls.
            return new DataTemplate(CreateTimeLenItemCell);
        }

        private ViewCell CreateTimeLenItemCell()
        {
            // The three star columns split equally what is left after the fixed 50-unit column and
            // three 4-unit gaps; for a 350-wide row that is (350 - 50 - 12) / 3 = 96 each.
            var grid = new Grid
            {
                ColumnSpacing = 4,
                RowSpacing = 0,
                BackgroundColor = Color.White,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };

            var deviceNameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 14
            };
            Grid.SetColumn(deviceNameLabel, 0);
            // The binding paths are resolved against the row's item, so the item needs DeviceName,
            // Name and OpenSpan properties.
            deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
            grid.Children.Add(deviceNameLabel);

            var nameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 14
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameLabel);

            var openSpanEntry = new Entry
            {
                TextColor = Color.Black,
                HeightRequest = 35,
                Margin = new Thickness(0, 5, 0, 5),
                HorizontalTextAlignment = TextAlignment.Center
            };
            Grid.SetColumn(openSpanEntry, 2);
            // Entry text binds two-way by default, so typing in a row writes back to that item's
            // OpenSpan.
            openSpanEntry.SetBinding(Entry.TextProperty, "OpenSpan");
            grid.Children.Add(openSpanEntry);

            var removeButton = new ImageButton
            {
                HeightRequest = 25,
                Aspect = Aspect.AspectFit,
                Source = "jianhao.png",
                Scale = 1,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = new Color(0, 0, 0, 0)
            };
            Grid.SetColumn(removeButton, 3);
            // Each button inherits its row's binding context, so the handler can tell from the
            // sender which item was tapped.
            removeButton.Clicked += RemovePoin_Tapped;
            grid.Children.Add(removeButton);

            return new ViewCell { View = grid };
        }
    }
}
