/*
 * A device detail page that shows one pump-and-valve device (a FarmDevice) and keeps it up to date
 * from pushed messages. The constructor stores the model, binds it and calls init, which fills the
 * XAML grid Grid2 and starts short animations that move the humidity and temperature bars from
 * their shown values to the model's values. CallBackData takes each push, keeps only online
 * messages for this device's equipment code, copies their fields onto the same Model, then clears
 * Grid2 and runs init again. OnDisappearing clears the online-message handler registration when
 * the page goes away.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Fonts;
using AgriIot.Models;
using AgriIot.Models.Config;
using AgriIot.Services.Api;
using AgriIot.Services.Config;
using AgriIot.Services.Implementation;
using AgriIot.Utilits;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BengFangKZPage : ContentPage
    {
        private HttpClient httpClient;
        private FarmDevice Model;

        /// <summary>
        ///     离开该视图页面时注销推送
        /// </summary>
        protected override void OnDisappearing()
        {
            // Passing null as the handler for the online-message function clears what is
            // registered under that key, so pushes stop reaching a page that is no longer shown.
            Common.RegisterDisplayMessageHub(CampusMessage.MessageFunction_Online, null);
        }
        /// <summary>
        /// Order matters here. InitializeComponent must come first because init uses the XAML
        /// elements Grid2, ProgressBar2, Lable2, ProgressBar4 and Lable4. Model must be assigned
        /// before init because init reads its Temperature and Humidity.
        /// </summary>
        public BengFangKZPage(FarmDevice model)
        {
            InitializeComponent();
            Model = model;
            httpClient = new HttpClient();
            // The bearer token is read once, when the page is built, so a token that changes later
            // is not picked up by this client.
            httpClient.DefaultRequestHeaders.Authorization =
                new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", UserInfoConfig.Token);
            NavigationPage.SetBackButtonTitle(this, "返回");
            this.BindingContext = model;
            init();
           
        }

        /// <summary>
        /// 推送内容处理
        /// </summary>
        /// <param name="data">推送</param>
        public void CallBackData(CampusJGModel data)
        {
            // Any message whose Function is not the online function is ignored.
            if (data.Function == CampusMessage.MessageFunction_Online)
            {
                BengFang sourceData;
                // NullValueHandling.Ignore makes the deserializer skip null JSON values, so such
                // properties keep the defaults of a new BengFang.
                var jss = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                };
                var MModel = data.Content;
                sourceData = JsonConvert.DeserializeObject<BengFang>(MModel, jss);
                    // Only a message whose Device matches this page's EquipmentCode updates the
                    // view. Messages for other devices pass through without any change.
                    if (sourceData.Device == Model.EquipmentCode)
                    {
                        Model.Image =
                        "https://pic3.zhimg.com/v2-363b540d5b58c72f7a31c62349f9190d_xl.jpg?source=1940ef5c";
                        Model.Name = sourceData.DeviceName;
                        Model.BooleanLamp = sourceData.WealthString;
                        Model.UpdateTime = sourceData.UpdateTime;
                        Model.Temperature = sourceData.CT.ToString();
                        Model.Humidity = sourceData.CH.ToString();
                        Model.BSignal = sourceData.Signal.ToString();
                         this.BindingContext = Model;
                         // init adds its children to Grid2 without removing any. The grid is
                         // cleared first so a rebuild does not stack a second set of views on the
                         // old ones.
                         Grid2.Children.Clear();
                         init();
                    }
            }
           
           
        }
        public void upload() { 
        
        }
        /// <summary>
        /// Builds the whole content of Grid2 from Model and starts the two bar animations. It runs
        /// once from the constructor and again after each matching push.
        /// </summary>
        public void init()
        {
            double temperature = Convert.ToDouble(Model.Temperature);

            double humidity = Convert.ToDouble(Model.Humidity);
            //环境湿度
            Button hjd = new Button();
            hjd.BackgroundColor = Color.FromRgb(66, 133, 244);
            hjd.HeightRequest = 32;
            hjd.WidthRequest = 70;
            hjd.FontSize = 12;
            hjd.CornerRadius = 20;
            hjd.Text = "环境湿度:";
            hjd.TextColor = Color.White;
            Label alert1 = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 120,
                HeightRequest = 40,
                FontSize = 14,
                Text = "环境湿度(%):",
                TextColor = Color.FromRgb(148, 159, 181)
            };
            AuxiliaryMethod.LabelSetRoundAngle(alert1, 20, 1, Color.FromHex("#424878"));
            // Multiplying by (100 - 0) / 100 leaves the value unchanged, so a humidity of 45.3
            // gives a target of 45.3 on a 0–100 scale.
            double processor2 = humidity * (100 - 0) / 100;
            // Progress<T> captures the synchronization context it is created on and posts each
            // Report to it. Because init runs on the UI thread, the bar and label are updated
            // there. The bar takes a fraction, so 45.3 becomes 0.453.
            IProgress<double> progress2 = new Progress<double>(p =>
            {
                ProgressBar2.Progress = p / 100;
                Lable2.Text = p.ToString("f1");
                Lable2.TextColor = Color.FromRgb(88, 180, 229);
            });
            // This lambda animates from the number shown in Lable2 to the target, moving by the
            // step v and waiting 10 ms per step. For example, 40.0 to 42.0 with v = 0.1 is about
            // 20 reports. TryParse writes 0 into to1 when the text does not parse, so the
            // animation then starts from 0. When the two values are equal, neither loop runs and
            // nothing is reported.
            Func<double, double, CancellationTokenSource, Task> action2 = async (to, v, token) =>
            {
                double to1 = to;
                double.TryParse(Lable2.Text, out to1);
                if (to1 > to)
                {
                    for (double i = to1; i >= to; i -= v)
                    {
                        progress2.Report(i);
                        await Task.Delay(10);
                        // The token is checked after each step, so cancelling would stop the loop
                        // at the next delay.
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (to1 < to)
                {
                    for (double i = to1; i <= to; i += v)
                    {
                        progress2.Report(i);
                        await Task.Delay(10);
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
            };
            // The call runs on its own until its first await. The starting value is therefore read
            // from Lable2 before the next lines overwrite its text. After a push, that is the
            // value shown before the update. The returned task is not awaited, so init finishes
            // while the animation continues.
            var i2 = action2(processor2, 0.1, new CancellationTokenSource());

            System.Reflection.Assembly assembly22 = typeof(BengFangKZPage).GetTypeInfo().Assembly;
            // The resource name follows the default-namespace.folder.file form used for embedded
            // resources.
            Stream stream22 = assembly22.GetManifestResourceStream("AgriIot.images.humidity.jpg");
            Image image2 = new Image()
            {
                Source = ImageSource.FromStream(() => stream22)
            };
            image2.Aspect = Aspect.Fill;
            image2.WidthRequest = 120;
            image2.HeightRequest = 150;

            // Setting the text directly below shows the target value at once, and the progress
            // reports that follow overwrite it step by step.
            Lable2.BindingContext = this;
            Lable2.Text = humidity.ToString("f1");
            //环境温度
            
            Button hjwd = new Button();
            hjwd.BackgroundColor = Color.FromRgb(66, 133, 244);
            hjwd.HeightRequest = 32;
            hjwd.WidthRequest = 70;
            hjwd.FontSize = 12;
            hjwd.CornerRadius = 20;
            hjwd.Text = "环境温度:";
            hjwd.TextColor = Color.White;
            Label alert3 = new Label()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 120,
                HeightRequest = 40,
                FontSize = 14,
                Text = "环境温度(°C):",
                TextColor = Color.FromRgb(148, 159, 181)
            };
            AuxiliaryMethod.LabelSetRoundAngle(alert3, 20, 1, Color.FromHex("#424878"));
            // The temperature target is passed through unchanged in the same way, so 25.0 °C fills
            // a quarter of a bar that runs to 100.
            double processor4 = temperature * (100 - 0) / 100;
            IProgress<double> progress4 = new Progress<double>(p =>
            {
                ProgressBar4.Progress = p / 100;
                Lable4.Text = p.ToString("f1");
                Lable4.TextColor = Color.FromRgb(88, 180, 229);
            });
            // Same stepping logic as the humidity animation, applied to Lable4 and ProgressBar4.
            Func<double, double, CancellationTokenSource, Task> action4 = async (to, v, token) =>
            {
                double to1 = to;
                double.TryParse(Lable4.Text, out to1);
                if (to1 > to)
                {
                    for (double i = to1; i >= to; i -= v)
                    {
                        progress4.Report(i);
                        await Task.Delay(10);
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
                else if (to1 < to)
                {
                    for (double i = to1; i <= to; i += v)
                    {
                        progress4.Report(i);
                        await Task.Delay(10);
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                    }
                }
            };
            var i4 = action4(processor4, 0.1, new CancellationTokenSource());

            System.Reflection.Assembly assembly = typeof(BengFangKZPage).GetTypeInfo().Assembly;
            Stream stream = assembly.GetManifestResourceStream("AgriIot.images.temperature.png");
            Image image = new Image()
            {
                Source = ImageSource.FromStream(() => stream)
            };
            image.Aspect = Aspect.Fill;
            image.WidthRequest = 120;
            image.HeightRequest = 150;

            Lable4.BindingContext = this;
            Lable4.Text = Convert.ToDouble(Model.Temperature).ToString("f1");

            // The grid has five explicit rows, the second fixed at 20 units and the others sharing
            // the rest equally, and two equal-width columns.
            Grid2.RowDefinitions = new RowDefinitionCollection {
                new RowDefinition {
                                        Height=new GridLength(1, GridUnitType.Star),
                                    },
                new RowDefinition {
                                        Height=new GridLength(20)
                                    },
 
                new RowDefinition {
                                        Height=new GridLength(1, GridUnitType.Star),
                                    },
                new RowDefinition{
                                     Height=new GridLength(1, GridUnitType.Star),
                                 },
                new RowDefinition {
                                        Height=new GridLength(1, GridUnitType.Star)
                                    },
            };

            Grid2.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {
                                        Width= new GridLength(1, GridUnitType.Star)
                                    },
                new ColumnDefinition {
                                        Width=new GridLength(1, GridUnitType.Star)
                                    }
            };

            //Label 1 Center
            Grid2.Children.Add(new Label { Text = Model.Name, HorizontalTextAlignment = TextAlignment.Center }, 0, 0);
            // Children.Add(view, column, row) places a view in one cell. The four-number form
            // takes left, right, top and bottom, with the right and bottom bounds excluded.
            Grid2.Children.Add(new Image { Source = Model.Image }, 0, 1);
            var switchl = new Label { Text = Model.BooleanLamp, HorizontalOptions = LayoutOptions.Center, TextColor = Color.Red, FontAttributes= FontAttributes.Bold , FontSize = 14 };
            Grid2.Children.Add( switchl, 0, 2);
            Grid2.Children.Add(new Label { Text = Model.UpdateTime, HorizontalTextAlignment = TextAlignment.Center, FontSize = 12 }, 0, 3);
            // Spans column 1 across rows 0–3, giving a grey strip beside the device summary with
            // 10 units of margin above and below.
            Grid2.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#eaebeb"), Margin = new Thickness(0, 10, 0, 10) }, 1, 2, 0, 4);

            // Spans both columns in row 4, giving a full-width grey band under the summary
            // section.
            Grid2.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#eaebeb") }, 0, 2, 4, 5);

            Grid2.Children.Add(new Label { Text = Model.Temperature, HorizontalOptions = LayoutOptions.Center, FontSize = 14 }, 0, 5);
            Grid2.Children.Add(new Label { Text = "aaa", HorizontalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 5);

            Grid2.Children.Add(hjwd, 0, 5);
            Grid2.Children.Add(hjd, 1, 5);
            Grid2.Children.Add(alert1, 1, 6);
            Grid2.Children.Add(alert3, 0, 6);

            Grid2.Children.Add(image2, 1, 7);
            Grid2.Children.Add(image, 0, 7);

            // Full-width grey band in row 8, above the system-information heading in row 9.
            Grid2.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#eaebeb") }, 0, 2, 8, 9);

            Grid2.Children.Add(new Label { Text = "系统信息", HorizontalOptions = LayoutOptions.Center, FontSize = 14 }, 0, 2, 9, 10);
            Grid2.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#eaebeb") }, 0, 2, 10, 11);
            // The second status label uses BooleanLamp1, which CallBackData does not assign. It
            // shows whatever value the model had when the page was opened.
            var switchl1 = new Label { Text = Model.BooleanLamp1, HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Red, FontAttributes = FontAttributes.Bold, FontSize = 14 };
            Grid2.Children.Add(switchl1, 1, 1);
        }

        /// <summary>
        /// 设备列表项模板
        /// </summary>
        private DataTemplate CreateDeviceTemplate()
        {
            // Each templated item is a 100-unit-high grid bound by property name to Name, Image,
            // BooleanLamp and UpdateTime. Its layout repeats the left column of init's summary.
            // The one-unit second column and the one-unit last row are left empty here.
            return new DataTemplate(() =>
            {
                var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0, HeightRequest = 100 };
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // A single tap on any part of the item calls text_Click.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var name = new Label { HorizontalTextAlignment = TextAlignment.Center, TextColor = Color.Black };
                name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(name, 0, 0);

                var picture = new Image();
                picture.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(picture, 0, 1);

                var lamp = new Label { HorizontalOptions = LayoutOptions.Center, TextColor = Color.Red, FontAttributes = FontAttributes.Bold, FontSize = 14 };
                lamp.SetBinding(Label.TextProperty, "BooleanLamp");
                grid.Children.Add(lamp, 0, 2);

                var updateTime = new Label { FontSize = 12, HorizontalTextAlignment = TextAlignment.Center };
                updateTime.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTime, 0, 3);

                // These two grey StackLayouts form a vertical strip down column 1 and a horizontal
                // band across row 4, matching the strips in init.
                grid.Children.Add(new StackLayout { Margin = new Thickness(0, 10, 0, 10), BackgroundColor = Color.FromHex("#eaebeb") }, 1, 2, 0, 4);
                grid.Children.Add(new StackLayout { BackgroundColor = Color.FromHex("#eaebeb") }, 0, 2, 4, 5);

                return grid;
            });
        }

        private void text_Click(object sender, EventArgs e)
        {

        }

    }
}
