/*
 * Builds a device page whose cards are created in code, one per control parameter with cid 2, and
 * handles taps on those cards. While the constructor creates the cards it also counts rows and
 * columns in layoutSize, then places the cards two per row in grid_auto and appends that grid to
 * Stack_Layout. A tap plays a click sound and walks the tapped card's children. Depending on the
 * grid placement of the card's stack layouts, it either publishes a command through
 * MqViewModel.emqxVM and passes the command index to cus_wkview, or opens a popup. ConfirmClick
 * sends cmd4 from that popup only when the entry matches a fixed value, and CancelClick closes the
 * popup.
 */
using AgriIot.Helpers;
using AgriIot.Models;
using AgriIot.Views;
using AgriIot.ViewModels;
using Plugin.SimpleAudioPlayer;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        /// <summary>
        /// Element 0 is the row count used by the layout loop below, and element 1 is a column
        /// counter that cycles from 1 to 3; both start at 1.
        /// </summary>
        private int[] layoutSize = { 1, 1 };
        /// <summary>
        /// Holds one card grid per matching parameter, in list order; the layout loop takes them in
        /// pairs.
        /// </summary>
        List<Grid> childrenArr = new List<Grid>();
        private GetDeviceRealTimeInfoVM _getDeviceRealTimeInfoVM;
        static string[] titleArr = new string[] { "空气温度：", "空气湿度：", "土壤温度：", "土壤湿度：" };
        /// <summary>
        /// Static, so the sensor names fetched by each new page replace those held for every
        /// instance.
        /// </summary>
        static string[] nameArr = new string[4];
        static string[] imageArr = new string[] { "dotb1.png", "dotb2.png", "dotb3.png", "dotb4.png" };
        static string[] cmdArr = new string[] { "cmd1", "cmd2", "cmd3", "cmd4" };
        public SXWenShiDaPeng1Page()
        {
            InitializeComponent();
            nameArr = MqViewModel.emqxVM.GetSensors();
            // Each parameter whose cid is 2 yields exactly one card; if there are none, no card is
            // built and layoutSize stays at { 1, 1 }.
            var datalist = ControlData.parameterList.FindAll(x => x.cid == 2);
            foreach (var q in datalist)
            {
                // A parameter with icon 2 adds an extra row on top of the normal wrap below.
                if (q.icon == 2) //开关按钮
                {
                    layoutSize[0] += 1;
                }
                // Worked example with three plain parameters: the column goes 1→2 and then 2→3,
                // and the third parameter wraps it back to 1 and raises the row count to 2.
                if (layoutSize[1] >= 3)
                {
                    layoutSize[1] = 1;
                    layoutSize[0] += 1;
                }
                else
                {
                    layoutSize[1] += 1;
                }
                childrenArr.Add(new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100,
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(20, GridUnitType.Absolute) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Absolute) }
                    }
                });
                // This recognizer is the card's first and only one, so the cast at index 0 on the
                // next line depends on adding it here.
                childrenArr.Last().GestureRecognizers.Add(new TapGestureRecognizer
                {
                    NumberOfTapsRequired = 1
                });
                ((TapGestureRecognizer)childrenArr.Last().GestureRecognizers[0]).Tapped += text_Click;
                Label name = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                name.SetBinding(Label.TextProperty, "Name");
                // The card's first column holds, top to bottom, the name, the dot image, the value
                // and the update time; the Tapped handler relies on the labels appearing in this
                // order.
                childrenArr.Last().Children.Add(name, 0, 0);

                Image dotImage = new Image();
                dotImage.SetBinding(Image.SourceProperty, "Image");
                childrenArr.Last().Children.Add(dotImage, 0, 1);

                Label sw_name = new Label
                {
                    TextColor = new Color(50.0 / 255.0, 172.0 / 255.0, 56.0 / 255.0, 1),
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 15
                };
                sw_name.SetBinding(Label.TextProperty, "FullValue");
                childrenArr.Last().Children.Add(sw_name, 0, 2);

                Label up_time = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 12
                };
                up_time.SetBinding(Label.TextProperty, "UpdateTime");
                childrenArr.Last().Children.Add(up_time, 0, 3);

                StackLayout first_dip = new StackLayout
                {
                    BackgroundColor = new Color(234.0 / 255.0, 235.0 / 255.0, 235.0 / 255.0, 1),
                    Margin = new Thickness(0, 10, 0, 10)
                };
                // This places the stack in column 1 spanning rows 0 to 3, which gives it a RowSpan
                // of 4.
                childrenArr.Last().Children.Add(first_dip, 1, 2, 0, 4);

                StackLayout bottom_dip = new StackLayout
                {
                    BackgroundColor = new Color(234.0 / 255.0, 235.0 / 255.0, 235.0 / 255.0, 1)
                };
                // This spans both columns in the last row, which gives it a Column of 0 and a
                // RowSpan of 1.
                childrenArr.Last().Children.Add(bottom_dip, 0, 2, 4, 5);
            }
            // The value comes from the final column counter, and Math.Round uses banker's
            // rounding: a counter of 3 gives 1, 2 gives round(0.5) = 0, and 1 gives 0.
            var zz = Math.Round(((float)layoutSize[1] - 1.0) / 2.0, 0);
            this.grid_auto = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{ Height= new GridLength(1,GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width=new GridLength(zz,GridUnitType.Star)}
                }
            };

            //水平布局
            var n = 0;
            // Each pass adds a row and places cards n and n+1 in columns 0 and 1 of row i. Cards
            // beyond 2 × layoutSize[0] are never placed.
            for (var i = 0; i < layoutSize[0]; i++)
            {
                this.grid_auto.RowDefinitions.Add(
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                    );
                if (n < childrenArr.Count)
                {
                    this.grid_auto.Children.Add(childrenArr[n], 0, i);
                    if ((n + 1) < childrenArr.Count)
                        this.grid_auto.Children.Add(childrenArr[n + 1], 1, i);
                }
                n += 2;
            }

            Stack_Layout.Children.Add(grid_auto);
        }
        async void text_Click(object sender, EventArgs e)
        {
            // The sound plays before any checks, so every tap is audible even when nothing is
            // sent.
            PlayClick();
            bool isPower = false;
            var arr = sender as Grid;
            int cidOrCmd = 0;
            String temp = null;
            string cmdStr = null;
            // Labels come before the stack layouts in the card, so by the time a stack is
            // examined, cmdStr holds the text of the last label, the update time.
            foreach (var l in arr.Children)
            {
                if (l is Label)
                {
                    Label data = (Label)l;
                    cmdStr = data.Text;
                    // This drops the last three characters; text that is null or shorter than
                    // three characters is kept unchanged.
                    string trimmed = data.Text != null && data.Text.Length >= 3 ? data.Text.Remove(data.Text.Length - 3) : data.Text;
                    Console.WriteLine(data.TextType + "/" + trimmed);
                    temp = trimmed;
                }
                if (l is StackLayout)
                {
                    var stack = (l as StackLayout);
                    // This reads the stack's row span and column from the grid; both branches of
                    // each conditional pick the same property.
                    var temp_sw = stack.GetValue(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ?
                        Grid.RowSpanProperty : Grid.RowSpanProperty);
                    var temp_sw2 = stack.GetValue(Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android ?
                        Grid.ColumnProperty : Grid.ColumnProperty);
                    if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS) //ios不一样 特殊处理
                    {
                        if (temp_sw.ToString() == "5")
                        {
                            Console.WriteLine($"{cmdStr},{Contains(cmdArr, cmdStr)},{Array.IndexOf(cmdArr, cmdStr)}");
                            // IndexOf returns -1 when the text is not one of cmd1–cmd4, and that
                            // -1 is still sent to the web view.
                            cidOrCmd = Array.IndexOf(cmdArr, cmdStr);
                            // The payload is JSON that uses the label text as its key with value 1
                            // and three zero parameters.
                            MqViewModel.emqxVM.Publish_Single(DeviceData.LambDeviceId, false, 1, (int)ContorlDataType.DeviceReportRecord, 
                                $@"{{""{cmdStr}"":1, ""Param1"": 0, ""Param2"": 0, ""Param3"":0 }}");
                            this.cus_wkview.InvokeJs(new string[] { cidOrCmd.ToString() });
                        }
                        else if (temp_sw.ToString() == "7")
                        {
                            isPower = true;
                            this.groupView.IsVisible = isPower;
                            this.pop_view.IsVisible = isPower;
                        }
                    }
                    else
                    {
                        // On platforms other than iOS, a stack with row span 1 in column 1 sends
                        // the command, and one with row span 2 in column 1 opens the popup.
                        if (temp_sw.ToString() == "1" && temp_sw2.ToString() == "1")
                        {
                            Console.WriteLine($"{cmdStr},{Contains(cmdArr, cmdStr)},{Array.IndexOf(cmdArr, cmdStr)}");
                            cidOrCmd = Array.IndexOf(cmdArr, cmdStr);
                            MqViewModel.emqxVM.Publish_Single(DeviceData.LambDeviceId, false, 1, (int)ContorlDataType.DeviceReportRecord, 
                                $@"{{""{cmdStr}"":1, ""Param1"": 0, ""Param2"": 0, ""Param3"":0 }}");
                            this.cus_wkview.InvokeJs(new string[] { cidOrCmd.ToString() });
                        }
                        else if (temp_sw.ToString() == "2" && temp_sw2.ToString() == "1")
                        {
                            isPower = true;
                            this.groupView.IsVisible = isPower;
                            this.pop_view.IsVisible = isPower;
                        }
                    }
                }

            }
        }
        /// <summary>
        /// This returns true when str occurs in arr. In the shown code it is used only in the log
        /// lines.
        /// </summary>
        public bool Contains(string[] arr, string str)
        {
            var result = Array.IndexOf(arr, str);
            return result != -1;
        }
        /// <summary>
        /// This hides both popup views and clears the entry, so the next opening starts empty.
        /// </summary>
        void CancelClick()
        {
            this.groupView.IsVisible = false;
            this.pop_view.IsVisible = false;
            this.Entry_Number.Text = string.Empty;
        }
        void ConfirmClick()
        {
            // Only an exact match sends the command. Any other input clears the entry and leaves
            // the popup open.
            if (Entry_Number.Text == "12345")
            {
                // Unlike text_Click, which passes a numeric index to the web view, this passes the
                // command name itself.
                this.cus_wkview.InvokeJs(new string[] { "cmd4" });
                MqViewModel.emqxVM.Publish_Single(DeviceData.LambDeviceId, false, 1, (int)ContorlDataType.DeviceReportRecord, 
                                $@"{{""cmd4"":1, ""Param1"": 0, ""Param2"": 0, ""Param3"":0 }}");
                PlayClick();
                this.groupView.IsVisible = false;
                this.pop_view.IsVisible = false;
                this.Entry_Number.Text = string.Empty;
            }
            else
            {
                this.Entry_Number.Text = string.Empty;
            }
        }
        /// <summary>
        /// This is static, so one player is shared by every instance of this page.
        /// </summary>
        private static ISimpleAudioPlayer clickSimpleAudioPlayer = null;
        private void PlayClick()
        {
            var manifestResourceStream = GetType().Assembly.GetManifestResourceStream("AgriIot.Resources.sounds.click.mp3");
            // The sound is loaded into the shared player only on first use; later calls replay it
            // without reloading.
            if (clickSimpleAudioPlayer == null)
            {
                clickSimpleAudioPlayer = CrossSimpleAudioPlayer.Current;
                clickSimpleAudioPlayer.Load(manifestResourceStream);
            }
            clickSimpleAudioPlayer.Play();
        }
    }
}
