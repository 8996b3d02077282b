namespace AgriIot.Pages.Home.Device {
    public partial class ChuShuiGuanPage : global::Xamarin.Forms.ContentPage {

        private global::Xamarin.Forms.Grid LoadDataTemplate() {
            var grid = new global::Xamarin.Forms.Grid();
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;
            grid.HeightRequest = 100;
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(20) });
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1) });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1, global::Xamarin.Forms.GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new global::Xamarin.Forms.ColumnDefinition { Width = new global::Xamarin.Forms.GridLength(1) });

            var tap = new global::Xamarin.Forms.TapGestureRecognizer();
            tap.NumberOfTapsRequired = 1;
            tap.Tapped += new global::System.EventHandler(text_Click);
            grid.GestureRecognizers.Add(tap);

            var nameLabel = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Grid.SetRow(nameLabel, 0);
            global::Xamarin.Forms.Grid.SetColumn(nameLabel, 0);
            nameLabel.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
            nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "Name");
            nameLabel.TextColor = global::Xamarin.Forms.Color.Black;
            grid.Children.Add(nameLabel);

            var image = new global::Xamarin.Forms.Image();
            global::Xamarin.Forms.Grid.SetRow(image, 1);
            global::Xamarin.Forms.Grid.SetColumn(image, 0);
            image.SetBinding(global::Xamarin.Forms.Image.SourceProperty, "Image");
            grid.Children.Add(image);

            var valueLabel = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Grid.SetRow(valueLabel, 2);
            global::Xamarin.Forms.Grid.SetColumn(valueLabel, 0);
            valueLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "FullValue");
            valueLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            valueLabel.TextColor = new global::Xamarin.Forms.Color(0.19607843458652496, 0.6745098233222961, 0.21960784494876862, 1);
            valueLabel.FontAttributes = global::Xamarin.Forms.FontAttributes.Bold;
            valueLabel.FontSize = 15;
            grid.Children.Add(valueLabel);

            var timeLabel = new global::Xamarin.Forms.Label();
            global::Xamarin.Forms.Grid.SetRow(timeLabel, 3);
            global::Xamarin.Forms.Grid.SetColumn(timeLabel, 0);
            timeLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, "UpdateTime");
            timeLabel.FontSize = 12;
            timeLabel.HorizontalTextAlignment = global::Xamarin.Forms.TextAlignment.Center;
            grid.Children.Add(timeLabel);

            var verticalDivider = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Grid.SetRow(verticalDivider, 0);
            global::Xamarin.Forms.Grid.SetColumn(verticalDivider, 1);
            global::Xamarin.Forms.Grid.SetRowSpan(verticalDivider, 4);
            verticalDivider.Margin = new global::Xamarin.Forms.Thickness(0, 10, 0, 10);
            verticalDivider.BackgroundColor = new global::Xamarin.Forms.Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1);
            grid.Children.Add(verticalDivider);

            var horizontalDivider = new global::Xamarin.Forms.StackLayout();
            global::Xamarin.Forms.Grid.SetRow(horizontalDivider, 4);
            global::Xamarin.Forms.Grid.SetColumn(horizontalDivider, 0);
            global::Xamarin.Forms.Grid.SetColumnSpan(horizontalDivider, 2);
            horizontalDivider.BackgroundColor = new global::Xamarin.Forms.Color(0.9176470637321472, 0.9215686321258545, 0.9215686321258545, 1);
            grid.Children.Add(horizontalDivider);

            return grid;
        }
    }
}
