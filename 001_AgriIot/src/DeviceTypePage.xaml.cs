/*
 * Builds a device list page whose rows are assembled in code rather than in XAML. The constructor
 * loads the XAML, attaches a view model for ground devices, and then installs a row template on
 * the XAML element named Box. Each row binds its images and labels by property name to the item it
 * displays. A tap anywhere on a row hands that item to the view model's SwichgroundCommand. The
 * tap handler reads the page's BindingContext back as the view model, so the page relies on it
 * staying a DeviceTypePageViewModel.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceTypePage : ContentPage
    {
        public DeviceTypePage()
        {
            // InitializeComponent must run first because it creates the XAML-declared elements,
            // including Box, which LoadDataTemplate assigns to.
            InitializeComponent();
            // The view model receives the page's Navigation and a fixed DeviceType.GroundDevice,
            // and Swichground_Tapped later casts BindingContext back to this type.
            BindingContext = new DeviceTypePageViewModel(Navigation, DeviceType.GroundDevice);
            LoadDataTemplate();
        }

        private void LoadDataTemplate()
        {
            // The factory lambda runs once for each cell the list creates, so every row gets its
            // own controls and its own tap recognizer. All of those recognizers share the one
            // Swichground_Tapped handler.
            DataTemplate dataTemplate = new DataTemplate(() =>
            {
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                {
                    NumberOfTapsRequired = 1
                };
                tapGestureRecognizer.Tapped += Swichground_Tapped;

                Image devImage = new Image
                {
                    HeightRequest = 45,
                    Aspect = Aspect.AspectFit
                };
                // With AbsoluteLayoutFlags.All, the bounds (0, 0, 1, 1) are proportional, so the
                // device image fills the whole status layout.
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");

                BoxView onlineBox = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = new CornerRadius(5),
                    VerticalOptions = LayoutOptions.Center
                };
                // Flags None makes these bounds absolute units, giving a 10 by 10 dot at x 39, y
                // 0, near the top right of the 48-wide first column and over the image's corner.
                AbsoluteLayout.SetLayoutBounds(onlineBox, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineBox, AbsoluteLayoutFlags.None);
                // The dot is hidden unless the item's IsOnline is true.
                onlineBox.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");

                AbsoluteLayout statusLayout = new AbsoluteLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    Children =
                    {
                        devImage,
                        onlineBox
                    }
                };
                // Spanning both rows lets the image and dot use the full 64-unit height (24 + 40)
                // of the cell grid.
                Grid.SetRow(statusLayout, 0);
                Grid.SetColumn(statusLayout, 0);
                Grid.SetRowSpan(statusLayout, 2);

                Label nameLabel = new Label
                {
                    IsEnabled = false,
                    TextColor = Color.Black,
                    FontSize = 14,
                    VerticalOptions = LayoutOptions.End
                };
                // Name goes at the top middle, Rain at the top right (row 0, column 2) and
                // UpdateTime at the bottom right (row 1, column 2).
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");

                Label updateTimeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black,
                    FontSize = 13
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");

                Label rainLabel = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23ac38"),
                    FontSize = 14
                };
                Grid.SetRow(rainLabel, 0);
                Grid.SetColumn(rainLabel, 2);
                rainLabel.SetBinding(Label.TextProperty, "Rain");

                // ComCode sits in the top row of infoGrid, which itself occupies row 1, column 1
                // of the cell grid.
                Label comCodeLabel = new Label
                {
                    IsEnabled = false,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 14
                };
                Grid.SetRow(comCodeLabel, 0);
                Grid.SetColumn(comCodeLabel, 0);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");

                // The power image, power title, signal image and signal title all share the single
                // cell of statusGrid. They are kept apart only by their horizontal options and
                // margins: for example, the power title starts 20 units in, and the centered
                // signal image is pushed left by its 35-unit right margin. Scale shrinks how an
                // image is drawn but not the space it takes in layout.
                Image powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-8, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");

                Label powerTitleLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    Margin = new Thickness(20, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // No row is set here, so this label stays in row 0, the only row of statusGrid.
                Grid.SetColumn(powerTitleLabel, 0);
                powerTitleLabel.SetBinding(Label.TextProperty, "PowerTitle");

                Image signalImage = new Image
                {
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 35, 0),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");

                Label signalTitleLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(signalTitleLabel, 0);
                signalTitleLabel.SetBinding(Label.TextProperty, "SignalTitle");

                // One star row and one star column give a single cell, so all four children
                // overlap.
                Grid statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Children =
                    {
                        powerImage,
                        powerTitleLabel,
                        signalImage,
                        signalTitleLabel
                    }
                };
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 0);

                // Two star rows split the 40-unit bottom row evenly, about 20 units each, between
                // ComCode and the power and signal status.
                Grid infoGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    Children =
                    {
                        comCodeLabel,
                        statusGrid
                    }
                };
                Grid.SetRow(infoGrid, 1);
                Grid.SetColumn(infoGrid, 1);

                // The gesture recognizer is attached to the StackLayout, so the handler's sender
                // is that StackLayout, and its BindingContext is the item the cell shows.
                return new ViewCell()
                {
                    View = new StackLayout
                    {
                        GestureRecognizers =
                        {
                            tapGestureRecognizer
                        },
                        Children =
                        {
                            new Grid()
                            {
                                // RowSpacing 0 keeps the cell exactly 24 + 40 = 64 units tall, and
                                // the 10-unit side padding insets all three columns (48 units,
                                // then two equal star columns).
                                Padding = new Thickness(10, 0, 10, 0),
                                RowSpacing = 0,
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = new GridLength(24) },
                                    new RowDefinition { Height = new GridLength(40) }
                                },
                                ColumnDefinitions =
                                {
                                    new ColumnDefinition { Width = new GridLength(48) },
                                    new ColumnDefinition { Width = GridLength.Star },
                                    new ColumnDefinition { Width = GridLength.Star }
                                },
                                Children =
                                {
                                    statusLayout,
                                    nameLabel,
                                    updateTimeLabel,
                                    rainLabel,
                                    infoGrid
                                }
                            }
                        }
                    }
                };
            });

            // Box renders each of its items with this template. The binding paths above are plain
            // strings, so a renamed item property is not caught at compile time.
            Box.ItemTemplate = dataTemplate;
        }


        /// <summary>
        /// Forwards the tapped row's item to the view model's command.
        /// </summary>
        private void Swichground_Tapped(object sender, EventArgs e)
        {
            // If the item is not a SimpleBtn, the as cast yields null, and the command is executed
            // with null.
            SimpleBtn btn = (sender as StackLayout).BindingContext as SimpleBtn;
            ((DeviceTypePageViewModel)this.BindingContext).SwichgroundCommand.Execute(btn);
        }
    }
}
