/*
 * Builds and drives a page that lists the timer entries of the selected device and lets the user
 * enable, edit and save them. DataBinding reads the device's value dictionary and picks the week
 * or all-day list by the rdoSwitch index. It wraps each entry in a TimingSetting and switches
 * between the empty-state mask and the list container; OnAppearing, pull-to-refresh and the return
 * from TimeFormatPage all go through it. Add and edit push a TimeFormatPage for the selected row,
 * and saving sends one command per changed entry. Toggling a row's check box sends an enable or
 * disable command, and per-device preference flags choose the transport.
 */
using System;
using System.Linq;
using AgriIot.ApiServices;
using AgriIot.Common.Base;
using AgriIot.Common.Config;
using AgriIot.Entity;
using AgriIot.Enums;
using AgriIot.Extensions;
using AgriIot.Helper;
using AgriIot.Messages.IotDevice;
using AgriIot.Pages.System.MessageBox;
using AgriIot.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TimePicker = AgriIot.Controls.TimePicker;

namespace AgriIot.Pages.System.Timing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingEditPage: ContentPage
    {
        /// <summary>
        /// Set by DataBinding from listView.ItemsSource through an ElementCollection cast;
        /// AddButton checks its count against the six-entry limit and SaveButton walks it.
        /// </summary>
        ElementCollection _items; 
        public TimingEditPage()
        {
            // The template is assigned after InitializeComponent because listView only exists once
            // the XAML has loaded.
            InitializeComponent();
            listView.ItemTemplate = CreateTimingItemTemplate();
        }

        /// <summary>
        /// Each row is a two-row, three-column grid: a 40-unit check box spanning both rows, device
        /// name above device code in the middle, and the entry name spanning both rows on the
        /// right. The labels bind by name to DeviceName, DeviceCode and Name on the row's item.
        /// </summary>
        DataTemplate CreateTimingItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                // Every row's check box uses the same handler, and that handler chooses its
                // command from rdoSwitch and the new checked value, not from the row's item.
                var chkState = new Xamarin.Forms.CheckBox
                {
                    IsChecked = false,
                    Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1,
                    Color = Color.FromRgb(50, 172, 56)
                };
                Grid.SetRow(chkState, 0);
                Grid.SetColumn(chkState, 0);
                Grid.SetRowSpan(chkState, 2);
                chkState.CheckedChanged += Point_CheckBox_CheckedChanged;
                grid.Children.Add(chkState);

                var lblDeviceName = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblDeviceName.SetBinding(Label.TextProperty, "DeviceName");
                Grid.SetRow(lblDeviceName, 0);
                Grid.SetColumn(lblDeviceName, 1);
                grid.Children.Add(lblDeviceName);

                var lblDeviceCode = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblDeviceCode.SetBinding(Label.TextProperty, "DeviceCode");
                Grid.SetRow(lblDeviceCode, 1);
                Grid.SetColumn(lblDeviceCode, 1);
                grid.Children.Add(lblDeviceCode);

                var lblName = new Label
                {
                    FontSize = 14,
                    TextColor = Color.Black,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblName.SetBinding(Label.TextProperty, "Name");
                Grid.SetRow(lblName, 0);
                Grid.SetColumn(lblName, 2);
                Grid.SetRowSpan(lblName, 2);
                grid.Children.Add(lblName);

                return new ViewCell { View = grid };
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The back button uses Nav.BackBtnHandler, so leaving goes through the shared
            // navigation helper.
            Nav.TitleSetting(Language.Setting, R.CommonArrowLeftIconPr, Nav.BackBtnHandler);
            // IsRefreshing also gates Point_CheckBox_CheckedChanged, which does nothing while it
            // is true.
            refreshView.IsRefreshing = false;
            DataBinding();

            // On return from TimeFormatPage the list is rebound a second time from a null source
            // so edited values show, and the saved SelectedIndex is put back afterwards.
            switch (Nav.PreviousPage)
            {
                case TimeFormatPage timeFormatPage:
                {
                    var i = listView.SelectedIndex;
                    listView.ItemsSource = null;
                    DataBinding();
                    listView.SelectedIndex = i;
                    break;
                }
            }
        }

        void DataBinding()
        {
            // Reads StateHelper.SelectedDevice, so a device must already be selected before this
            // page binds.
            var dict = StateHelper.SelectedDevice.Device.ValueDict;

            // Index 0 reads key "w" and index 1 reads key "c"; any other index leaves ItemsSource
            // as it was, and a missing key clears the list.
            switch (rdoSwitch.CheckedIndex)
            {
                case 0:  // 周定时
                    if (dict.ContainsKey("w"))
                    {
                        // Each JSON array element becomes a DeviceValue and is wrapped in a
                        // TimingSetting, whose DeviceValue is later handed to the editor and whose
                        // times are compared when saving.
                        var weekTimers =
                            Utils.ArrayToList<ExIotDevice.DeviceValue>((dict["w"] as Newtonsoft.Json.Linq.JArray));

                        var timingSettings = weekTimers.Select(dv => new TimingSetting(dv)).ToList();

                        listView.ItemsSource = timingSettings;
                    }
                    else
                    {
                        listView.ItemsSource = null;
                    }
                    break;
                case 1:  // 全天定时
                    if (dict.ContainsKey("c"))
                    {
                        var cycles =
                            Utils.ArrayToList<ExIotDevice.DeviceValue>((dict["c"] as Newtonsoft.Json.Linq.JArray));

                        var timingSettings = cycles.Select(dv => new TimingSetting(dv)).ToList();

                        listView.ItemsSource = timingSettings;
                    }
                    else
                    {
                        listView.ItemsSource = null;
                    }
                    break;
            }

            // The as-cast yields null when ItemsSource is not an ElementCollection, and in that
            // case the empty-state branch below runs.
            _items = listView.ItemsSource as ElementCollection;

            // With at least one entry the delete button is hidden and the list shown; with null or
            // zero entries the mask replaces the container.
            if (_items != null && _items.Count > 0)
            {
                DeleteButtonVisible(false);
                brdMask.IsVisible = false;
                brdContainer.IsVisible = true;
            }
            else
            {
                brdMask.IsVisible = true;
                brdContainer.IsVisible = false;
            }
        }

        private async void PullToRefresh(object sender, EventArgs e)
        {
            App.Busy();
            // Logs in again through Iot.StartMicroLogin and rebinds only when it reports success;
            // the busy state and spinner are reset whether or not it succeeds.
            var isSuccess = await Iot.StartMicroLogin();

            if (isSuccess)
            {
                DataBinding();
            }
            App.NotBusy();
            refreshView.IsRefreshing = false;
        }

        private void AddButton(object sender, EventArgs e)
        {
            // Six is the cap: at six or more entries a message asks the user to delete one, and OK
            // turns on the remove button and closes the box instead of opening the editor.
            if (_items != null && _items.Count >= 6)
            {
                MessageBoxControl.Instance.Show(this, MessageBoxControl.MessageType.Message, MessageBoxControl.MessageButton.OK, Language.RequireDeleteTimerSetting, null, (sender1, e1) =>
                    {
                        if (e1.Result == MessageBoxResultType.OK)
                        {
                            RemoveButtonVisible(true);
                            MessageBoxControl.Instance.Close();
                        }
                    });
                return;
            }

            // With nothing selected, the first row is chosen so SelectedItem has a value for the
            // TimingSetting cast below.
            if (listView is ListView l && l.SelectedIndex == -1)
            {
                l.SelectedIndex = 0;
            }

            // Index 0 of rdoSwitch opens the editor in Week mode and any other index in Daily
            // mode, passing the selected entry's DeviceValue.
            Nav.Push(new TimeFormatPage((rdoSwitch.CheckedIndex == 0) ? TimeFormatPage.EditType.Week : TimeFormatPage.EditType.Daily, ((TimingSetting)listView.SelectedItem).DeviceValue));
        }

        //移除
        private void RemoveButton(object sender, EventArgs e)
        {
            // Returns the page to the week tab with the first row selected and hides the remove
            // button that AddButton's limit message turned on.
            if (listView is ListView l && l.SelectedIndex == -1)
            {
                l.SelectedIndex = 0;
            }
            rdoSwitch.CheckedIndex = 0;
            listView.SelectedIndex = 0;
            RemoveButtonVisible(false);
        }

        private async void SaveButton(object sender, EventArgs e)
        {
            App.Busy();

            // Entries are sent one at a time, in list order, each awaited before the next.
            foreach (var item in _items)
            {
                // Entries whose start and end, after the int cast, equal the stored old values are
                // skipped; for example TS 480 with OldTimeStart 480 and TE 600 with OldTimeEnd 600
                // sends nothing.
                var ns = item as TimingSetting;

                //如果值都没有改变，则跳过
                if ((int)ns.TS == ns.OldTimeStart && (int)ns.TE == ns.OldTimeEnd)
                    continue;

                // The Fun_ preference, keyed by device Id, selects the path: when it is false a
                // TimerCmd built from the entry's own TimerType, code and times is sent through
                // WebClient.Send.
                if (!Preference.GetBool(string.Concat("Fun_", StateHelper.SelectedDevice.Id)))
                {
                    switch (ns.TimerType)
                    {
                        case ExIotDevice.TimerType.CycleTimer:
                            var r1 = await WebClient.Send(ExIotDevice.TimerCmd(ExIotDevice.TimerType.CycleTimer, ns.TimerCode, (int)ns.TS, (int)ns.TE));
                            break;
                        case ExIotDevice.TimerType.WeekTimer:
                            var r2 = await WebClient.Send(ExIotDevice.TimerCmd(ExIotDevice.TimerType.WeekTimer, ns.TimerCode, (int)ns.TS, (int)ns.TE));
                            break;
                    }
                }
                else
                {
                    // When Fun_ is true both cases make the same ControlSuperDevice call with
                    // target "all", a name chosen by rdoSwitch rather than by TimerType, and
                    // "code:start-end"; code 2 with times 480 and 600 gives "2:480-600".
                    switch (ns.TimerType)
                    {
                        case ExIotDevice.TimerType.CycleTimer:
                            Result<string> pResult = await ExecuteHelper.Iot.ControlSuperDevice("all", (rdoSwitch.CheckedIndex == 0) ? "WTimer" : "CycleTimer", $"{ns.TimerCode}:{(int)ns.TS}-{(int)ns.TE}");
                            break;
                        case ExIotDevice.TimerType.WeekTimer:
                            Result<string> dResult = await ExecuteHelper.Iot.ControlSuperDevice("all", (rdoSwitch.CheckedIndex == 0) ? "WTimer" : "CycleTimer", $"{ns.TimerCode}:{(int)ns.TS}-{(int)ns.TE}");
                            break;
                    }
                }
            }

            // Busy is cleared only after every changed entry has been sent.
            App.NotBusy();
        }

        //编辑时间
        private void Edit_TimeEdit_Propertyright(object sender, EventArgs e)
        {
            // Same navigation as the end of AddButton, but without the six-entry check.
            if (listView is ListView l && l.SelectedIndex == -1)
            {
                l.SelectedIndex = 0;
            }
            Nav.Push(new TimeFormatPage((rdoSwitch.CheckedIndex == 0) ? TimeFormatPage.EditType.Week : TimeFormatPage.EditType.Daily, ((TimingSetting)listView.SelectedItem).DeviceValue));
        }


        //定时启用
        private async void Point_CheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // e.Value picks enable or disable and rdoSwitch picks the name, WTimer for index 0 and
            // CycleTimer for index 1, giving four branches with the same transport choice.
            if (!refreshView.IsRefreshing)
            {
                // Looks up an element registered under the name chkState and returns before any
                // command is sent when none is found.
                var cb = this.FindByName<Xamarin.Forms.CheckBox>("chkState");

                if (cb == null) return;

                DependencyService.Get<IToast>().ShortAlert("Toast");
                
                // Busy is set here and cleared at the end of the guarded block, so both stay
                // inside the refresh check.
                App.Busy();
                
                switch (e.Value)
                {
                    case true:
                        switch (rdoSwitch.CheckedIndex)
                        {
                            case 0: // 周定时启用

                                // Way_ true sends SetFun; otherwise a Type_ value of "Line" sends
                                // the plain CoAP text "name=1" or "name=0", and any other type
                                // sends DebugSetFun. Each call targets the device's IP_
                                // preference, or an empty string when none is stored.
                                if (Preference.GetBool(string.Concat("Way_", StateHelper.SelectedDevice.Id)))
                                {
                                    await WebClient.Send(ExIotDevice.SetFun("WTimer",true) ,
                                            Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                }
                                else
                                {
                                    if (Preference.Get(string.Concat("Type_", StateHelper.SelectedDevice.Id)) == "Line")
                                    {
                                        _ = await WebClient.CoapSend("WTimer=1",
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                    else
                                    {
                                        _ = await WebClient.Send(ExIotDevice.DebugSetFun("WTimer", true),
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                }

                                break;

                            case 1: // 全天定时启用
                                if (Preference.GetBool(string.Concat("Way_", StateHelper.SelectedDevice.Id)))
                                {
                                    _ = await WebClient.Send(ExIotDevice.SetFun("CycleTimer",true) ,
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                }
                                else
                                {
                                    if (Preference.Get(string.Concat("Type_", StateHelper.SelectedDevice.Id)) == "Line")
                                    {
                                        _ = await WebClient.CoapSend("CycleTimer=1",
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                    else
                                    {
                                        _ = await WebClient.Send(ExIotDevice.DebugSetFun("CycleTimer",true) ,
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                }

                                break;
                        }
                        break;

                    // Mirrors the enable branch with false flags and "=0" CoAP text, using the
                    // same Way_, Type_ and IP_ preferences.
                    case false:
                        switch (rdoSwitch.CheckedIndex)
                        {
                            case 0: // 周定时禁用
                                if (Preference.GetBool(string.Concat("Way_", StateHelper.SelectedDevice.Id)))
                                {
                                    _ = await WebClient.Send(ExIotDevice.SetFun("WTimer", false),
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                }
                                else
                                {
                                    if (Preference.Get(string.Concat("Type_", StateHelper.SelectedDevice.Id)) == "Line")
                                    {
                                        _ = await WebClient.CoapSend("WTimer=0" ,
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                    else
                                    {
                                        _ = await WebClient.Send(ExIotDevice.DebugSetFun("WTimer",false),
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                }

                                break;

                            case 1: // 全天定时禁用
                                if (Preference.GetBool(string.Concat("Way_", StateHelper.SelectedDevice.Id)))
                                {
                                    _ = await WebClient.Send(ExIotDevice.SetFun("CycleTimer", false) ,
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                }
                                else
                                {
                                    if (Preference.Get(string.Concat("Type_", StateHelper.SelectedDevice.Id)) == "Line")
                                    {
                                        _ = await WebClient.CoapSend("CycleTimer=0",
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                    else
                                    {
                                        _ = await WebClient.Send(ExIotDevice.DebugSetFun("CycleTimer", false),
                                                    Preference.Get(string.Concat("IP_", StateHelper.SelectedDevice.Id))??"");
                                    }
                                }

                                break;
                        }
                        break;
                }
                App.NotBusy();
            }
        }
    }
}
