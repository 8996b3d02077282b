/*
 * Builds the row cells for the page's group list as two DataTemplates, each wrapping a factory
 * method that creates a new ViewCell every time the list asks for a cell. Every row is a 40-high
 * horizontal StackLayout whose label binds its text and colour to the item's Name and Textcolor.
 * Taps on the label go to GroupName_Tapped. In the arrow variant, the whole row also goes to
 * GroupNext_Tapped.
 */
using AgriIot.Serve;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AgriIot.Pages.Map
{
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// 그룹 목록 셀 : 그룹명 + 다음 그룹 이동 화살표
        /// 셀 탭시 다음 그룹으로 이동, 그룹명 탭시 해당 그룹 선택
        /// </summary>
        #region GroupNextTemplate
        private DataTemplate GroupNextTemplate => new DataTemplate(CreateGroupNextCell);

        /// <summary>
        /// The DataTemplate calls this once per cell it realises, so each row gets its own layout,
        /// gesture recognizers and name scope.
        /// </summary>
        private ViewCell CreateGroupNextCell()
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40,
                Spacing = 0
            };
            var stackTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            // The recognizer sits on the whole row, so a tap on the empty space or on the arrow
            // image reaches GroupNext_Tapped.
            stackTap.Tapped += GroupNext_Tapped;
            stack.GestureRecognizers.Add(stackTap);

            var label = new Label
            {
                FontSize = 14,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start
            };
            // These paths resolve against the cell's BindingContext, which is the list item, so
            // items need Textcolor and Name properties.
            label.SetBinding(Label.TextColorProperty, "Textcolor");
            label.SetBinding(Label.TextProperty, "Name");
            var labelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            labelTap.Tapped += GroupName_Tapped;
            label.GestureRecognizers.Add(labelTap);
            stack.Children.Add(label);

            // EndAndExpand takes the leftover row width and pins the 10x10 arrow to the right
            // edge.
            var arrow = new Image
            {
                Source = "arrow_right.png",
                WidthRequest = 10,
                HeightRequest = 10,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack.Children.Add(arrow);

            var cell = new ViewCell();
            NameScope.SetNameScope(cell, new NameScope());
            cell.View = stack;
            return cell;
        }
        #endregion

        /// <summary>
        /// 그룹 목록 셀 : 그룹명만 표시 (lbl_groupName)
        /// 그룹명 탭시 해당 그룹 선택
        /// </summary>
        #region GroupNameTemplate
        private DataTemplate GroupNameTemplate => new DataTemplate(CreateGroupNameCell);

        private ViewCell CreateGroupNameCell()
        {
            var cell = new ViewCell();
            var scope = new NameScope();
            // Each cell gets a separate scope, so every row can register the same name
            // "lbl_groupName" without a duplicate-name error in one shared scope.
            NameScope.SetNameScope(cell, scope);

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 40
            };

            // Registered below under this name so code holding the cell can look the label up by
            // name.
            var lbl_groupName = new Label
            {
                StyleId = "lbl_groupName",
                FontSize = 14,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            ((INameScope)scope).RegisterName("lbl_groupName", lbl_groupName);
            lbl_groupName.SetBinding(Label.TextColorProperty, "Textcolor");
            lbl_groupName.SetBinding(Label.TextProperty, "Name");
            var labelTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            labelTap.Tapped += GroupName_Tapped;
            lbl_groupName.GestureRecognizers.Add(labelTap);
            stack.Children.Add(lbl_groupName);

            cell.View = stack;
            return cell;
        }
        #endregion
    }
}
