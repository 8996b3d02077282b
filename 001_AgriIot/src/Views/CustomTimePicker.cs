/*
 * Pairs a gray label with a TimePicker in a 40-unit-high grid of two equal columns. Neither
 * control gets its own source: both bind through the inherited BindingContext, the picker two-way
 * to "time" and the label to "end". Inside ProgramTimeLenPage that context is the page's
 * TaskPointModel.
 */
using Xamarin.Forms;

namespace AgriIot.Views
{
	public class CustomTimePicker: ContentView
	{
		private Label Label;
		private TimePicker DatePicker;

		public CustomTimePicker():base()
		{
			Label = new Label()
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor= Color.Gray,
				FontSize = 16,
			};
			DatePicker = new TimePicker()
			{
				Margin = 0,
				FontAttributes = FontAttributes.Bold,
				FontSize = 16,
				TextColor = Color.FromRgb(35, 172, 56),
			};

			var Container = new Grid()
			{
				HeightRequest = 40,
				ColumnSpacing = 0,
				RowSpacing = 0,
				ColumnDefinitions =
				{
						new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Star)},
						new ColumnDefinition() { Width = new GridLength(1,GridUnitType.Star)},
				},
				RowDefinitions =
				{
						new RowDefinition() { Height = new GridLength(1,GridUnitType.Star)}
				},
				Children =
				{
					{Label,0,0},
					{DatePicker,1,0}
				}

			};



			// TwoWay writes each picked time back into the context's time property.
			DatePicker.SetBinding(TimePicker.TimeProperty, "time",BindingMode.TwoWay);
			Label.SetBinding(Label.TextProperty, "end");

			// These repeat the column and row already set by the Children initializer.
			Label.SetValue(Grid.ColumnProperty, 0);
			DatePicker.SetValue(Grid.ColumnProperty,1);

			Label.SetValue(Grid.RowProperty, 0);
			DatePicker.SetValue(Grid.RowProperty, 0);

			Content = Container;
		}






	}
}
