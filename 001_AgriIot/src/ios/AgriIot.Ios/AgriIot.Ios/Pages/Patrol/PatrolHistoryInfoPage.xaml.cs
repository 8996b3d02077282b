/// <summary>
/// 巡田历史工单 基础信息界面
/// </summary>
using AgriIot.Models.Patrol;
using AgriIot.Models.Sys;
using AgriIot.Serve;
using AgriIot.Theme;
using AgriIot.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Patrol
{
	public partial class PatrolHistoryInfoPage : ContentPage, IDataUpdatable
	{
		/// <summary>
		/// 类型项模板（未选中）
		/// </summary>
		private readonly DataTemplate typeNormalTemplate = new DataTemplate(() => CreateTypeItem(Color.LightGray, Color.LightGray, 2));

		/// <summary>
		/// 类型项模板（选中）
		/// </summary>
		private readonly DataTemplate typeSelectedTemplate = new DataTemplate(() => CreateTypeItem(Color.Black, Color.FromRgb(2, 153, 206), 4));

		/// <summary>
		/// Creates one white cell 45 units high, with the bound item name centered above a colored
		/// underline bar; the two templates differ only in colors and bar height.
		/// </summary>
		private static Grid CreateTypeItem(Color textColor, Color lineColor, double lineHeight)
		{
			var grid = new Grid
			{
				RowSpacing = 0,
				ColumnSpacing = 0,
				HeightRequest = 45,
				BackgroundColor = Color.White
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			// The bottom row is fixed at lineHeight and the star row fills the rest, so the name
			// row is 43 units unselected (2) and 41 selected (4).
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(lineHeight) });

			var name = new Label
			{
				TextColor = textColor,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// Binding by path works with any item object that has a Name property.
			name.SetBinding(Label.TextProperty, "Name");
			Grid.SetRow(name, 0);
			grid.Children.Add(name);

			// This Label has no text and only shows its background color, so it draws the
			// underline across row 1.
			var line = new Label { BackgroundColor = lineColor };
			Grid.SetRow(line, 1);
			grid.Children.Add(line);

			return grid;
		}
	}
}
