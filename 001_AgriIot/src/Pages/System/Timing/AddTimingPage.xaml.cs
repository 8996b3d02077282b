/*
 * Sets up a page whose list shows one row per time span, each with an open time, a dash separator,
 * an open span and a remove button. The constructor taking a ModelInfo keeps it in groupInfo,
 * shows its GroupName in the entry, and builds the row template in code; each row's button is
 * wired to RemoveSpan_Tapped.
 */
using AgriIot.Utils;
using AgriIot.Utils.RequestApi;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Timing
{
    public partial class AddTimingPage : ContentPage
    {
        /// <summary>
        /// Only runs the XAML setup, so the list keeps whatever item template the markup gives it.
        /// </summary>
        public AddTimingPage()
        {
            InitializeComponent();
        }

        public AddTimingPage(ModelInfo modelInfo)
        {
            InitializeComponent();
            this.groupInfo = modelInfo;
            // Shows the group name from the passed model.
            this.entry_model.Text = modelInfo.GroupName;
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls and its own button handler subscription.
            this.lvw_timespans.ItemTemplate = new DataTemplate(() =>
            {
                // After the 10-unit side padding, the 60-unit fourth column is taken out and the
                // rest is split evenly. For example, a 360-wide row leaves 340, minus 60 is 280,
                // so each star column is about 93.3.
                var mGrid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions =
                {
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = new GridLength(60)}
                }
                };

                // The binding path is resolved against each row's item, so items need an OpenTime
                // property or the label stays blank.
                var openTime = new Label
                {
                    MaxLines = 1,
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                }; openTime.SetBinding(Label.TextProperty, "OpenTime");

                // This label has fixed text and no binding.
                var dateLabel = new Label
                {
                    MaxLines = 1,
                    FontSize = 13,
                    Text = "--------------",
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };

                // Bound to each item's OpenSpan and right-aligned so it sits next to the button
                // column.
                var openSpan = new Label
                {
                    MaxLines = 1,
                    FontSize = 13, 
                    HorizontalTextAlignment = TextAlignment.End,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                }; openSpan.SetBinding(Label.TextProperty, "OpenSpan");

                var stack = new StackLayout()
                {
                    Padding = new Thickness(0, 0, 0, 0),
                };

                var removeBtn = new ImageButton
                {
                    HeightRequest = 30,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0, 0, 8, 0),
                    Source = "jianhao.png",
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                };

                // 2021年9月17日 删除时间段
                removeBtn.Clicked += RemoveSpan_Tapped;

                // The button is wrapped in a stack layout so its end alignment and margin apply
                // inside the fixed 60-unit column.
                stack.Children.Add(removeBtn);

                // All four views go in row 0, in columns 0 to 3.
                mGrid.Children.Add(openTime, 0, 0);
                mGrid.Children.Add(dateLabel, 1, 0);
                mGrid.Children.Add(openSpan, 2, 0);
                mGrid.Children.Add(stack, 3, 0);

                return new ViewCell { View = mGrid };

            });
        }
    }
}
