/*
 * Shows the irrigation programs of one device as a list, in two kinds picked by a segmented
 * control: index 0 loads common programs and index 1 loads rounding programs from the API client.
 * Both kinds are mapped into one model type whose ProgramType records the source, and that value
 * later decides which detail page opens and what command is sent. Push messages from LoginPage on
 * two MessagingCenter topics update the Status of the matching loaded program. The m_disposed flag
 * gates those handlers; it is cleared on each appearance, and OnDisappearing uses it to
 * unsubscribe once.
 */
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.DataLogic;
using AgriIot.Serve;
using Plugin.Segmented.Event;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.ShuifeiJi.Page.Program
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProgramSetingPage : ContentPage, IDataUpdatable
    {
        /// <summary>
        /// Load marker, accessed only through Thread.VolatileRead and VolatileWrite: 0 until the
        /// first RequestData in OnAppearing has finished, 1 afterwards. Later appearances, such as
        /// returning from a child page, skip the reload.
        /// </summary>
        int m_dataLoad=0;
        /// <summary>
        /// When true, the next OnAppearing reloads even after the first load. It is reset to false
        /// once that reload has run.
        /// </summary>
        public bool IsDataReUpdate { get; set; }
        private int m_deviceId = 0;
        /// <summary>
        /// True after OnDisappearing has unsubscribed or the back button has popped the page. The
        /// push handlers do nothing while it is true, and OnAppearing sets it back to false.
        /// </summary>
        private bool m_disposed = false;
        int m_currentSegment = 0; // 0  是普通   1 是轮灌
        /// <summary>
        /// Models of the list currently shown. Push handlers search it by Id. It is cleared and
        /// refilled on every successful load, whichever segment is active.
        /// </summary>
        List<DRANORORoundingComminProgramModel> m_dranoRoPrograms = new List<DRANORORoundingComminProgramModel>();
        /// <summary>
        /// The same list instance is handed to the detail and add pages, so they see its contents
        /// change when this page reloads.
        /// </summary>
        List<string> m_programNames = new List<string>(); //存储程序名称用于添加程序时，命名不允许重复

        public ProgramSetingPage(int devId)
        {
            InitializeComponent();
            // Semi-transparent black (alpha 0.7) backdrop for the add-program popup toggled by
            // ShowPopView.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            this.m_deviceId = devId;
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // The flag is written only after the awaited load. RequestData's loaders catch their
            // own exceptions, so a failed load still counts as loaded unless IsDataReUpdate is
            // set.
            if (Thread.VolatileRead(ref m_dataLoad) == 0 || IsDataReUpdate)
            {
                await RequestData();
                Thread.VolatileWrite(ref m_dataLoad, 1);
                IsDataReUpdate = false;
            }
            // Subscribes on every appearance. OnDisappearing unsubscribes both topics when
            // m_disposed is false, so subscriptions do not stack across normal appear/disappear
            // cycles.
            AddNotify();
            this.m_disposed = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (!m_disposed)
            {
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "common_program");
                MessagingCenter.Unsubscribe<LoginPage, MessagePushStatus>(this, "rounding_program");
                m_disposed = true;
            }
        }

        private void AddNotify()
        {
            // Each handler marshals to the main thread, locks this, and sets Status on the first
            // program whose Id matches. An unknown Id is ignored. Both topics update the same list
            // regardless of which segment is currently shown.
            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "common_program", delegate (LoginPage sender, MessagePushStatus model)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                foreach (var itemModel in m_dranoRoPrograms)
                                {
                                    if (model.Id == itemModel.Id)
                                    {
                                        itemModel.Status = model.Value;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); ;
                            }
                        }
                    }
                });
            });

            MessagingCenter.Subscribe<LoginPage, MessagePushStatus>(this, "rounding_program", delegate (LoginPage sender, MessagePushStatus model)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                foreach (var itemModel in m_dranoRoPrograms)
                                {
                                    if (model.Id == itemModel.Id)
                                    {
                                        itemModel.Status = model.Value;
                                        break;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常"); ;
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Takes the same lock as the push handlers. The m_disposed check lets repeated taps call
        /// PopAsync only once.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    this.Navigation.PopAsync();
                    m_disposed = true;
                }
            }
        }

        // 切换segement
        private async void SegmentedControl_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            // NewValue is the selected segment index; RequestData reads it to choose the loader.
            m_currentSegment = e.NewValue;
            await RequestData();
        }


        private async Task RequestData()
        {
            // The old list is cleared and the spinner shown before the request. The chosen loader
            // hides the spinner again on every path.
            this.lvw_program.ItemsSource = null;
            this.indicator.IsRunning = true;
            this.indicator.IsVisible = true;
            if (m_currentSegment == 1)  //轮灌
            {
                await RequestRoundProgramData();
            }
            else  //普通
            {
                await RequestCommonProgramData();
            }

        }

        private void LvwDevices_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is DRANORORoundingComminProgramModel)
            {
                DRANORORoundingComminProgramModel item = (DRANORORoundingComminProgramModel)e.Item;
                // ProgramType 0 is assigned only by RequestRoundProgramData and 1 only by
                // RequestCommonProgramData, so 0 opens the rounding detail page.
                if (item.ProgramType == 0)
                {
                    this.Navigation.PushAsync(new ProgramRoundInfoPage(this.m_deviceId, item, this,this.m_programNames));
                }
                else
                {
                    this.Navigation.PushAsync(new ProgramCommonInfoPage(this.m_deviceId, item, this,this.m_programNames));
                }
            }
            // Clearing the selection removes the row highlight after the tap has been handled.
            lvw_program.SelectedItem = null;
        }

        /// <summary>
        /// Loads rounding programs. On Status 0 it clears both shared lists, maps every
        /// RoundingProgram into a model with ProgramType 0, and records its name. It then fills
        /// m_dranoRoPrograms and the ListView on the main thread. A non-zero Status shows
        /// result.Msg and leaves the lists untouched. An exception shows a network alert.
        /// </summary>
        public async Task RequestRoundProgramData()
       {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerRoundProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    // Both lists are cleared before the null check. If Result is null, names and
                    // programs end up empty and the ListView stays cleared by RequestData.
                    m_programNames.Clear();
                    m_dranoRoPrograms.Clear();
                    RoundingProgram[] results = result.Result;
                    if (results != null)
                    {

                        List<DRANORORoundingComminProgramModel> dranoRoRoundingPrograms = new List<DRANORORoundingComminProgramModel>();
                        foreach (RoundingProgram pro in results)
                        {
                            // StartDate is normalised to yyyy-MM-dd through Convert.ToDateTime. If
                            // a value cannot be parsed, the exception lands in the catch below,
                            // leaving the lists partly built: names added so far remain, while
                            // m_dranoRoPrograms stays empty.
                            DRANORORoundingComminProgramModel itemModel = new DRANORORoundingComminProgramModel()
                            {
                                Id = pro.Id,
                                Name = pro.Name,
                                TriggerMode = pro.TriggerMode,
                                StartDate = Convert.ToDateTime(pro.StartDate).ToString("yyyy-MM-dd"),
                                StartTime = pro.StartTime,
                                TriggerPoints = pro.TriggerPoints,
                                StartValue = pro.StartValue,
                                StopValue = pro.StopValue,
                                MaxV = pro.MaxV,
                                CycleCount = pro.CycleCount,
                                CycleInterval = pro.CycleInterval,
                                Factor = pro.Factor,
                                RainStop = pro.RainStop,
                                FormulaId = pro.FormulaId,
                                Status = pro.Status,
                                ProgramType = 0
                            };

                            dranoRoRoundingPrograms.Add(itemModel);
                            m_programNames.Add(pro.Name);
                        }

                        // m_dranoRoPrograms and ItemsSource receive the same model instances, so a
                        // push-driven Status change alters the objects bound to the visible rows.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_dranoRoPrograms.AddRange(dranoRoRoundingPrograms);
                            this.lvw_program.ItemsSource = dranoRoRoundingPrograms;
                        });
                    }

                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // These lines repeat the hiding done after the try block; the spinner ends hidden
                // either way.
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        /// <summary>
        /// Same flow as RequestRoundProgramData for common programs. It sets ProgramType 1 and maps
        /// TimingMode, OpenTimes and ValvePoints instead of the start-date and cycle fields, so
        /// those stay at their defaults on these models.
        /// </summary>
        public async Task RequestCommonProgramData()
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerCommonProgramsAsync(m_deviceId);
                if (result.Status == 0)
                {
                    m_programNames.Clear();
                    m_dranoRoPrograms.Clear();
                    DRANOROCommonProgram[] results = result.Result;
                    if (results != null)
                    {

                        List<DRANORORoundingComminProgramModel> dranoRoCommonPrograms = new List<DRANORORoundingComminProgramModel>();
                        foreach (DRANOROCommonProgram pro in results)
                        {
                            DRANORORoundingComminProgramModel itemModel = new DRANORORoundingComminProgramModel()
                            {
                                Id = pro.Id,
                                Name = pro.Name,
                                TriggerMode = pro.TriggerMode,
                                TimingMode=pro.TimingMode,
                                OpenTimes = pro.OpenTimes,
                                TriggerPoints = pro.TriggerPoints,
                                StartValue = pro.StartValue,
                                StopValue = pro.StopValue,
                                MaxV = pro.MaxV,
                                Factor = pro.Factor,
                                FormulaId = pro.FormulaId,
                                Status = pro.Status,
                                ValvePoints = pro.ValvePoints,
                                ProgramType = 1
                            };

                            dranoRoCommonPrograms.Add(itemModel);
                            m_programNames.Add(pro.Name);
                        }
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            m_dranoRoPrograms.AddRange(dranoRoCommonPrograms);
                            this.lvw_program.ItemsSource = dranoRoCommonPrograms;
                        });
                    }

                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                indicator.IsRunning = false;
                indicator.IsVisible = false;
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
            indicator.IsRunning = false;
            indicator.IsVisible = false;
        }

        /// <summary>
        /// Closes the popup before pushing the add page, so it is hidden when the user navigates
        /// back.
        /// </summary>
        private void Normal_Tapped(object sender, EventArgs e)
        {
            ShowPopView(false);
            this.Navigation.PushAsync(new AddProgramPTPage(this.m_deviceId, this,this.m_programNames));
        }

        private void LunGuan_Tapped(object sender, EventArgs e)
        {
            ShowPopView(false);
            this.Navigation.PushAsync(new AddProgramLGPage(this.m_deviceId, this,this.m_programNames));
        }

        private void AddProgram_Tapped(object sender, EventArgs e)
        {
            ShowPopView(true);
        }

        /// <summary>
        /// Backdrop, group view and grid are always shown or hidden together.
        /// </summary>
        void ShowPopView(bool bShow)
        {
            bgStack.IsVisible = bShow;
            groupView.IsVisible = bShow;
            groupGrid.IsVisible = bShow;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopView(false);
        }

        /// <summary>
        /// Toggles a program: Command is 0 when BStatus is currently true and 1 otherwise. For
        /// rounding programs being switched on, the start date plus start time must be more than 5
        /// minutes ahead. For example, a 10:00 start checked at 09:56 gives 4 minutes, which is 5
        /// or less, so an alert is shown and nothing is sent.
        /// </summary>
        private async void CheckBoxView_Tapped(object sender, EventArgs e)
        {
            if (sender is StackLayout)
            {
                StackLayout stack = (StackLayout)sender;
                if (stack.BindingContext is DRANORORoundingComminProgramModel)
                {
                    DRANORORoundingComminProgramModel itemModel = (DRANORORoundingComminProgramModel)stack.BindingContext;
                    try
                    {
                        DRANOROProgramCommandInput dranoRoProgramCommandInput = new DRANOROProgramCommandInput()
                        {
                            Id = itemModel.Id,
                            Command = itemModel.BStatus ? 0 : 1,
                        };
                        if (itemModel.ProgramType == 0)
                        {
                            if (!itemModel.BStatus)
                            {
                               if ((itemModel.DtStartDate + itemModel.StartTimeSpan - DateTime.Now).TotalMinutes <= 5)
                               {
                                    DependencyService.Get<IMessage>().ShortAlert("程序开启时间应距离当前时间大于5分钟");
                                    return;
                               }
                            }
                            
                            // The command's ProgramType is the opposite of the list's ProgramType:
                            // rounding programs (0 here) are sent as 1, and common programs (1
                            // here) are sent as 0 below.
                            dranoRoProgramCommandInput.ProgramType = 1;
                            await ModifyProgramCommand(itemModel, dranoRoProgramCommandInput);
                        }
                        else
                        {
                            dranoRoProgramCommandInput.ProgramType = 0;
                            await ModifyProgramCommand(itemModel, dranoRoProgramCommandInput);
                        }
                    }
                    catch (Exception)
                    {
                        DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                    }
                }
            }
        }

        /// <summary>
        /// Sends the start/stop command. On Status 0 it copies the command into itemModel.Status so
        /// the row reflects the new state without reloading. Otherwise it shows the server message.
        /// It catches its own exceptions, so the caller's catch is normally not reached from here.
        /// </summary>
        private async Task ModifyProgramCommand(DRANORORoundingComminProgramModel itemModel, DRANOROProgramCommandInput input)
        {
            try
            {
                var result = await ApiClient.GetInstance().PutDRANORORoundProgramCommandAsync(m_deviceId, input);
                if (result.Status == 0)
                {
                    itemModel.Status = input.Command;
                    DependencyService.Get<IMessage>().ShortAlert("修改成功");
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }





    }
}
