/*
 * Shows one device's points and sends on/off commands to its control points. On first appearance,
 * PointInitAsync loads the device's points from the API, places each by its position in the
 * returned array into a WenshiDapeng2Model that becomes the BindingContext, and indexes every
 * point by id in m_dictionary. "Analog" and "Digital" messages update those same point objects on
 * the main thread. A "Digital" message also confirms a pending command by cancelling its token.
 * Switch taps pass a system-state check and a direction interlock, then RequestOpenClose sends the
 * value and tracks a 10-second wait in m_tokenSources and m_switchCount. Leaving the page is
 * refused while any wait is open.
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
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AgriIot.Pages.Home.Device
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SXWenShiDaPeng2Page : ContentPage
    {
        /// <summary>
        /// One token per point id whose command the server accepted but the device has not yet
        /// confirmed. The token's callback removes its entry, either on the 10-second timeout or
        /// when a "Digital" message for that point cancels it.
        /// </summary>
        readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();
        /// <summary>
        /// Every loaded point, keyed by point id and shared with the BindingContext model. Pushed
        /// messages for ids not found here are ignored.
        /// </summary>
        readonly ConcurrentDictionary<long, PointDataModel> m_dictionary = new ConcurrentDictionary<long, PointDataModel>();
        /// <summary>
        /// Maps each of the six direction-control point ids to its group number, 1 to 3, for
        /// UpdateFengjiImage. An id that is absent reads as 0, which means no group.
        /// </summary>
        readonly ConcurrentDictionary<long, int> m_mianbeiStateImg = new ConcurrentDictionary<long, int>();
        int m_deviceId;
        /// <summary>
        /// Set once when the page is left. Message callbacks already queued on the main thread
        /// check it and return without touching the model.
        /// </summary>
        bool m_disposed;
        /// <summary>
        /// Number of accepted commands still awaiting confirmation or timeout. It is changed with
        /// Interlocked because the timeout callback can run off the main thread.
        /// </summary>
        int m_switchCount;
        /// <summary>
        /// Stays 0 until the first PointInitAsync finishes. Switch_Toggled ignores taps while it is
        /// 0.
        /// </summary>
        int m_dataLoad;
        /// <summary>
        /// Subscribes before any points are loaded. A message that arrives before PointInitAsync
        /// fills m_dictionary matches nothing and is dropped.
        /// </summary>
        public SXWenShiDaPeng2Page(string name, int id, string url)
        {
            InitializeComponent();
            this.lblTitle.Text = name;
            this.m_deviceId = id;
            cus_wkview.WebURL = url;
            AddNotify();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The flag is set only after the await returns, so appearing again before the load
            // ends starts another load, which clears m_dictionary first. PointInitAsync catches
            // its own exceptions, so the flag is also set after a failed load, and later
            // appearances do not reload.
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                await PointInitAsync(m_deviceId);
                Thread.VolatileWrite(ref m_dataLoad, 1);
            }
        }

        private void AddNotify()
        {
            MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog",
                (sender, model) =>
                {
                    // Bound point properties are changed here, so the update is marshalled to the
                    // main thread.
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (m_disposed) return;
                            try
                            {
                                // Only the value and time of an already loaded point change.
                                // Analog pushes do not recompute lamp text or images.
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel dataModel))
                                {
                                    dataModel.Value = model.Value;
                                    dataModel.UpdateTime = model.Time;
                                    cus_wkview.Reload();
                                }
                            }
                            catch (Exception)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    });
                });
            MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital",
                (sender, model) =>
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        lock (this)
                        {
                            if (m_disposed) return;
                            try
                            {
                                if (m_dictionary.TryGetValue(model.PointId, out PointDataModel dataModel))
                                {
                                    // Digital values arrive non-string and are stored as their
                                    // string form, the same form the loaded points use.
                                    dataModel.Value = model.Value.ToString();
                                    dataModel.UpdateTime = model.Time;
                                    // This message is the device's confirmation, so the point's
                                    // in-progress flag is cleared here rather than waiting for the
                                    // timeout.
                                    dataModel.Switching1 = false;
                                    // Points with RwMode 0 are status points and get lamp text and
                                    // colour. Every other mode is treated as a direction control,
                                    // and its group image is refreshed.
                                    if (dataModel.RwMode == 0)
                                    {
                                        UpdateDigitalData(dataModel);
                                    }
                                    else
                                    {
                                        UpdateFengjiImage(dataModel);
                                    }
                                    // Cancel runs the callback registered in RequestOpenClose.
                                    // That callback removes this entry, decrements m_switchCount
                                    // and queues another clear of Switching1, which ends the wait
                                    // before the 10-second timeout.
                                    if (m_tokenSources.TryGetValue(model.PointId, out CancellationTokenSource tokenSource))
                                    {
                                        tokenSource.Cancel();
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
        /// Allows remote control only when the bound model has at least one status point and the
        /// first three status points pass their checks. A point whose name contains 远程 must be on,
        /// a point whose name contains 故障 must have a value of 0 or less, and a point whose name
        /// contains 急停 must be on. Example: if entry 1 is the 故障 point with Value "2",
        /// Convert.ToInt32 gives 2 &gt; 0 and the method returns false. An entry whose name lacks
        /// its marker is not checked.
        /// </summary>
        private bool CheckCurrentState()
        {
            bool result = false;
            if (BindingContext is WenshiDapeng2Model model)
            {
                List<PointDataModel> analogModels = model.NormalModel;
                if (analogModels.Count > 0)
                {
                    PointDataModel temp1 = analogModels[0];
                    if (temp1 != null && temp1.Name.Contains("远程") && !temp1.BooleanValue)
                    {
                        return result;
                    }
                    if (analogModels.Count > 1)
                    {
                        PointDataModel temp2 = analogModels[1];
                        if (temp2 != null && temp2.Name.Contains("故障"))
                        {
                            if (Convert.ToInt32(temp2.Value) > 0)
                            {
                                return result;
                            }
                        }
                    }
                    if (analogModels.Count > 2)
                    {
                        PointDataModel temp3 = analogModels[2];
                        if (temp3 != null && temp3.Name.Contains("急停") && !temp3.BooleanValue)
                        {
                            return result;
                        }
                    }
                    result = true;
                }
            }
            return result;
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // While any command awaits confirmation, the page stays open so the timeout
                // callbacks still have a live page to update.
                if (m_switchCount > 0)
                {
                    DependencyService.Get<IMessage>().ShortAlert("任务正在执行");
                    return;
                }
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    Navigation.PopAsync();
                    // Set after PopAsync is started, so every later message callback on this page
                    // exits early.
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press and keeps the page. Falling through to
        /// the base implementation lets the navigation proceed.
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
                if (!m_disposed)
                {
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelDigital>(this, "Digital");
                    MessagingCenter.Unsubscribe<MainTabbedPage, MessagePushModelAnalog>(this, "Analog");
                    m_disposed = true;
                }
                else
                {
                    // When the page has already been marked as left, the press is consumed so the
                    // page is not popped a second time.
                    return true;
                }
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Chooses the status display from the marker in the point's name. 远程 shows on as green 远程
        /// and off as grey 本地. 故障 shows a value above 0 as red 故障 and anything else as green 正常. 急停
        /// shows on as green 正常 and off as red 急停. A point with none of these markers keeps its
        /// current display.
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
                    // The string value is parsed with Convert.ToInt32, so a non-numeric value
                    // throws. Both callers catch the exception and show the network alert.
                    // Example: Value "0" fails the > 0 test and shows green 正常.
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
        /// Only unitless, RwMode 0 points whose value BitUtils.IsVoildInt accepts get lamp states.
        /// Example: Value "1" becomes the green 开到位 lamp and "2" the red 关到位 lamp. Any other
        /// integer leaves the display unchanged.
        /// </summary>
        public void UpdateAnologData(PointDataModel point)
        {
            if (point != null && string.IsNullOrEmpty(point.Unit))
            {
                if (point.RwMode == 0 && string.IsNullOrEmpty(point.Unit) && BitUtils.IsVoildInt(point.Value))
                {
                    int nValue = Convert.ToInt32(point.Value);
                    switch (nValue)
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
                    }
                }
            }
        }
        /// <summary>
        /// Finds the group of the confirmed control point through m_mianbeiStateImg, then sets that
        /// group's image. On shows the zz image if this point is the group's Zz control and the fz
        /// image otherwise. Off shows the stopped image. Example: a Digital push with value 1 for
        /// group 2's Fz point sets TwoMianBeiImg to fengji_fz.png. A later push with value 0 for
        /// either point of the pair sets it back to fengji_s.png.
        /// </summary>
        private void UpdateFengjiImage(PointDataModel model)
        {
            // Ids that are not direction controls leave state at 0, so nothing changes.
            m_mianbeiStateImg.TryGetValue(model.Id, out int state);
            if (state > 0)
            {
                WenshiDapeng2Model retModel = BindingContext as WenshiDapeng2Model;
                switch (state)
                {
                    case 1:
                        var temp1 = retModel.OneMianBeiZzControlModel;
                        var temp2 = retModel.OneMianBeiFzControlModel;
                        if (temp1 != null)
                        {
                            // The image follows only the point in this message. It does not check
                            // the other direction of the pair.
                            if (model.BooleanValue)
                            {
                                if (temp1.Id == model.Id)
                                {
                                    retModel.OneMianBeiImg = "fengji_zz.png";
                                }
                                else
                                {
                                    retModel.OneMianBeiImg = "fengji_fz.png";
                                }
                            }
                            else
                            {
                                retModel.OneMianBeiImg = "fengji_s.png";
                            }
                        }
                        break;
                    case 2:
                        var t1 = retModel.TwoMianBeiZzControlModel;
                        var t2 = retModel.TwoMianBeiFzControlModel;
                        if (t1 != null)
                        {
                            if (model.BooleanValue)
                            {
                                if (t1.Id == model.Id)
                                {
                                    retModel.TwoMianBeiImg = "fengji_zz.png";
                                }
                                else
                                {
                                    retModel.TwoMianBeiImg = "fengji_fz.png";
                                }
                            }
                            else
                            {
                                retModel.TwoMianBeiImg = "fengji_s.png";
                            }
                        }
                        break;
                    case 3:
                        var m1 = retModel.ThreeMianBeiZzControlModel;
                        var m2 = retModel.ThreeMianBeiFzControlModel;
                        if (m1 != null)
                        {
                            if (model.BooleanValue)
                            {
                                if (m1.Id == model.Id)
                                {
                                    retModel.ThreeMianBeiImg = "fengji_zz.png";
                                }
                                else
                                {
                                    retModel.ThreeMianBeiImg = "fengji_fz.png";
                                }
                            }
                            else
                            {
                                retModel.ThreeMianBeiImg = "fengji_s.png";
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Each tappable row's Grid is bound to one PointDataModel. Tapping the row opens that
        /// point's history, using its id, name and unit.
        /// </summary>
        private void text_Click(object sender, EventArgs e)
        {
            if (sender is Grid grid)
            {
                PointDataModel model = grid.BindingContext as PointDataModel;
                if (model != null)
                {
                    Navigation.PushAsync(new HistoricalDataPage(model.Id, model.Name, model.Unit));
                }
            }
        }

        private void IbtnMore_Click(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new BasicInfoPage(m_deviceId));
        }

        /// <summary>
        /// Each tappable control Grid is bound to the whole page model, and the sender decides
        /// which control point to drive. Tapping a point that is on sends 0, and tapping one that
        /// is off sends 1.
        /// </summary>
        private async void Switch_Toggled(object sender, EventArgs e)
        {
            if (Thread.VolatileRead(ref m_dataLoad) == 0)
            {
                return;
            }
            if (!CheckCurrentState())
            {
                DependencyService.Get<IMessage>().ShortAlert("当前系统状态，不支持手机端远程操作");
                return;
            }
            if (sender is Grid grid)
            {
                if (grid.BindingContext is WenshiDapeng2Model model)
                {
                    PointDataModel pointModel = null;
                    // Interlock for each group: one direction may not be started while the
                    // opposite direction of the same group is on. Example: tapping sw_fz_1 while
                    // OneMianBeiZzControlModel is on shows the alert and sends nothing.
                    if (grid == sw_zz_1 || grid == sw_fz_1)
                    {
                        var temp1 = model.OneMianBeiZzControlModel;
                        var temp2 = model.OneMianBeiFzControlModel;
                        if (grid == sw_zz_1)
                        {
                            if (temp2.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = temp1 as PointDataModel;
                        }
                        else
                        {
                            if (temp1.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = temp2 as PointDataModel;
                        }
                    }
                    else if (grid == sw_zz_2 || grid == sw_fz_2)
                    {
                        var t1 = model.TwoMianBeiZzControlModel;
                        var t2 = model.TwoMianBeiFzControlModel;
                        if (grid == sw_zz_2)
                        {
                            if (t2.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = t1 as PointDataModel;
                        }
                        else
                        {
                            if (t1.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = t2 as PointDataModel;
                        }
                    }
                    else if (grid == sw_zz_3 || grid == sw_fz_3)
                    {
                        var m1 = model.ThreeMianBeiZzControlModel;
                        var m2 = model.ThreeMianBeiFzControlModel;
                        if (grid == sw_zz_3)
                        {
                            if (m2.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = m1 as PointDataModel;
                        }
                        else
                        {
                            if (m1.BooleanValue)
                            {
                                DependencyService.Get<IMessage>().ShortAlert("请先操作至停，再控制");
                                return;
                            }
                            pointModel = m2 as PointDataModel;
                        }
                    }
                    else if (grid == grid_buguang)
                    {
                        // The two single controls have no opposite direction, so they skip the
                        // interlock.
                        pointModel = model.BuguangHandleControl as PointDataModel;
                    }
                    else if (grid == grid_xunzheng)
                    {
                      pointModel = model.XunzhengHandleControl as PointDataModel;
                    }
                    // A tap on a grid that matches no known control leaves pointModel null and
                    // sends nothing.
                    if (pointModel != null)
                    {
                        if (pointModel.BooleanValue)
                        {
                            await RequestOpenClose(pointModel, false);
                        }
                        else
                        {
                            await RequestOpenClose(pointModel, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the bound model purely from each point's position in the API result. Positions 0
        /// to 2 are status points, 9 to 14 are three groups of Zz/Fz pairs, 15 and 16 are single
        /// controls, and 17 to 19 are extra status values. Positions 3 to 8 and any past 19 are
        /// only indexed in m_dictionary, where they can still receive pushes.
        /// </summary>
        private async Task PointInitAsync(int id)
        {
            WenshiDapeng2Model retModel = new WenshiDapeng2Model();
            try
            {
                // Clearing first ensures a reload replaces earlier point objects, so pushes update
                // the points that are actually bound.
                m_dictionary.Clear();
                ArrayResult<IotPoint> retResult = await ApiClient.GetInstance().GetDevicePointsAsync(id);
                if (retResult.Status == 0)
                {
                    IotPoint[] iotPoints = retResult.Result;
                    if (iotPoints != null)
                    {
                        int i = 0;
                        PointDataModel temp = new PointDataModel();
                        List<PointDataModel> analogModels = new List<PointDataModel>();
                        foreach (var item in iotPoints)
                        {
                            PointDataModel dataModel = new PointDataModel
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
                            // The status list gets positions 0 to 2 at indexes 0 to 2 and then
                            // appends 17 to 19 after them. This keeps the first three entries in
                            // the order CheckCurrentState reads them.
                            switch (i)
                            {
                                case 0:
                                    UpdateDigitalData(dataModel);
                                    analogModels.Insert(0, dataModel);
                                    break;
                                case 1:
                                    UpdateDigitalData(dataModel);
                                    analogModels.Insert(1, dataModel);
                                    break;
                                case 2:
                                    UpdateDigitalData(dataModel);
                                    analogModels.Insert(2, dataModel);
                                    break;
                                case 9:
                                case 10:
                                    if (i == 9)
                                    {
                                        retModel.OneMianBeiZzControlModel = dataModel;
                                    }
                                    else if (i == 10)
                                    {
                                        retModel.OneMianBeiFzControlModel = dataModel;
                                    }
                                    // The group image follows whichever point of the pair is on. A
                                    // name containing 开 gives the zz image and any other name
                                    // gives the fz image, so the choice depends on the name, not
                                    // on which slot the point fills. If both are on, the later
                                    // position wins.
                                    if (item.Name.Contains("开"))
                                    {
                                        if (dataModel.BooleanValue)
                                        {
                                            retModel.OneMianBeiImg = "fengji_zz.png";
                                        }
                                    }else if (dataModel.BooleanValue)
                                    {
                                        retModel.OneMianBeiImg = "fengji_fz.png";
                                    }
                                    break;
                                case 11:
                                case 12:
                                    if (i == 11)
                                    {
                                        retModel.TwoMianBeiZzControlModel = dataModel;
                                    }
                                    else if (i == 12)
                                    {
                                        retModel.TwoMianBeiFzControlModel = dataModel;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (dataModel.BooleanValue)
                                        {
                                            retModel.TwoMianBeiImg = "fengji_zz.png";
                                        }
                                    }else if (dataModel.BooleanValue)
                                    {
                                        retModel.TwoMianBeiImg = "fengji_fz.png";
                                    }
                                    break;
                                case 13:
                                case 14:
                                    if (i == 13)
                                    {
                                        retModel.ThreeMianBeiZzControlModel = dataModel;
                                    }
                                    else if (i == 14)
                                    {
                                        retModel.ThreeMianBeiFzControlModel = dataModel;
                                    }
                                    if (item.Name.Contains("开"))
                                    {
                                        if (dataModel.BooleanValue)
                                        {
                                            retModel.ThreeMianBeiImg = "fengji_zz.png";
                                        }
                                    }else if (dataModel.BooleanValue)
                                    {
                                        retModel.ThreeMianBeiImg = "fengji_fz.png";
                                    }
                                    break;
                                case 15:
                                    retModel.BuguangHandleControl = dataModel;
                                    break;
                                case 16:
                                    retModel.XunzhengHandleControl = dataModel;
                                    break;
                                case 17:
                                case 18:
                                case 19:
                                    UpdateAnologData(dataModel);
                                    analogModels.Add(dataModel);
                                    break;
                            }
                            m_dictionary.TryAdd(dataModel.Id, dataModel);
                            i++;
                        }
                        // A group with neither point on, or with no points loaded, shows the
                        // stopped image.
                        if (string.IsNullOrEmpty(retModel.OneMianBeiImg))
                        {
                            retModel.OneMianBeiImg = "fengji_s.png";
                        }
                        if (string.IsNullOrEmpty(retModel.TwoMianBeiImg))
                        {
                            retModel.TwoMianBeiImg = "fengji_s.png";
                        }
                        if (string.IsNullOrEmpty(retModel.ThreeMianBeiImg))
                        {
                            retModel.ThreeMianBeiImg = "fengji_s.png";
                        }
                        // Registers each loaded direction control under its group number for
                        // push-driven image updates. TryAdd keeps the mapping from an earlier load
                        // if the same id loads again.
                        if (retModel.OneMianBeiZzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.OneMianBeiZzControlModel.Id, 1);
                        }
                        if (retModel.OneMianBeiFzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.OneMianBeiFzControlModel.Id, 1);
                        }
                        if (retModel.TwoMianBeiZzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.TwoMianBeiZzControlModel.Id, 2);
                        }
                        if (retModel.TwoMianBeiFzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.TwoMianBeiFzControlModel.Id, 2);
                        }
                        if (retModel.ThreeMianBeiZzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.ThreeMianBeiZzControlModel.Id, 3);
                        }
                        if (retModel.ThreeMianBeiFzControlModel != null)
                        {
                            m_mianbeiStateImg.TryAdd(retModel.ThreeMianBeiFzControlModel.Id, 3);
                        }
                        retModel.NormalModel = analogModels;
                    }
                }
                // Assigned even when the API status is non-zero or the result is null. In that
                // case the page binds an empty model, and CheckCurrentState then refuses all
                // control.
                BindingContext = retModel;
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private async Task RequestOpenClose(PointDataModel point, bool bValue)
        {
            // A user level above 3 may not send commands. The check happens before anything is
            // sent.
            if (ApiClient.GetInstance().Level > 3)
            {
                await DisplayAlert(string.Empty, "您无权限进行此操作", "确定");
                return;
            }
            try
            {
                // A point already waiting for confirmation rejects further commands until the push
                // or the timeout clears the flag.
                if (point.Switching1)
                {
                    DependencyService.Get<IMessage>().ShortAlert("设备正在操作");
                    return;
                }
                string controlValue = "0";
                if (bValue)
                {
                    controlValue = "1";
                }
                Result retResult = await ApiClient.GetInstance().SetPointValueAsync(point.Id, controlValue);
                if (retResult.Status == 0)
                {
                    // The counter and flag are set only after the server accepts the command, so a
                    // rejected or failed request leaves no pending state.
                    Interlocked.Increment(ref m_switchCount);
                    point.Switching1 = true;
                    // The source cancels itself after 10,000 ms. The callback registered below
                    // therefore runs exactly once per accepted command, either on timeout or when
                    // a Digital push calls Cancel.
                    CancellationTokenSource tokenSource = new CancellationTokenSource(10 * 1000);
                    m_tokenSources.TryAdd(point.Id, tokenSource);
                    tokenSource.Token.Register(() =>
                    {
                        m_tokenSources.TryRemove(point.Id, out CancellationTokenSource temp);
                        Interlocked.Decrement(ref m_switchCount);
                        // On timeout the callback runs on a timer thread, so the bound flag is
                        // cleared through the main thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() => point.Switching1 = false);
                    });
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert(retResult.Msg);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("修改失败");
            }
        }
    }
}
