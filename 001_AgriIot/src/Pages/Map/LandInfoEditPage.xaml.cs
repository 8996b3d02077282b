/*
 * Builds the templates for the page's lists: one shows only an item's Name, the other shows a
 * checkbox, the device name and code, and Name. The factory lambda inside each template runs once
 * per created cell, so every cell gets its own views, bound through that cell's binding context.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Map
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LandInfoEditPage : ContentPage

	{
		/// <summary>
		/// Returns a template whose cells hold a single label, bound to Name and centered
		/// horizontally.
		/// </summary>
		DataTemplate CreateLocationNameTemplate()
		{
			return new DataTemplate(() =>
			{
			var viewCell = new ViewCell();
			var label_name = new Label { StyleId = "lbl_name" };
			label_name.SetBinding(Label.TextProperty, new Binding("Name"));
			label_name.FontSize = 14;
			label_name.TextColor = Color.Black;
			label_name.HorizontalOptions = LayoutOptions.CenterAndExpand;
			label_name.VerticalOptions = LayoutOptions.Center;

			viewCell.View = label_name;
				return viewCell;
			});
		}

		DataTemplate CreateLocationDeviceTemplate()
		{
			return new DataTemplate(() =>
			{

			var viewCell = new ViewCell();

			// Two equal star rows, a fixed 40-unit column for the checkbox, then two equal star
			// columns that share the remaining width.
			Grid grid = new Grid()
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				RowDefinitions =
				{
					new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
					new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
				},
				ColumnDefinitions =
				{
					new ColumnDefinition{Width = new GridLength(40) },
					new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)}
				}

			};

			CheckBox Point_CheckBox = new CheckBox
			{
				IsChecked = false,
				Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
				Color = Color.FromHex("#32AC38")
			};
			Grid.SetRow(Point_CheckBox, 0);
			Grid.SetColumn(Point_CheckBox, 0);
			// Spanning both rows keeps the checkbox beside both the device name and code labels.
			Grid.SetRowSpan(Point_CheckBox, 2);

			// Every cell from this template attaches the same page handler, so the event's sender
			// is what tells which row's checkbox changed.
			Point_CheckBox.CheckedChanged += Point_CheckBox_CheckedChanged; ;
			grid.Children.Add(Point_CheckBox);

			Label lbl_DeviceName = new Label();
			Grid.SetRow(lbl_DeviceName, 0);
			Grid.SetColumn(lbl_DeviceName, 1);
			lbl_DeviceName.SetBinding(Label.TextProperty, new Binding("DeviceName"));
			lbl_DeviceName.FontSize = 14;
			lbl_DeviceName.TextColor = Color.Black;
			lbl_DeviceName.HorizontalTextAlignment = TextAlignment.Start;
			lbl_DeviceName.VerticalTextAlignment = TextAlignment.Center;
			grid.Children.Add(lbl_DeviceName);

			// The code goes in row 1 of the same middle column, under the device name.
			Label lbl_DeviceCode = new Label();
			Grid.SetRow(lbl_DeviceCode, 1);
			Grid.SetColumn(lbl_DeviceCode, 1);
			lbl_DeviceCode.SetBinding(Label.TextProperty, new Binding("DeviceCode"));
			lbl_DeviceCode.FontSize = 14;
			lbl_DeviceCode.TextColor = Color.Black;
			lbl_DeviceCode.HorizontalTextAlignment = TextAlignment.Start;
			lbl_DeviceCode.VerticalTextAlignment = TextAlignment.Center;
			grid.Children.Add(lbl_DeviceCode);


			// Name fills the right column across both rows, centered both ways.
			Label label_name = new Label();
			Grid.SetRow(label_name, 0);
			Grid.SetColumn(label_name, 2);
			Grid.SetRowSpan(label_name, 2);
			label_name.SetBinding(Label.TextProperty, new Binding("Name"));
			label_name.FontSize = 14;
			label_name.TextColor = Color.Black;
			label_name.HorizontalTextAlignment = TextAlignment.Center;
			label_name.VerticalTextAlignment = TextAlignment.Center;
			grid.Children.Add(label_name);


			viewCell.View = grid;
				return viewCell;
			});
		}

	}
}
