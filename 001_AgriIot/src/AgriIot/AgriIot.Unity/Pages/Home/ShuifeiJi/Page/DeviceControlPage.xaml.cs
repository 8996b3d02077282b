/*
 * Builds the device-control page for a controller model: the parameterized constructor turns each
 * entry of the model's ObjectList into a MyGridViewModel, fills its status text, images and colors
 * from the model's power, voltage, signal and protection fields, and adds it to DevImage. A list
 * with exactly one entry and a longer list take separate branches, which set different fields and
 * apply slightly different voltage rules. After the list is built, the first 12 characters of the
 * joined device Ids pick one item, whose first-channel values are copied into its second- and
 * third-channel properties. The page fields and the passed program view model then receive the
 * model's remaining settings. DeviceItemTemplate builds the list row in code; its bindings read
 * the MyGridViewModel properties set here, and its tap areas forward to the page's switch
 * handlers.
 */
using AgriIot.Pages.Home.ShuifeiJi.Model;
using AgriIot.Pages.Home.ShuifeiJi.ViewModel;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Used without a device model: binds the page to a new MyTempSensorHumiditySoilViewModel
        /// and builds no device list.
        /// </summary>
        public DeviceControlPage()
        {
            InitializeComponent();
            MyTempSensorHumiditySoilViewModel vm = new MyTempSensorHumiditySoilViewModel();
            this.BindingContext = vm;
        } 
        /// <summary>
        /// Every device's Id, joined in ObjectList order; its first 12 characters later choose the
        /// item that gets the channel copy.
        /// </summary>
        string gridClickess = "";
        /// <summary>
        /// True only when ObjectList has exactly one entry; it selects the single-device branch of
        /// the constructor.
        /// </summary>
        bool listBol = false;
        /// <summary>
        /// Ends as 2 when an item matches the 12-character key and as 1 otherwise, because each
        /// non-matching item checked sets it back to 1.
        /// </summary>
        int gridClickessCount = 1;
        int listCount = 0;
        /// <summary>
        /// ObjectList[0] is read before any branch, so the list must hold at least one entry;
        /// programViewModel is filled in place by this constructor.
        /// </summary>
        public DeviceControlPage(ShuifeiJiModel shuifeiJiModel,MyProgramInformationViewModel programViewModel) 
        {
            InitializeComponent();
            listCount = shuifeiJiModel.ObjectList.Count;
            if (listCount == 1)
            {
                listBol = true;
            }
            // A missing program name is replaced by the value of Tool.Time5().
            if (shuifeiJiModel.ProgramName == null)
            {
                programViewModel.name = Tool.Time5();
            }
            else {
                programViewModel.name = shuifeiJiModel.ProgramName;
            }
            // A null VoltageSensor flag becomes false here, so programViewModel receives true or
            // false at this point.
            if (shuifeiJiModel.VoltageSensor != null)
            {
                programViewModel.VoltageSensor = shuifeiJiModel.VoltageSensor;
            }
            else {
                programViewModel.VoltageSensor = false;
            }
            // An OpenTime of 0 is treated as no stored start hour and the current hour is used
            // instead, e.g. OpenTime 0 at 14:20 gives hour_start 14.
            if (shuifeiJiModel.ObjectList[0].OpenTime == 0)
            {
                programViewModel.hour_start = DateTime.Now.Hour;
            }
            else
            {
                programViewModel.hour_start = shuifeiJiModel.ObjectList[0].OpenTime;
            }
            // Single-device branch: fills one view model from ObjectList[0]; unlike the loop below
            // it sets register1, register2 and PowerTwoTitule, but no door, timing, air-volume or
            // protection fields.
            if (listBol)
            {
                listCount = shuifeiJiModel.ObjectList.Count;

                MyGridViewModel vm = new MyGridViewModel();
                MyGridModel obj = shuifeiJiModel.ObjectList[0];
                vm.ID = obj.ID;
                vm.PointName = obj.PointName;
                vm.Switching1 = obj.Switching;
                vm.IsOnline = true;
                // Both registers receive obj.Rn.
                vm.register1 = obj.Rn;
                vm.register2 = obj.Rn;
                vm.IsSwitch = true;
                gridClickess += obj.Id;
                // BooleanValue mirrors Switching1 and is bound to the first Switch's IsToggled in
                // DeviceItemTemplate.
                if (vm.IsOnline == true)
                {
                    if (vm.Switching1 == true)
                    {
                        vm.BooleanValue = true;
                    }
                    else
                    {
                        vm.BooleanValue = false;
                    }
                }
                else
                {
                    vm.IsSwitch = false;
                }
                // ControlType 0 gives ManualOverride false; any other value sets it true.
                if (shuifeiJiModel.ObjectList[0].ControlType == 0)
                {
                    vm.ManualOverride = false;
                }
                else
                {
                    vm.ManualOverride = true;
                }
                // Every status panel starts gray with the "默认" title and a *None image; the checks
                // below replace these defaults only when the model supplies a state.
                vm.PowerTitle = "默认";
                vm.PowerImage = "PowerNone.png";
                vm.ColorTitle = Color.Gray;

                vm.VoltageColorTitle = Color.Gray;
                vm.VoltageTitle = "默认";
                vm.VoltageImage = "WarnNone.png";
                vm.VoltageSensorDate = "#E1E5E6";//查看相序

                vm.VoltageColorSorts = Color.Gray;
                vm.VoltageTitleSorts = "默认";
                vm.VoltageImageSorts = "PowerNone.png";

                vm.VoltageColorDevStatus = Color.Gray;
                vm.VoltageTitleDevStatus = "默认";
                vm.VoltageImageDevStatus = "PowerNone.png";

                vm.VoltageColorDevFault = Color.Gray;
                vm.VoltageTitleDevFault = "默认";
                vm.VoltageImageDevFault = "PowerNone.png";
                vm.SignalTitle = "默认";
                vm.SignalImage = "SignalNone.png";
                vm.ColorSignal = Color.Gray;
                vm.Voltage = false;
                // Voltage marks whether the voltage panels apply; with the sensor enabled the
                // panels are reset to the same gray defaults before the state checks run.
                if (shuifeiJiModel.VoltageSensor == true)
                {
                    vm.Voltage = true;
                    vm.ColorTitle = Color.Gray;
                    vm.VoltageColorTitle = Color.Gray;
                    vm.VoltageTitle = "默认";
                    vm.VoltageImage = "WarnNone.png";
                    vm.VoltageSensorDate = "#E1E5E6";//查看相序

                    vm.VoltageColorSorts = Color.Gray;
                    vm.VoltageTitleSorts = "默认";
                    vm.VoltageImageSorts = "PowerNone.png";

                    vm.VoltageColorDevStatus = Color.Gray;
                    vm.VoltageTitleDevStatus = "默认";
                    vm.VoltageImageDevStatus = "PowerNone.png";

                    vm.VoltageColorDevFault = Color.Gray;
                    vm.VoltageTitleDevFault = "默认";
                    vm.VoltageImageDevFault = "PowerNone.png";

                }
                else
                {
                    vm.Voltage = false;
                }
                // Maps the numeric communication mode to a display label, e.g. CommMode 7 gives
                // "LoRa"; a value outside 0 to 12 matches no case and leaves ComCode as it was.
                int number = Tool.ToInt(obj.CommMode);
                switch (number)
                {
                    case 0:
                        vm.ComCode = "485";
                        break;
                    case 1:
                        vm.ComCode = "485+电力载波";
                        break;
                    case 2:
                        vm.ComCode = "GPRS";
                        break;
                    case 3:
                        vm.ComCode = "NB-IoT";
                        break;
                    case 4:
                        vm.ComCode = "485+RF";
                        break;
                    case 5:
                        vm.ComCode = "RF";
                        break;
                    case 6:
                        vm.ComCode = "卫星";
                        break;
                    case 7:
                        vm.ComCode = "LoRa";
                        break;
                    case 8:
                        vm.ComCode = "工业485+电力载波";
                        break;
                    case 9:
                        vm.ComCode = "工业485";
                        break;
                    case 10:
                        vm.ComCode = "485+RF1";
                        break;
                    case 11:
                        vm.ComCode = "WiFi";
                        break;
                    case 12:
                        vm.ComCode = "CAT1";
                        break;
                }
                vm.PowerTwoTitule = ",一泵保护二泵(自动)";
                // Signal and Power come from the controller model, not from the device entry.
                vm.MendiangSignal = Tool.ToInt(shuifeiJiModel.Signal);
                vm.MendiangPower = Tool.ToInt(shuifeiJiModel.Power);
                vm.UpdateTime = "最后更新:" + obj.UpdateTime;
                // Any PowerTitle other than exactly "正常", null included, shows PowerWarning.png
                // with a red title; "正常" gives Power.png and #6FC537.
                if (shuifeiJiModel.PowerTitle != "正常")
                {
                    vm.PowerTitle = shuifeiJiModel.PowerTitle;
                    vm.PowerImage = "PowerWarning.png";
                    vm.ColorTitle = Color.Red;
                }
                else
                {
                    vm.PowerTitle = shuifeiJiModel.PowerTitle;
                    vm.PowerImage = "Power.png";
                    vm.ColorTitle = Color.FromHex("#6FC537");
                }
                // With the sensor enabled, a non-normal VoltageTitle sets IsSwitch false, which is
                // bound to the tap areas' IsEnabled in the template. It also overwrites the power
                // title with the voltage text in red with WarnErr.png, and shows the sort, status
                // and fault panels with the model's texts in #6FC537. With the sensor off nothing
                // in this branch changes.
                if (shuifeiJiModel.VoltageTitle != "正常")
                {
                    if (shuifeiJiModel.VoltageSensor == true)
                    {
                        vm.VoltageSensor = true;
                        vm.IsSwitch = false;
                        vm.PowerTitle = shuifeiJiModel.VoltageTitle;
                        vm.PowerImage = "WarnErr.png";
                        vm.ColorTitle = Color.Red;

                        vm.VoltageColorTitle = Color.FromHex("#6FC537");
                        vm.VoltageTitle = shuifeiJiModel.VoltageTitle;
                        vm.VoltageImage = "Warn.png";
                        vm.VoltageSensorDate = "#6FC537";//查看相序

                        vm.VoltageColorSorts = Color.FromHex("#6FC537");
                        vm.VoltageTitleSorts = shuifeiJiModel.VoltageTitleSorts;
                        vm.VoltageImageSorts = "Power.png";

                        vm.VoltageColorDevStatus = Color.FromHex("#6FC537");
                        vm.VoltageTitleDevStatus = shuifeiJiModel.DevStatus;
                        vm.VoltageImageDevStatus = "Power.png";

                        vm.VoltageColorDevFault = Color.FromHex("#6FC537");
                        vm.VoltageTitleDevFault = shuifeiJiModel.DevFaultTitle;
                        vm.VoltageImageDevFault = "Power.png";
                    }

                }
                else
                {
                    // Voltage normal and sensor on: the power panel shows the voltage text in
                    // #6FC537, then DevStatus and DevFault are checked in turn, each painting its
                    // own panel red for "缺相" or "电压不平衡".
                    if (shuifeiJiModel.VoltageSensor == true)
                    {
                        vm.VoltageSensor = true;
                        vm.IsSwitch = true;
                        vm.PowerTitle = shuifeiJiModel.VoltageTitle;
                        vm.PowerImage = "Power.png";
                        vm.ColorTitle = Color.FromHex("#6FC537");

                        // A DevStatus of "缺相" sets IsSwitch false, but the DevFault check below
                        // runs afterwards and sets IsSwitch again.
                        if (shuifeiJiModel.DevStatus == "缺相")
                        {
                            vm.IsSwitch = false;
                            vm.VoltageSensor = true;
                            vm.VoltageColorDevStatus = Color.Red;
                            vm.VoltageTitleDevStatus = "缺相";
                            vm.VoltageImageDevStatus = "PowerWarning.png";
                        }
                        else
                        {
                            if (shuifeiJiModel.VoltageSensor == true)
                            {
                                vm.VoltageSensor = true;
                                vm.IsSwitch = true;
                                vm.VoltageColorDevStatus = Color.FromHex("#6FC537");
                                vm.VoltageTitleDevStatus = shuifeiJiModel.DevStatus;
                                vm.VoltageImageDevStatus = "Power.png";
                            }
                        }
                        // Runs last, so its IsSwitch decides the result: DevStatus "缺相" with any
                        // other DevFault ends with IsSwitch true, while DevFault "电压不平衡" ends with
                        // it false whatever DevStatus holds.
                        if (shuifeiJiModel.DevFault == "电压不平衡")
                        {
                            vm.IsSwitch = false;
                            vm.VoltageSensor = true;
                            vm.VoltageColorDevFault = Color.Red;

                            vm.VoltageTitleDevFault = "电压不平衡";
                            vm.VoltageImageDevFault = "PowerWarning.png";

                        }
                        else
                        {
                            if (shuifeiJiModel.VoltageSensor == true)
                            {
                                vm.VoltageSensor = true;
                                vm.IsSwitch = true;
                                vm.VoltageColorDevFault = Color.FromHex("#6FC537");
                                vm.VoltageTitleDevFault = shuifeiJiModel.DevFaultTitle;

                                vm.VoltageImageDevFault = "Power.png";
                            }
                        }

                    }
                    else
                    {
                        vm.VoltageSensor = false;
                    }

                }
                // Only the exact text "无信号" shows the red signal warning; any other value, null
                // included, shows Signal.png in #6FC537.
                if (shuifeiJiModel.SignalTitle == "无信号")
                {
                    vm.SignalTitle = shuifeiJiModel.SignalTitle;
                    vm.SignalImage = "SignalWarning.png";
                    vm.ColorSignal = Color.Red;
                }
                else
                {
                    vm.SignalTitle = shuifeiJiModel.SignalTitle;
                    vm.SignalImage = "Signal.png";
                    vm.ColorSignal = Color.FromHex("#6FC537");
                }
                // Only this one item is added to DevImage in the single-device branch.
                DevImage.Add(vm);

            }
            else
            {
                // Multi-device branch: one view model per ObjectList entry, added in list order,
                // with door, timing, protection and air-volume fields that the single branch does
                // not set.
                for (int i = 0; i < shuifeiJiModel.ObjectList.Count; i++)
                {
                    MyGridModel obj = shuifeiJiModel.ObjectList[i];
                    MyGridViewModel vm = new MyGridViewModel();
                    // Ids are appended with no separator, so with 12-character Ids the first 12
                    // characters of gridClickess equal the first entry's Id.
                    gridClickess += obj.Id;
                    vm.ID = obj.ID;
                    vm.PointName = obj.PointName;
                    vm.Switching1 = obj.Switching;
                    vm.IsOnline = true;
                    vm.IsSwitch = true;
                    if (vm.IsOnline == true)
                    {
                        if (vm.Switching1 == true)
                        {
                            vm.BooleanValue = true;
                        }
                        else
                        {
                            vm.BooleanValue = false;
                        }
                    }
                    else
                    {
                        vm.IsSwitch = false;
                    }

                    vm.PowerTitle = "默认";
                    vm.PowerImage = "PowerNone.png";
                    vm.ColorTitle = Color.Gray;

                    vm.VoltageColorTitle = Color.Gray;
                    vm.VoltageTitle = "默认";
                    vm.VoltageImage = "WarnNone.png";
                    vm.VoltageSensorDate = "#E1E5E6";//查看相序

                    vm.VoltageColorSorts = Color.Gray;
                    vm.VoltageTitleSorts = "默认";
                    vm.VoltageImageSorts = "PowerNone.png";

                    vm.VoltageColorDevStatus = Color.Gray;
                    vm.VoltageTitleDevStatus = "默认";
                    vm.VoltageImageDevStatus = "PowerNone.png";

                    vm.VoltageColorDevFault = Color.Gray;
                    vm.VoltageTitleDevFault = "默认";
                    vm.VoltageImageDevFault = "PowerNone.png";

                    vm.SignalTitle = "默认";
                    vm.SignalImage = "SignalNone.png";
                    vm.ColorSignal = Color.Gray;
                    // Voltage starts true here but is then set from VoltageSensor, so the sensor
                    // flag alone decides it.
                    vm.Voltage = true;
                    if (shuifeiJiModel.VoltageSensor == true)
                    {
                        vm.Voltage = true;
                        vm.ColorTitle = Color.Gray;
                        vm.VoltageColorTitle = Color.Gray;
                        vm.VoltageTitle = "默认";
                        vm.VoltageImage = "WarnNone.png";
                        vm.VoltageSensorDate = "#E1E5E6";//查看相序

                        vm.VoltageColorSorts = Color.Gray;
                        vm.VoltageTitleSorts = "默认";
                        vm.VoltageImageSorts = "PowerNone.png";

                        vm.VoltageColorDevStatus = Color.Gray;
                        vm.VoltageTitleDevStatus = "默认";
                        vm.VoltageImageDevStatus = "PowerNone.png";

                        vm.VoltageColorDevFault = Color.Gray;
                        vm.VoltageTitleDevFault = "默认";
                        vm.VoltageImageDevFault = "PowerNone.png";

                    }
                    else
                    {
                        vm.Voltage = false;
                    }


                    // Door, timing and manual fields are reset for each item before the entry's
                    // values are applied, so no state carries over from the previous device.
                    vm.MendiangDesignatedTimeEnd = "";
                    vm.MendiangDesignatedTime = "";
                    vm.OutFall = false;
                    vm.OutFallSelect = false;
                    vm.ManualOverride = false;
                    vm.TimingControl = false;
                    vm.MendiangSignal = Tool.ToInt(shuifeiJiModel.Signal);
                    vm.MendiangPower = Tool.ToInt(shuifeiJiModel.Power);
                    // MendiangManualOverride is a page member and is cleared on each pass of the
                    // loop.
                    MendiangManualOverride = null;
                    vm.OpenTimeDescription = false;
                    vm.ProtectionTitle = "";
                    switch (Tool.ToInt(obj.CommMode))
                    {
                        case 0:
                            vm.ComCode = "485";
                            break;
                        case 1:
                            vm.ComCode = "485+电力载波";
                            break;
                        case 2:
                            vm.ComCode = "GPRS";
                            break;
                        case 3:
                            vm.ComCode = "NB-IoT";
                            break;
                        case 4:
                            vm.ComCode = "485+RF";
                            break;
                        case 5:
                            vm.ComCode = "RF";
                            break;
                        case 6:
                            vm.ComCode = "卫星";
                            break;
                        case 7:
                            vm.ComCode = "LoRa";
                            break;
                        case 8:
                            vm.ComCode = "工业485+电力载波";
                            break;
                        case 9:
                            vm.ComCode = "工业485";
                            break;
                        case 10:
                            vm.ComCode = "485+RF1";
                            break;
                        case 11:
                            vm.ComCode = "WiFi";
                            break;
                        case 12:
                            vm.ComCode = "CAT1";
                            break;
                    }
                    // A ProtectionTitle of exactly "" hides the description; any other value, null
                    // included, sets OpenTimeDescription true and copies the title.
                    if (shuifeiJiModel.ProtectionTitle != "")
                    {
                        vm.OpenTimeDescription = true;
                        vm.ProtectionTitle = shuifeiJiModel.ProtectionTitle;
                    }
                    else
                    {
                        vm.OpenTimeDescription = false;
                        vm.ProtectionTitle = "";
                    }
                    // ManualOverride is first taken from Hand (0 is false, anything else true),
                    // then the ControlType check below sets it again, so ControlType decides the
                    // final value.
                    vm.ManualOverride = obj.Hand == 0 ? false : true;
                    vm.AirVolumeThreshold = obj.AirVolumeThreshold;

                    vm.AirVolumeInterval = obj.AirVolumeInterval;
                    // Only DoorSwitch 1 turns OutFall on; OutFallSelect stays false in both cases.
                    if (obj.DoorSwitch == 1)
                    {
                        vm.OutFall = true;
                    }
                    else
                    {
                        vm.OutFall = false;
                        vm.OutFallSelect = false;
                    }
                    if (obj.ControlType == 0)
                    {
                        vm.ManualOverride = false;
                    }
                    else
                    {
                        vm.ManualOverride = true;

                    }
                    vm.HasOpenTime = obj.HasOpenTime;
                    // A positive OpenTime enables timing and formats the times without zero
                    // padding, e.g. OpenTime 6 with OpenMinute 5 gives "6:5"; the open time goes
                    // to MendiangDesignatedTimeEnd and the close time to MendiangDesignatedTime.
                    if (obj.OpenTime > 0)
                    {
                        vm.TimingControl = true;
                        vm.MendiangDesignatedTimeEnd = obj.OpenTime.ToString() + ":" + obj.OpenMinute.ToString();
                        vm.MendiangDesignatedTime = obj.CloseTime.ToString() + ":" + obj.CloseMinute.ToString();
                    }
                    vm.UpdateTime = "最后更新:" + obj.UpdateTime;


                    // Same power rule as the single branch: anything but exactly "正常" is shown as
                    // a red warning.
                    if (shuifeiJiModel.PowerTitle != "正常")
                    {
                        vm.PowerTitle = shuifeiJiModel.PowerTitle;
                        vm.PowerImage = "PowerWarning.png";
                        vm.ColorTitle = Color.Red;
                    }
                    else
                    {
                        vm.PowerTitle = shuifeiJiModel.PowerTitle;
                        vm.PowerImage = "Power.png";
                        vm.ColorTitle = Color.FromHex("#6FC537");
                    }
                    // These two three-phase ground-current texts put the voltage title into the
                    // power panel in red even when the voltage sensor is off; with the sensor on,
                    // the block below overwrites the power panel again.
                    if (shuifeiJiModel.VoltageTitle == "3相对地漏电流故障" || shuifeiJiModel.VoltageTitle == "3相对地电流故障")
                    {
                        vm.PowerTitle = shuifeiJiModel.VoltageTitle;
                        vm.PowerImage = "PowerWarning.png";
                        vm.ColorTitle = Color.Red;
                    }
                    // Sensor on and VoltageTitle not "正常" follows the single branch: IsSwitch
                    // false, red WarnErr.png power title, and the other panels in #6FC537 with the
                    // model's texts.
                    if (shuifeiJiModel.VoltageSensor == true)
                    {
                        vm.VoltageSensor = true;
                        if (shuifeiJiModel.VoltageTitle != "正常")
                        {
                            vm.IsSwitch = false;
                            vm.PowerTitle = shuifeiJiModel.VoltageTitle;
                            vm.PowerImage = "WarnErr.png";
                            vm.ColorTitle = Color.Red;

                            vm.VoltageColorTitle = Color.FromHex("#6FC537");
                            vm.VoltageTitle = shuifeiJiModel.VoltageTitle;
                            vm.VoltageImage = "Warn.png";
                            vm.VoltageSensorDate = "#6FC537";//查看相序

                            vm.VoltageColorSorts = Color.FromHex("#6FC537");
                            vm.VoltageTitleSorts = shuifeiJiModel.VoltageTitleSorts;
                            vm.VoltageImageSorts = "Power.png";

                            vm.VoltageColorDevStatus = Color.FromHex("#6FC537");
                            vm.VoltageTitleDevStatus = shuifeiJiModel.DevStatus;
                            vm.VoltageImageDevStatus = "Power.png";

                            vm.VoltageColorDevFault = Color.FromHex("#6FC537");
                            vm.VoltageTitleDevFault = shuifeiJiModel.DevFaultTitle;
                            vm.VoltageImageDevFault = "Power.png";
                        }
                        else
                        {
                            // Voltage normal: the power panel shows the voltage text in #6FC537
                            // with the switch enabled before the status and fault checks.
                            if (shuifeiJiModel.VoltageSensor == true)
                            {
                                vm.VoltageSensor = true;
                                vm.IsSwitch = true;
                                vm.PowerTitle = shuifeiJiModel.VoltageTitle;
                                vm.PowerImage = "Power.png";
                                vm.ColorTitle = Color.FromHex("#6FC537");
                            }
                            // As in the single branch, the DevFault check runs last and its
                            // IsSwitch wins: "缺相" alone ends with IsSwitch true, "电压不平衡" ends with
                            // it false.
                            if (shuifeiJiModel.DevStatus == "缺相")
                            {
                                vm.IsSwitch = false;
                                vm.VoltageSensor = true;
                                vm.VoltageColorDevStatus = Color.Red;
                                vm.VoltageTitleDevStatus = "缺相";
                                vm.VoltageImageDevStatus = "PowerWarning.png";
                            }
                            else
                            {
                                if (shuifeiJiModel.VoltageSensor == true)
                                {
                                    vm.VoltageSensor = true;
                                    vm.IsSwitch = true;
                                    vm.VoltageColorDevStatus = Color.FromHex("#6FC537");
                                    vm.VoltageTitleDevStatus = shuifeiJiModel.DevStatus;
                                    vm.VoltageImageDevStatus = "Power.png";
                                }
                            }
                            if (shuifeiJiModel.DevFault == "电压不平衡")
                            {
                                vm.IsSwitch = false;
                                vm.VoltageSensor = true;
                                vm.VoltageColorDevFault = Color.Red;
                                vm.VoltageTitleDevFault = "电压不平衡";
                                vm.VoltageImageDevFault = "PowerWarning.png";
                            }
                            else
                            {
                                // Unlike the single branch, a normal fault state here shows the
                                // fixed title "电压正常" rather than DevFaultTitle.
                                if (shuifeiJiModel.VoltageSensor == true)
                                {
                                    vm.VoltageSensor = true;
                                    vm.IsSwitch = true;
                                    vm.VoltageColorDevFault = Color.FromHex("#6FC537");
                                    vm.VoltageTitleDevFault = "电压正常";
                                    vm.VoltageImageDevFault = "Power.png";
                                }
                            }
                        }

                    }
                    else
                    {
                        vm.VoltageSensor = false;
                    }
                    if (shuifeiJiModel.SignalTitle == "无信号")
                    {
                        vm.SignalTitle = shuifeiJiModel.SignalTitle;
                        vm.SignalImage = "SignalWarning.png";
                        vm.ColorSignal = Color.Red;
                    }
                    else
                    {
                        vm.SignalTitle = shuifeiJiModel.SignalTitle;
                        vm.SignalImage = "Signal.png";
                        vm.ColorSignal = Color.FromHex("#6FC537");
                    }

                    if (shuifeiJiModel.ProtectionTitle != "")
                    {
                        vm.OpenTimeDescription = true;
                        vm.ProtectionTitle = shuifeiJiModel.ProtectionTitle;
                    }
                    else
                    {
                        vm.OpenTimeDescription = false;
                        vm.ProtectionTitle = "";
                    }
                    // Each finished item is added in ObjectList order, so DevImage order matches
                    // the model's list.
                    DevImage.Add(vm);
                }
            }
            // The key is the first 12 characters of the joined Ids, so gridClickess must hold at
            // least 12 characters here; spaces are removed from gridClickess only later, so any
            // spaces count toward these 12.
            string id = gridClickess.Substring(0, 12);
            // Stops at the first item whose Id equals the key; gridClickessCount ends as 2 only on
            // a match.
            foreach (MyGridViewModel gridViewModel in DevImage)
            {
                if (gridViewModel.Id == id)
                {
                    // Copies the matched item's first-channel point name and register into the
                    // second-channel properties (PointName2, register2, Switching2) and the third
                    // (PointName3, register3, Switching3 set true). It then sets Switching1 true,
                    // which shows and runs the first ActivityIndicator in the template.
                    gridViewModel.PointName3 = gridViewModel.PointName;
                    gridViewModel.Switching3 = true;
                    gridViewModel.register3 = gridViewModel.register1;
                    gridViewModel.PointName2 = gridViewModel.PointName;
                    gridViewModel.register2 = gridViewModel.register1;
                    gridViewModel.Switching2 = gridViewModel.Switching1;
                    gridViewModel.Switching1 = true;
                    gridViewModel.register1 = gridViewModel.register1;
                    // Debug and debug take the old DebugTwo and debugTwo values before those two
                    // are set true; swapping each pair of lines would copy true instead of the old
                    // value.
                    gridViewModel.Debug = gridViewModel.DebugTwo;
                    gridViewModel.DebugTwo = true;
                    gridViewModel.debug = gridViewModel.debugTwo;
                    gridViewModel.debugTwo = true;
                    gridViewModel.PointName = gridViewModel.PointName2;
                    gridClickessCount = 2;
                    break;

                }
                else
                {
                    gridClickessCount = 1;
                }
            }
            // The remaining controller settings are copied to page fields and to the program view
            // model once the list exists.
            programViewModel.OpenTimeSwept = false;
            mendiangPositionSensor = shuifeiJiModel.PositionSensor;
            mendiangPowerStatus = shuifeiJiModel.PowerStatus;
            mendiangInstalledCapacity = shuifeiJiModel.InstalledCapacity;
            mendiangAutoPumpSelect = shuifeiJiModel.AutoPumpSelect;
            mendiangAutomationProgramState = shuifeiJiModel.AutomationProgramState;
            mendiangSwitchNumber = shuifeiJiModel.SwitchNumber;
            programViewModel.VoltageSensor = shuifeiJiModel.VoltageSensor;
            // Start and end times both begin at the current hour.
            mendiangStartTime = Tool.ToInt(DateTime.Now.Hour);
            mendiangEndTime = Tool.ToInt(DateTime.Now.Hour);
            // Spaces are removed only after the key above was taken, so the key and the stored
            // string can differ.
            gridClickess = gridClickess.Replace(" ", "");
            // Power is divided by 1000 with integer division, e.g. 85600 gives "85%"; both water
            // labels show the same value.
            labelWater.Text = (Tool.ToInt(shuifeiJiModel.Power) / 1000) + "%";
            labelWaterTwo.Text = (Tool.ToInt(shuifeiJiModel.Power) / 1000) + "%";
            // Called last, with null sender and arguments, so it runs after DevImage and the page
            // fields above are filled.
            EnquireRecordShowSearch(null, null);
        }

        private sealed partial class DeviceItemTemplate
        {
            /// <summary>
            /// Builds one list row in code: a four-row grid (24, 20, 30, 20) with columns 45, star,
            /// 1 and star, where the 1-wide column holds a separator between the two switch
            /// channels. Every shown value comes from bindings on the row's item, so the same cell
            /// serves any MyGridViewModel.
            /// </summary>
            internal object LoadDataTemplate()
            {
                ViewCell cell = new ViewCell();

                Grid grid = new Grid
                {
                    Padding = new Thickness(10, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    RowSpacing = 0
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = 24 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 30 });
                grid.RowDefinitions.Add(new RowDefinition { Height = 20 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 45 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 1 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                //设备图片与在线状态
                AbsoluteLayout imageLayout = new AbsoluteLayout();
                // The device image spans the first two rows of the 45-wide column and fills the
                // AbsoluteLayout proportionally; the online dot is placed at absolute position
                // 39,0 with a fixed 10 by 10 size and shows only while IsOnline is true.
                Grid.SetRow(imageLayout, 0);
                Grid.SetColumn(imageLayout, 0);
                Grid.SetRowSpan(imageLayout, 2);
                Image devImage = new Image
                {
                    HeightRequest = 48,
                    Aspect = Aspect.AspectFill
                };
                AbsoluteLayout.SetLayoutBounds(devImage, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(devImage, AbsoluteLayoutFlags.All);
                devImage.SetBinding(Image.SourceProperty, "DevImage");
                imageLayout.Children.Add(devImage);
                BoxView onlineDot = new BoxView
                {
                    Color = Color.FromHex("#76EE00"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    VerticalOptions = LayoutOptions.Center
                };
                AbsoluteLayout.SetLayoutBounds(onlineDot, new Rectangle(39, 0, 10, 10));
                AbsoluteLayout.SetLayoutFlags(onlineDot, AbsoluteLayoutFlags.None);
                onlineDot.SetBinding(VisualElement.IsVisibleProperty, "IsOnline");
                imageLayout.Children.Add(onlineDot);
                grid.Children.Add(imageLayout);

                // The device name spans columns 1 and 2 in the top row, and the communication
                // label from ComCode sits under it in row 1.
                Label nameLabel = new Label
                {
                    IsEnabled = false,
                    FontSize = 16,
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 1);
                Grid.SetColumnSpan(nameLabel, 2);
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel);

                Label comCodeLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(comCodeLabel, 1);
                Grid.SetColumn(comCodeLabel, 1);
                comCodeLabel.SetBinding(Label.TextProperty, "ComCode");
                grid.Children.Add(comCodeLabel);

                //第一路开关
                AbsoluteLayout switchLayout = new AbsoluteLayout
                {
                    BackgroundColor = Color.Transparent
                };
                // First channel: the Switch itself is disabled, so a tap reaches the layout's
                // TapGestureRecognizer and root.ShuangkongDCFSwitch_Toggled handles it; the
                // layout's IsEnabled follows IsSwitch, which the constructor turns off on voltage
                // faults.
                Grid.SetRow(switchLayout, 2);
                Grid.SetColumn(switchLayout, 1);
                switchLayout.SetBinding(VisualElement.IsEnabledProperty, "IsSwitch");
                TapGestureRecognizer switchTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTap.Tapped += root.ShuangkongDCFSwitch_Toggled;
                switchLayout.GestureRecognizers.Add(switchTap);
                Switch switchOne = new Switch
                {
                    IsEnabled = false,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(10, 0, 0, 0),
                    ThumbColor = Color.FromHex("#B0C4DE"),
                    OnColor = Color.FromHex("#23AC38")
                };
                switchOne.SetBinding(Switch.IsToggledProperty, "BooleanValue");
                // Scale is 1.2 on iOS and 1.4 on every other platform.
                switchOne.Scale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1.4;
                switchLayout.Children.Add(switchOne);
                // The indicator shares the switch's layout and shows over it while Switching1 is
                // true.
                ActivityIndicator indicatorOne = new ActivityIndicator
                {
                    Color = Color.FromHex("#23AC38"),
                    Scale = 1.5,
                    BackgroundColor = Color.Transparent
                };
                indicatorOne.SetBinding(VisualElement.IsVisibleProperty, "Switching1");
                indicatorOne.SetBinding(ActivityIndicator.IsRunningProperty, "Switching1");
                switchLayout.Children.Add(indicatorOne);
                grid.Children.Add(switchLayout);

                // PointName shares row 2, column 1 with the first switch; it is end-aligned with a
                // 10-unit right margin so it stays clear of the start-aligned switch.
                Label pointNameLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    TextColor = Color.Black
                };
                Grid.SetRow(pointNameLabel, 2);
                Grid.SetColumn(pointNameLabel, 1);
                pointNameLabel.SetBinding(Label.TextProperty, "PointName");
                grid.Children.Add(pointNameLabel);

                // The first channel's update time sits at the bottom of row 3 in column 1.
                Label updateTimeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.End
                };
                Grid.SetRow(updateTimeLabel, 3);
                Grid.SetColumn(updateTimeLabel, 1);
                updateTimeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(updateTimeLabel);

                // The second channel's point name comes from PointName2, which the constructor
                // fills for the item matching the 12-character key.
                Label pointNameTwoLabel = new Label
                {
                    FontSize = 14,
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                };
                Grid.SetRow(pointNameTwoLabel, 2);
                Grid.SetColumn(pointNameTwoLabel, 3);
                pointNameTwoLabel.SetBinding(Label.TextProperty, "PointName2");
                grid.Children.Add(pointNameTwoLabel);

                //第二路开关
                AbsoluteLayout switchTwoLayout = new AbsoluteLayout
                {
                    BackgroundColor = Color.Transparent
                };
                // Second channel mirrors the first in column 3, with its own handler
                // root.ShuangkongDCFSwitchTwo_Toggled, the toggle bound to BooleanValueTwo and an
                // 80-unit left margin on both switch and indicator.
                Grid.SetRow(switchTwoLayout, 2);
                Grid.SetColumn(switchTwoLayout, 3);
                switchTwoLayout.SetBinding(VisualElement.IsEnabledProperty, "IsSwitch");
                TapGestureRecognizer switchTwoTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                switchTwoTap.Tapped += root.ShuangkongDCFSwitchTwo_Toggled;
                switchTwoLayout.GestureRecognizers.Add(switchTwoTap);
                Switch switchTwo = new Switch
                {
                    IsEnabled = false,
                    Margin = new Thickness(80, 0, 0, 0),
                    ThumbColor = Color.FromHex("#B0C4DE"),
                    OnColor = Color.FromHex("#23AC38"),
                    Scale = 1.3
                };
                switchTwo.SetBinding(Switch.IsToggledProperty, "BooleanValueTwo");
                switchTwoLayout.Children.Add(switchTwo);
                ActivityIndicator indicatorTwo = new ActivityIndicator
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    Color = Color.FromHex("#23AC38"),
                    BackgroundColor = Color.Transparent,
                    Scale = 1.5
                };
                // Switching2 drives the second indicator the same way Switching1 drives the first.
                indicatorTwo.SetBinding(VisualElement.IsVisibleProperty, "Switching2");
                indicatorTwo.SetBinding(ActivityIndicator.IsRunningProperty, "Switching2");
                switchTwoLayout.Children.Add(indicatorTwo);
                grid.Children.Add(switchTwoLayout);

                Label updateTimeTwoLabel = new Label
                {
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                Grid.SetRow(updateTimeTwoLabel, 3);
                Grid.SetColumn(updateTimeTwoLabel, 3);
                updateTimeTwoLabel.SetBinding(Label.TextProperty, "TwoUpdateTime");
                grid.Children.Add(updateTimeTwoLabel);

                // A label with only a background color acts as the divider line in the 1-wide
                // column, starting at row 2.
                Label separator = new Label
                {
                    BackgroundColor = Color.FromHex("#EAEBEB")
                };
                Grid.SetRow(separator, 2);
                Grid.SetColumn(separator, 2);
                Grid.SetRowSpan(separator, 4);
                grid.Children.Add(separator);

                //电源与信号状态
                Grid statusGrid = new Grid
                {
                    VerticalOptions = LayoutOptions.Center
                };
                // The status grid overlays the top two rows of column 3 and has a single cell, so
                // its four views are kept apart only by margins, scale and alignment: power image
                // at -40 scaled 0.4, power title at 70, signal image at 80 scaled 0.6, signal
                // title at the end.
                Grid.SetRow(statusGrid, 0);
                Grid.SetColumn(statusGrid, 3);
                Grid.SetRowSpan(statusGrid, 2);
                statusGrid.RowDefinitions.Add(new RowDefinition { Height = 24 });
                statusGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                Image powerImage = new Image
                {
                    Scale = 0.4,
                    Margin = new Thickness(-40, 0, 0, 0)
                };
                Grid.SetRow(powerImage, 0);
                Grid.SetColumn(powerImage, 0);
                // PowerImage and PowerTitle show whichever power or voltage state the constructor
                // chose last for the item.
                powerImage.SetBinding(Image.SourceProperty, "PowerImage");
                statusGrid.Children.Add(powerImage);

                Label powerTitleLabel = new Label
                {
                    FontSize = 12,
                    TextColor = Color.Black,
                    Margin = new Thickness(70, 0, 0, 0),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(powerTitleLabel, 0);
                powerTitleLabel.SetBinding(Label.TextProperty, "PowerTitle");
                statusGrid.Children.Add(powerTitleLabel);

                Image signalImage = new Image
                {
                    Margin = new Thickness(80, 0, 0, 0),
                    Scale = 0.6
                };
                Grid.SetRow(signalImage, 0);
                Grid.SetColumn(signalImage, 0);
                // SignalImage and SignalTitle come from the constructor's "无信号" check.
                signalImage.SetBinding(Image.SourceProperty, "SignalImage");
                statusGrid.Children.Add(signalImage);

                Label signalTitleLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };
                Grid.SetColumn(signalTitleLabel, 0);
                signalTitleLabel.SetBinding(Label.TextProperty, "SignalTitle");
                statusGrid.Children.Add(signalTitleLabel);

                grid.Children.Add(statusGrid);

                // The assembled grid becomes the cell's view; each call returns a new cell with
                // its own controls.
                cell.View = grid;
                return cell;
            }
        }
    }
}
