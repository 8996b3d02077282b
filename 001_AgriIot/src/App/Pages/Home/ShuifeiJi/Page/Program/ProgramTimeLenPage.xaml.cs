/*
 * Provides a page whose constructor only loads its XAML layout, plus a private factory for a list
 * item template showing each item's name in a bold centred label coloured by the item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Utils;
using AgriIot.Models;
using AgriIot.Views;
using AgriIot.Services.ApiSv;
using System.Net.Http;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramTimeLenPage : ContentPage
    {

        public ProgramTimeLenPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The lambda runs once for each item displayed, so every item gets its own grid and label
        /// rather than sharing one.
        /// </summary>
        private DataTemplate CreateRegionTemplate()
        {
            return new DataTemplate(() =>
            {
                // The fully transparent grid lets only the label's bound colour show behind each
                // item.
                var grid = new Grid
                {
                    BackgroundColor = new Color(0, 0, 0, 0)
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 100 });

                var label = new Label
                {
                    Margin = new Thickness(3, 0, 3, 0),
                    TextColor = Color.Black,
                    FontSize = 13,
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                Grid.SetColumn(label, 0);
                // Both bindings resolve against each item's BindingContext, so items need BgkColor
                // and Name properties.
                label.SetBinding(VisualElement.BackgroundColorProperty, "BgkColor");
                label.SetBinding(Label.TextProperty, "Name");

                grid.Children.Add(label);
                return grid;
            });
        }

    }
}
