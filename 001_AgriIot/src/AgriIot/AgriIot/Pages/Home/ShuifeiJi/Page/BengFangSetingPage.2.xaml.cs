/*
 * Sets up a full-screen content page and supplies two factories for list row templates. Each
 * template yields a ViewCell holding a four-column grid that binds Name and UpdateTime from the
 * row's data item. Parameter rows put an editable, bold green entry bound to Value in the second
 * column and wire it to the page's Blue_PWD_Focused handler. Alarm rows put a fixed alarm image in
 * that column instead, and both kinds end with a right-arrow image in a narrow last column.
 */
using AgriIot.Config;
using AgriIot.Services.Net;
using AgriIot.Views;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Media;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static AgriIot.Config.Common;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BengFangSetingPage : ContentPage
	{

		public BengFangSetingPage()
		{
			InitializeComponent();
			// Turns on the listed experimental Xamarin.Forms features, such as CollectionView and
			// IndicatorView, so controls that depend on them can be used.
			Device.SetFlags(new string[] { "Shell_UWP_Experimental", "AppTheme_Experimental", "CollectionView_Experimental", "IndicatorView_Experimental" });
			// Hides the navigation bar when this page is pushed onto a NavigationPage.
			NavigationPage.SetHasNavigationBar(this, false);
		}

		private DataTemplate CreateParameterItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					Padding = new Thickness(10, 0),
					VerticalOptions = LayoutOptions.Center
				};
				// The two star columns split equally whatever width remains after the fixed 140
				// and 10 columns, padding and column spacing. The name and value columns grow with
				// the screen while the time column keeps its width.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

				var nameLabel = new Label { TextColor = Color.Black };
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel);

				var valueLayout = new StackLayout();
				Grid.SetColumn(valueLayout, 1);
				var valueEntry = new CustomEntry();
				// Entry.Text binds two-way by default, so an edit writes back to Value on the
				// row's item.
				valueEntry.SetBinding(Entry.TextProperty, "Value");
				// Every generated cell subscribes its own entry to the page's handler.
				valueEntry.Focused += Blue_PWD_Focused;
				valueEntry.FontAttributes = FontAttributes.Bold;
				valueEntry.FontSize = 14;
				valueEntry.TextColor = Color.FromHex("#23AC38");
				valueEntry.HorizontalTextAlignment = TextAlignment.Center;
				valueLayout.Children.Add(valueEntry);
				grid.Children.Add(valueLayout);

				var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
				Grid.SetColumn(timeLabel, 2);
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel);

				var arrowImage = new Image
				{
					Source = "arrow_right.png",
					Aspect = Aspect.AspectFit,
					Scale = 1.2
				};
				Grid.SetColumn(arrowImage, 3);
				grid.Children.Add(arrowImage);

				// Wrapping the grid in a ViewCell makes the template usable as a ListView row.
				return new ViewCell { View = grid };
			});
		}

		private DataTemplate CreateAlarmItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// Unlike the parameter grid, this one leaves VerticalOptions at its default.
				var grid = new Grid
				{
					Padding = new Thickness(10, 0)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(140) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });

				var nameLabel = new Label { TextColor = Color.Black };
				nameLabel.SetBinding(Label.TextProperty, "Name");
				grid.Children.Add(nameLabel);

				// The image has no binding, so every alarm row shows the same icon.
				var alarmImage = new Image
				{
					Source = "alarmset.png",
					Aspect = Aspect.AspectFit,
					Scale = 0.65
				};
				Grid.SetColumn(alarmImage, 1);
				grid.Children.Add(alarmImage);

				var timeLabel = new Label { HorizontalTextAlignment = TextAlignment.End };
				Grid.SetColumn(timeLabel, 2);
				timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
				grid.Children.Add(timeLabel);

				var arrowImage = new Image
				{
					Source = "arrow_right.png",
					Aspect = Aspect.AspectFit,
					Scale = 1.2
				};
				Grid.SetColumn(arrowImage, 3);
				grid.Children.Add(arrowImage);

				return new ViewCell { View = grid };
			});
		}
	}
}
