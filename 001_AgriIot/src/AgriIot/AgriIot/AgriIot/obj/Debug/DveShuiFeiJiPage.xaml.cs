/*
 * Builds two list-cell templates in code for this page. Each template makes a new ViewCell per
 * item, with a horizontal row whose label binds Text to the item's Name and whose taps go to
 * GroupName_Tapped. The first template adds an arrow area at the row's end that sends taps to
 * GroupNext_Tapped. The second binds the label colour to Textcolor and registers the label by name
 * in the cell's scope.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AgriIot.Pages.Home
{
	public partial class DveShuiFeiJiPage : ContentPage
	{
		private DataTemplate CreateGroupItemTemplate()
		{
			// The factory runs once for each cell the list creates, so every cell gets its own
			// views and tap recognizers.
			return new DataTemplate(() =>
			{
				var row = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HeightRequest = 50,
					Spacing = 0
				};
				var groupTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				groupTap.Tapped += GroupName_Tapped;
				row.GestureRecognizers.Add(groupTap);

				var nameLabel = new Label
				{
					FontSize = 14,
					Margin = new Thickness(10, 0, 0, 0),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.Start
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				row.Children.Add(nameLabel);

				// A 60-wide area at the end of the row holds the 10x10 arrow and receives its
				// taps.
				var nextStack = new StackLayout
				{
					HorizontalOptions = LayoutOptions.EndAndExpand,
					WidthRequest = 60
				};
				var nextTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				nextTap.Tapped += GroupNext_Tapped;
				nextStack.GestureRecognizers.Add(nextTap);

				var arrowImage = new Image
				{
					Source = ImageSource.FromFile("arrow_right.png"),
					WidthRequest = 10,
					HeightRequest = 10,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand
				};
				nextStack.Children.Add(arrowImage);
				row.Children.Add(nextStack);

				var cell = new ViewCell();
				// Each cell gets its own name scope, so names registered in different cells cannot
				// clash.
				NameScope.SetNameScope(cell, new NameScope());
				cell.View = row;
				return cell;
			});
		}

		private DataTemplate CreateGroupNameItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var cell = new ViewCell();
				INameScope nameScope = new NameScope();
				NameScope.SetNameScope(cell, nameScope);

				var row = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HeightRequest = 40
				};
				var groupTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
				groupTap.Tapped += GroupName_Tapped;
				row.GestureRecognizers.Add(groupTap);

				var lbl_groupName = new Label
				{
					FontSize = 14,
					Margin = new Thickness(10, 0, 0, 0),
					VerticalOptions = LayoutOptions.CenterAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand
				};
				// Registering the label in this cell's scope lets a name lookup on the cell find
				// it.
				nameScope.RegisterName("lbl_groupName", lbl_groupName);
				// Sets StyleId to the registered name only when none is set.
				if (lbl_groupName.StyleId == null) lbl_groupName.StyleId = "lbl_groupName";
				lbl_groupName.SetBinding(Label.TextColorProperty, "Textcolor");
				lbl_groupName.SetBinding(Label.TextProperty, "Name");
				row.Children.Add(lbl_groupName);

				cell.View = row;
				return cell;
			});
		}
	}
}
