/*
 * Builds, in code, two row templates for the page's lists: one row shows a device name, a name and
 * a remove button, and the other shows a single centered name. Each template wraps a factory, so
 * every row gets its own cell, controls and name scope.
 */
using System.Net.Http;
using AgriIot.Common;
using AgriIot.Common.CustomRenderer;
using AgriIot.Common.TempData;
using AgriIot.Models;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Land
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddLandPage : ContentPage
    {
        /// <summary>
        /// Rows bind to the item's DeviceName and Name properties, and the remove button in each
        /// created row reports its clicks to RemovePoin_Tapped.
        /// </summary>
        private DataTemplate CreatePointItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                NameScope.SetNameScope(cell, new NameScope());

                var grid = new Xamarin.Forms.Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    Padding = new Thickness(10, 0, 10, 0)
                };
                // The two star columns split evenly whatever width is left after the 50-unit
                // button column and the 10-unit side padding. For example, a 320-wide row gives
                // (320 − 20 − 50) / 2 = 125 per column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

                var lblDeviceName = new Label
                {
                    MaxLines = 1,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                lblDeviceName.SetBinding(Label.TextProperty, "DeviceName");
                Xamarin.Forms.Grid.SetColumn(lblDeviceName, 0);
                grid.Children.Add(lblDeviceName);

                var lblName = new Label
                {
                    MaxLines = 1,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                lblName.SetBinding(Label.TextProperty, "Name");
                Xamarin.Forms.Grid.SetColumn(lblName, 1);
                grid.Children.Add(lblName);

                var btnRemove = new ImageButton
                {
                    HeightRequest = 25,
                    Aspect = Aspect.AspectFit,
                    Source = ImageSource.FromFile("jianhao.png"),
                    Scale = 1,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                // The sender the handler receives is this button, whose inherited binding context
                // is the item of the clicked row.
                btnRemove.Clicked += RemovePoin_Tapped;
                Xamarin.Forms.Grid.SetColumn(btnRemove, 2);
                grid.Children.Add(btnRemove);

                cell.View = grid;
                return cell;
            });
        }

        private DataTemplate CreateNameItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new ViewCell();
                var scope = new NameScope();
                // Registering the label as "lbl_name" in this cell's own scope lets name lookups
                // resolve it per row, without clashing with other rows.
                NameScope.SetNameScope(cell, scope);

                var lbl_name = new Label
                {
                    StyleId = "lbl_name",
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                ((INameScope)scope).RegisterName("lbl_name", lbl_name);
                // The path resolves against each row's item, and a missing Name property leaves
                // the label empty instead of throwing.
                lbl_name.SetBinding(Label.TextProperty, "Name");

                cell.View = lbl_name;
                return cell;
            });
        }
    }
}
