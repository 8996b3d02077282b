/*
 * Runs a Xamarin.Forms page that lists the rows of one AddDangeDevice and starts or stops a row
 * when its status area is tapped. The constructor keeps the device and hooks the
 * "GetProgramByName" message to a background UpdateData call. A tap runs CheckBoxView_Tapped,
 * which asks ControlValveHelper to start or stop that row and then also calls UpdateData.
 * UpdateData waits, counts the rows that bear on the trigger, may call UpdateTriggerStatus, and
 * ends in UpdateUi. UpdateUi adjusts the fixed program rows, recomputes device.FlagProgStart and
 * rebinds device.AddDangeValues to DisplayValueView through a template built in code.
 */
using AgriIot.Entity.SQLite;
using AgriIot.Models;
using AgriIot.Models.DNYNY;
using AgriIot.Pages.Master;
using AgriIot.Pages.Master.Template;
using AgriIot.Serve;
using AgriIot.Serve.SQLite;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// The device whose AddDangeValues list is shown and changed in place. Every handler reads
        /// it, so it is set in the constructor before any message or tap can arrive.
        /// </summary>
        private AddDangeDevice device;
        public ProgramSetingPage(AddDangeDevice _device)
        {
            InitializeComponent();
            device = _device;
            // Removing this instance's earlier subscription first leaves one handler per page for
            // the message.
            MessagingCenter.Unsubscribe<object, object>(this, "GetProgramByName");
            MessagingCenter.Subscribe<object, object>(this, "GetProgramByName",
                (o, args) =>
                {
                    // The handler hands UpdateData to the thread pool, so the message sender
                    // doesn't wait through its delays, and UpdateData then runs from that thread.
                    Task.Run(() =>
                    {
                        UpdateData();
                    });
                });
        }




        /// <summary>
        /// Starts or stops the tapped row through ControlValveHelper.ProgramStart, updates the
        /// recorded start times in DataRXHelper.devStartRun, and then triggers a refresh.
        /// </summary>
        private void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            // The sender is the status layout of a cell; the code expects the third Parent up to
            // be the ViewCell, whose BindingContext is the tapped AddDangeValue.
            var binding = ((ViewCell)(sender as View).Parent.Parent.Parent).BindingContext;
            // The row is looked up again by TreeKey so that the entry in device.AddDangeValues is
            // the one changed; Find returns the first match.
            var args = device.AddDangeValues.Find(m => m.TreeKey == (binding as AddDangeValue).TreeKey);
          
            // The parent row is the entry whose TreeKey equals the tapped row's ParentKey; its
            // BStatus is flipped when ProgramStart reports Item2.
            AddDangeValue first = device.AddDangeValues.Find(p => p.TreeKey == (binding as AddDangeValue).ParentKey);
            // Serializing and deserializing builds a separate AddDangeDevice for ProgramStart,
            // while the live device is changed only by the lines below.
            var newdevice = XHClient.Model.JSON.DeSerialize<AddDangeDevice>(XHClient.Model.JSON.Serialize(device));
            // FlagProgStart was set by the last UpdateUi to whether any row had BStatus true, so
            // this row is started only while nothing runs; otherwise the stop path is taken.
            if (!device.FlagProgStart)
            {
                // A last argument of 1 asks for a start. Item1 of the result marks this row as
                // running and Item2 flips the parent row's status.
                var ss = ControlValveHelper.ProgramStart(newdevice, args, 1);
                if (ss.Item1)
                {
                    args.BStatus = true;

                    // The start time is stored per key from GetKey; removing before adding
                    // replaces an earlier time for the same key instead of adding a second entry.
                    var key = DataRXHelper.GetKey(device, args);
                    DataRXHelper.devStartRun.Remove(key);
                    DataRXHelper.devStartRun.Add(key, DateTime.Now);
                }

                if (ss.Item2)
                {
                    first.BStatus = !first.BStatus;
                }
            }
            else
            {
                // A row marked running had its start time recorded when it was started, so that
                // entry is dropped here.
                if (args.BStatus)
                {
                    var key = DataRXHelper.GetKey(device, args);
                    DataRXHelper.devStartRun.Remove(key);
                }
                // The stop request passes 0 as the last argument; its result is ignored, and this
                // path does not change the row's BStatus.
                ControlValveHelper.ProgramStart(newdevice, args, 0);
            }
            // UpdateData is async void and is not awaited, so the tap handler returns before the
            // wait and the refresh run.
            UpdateData();

        }

        /// <summary>
        /// Counts, after a delay, the plain rows that matter for the device's trigger mode, runs
        /// the trigger update when the count allows it, and always finishes with UpdateUi.
        /// </summary>
        private async void UpdateData()
        {
            // Rows are read only after one second, so states changed within that time are counted.
            await Task.Delay(1000);
            var kkps = device.AddDangeValues;
            var count = 0;
            if (device.StrTriggerModel == "任意开启")
            {
                // With "任意开启", count is the plain rows (IsProgram false, Item 0) that are running
                // or whose IsGroup equals the device's; for 5 plain rows of which 2 match, count
                // is 2.
                count = kkps.FindAll(m => m.IsProgram == false && m.Item == 0 && (m.BStatus == true || m.IsGroup == device.IsGroup)).Count;
            }
            if (device.StrTriggerModel == "全部开启")
            {
                // With "全部开启", count is the plain rows that don't match: the same 5 rows with 2
                // matching give 5 − 2 = 3. With any other mode string count stays 0.
                count = kkps.FindAll(m => m.IsProgram == false && m.Item == 0).Count - kkps.FindAll(m => m.IsProgram == false && m.Item == 0 && (m.BStatus == true || m.IsGroup == device.IsGroup)).Count;
            }

            // A ProgType of 0 with count 0, which includes an unmatched mode string, sets the
            // Perform_action text, waits two more seconds and calls UpdateTriggerStatus over all
            // rows.
            if (device.ProgType == 0 && count == 0)
            {
                AllExecStatus = AgriIot.Resources.lang.Perform_action;
                await Task.Delay(2000);
                UpdateTriggerStatus(device.AddDangeValues, device, false, 1);
            }
            // UpdateUi runs on every call, whether or not the trigger path ran.
            UpdateUi();
        }

        /// <summary>
        /// Aligns the fixed program rows with the device type, recomputes FlagProgStart and rebinds
        /// the list with a newly built cell template.
        /// </summary>
        private void UpdateUi()
        {
            if (device.DevAllType == DevAllType.Normal)
            {
                // Normal devices get one start-time program row (Item 8) and one cycle-interval
                // row (Item 9) under ParentKey "1-1"; each is added only when missing, so repeated
                // calls don't duplicate them.
                if (!device.AddDangeValues.Exists(m => m.Item == 8 && m.IsProgram == true))
                {
                    // ID is GetUTCTimeStamp_V8 plus a random offset from 0 to 99999, since Next
                    // excludes its upper bound.
                    device.AddDangeValues.Add(new AddDangeValue()
                    {
                        ID = StaticHelper.GetUTCTimeStamp_V8()+StaticHelper.random.Next(0, 100000),
                        IsProgram = true,
                        Item = 8,
                        ParentKey = "1-1",
                        Name = "开始时间 " 
                    });
                }

                // Unlike the Item 8 check, this matches an Item 9 row whatever its IsProgram flag.
                if (!device.AddDangeValues.Exists(m => m.Item == 9))
                {
                    // Inside this Normal branch the type test is always true, so the new row's
                    // Cycle is 60.
                    device.AddDangeValues.Add(new AddDangeValue()
                    {
                        ID = StaticHelper.GetUTCTimeStamp_V8() + StaticHelper.random.Next(0, 100000),
                        IsProgram = true,
                        Item = 9,
                        ParentKey = "1-1",
                        Cycle = device.DevAllType != DevAllType.GPV ? 60 : 10,
                        Name = AgriIot.Resources.lang.Cycle_interval
                    });
                }

            }
            // GPV devices carry no cycle-interval row; Remove with Find drops only the first Item
            // 9 row found.
            if (device.DevAllType == DevAllType.GPV)
            {
                if (device.AddDangeValues.Exists(m => m.Item == 9))
                {
                    device.AddDangeValues.Remove(device.AddDangeValues.Find(m => m.Item == 9));
                }
            }
            // True when any row, program rows included, has BStatus true; CheckBoxView_Tapped uses
            // it to choose between start and stop.
            device.FlagProgStart = device.AddDangeValues.Exists(m => m.BStatus == true);
            // The template is rebuilt on each call: each cell is a white two-column Grid with the
            // name and status on a 50-unit first row and the detail block on a 230-unit second
            // row.
            LoadDataTemplate = new DataTemplate(() =>
                  {
                      RowDefinition name = new RowDefinition { Height = 50 };
                      RowDefinition startTimRow = new RowDefinition { Height = 230 };
                      ColumnDefinition name1Col = new ColumnDefinition { Width = GridLength.Star };
                      ColumnDefinition name2Col = new ColumnDefinition { Width = GridLength.Star };
                      ViewCell viewCell = new ViewCell();

                      Label nameLabel = new Label
                      {
                          FontSize = 14,
                          VerticalOptions = LayoutOptions.Center,
                          Padding = new Thickness(10, 0, 0, 0),
                          TextColor = Color.Black
                      };
                      nameLabel.SetBinding(Label.TextProperty, "Name");
                      Grid.SetRow(nameLabel, 0);
                      Grid.SetColumn(nameLabel, 0);

                      // The CheckBox is disabled and only shows BStatus and StatusColor; the user
                      // acts through the tap recognizer on the surrounding status layout instead.
                      CheckBox check_box = new CheckBox
                      {
                          Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1d,
                          IsEnabled = false
                      };
                      check_box.SetBinding(CheckBox.ColorProperty, "StatusColor");
                      check_box.SetBinding(CheckBox.IsCheckedProperty, "BStatus");

                      Label execStatusLabel = new Label
                      {
                          FontSize = 14,
                          VerticalOptions = LayoutOptions.Center,
                          HorizontalOptions = LayoutOptions.StartAndExpand,
                          FontAttributes = FontAttributes.Bold
                      };
                      execStatusLabel.SetBinding(Label.TextProperty, "StrExecStatus");
                      execStatusLabel.SetBinding(Label.TextColorProperty, "StatusColor");

                      // Every cell hooks the same page method, so a tap on any row's status area
                      // reaches CheckBoxView_Tapped with that layout as the sender.
                      TapGestureRecognizer tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                      tapGesture.Tapped += CheckBoxView_Tapped;

                      StackLayout statusLayout = new StackLayout
                      {
                          Orientation = StackOrientation.Horizontal,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          Padding = new Thickness(0, 0, 10, 0),
                          Children = { check_box, execStatusLabel },
                          GestureRecognizers = { tapGesture }
                      };
                      Grid.SetRow(statusLayout, 0);
                      Grid.SetColumn(statusLayout, 1);

                      Label triggerModelLabel = new Label
                      {
                          FontSize = 14,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions = LayoutOptions.Center
                      };
                      triggerModelLabel.SetBinding(Label.TextProperty, "StrTriggerModel");

                      // Start date and start time are two bound spans joined by a space in one
                      // label.
                      Span startDateSpan = new Span { TextColor = Color.Gray };
                      startDateSpan.SetBinding(Span.TextProperty, "StartDate");
                      Span startTimeSpan = new Span { TextColor = Color.Gray };
                      startTimeSpan.SetBinding(Span.TextProperty, "StrStartTime");
                      Label startTimeLabel = new Label
                      {
                          FontSize = 14,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions = LayoutOptions.Center,
                          FormattedText = new FormattedString
                          {
                              Spans =
                              {
                                  startDateSpan,
                                  new Span { Text = " " },
                                  startTimeSpan
                              }
                          }
                      };
                      Grid.SetRow(startTimeLabel, 2);

                      Label maxValveLabel = new Label
                      {
                          FontSize = 14,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions = LayoutOptions.Center
                      };
                      maxValveLabel.SetBinding(Label.TextProperty, "MaxV");

                      Label cycleCountLabel = new Label
                      {
                          FontSize = 14,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions = LayoutOptions.Center
                      };
                      cycleCountLabel.SetBinding(Label.TextProperty, "CycleCount");

                      Label cycleIntervalTitle = new Label
                      {
                          Text = "循环间隔",
                          FontSize = 14,
                          VerticalOptions = LayoutOptions.Center
                      };
                      Grid.SetColumn(cycleIntervalTitle, 0);

                      // The bound cycle interval sits in the middle column, with the fixed unit
                      // label in the Auto-width third column of its grid.
                      Label cycleIntervalLabel = new Label
                      {
                          HorizontalTextAlignment = TextAlignment.End,
                          FontSize = 14,
                          VerticalOptions = LayoutOptions.Center
                      };
                      cycleIntervalLabel.SetBinding(Label.TextProperty, "CycleInterval");
                      Grid.SetColumn(cycleIntervalLabel, 1);

                      Label minuteLabel = new Label
                      {
                          Text = "分钟",
                          HorizontalTextAlignment = TextAlignment.End,
                          FontSize = 14,
                          VerticalOptions = LayoutOptions.Center,
                          Padding = new Thickness(10, 0, 0, 0)
                      };
                      Grid.SetColumn(minuteLabel, 2);

                      Label allExecStatusLabel = new Label
                      {
                          FontSize = 14,
                          HorizontalOptions = LayoutOptions.EndAndExpand,
                          VerticalOptions = LayoutOptions.Center
                      };
                      allExecStatusLabel.SetBinding(Label.TextProperty, "AllExecStatus");

                      // The detail block is a one-unit divider followed by six 40-unit rows that
                      // show StrTriggerModel, StartDate with StrStartTime, MaxV, CycleCount,
                      // CycleInterval and AllExecStatus from the cell's binding context.
                      StackLayout slFold = new StackLayout
                      {
                          Spacing = 0,
                          Children =
                          {
                              new StackLayout{HeightRequest=1,Margin=new Thickness(10,0,0,0),BackgroundColor=Color.FromRgba(234,235,235,255)},

                              new StackLayout
                              {
                                  Orientation=StackOrientation.Horizontal,
                                  Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  Children =
                                  {
                                      new Label{Text="开启条件",
                                          FontSize=14,
                                          VerticalOptions=LayoutOptions.Center
                                      },
                                      triggerModelLabel
                                  }
                              },
                              new StackLayout{Orientation=StackOrientation.Horizontal,
                                  Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  Children =
                                  {
                                      new Label{
                                          Text="开始时间",
                                          FontSize=14,
                                          VerticalOptions=LayoutOptions.Center
                                      },
                                      startTimeLabel
                                  }
                              },
                              new StackLayout{Orientation=StackOrientation.Horizontal,
                                  Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  Children =
                                  {
                                      new Label{
                                          Text="最大开阀数",
                                          FontSize=14,
                                          VerticalOptions=LayoutOptions.Center
                                      },
                                      maxValveLabel
                                  }
                              },
                              new StackLayout{Orientation=StackOrientation.Horizontal,
                                  Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  Children =
                                  {
                                      new Label{Text ="循环次数",
                                          FontSize=14,
                                          VerticalOptions=LayoutOptions.Center
                                      },
                                      cycleCountLabel
                                  }
                              },
                              new Grid{Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  ColumnDefinitions=
                                  {
                                      new ColumnDefinition { Width = GridLength.Star },
                                      new ColumnDefinition { Width = GridLength.Star },
                                      new ColumnDefinition { Width = GridLength.Auto }
                                  },
                                  Children=
                                  {
                                      cycleIntervalTitle,
                                      cycleIntervalLabel,
                                      minuteLabel
                                  }
                              },
                              new StackLayout{Orientation=StackOrientation.Horizontal,
                                  Padding = new Thickness(10, 0, 10, 0),
                                  HeightRequest = 40,
                                  Children =
                                  {
                                      new Label{Text ="程序状态",
                                          FontSize=14,
                                          VerticalOptions=LayoutOptions.Center},
                                      allExecStatusLabel
                                  }
                              },
                          }
                      };
                      // Row 1 spanning both columns puts the detail block below the name and
                      // status row.
                      Grid.SetRow(slFold, 1);
                      Grid.SetColumn(slFold, 0);
                      Grid.SetColumnSpan(slFold, 2);

                      Grid LoadDataTemplatecontent = new Grid()
                      {
                          Margin = new Thickness(0, 0, 0, 8),
                          BackgroundColor = Color.White,
                          RowSpacing = 0,
                          RowDefinitions = { name, startTimRow },
                          ColumnDefinitions = { name1Col, name2Col },
                          Children =
                          {
                              nameLabel,
                              statusLayout,
                              slFold
                          }
                      };
                      // Each cell gets its own name scope with check_box and slFold registered,
                      // and StyleId is set to the same names, so they can be found within that
                      // cell.
                      INameScope childNameScope = new NameScope();
                      NameScope.SetNameScope(viewCell, childNameScope);
                      childNameScope.RegisterName("check_box", check_box);
                      check_box.StyleId = "check_box";
                      childNameScope.RegisterName("slFold", slFold);
                      slFold.StyleId = "slFold";

                      viewCell.View = LoadDataTemplatecontent;
                      return viewCell;

                  });
            // BindCollection ties device.AddDangeValues to DisplayValueView with the new template,
            // and CreateBindableObjectFunc casts each item to AddDangeValue.
            CollectionServe.BindCollection(device.AddDangeValues, BindableObject: DisplayValueView, CreateBindableObjectFunc: p => (AddDangeValue)p, DataTemplate: LoadDataTemplate);
        }
    }
}
