/*
 * Builds in code the visual cell for one data-bound item: a five-row, two-column grid showing the
 * item's Name and UpdateTime, a fixed icon and a fixed green status label, with thin grey divider
 * lines. A tap anywhere on the cell is routed to the owning page's text_Click handler, so the page
 * reference must be in place before the cell is built.
 */
using Xamarin.Forms;

namespace AgriIot.Pages.Home.Device
{
	public partial class SXWenShiDaPeng1Page : ContentPage
	{
		private sealed partial class anh
		{
			internal object LoadDataTemplate ()
			{
				// Rows 1 and 4 take fixed heights of 20 and 1, and the three star rows share the
				// rest of the 100 equally, about 26.3 each.
				var grid = new Grid
				{
					RowSpacing = 0d,
					ColumnSpacing = 0d,
					HeightRequest = 100d
				};
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (20) });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add (new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (1) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				// This 1-unit column holds only the vertical divider, while text and icon sit in
				// the star column.
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (1) });

				var tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				// root must already be set when this runs, since the handler is taken from it.
				tapGesture.Tapped += root.text_Click;
				grid.GestureRecognizers.Add (tapGesture);

				var nameLabel = new Label
				{
					HorizontalTextAlignment = TextAlignment.Center
				};
				Grid.SetRow (nameLabel, 0);
				Grid.SetColumn (nameLabel, 0);
				// The binding resolves against the cell's BindingContext, so each item needs a
				// Name property, and an UpdateTime property for the later label.
				nameLabel.SetBinding (Label.TextProperty, "Name");
				nameLabel.TextColor = Color.Black;
				grid.Children.Add (nameLabel);

				var stateImage = new Image
				{
					Source = ImageSource.FromFile ("bz_auto_open.png")
				};
				Grid.SetRow (stateImage, 1);
				Grid.SetColumn (stateImage, 0);
				grid.Children.Add (stateImage);

				// The text and colour are fixed rather than bound, so every cell built here shows
				// the same status whatever the item.
				var stateLabel = new Label
				{
					Text = "开到位",
					HorizontalOptions = LayoutOptions.Center,
					TextColor = Color.FromRgb (50, 172, 56),
					FontAttributes = FontAttributes.Bold,
					FontSize = 14d
				};
				Grid.SetRow (stateLabel, 2);
				Grid.SetColumn (stateLabel, 0);
				grid.Children.Add (stateLabel);

				var updateTimeLabel = new Label ();
				Grid.SetRow (updateTimeLabel, 3);
				Grid.SetColumn (updateTimeLabel, 0);
				updateTimeLabel.SetBinding (Label.TextProperty, "UpdateTime");
				updateTimeLabel.FontSize = 12d;
				updateTimeLabel.HorizontalTextAlignment = TextAlignment.Center;
				grid.Children.Add (updateTimeLabel);

				var verticalSeparator = new StackLayout
				{
					Margin = new Thickness (0d, 10d, 0d, 10d),
					BackgroundColor = Color.FromRgb (234, 235, 235)
				};
				Grid.SetRow (verticalSeparator, 0);
				Grid.SetColumn (verticalSeparator, 1);
				// The divider spans the four content rows, and its 10-unit top and bottom margins
				// keep the line short of the cell edges.
				Grid.SetRowSpan (verticalSeparator, 4);
				grid.Children.Add (verticalSeparator);

				var horizontalSeparator = new StackLayout
				{
					BackgroundColor = Color.FromRgb (234, 235, 235)
				};
				Grid.SetRow (horizontalSeparator, 4);
				Grid.SetColumn (horizontalSeparator, 0);
				// The divider spans both columns in the 1-unit last row, drawing a full-width line
				// under each cell.
				Grid.SetColumnSpan (horizontalSeparator, 2);
				grid.Children.Add (horizontalSeparator);

				return grid;
			}
		}

		private sealed partial class ani
		{
			internal object[] parentValues;
			/// <summary>
			/// This is the page whose text_Click handles taps on the cells.
			/// </summary>
			internal SXWenShiDaPeng1Page root;
		}
	}
}
