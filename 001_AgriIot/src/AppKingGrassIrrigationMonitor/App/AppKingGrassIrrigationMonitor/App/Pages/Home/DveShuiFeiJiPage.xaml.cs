/*
 * Builds, in code, the row layout for a list of devices. Each row is a ViewCell holding a two-row
 * Grid: an image with a small status dot down the left, then name and last date across the top,
 * and code and device type underneath. Every label and the dot are bound by property name to the
 * row's BindingContext, so the bound item must expose the ShuiFeiJiInfoVM property names used
 * here.
 */
using AgriIot.Api;
using SignalRChat.Mobile;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DveShuiFeiJiPage : ContentPage
    {
        /// <summary>
        /// ListView 模板
        /// </summary>
        private sealed partial class os
        {
            internal object LoadDataTemplate()
            {
                // Each call builds a new ViewCell and control tree, so no view is shared between
                // rows.
                var cell = new ViewCell();

                var grid = new Grid()
                {
                    VerticalOptions = LayoutOptions.Center,
                    Padding = new Thickness(10, 0, 10, 0),
                    RowSpacing = 0
                };

                // Both rows are a fixed 30 units high, so each row is 60 units tall plus the
                // grid's padding.
                grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });
                grid.RowDefinitions.Add(new RowDefinition() { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30") });

                // The first column is a fixed 60 units wide. The other two columns split the
                // remaining width equally.
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("60") });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") });

                #region 行政第一列
                // Overlapping the image and the dot needs an AbsoluteLayout because a Grid cell
                // does not position children freely. With no row or column given, it goes in
                // column 0, row 0.
                var absoluteLayout = new AbsoluteLayout();
                var deviceImage = new Image()
                {
                    BackgroundColor = Color.White, Aspect = Aspect.AspectFill, Scale = 0.8
                };
                deviceImage.SetBinding(Image.SourceProperty, new Binding(nameof(ShuiFeiJiInfoVM.DevImage)));
                // Proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All stretch the image
                // over the whole layout. Scale 0.8 then shrinks it around its centre.
                AbsoluteLayout.SetLayoutBounds(deviceImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(deviceImage, AbsoluteLayoutFlags.All);
                absoluteLayout.Children.Add(deviceImage);

                var redIndicator = new BoxView()
                {
                    CornerRadius = (CornerRadius)new CornerRadiusTypeConverter().ConvertFromInvariantString("5"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    Color = Color.FromHex("#76EE00"), 
                    VerticalOptions = LayoutOptions.Center
                };
                // With flags None these are plain units. A 10×10 box at x=39 covers x 39–49 at the
                // top of the 60-unit column, over the image's upper right.
                AbsoluteLayout.SetLayoutBounds(redIndicator, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(redIndicator, AbsoluteLayoutFlags.None);
                // The dot is shown only while IsOnline is true; otherwise it is hidden.
                redIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(ShuiFeiJiInfoVM.IsOnline)));
                absoluteLayout.Children.Add(redIndicator);

                grid.Children.Add(absoluteLayout);
                // Spanning two rows lets the image fill the whole 60-unit height of the row.
                Grid.SetRowSpan(absoluteLayout, 2);
                #endregion

                #region 行政第二列
                var labelMessage1 = new StackLayout() { Orientation = StackOrientation.Horizontal };
                // The stack goes at column 1, row 0 and spans columns 1 and 2, so the name and
                // date share the full top line.
                grid.Children.Add(labelMessage1, 1, 0);
                Grid.SetColumnSpan(labelMessage1, 2);

                var companyName = new Label()
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Start, TextColor = Color.Black,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    MaxLines = 1, FontSize = 14
                };

                companyName.SetBinding(Label.TextProperty, new Binding(nameof(ShuiFeiJiInfoVM.Name)));
                labelMessage1.Children.Add(companyName);

                // EndAndExpand takes up the leftover space in the horizontal stack, pushing the
                // date to the right edge while the name stays at the start.
                var companyName2 = new Label()
                {
                    FontSize = 13,
                    HorizontalTextAlignment = TextAlignment.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                companyName2.SetBinding(Label.TextProperty, new Binding(nameof(ShuiFeiJiInfoVM.LastDate)));
                labelMessage1.Children.Add(companyName2);
                #endregion


                #region 行政第二行
                var labelMessage2 = new Label();
                // Setting the attached Grid properties before adding puts the label at row 1,
                // column 2, which matches Add(view, 2, 1).
                labelMessage2.SetValue(Grid.RowProperty, 1);
                labelMessage2.SetValue(Grid.ColumnProperty, 2);
                labelMessage2.SetBinding(Label.TextProperty, new Binding(nameof(ShuiFeiJiInfoVM.DeviceType)));
                labelMessage2.FontSize = 14;
                labelMessage2.HorizontalOptions = LayoutOptions.End;
                labelMessage2.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(labelMessage2);

                var labelMessage21 = new Label()
                {
                    FontSize = 13,
                    VerticalOptions = LayoutOptions.Center
                };
                labelMessage21.SetBinding(Label.TextProperty, new Binding(nameof(ShuiFeiJiInfoVM.ComCode)));
                // The code label fills row 1, column 1, to the left of the device type.
                grid.Children.Add(labelMessage21, 1, 1);
                #endregion

                cell.View = grid;

                return cell;
            }
        }
    }
}
