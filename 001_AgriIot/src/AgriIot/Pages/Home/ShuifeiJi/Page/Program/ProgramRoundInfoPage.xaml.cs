/*
 * Builds two list-row templates in code for this page: one shows a round's Name and StrOpenTime
 * with a right arrow, and the other shows only a centred Name. Each DataTemplate wraps a factory,
 * so every row gets its own new controls, bound by string paths to whatever item that row
 * displays.
 */
using AgriIot.BLL.Server;
using AgriIot.Common;
using AgriIot.DAL.Server;
using AgriIot.Models;
using AgriIot.Services;
using GalaSoft.MvvmLight.Command;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProgramRoundInfoPage : ContentPage
	{
		private static DataTemplate CreateRoundItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// The grid has one 50-unit row and two equal star columns that split the width
				// between name and time, plus a fixed 20-unit column for the arrow.
				var grid = new Grid
				{
					Padding = new Thickness(10, 0, 10, 0),
					RowSpacing = 0
				};
				grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) });

				var nameLabel = new Label
				{
					MaxLines = 1,
					FontSize = 14,
					HorizontalTextAlignment = TextAlignment.Start,
					TextColor = Color.Black,
					VerticalTextAlignment = TextAlignment.Center,
					Padding = new Thickness(0, 0, 10, 0)
				};
				// Binding paths are plain strings, so an item with no Name property shows an empty
				// label rather than failing.
				nameLabel.SetBinding(Label.TextProperty, "Name");
				Grid.SetRow(nameLabel, 0);
				Grid.SetColumn(nameLabel, 0);
				grid.Children.Add(nameLabel);

				var openTimeLabel = new Label
				{
					TextColor = Color.Black,
					FontSize = 14,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.End,
					Margin = new Thickness(50, 0, 0, 0)
				};
				// The text is bound as-is, so any date or time formatting must already be done in
				// StrOpenTime.
				openTimeLabel.SetBinding(Label.TextProperty, "StrOpenTime");
				Grid.SetRow(openTimeLabel, 0);
				Grid.SetColumn(openTimeLabel, 1);
				grid.Children.Add(openTimeLabel);

				var arrowImage = new Image
				{
					Source = ImageSource.FromFile("arrow_right.png"),
					Scale = 1.2,
					WidthRequest = 12,
					Aspect = Aspect.AspectFit,
					HorizontalOptions = LayoutOptions.EndAndExpand,
					Margin = new Thickness(0, 0, 10, 0)
				};
				Grid.SetRow(arrowImage, 0);
				Grid.SetColumn(arrowImage, 2);
				Grid.SetRowSpan(arrowImage, 2);
				grid.Children.Add(arrowImage);

				// Cell-based lists need a Cell from the template, so the grid is wrapped in a
				// ViewCell.
				return new ViewCell { View = grid };
			});
		}

		private static DataTemplate CreateNameItemTemplate()
		{
			return new DataTemplate(() =>
			{
				// This row is a single centred label with no grid, columns or arrow.
				var nameLabel = new Label
				{
					FontSize = 14,
					TextColor = Color.Black,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.Center
				};
				nameLabel.SetBinding(Label.TextProperty, "Name");
				return new ViewCell { View = nameLabel };
			});
		}
	}
}
