/*
 * Builds this page's view from its XAML markup and row templates for its lists. The init method
 * loads the markup, then looks up each named element by name and stores it in a field, so the
 * handlers can use those elements. Two factory methods return DataTemplates that build one row per
 * bound item. One template is for point rows, each with two text columns and a remove button. The
 * other is for weekday buttons whose image comes from the item. Clicks in both templates go to
 * page handlers that all rows share.
 */
using AgriIot.Parameter.Entity;
using AgriIot.Serve;
using AgriIot.ViewModel.HomeModel.BaseStationModel.ProgramModel;
using AgriIot.Views;
using GalaSoft.MvvmLight;
using Plugin.Segmented.Event;
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
	public partial class ProgramCommonInfoPage : ContentPage, IDataReturnBack
	{
		private void __InitComponentRuntime() {
			// The markup must be loaded first: the name lookups below only find elements once the
			// XAML tree exists, and would otherwise leave every field null.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(ProgramCommonInfoPage));
			// Each lookup's string has to match an x:Name in the markup and the element's type. A
			// missing name leaves the field null, and a wrong element type makes the cast fail.
			lbl_title = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "lbl_title");
			entry_name = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entry_name");
			entry_condition = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::AgriIot.Views.CustomEntry>(this, "entry_condition");
			grig_start_stop = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(this, "grig_start_stop");
			entry_open = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entry_open");
			grid_aboutpoint = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "grid_aboutpoint");
			lvwPoint = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "lvwPoint");
			stack_weekDay = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "stack_weekDay");
			SegmentedControl = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Plugin.Segmented.Control.SegmentedControl>(this, "SegmentedControl");
			cg_collview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "cg_collview");
			stack_jiange = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>(this, "stack_jiange");
			time_collection = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.CollectionView>(this, "time_collection");
			entry_peifang = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::AgriIot.Views.CustomEntry>(this, "entry_peifang");
			entry_maxv = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Entry>(this, "entry_maxv");
			lbl_slider = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Span>(this, "lbl_slider");
			slider_view = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Slider>(this, "slider_view");
			bgStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "bgStack");
			groupView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.BoxView>(this, "groupView");
			pop_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "pop_listview");
			peifang_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "peifang_listview");
			pointStack = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "pointStack");
			more_point_listview = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ListView>(this, "more_point_listview");
			stack_btn = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "stack_btn");
			Entry_Confirm = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "Entry_Confirm");
			Entry_Cancel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Button>(this, "Entry_Cancel");
			customView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "customView");
			new_timepicker = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::AgriIot.Views.CustomTimePicker>(this, "new_timepicker");
		}

		private DataTemplate CreatePointItemTemplate()
		{
			// The factory lambda runs once for each row the list creates, so every row gets its
			// own grid, labels and button.
			return new DataTemplate(() =>
			{
				var grid = new Grid
				{
					RowSpacing = 0,
					ColumnSpacing = 0,
					Padding = new Thickness(10, 0, 10, 0)
				};
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				// The 50-unit column holds the button, and the two star columns split what remains
				// evenly. For example, a 400-wide row less 20 of padding leaves 380, and taking
				// away the 50 leaves 330, so each label column is 165.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });

				var deviceLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				// Paths resolve against each row's item, so the item type needs DeviceName and
				// Name properties. A mismatched path simply shows no text.
				deviceLabel.SetBinding(Label.TextProperty, "DeviceName");
				Grid.SetColumn(deviceLabel, 0);
				grid.Children.Add(deviceLabel);

				var nameLabel = new Label
				{
					MaxLines = 1,
					HorizontalTextAlignment = TextAlignment.Start,
					FontSize = 14,
					TextColor = Color.Black,
					VerticalOptions = LayoutOptions.Center
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				Grid.SetColumn(nameLabel, 1);
				grid.Children.Add(nameLabel);

				var removeButton = new ImageButton
				{
					HeightRequest = 25,
					Aspect = Aspect.AspectFit,
					Source = "jianhao.png",
					Scale = 1,
					VerticalOptions = LayoutOptions.Center,
					BackgroundColor = new Color(0, 0, 0, 0)
				};
				// Every row's button is wired to the same page handler, so the sender is all that
				// tells one row's click from another.
				removeButton.Clicked += RemovePoin_Tapped;
				Grid.SetColumn(removeButton, 2);
				grid.Children.Add(removeButton);

				// A ViewCell wrapper is the cell kind a ListView row template has to produce.
				return new ViewCell { View = grid };
			});
		}

		private DataTemplate CreateWeekdayItemTemplate()
		{
			return new DataTemplate(() =>
			{
				var stack = new StackLayout
				{
					VerticalOptions = LayoutOptions.Center
				};

				var dayButton = new ImageButton
				{
					WidthRequest = 40,
					BackgroundColor = new Color(0, 0, 0, 0),
					Aspect = Aspect.AspectFit,
					Scale = 1
				};
				// The image path is read from each item's Source property. The item can change
				// that value to swap the picture shown for a selected or unselected day.
				dayButton.SetBinding(ImageButton.SourceProperty, "Source");
				dayButton.Clicked += Weekday_Clicked;
				stack.Children.Add(dayButton);

				// The stack is returned as a plain view, not wrapped in a cell, so this template
				// suits a CollectionView-style item template and not a ListView.
				return stack;
			});
		}
	}
}
