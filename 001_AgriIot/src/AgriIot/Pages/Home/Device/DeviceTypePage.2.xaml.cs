/*
 * Builds one list row for the device-type page entirely in code and returns it wrapped in a
 * ViewCell. The row is a two-row, three-column grid: a device image with an online dot, the name,
 * the value and point name, the update time, and a nested grid with a code plus power and signal
 * icons. Every visible value comes from string-path bindings against the row's binding context, so
 * renaming a model property breaks the display without a compile error. Taps anywhere on the row
 * go to the root page's Swichground_Tapped handler.
 */
using System;
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
	public partial class DeviceTypePage : ContentPage
	{
		private sealed partial class agt
		{
			internal object LoadDataTemplate()
			{
				// Each call creates its own recognizer, so every row gets a separate instance
				// wired to the same page handler.
				var tapGestureRecognizer = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tapGestureRecognizer.Tapped += new EventHandler(root.Swichground_Tapped);

				var deviceImage = new Image
				{
					HeightRequest = 45d,
					Aspect = Aspect.AspectFit
				};
				// Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All make the image fill
				// the whole AbsoluteLayout.
				AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0d, 0d, 1d, 1d));
				AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
				deviceImage.SetBinding(Image.SourceProperty, "DevImage");

				var onlineIndicator = new BoxView
				{
					Color = new Color(0.4627451002597809, 0.9333333373069763, 0d, 1d),
					WidthRequest = 10d,
					HeightRequest = 10d,
					CornerRadius = new CornerRadius(5d),
					VerticalOptions = LayoutOptions.Center
				};
				// With no flags these are device units: the 10x10 dot spans x 39 to 49, so it sits
				// at the top-right corner of the 48-unit image column.
				AbsoluteLayout.SetLayoutBounds(onlineIndicator, new Rectangle(39d, 0d, 10d, 10d));
				AbsoluteLayout.SetLayoutFlags(onlineIndicator, AbsoluteLayoutFlags.None);
				// The dot shows only while IsOnline is true, and a corner radius of 5 on a 10-unit
				// box makes it a circle.
				onlineIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");

				var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
				Grid.SetRow(imageLayout, 0);
				Grid.SetColumn(imageLayout, 0);
				// Spanning both rows gives the image 24 + 40 = 64 units of height to centre in.
				Grid.SetRowSpan(imageLayout, 2);
				imageLayout.Children.Add(deviceImage);
				imageLayout.Children.Add(onlineIndicator);

				var nameLabel = new Label
				{
					IsEnabled = false,
					FontSize = 14d,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.End
				};
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 1);
				nameLabel.SetBinding(Label.TextProperty, "Name");

				var valueLabel = new Label
				{
					FontAttributes = FontAttributes.Bold,
					TextColor = new Color(0.13725490868091583, 0.6745098233222961, 0.21960784494876862, 1d),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.End
				};
				// Both valueLabel and pointNameLabel occupy row 0, column 2: the value is centred
				// and the point name is right-aligned, so long text in either can overlap.
				Grid.SetRow(valueLabel, 0);
				Grid.SetColumn(valueLabel, 2);
				valueLabel.SetBinding(Label.TextProperty, "FullValue");

				var updateTimeLabel = new Label
				{
					FontSize = 13d,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(updateTimeLabel, 1);
				Grid.SetColumn(updateTimeLabel, 2);
				updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");

				var pointNameLabel = new Label
				{
					VerticalOptions = LayoutOptions.End,
					FontAttributes = FontAttributes.Bold,
					HorizontalOptions = LayoutOptions.End
				};
				Grid.SetRow(pointNameLabel, 0);
				Grid.SetColumn(pointNameLabel, 2);
				pointNameLabel.SetBinding(Label.TextProperty, "PointName");

				var comCodeLabel = new Label
				{
					FontSize = 13d,
					HorizontalOptions = LayoutOptions.StartAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				Grid.SetRow(comCodeLabel, 0);
				// This row and column refer to detailGrid, not to the outer rowGrid.
				Grid.SetColumn(comCodeLabel, 0);
				comCodeLabel.SetBinding(Label.TextProperty, "ComCode");

				var powerImage = new Image
				{
					Scale = 0.6d,
					Margin = new Thickness(-5d, 0d, 0d, 0d),
					HorizontalOptions = LayoutOptions.Start
				};
				Grid.SetRow(powerImage, 0);
				Grid.SetColumn(powerImage, 0);
				powerImage.SetBinding(Image.SourceProperty, "PowerImage");

				var powerLabel = new Label
				{
					FontSize = 12d,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center,
					Margin = new Thickness(25d, 0d, 0d, 0d),
					HorizontalOptions = LayoutOptions.Start
				};
				// No row is set, so the label takes the default row 0. Its 25-unit left margin
				// moves the text past the start-aligned power icon it shares the cell with.
				Grid.SetColumn(powerLabel, 0);
				powerLabel.SetBinding(Label.TextProperty, "PowerTitle");

				var signalImage = new Image
				{
					Scale = 0.7d,
					Margin = new Thickness(0d, 0d, 30d, 0d),
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetRow(signalImage, 0);
				Grid.SetColumn(signalImage, 0);
				signalImage.SetBinding(Image.SourceProperty, "SignalImage");

				var signalLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 12d,
					VerticalOptions = LayoutOptions.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				Grid.SetColumn(signalLabel, 0);
				signalLabel.SetBinding(Label.TextProperty, "SignalTitle");

				var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
				// Row 1 of detailGrid places the power and signal strip under the code label. Each
				// of detailGrid's two star rows gets about 20 of the 40 units.
				Grid.SetRow(statusGrid, 1);
				Grid.SetColumn(statusGrid, 0);
				statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				statusGrid.Children.Add(powerImage);
				statusGrid.Children.Add(powerLabel);
				statusGrid.Children.Add(signalImage);
				statusGrid.Children.Add(signalLabel);

				var detailGrid = new Grid { VerticalOptions = LayoutOptions.Center };
				Grid.SetRow(detailGrid, 1);
				Grid.SetColumn(detailGrid, 1);
				detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				detailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				detailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				detailGrid.Children.Add(comCodeLabel);
				detailGrid.Children.Add(statusGrid);

				var rowGrid = new Grid
				{
					Padding = new Thickness(10d, 0d),
					RowSpacing = 0d
				};
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24d) });
				rowGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40d) });
				// Column 0 is fixed at 48 units for the image. The two star columns split the
				// remaining width, after 10 units of padding on each side, equally.
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48d) });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				rowGrid.Children.Add(imageLayout);
				rowGrid.Children.Add(nameLabel);
				rowGrid.Children.Add(valueLabel);
				rowGrid.Children.Add(updateTimeLabel);
				rowGrid.Children.Add(pointNameLabel);
				rowGrid.Children.Add(detailGrid);

				// Wrapping the grid in a StackLayout and attaching the recognizer there makes the
				// whole row tappable.
				var stackLayout = new StackLayout();
				stackLayout.GestureRecognizers.Add(tapGestureRecognizer);
				stackLayout.Children.Add(rowGrid);

				// A new ViewCell is built on every call, so no row shares controls with another.
				var viewCell = new ViewCell { View = stackLayout };
				return viewCell;
			}
		}
	}
}
