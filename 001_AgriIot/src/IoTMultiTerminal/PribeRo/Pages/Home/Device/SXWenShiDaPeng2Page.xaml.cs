/*
 * Shows a live list of device points fed by MQTT messages, and sends switch commands to the device
 * service for three Fz/Zz point pairs and two handle-control points. OnAppearing subscribes
 * GetMQTTPointDataEvent through SendCommand with "open information", and OnDisappearing removes
 * the same cached delegate. Each message either rebuilds normalModel from the memory cache
 * ("clear") or merges one PointDataModel into it. It then refreshes the bound WenshiDapeng2Model
 * and saves the list back to the cache. The tap and mode handlers share normalModel and the flags
 * cxxh, isxuanz and isbugang. Confirmations run in DisplayAlert continuations, which do the sends
 * and post UI work back through Device.BeginInvokeOnMainThread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AgriIot.DataLogic;
using Newtonsoft.Json;
using Zalsatix.Platform.Controls;
using AgriIot.API;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace AgriIot.Pages.Home.Device
{
    using Device = Xamarin.Forms.Device;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SXWenShiDaPeng2Page : ContentPage
	{
        /// <summary>
        /// Binding context of the page, created once in the constructor. Only its three Img
        /// properties raise PropertyChanged. Assigning the PointDataModel properties updates the
        /// object but sends no notification.
        /// </summary>
        WenshiDapeng2Model mWenshiDapeng2Model;
        public SXWenShiDaPeng2Page ()
		{
            // InitializeComponent builds the XAML-declared controls, including lvNORMALALLWARING,
            // which the handlers below use as the list view.
            InitializeComponent ();
            mWenshiDapeng2Model = new WenshiDapeng2Model();
            // Bindings on the page resolve against this instance, so the handlers change what is
            // shown by mutating it rather than replacing it.
            this.BindingContext = mWenshiDapeng2Model;
            
        }
        /// <summary>
        /// Working list of points. It is null until the first "clear" message arrives. It is
        /// replaced wholesale on each "clear" and updated in place by other messages. Every lookup
        /// by Param or EXC_ID in this page reads from it.
        /// </summary>
        ObservableCollection<PointDataModel> normalModel;
        protected override void OnAppearing()
        {
            // The ??= stores the handler delegate in senolr on the first appearance, so
            // OnDisappearing can pass the identical instance to "remove information". The third
            // argument is the server model stored under the key ending in 清空操作.
            MyService._mqttService.SendCommand(GlobalDataCacheForMemory.GetDataServerModel("MQTT"), "open information", GlobalDataCacheForMemory.GetDataServerModel("MQTT.-1.清空操作"), senolr ??= GetMQTTPointDataEvent);
        }

        protected override void OnDisappearing()
        {
            // Unsubscribes with the delegate kept in senolr. If the page disappears before it ever
            // appeared, senolr is still null here.
            MyService._mqttService.SendCommand(GlobalDataCacheForMemory.GetDataServerModel("MQTT"), "remove information", senolr);
        }
     
        /// <summary>
        /// While false, text_Click and img_switch_Clickedxz re-query the handle-control points from
        /// the "Device" server before using them.
        /// </summary>
        bool cxxh = false;
        /// <summary>
        /// Set to true after a confirmed mode switch in img_switch_Clickedxz or in the manual
        /// branch of img_buguang_Clicked. When true, text_Click asks before driving the
        /// EXC_ID-selected One pair and skips the XunzhengHandleControl off command.
        /// </summary>
        bool isxuanz = false;
        /// <summary>
        /// Chooses which EXC_ID set text_Click drives: "bugang" when true, "xunzheng" when false.
        /// It is set to false by img_switch_Clickedxz and by the manual branch of
        /// img_buguang_Clicked, and to true by the auto branch.
        /// </summary>
        bool isbugang = false;
        /// <summary>
        /// Tap counter for double-tap detection. Each tap raises it and each tap's 5 s timer zeroes
        /// it.
        /// </summary>
        int countNum = 0;
        /// <summary>
        /// Holds the single MQTT handler instance so that subscribe and unsubscribe refer to the
        /// same delegate.
        /// </summary>
        EventHandler<CzEvent> senolr;
        /// <summary>
        /// Runs for every MQTT event from the service. A "clear" event reloads the list from the
        /// cache. Any other event carries one point as JSON in SendData, which is merged into the
        /// existing item with the same key. After either kind, the list is rebound, saved and the
        /// HUD hidden on the main thread.
        /// </summary>
        private void GetMQTTPointDataEvent(object sender, CzEvent e)
        {
            try
            {
                // A "clear" event rebuilds the list from the copy saved by this handler. The key
                // is the page's full type name plus 脱机第一种, matching the SaveData call below.
                if(e.CollectCode == "clear")
                {
                    // GetData is called with null as its second argument. The result goes through
                    // CloneInit into a List<PointDataModel>, which then seeds a new
                    // ObservableCollection.
                    normalModel = new ObservableCollection<PointDataModel>(AzureBlobHelper.CloneInit<List<PointDataModel>>(GlobalDataCacheForMemory.GetData(this.GetType().ToString() + "脱机第一种", null)));
                }
               
                string strResult = e.SendData;
                // Non-clear events hold a single PointDataModel serialized as JSON in SendData.
                if (e.CollectCode != "clear")
                {
                    PointDataModel nv = JsonConvert.DeserializeObject<PointDataModel>(strResult);

                    // A point is matched on the triple CZPLC_HardType, CZPLC_ID and CZIO_ID. For
                    // example, hard type 1, PLC 3 and IO 7 match only an item carrying all three
                    // values. A message with no match adds nothing to the list, but the refresh
                    // below still runs.
                    var oneModel = normalModel.Where(u => u.CZPLC_HardType == nv.CZPLC_HardType && u.CZPLC_ID == nv.CZPLC_ID && u.CZIO_ID == nv.CZIO_ID).FirstOrDefault();
                    if (oneModel != null)
                    {
                        // CopyTo writes the incoming values into the existing item, so the list
                        // keeps its instances and order.
                        nv.CopyTo(oneModel);
                    }

                    // Each model property points at the first item with that exact Param, or null
                    // when the list has none.
                    mWenshiDapeng2Model.OneMianBeiFzControlModel = normalModel.Where(u => u.Param == "OneMianBeiFzControl").FirstOrDefault();
                    mWenshiDapeng2Model.OneMianBeiZzControlModel = normalModel.Where(u => u.Param == "OneMianBeiZzControl").FirstOrDefault();

                    mWenshiDapeng2Model.TwoMianBeiFzControlModel = normalModel.Where(u => u.Param == "TwoMianBeiFzControl").FirstOrDefault();
                    mWenshiDapeng2Model.TwoMianBeiZzControlModel= normalModel.Where(u => u.Param == "TwoMianBeiZzControl").FirstOrDefault();

                    mWenshiDapeng2Model.ThreeMianBeiFzControlModel= normalModel.Where(u => u.Param == "ThreeMianBeiFzControl").FirstOrDefault();
                    mWenshiDapeng2Model.ThreeMianBeiZzControlModel= normalModel.Where(u => u.Param == "ThreeMianBeiZzControl").FirstOrDefault();

                    mWenshiDapeng2Model.XunzhengHandleControl= normalModel.Where(u => u.Param == "XunzhengHandleControl").FirstOrDefault();
                    mWenshiDapeng2Model.BuguangHandleControl = normalModel.Where(u => u.Param == "BuguangHandleControl").FirstOrDefault();

                    // The image is recomputed only when both points of the pair exist. Both
                    // assignments target OneMianBeiImg, and the Zz point is applied last, so its
                    // lamp decides the result. For example, Fz "闭合" with Zz anything else leaves
                    // "fanzhuan".
                    if (null != normalModel.Where(u => u.Param == "OneMianBeiFzControl").FirstOrDefault()
                        && null != normalModel.Where(u => u.Param == "OneMianBeiZzControl").FirstOrDefault())
                    {
                        PointDataModel lang = normalModel.Where(u => u.Param == "OneMianBeiFzControl").FirstOrDefault();
                        mWenshiDapeng2Model.OneMianBeiImg = lang.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";

                        PointDataModel lang2 = normalModel.Where(u => u.Param == "OneMianBeiZzControl").FirstOrDefault();
                        mWenshiDapeng2Model.OneMianBeiImg= lang2.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";
                    }

                    // Same rule for the second pair: the TwoMianBeiZzControl lamp, applied last,
                    // decides TwoMianBeiImg.
                    if (null != normalModel.Where(u => u.Param == "TwoMianBeiFzControl").FirstOrDefault()
                        && null != normalModel.Where(u => u.Param == "TwoMianBeiZzControl").FirstOrDefault())
                    {
                        PointDataModel lang = normalModel.Where(u => u.Param == "TwoMianBeiFzControl").FirstOrDefault();
                       mWenshiDapeng2Model.TwoMianBeiImg = lang.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";

                       PointDataModel lang2 = normalModel.Where(u => u.Param == "TwoMianBeiZzControl").FirstOrDefault();
                       mWenshiDapeng2Model.TwoMianBeiImg= lang2.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";
                    }

                    // Same rule for the third pair: the ThreeMianBeiZzControl lamp, applied last,
                    // decides ThreeMianBeiImg.
                    if (null != normalModel.Where(u => u.Param == "ThreeMianBeiFzControl").FirstOrDefault()
                        && null != normalModel.Where(u => u.Param == "ThreeMianBeiZzControl").FirstOrDefault())
                    {
                        PointDataModel lang = normalModel.Where(u => u.Param == "ThreeMianBeiFzControl").FirstOrDefault();
                         mWenshiDapeng2Model.ThreeMianBeiImg= lang.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";

                        PointDataModel lang2 = normalModel.Where(u => u.Param == "ThreeMianBeiZzControl").FirstOrDefault();
                       mWenshiDapeng2Model.ThreeMianBeiImg = lang2.BooleanLamp == "闭合" ? "zhengzhuan" : "fanzhuan";
                    }
                }
                // The rebind, the cache save and the HUD hide run on the UI thread for both clear
                // and update events. The next "clear" then restores the state saved here.
                Device.BeginInvokeOnMainThread(() =>
                {
                    lvNORMALALLWARING.ItemsSource = normalModel;
                    // Stores a List snapshot of the current items under the same key that the
                    // "clear" branch and text_Click read from.
                    GlobalDataCacheForMemory.SaveData(this.GetType().ToString() + "脱机第一种", normalModel.ToList());
                    UIPluginExtension.ShowHud(null, false, 0, true, false);
                });
               
            }
            catch (Exception ex)
            {
                // On any exception the message is dropped, and only the HUD is hidden so a pending
                // "正在处理请稍等..." does not stay on screen.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UIPluginExtension.ShowHud(null, false, 0, true, false);
                });
            }
        }

        /// <summary>
        /// 双击点位操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void text_Click(object sender, EventArgs e)
        {
            try
            {
                // Each tap starts its own one-shot 5000 ms timer, and every timer zeroes countNum
                // when it fires. For example, taps at 0 s and 2 s give 1 then 2 and trigger the
                // action, and the first timer resets the counter at 5 s. A third tap inside the
                // window gives 3, which triggers nothing.
                Device.StartTimer(TimeSpan.FromMilliseconds(5000), () =>
                {
                    countNum = 0;
                    return false; // True = Repeat again, False = Stop the timer
                });
                countNum = countNum + 1;
                // Only the tap that brings the count to exactly 2 acts.
                if (countNum == 2)
                {
                    // A Label sender carries its PointDataModel in BindingContext. The label's own
                    // text decides the value written.
                    if (sender is Label lb)
                    {
                        var item = (PointDataModel)lb.BindingContext;
                        // The continuation runs after the alert closes, off the UI thread.
                        // k.Result is true only for the "驱动" button, and any other result returns
                        // without sending.
                        this.DisplayAlert("操作信息提示", $"是否手动点击驱动{item.Name}详情", "驱动", "退出").ContinueWith(k =>
                        {
                            if (k.Result == false)
                            {
                                return;
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UIPluginExtension.ShowHud("正在处理请稍等...", true);
                            });
                            // GetData resolves the cached model for the tapped item. Its
                            // CZIO_Type, PLC and IO identifiers address the command.
                            var czModel = GlobalDataCacheForMemory.GetData(item);
                            // Value is the opposite of the displayed state: a label showing "闭合"
                            // sends false, and any other text sends true.
                            var data = new CzOperateModel
                            {
                                UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                CZIO_Type = czModel.CZIO_Type,
                                CZPLC_ID = czModel.CZPLC_ID,
                                CZIO_ID = czModel.CZIO_ID,
                                Etc1 = czModel.CZPLC_HardType,
                                Value = lb.Text == "闭合" ? false : true
                            };
                            // The device endpoint takes a JSON array, so even a single command is
                            // wrapped in a one-element list.
                            string price = JsonConvert.SerializeObject(
                            new List<CzOperateModel>() { data });

                            try
                            {
                                // Before sending, the list view is rebound to a fresh collection
                                // built from the cached snapshot. When no snapshot exists, it
                                // falls back to GetDataModel("WenshiDapeng2Page"). Errors in this
                                // refresh are swallowed so the send still goes out.
                                var deviceNameList = GlobalDataCacheForMemory.GetData(this.GetType().ToString() + "脱机第一种", null);
                                var items = new ObservableCollection<PointDataModel>(AzureBlobHelper.CloneInit<List<PointDataModel>>(deviceNameList ?? GlobalDataCacheForMemory.GetDataModel("WenshiDapeng2Page")));
                                Device.BeginInvokeOnMainThread(() => lvNORMALALLWARING.ItemsSource = items);
                            }
                            catch (Exception eee)
                            {

                            }

                            // The command goes to the server model stored under "取数BS.-1.". The
                            // result is read synchronously inside the continuation.
                            var res = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), price);
                            // Only a non-null response with Status 200 counts as success. Anything
                            // else shows the retry HUD and stops.
                            if (res == null || res.Status != 200)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    UIPluginExtension.ShowHud("操作失败，请重试", false, 1);

                                });
                                return;
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UIPluginExtension.ShowHud("操作成功,待核查", false, 1);

                            });

                        });
                    }
                    else
                    {
                        // Non-Label senders: outside selection mode, and while cxxh is false, the
                        // two handle-control points are refreshed from the "Device" server. The
                        // query uses torpar "xunzheng", and the points are picked by the CZIO_IDs
                        // Set_OTAman_Start_sp1 and Set_OTAman_Start_sp0.
                        if (isxuanz == false)
                        {
                            if (cxxh == false)
                            {
                                var mutipartyModel = MyService._DeviceService.Get<MutipartyModel>(GlobalDataCacheForMemory.GetDataServerModel("Device"), new { torpar = "xunzheng" });
                                mWenshiDapeng2Model.XunzhengHandleControl = mutipartyModel.NormalModel.Where(u => u.CZIO_ID == "Set_OTAman_Start_sp1").FirstOrDefault();
                                mWenshiDapeng2Model.BuguangHandleControl = mutipartyModel.NormalModel.Where(u => u.CZIO_ID == "Set_OTAman_Start_sp0").FirstOrDefault();
                            }
                        }
                        // An Image sender flips OneMianBeiImg between "zhengzhuan" and "fanzhuan"
                        // locally. It then sends false to both One points in one batch without
                        // asking first. The responses of these sends are not checked.
                        if (sender is Image)
                        {
                            if (mWenshiDapeng2Model.OneMianBeiImg == "zhengzhuan")
                            {
                                mWenshiDapeng2Model.OneMianBeiImg = "fanzhuan";
                            }
                            else
                            {
                                mWenshiDapeng2Model.OneMianBeiImg = "zhengzhuan";
                            }

                            // The pair is looked up by exact Param in normalModel, so this path
                            // needs a list that has already been loaded by a "clear" event.
                            PointDataModel lang = normalModel.Where(u => u.Param == "OneMianBeiFzControl").FirstOrDefault();
                            PointDataModel lang2 = normalModel.Where(u => u.Param == "OneMianBeiZzControl").FirstOrDefault();
                            List<CzOperateModel> dfg = new List<CzOperateModel>();
                            var data = new CzOperateModel
                            {
                                UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                CZIO_Type = lang.CZIO_Type,
                                CZPLC_ID = lang.CZPLC_ID,
                                CZIO_ID = lang.CZIO_ID,
                                Etc1 = lang.CZPLC_HardType,
                                Value = false
                            };
                            dfg.Add(data);
                            var data2 = new CzOperateModel
                            {
                                UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                CZIO_Type = lang2.CZIO_Type,
                                CZPLC_ID = lang2.CZPLC_ID,
                                CZIO_ID = lang2.CZIO_ID,
                                Etc1 = lang2.CZPLC_HardType,
                                Value = false
                            };
                            dfg.Add(data2);
                            MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));
                            // Outside selection mode, a second request follows the pair and writes
                            // false to XunzhengHandleControl on its own.
                            if (isxuanz == false)
                            {
                                dfg.Clear();
                                var dat = new CzOperateModel
                                {
                                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                    CZIO_Type = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_Type,
                                    CZPLC_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_ID,
                                    CZIO_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_ID,
                                    Etc1 = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_HardType,
                                    Value = false
                                };
                                dfg.Add(dat);
                                MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));
                            }
                        }
                        else
                        {
                            // A PointControl sender drives the Two pair in the same way. Any other
                            // non-Label, non-Image sender falls through to the Three pair, and
                            // this includes the Grid that the item template attaches its tap to.
                            if (sender is PointControl poi1)
                            {
                                if (mWenshiDapeng2Model.TwoMianBeiImg == "zhengzhuan")
                                {
                                    mWenshiDapeng2Model.TwoMianBeiImg = "fanzhuan";
                                }
                                else
                                {
                                    mWenshiDapeng2Model.TwoMianBeiImg = "zhengzhuan";
                                }
                                PointDataModel lang = normalModel.Where(u => u.Param == "TwoMianBeiFzControl").FirstOrDefault();
                                PointDataModel lang2 = normalModel.Where(u => u.Param == "TwoMianBeiZzControl").FirstOrDefault();
                                List<CzOperateModel> dfg = new List<CzOperateModel>();
                                var data = new CzOperateModel
                                {
                                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                    CZIO_Type = lang.CZIO_Type,
                                    CZPLC_ID = lang.CZPLC_ID,
                                    CZIO_ID = lang.CZIO_ID,
                                    Etc1 = lang.CZPLC_HardType,
                                    Value = false
                                };
                                dfg.Add(data);
                                var data2 = new CzOperateModel
                                {
                                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                    CZIO_Type = lang2.CZIO_Type,
                                    CZPLC_ID = lang2.CZPLC_ID,
                                    CZIO_ID = lang2.CZIO_ID,
                                    Etc1 = lang2.CZPLC_HardType,
                                    Value = false
                                };
                                dfg.Add(data2);
                                MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));

                                // After the Two pair, XunzhengHandleControl is set to false only
                                // when selection mode is off, as in the Image branch.
                                if (isxuanz == false)
                                {
                                    dfg.Clear();

                                    var dat7 = new CzOperateModel
                                    {
                                        UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                        CZIO_Type = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_Type,
                                        CZPLC_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_ID,
                                        CZIO_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_ID,
                                        Etc1 = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_HardType,
                                        Value = false
                                    };
                                    dfg.Add(dat7);
                                    MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));
                                }
                            }
                            else
                            {
                                // The Three pair repeats the same steps: flip the image, send
                                // false to both points, then send false to XunzhengHandleControl
                                // when not in selection mode.
                                if (mWenshiDapeng2Model.ThreeMianBeiImg == "zhengzhuan")
                                {
                                    mWenshiDapeng2Model.ThreeMianBeiImg = "fanzhuan";
                                }
                                else
                                {
                                    mWenshiDapeng2Model.ThreeMianBeiImg = "zhengzhuan";
                                }

                                PointDataModel lang = normalModel.Where(u => u.Param == "ThreeMianBeiFzControl").FirstOrDefault();
                                PointDataModel lang2 = normalModel.Where(u => u.Param == "ThreeMianBeiZzControl").FirstOrDefault();
                                List<CzOperateModel> dfg = new List<CzOperateModel>();
                                var data = new CzOperateModel
                                {
                                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                    CZIO_Type = lang.CZIO_Type,
                                    CZPLC_ID = lang.CZPLC_ID,
                                    CZIO_ID = lang.CZIO_ID,
                                    Etc1 = lang.CZPLC_HardType,
                                    Value = false
                                };
                                dfg.Add(data);
                                var data2 = new CzOperateModel
                                {
                                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                    CZIO_Type = lang2.CZIO_Type,
                                    CZPLC_ID = lang2.CZPLC_ID,
                                    CZIO_ID = lang2.CZIO_ID,
                                    Etc1 = lang2.CZPLC_HardType,
                                    Value = false
                                };
                                dfg.Add(data2);
                                MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));

                                if (isxuanz == false)
                                {
                                    dfg.Clear();
                                    var dat7 = new CzOperateModel
                                    {
                                        UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                        CZIO_Type = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_Type,
                                        CZPLC_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_ID,
                                        CZIO_ID = mWenshiDapeng2Model.XunzhengHandleControl.CZIO_ID,
                                        Etc1 = mWenshiDapeng2Model.XunzhengHandleControl.CZPLC_HardType,
                                        Value = false
                                    };
                                    dfg.Add(dat7);
                                    MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), JsonConvert.SerializeObject(dfg));
                                }
                            }

                        }

                        // In selection mode, after the pair write above, the user confirms before
                        // the One pair chosen by EXC_ID is driven.
                        if (isxuanz == true)
                        {
                            this.DisplayAlert("操作信息提示", $"是否手动点击驱动桁架对应动作", "驱动", "退出").ContinueWith(k =>
                                {

                                    if (k.Result == false)
                                    {
                                        return;
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            UIPluginExtension.ShowHud("正在处理请稍等...", true);
                                        });

                                        // The pair is picked by EXC_ID "bugang" and is replaced by
                                        // the "xunzheng" items when isbugang is false. Param is
                                        // matched with Contains, so any Param holding the text
                                        // qualifies, and the first such item wins.
                                        var czItem = normalModel.Where(u => u.EXC_ID == "bugang" && u.Param.Contains("OneMianBeiFzControl")).FirstOrDefault();
                                        var czItem2 = normalModel.Where(u => u.EXC_ID == "bugang" && u.Param.Contains("OneMianBeiZzControl")).FirstOrDefault();
                                        if (isbugang == false)
                                        {
                                            czItem = normalModel.Where(u => u.EXC_ID == "xunzheng" && u.Param.Contains("OneMianBeiFzControl")).FirstOrDefault();
                                            czItem2 = normalModel.Where(u => u.EXC_ID == "xunzheng" && u.Param.Contains("OneMianBeiZzControl")).FirstOrDefault();
                                        }


                                        // Unlike the pair writes above, these commands also carry
                                        // EXC_ID, CZTolA_ID and CZTolB_ID from the chosen item.
                                        var dataA = new CzOperateModel
                                        {
                                            UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                            CZIO_Type = czItem.CZIO_Type,
                                            CZPLC_ID = czItem.CZPLC_ID,
                                            CZIO_ID = czItem.CZIO_ID,
                                            Etc1 = czItem.CZPLC_HardType,
                                            EXC_ID = czItem.EXC_ID,
                                            CZTolA_ID = czItem.CZTolA_ID,
                                            CZTolB_ID = czItem.CZTolB_ID,
                                            Value = false
                                        };
                                        // The Zz command is optional. It stays null when no
                                        // matching item exists and is then dropped from the batch.
                                        CzOperateModel czItem2Reuslt = null;
                                        if (null != czItem2)
                                        {
                                            var dataA2 = new CzOperateModel
                                            {
                                                UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                                CZIO_Type = czItem2.CZIO_Type,
                                                CZPLC_ID = czItem2.CZPLC_ID,
                                                CZIO_ID = czItem2.CZIO_ID,
                                                Etc1 = czItem2.CZPLC_HardType,
                                                EXC_ID = czItem2.EXC_ID,
                                                CZTolA_ID = czItem2.CZTolA_ID,
                                                CZTolB_ID = czItem2.CZTolB_ID,
                                                Value = false
                                            };
                                            czItem2Reuslt = dataA2;
                                        }


                                        // Null entries are filtered out, so the array holds one or
                                        // two commands depending on whether czItem2 was found.
                                        string bda = JsonConvert.SerializeObject(new List<CzOperateModel>() { dataA, czItem2Reuslt }.Where(d => d != null));
                                        var res2 = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), bda);
                                        if (res2 == null || res2.Status != 200)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                UIPluginExtension.ShowHud("操作失败，请重试", false, 1);
                                            });
                                            return;
                                        }
                                        Device.BeginInvokeOnMainThread(() =>
                                       {
                                           UIPluginExtension.ShowHud("操作成功,待核查", false, 1);
                                       });
                                    }

                                });
                        }
                        else
                        {
                            // Outside selection mode, a BuguangHandleControl lamp showing "闭合"
                            // leads to a confirmation and the same EXC_ID-based One-pair send. Any
                            // other lamp text queries Set_PosCali from the "Device" server and
                            // hands it to executeControl2.
                            if (mWenshiDapeng2Model.BuguangHandleControl.BooleanLamp == "闭合")
                            {
                                this.DisplayAlert("切换成手动提示", $"确认此时是计量环节吗?切换计量你会发现", "驱动", "退出").ContinueWith((ss) =>
                                {
                                    if (ss.Result == false)
                                    {
                                        return;
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        UIPluginExtension.ShowHud("正在处理请稍等...", true);
                                    });

                                    // Same selection as the selection-mode branch: "bugang" items,
                                    // replaced by "xunzheng" items when isbugang is false.
                                    var czItem = normalModel.Where(u => u.EXC_ID == "bugang" && u.Param.Contains("OneMianBeiFzControl")).FirstOrDefault();
                                    var czItem2 = normalModel.Where(u => u.EXC_ID == "bugang" && u.Param.Contains("OneMianBeiZzControl")).FirstOrDefault();
                                    if (isbugang == false)
                                    {
                                        czItem = normalModel.Where(u => u.EXC_ID == "xunzheng" && u.Param.Contains("OneMianBeiFzControl")).FirstOrDefault();
                                        czItem2 = normalModel.Where(u => u.EXC_ID == "xunzheng" && u.Param.Contains("OneMianBeiZzControl")).FirstOrDefault();
                                    }

                                    var dataA = new CzOperateModel
                                    {
                                        UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                        CZIO_Type = czItem.CZIO_Type,
                                        CZPLC_ID = czItem.CZPLC_ID,
                                        CZIO_ID = czItem.CZIO_ID,
                                        Etc1 = czItem.CZPLC_HardType,
                                        EXC_ID = czItem.EXC_ID,
                                        CZTolA_ID = czItem.CZTolA_ID,
                                        CZTolB_ID = czItem.CZTolB_ID,
                                        Value = false
                                    };
                                    CzOperateModel czItem2Reuslt = null;
                                    if (null != czItem2)
                                    {
                                        var dataA2 = new CzOperateModel
                                        {
                                            UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                                            CZIO_Type = czItem2.CZIO_Type,
                                            CZPLC_ID = czItem2.CZPLC_ID,
                                            CZIO_ID = czItem2.CZIO_ID,
                                            Etc1 = czItem2.CZPLC_HardType,
                                            EXC_ID = czItem2.EXC_ID,
                                            CZTolA_ID = czItem2.CZTolA_ID,
                                            CZTolB_ID = czItem2.CZTolB_ID,
                                            Value = false
                                        };
                                        czItem2Reuslt = dataA2;
                                    }



                                    // The batch has one or two entries, and success again means a
                                    // non-null response with Status 200.
                                    string bda = JsonConvert.SerializeObject(new List<CzOperateModel>() { dataA, czItem2Reuslt }.Where(d => d != null));
                                    var res2 = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), bda);
                                    if (res2 == null || res2.Status != 200)
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            UIPluginExtension.ShowHud("操作失败，请重试", false, 1);
                                        });
                                        return;
                                    }
                                    Device.BeginInvokeOnMainThread(() =>
                                   {
                                       UIPluginExtension.ShowHud("操作成功,待核查", false, 1);
                                   });

                                });
                            }
                            else
                            {
                                // The point is fetched fresh from the "Device" server with torpar
                                // "xunzheng" instead of being read from normalModel.
                                var mutipartyModel = MyService._DeviceService.Get<MutipartyModel>(GlobalDataCacheForMemory.GetDataServerModel("Device"), new { torpar = "xunzheng" });

                                var czTorItem = mutipartyModel.NormalModel.Where(u => u.CZIO_ID == "Set_PosCali").FirstOrDefault();
                                // The method returns right after queuing the confirmation.
                                // executeControl2 does its send later, in its own continuation.
                                executeControl2(czTorItem);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception eee)
            {

            }


        }

        /// <summary>
        /// Asks for confirmation, then sends one command for the cached model of item. Value is
        /// left unset in the initializer, unlike the other commands, which set it explicitly. The
        /// HUD then reports the outcome by the same 200-status rule.
        /// </summary>
        private void executeControl2(PointDataModel item)
        {
            this.DisplayAlert("操作信息提示", $"是否手动点击驱动光伏桁架点位纠偏", "驱动", "退出").ContinueWith(k =>
            {
                if (k.Result == false)
                {
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    UIPluginExtension.ShowHud("正在处理请稍等...", true);
                });

                // GetData maps the passed point to the cached model whose identifiers address the
                // command.
                var czModel = GlobalDataCacheForMemory.GetData(item);
                var data = new CzOperateModel
                {
                    UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                    CZIO_Type = czModel.CZIO_Type,
                    CZPLC_ID = czModel.CZPLC_ID,
                    CZIO_ID = czModel.CZIO_ID,
                    Etc1 = czModel.CZPLC_HardType,

                };

                string price = JsonConvert.SerializeObject(
                new List<CzOperateModel>() { data });

                // Sent to the same "取数BS.-1." server model as every other write in the page.
                var res = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), price);
                if (res == null || res.Status != 200)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UIPluginExtension.ShowHud("操作失败，请重试", false, 1);
                    });

                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    UIPluginExtension.ShowHud("操作成功,待核查", false, 1);
                });

            });
        }


        /// <summary>
        /// 巡整模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void img_switch_Clickedxz(object sender, EventArgs e)
        {
            try
            {
                // While cxxh is false, XunzhengHandleControl is re-fetched from the server each
                // time before use, so the prompt uses a fresh Name.
                if (cxxh == false)
                {
                    var mutipartyModel = MyService._DeviceService.Get<MutipartyModel>(GlobalDataCacheForMemory.GetDataServerModel("Device"), new { torpar = "xunzheng" });
                    mWenshiDapeng2Model.XunzhengHandleControl = mutipartyModel.NormalModel.Where(u => u.CZIO_ID == "Set_OTAman_Start_sp1").FirstOrDefault();
                }
                // When no Set_OTAman_Start_sp1 point exists, only an informational alert appears
                // and nothing is sent.
                if (mWenshiDapeng2Model.XunzhengHandleControl == null)
                {
                    this.DisplayAlert("操作信息提示", $"当前无需点击切换手动", "操作", "取消").ContinueWith(k =>
                    {
                        return;
                    });
                    return;
                }
                // The prompt shows the point's Name. Only the "驱动" button continues.
                this.DisplayAlert("操作信息提示", $"是否手动点击{mWenshiDapeng2Model.XunzhengHandleControl.Name}驱动", "驱动", "退出").ContinueWith(k =>
                {
                    if (k.Result == false)
                    {
                        return;
                    }

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UIPluginExtension.ShowHud("正在处理请稍等...", true);
                    });
                    // Switching to this mode makes later EXC_ID lookups in text_Click use the
                    // "xunzheng" items.
                    isbugang = false;
                    var czModel = GlobalDataCacheForMemory.GetData(mWenshiDapeng2Model.XunzhengHandleControl);
                    // Value true switches the handle point on. text_Click writes false to the same
                    // point when not in selection mode.
                    var data = new CzOperateModel
                    {
                        UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                        CZIO_Type = czModel.CZIO_Type,
                        CZPLC_ID = czModel.CZPLC_ID,
                        CZIO_ID = czModel.CZIO_ID,
                        Etc1 = czModel.CZPLC_HardType,
                        Value = true
                    };
                    string price = JsonConvert.SerializeObject(
                    new List<CzOperateModel>() { data });
                    try
                    {
                        // isxuanz is set before the send, so selection mode stays on even if the
                        // request then fails.
                        isxuanz = true;

                        // Rebinds the list view to the current normalModel on the UI thread.
                        Device.BeginInvokeOnMainThread(() => lvNORMALALLWARING.ItemsSource = normalModel);
                    }
                    catch
                    { }
                    // Failure means a null response or any status other than 200.
                    var res = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), price);
                    if (res == null || res.Status != 200)
                    {

                        Device.BeginInvokeOnMainThread(() =>
                            {
                                UIPluginExtension.ShowHud("操作失败，请重试", false, 1);
                            });

                        return;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                      {
                          UIPluginExtension.ShowHud("操作成功,待核查", false, 1);
                      });


                });
            }
            catch
            { }
        }

        /// <summary>
        /// 计量模式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void img_buguang_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without a BuguangHandleControl point, which is loaded from MQTT data or the
                // server query in text_Click, only an informational alert appears.
                if (mWenshiDapeng2Model.BuguangHandleControl == null)
                {
                    this.DisplayAlert("操作信息提示", $"当前无需点击切换手动", "操作", "取消").ContinueWith(k =>
                    {
                        return;
                    });
                    return;
                }

                // The lamp text chooses the direction. Anything other than "闭合" switches to
                // manual: it sends true and enters selection mode with the "xunzheng" set. "闭合"
                // switches back to auto: it sends false and selects the "bugang" set.
                if (mWenshiDapeng2Model.BuguangHandleControl.BooleanLamp != "闭合")
                {
                    this.DisplayAlert("操作信息提示", $"是否手动点击{mWenshiDapeng2Model.BuguangHandleControl.Name}驱动", "驱动", "退出").ContinueWith(k =>
                    {
                        if (k.Result == false)
                        {
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UIPluginExtension.ShowHud("正在处理中请稍等...", true);
                        });
                        // Manual entry clears isbugang, the same as img_switch_Clickedxz does.
                        isbugang = false;
                        var czModel = GlobalDataCacheForMemory.GetData(mWenshiDapeng2Model.BuguangHandleControl);
                        var data = new CzOperateModel
                        {
                            UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                            CZIO_Type = czModel.CZIO_Type,
                            CZPLC_ID = czModel.CZPLC_ID,
                            CZIO_ID = czModel.CZIO_ID,
                            Etc1 = czModel.CZPLC_HardType,
                            Value = true
                        };
                        string price = JsonConvert.SerializeObject(
                        new List<CzOperateModel>() { data });
                        try
                        {
                            // Selection mode is turned on before the send and stays on whatever
                            // the result.
                            isxuanz = true;
                            Device.BeginInvokeOnMainThread(() => lvNORMALALLWARING.ItemsSource = normalModel);
                        }
                        catch
                        { }
                        var res = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), price);
                        if (res == null || res.Status != 200)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UIPluginExtension.ShowHud("操作失败，请重试", false, 1);
                            });

                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UIPluginExtension.ShowHud("操作成功,待核查", false, 1);
                        });

                    });
                }
                else
                {
                    this.DisplayAlert("切换成自动提示", $"退出{mWenshiDapeng2Model.BuguangHandleControl.Name}手动进行自动", "自动", "取消").ContinueWith(k =>
                    {


                        if (k.Result == false)
                        {
                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UIPluginExtension.ShowHud("正在处理请稍等...", true);
                        });

                        // The auto branch sets isbugang but leaves isxuanz unchanged.
                        isbugang = true;
                        var czModel = GlobalDataCacheForMemory.GetData(mWenshiDapeng2Model.BuguangHandleControl);
                        // Value false releases the handle point.
                        var data = new CzOperateModel
                        {
                            UUID = Guid.NewGuid().ToString().Replace("-", "").ToUpper(),
                            CZIO_Type = czModel.CZIO_Type,
                            CZPLC_ID = czModel.CZPLC_ID,
                            CZIO_ID = czModel.CZIO_ID,
                            Etc1 = czModel.CZPLC_HardType,
                            Value = false
                        };
                        string price = JsonConvert.SerializeObject(
                        new List<CzOperateModel>() { data });
                        // This branch reports its result through alerts on App.Current.MainPage
                        // instead of the HUD.
                        var res = MyService._DeviceService.SendDeviceCZCommand(GlobalDataCacheForMemory.GetDataServerModel("取数BS.-1."), price);
                        if (res == null || res.Status != 200)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Posted to the UI thread because the continuation runs on a
                                // background thread.
                                App.Current.MainPage.DisplayAlert("告警", "操作失败，请重试", "OK");
                            });

                            return;
                        }

                        Device.BeginInvokeOnMainThread(() =>
                        {
                                        App.Current.MainPage.DisplayAlert("告警", "操作成功请静等 清空操作执行完毕", "OK");
                        });

                    });
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 点位列表项模板
        /// </summary>
        DataTemplate CreatePointItemTemplate()
        {
            // Each item is a two-column grid. Column 0 holds the name, a 20-unit image row, the
            // lamp text and the update time, and a 1-unit bottom row holds the separator. Column 1
            // is a 1-unit vertical divider.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HeightRequest = 100
                };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1) });

                // One tap is enough to fire the recognizer. Double-tap detection is left to
                // countNum in text_Click, and the sender it receives is this Grid.
                var tap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                tap.Tapped += text_Click;
                grid.GestureRecognizers.Add(tap);

                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Black
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(nameLabel, 0, 0);

                var pointImage = new Image();
                pointImage.SetBinding(Image.SourceProperty, "Image");
                grid.Children.Add(pointImage, 0, 1);

                var lampLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 14
                };
                lampLabel.SetBinding(Label.TextProperty, "BooleanLamp");
                // Both the lamp text and its color come from the bound point, so the cell follows
                // updates written by CopyTo.
                lampLabel.SetBinding(Label.TextColorProperty, "ValueColor");
                grid.Children.Add(lampLabel, 0, 2);

                var timeLabel = new Label
                {
                    FontSize = 12,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                timeLabel.SetBinding(Label.TextProperty, "UpdateTime");
                grid.Children.Add(timeLabel, 0, 3);

                var columnLine = new StackLayout
                {
                    Margin = new Thickness(0, 10, 0, 10),
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                // The vertical divider spans the four content rows, inset 10 units at top and
                // bottom.
                Grid.SetRowSpan(columnLine, 4);
                grid.Children.Add(columnLine, 1, 0);

                var rowLine = new StackLayout
                {
                    BackgroundColor = Color.FromRgb(234, 235, 235)
                };
                Grid.SetColumnSpan(rowLine, 2);
                // The bottom line spans both columns in the 1-unit last row.
                grid.Children.Add(rowLine, 0, 4);

                return grid;
            });
        }
    }

    /// <summary>
    /// View model behind the page. It holds the point models for the three Fz/Zz pairs and the two
    /// handle-control points. It also holds three image-name strings that notify bound views when
    /// set.
    /// </summary>
    public class WenshiDapeng2Model : INotifyPropertyChanged
    {
        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel OneMianBeiZzControlModel { get; set; }
        public PointDataModel OneMianBeiFzControlModel { get; set; }

        public PointDataModel TwoMianBeiZzControlModel { get; set; }
        public PointDataModel TwoMianBeiFzControlModel { get; set; }

        

        public PointDataModel ThreeMianBeiZzControlModel { get; set; }
        public PointDataModel ThreeMianBeiFzControlModel { get; set; }

        /// <summary>
        /// Read by text_Click and img_buguang_Clicked. Its BooleanLamp decides between the manual
        /// and auto paths.
        /// </summary>
        public PointDataModel BuguangHandleControl { get; set; }



        /// <summary>
        /// Written from MQTT data and from server queries. Its identifiers address the on and off
        /// commands.
        /// </summary>
        public PointDataModel XunzhengHandleControl { get; set; }
      
        string m_onefjImg;
        /// <summary>
        /// The page stores "zhengzhuan" or "fanzhuan" here. The setter raises PropertyChanged on
        /// every assignment, even when the value is unchanged.
        /// </summary>
        public string OneMianBeiImg
        {
            get 
            {
                return m_onefjImg;
            }
            set
            {
                m_onefjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OneMianBeiImg)));
            }
        }

      
        string m_twofjImg;
        /// <summary>
        /// Same notifying pattern as OneMianBeiImg, for the second pair.
        /// </summary>
        public string TwoMianBeiImg
        {
            get
            {
                return m_twofjImg;
            }
            set
            {
                m_twofjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TwoMianBeiImg)));
            }
        }

        string m_threefjImg;
        /// <summary>
        /// Same notifying pattern, for the third pair.
        /// </summary>
        public string ThreeMianBeiImg
        {
            get
            {
                return m_threefjImg;
            }
            set
            {
                m_threefjImg = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ThreeMianBeiImg)));
            }
        }


        /// <summary>
        /// Raised only by the three Img setters in this class.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }




}
