/*
 * Builds the cell view for a data template: a Grid showing the bound Name and UpdateTime, a fixed
 * gray image and bold status text, framed by thin shaded dividers, which raises text_Click when
 * tapped.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage {

		private object? LoadDataTemplate() {
			//绑定数据
			var sPG0 = new Label {
				HorizontalTextAlignment =TextAlignment.Center,
				TextColor = Color.Black
			};
			sPG0.SetBinding(Label.TextProperty, "Name");
			var image = new Image {
				Source = "bz_auto_gray.png"
			};
			// The image and this text are set once here and are not bound, so every cell built by
			// this method starts with the same gray state.
			var sPG2 = new Label {
				Text = "停",
				HorizontalOptions = LayoutOptions.Center,
				TextColor = Color.Gray,
				FontAttributes = FontAttributes.Bold,
				FontSize = 14
			};
			var updateTime = new Label
			{
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 12,
			};
			updateTime.SetBinding(Label.TextProperty, "UpdateTime");
			var tapGesture = new TapGestureRecognizer {NumberOfTapsRequired = 1};
			// The recognizer is attached to the whole grid, so a tap anywhere in the cell raises
			// text_Click.
			tapGesture.Tapped += text_Click;
			// Five-argument children take left, right, top, bottom: the first shaded StackLayout
			// spans column 1, rows 0–3, filling the 1-unit column as a vertical divider; the
			// second spans both columns in the 1-unit row 4 as a bottom rule.
			var gridPageWeather = new Grid {
				RowSpacing = 0,
				ColumnSpacing = 0,
				Children =
				{
					{sPG0, 0, 0},
					{image, 0, 1},
					{
						sPG2, 0, 2
					},
					{
						updateTime, 0, 3
					},
					{new StackLayout {BackgroundColor = Color.FromRgb(234, 235, 235), Margin = new Thickness(0, 10, 0, 10)}, 1, 2, 0, 4},
					{new StackLayout {BackgroundColor = Color.FromRgb(234, 235, 235)}, 0, 2, 4, 5}
				},
				RowDefinitions = {
					new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition() {Height = 20},
					new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition() {Height = new GridLength(1, GridUnitType.Star)},
					new RowDefinition() {Height = 1},
				},
				ColumnDefinitions = {
					new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition() {Width = 1}
				},
				HeightRequest = 100,
				GestureRecognizers =
				{
					tapGesture
				}
			};
			return gridPageWeather;
		}
    }

}
