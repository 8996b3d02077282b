/*
 * Builds, in code, the row layout for the timing list on this page. Each row shows the bound
 * device name above the device code on the left, the bound name across both rows in the middle,
 * and a delete image button on the right. Every button is wired to RemovePoint_Tapped.
 */
using AgriIot.Views;
using Xamarin.Forms;

namespace AgriIot.Pages.System.Timing
{
	public partial class TimingEditPage : ContentPage
	{
		public TimingEditPage()
		{
			// This must run first because timingList is created from the page's XAML and is not
			// set until this call.
			InitializeComponent();
			// The factory runs once for each cell the list creates, so each row gets its own
			// controls and its own Clicked subscription.
			timingList.ItemTemplate = new DataTemplate(() =>
			{
				ViewCell viewCell = new ViewCell();
				Grid grid = new Grid
				{
					ColumnSpacing = 0,
					RowSpacing = 0,
					Padding = new Thickness(10, 0)
				};
				// Two star rows split the cell height equally between the two left-hand labels.
				grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				grid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

				// The two star columns share whatever width the fixed 60 column leaves. For
				// example, a 360-wide row minus 20 of padding is 340, and minus 60 that leaves
				// 280, so each column gets 140.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") });

				var deviceNameLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
				};
				// Bindings resolve against the BindingContext of each row.
				deviceNameLabel.SetBinding(Label.TextProperty, "DeviceName");
				Grid.SetRow(deviceNameLabel, 0);
				Grid.SetColumn(deviceNameLabel, 0);
				grid.Children.Add(deviceNameLabel);

				var deviceCodeLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
				};
				deviceCodeLabel.SetBinding(Label.TextProperty, "DeviceCode");
				Grid.SetRow(deviceCodeLabel, 1);
				Grid.SetColumn(deviceCodeLabel, 0);
				grid.Children.Add(deviceCodeLabel);

				var nameLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					TextColor = Color.Black,
					HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Start"),
					VerticalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				// Spanning both rows centres the name vertically across the whole cell.
				Grid.SetRowSpan(nameLabel, 2);
				Grid.SetColumn(nameLabel, 1);
				grid.Children.Add(nameLabel);

				var pointDelete = new ImageButton
				{
					HeightRequest = 30,
					Aspect = Aspect.AspectFit,
					Margin = new Thickness(0, 0, 8, 0),
					Source = (ImageSource)new ImageSourceConverter().ConvertFromInvariantString("jianhao.png"),
					Scale = 1.0,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
				};
				// Every row attaches the same handler. The sender's inherited BindingContext is
				// the item for that row.
				pointDelete.Clicked += RemovePoint_Tapped;
				var deleteLayout = new StackLayout
				{
					Children ={ pointDelete }
				};
				Grid.SetRowSpan(deleteLayout, 2);
				Grid.SetColumn(deleteLayout, 2);
				grid.Children.Add(deleteLayout);

				viewCell.View = grid;
				return viewCell;
			});
		}
	}
}
