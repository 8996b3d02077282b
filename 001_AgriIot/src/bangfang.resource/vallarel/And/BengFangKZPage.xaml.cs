/*
 * Builds one reusable item view in code: a fixed-height Grid showing a bound name and three phase
 * rows captioned A相, B相 and C相. Each phase row layers a rounded colored BoxView under an inner
 * Grid whose BindingContext is rebound to PointA, PointB or PointC. The value label inside that
 * grid therefore binds FullValue on the point object, not on the item itself. All three inner
 * grids send single taps to the same text_Click handler. Thin strips on the right and bottom edges
 * act as dividers.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    public partial class BengFangKZPage : ContentPage
    {

        /// <summary>
        /// Returns a new Grid on each call, so every item gets its own controls and tap
        /// recognizers. Nothing is cached on the page, and bindings resolve only once the returned
        /// grid receives a BindingContext from its consumer.
        /// </summary>
        public Grid LoadDataTemplate()
        {
            // Row 0 is Auto for the name, rows 1–3 share the remaining height equally, and row 4
            // is one unit tall for the bottom strip. Column 0 is Auto for the phase captions,
            // column 1 takes the remaining width, and column 2 is one unit wide for the side
            // strip. With HeightRequest 140, five rows leave four gaps of 5. That leaves 140 − 20
            // − 30 (name) − 1 = 89, or about 29.7 per phase row.
            Grid grid = new Grid()
            {
                RowSpacing = 5,
                ColumnSpacing = 5,
                HeightRequest = 140,
                RowDefinitions =
                        {
                            new RowDefinition { Height = new GridLength(0, GridUnitType.Auto) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition{Height= new GridLength(1,GridUnitType.Absolute)} ,
                        },
                ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                            new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute)},
                        }
            };
            #region 名称
            var nameText = new Label
            {
                MaxLines = 1,
                LineBreakMode = LineBreakMode.NoWrap,
                HeightRequest = 30,
                FontSize = 15,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment=TextAlignment.Center
            };
            // Spanning columns 0 and 1 centres the name over the caption and value columns but
            // keeps it clear of the side strip in column 2.
            Grid.SetRow(nameText, 0);
            Grid.SetColumn(nameText, 0);
            Grid.SetColumnSpan(nameText, 2);
            // "Name" is looked up on whatever BindingContext the outer grid receives, not on a
            // point object.
            nameText.SetBinding(Label.TextProperty, "Name");
            grid.Children.Add(nameText);
            #endregion

            #region A相
            var ALabel = new Label
            {
                Text = "A相",
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            };
            // All three captions share column 0, which is Auto, so its width follows the widest
            // caption plus the 10-unit left margin.
            Grid.SetRow(ALabel, 1);
            Grid.SetColumn(ALabel, 0);
            grid.Children.Add(ALabel);
            // Color takes components from 0 to 1, so each byte value is divided by 255: 50/255 ≈
            // 0.196, 177/255 ≈ 0.694, 108/255 ≈ 0.424, with alpha 1 for opaque. The box shares a
            // cell with aGrid and is added first, so the inner grid draws on top of it.
            var aBox = new BoxView
            {
                CornerRadius = 5,

                BackgroundColor = new Color(((double)50) / 255, ((double)177) / 255, ((double)108) / 255, 1),
            };
            Grid.SetRow(aBox, 1);
            Grid.SetColumn(aBox, 1);
            grid.Children.Add(aBox);
            // The star column holds the value text and the Auto column holds the arrow, so the
            // arrow keeps its natural width at the right edge while the value centres in what is
            // left.
            var aGrid = new Grid()
            {
                ColumnSpacing = 0,
                IsEnabled=true,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition{Width = new GridLength(0, GridUnitType.Auto) },
                }
            };
            Grid.SetRow(aGrid, 1);
            Grid.SetColumn(aGrid, 1);
            // Rebinding BindingContext to PointA means aValue's FullValue binding resolves against
            // the PointA object. If PointA is null, the label shows no value.
            aGrid.SetBinding(BindableObject.BindingContextProperty, "PointA");
            var aTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired=1
            };
            // The same handler serves all three phases. The sender is the tapped inner grid, whose
            // BindingContext is that phase's point object.
            aTap.Tapped += text_Click;
            aGrid.GestureRecognizers.Add(aTap);
            var aValue = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.White,
            };
            Grid.SetColumn(aValue, 0);
            aValue.SetBinding(Label.TextProperty, "FullValue");
            aGrid.Children.Add(aValue);
            var aArrow = new Label
            {
                Text = ">",
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(aArrow, 1);
            aGrid.Children.Add(aArrow);
            // Because it is added after aBox in the same cell, this grid sits above the box in
            // z-order and is the element that receives the taps.
            grid.Children.Add(aGrid);
            #endregion
            #region B相
            var BLabel = new Label
            {
                Text = "B相",
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(BLabel, 2);
            Grid.SetColumn(BLabel, 0);
            grid.Children.Add(BLabel);
            var bBox = new BoxView
            {
                CornerRadius = 5,

                BackgroundColor = new Color(((double)50) / 255, ((double)177) / 255, ((double)108) / 255, 1),
            };
            Grid.SetRow(bBox, 2);
            Grid.SetColumn(bBox, 1);
            grid.Children.Add(bBox);

            // Mirrors aGrid except that IsEnabled is left at its default rather than set
            // explicitly.
            var bGrid = new Grid()
            {
                ColumnSpacing = 0,
                ColumnDefinitions=
                {
                      new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star) },
                      new ColumnDefinition{Width = new GridLength(0, GridUnitType.Auto) },
                }
            };
            Grid.SetRow(bGrid, 2);
            Grid.SetColumn(bGrid, 1);
            // As with PointA, this scopes bValue's FullValue binding to the PointB object.
            bGrid.SetBinding(BindableObject.BindingContextProperty, "PointB");
            var bTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired=1
            };
            bTap.Tapped += text_Click;
            bGrid.GestureRecognizers.Add(bTap);
            var bValue = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.White,
            };
            Grid.SetColumn(bValue, 0);
            bValue.SetBinding(Label.TextProperty, "FullValue");
            bGrid.Children.Add(bValue);
            var bArrow = new Label
            {
                Text = ">",
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(bArrow, 1);
            bGrid.Children.Add(bArrow);
            grid.Children.Add(bGrid);
            #endregion
            #region C相
            var CLabel = new Label
            {
                Text = "C相",
                TextColor = Color.Black,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetRow(CLabel, 3);
            Grid.SetColumn(CLabel, 0);
            grid.Children.Add(CLabel);
            var cBox = new BoxView
            {
                CornerRadius = 5,

                BackgroundColor = new Color(((double)50) / 255, ((double)177) / 255, ((double)108) / 255, 1),
            };
            Grid.SetRow(cBox, 3);
            Grid.SetColumn(cBox, 1);
            grid.Children.Add(cBox);
            var cGrid = new Grid()
            {
                ColumnSpacing = 0,
                ColumnDefinitions=
                {
                       new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star) },
                       new ColumnDefinition{Width = new GridLength(0, GridUnitType.Auto) },
                }
            };
            Grid.SetRow(cGrid, 3);
            Grid.SetColumn(cGrid, 1);
            // Scopes cValue's FullValue binding to the PointC object, completing the three phase
            // rows.
            cGrid.SetBinding(BindableObject.BindingContextProperty, "PointC");
            var cTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired=1
            };
            cTap.Tapped += text_Click;
            cGrid.GestureRecognizers.Add(cTap);
            var cValue = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                TextColor = Color.White,
            };
            Grid.SetColumn(cValue, 0);
            cValue.SetBinding(Label.TextProperty, "FullValue");
            cGrid.Children.Add(cValue);
            var cArrow = new Label
            {
                Text = ">",
                FontSize = 15,
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
            };
            Grid.SetColumn(cArrow, 1);
            cGrid.Children.Add(cArrow);
            grid.Children.Add(cGrid);
            #endregion

            #region 右侧数据
            // Column 2 is one unit wide, so this stack spanning rows 0–3 renders as a thin
            // vertical line. Its 10-unit top and bottom margins pull it in from the grid's edges.
            // Its fill uses the same divide-by-255 conversion (234/255 ≈ 0.918).
            var rightStack = new StackLayout()
            {
                Margin = new Thickness(0, 10, 0, 10),
                BackgroundColor = new Color(((double)234) / 255, ((double)235) / 255, ((double)235) / 255, 1)
            };
            Grid.SetRow(rightStack, 0);
            Grid.SetColumn(rightStack, 2);
            Grid.SetRowSpan(rightStack, 4);
            grid.Children.Add(rightStack);
            #endregion

            // Row 4 is one unit high and this stack spans all three columns, so it draws a thin
            // horizontal line along the bottom of the item in the same gray as the side strip.
            var bottomStack = new StackLayout()
            {
                BackgroundColor = new Color(((double)234) / 255, ((double)235) / 255, ((double)235) / 255, 1)
            };
            Grid.SetRow(bottomStack, 4);
            Grid.SetColumn(bottomStack, 0);
            Grid.SetColumnSpan(bottomStack, 3);
            grid.Children.Add(bottomStack);
            // The grid is returned without a parent or BindingContext. The caller places it, for
            // example as a list item template, where the item's context flows in.
            return grid;
        }
    }
}
