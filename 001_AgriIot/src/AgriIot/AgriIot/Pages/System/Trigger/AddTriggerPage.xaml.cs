/*
 * Builds and runs a modal form that creates or edits a device alarm rule. The UI is built in code
 * by InitializeComponent. Each constructor then loads the user's device list and the contact list
 * through HttpClientHelper callbacks. Tap and focus handlers show and hide overlay panels
 * (bgStack, pop_condition, pointStack) for picking a device, a condition and a level, and ev_type
 * tells PointListView_ItemSelected which picking mode is active. Choices build up in shared fields
 * such as dev_model, devicedatalist, one_text, two_text, three_text and GetLiaisonModels.
 * btnSave_Clicked turns those fields into a DevAlarm through Code and ValueDispose and sends it
 * with AddAlarm.
 */
using AgriIot.SystemModels;
using AgriIot.Utilitys;
using AgriIot.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.System.Trigger
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddTriggerPage : ContentPage
    {
        /// <summary>
        /// Create mode: no device or alarm is preset, so dev_model stays null until the user picks
        /// a device.
        /// </summary>
        public AddTriggerPage()
        {
            InitializeComponent();
            // Shell presents the page modally with animation; IbtnBack_Click later pops it.
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
            // The value -1 marks that no device has been taken out of the picker copy yet; the
            // other constructors leave temp_index at its default 0.
            temp_index = -1;
            devicedatalist = new List<DeviceData>();
            // Without login data, dev_list stays null, and OneEntry_Focused then never opens the
            // device picker.
            _data = CommonMethod.GetLoginDatas();
            if (_data != null)
            {
                // The callback sets dev_list later, so handlers that run before it arrives see
                // null; on failure dev_list stays unset.
                HttpClientHelper.GetDatePile(_data.UserId, (data) =>
                {
                    if (data.IsSuccess == true)
                    {
                        dev_list = data.Value;
                    }
                });
            }
            else
            {
                dev_list = null;
            }
            // The contact list loads whether or not login data exists; a failed load only shows
            // the server message.
            HttpClientHelper.GetLiaisonList((data) =>
             {
                 if (data.IsSuccess == true)
                 {
                     lvw_liaison.ItemsSource = data.Value;
                 }
                 else
                 {
                     DependencyService.Get<IMessage>().ShortAlert(data.Message);
                 }
             });
        }
        /// <summary>
        /// Preset-device mode: dev_model is set at once, so tapping the condition row can fetch
        /// conditions without a device being picked first.
        /// </summary>
        public AddTriggerPage(DeviceData value)
        {
            InitializeComponent();
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
            devicedatalist = new List<DeviceData>();
            dev_model = value;
            isModay = true;
            _data = CommonMethod.GetLoginDatas();
            if (_data != null)
            {
                HttpClientHelper.GetDatePile(_data.UserId, (data) =>
                {
                    if (data.IsSuccess == true)
                    {
                        dev_list = data.Value;
                    }
                });
            }
            else
            {
                dev_list = null;
            }
            HttpClientHelper.GetLiaisonList((data) =>
            {
                if (data.IsSuccess == true)
                {
                    lvw_liaison.ItemsSource = data.Value;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(data.Message);
                }
            });
        }
        DevAlarm dev_alarm;
        bool isModay;
        /// <summary>
        /// Edit mode: dev_alarm is the rule being changed and dev is its device; btnSave_Clicked
        /// later writes back into this same object.
        /// </summary>
        public AddTriggerPage(DevAlarm value, DeviceData dev)
        {
            InitializeComponent();
            Shell.SetPresentationMode(this, PresentationMode.ModalAnimated);
            dev_alarm = value;
            devicedatalist = new List<DeviceData>();
            dev_model = dev;
            isModay = true;
            _data = CommonMethod.GetLoginDatas();
            if (_data != null)
            {
                HttpClientHelper.GetDatePile(_data.UserId, (data) =>
                {
                    if (data.IsSuccess == true)
                    {
                        dev_list = data.Value;
                        // Editor runs inside the callback because it reads dev_list; if the device
                        // request fails, the form is never filled.
                        Editor(dev_alarm);
                    }
                });
            }
            else
            {
                dev_list = null;
            }
            HttpClientHelper.GetLiaisonList((data) =>
            {
                if (data.IsSuccess == true)
                {
                    lvw_liaison.ItemsSource = data.Value;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(data.Message);
                }
            });
        }

        /// <summary>
        /// Copies a stored DevAlarm into the controls and sets isEdit, so btnSave_Clicked updates
        /// that alarm instead of building a new one.
        /// </summary>
        private void Editor(DevAlarm dev_alarm)
        {
            isEdit = true;
            btnSave.Text = "修改";
            lbl_entryName.Text = dev_alarm.AlarmName;
            // DeviceIds, DeviceNames and Condition are stored as comma-separated lists, and each
            // is split the same way here.
            string[] arraudevide = dev_alarm.DeviceIds.Split(',');
            string[] arraudevidename = dev_alarm.DeviceNames.Split(',');
            string[] arraucondication = dev_alarm.Condition.Split(',');
            // Selects the matching condition row only if the condition list already holds items;
            // with a null ItemsSource, the ?. makes the selection null.
            condition_listview.SelectedItem = condition_listview.ItemsSource?.OfType<CURADICATION_List>().FirstOrDefault(w => w.Id.Equals(dev_alarm.AlarmCondition));
            string am = "";
            // Rejoins the names with a trailing comma and then cuts off the last character, so
            // "A,B" becomes "A,B," and then "A,B" again.
            foreach (var item in arraudevidename)
            {
                am += item + ",";
            }
            one_entry_ld1.Text = am.Substring(0, am.Length - 1);
            temp_data = dev_list;
            // Fills dev_model for one device or devicedatalist for several, so a save without
            // re-picking keeps the stored devices.
            FillTrueDeviceList(arraudevide);
            one_entry_ld1.Text = am.Substring(0, am.Length - 1);
            lbl_condition.Text = dev_alarm.Condition;
            // Bounds are restored only when Condition has at least two comma parts; for example,
            // "10,30" puts 10 in entry_a and 30 in entry_b.
            if (arraucondication.Length > 1)
            {
                entry_a.Text = arraucondication[0];
                entry_b.Text = arraucondication[1];
            }
            lbl_alert_content.Text = dev_alarm.Describe;
            lbl_level.Text = dev_alarm.AlarmLevelName;
            // Uses the same codes as CheckAlm_CheckedChanged: "0" is SMS, "1" is email and "2" is
            // both; any other value leaves both boxes unchecked.
            switch (dev_alarm.AlarmType)
            {
                case "0":
                    check_mesg.IsChecked = true;
                    break;
                case "1":
                    check_email.IsChecked = true;
                    break;
                case "2":
                    check_mesg.IsChecked = true;
                    check_email.IsChecked = true;
                    break;
            }
            // Empty entries are dropped, so "3,5," gives two IDs; int.Parse throws on any part
            // that is not a number.
            string[] stling = dev_alarm.AlarmRuleUserId.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            GetLiaisonModels.Clear();
            for (int i = 0; i < stling.Length; i++)
            {
                int type = int.Parse(stling[i]);
                // An empty or unset contact list ends the whole method, so no later IDs are
                // matched either.
                if (list.ItemsSource == null || list.ItemsSource.Cast<object>().Count().Equals(0))
                {
                    return;
                }
                // Every contact with a matching UserID is added, so a duplicated ID in the list
                // adds that contact twice.
                foreach (var item in list.ItemsSource.OfType<LIALSON_List>())
                {
                    if (item.UserID == type)
                    {
                        GetLiaisonModels.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// With one ID, sets dev_model to the first device in dev_list with that DeviceId. With
        /// several IDs, appends every matching device to devicedatalist in ID order, and IDs with
        /// no match are skipped. An empty dev_list returns without changes, and dev_list must not
        /// be null.
        /// </summary>
        private void FillTrueDeviceList(string[] arraudevide)
        {
            if (arraudevide.Length == 1)
            {
                string a = arraudevide[0];
                if (dev_list.Count.Equals(0))
                {
                    return;
                }
                foreach (var item in dev_list.OfType<DeviceData>())
                {
                    if (item.DeviceId.Equals(a))
                    {
                        dev_model = item;
                        break;
                    }
                }
            }
            else
            {
                foreach (var item in arraudevide)
                {
                    if (dev_list.Count.Equals(0))
                    {
                        return;
                    }
                    foreach (var item2 in dev_list.OfType<DeviceData>())
                    {
                        if (item2.DeviceId.Equals(item))
                        {
                            devicedatalist.Add(item2);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The FuncName, Unit and Enum of the last chosen condition; ValueDispose reads them to
        /// build the condition text.
        /// </summary>
        string one_text;
        string two_text;
        string three_text;
        /// <summary>
        /// Switches dev_model to the chosen condition's device and closes the overlay. Clearing
        /// SelectedItem lets the same row be chosen again; the null selection this raises is
        /// filtered out by ItemHasNotBeenClicked.
        /// </summary>
        private void ConditionListview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ItemHasNotBeenClicked(e))
            {
                var v = e.SelectedItem as CURADICATION_List;
                one_text = v.FuncName;
                two_text = v.Unit;
                three_text = v.Enum;
                dev_model = v.DeviceData;
                condition_listview.IsVisible = false;
                pop_condition.IsVisible = false;
                bgStack.IsVisible = false;
                condition_listview.SelectedItem = null;
                FixedValues();
            }
        }
        /// <summary>
        /// Shows the formatted condition; because keepBounds is false, picking a new condition
        /// clears the A and B bounds.
        /// </summary>
        private void FixedValues()
        {
            var data = ValueDispose(one_text);
            lbl_condition.Text = data;
        }
        private void btnOK_Clicked(object sender, EventArgs e)
        {
            pop_condition.IsVisible = false;
            bgStack.IsVisible = false;
        }
        /// <summary>
        /// When incm contains '/', it is split into a prefix and a suffix and the range is inserted
        /// between them, and any further segments are ignored. For example, "T/x" with A=10, Enum
        /// "v", B=30 and Unit "u" gives "T10 ≤ v ≤ 30ux". Text without '/' is returned unchanged,
        /// and incm must not be null.
        /// </summary>
        private string ValueDispose(string incm, bool keepBounds = false)
        {
            string[] text = incm.Split('/');
            if (text.Length > 1)
            {
                var value = text[0] + entry_a.Text + " ≤ " + three_text + " ≤ " + entry_b.Text + two_text + text[1];
                // Clears the bounds whenever the label text differs from the new range text,
                // unless keepBounds is set as btnSave_Clicked does.
                if (!keepBounds && (lbl_condition.Text == null || lbl_condition.Text != value))
                {
                    entry_a.Text = null;
                    entry_b.Text = null;
                }
                // FuncName is built after any clearing, so the result then has empty bounds, as in
                // "T ≤ v ≤ ux"; dev_model must be non-null here.
                CURADICATION_Model model = new CURADICATION_Model
                {
                    DeviceName = dev_model.DeviceDesc,
                    DeviceId = dev_model.DeviceId,
                    FuncName = text[0] + entry_a.Text + " ≤ " + three_text + " ≤ " + entry_b.Text + two_text + text[1]
                };
                return model.FuncName;
            }
            return incm;
        }

        private TapGestureRecognizer _tapGestureRecognizer;
        /// <summary>
        /// Shows the bound entries first. With no device chosen, nothing is loaded; otherwise the
        /// conditions for the device's DeviceProdModId are fetched and the overlay opens on
        /// success.
        /// </summary>
        private void CondtionTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            entry_a.IsVisible = true;
            entry_b.IsVisible = true;
            _tapGestureRecognizer = sender as TapGestureRecognizer;
            if (dev_model == null)
            {
                return;
            }
            HttpClientHelper.GetConditionById((success, data) =>
            {
                if (success)
                {
                    condition_listview.ItemsSource = data.Value;
                    bgStack.IsVisible = true;
                    pop_condition.IsVisible = true;
                    condition_listview.IsVisible = true;
                }
            }, dev_model.DeviceProdModId);
        }
        /// <summary>
        /// True only for a real selection, and false for null arguments or the null selection
        /// raised when code clears SelectedItem.
        /// </summary>
        private bool ItemHasNotBeenClicked(SelectedItemChangedEventArgs ev)
        {
            return ev != null && ev.SelectedItem != null;
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // Pops the page through Shell navigation.
            Shell.Current.Navigation.PopAsync();
        }

        /// <summary>
        /// devicedatalist collects the devices of a multi-device rule. temp_index and temp_data
        /// track the device taken out of a copy of dev_list. point_flag marks that
        /// btnPointSave_Clicked must add that device back.
        /// </summary>
        List<DeviceData> devicedatalist;
        int temp_index;
        List<DeviceData> temp_data;
        List<DeviceData> dev_list;
        bool point_flag;
        CURADICATION_List curaditem;
        DeviceData dev_model;
        /// <summary>
        /// Needs a chosen curaditem. When point_flag is set, adds the device at temp_index in
        /// dev_list, then lists each device description followed by a comma, for example "A,B,",
        /// and closes every overlay.
        /// </summary>
        private void btnPointSave_Clicked(object sender, EventArgs e)
        {
            if (curaditem == null)
            {
                return;
            }
            if (point_flag)
            {
                devicedatalist.Add(dev_list[temp_index]);
            }
            if (devicedatalist != null)
            {
                dev_model = curaditem.DeviceData;
                one_entry_ld1.Text = "";
                foreach (var item in devicedatalist)
                {
                    one_entry_ld1.Text += item.DeviceDesc + ",";
                }
                pointStack.IsVisible = false;
                pop_condition.IsVisible = false;
                bgStack.IsVisible = false;
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("暂无设备");
            }
        }

        /// <summary>
        /// ev_type selects the mode. Mode 0, set by OneEntry_Focused, picks one device. Mode 1
        /// picks a first device and then offers the rest. Mode 2, set by lbl_level_Focused, takes
        /// the selected item's device out of devicedatalist.
        /// </summary>
        private void PointListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (ev_type != 2)
            {
                if (ItemHasNotBeenClicked(e) && ev_type == 1)
                {
                    curaditem = e.SelectedItem as CURADICATION_List;
                    // Works on a copy so dev_list keeps every device; only the first entry with a
                    // matching DeviceId is removed, and its index is kept for
                    // btnPointSave_Clicked.
                    temp_data = new List<DeviceData>(dev_list);
                    point_listview.IsVisible = false;
                    point_flag = true;
                    for (int i = 0; i < temp_data.Count; i++)
                    {
                        if (temp_data[i].DeviceId.Equals(curaditem.DeviceData.DeviceId))
                        {
                            temp_index = i;
                            temp_data.RemoveAt(i);
                            break;
                        }
                    }
                    point_listview.ItemsSource = temp_data;
                    point_listview_two.IsVisible = true;
                    point_listview_two.SelectedItem = null;
                    return;
                }
                if (ItemHasNotBeenClicked(e) && ev_type == 0)
                {
                    // Mode 0 replaces dev_model directly and closes all overlays, without touching
                    // devicedatalist.
                    dev_model = (e.SelectedItem as CURADICATION_List).DeviceData;
                    point_listview.IsVisible = false;
                    pointStack.IsVisible = false;
                    pop_condition.IsVisible = false;
                    bgStack.IsVisible = false;
                    point_listview.SelectedItem = null;
                }
            }
            else
            {
                if (ItemHasNotBeenClicked(e))
                {
                    curaditem = e.SelectedItem as CURADICATION_List;
                    point_listview.IsVisible = false;
                    point_flag = false;
                    // Turns off point_flag so the next point save does not add back a device, then
                    // shows devicedatalist itself as the list.
                    devicedatalist.Remove(curaditem.DeviceData);
                    point_listview.ItemsSource = devicedatalist;
                    point_listview_two.IsVisible = false;
                    point_listview.IsVisible = true;

                    point_listview.SelectedItem = null;
                    return;
                }
            }
        }

        int ev_type;
        /// <summary>
        /// Opens the device picker in mode 0 only when dev_list has items. The panels are shown at
        /// once and are filled when the callback arrives. A null dev_model or a non-numeric
        /// DeviceProdModId raises an exception, which the catch shows as a short alert.
        /// </summary>
        private void OneEntry_Focused(object sender, FocusEventArgs e)
        {
            entry_a.IsVisible = false;
            entry_b.IsVisible = false;
            btnpointAdd.Text = "修改";
            ev_type = 0;
            try
            {
                if (dev_list != null && dev_list.Count > 0)
                {
                    HttpClientHelper.GetConditionById((success, data) =>
                    {
                        if (success)
                        {
                            point_listview.ItemsSource = data.Value;
                        }
                    }, int.Parse(dev_model.DeviceProdModId));
                    pointStack.IsVisible = true;
                    pop_condition.IsVisible = true;
                    bgStack.IsVisible = true;
                    point_listview.IsVisible = true;
                    point_listview_two.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IMessage>().ShortAlert(ex.Message);
            }
        }

        /// <summary>
        /// Code runs first, because favt_id must be rebuilt from GetLiaisonModels before the
        /// DevAlarm is built.
        /// </summary>
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            string entry_condition;
            bool checkAlarm;
            string about_point_id;
            Code();
            // If the label or either bound is empty, the label is saved as it stands. Otherwise
            // the range is rebuilt with keepBounds true, so the typed bounds stay in the text.
            if (lbl_condition.Text == null || lbl_condition.Text == "" || entry_a.Text == null || entry_a.Text == "" || entry_b.Text == null || entry_b.Text == "")
            {
                entry_condition = lbl_condition.Text;
            }
            else
            {
                entry_condition = ValueDispose(one_text, true);
            }
            // At least one alarm channel must be checked; otherwise a short alert is shown and
            // nothing is saved.
            if (check_mesg.IsChecked == true || check_email.IsChecked == true)
            {
                checkAlarm = true;
            }
            else
            {
                checkAlarm = false;
            }
            if (!checkAlarm)
            {
                DependencyService.Get<IMessage>().ShortAlert("请选择报警方式");
                return;
            }
            // With the second picker list visible, only dev_model is saved, with a trailing comma.
            // Otherwise dev_model is added to devicedatalist if its DeviceId is missing, and every
            // ID is joined without a trailing comma, for example "d1,d2".
            if (point_listview_two.IsVisible == true)
            {
                about_point_id = dev_model.DeviceId + ",";
            }
            else
            {
                about_point_id = "";
                if (dev_model != null && !devicedatalist.Exists(d => d.DeviceId == dev_model.DeviceId))
                    devicedatalist.Add(dev_model);
                if (devicedatalist != null)
                {
                    for (int i = 0; i < devicedatalist.Count; i++)
                    {
                        if (i == devicedatalist.Count - 1)
                        {
                            about_point_id += devicedatalist[i].DeviceId;
                        }
                        else
                        {
                            about_point_id += devicedatalist[i].DeviceId + ",";
                        }
                    }
                }
            }
            // Blocks the save only when both the condition and the alert content are null; a
            // condition alone is enough.
            switch (entry_condition == null && lbl_alert_content.Text == null)
            {
                case true:
                    DependencyService.Get<IMessage>().ShortAlert("请选择条件");
                    break;
                case false:
                    switch (lbl_alert_content.Text == null)
                    {
                        case true:
                            lbl_alert_content.Text = "暂无预警信息";
                            // After the default content is filled in, goto jumps into the save
                            // branch so both paths build and send the alarm.
                            goto case false;

                        case false:
                            switch (lbl_level.Text == null)
                            {
                                case true:
                                    lbl_level.Text = "通知";
                                    break;
                            }
                            var text = new DevAlarm
                            {
                                AlarmName = lbl_entryName.Text,
                                DeviceIds = about_point_id,
                                Condition = entry_condition,
                                AlarmType = alarmtype,
                                Describe = lbl_alert_content.Text,
                                AlarmLevel = lbl_level.Text,
                                AlarmRuleUserId = favt_id,
                                AlarmUserId = _data.UserId
                            };
                            // In edit mode the passed-in DevAlarm is reused so that its other
                            // properties go back to the server; AlarmUserId is not overwritten.
                            if (isEdit)
                            {
                                text = dev_alarm;
                                text.AlarmName = lbl_entryName.Text;
                                text.DeviceIds = about_point_id;
                                text.Condition = entry_condition;
                                text.AlarmType = alarmtype;
                                text.Describe = lbl_alert_content.Text;
                                text.AlarmLevel = lbl_level.Text;
                                text.AlarmRuleUserId = favt_id;
                            }
                            // Create and edit use the same AddAlarm call. On success, the user
                            // either opens LiaisonPage or leaves this page.
                            HttpClientHelper.AddAlarm(async (data) =>
                            {
                                if (data.IsSuccess)
                                {
                                    var res = await DisplayAlert("预警提示", "需要添加对应联系人信息，是否前往设置？", "是", "否");
                                    if (res)
                                    {
                                        await Shell.Current.GoToAsync(nameof(LiaisonPage));
                                    }
                                    else
                                    {
                                        await Shell.Current.Navigation.PopAsync();
                                    }
                                }
                                else
                                {
                                    DependencyService.Get<IMessage>().ShortAlert(data.Message);
                                }
                            }, text, action);
                            break;
                    }
                    break;
            }
        }
        /// <summary>
        /// Set only by Editor, which marks that btnSave_Clicked updates dev_alarm.
        /// </summary>
        bool isEdit;
        string getLiaisons;
        string action;

        /// <summary>
        /// Contact user IDs, comma-joined by Code and sent as AlarmRuleUserId.
        /// </summary>
        public string favt_id { get; private set; }

        /// <summary>
        /// Rebuilds favt_id from scratch, with no trailing comma; contacts 3 and 5 give "3,5". Each
        /// UserName is appended to getLiaisons followed by a comma.
        /// </summary>
        private void Code()
        {
            favt_id = "";
            if (GetLiaisonModels.Count > 0)
            {
                for (int i = 0; i < GetLiaisonModels.Count; i++)
                {
                    if (i == GetLiaisonModels.Count - 1)
                    {
                        getLiaisons += GetLiaisonModels[i].UserName + ",";
                        favt_id += GetLiaisonModels[i].UserID;
                    }
                    else
                    {
                        getLiaisons += GetLiaisonModels[i].UserName + ",";
                        favt_id += GetLiaisonModels[i].UserID + ",";
                    }
                }
            }
        }
        UserData _data;
        string alarmtype;
        /// <summary>
        /// Maps the two checkboxes to "0" for SMS only, "1" for email only or "2" for both; with
        /// both unchecked, alarmtype keeps its last value.
        /// </summary>
        private void CheckAlm_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (check_mesg.IsChecked == true && check_email.IsChecked == false)
            {
                alarmtype = "0";
            }
            else if (check_mesg.IsChecked == false && check_email.IsChecked == true)
            {
                alarmtype = "1";
            }
            else if (check_mesg.IsChecked == true && check_email.IsChecked == true)
            {
                alarmtype = "2";
            }
        }

        /// <summary>
        /// Opens the level picker with four fixed options valued "0" to "3" and sets ev_type to 2
        /// for PointListView_ItemSelected.
        /// </summary>
        private void lbl_level_Focused(object sender, FocusEventArgs e)
        {
            pop_condition.IsVisible = true;
            bgStack.IsVisible = true;
            pointStack.IsVisible = true;
            point_listview.IsVisible = false;
            point_listview_two.IsVisible = true;
            point_listview_two.ItemsSource = new List<TestData>
            {
                new TestData { Name = "一般", Value = "0" },
                new TestData { Name = "严重", Value = "1" },
                new TestData { Name = "紧急", Value = "2" },
                new TestData { Name = "非常紧急", Value = "3" },
            };
            ev_type = 2;
        }

        /// <summary>
        /// A tap on the dim background asks for confirmation before hiding the condition overlay;
        /// pointStack keeps its visibility.
        /// </summary>
        private async void SlBackground_Tapped(object sender, EventArgs e)
        {
            var res = await DisplayAlert("提示", "您确定取消编辑预警选项吗？", "确定", "再试试");
            if (res)
            {
                condition_listview.IsVisible = false;
                bgStack.IsVisible = false;
                pop_condition.IsVisible = false;
            }
            else
            {
                return;
            }
        }
        /// <summary>
        /// The selected contacts; Editor fills this list, Code reads it and both contact buttons
        /// show it.
        /// </summary>
        public List<LIALSON_List> GetLiaisonModels = new List<LIALSON_List>();
        private void btnGetLiaison_Clicked(object sender, EventArgs e)
        {
            list.ItemsSource = GetLiaisonModels;
        }

        /// <summary>
        /// After confirmation, closes the overlay and switches from the full contact list to the
        /// selected contacts.
        /// </summary>
        private async void BtnSave_Clicked(object sender, EventArgs e)
        {
            var res = await DisplayAlert("提示", "您确定选择对应的联系人吗？", "确定", "再试试");
            if (res)
            {
                pop_condition.IsVisible = false;
                bgStack.IsVisible = false;
                lvw_liaison.IsVisible = false;
                list.IsVisible = true;
                btnGetLiaison.IsVisible = true;
                list.ItemsSource = GetLiaisonModels;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Control references set by InitializeComponent; every handler uses them, so it must run
        /// before any other member.
        /// </summary>
        Button btnSave;
        Entry lbl_entryName;
        PlaceholderEntry one_entry_ld1;
        StackLayout stack_condition;
        Label lbl_condition;
        CustomEntry entry_a;
        CustomEntry entry_b;
        Entry lbl_alert_content;
        CustomEntry lbl_level;
        CheckBox check_mesg;
        CheckBox check_email;
        StackLayout grid_aboutpoint;
        ListView lvw_liaison;
        StackLayout bgStack;
        BoxView groupView;
        StackLayout pop_condition;
        ListView condition_listview;
        StackLayout pointStack;
        ListView point_listview;

        /// <summary>
        /// Builds the page in code. The title bar holds back, title and save controls, and a
        /// scrolling form holds the fields. On top of the form, an AbsoluteLayout stacks a dimming
        /// layer, a rounded box and the condition and point panels, with later children drawn over
        /// earlier ones. Bounds (0.5, 0.5, 0.7, 0.5) center a panel at 70% width and 50% height.
        /// </summary>
        private void InitializeComponent()
        {
            var green = Color.FromHex("#32AC38");
            var lineColor = Color.FromHex("#EAEBEB");
            var checkScale = Device.RuntimePlatform == Device.iOS ? 1.2 : 1;

            var titleGrid = new Grid { Margin = new Thickness(0, 0, 10, 0) };
            titleGrid.RowDefinitions.Add(new RowDefinition { Height = 44 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            titleGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 60 });

            var backStack = new StackLayout();
            var backTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backTap.Tapped += IbtnBack_Click;
            backStack.GestureRecognizers.Add(backTap);
            backStack.Children.Add(new Image
            {
                Source = "back_white.png",
                Scale = 0.5,
                Margin = new Thickness(-10, 0, 0, 0),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            titleGrid.Children.Add(backStack, 0, 0);

            titleGrid.Children.Add(new Label
            {
                Text = "添加预警设置",
                TextColor = Color.White,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }, 1, 0);

            btnSave = new Button
            {
                Text = "保存",
                FontSize = 14,
                WidthRequest = 60,
                HeightRequest = 36,
                TextColor = green,
                BackgroundColor = Color.White,
                IsEnabled = true,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            btnSave.Clicked += btnSave_Clicked;
            titleGrid.Children.Add(btnSave, 2, 0);

            NavigationPage.SetTitleView(this, titleGrid);
            NavigationPage.SetHasBackButton(this, false);

            var mainStack = new StackLayout { BackgroundColor = Color.White, Spacing = 0 };
            AbsoluteLayout.SetLayoutBounds(mainStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainStack, AbsoluteLayoutFlags.All);

            var nameStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            nameStack.Children.Add(new Label { Text = "名称", VerticalOptions = LayoutOptions.Center, TextColor = Color.Gray });
            lbl_entryName = new Entry
            {
                FontSize = 14,
                Placeholder = "输入名称",
                WidthRequest = 220,
                PlaceholderColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            nameStack.Children.Add(lbl_entryName);
            mainStack.Children.Add(nameStack);
            mainStack.Children.Add(new StackLayout { HeightRequest = 8, Padding = new Thickness(-8, 0, 0, 0), BackgroundColor = lineColor });

            var deviceGrid = new Grid { HeightRequest = 50, ColumnSpacing = 2, Padding = new Thickness(10, 0, 10, 0) };
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            deviceGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 220 });
            deviceGrid.Children.Add(new Label { Text = "触发设备", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center }, 0, 0);
            one_entry_ld1 = new PlaceholderEntry
            {
                Placeholder = "选择设备",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            one_entry_ld1.Focused += OneEntry_Focused;
            deviceGrid.Children.Add(one_entry_ld1, 1, 0);
            mainStack.Children.Add(deviceGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            stack_condition = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 0, 10, 0),
                HeightRequest = 50
            };
            var conditionTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            conditionTap.Tapped += CondtionTapGestureRecognizer_Tapped;
            stack_condition.GestureRecognizers.Add(conditionTap);
            stack_condition.Children.Add(new Label { Text = "触发条件", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center });
            lbl_condition = new Label
            {
                WidthRequest = 220,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };
            stack_condition.Children.Add(lbl_condition);
            mainStack.Children.Add(stack_condition);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            var valueGrid = new Grid { HeightRequest = 50, ColumnSpacing = 2, Padding = new Thickness(10, 0, 10, 0) };
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            valueGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
            valueGrid.Children.Add(new Label { Text = "触发值", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center }, 0, 0);
            entry_a = new CustomEntry
            {
                IsVisible = false,
                Placeholder = "A",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            valueGrid.Children.Add(entry_a, 1, 0);
            entry_b = new CustomEntry
            {
                IsVisible = false,
                Placeholder = "B",
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 14,
                Margin = new Thickness(0, 5, 0, 5),
                PlaceholderColor = Color.LightGray,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            valueGrid.Children.Add(entry_b, 2, 0);
            mainStack.Children.Add(valueGrid);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            var contentStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50
            };
            contentStack.Children.Add(new Label { Text = "报警内容", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center });
            lbl_alert_content = new Entry
            {
                WidthRequest = 220,
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            contentStack.Children.Add(lbl_alert_content);
            mainStack.Children.Add(contentStack);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            var levelStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50
            };
            levelStack.Children.Add(new Label { Text = "报警级别", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center });
            lbl_level = new CustomEntry
            {
                WidthRequest = 220,
                PlaceholderColor = Color.LightGray,
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            lbl_level.Focused += lbl_level_Focused;
            levelStack.Children.Add(lbl_level);
            mainStack.Children.Add(levelStack);
            mainStack.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });

            var typeStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 50,
                Padding = new Thickness(10, 0, 10, 0)
            };
            typeStack.Children.Add(new Label { Text = "报警方式", TextColor = Color.Gray, VerticalOptions = LayoutOptions.Center });
            var mesgStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0)
            };
            check_mesg = new CheckBox { Scale = checkScale, Color = green };
            check_mesg.CheckedChanged += CheckAlm_CheckedChanged;
            mesgStack.Children.Add(check_mesg);
            mesgStack.Children.Add(new Label
            {
                Text = "短信",
                FontSize = 14,
                TextColor = green,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            typeStack.Children.Add(mesgStack);
            var emailStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(0, 0, 10, 0)
            };
            check_email = new CheckBox { Scale = checkScale, Color = green };
            check_email.CheckedChanged += CheckAlm_CheckedChanged;
            emailStack.Children.Add(check_email);
            emailStack.Children.Add(new Label
            {
                Text = "邮件",
                FontSize = 14,
                TextColor = green,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            });
            typeStack.Children.Add(emailStack);
            mainStack.Children.Add(typeStack);

            grid_aboutpoint = new StackLayout { Spacing = 0, BackgroundColor = Color.White };
            var liaisonGrid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(10, 0, 15, 0),
                BackgroundColor = Color.White
            };
            liaisonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            liaisonGrid.RowDefinitions.Add(new RowDefinition { Height = 40 });
            liaisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 40 });
            liaisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            liaisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            liaisonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            liaisonGrid.Children.Add(new Label
            {
                Text = "报警联系人",
                TextColor = Color.Gray,
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            }, 0, 2, 0, 1);
            liaisonGrid.Children.Add(new Label
            {
                Text = "姓名",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            }, 1, 1);
            liaisonGrid.Children.Add(new Label
            {
                Text = "电话",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            }, 2, 1);
            liaisonGrid.Children.Add(new Label
            {
                Text = "邮箱",
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Center
            }, 3, 1);
            grid_aboutpoint.Children.Add(liaisonGrid);
            grid_aboutpoint.Children.Add(new StackLayout { HeightRequest = 1, BackgroundColor = lineColor, Margin = new Thickness(10, 0, 0, 0) });
            lvw_liaison = new ListView
            {
                RowHeight = 50,
                SelectionMode = ListViewSelectionMode.Single,
                HeightRequest = 150,
                BackgroundColor = Color.White
            };
            grid_aboutpoint.Children.Add(lvw_liaison);
            mainStack.Children.Add(grid_aboutpoint);

            var scrollView = new ScrollView { BackgroundColor = lineColor, Content = mainStack };
            AbsoluteLayout.SetLayoutBounds(scrollView, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scrollView, AbsoluteLayoutFlags.All);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(scrollView);

            bgStack = new StackLayout { BackgroundColor = Color.FromHex("#AA000000"), IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(bgStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(bgStack, AbsoluteLayoutFlags.All);
            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += SlBackground_Tapped;
            bgStack.GestureRecognizers.Add(backgroundTap);
            rootLayout.Children.Add(bgStack);

            groupView = new BoxView { BackgroundColor = Color.White, IsVisible = false, CornerRadius = 10 };
            AbsoluteLayout.SetLayoutBounds(groupView, new Rectangle(0.5, 0.5, 0.8, 0.5));
            AbsoluteLayout.SetLayoutFlags(groupView, AbsoluteLayoutFlags.All);
            rootLayout.Children.Add(groupView);

            pop_condition = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(pop_condition, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(pop_condition, AbsoluteLayoutFlags.All);
            pop_condition.Children.Add(new Label
            {
                Margin = new Thickness(0, 5, 0, 0),
                Text = "请选择",
                HeightRequest = 40,
                FontSize = 14,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            pop_condition.Children.Add(new StackLayout { Margin = new Thickness(5, 0), HeightRequest = 1, BackgroundColor = lineColor });
            condition_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = true,
                BackgroundColor = Color.White,
                RowHeight = 60
            };
            condition_listview.ItemSelected += ConditionListview_ItemSelected;
            pop_condition.Children.Add(condition_listview);
            rootLayout.Children.Add(pop_condition);

            pointStack = new StackLayout { IsVisible = false };
            AbsoluteLayout.SetLayoutBounds(pointStack, new Rectangle(0.5, 0.5, 0.7, 0.5));
            AbsoluteLayout.SetLayoutFlags(pointStack, AbsoluteLayoutFlags.All);
            var pointContent = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White };
            point_listview = new ListView
            {
                Margin = new Thickness(0, 10, 0, 0),
                RowHeight = 60,
                IsVisible = true,
                BackgroundColor = Color.White,
                SelectionMode = ListViewSelectionMode.Single
            };
            point_listview.ItemSelected += PointListView_ItemSelected;
            pointContent.Children.Add(point_listview);
            pointStack.Children.Add(pointContent);
            rootLayout.Children.Add(pointStack);

            Content = rootLayout;
        }
    }
}
