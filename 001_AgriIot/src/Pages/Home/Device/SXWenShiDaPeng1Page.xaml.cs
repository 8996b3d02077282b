/*
 * Loads one greenhouse device's points from the API once and sorts them by their position in the
 * result into status lamps, an auto/manual control, four fan groups with forward/reverse controls,
 * and readings, then binds them as a WenshiDapeng1Model. "Analog" and "Digital" messages from
 * LoginPage update the matching point models in m_dictionary on the main thread and refresh lamps
 * or fan images; a "Digital" message also ends that point's pending switch operation. Tapping a
 * switch grid checks the system state and the direction interlock, then writes the opposite value
 * through RequestOpenClose. Each accepted write counts in m_switchCount until a Digital push or a
 * 10-second timeout clears it, and leaving the page is refused while that count is above zero.
 * Leaving unsubscribes both messages and sets m_disposed so that handlers already queued do
 * nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using AgriIot.Api;
using AgriIot.Api.Models;
using AgriIot.Common;
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Utils;
using AgriIot.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    /// <summary>
    /// 温室大棚
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng1Page : ContentPage
    {
        /// <summary>
        /// Fan group numbers 1 to 4. They are the values stored in m_fengjiStateImg and the cases
        /// in UpdateFengjiImage. Groups 1 and 2 are the OneFengji/TwoFengji control pairs, and
        /// groups 3 and 4 are the Waifan pairs.
        /// </summary>
        public const int Con_one = 1;
        public const int Con_two = 2;
        public const int Con_three = 3;
        public const int Con_four = 4;

        /// <summary>
        /// Pending-operation timers keyed by point Id. An entry is added after a write succeeds in
        /// RequestOpenClose. Its registered callback removes it when the token is cancelled, either
        /// by a Digital push for that point or by the 10-second timeout.
        /// </summary>
        private readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// Device id given by the caller; used to load points and to open BasicInfoPage.
        /// </summary>
        private int m_deviceId;
        /// <summary>
        /// Becomes true once the page is left. The push handlers and both back handlers read it
        /// under lock(this), so work queued before leaving is dropped.
        /// </summary>
        private bool m_disposed;
        /// <summary>
        /// Number of accepted writes still awaiting confirmation or timeout. It is changed only
        /// through Interlocked, and while it is above zero the back navigation is refused.
        /// </summary>
        private int m_switchCount;
        /// <summary>
        /// Stays 0 until the first PointInitAsync call finishes, then becomes 1. It is accessed
        /// with volatile reads and writes. It limits loading to one run and makes Switch_Toggled
        /// ignore taps until the BindingContext exists.
        /// </summary>
        private int m_dataLoad;
        /// <summary>
        /// Point model of the entry that last received focus, recorded by CustomEntry_Focused.
        /// </summary>
        private PointDataModel m_selectModel;
        /// <summary>
        /// Every loaded point keyed by Id, including points placed in no visible group. These are
        /// the same instances that are bound, so a push that changes an entry here updates the
        /// screen.
        /// </summary>
        private readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// Maps each fan control point Id to its group number from 1 to 4. An Id that is not
        /// present reads as 0 through TryGetValue, and such a point is ignored by
        /// UpdateFengjiImage.
        /// </summary>
        private readonly ConcurrentDictionary<long, int> m_fengjiStateImg = new ConcurrentDictionary<long, int>();

        public SXWenShiDaPeng1Page(string name, int id, string url)
        {
            InitializeComponent();
            // Background of the popup overlay: black with alpha 0.7.
            bgStack.BackgroundColor = new Color(0, 0, 0, 0.7);
            lblTitle.Text = name;
            m_deviceId = id;
            cus_wkview.WebURL = url;
            // Subscribing here, before any points are loaded, means pushes that arrive before
            // loading finishes find an empty m_dictionary and change nothing.
            AddNotify();
        }

        /// <summary>
        /// OnAppearing also runs when the page returns from HistoricalDataPage or BasicInfoPage, so
        /// the flag stops the points from being fetched again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Thread.VolatileRead(ref m_dataLoad)==0)
            {
                await PointInitAsync( m_deviceId);
                // The flag is set only after the await completes. PointInitAsync catches its own
                // exceptions, so the flag also becomes 1 after a failed load, and a later
                // appearance does not fetch again.
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }       
        }

        private void AddNotify()
        {
            // Handles pushed analog values. The sender type LoginPage and the message name must
            // match the publisher exactly, or nothing is received.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                // Bound properties are changed here, so the work is moved to the main thread. The
                // lambda runs later, possibly after the page was left.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(()=>
                {
                    lock (this)
                    {
                        // Drops messages that were queued before IbtnBack_Click or
                        // OnBackButtonPressed set m_disposed.
                        if (m_disposed)
                            return;
                        try
                        {
                            // Pushes for Ids that were not loaded for this device are not found
                            // and are ignored.
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel item))
                            {
                                item.Value = model.Value;
                                item.UpdateTime = model.Time;
                                // Only points with no unit and RwMode 0 change their lamp here.
                                // Other points keep their display state, and only Value and
                                // UpdateTime change.
                                UpdateAnologData(item);
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
            // Handles pushed switch states. These also confirm writes made by RequestOpenClose.
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(()=>
                {
                    lock (this)
                    {
                        if (m_disposed)
                            return;
                        try
                        {
                            if (m_dictionary.TryGetValue(model.PointId, out PointDataModel item))
                            {
                                // PointDataModel stores Value as a string, so the pushed value is
                                // converted.
                                item.Value = model.Value.ToString();
                                item.UpdateTime = model.Time;
                                // Clears the busy mark that RequestOpenClose set, so the point can
                                // be switched again.
                                item.Switching1 = false;
                                // RwMode 0 points are refreshed as status lamps; all others go to
                                // UpdateFengjiImage, which ignores any Id not in m_fengjiStateImg.
                                if (item.RwMode == 0)
                                {
                                    UpdateDigitalData(item);
                                }
                                else
                                {
                                    UpdateFengjiImage(item);
                                }
                                cus_wkview.Reload();
                                // Cancelling runs the callback registered in RequestOpenClose.
                                // That callback removes this entry, decrements m_switchCount and
                                // queues another Switching1 = false. Without this call, the
                                // operation would stay pending until the 10-second timeout.
                                if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource source))
                                {
                                    source.Cancel();
                                }
                            }
                        }
                        catch (Exception)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                        }
                    }
                });
            });
        }
        /// <summary>
        /// Toolbar back button. Leaving is refused while writes are pending. PopAsync is not
        /// awaited, and m_disposed is set under the lock so a second tap does nothing.
        /// </summary>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }

                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }            
        }

        /// <summary>
        /// Hardware back button. Returning true swallows the press while writes are pending or
        /// after the page was already left. Otherwise the page unsubscribes and lets the base class
        /// navigate back.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            lock (this)
            {
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return true;
                }
                else if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<LoginPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        #region event
        /// <summary>
        /// Decides whether remote control is allowed, checking by position in NormalModel, where
        /// positions 0 to 2 hold load points 0 to 2. Position 0 named with "远程" must be on,
        /// position 1 named with "故障" must have an integer Value of 0 or less, and position 2 named
        /// with "急停" must be on. A point at one of these positions without its keyword is not
        /// checked. The result is false when BindingContext is not a WenshiDapeng1Model or the list
        /// is empty.
        /// </summary>
        private bool CheckCurrentState(bool bcheckHandleAuto)
        {
            bool bret = false;
            if (BindingContext is WenshiDapeng1Model model)
            {
                List<PointDataModel> list = model.NormalModel;
                if (list.Count > 0)
                {
                    PointDataModel modelone = list[0];
                    if (modelone != null && modelone.Name.Contains("远程") && !modelone.BooleanValue)
                    {
                        return bret;
                    }

                    if (list.Count > 1)
                    {
                        PointDataModel modetwo = list[1];
                        // Example: list[1] is named with "故障" and has Value "3", so
                        // Convert.ToInt32 gives 3, which is above 0, and the method returns false.
                        if (modetwo != null && modetwo.Name.Contains("故障") && Convert.ToInt32(modetwo.Value) > 0)
                        {
                            return bret;
                        }
                    }

                    if (list.Count > 2)
                    {
                        PointDataModel modelthree = list[2];
                        if (modelthree != null && modelthree.Name.Contains("急停") && !modelthree.BooleanValue)
                        {
                            return bret;
                        }
                    }

                    // Fan switches pass true, so they are also blocked while AutoHandleControl is
                    // on. The auto grid passes false because it is the control that changes this
                    // state.
                    if (bcheckHandleAuto && model.AutoHandleControl != null && model.AutoHandleControl.BooleanValue)
                    {
                        return bret;
                    }
                    bret = true;
                }
            }
            return bret;
        }

        /// <summary>
        /// Sets Image, ValueColor and BooleanLamp from the point's state. The name keyword is
        /// tested in the order "远程", "故障", "急停", and the first match wins. The "故障" case compares
        /// the integer Value with 0, while the other two use BooleanValue. A point matching none of
        /// the keywords is left unchanged.
        /// </summary>
        private void UpdateDigitalData(PointDataModel point)
        {
            if (point != null)
            {
                if (point.Name.Contains("远程"))
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "远程";
                    }
                    else
                    {
                        point.Image = "bz_auto_gray.png";
                        point.ValueColor = ComConstants.Text_color_huise;
                        point.BooleanLamp = "本地";
                    }
                }
                else if (point.Name.Contains("故障"))
                {
                    if (Convert.ToInt32(point.Value) > 0)
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "故障";
                    }
                    else
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                }
                else if (point.Name.Contains("急停"))
                {
                    if (point.BooleanValue)
                    {
                        point.Image = "bz_auto_open.png";
                        point.ValueColor = ComConstants.Text_color_lvse;
                        point.BooleanLamp = "正常";
                    }
                    else
                    {
                        point.Image = "bz_stop_handle.png";
                        point.ValueColor = ComConstants.Text_color_hongse;
                        point.BooleanLamp = "急停";
                    }
                }
            }
        }

        /// <summary>
        /// Applies only to points with an empty Unit, RwMode 0 and a Value accepted by
        /// BitUtils.IsVoildInt. The values 0, 1 and 2 select one of three lamp states. Any other
        /// integer, or a point that fails a condition, keeps its current lamp, so readings with a
        /// unit show only their raw value.
        /// </summary>
        public void UpdateAnologData(PointDataModel point)
        {
            if (point != null)
            {
                if (String.IsNullOrEmpty(point.Unit))
                {
                    if (point.RwMode == 0)
                    {
                        if (BitUtils.IsVoildInt(point.Value))
                        {
                            switch (Convert.ToInt32(point.Value))
                            {
                                case 0:
                                    point.Image = "bz_auto_gray.png";
                                    point.ValueColor = ComConstants.Text_color_huise;
                                    point.BooleanLamp = "停";
                                    break;
                                case 1:
                                    point.Image = "bz_auto_open.png";
                                    point.ValueColor = ComConstants.Text_color_lvse;
                                    point.BooleanLamp = "开到位";
                                    break;
                                case 2:
                                    point.Image = "bz_stop_handle.png";
                                    point.ValueColor = ComConstants.Text_color_hongse;
                                    point.BooleanLamp = "关到位";
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the image of the fan group the changed control belongs to. Only the changed
        /// point is considered. If it is on, the image is fengji_zz.png when it is the group's
        /// forward (Zz) control and fengji_fz.png otherwise. If it is off, the image is
        /// fengji_s.png, whatever the partner's state. Example: a group 2 reverse point pushed on
        /// sets TwoFengjiImg to fengji_fz.png.
        /// </summary>
        private void UpdateFengjiImage(PointDataModel model)
        {
            // value stays 0 when the Id was not registered, and the block below is skipped.
            m_fengjiStateImg.TryGetValue(model.Id, out int value);
            if (value > 0)
            {
                if (BindingContext is WenshiDapeng1Model bindModel)
                {
                    PointDataModel tempZzModel;
                    PointDataModel tempFzModel;
                    switch (value)
                    {
                        case Con_one:
                            tempZzModel = bindModel.OneFengjiZzControlModel;
                            tempFzModel = bindModel.OneFengjiFzControlModel;
                            // When the group has no forward model, the group image is left as it
                            // is.
                            if (tempZzModel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (tempZzModel.Id == model.Id)
                                    {
                                        bindModel.OneFengjiImg = "fengji_zz.png";
                                    }
                                    else
                                    {
                                        bindModel.OneFengjiImg = "fengji_fz.png";
                                    }
                                }
                                else
                                {
                                    bindModel.OneFengjiImg = "fengji_s.png";
                                }
                            }
                            break;
                        case Con_two:
                            tempZzModel = bindModel.TwoFengjiZzControlModel;
                            tempFzModel = bindModel.TwoFengjiFzControlModel;
                            if (tempZzModel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (tempZzModel.Id == model.Id)
                                    {
                                        bindModel.TwoFengjiImg = "fengji_zz.png";
                                    }
                                    else
                                    {
                                        bindModel.TwoFengjiImg = "fengji_fz.png";
                                    }
                                }
                                else
                                {
                                    bindModel.TwoFengjiImg = "fengji_s.png";
                                }
                            }
                            break;
                        case Con_three:
                            tempZzModel = bindModel.OneFengjiWaifanZzControlModel;
                            tempFzModel = bindModel.OneFengjiWaifanZzControlModel;
                            if (tempZzModel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (tempZzModel.Id == model.Id)
                                    {
                                        bindModel.ThreeFengjiImg = "fengji_zz.png";
                                    }
                                    else
                                    {
                                        bindModel.ThreeFengjiImg = "fengji_fz.png";
                                    }
                                }
                                else
                                {
                                    bindModel.ThreeFengjiImg = "fengji_s.png";
                                }
                            }
                            break;
                        case Con_four:
                            tempZzModel = bindModel.TwoFengjiWaifanZzControlModel;
                            tempFzModel = bindModel.TwoFengjiWaifanFzControlModel;
                            if (tempZzModel != null)
                            {
                                if (model.BooleanValue)
                                {
                                    if (tempZzModel.Id == model.Id)
                                    {
                                        bindModel.FourFengjiImg = "fengji_zz.png";
                                    }
                                    else
                                    {
                                        bindModel.FourFengjiImg = "fengji_fz.png";
                                    }
                                }
                                else
                                {
                                    bindModel.FourFengjiImg = "fengji_s.png";
                                }
                            }
                            break;
                    }                   
                }
            }            
        }

        /// <summary>
        /// Opens the history page of the point bound to the tapped grid. Taps from other sender
        /// types are ignored.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid img)
            {
                if (img.BindingContext is PointDataModel model)
                {
                    // PushAsync is not awaited, so nothing here waits for the navigation.
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }               
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// One handler serves the auto grid and all eight fan direction grids, which are told apart
        /// by reference comparison with the named grids.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            // Taps are ignored until loading has finished and the BindingContext holds a
            // WenshiDapeng1Model.
            if (Thread.VolatileRead(ref m_dataLoad)==0)
            {
                return;
            }
            if (sender is Grid grid)
            {
                if (grid.BindingContext is WenshiDapeng1Model model)
                {
                    PointDataModel controlModel = null;
                    if (grid == grid_auto)
                    {
                        if (!CheckCurrentState(false))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        controlModel = model.AutoHandleControl;
                    }
                    else
                    {
                        if (!CheckCurrentState(true))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                            return;
                        }
                        // Interlock: a direction of a group can be commanded only while the
                        // opposite direction is off. Example: tapping sw_zz_1 while
                        // OneFengjiFzControlModel is on shows the alert and sends nothing, so
                        // reverse must be stopped before forward can start.
                        if (grid == sw_zz_1 || grid == sw_fz_1)
                        {
                            PointDataModel modelone = model.OneFengjiZzControlModel;
                            PointDataModel modetwo = model.OneFengjiFzControlModel;
                            if (grid == sw_zz_1)
                            {
                                if (modetwo.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modelone;
                            }
                            else
                            {
                                if (modelone.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modetwo;
                            }
                        }
                        else if (grid == sw_zz_2 || grid == sw_fz_2)
                        {
                            PointDataModel modelone = model.TwoFengjiZzControlModel;
                            PointDataModel modetwo = model.TwoFengjiFzControlModel;
                            if (grid == sw_zz_2)
                            {
                                if (modetwo.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modelone;
                            }
                            else
                            {
                                if (modelone.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modetwo;
                            }
                        }
                        else if (grid == sw_zz_3 || grid == sw_fz_3)
                        {
                            PointDataModel modelone = model.OneFengjiWaifanZzControlModel;
                            PointDataModel modetwo = model.OneFengjiWaifanFzControlModel;
                            if (grid == sw_zz_3)
                            {
                                if (modetwo.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modelone;
                            }
                            else
                            {
                                if (modelone.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modetwo;
                            }
                        }
                        else if (grid == sw_zz_4 || grid == sw_fz_4)
                        {
                            PointDataModel modelone = model.TwoFengjiWaifanZzControlModel;
                            PointDataModel modetwo = model.TwoFengjiWaifanFzControlModel;
                            if (grid == sw_zz_4)
                            {
                                if (modetwo.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modelone;
                            }
                            else
                            {
                                if (modelone.BooleanValue)
                                {
                                    DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                    return;
                                }
                                controlModel = modetwo;
                            }
                        }
                    }   
                    // controlModel stays null for a grid that matches none of the branches, and
                    // then nothing is sent.
                    if (controlModel != null)
                    {
                        // Sends the opposite of the current state: a point that is on is sent "0",
                        // and a point that is off is sent "1".
                        if (controlModel.BooleanValue)
                        {
                            await RequestOpenClose(controlModel, false);
                        }
                        else
                        {
                            await RequestOpenClose(controlModel, true);
                        }
                    }
                }
            }
        }

        #endregion event

        #region http

        /// <summary>
        /// Fetches the device's points and sorts them by their index in the result. Indexes 0 to 2
        /// are lamps and index 3 is the auto/manual control. Indexes 4 to 7 are plain list items.
        /// Indexes 17 to 24 are four forward/reverse fan pairs, and indexes 25 to 28 are analog
        /// items. Every point also goes into m_dictionary for push updates. The model is bound at
        /// the end, even when the status is not 0.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            var retModel = new WenshiDapeng1Model();
            try
            {
                // Clearing first means only this load's point instances receive pushes.
                m_dictionary.Clear();
                var points = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                // A non-zero status skips filling the model, but the empty model is still bound,
                // so CheckCurrentState later finds no points and refuses control.
                if (points.Status == 0)
                {
                    IotPoint[] result = points.Result;
                    if (result != null)
                    {
                        // ncount is the index in the server result, so the screen layout depends
                        // entirely on the order the server returns the points in.
                        int ncount = 0;
                        List<PointDataModel> list = new List<PointDataModel>();
                        foreach (var item in result)
                        {
                            var model = new PointDataModel
                            {
                                Id = item.Id,
                                Name = item.Name,
                                SignalType = item.SignalType,
                                DataType = item.DataType,
                                RwMode = item.RwMode,
                                Store = item.Store,
                                Value = item.Value,
                                Unit = item.Unit,
                                UpdateTime = Convert.ToDateTime(item.UpdateTime).ToString("yyyy-MM-dd HH:mm:ss")
                            };
                            switch (ncount)
                            {
                                case 0:
                                    UpdateDigitalData(model);
                                    // Inserting at 0, 1 and 2 in this order is the same as
                                    // appending, because at those moments the list holds exactly
                                    // 0, 1 and 2 items.
                                    list.Insert(0, model);
                                    break;
                                case 1:
                                    UpdateDigitalData(model);
                                    list.Insert(1, model);
                                    break;
                                case 2:
                                    UpdateDigitalData(model);
                                    list.Insert(2, model);
                                    break;
                                case 3:
                                    // Index 3 is kept out of NormalModel and used by the auto grid
                                    // and by CheckCurrentState.
                                    retModel.AutoHandleControl = model;
                                    break;
                                case 4:
                                case 5:
                                case 6:
                                case 7:
                                    // Indexes 4 to 7 are listed after the three lamps without any
                                    // display update, so they show their raw values.
                                    list.Add(model);
                                    break;
                                // In each pair of indexes, the first is the forward (Zz) control
                                // and the second the reverse (Fz) control. The group image comes
                                // from the name: a point that is on and whose name contains "开"
                                // gives fengji_zz.png, and any other point that is on gives
                                // fengji_fz.png. The second point of a pair overwrites an image
                                // set by the first.
                                case 17:
                                case 18:
                                    if (ncount == 17)
                                    {
                                        retModel.OneFengjiZzControlModel = model;
                                    }
                                    else
                                    {
                                        retModel.OneFengjiFzControlModel = model;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.OneFengjiImg = "fengji_zz.png";
                                        }
                                    }
                                    else
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.OneFengjiImg = "fengji_fz.png";
                                        }
                                    }
                                    break;
                                case 19:
                                case 20:
                                    if (ncount == 19)
                                    {
                                        retModel.TwoFengjiZzControlModel = model;
                                    }
                                    else
                                    {
                                        retModel.TwoFengjiFzControlModel = model;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.TwoFengjiImg = "fengji_zz.png";
                                        }
                                    }
                                    else
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.TwoFengjiImg = "fengji_fz.png";
                                        }
                                    }
                                    break;
                                case 21:
                                case 22:
                                    if (ncount == 21)
                                    {
                                        retModel.OneFengjiWaifanZzControlModel = model;
                                    }
                                    else
                                    {
                                        retModel.OneFengjiWaifanFzControlModel = model;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.ThreeFengjiImg = "fengji_zz.png";
                                        }
                                    }
                                    else
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.ThreeFengjiImg = "fengji_fz.png";
                                        }
                                    }
                                    break;
                                case 23:
                                case 24:
                                    if (ncount == 23)
                                    {
                                        retModel.TwoFengjiWaifanZzControlModel = model;
                                    }
                                    else
                                    {
                                        retModel.TwoFengjiWaifanFzControlModel = model;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.FourFengjiImg = "fengji_zz.png";
                                        }
                                    }
                                    else
                                    {
                                        if (model.BooleanValue)
                                        {
                                            retModel.FourFengjiImg = "fengji_fz.png";
                                        }
                                    }
                                    break;
                                case 25:
                                case 26:
                                case 27:
                                case 28:
                                    // Indexes 25 to 28 get the analog lamp rules before being
                                    // listed.
                                    UpdateAnologData(model);
                                    list.Add(model);
                                    break;
                                // Indexes 8 to 16 and above 28 are not shown, but they are still
                                // added to m_dictionary below.
                                default:
                                    break;
                            }
                            // TryAdd keeps the first model when two points share an Id.
                            m_dictionary.TryAdd(model.Id, model);
                            ncount++;
                        }

                        // A group with no control that is on, or with no points at all, gets the
                        // stopped image.
                        string noModelImg = "fengji_s.png";

                        if (String.IsNullOrEmpty(retModel.OneFengjiImg))
                        {
                            retModel.OneFengjiImg = noModelImg;
                        }
                        if (String.IsNullOrEmpty(retModel.TwoFengjiImg))
                        {
                            retModel.TwoFengjiImg = noModelImg;
                        }
                        if (String.IsNullOrEmpty(retModel.ThreeFengjiImg))
                        {
                            retModel.ThreeFengjiImg = noModelImg;
                        }
                        if (String.IsNullOrEmpty(retModel.FourFengjiImg))
                        {
                            retModel.FourFengjiImg = noModelImg;
                        }                    
                        // Both controls of each group map to the same group number, so a push for
                        // either one lets UpdateFengjiImage redraw that group.
                        if (retModel.OneFengjiZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiZzControlModel.Id, Con_one);
                        }
                        if (retModel.OneFengjiFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiFzControlModel.Id, Con_one);
                        }
                        if (retModel.TwoFengjiZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiZzControlModel.Id, Con_two);
                        }
                        if (retModel.TwoFengjiFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiFzControlModel.Id, Con_two);
                        }
                        if (retModel.OneFengjiWaifanZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanZzControlModel.Id, Con_three);
                        }
                        if (retModel.OneFengjiWaifanFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.OneFengjiWaifanFzControlModel.Id, Con_three);
                        }
                        if (retModel.TwoFengjiWaifanZzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanZzControlModel.Id, Con_four);
                        }
                        if (retModel.TwoFengjiWaifanFzControlModel != null)
                        {
                            m_fengjiStateImg.TryAdd(retModel.TwoFengjiWaifanFzControlModel.Id, Con_four);
                        }
                        retModel.NormalModel = list;
                    }
                }
                // Assigning BindingContext refreshes every binding at once. If an exception occurs
                // earlier, the context is not replaced and only the alert is shown.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Writes "1" when bValue is true and "0" when it is false. A user Level above 3 is refused
        /// before any request is made, and so is a point already marked as switching. After the
        /// server accepts the write, the point stays busy until a Digital push or the timeout. A
        /// non-zero status shows the server's message and leaves no pending state.
        /// </summary>
        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            string value01 = "1";
            string value02 = "0";

            if (ApiClient.GetInstance().Level > 3)//权限限制
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {                
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }               
                string tempValue = value02;
                if (bValue)
                {
                    tempValue = value01;
                }           
                Result result = await ApiClient.GetInstance().SetPointValueAsync(point.Id, tempValue);
                if (result.Status == 0)
                {
                    // The counter is incremented only after the server has accepted the write. The
                    // matching decrement happens in the callback below.
                    Interlocked.Increment(ref m_switchCount);
                    point.Switching1 = true;
                    // The source cancels itself after 10 * 1000 ms, so an operation with no
                    // confirming push is released after 10 seconds.
                    var tokenSource = new CancellationTokenSource(10 * 1000);//10秒后超时
                    // The Digital handler looks up this entry by point Id to end the wait early.
                    m_tokenSources.TryAdd(point.Id, tokenSource);
                    // The callback runs once, when the token is cancelled either by the timer or
                    // by the Digital handler. A timer cancellation may run it off the main thread,
                    // so Switching1 is reset through BeginInvokeOnMainThread.
                    tokenSource.Token.Register(() =>
                    {
                        m_tokenSources.TryRemove(point.Id, out CancellationTokenSource source);
                        Interlocked.Decrement(ref m_switchCount);
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(()=> point.Switching1 = false);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(result.Msg);
                }
            }
            catch (Exception)
            {
                // An exception from the request shows this alert and starts no pending state, so
                // m_switchCount is unchanged.
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }

        #endregion http

        #region popview

        /// <summary>
        /// The system keyboard is hidden and the page's popup is shown instead. The point's current
        /// value becomes the placeholder, and the point is recorded in m_selectModel.
        /// </summary>
        private void CustomEntry_Focused(object sender, FocusEventArgs e)
        {
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            if (sender is CustomEntry entry)
            {
                if (entry.BindingContext is PointDataModel model)
                {
                    ShowPopViews(true, model.Value);
                    m_selectModel = model;
                }
            }
        }

        /// <summary>
        /// The overlay, group view and popup are always shown or hidden together. defvalue is used
        /// only when showing.
        /// </summary>
        private void ShowPopViews(bool bshow, string defvalue)
        {
            if (bshow)
            {
                bgStack.IsVisible = true;
                groupView.IsVisible = true;
                pop_view.IsVisible = true;
                Entry_Number.Placeholder = defvalue;
            }
            else
            {
                bgStack.IsVisible = false;
                groupView.IsVisible = false;
                pop_view.IsVisible = false;
            }
        }

        #endregion popview
    }
}
