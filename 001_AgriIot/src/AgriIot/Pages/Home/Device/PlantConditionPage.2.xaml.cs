/*
 * Builds each cell of the CvwPoints list in code. Every cell is a grid with a name, an image, a
 * value and a time, bound to the item's Name, Image, FullValue and UpdateTime properties, and it
 * sends taps to text_Click.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.Model;
using AgriIot.Common;

namespace AgriIot.Pages.Home.Device
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	[XamlFilePath("Pages\\Home\\Device\\PlantConditionPage.xaml")]
	public partial class PlantConditionPage : ContentPage
	{
		public PlantConditionPage()
		{
			InitializeComponent();
			// CvwPoints is created by InitializeComponent, so the template can only be assigned
			// after that call.
			CvwPoints.ItemTemplate = CreatePointTemplate();
		}

		private DataTemplate CreatePointTemplate()
		{
			// The factory runs once for each cell the view creates, so every cell gets its own
			// controls and its own tap recognizer, bound to that cell's item.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					HeightRequest = 100
				};
				// With a height of 100 and no spacing, the fixed rows of 20 and 1 leave 79, so
				// each of the three star rows gets about 26.3.
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The second column is 1 wide and holds only the divider line.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

				var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				tap.Tapped += text_Click;
				grid.GestureRecognizers.Add(tap);

				var lblName = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black
				};
				lblName.SetBinding(Label.TextProperty, "Name");
				Grid.SetRow(lblName, 0);
				Grid.SetColumn(lblName, 0);
				grid.Children.Add(lblName);

				var imgIcon = new Image();
				imgIcon.SetBinding(Image.SourceProperty, "Image");
				Grid.SetRow(imgIcon, 1);
				Grid.SetColumn(imgIcon, 0);
				grid.Children.Add(imgIcon);

				var lblValue = new Label
				{
					TextColor = Color.FromHex("#23AC38"),
					FontAttributes = FontAttributes.Bold,
					FontSize = 15,
					HorizontalOptions = LayoutOptions.Center
				};
				lblValue.SetBinding(Label.TextProperty, "FullValue");
				Grid.SetRow(lblValue, 2);
				Grid.SetColumn(lblValue, 0);
				grid.Children.Add(lblValue);

				var lblTime = new Label
				{
					FontSize = 12,
					HorizontalTextAlignment = TextAlignment.Center
				};
				lblTime.SetBinding(Label.TextProperty, "UpdateTime");
				Grid.SetRow(lblTime, 3);
				Grid.SetColumn(lblTime, 0);
				grid.Children.Add(lblTime);

				// Spans the four content rows as the right-hand separator; the top and bottom
				// margins of 10 keep it short of the cell edges.
				var verticalLine = new StackLayout
				{
					Margin = new Thickness(0, 10, 0, 10),
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				Grid.SetRow(verticalLine, 0);
				Grid.SetColumn(verticalLine, 1);
				Grid.SetRowSpan(verticalLine, 4);
				grid.Children.Add(verticalLine);

				var horizontalLine = new StackLayout
				{
					BackgroundColor = Color.FromHex("#EAEBEB")
				};
				// Fills the last row, 1 high, across both columns to form the bottom border.
				Grid.SetRow(horizontalLine, 4);
				Grid.SetColumn(horizontalLine, 0);
				Grid.SetColumnSpan(horizontalLine, 2);
				grid.Children.Add(horizontalLine);

				return grid;
			});
		}
	}
}
