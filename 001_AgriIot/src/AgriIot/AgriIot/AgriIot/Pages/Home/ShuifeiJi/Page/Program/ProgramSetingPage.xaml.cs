/*
 * Shows a device's programs as JSON rows and lets the user edit, open or close them, and stop the
 * device's current execution. Tapping a row opens the edit page. The open button either saves the
 * program as opened or shows a slider panel whose drag decides the new IsOpen value. updateStatus
 * and updateTrigger send a ProgramSave request for the selected device's EQID and write the
 * server's copy back into DataList at isOpenSelectId. The sliderResetting flag is shared by both
 * slider handlers. A push callback reloads the list when programs change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AgriIot.API;
using AgriIot.API.ModelAgri;
using AgriIot.Common;
using AgriIot.Pages.Device;
using AgriIot.Serve;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        public ProgramSetingPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The row's StackLayout binding context is the program JObject; if the sender is not a
        /// StackLayout, or its context is not a JObject, null is passed to the edit page.
        /// </summary>
        private void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            JObject? json = (sender as StackLayout)?.BindingContext as JObject;

            Navigation.PushAsync(new ProgramAddPage(json));
        }


        /// <summary>
        /// Set while a slider handler writes the slider's Value itself, so the change event raised
        /// by that write returns at once instead of sending a second save.
        /// </summary>
        private bool sliderResetting;

        /// <summary>
        /// Works as a two-state swipe switch. A value of 1 snaps the slider back to 0 and saves the
        /// selected program with IsOpen 0; any other value sets it to 1 and saves with IsOpen 1.
        /// </summary>
        private void SliderisOpen_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (sliderResetting) return;
            // The cast truncates, so 0.9 becomes 0, and only a slider fully at 1 takes the first
            // branch.
            int value = (int)e.NewValue;
            sliderResetting = true;
            if (value == 1)
            {
                SliderisOpen.Value = 0;
                // Cleared only after the assignment above, so the change event raised by that
                // assignment has already been ignored.
                sliderResetting = false;
                // The program comes from DataList at isOpenSelectId; the as-cast gives null if
                // that entry is not a JObject.
                updateStatus(DataList[isOpenSelectId] as JObject, 0);
            }
            else
            {
                SliderisOpen.Value = 1;
                sliderResetting = false;
                updateStatus(DataList[isOpenSelectId] as JObject, 1);
            }
        }

        /// <summary>
        /// Copies the program's saved fields into a new save model, replaces only IsOpen with the
        /// argument, and posts it. On success, the server's returned program replaces the local
        /// entry.
        /// </summary>
        private void updateStatus(JObject program, int isopen)
        {
            ProgramSaveModel programSaveModel = new ProgramSaveModel();
            programSaveModel.Eqid = DeviceDetailsPage.DeviceListItem.EQID;
            programSaveModel.Name = program.Value<string>("Name");
            programSaveModel.OpenManyStatus = program.Value<int>("OpenManyStatus");
            programSaveModel.RecordedTime = program.Value<string>("RecordedTime");
            programSaveModel.SetModel = program.Value<int>("SetModel");
            programSaveModel.MaxV = program.Value<int>("MaxV");
            // Value<JContainer> gives null when the key is missing, so the model keeps its
            // default. From a list, only the first entry is used, and an empty list gives null.
            JContainer executeStatusTime = program.Value<JContainer>("ExecStatusTime");
            if (executeStatusTime != null)
            {
                programSaveModel.ExecStatusTime = executeStatusTime.ToObject<List<ProgramModel>>().FirstOrDefault();
            }
            JContainer list = program.Value<JContainer>("StrategyTimeIntervalList");
            if (list != null)
            {
                programSaveModel.StrategyTimeIntervalList = list.ToObject<List<TimeIntervalList>>();
            }
            programSaveModel.IsOpen = isopen;
            // The loader is hidden first in the callback, whatever the outcome.
            Loading.ShowLoading("", this);
            ProgramHttp.ProgramSave(programSaveModel, obj =>
            {
                Loading.Hide(this);
                if (obj != null && JHelper.GetInt(obj, "code") == 0)
                {
                    // Opening moves the program to the top. If it was at index 3, it is removed
                    // there and the server copy is inserted at 0, so the old entries 0 to 2 move
                    // to 1 to 3. Closing replaces the entry in place.
                    if(isopen == 1)
                    {
                        DataList.RemoveAt(isOpenSelectId);
                        DataList.Insert(0, obj["data"]);
                        CheckBox.IsChecked = true;
                        CheckBox.TextColor = Color.FromHex("#60B279");
                    }
                    else
                    {
                        DataList[isOpenSelectId] = obj["data"];
                        CheckBox.IsChecked = false;
                        CheckBox.TextColor = Color.FromHex("#18BAB3");
                    }
                    // Reset to 0, which now points at the top entry, where an opened program sits.
                    isOpenSelectId = 0;
                    // Assigning a converted copy as ItemsSource makes the list view rebuild from
                    // the current DataList.
                    ProgramList.ItemsSource = DataList.ToObject<JContainer>();
                }
                else
                {
                    // Covers a null response as well as a nonzero code, showing the server's msg
                    // text.
                    Toast.ShowToast(JHelper.GetString(obj, "msg"), this);
                }
            });
        }

        /// <summary>
        /// Decides how to toggle the tapped program. An open program gets the slider panel so the
        /// user can close it by dragging; a closed one is saved as opened straight away. The list
        /// index used by the save comes from isOpenSelectId, not from the tapped row.
        /// </summary>
        private void ProgramOpen_Clicked(object sender, EventArgs e)
        {
            Button button = (sender as Button);
            JObject? json = button.BindingContext as JObject;
            // The checkbox mirrors the program's current IsOpen, with one color when open and
            // another when closed.
            CheckBox.IsChecked = json.Value<int>("IsOpen") == 1;
            CheckBox.TextColor = CheckBox.IsChecked ? Color.FromHex("#60B279") : Color.FromHex("#18BAB3");
            RevokePage.IsVisible = false;
            // When NoOpen is true, the user must confirm a warning first; the warning text depends
            // on whether the program is open.
            if (json.Value<bool>("NoOpen"))
            {
                String msg = "温馨提示，其他程序正在执行，开启此程序将会关闭其他程序！";
                if (json.Value<int>("IsOpen") == 1)
                {
                    msg = "温馨提示，关闭此程序将会关闭手动模式！";
                }
                // The continuation of the alert task can run off the main thread, so every UI
                // change inside it goes through BeginInvokeOnMainThread.
                DisplayAlert("警告", msg, "确认", "取消").ContinueWith(t =>
                {
                    if (t.Result)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            // Same choice as the unconfirmed path below: show the slider panel
                            // reset to 0 for an open program, or save a closed one with IsOpen 1.
                            if (json.Value<int>("IsOpen") == 1)
                            {
                                SliderinfoPage.IsVisible = true;
                                SliderViewisOpen.AnchorX = 0;
                                SliderisOpen.Value = 0;
                                SliderinfoPage.ScaleTo(1, 500).ContinueWith(task =>
                                {
                                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                    {
                                        SliderinfoPage.TranslateTo(0,0, 200);
                                    });
                                });
                            }
                            else
                            {
                                updateStatus(json, 1);
                            }
                        });
                    }
                    else
                    {
                        // On cancel, the revoke panel slides down 500 units and is hidden after
                        // the animation ends. The checkbox is restored from the program's IsOpen.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            RevokePage.TranslateTo(0, 500, 500).ContinueWith(task =>
                            {
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    RevokePage.IsVisible = false;
                                });
                            });
                            CheckBox.IsChecked = json.Value<int>("IsOpen") == 1;
                            CheckBox.TextColor = CheckBox.IsChecked ? Color.FromHex("#60B279") : Color.FromHex("#18BAB3");
                        });
                    }
                });
                // Stops the method here so the unconfirmed path below does not also run while the
                // alert is pending.
                return;
            }

            if (json.Value<int>("IsOpen") == 1)
            {
                SliderinfoPage.IsVisible = true;
                SliderViewisOpen.AnchorX = 0;
                SliderisOpen.Value = 0;
                SliderinfoPage.ScaleTo(1, 500).ContinueWith(task =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        SliderinfoPage.TranslateTo(0,0, 200);
                    });
                });
            }
            else
            {
                updateStatus(json, 1);
            }
        }

        /// <summary>
        /// Same swipe logic as SliderisOpen_ValueChanged for the second slider. It shares the
        /// sliderResetting flag and also saves IsOpen through updateStatus.
        /// </summary>
        private void SliderChxk_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (sliderResetting) return;
            int value = (int)e.NewValue;
            sliderResetting = true;
            if (value == 1)
            {
                SliderChxk.Value = 0;
                sliderResetting = false;
                updateStatus(DataList[isOpenSelectId] as JObject, 0);
            }
            else
            {
                SliderChxk.Value = 1;
                sliderResetting = false;
                updateStatus(DataList[isOpenSelectId] as JObject, 1);
            }
        }



        private void NullRevoke_Clicked(object sender, EventArgs e)
        {
            RevokePage.IsVisible = false;
        }

        /// <summary>
        /// Builds a control command with fixed type and zero instruction, parameter and index. It
        /// is wrapped with a fresh GUID event id and the selected device's signal id and EQID, with
        /// no device id or code.
        /// </summary>
        private void CloseExecStatus_Clicked(object sender, EventArgs e)
        {
            Loading.ShowLoading("", this);

            ExecutionCommand execution = new ExecutionCommand();

            MyControlModel control = new MyControlModel();
            control.Type = 2;
            control.InstructType = 0;
            control.ParameterVal = 0;
            control.Name = "";
            control.Index = 0;

            execution.EventID = Guid.NewGuid().ToString();
            execution.Signalid = DeviceDetailsPage.DeviceListItem.SignalID;
            execution.Type = ControlCommand.CommandA;
            execution.EQID = DeviceDetailsPage.DeviceListItem.EQID;
            execution.DeviceID = null;
            execution.DeviceCode = null;
            execution.Control = control;

            // Whatever the callback receives, it hides the loader and the confirmation panel, then
            // shrinks the button to 0 before hiding it.
            EventBus.SendControl(execution, (obj) =>
            {
                Loading.Hide(this);
                clickClosed.IsVisible = false;
                CloseExecStatus.ScaleTo(0, 100).ContinueWith(task =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() => CloseExecStatus.IsVisible = false);
                });
            });
        }

        /// <summary>
        /// Press feedback only: the button grows to 1.05 times its size over 50 ms, and nothing
        /// here shrinks it back.
        /// </summary>
        private void CloseExecStatus_Pressed(object sender, EventArgs e)
        {
            CloseExecStatus.ScaleTo(1.05, 50);
        }

        private void clickClosed_Pressed(object sender, EventArgs e)
        {
            clickClosed.ScaleTo(1.05, 50);
        }

        private void NullClosed_Clicked(object sender, EventArgs e)
        {
            clickClosed.IsVisible = false;
        }

        /// <summary>
        /// Ignores every push type except ProgramReload, which refetches the list.
        /// </summary>
        private void Callback(DataModel obj)
        {
            if (obj.type == PushType.ProgramReload)
            {
                RequestData();
            }
        }
        /// <summary>
        /// Looks up the named controls in the given view and stores them in the fields that the
        /// handlers use, so this must run before those handlers fire.
        /// </summary>
        public void FindViewById(View view)
        {
            ProgramList = view.FindByName<ListView>("ProgramList");
            CheckBox = view.FindByName<CheckBox>("check_box");

            RevokePage = view.FindByName<ContentView>("RevokePage");
            OpenExecStatus = view.FindByName<Label>("OpenExecStatus");
            OpenTriggerModel = view.FindByName<Label>("OpenTriggerModel");
            SliderisOpen = view.FindByName<Slider>("SliderisOpen");
            SliderViewisOpen = view.FindByName<Label>("SliderViewisOpen");

            SliderinfoPage = view.FindByName<ContentView>("SliderinfoPage");
            chxkExecStatus = view.FindByName<Label>("chxkExecStatus");
            chxkTriggerModel = view.FindByName<Label>("chxkTriggerModel");
            SliderChxk = view.FindByName<Slider>("SliderChxk");
            SliderViewChxk = view.FindByName<Label>("SliderViewChxk");

            clickClosed = view.FindByName<ContentView>("clickClosed");
            CloseExecStatus = view.FindByName<Label>("CloseExecStatus");
        }
        /// <summary>
        /// Like updateStatus, but the argument sets OpenManyStatus while IsOpen is copied from the
        /// program. On success, a value of 1 moves the server copy to the top; otherwise the entry
        /// is replaced at isOpenSelectId, and the checkbox is cleared only when isTriggerSelectId
        /// is 0. A failed response only hides the loader.
        /// </summary>
        private void updateTrigger(JObject program, int isopen)
        {
            ProgramSaveModel programSaveModel = new ProgramSaveModel();
            programSaveModel.Eqid = DeviceDetailsPage.DeviceListItem.EQID;
            programSaveModel.Name = program.Value<string>("Name");
            programSaveModel.OpenManyStatus = isopen;
            programSaveModel.RecordedTime = program.Value<string>("RecordedTime");
            programSaveModel.SetModel = program.Value<int>("SetModel");
            programSaveModel.MaxV = program.Value<int>("MaxV");
            JContainer executeStatusTime = program.Value<JContainer>("ExecStatusTime");
            if (executeStatusTime != null)
            {
                programSaveModel.ExecStatusTime = executeStatusTime.ToObject<List<ProgramModel>>().FirstOrDefault();
            }
            JContainer list = program.Value<JContainer>("StrategyTimeIntervalList");
            if (list != null)
            {
                programSaveModel.StrategyTimeIntervalList = list.ToObject<List<TimeIntervalList>>();
            }
            programSaveModel.IsOpen = program.Value<int>("IsOpen");
            Loading.ShowLoading("", this);
            ProgramHttp.ProgramSave(programSaveModel, obj =>
            {
                Loading.Hide(this);
                if (obj != null && JHelper.GetInt(obj, "code") == 0)
                {
                    if (isopen == 1)
                    {
                        DataList.RemoveAt(isOpenSelectId);
                        DataList.Insert(0, obj["data"]);
                        CheckBox.IsChecked = true;
                        CheckBox.TextColor = Color.FromHex("#60B279");
                    }
                    else
                    {
                        DataList[isOpenSelectId] = obj["data"];
                        if (isTriggerSelectId == 0)
                        {
                            CheckBox.IsChecked = false;
                            CheckBox.TextColor = Color.FromHex("#18BAB3");
                        }
                    }
                    // The reset affects isTriggerSelectId only; isOpenSelectId keeps its value.
                    isTriggerSelectId = 0;
                    ProgramList.ItemsSource = DataList.ToObject<JContainer>();
                }
            });
        }

        /// <summary>
        /// Widens SliderisOpen to 30 units more than SliderView's width, so a width of 300 gives
        /// 330, then shrinks the panel and hides it after the animation.
        /// </summary>
        private void NullSliderOpen_Clicked(object sender, EventArgs e)
        {
            SliderinfoPage.IsVisible = false;
            SliderisOpen.WidthRequest = SliderView.Width + 30;
            SliderinfoPage.ScaleTo(0, 100).ContinueWith(task =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SliderinfoPage.IsVisible = false);
            });
        }

        /// <summary>
        /// Shows the panel with SliderChxk reset to 0. The panel scales in over 500 ms, then moves
        /// to its origin over 200 ms.
        /// </summary>
        private void ProgramChxk_Clicked(object sender, EventArgs e)
        {
            RevokePage.IsVisible = false;

            SliderinfoPage.IsVisible = true;
            SliderViewChxk.AnchorX = 0;
            SliderChxk.Value = 0;
            SliderinfoPage.ScaleTo(1, 500).ContinueWith(task =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    SliderinfoPage.TranslateTo(0,0, 200);
                });
            });
        }

        /// <summary>
        /// Shrinks the panel to 0 over 100 ms and hides it once the animation completes.
        /// </summary>
        private void NullSliderInfo_Clicked(object sender, EventArgs e)
        {
            SliderinfoPage.IsVisible = false;
            SliderinfoPage.ScaleTo(0, 100).ContinueWith(task =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => SliderinfoPage.IsVisible = false);
            });
        }
    }
}
