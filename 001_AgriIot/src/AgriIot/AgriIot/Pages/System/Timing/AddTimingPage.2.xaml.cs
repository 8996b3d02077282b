/*
 * Builds, in code, the row template for the device list on the timing page. Each row is a two-row,
 * three-column grid: a checkbox spans both rows on the left, the device name and code are stacked
 * in the middle, and a type name is centered on the right. The labels are bound by property path,
 * so each row shows the item the list assigns to it. Checkbox toggles go to the page's
 * Point_CheckBox_CheckedChanged handler.
 */
using AgriIot.ViewModels.System.OperateRecord;
using Plugin.SimpleAudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AgriIot.Pages.System.Timing
{
	// 添加定时器
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AddTimingPage : ContentPage
	{
		// 设备列表项模板
		private DataTemplate CreateDeviceItemTemplate()
		{
			// The factory runs once per cell, so each row gets its own grid, checkbox and handler
			// subscription.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					ColumnSpacing = 0,
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
				// The checkbox column is fixed at 40 units, and the two star columns split the
				// remaining width equally.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

				var checkBox = new CheckBox
				{
					IsChecked = false,
					Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.0,
					Color = Color.FromRgb(50, 172, 56)
				};
				// The handler receives this row's own checkbox as its sender.
				checkBox.CheckedChanged += Point_CheckBox_CheckedChanged;
				Grid.SetRow(checkBox, 0);
				Grid.SetColumn(checkBox, 0);
				Grid.SetRowSpan(checkBox, 2);
				grid.Children.Add(checkBox);

				var nameLabel = CreateItemLabel("DeviceName", TextAlignment.Start);
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 1);
				grid.Children.Add(nameLabel);

				var codeLabel = CreateItemLabel("DeviceCode", TextAlignment.Start);
				Grid.SetRow(codeLabel, 1);
				Grid.SetColumn(codeLabel, 1);
				grid.Children.Add(codeLabel);

				var typeLabel = CreateItemLabel("Name", TextAlignment.Center);
				Grid.SetRow(typeLabel, 0);
				Grid.SetColumn(typeLabel, 2);
				Grid.SetRowSpan(typeLabel, 2);
				grid.Children.Add(typeLabel);

				return new ViewCell { View = grid };
			});
		}

		private static Label CreateItemLabel(string path, TextAlignment horizontalAlignment)
		{
			var label = new Label
			{
				FontSize = 14,
				TextColor = Color.Black,
				HorizontalTextAlignment = horizontalAlignment,
				VerticalTextAlignment = TextAlignment.Center
			};
			// With no explicit source, the path resolves against the binding context the label
			// inherits from its cell.
			label.SetBinding(Label.TextProperty, new Binding(path));
			return label;
		}
	}
}
