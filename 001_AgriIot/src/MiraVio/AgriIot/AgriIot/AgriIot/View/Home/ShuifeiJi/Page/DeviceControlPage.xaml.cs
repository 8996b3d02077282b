/*
 * Shows one device's live status, driven by the DeviceViewModel passed to the constructor. The
 * page subscribes to selected-device and selected-gateway messages keyed by the model's Sn, and
 * both trigger a full data refresh. It then broadcasts that Sn. Each time the page appears it
 * starts three polling timers: power and signal for the first gateway, temperature and humidity
 * for the current RowDevice, and the RowDevice's online status. A generation counter retires those
 * timers once the page disappears. A code-built list cell template routes taps to a handler that
 * turns the selected ground's name into a pump value and a visibility flag on the view model.
 */
using System;
using System.Linq;
using AgriIot.Model.Enums;
using AgriIot.Model.Interface;
using AgriIot.Newtonsoft.Json;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using AgriIot.Pages.Share.Weather.Helper;
using AgriIot.Properties;
using AgriIot.Utils.Helpers;
using AgriIot.Utils.Utility.Helpers;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Assigned once in the constructor; every message handler, timer and tap handler reads and
        /// writes state only through this view model.
        /// </summary>
        private DeviceViewModel vm;

        public DeviceControlPage(DeviceViewModel viewModel)
        {
            InitializeComponent();
           
            vm = viewModel;
            SizeChanged += OnSizeChanged;

            // The message key is vm.Model.Sn, so vm must already be assigned and viewModel and its
            // Model must be non-null, or construction fails here.
            MessagingCenterHelper.RegisterMessage(ActionType.UpdateSelectedDevice, vm.Model.Sn, async () =>
            {
               await  vm.RefreshDataAsync();
            });

            MessagingCenterHelper.RegisterMessage(ActionType.UpdateSelectedGateway, vm.Model.Sn, async () =>
            {
               await  vm.RefreshDataAsync();
            });

            // Sends this page as the sender and its Sn as the payload, so that
            // ShuifeijiOptionsRefreshSn subscribers learn which device is shown.
            MessagingCenter.Send(this, MessageType.ShuifeijiOptionsRefreshSn, vm.Model.Sn);
        }

        /// <summary>
        /// Each StartRefreshTimers call captures a new value. A timer keeps rescheduling only while
        /// its captured value still equals this field. Example: the first appearance sets 1,
        /// disappearing sets 2 so those timers stop on their next tick, and reappearing sets 3 with
        /// a fresh set of timers. Without this, every OnAppearing would add three more timers that
        /// never stop.
        /// </summary>
        private int timerGeneration;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Timers are started here rather than in the constructor, so polling runs only while
            // the page is visible.
            StartRefreshTimers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The bump does not cancel anything at once. Running timers stop at their next tick,
            // so one more update can run after the page is hidden.
            timerGeneration++;
        }

        private void StartRefreshTimers()
        {
            // Pre-increment, so this generation becomes current and all earlier ones are
            // invalidated before the new timers exist.
            var gen = ++timerGeneration;

            //定时刷新电源信号值
            Device.StartTimer(TimeSpan.FromSeconds(AgriGlobal.RefreshDataTime), () =>
            {
                // The gateway list is fetched from the IoC container on every tick, and only the
                // first gateway's Sn is used. A null or empty list skips the update but keeps the
                // timer alive.
                var gate = SimpleIoc.Default.GetInstance<IDataChange>().AllGateways;

                if (gate != null && gate.Count != 0)
                {
                    vm.UpdatePowerAnsSignalInfo(gate[0].Sn);
                }
                // Returning true reschedules the callback for another interval, and false ends it.
                return gen == timerGeneration;
            });

            //定时刷新获取传感器设备数据
            Device.StartTimer(TimeSpan.FromSeconds(AgriGlobal.RefreshDataTime), () =>
            {
                // CurrentObject is re-checked on every tick because the selection can change. A
                // value that is not a RowDevice skips the update without stopping the timer.
                if (vm.CurrentObject is RowDevice device)
                {
                 vm.UpdateTempAndHumidityInfo(device.Sn); 
                }
               
                return gen == timerGeneration;
            });

            //定时刷新传感器在线状态
            Device.StartTimer(TimeSpan.FromSeconds(AgriGlobal.RefreshDataTime), () =>
            {
                // Same pattern as the humidity timer, but it refreshes online status for the
                // currently selected RowDevice.
                if (vm.CurrentObject is RowDevice device)
                {
                    vm.UpdateOnlineStatus(device.Sn);
                }
                    return gen == timerGeneration;
            });
        }

        async void OnSizeChanged(object sender, EventArgs e)
        {
        }

        private void OnFinished(object sender, EventArgs e)
        {
        
        }

        /// <summary>
        /// Each created cell gets its own TapGestureRecognizer wired to Swichground_Tapped. All
        /// bindings use property names that are resolved against the item that becomes the cell's
        /// BindingContext.
        /// </summary>
        private DataTemplate CreateDeviceItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += Swichground_Tapped;

                var grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The top row is 24 high and the bottom row 40. The first column is a fixed 48 for
                // the device image, and the two star columns split the remaining width equally.
                grid.RowDefinitions.Add(new RowDefinition { Height = 24 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 40 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 48 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var devImage = new Image
                {
                    HeightRequest = 45,
                    Aspect = Aspect.AspectFit
                };
                // Proportional bounds of 0,0,1,1 with AbsoluteLayoutFlags.All make the image fill
                // the whole AbsoluteLayout.
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");

                var onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                // With no flags the bounds are absolute units, so the 10x10 dot sits at x 39 at
                // the top, which is the right edge of the 48-wide image column. It appears only
                // when IsOnline is true.
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");

                var imageLayout = new AbsoluteLayout { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                // The image layout spans both rows, so the picture stays beside both the name row
                // and the status row.
                Grid.SetRowSpan(imageLayout, 2);
                imageLayout.Children.Add(devImage);
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                var nameLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                var updateTimeLabel = new Label
                {
                    FontSize = 13,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(updateTimeLabel, 1);
                Grid.SetColumn(updateTimeLabel, 2);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                var rainLabel = new Label
                {
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#23AC38"),
                    FontSize = 14
                };
                Grid.SetRow(rainLabel, 0);
                Grid.SetColumn(rainLabel, 2);
                rainLabel.SetBinding(Label.TextProperty, "Rain");
                grid.Children.Add(rainLabel);

                // Sits in row 1, column 1, and holds ComCode in its top row and the power/signal
                // status grid in its bottom row.
                var infoGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(infoGrid, 1);
                Grid.SetColumn(infoGrid, 1);
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var comCodeLabel = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(comCodeLabel, 0);
                Grid.SetColumn(comCodeLabel, 0);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                infoGrid.Children.Add(comCodeLabel);

                var statusGrid = new Grid { VerticalOptions = LayoutOptions.Center };
                Grid.SetRow(statusGrid, 1);
                Grid.SetColumn(statusGrid, 0);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // The power image, power label, signal image and signal label all share
                // statusGrid's single cell. Only their margins and horizontal options keep them
                // apart: the power image sits at the start shifted left by 8, the power label at
                // the start pushed right by 20, and the signal image and label in the centre with
                // a 35 right margin on the image.
                var powerImage = new Image
                {
                    Scale = 0.5,
                    Margin = new Thickness(-8, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                statusGrid.Children.Add(powerImage);

                var powerLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetColumn(powerLabel, 0);
                powerLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerLabel);

                var signalImage = new Image
                {
                    Scale = 0.7,
                    Margin = new Thickness(0, 0, 35, 0),
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                statusGrid.Children.Add(signalImage);

                var signalLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(signalLabel, 0);
                signalLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalLabel);

                infoGrid.Children.Add(statusGrid);
                grid.Children.Add(infoGrid);

                var stack = new StackLayout();
                // The tap is attached to the outer stack, so the whole cell area responds, not
                // just one child.
                stack.GestureRecognizers.Add(tap);
                stack.Children.Add(grid);

                return new ViewCell { View = stack };
            });
        }

        /// <summary>
        /// The sender is ignored, and the handler acts on vm.CurrSelecteGround, which must be set
        /// before a tap. When PumpNumber is at most 6, IsLinkage chooses which set of names is
        /// matched. A match stores the PumpNumber enum, cast to double, in ForgroundPump and shows
        /// the related UI through IsVisibile. Example: with IsLinkage true and the name "地面2",
        /// ForgroundPump becomes (double)PumpNumber.GP_Two.
        /// </summary>
        private async void Swichground_Tapped(object sender, EventArgs e)
        {
            if (vm.PumpNumber<=6)
            {
                //段水泵
                if (vm.IsLinkage)
                {
                    // A null CurrSelecteGround would throw here. Names are compared exactly,
                    // including case and characters.
                    switch (vm.CurrSelecteGround.Name)
                    {
                        case "地面1":
                            vm.IsVisibile = true;
                            vm.ForgroundPump = (double)PumpNumber.GP_One;
                            Console.WriteLine("水肥机选择水泵：地面1==" + vm.ForgroundPump);
                            break;
                        case "地面2":
                            vm.IsVisibile = true;
                            vm.ForgroundPump = (double)PumpNumber.GP_Two;
                            Console.WriteLine("水肥机选择水泵：地面2==" + vm.ForgroundPump);
                            break;
                        case "地面3":
                            vm.IsVisibile = true;
                            vm.ForgroundPump = (double)PumpNumber.GP_Three;
                            Console.WriteLine("水肥机选择水泵：地面3==" + vm.ForgroundPump);
                            break;
                        case "地面4":
                            vm.IsVisibile = true;
                            vm.ForgroundPump = (double)PumpNumber.GP_Four;
                            Console.WriteLine("水肥机选择水泵：地面4==" + vm.ForgroundPump);
                            break;
                        default:
                            // An unknown name only hides the UI and leaves ForgroundPump at its
                            // previous value.
                            vm.IsVisibile = false;
                            break;
                    }
                }
                else
                {
                    // Without linkage, five fixed names map to the A, B, SA, GR and QINGSHUI pump
                    // values.
                    switch (vm.CurrSelecteGround.Name)
                    {
                        case "A泵":
                            vm.ForgroundPump = (double)PumpNumber.A;
                            vm.IsVisibile = true;
                            break;
                        case "B泵":
                            vm.ForgroundPump = (double)PumpNumber.B;
                            vm.IsVisibile = true;
                            break;
                        case "酸泵":
                            vm.ForgroundPump = (double)PumpNumber.SA;
                            vm.IsVisibile = true;
                            break;
                        case "干泵":
                            vm.ForgroundPump = (double)PumpNumber.GR;
                            vm.IsVisibile = true;
                            break;
                        case "清水":
                            vm.ForgroundPump = (double)PumpNumber.QINGSHUI;
                            vm.IsVisibile = true;
                            break;
                        default:
                            // As in the linkage branch, an unmatched name hides the UI but keeps
                            // the old ForgroundPump.
                            vm.IsVisibile = false;
                            break;
                    }
                }
            }
            else
            {
                // Above 6, the tap always hides the UI and resets the selection to the first
                // Groundfertigations entry, so that collection needs at least one item.
                vm.IsVisibile = false;
                vm.CurrSelecteGround = vm.Groundfertigations[0];
            }
        }
        
        
    }
}
