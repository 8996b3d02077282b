/*
 * Shows one water-and-fertilizer controller as a strip of device categories above a list of that
 * category's devices, and keeps the device rows current from pushed readings. On first appearance
 * the page fetches the categories for the controller id, makes the first one current and
 * subscribes to "Digital" and "Analog" messages. Every appearance then highlights the current
 * category and fetches its devices. Each fetched device becomes a row model whose class depends on
 * the category id, and the rows are stored in a dictionary keyed by device id. The message
 * handlers find rows in that same dictionary on the UI thread and write new values and times into
 * the slot whose point id matches, so pushes only take effect after a device fetch has filled the
 * dictionary.
 */
using AgriIot.DataLogic;
using AgriIot.Serve;
using AgriIot.Api;
using AgriIot.Api.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using AgriIot.Utils;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Threading;

namespace AgriIot.Pages.Home.ShuifeiJi.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : ContentPage
    {
        /// <summary>
        /// Row models for the category now shown, keyed by device id. RequestDevices fills it, and
        /// both push handlers read it to find the row named by a pushed DeviceId. It is cleared on
        /// each successful device fetch, so a push for a device of another category finds nothing.
        /// </summary>
        readonly ConcurrentDictionary<long, DeviceBaseModel> m_dictionary = new ConcurrentDictionary<long, DeviceBaseModel>();
        /// <summary>
        /// Cancellation sources keyed by point id. After updating a row, the Digital handler
        /// cancels the source stored under the pushed point id, if there is one.
        /// </summary>
        readonly ConcurrentDictionary<long, CancellationTokenSource> m_tokenSources = new ConcurrentDictionary<long, CancellationTokenSource>();

        /// <summary>
        /// While true, both push handlers drop incoming messages without touching any row.
        /// </summary>
        private bool m_disposed = false;
        /// <summary>
        /// Controller id from the constructor, passed to both the category request and the
        /// device-points request.
        /// </summary>
        private int m_devId = 0;
        /// <summary>
        /// Holds 0 until the first full load in OnAppearing completes, then 1. It is read and
        /// written through Volatile, and it limits the category fetch and the message subscriptions
        /// to one run per page instance.
        /// </summary>
        private int m_dataLoad = 0;
        private int m_switchCount = 0;
        /// <summary>
        /// The current category. It is set to the first fetched category and replaced when the user
        /// picks another. OnAppearing re-applies it each time the page shows. It stays null when no
        /// category was ever loaded, and then no device list is fetched.
        /// </summary>
        private DRANORODeviceTypeState m_deviceTypeModel = null;
        /// <summary>
        /// Category wrappers bound to type_lands. Each wrapper carries its own background colour,
        /// so the selected one can be highlighted without touching the others.
        /// </summary>
        private ObservableCollection<DRANORODeviceTypeState> m_deviceTypeModels = new ObservableCollection<DRANORODeviceTypeState>();
        /// <summary>
        /// The id chooses which controller's categories and devices are fetched; the second
        /// argument is not stored.
        /// </summary>
        public DeviceControlPage(int id, string name)
        {
            InitializeComponent();
            m_devId = id;
        }

        /// <summary>
        /// On the first appearance the method awaits the category fetch before subscribing, so the
        /// category list is in place before any push is handled. Later appearances skip both steps.
        /// Each appearance then calls UpdateReginView for the remembered category, which fetches
        /// that category's devices again, for example after the user comes back from another page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            if (Volatile.Read(ref m_dataLoad) == 0)
            {
                await RequestDeviceTypeData();
                AddNotify();
                // RequestDeviceTypeData catches its own errors, so this line also runs after a
                // failed fetch. Later appearances then do not request the categories again.
                Volatile.Write(ref m_dataLoad, 1);
            }
            // When no category was loaded the current category is null, and the device area is
            // left unchanged.
            if (m_deviceTypeModel != null)
            {
                UpdateReginView(m_deviceTypeModel);
            }
        }

        /// <summary>
        /// Called once, from the first OnAppearing. It registers two MessagingCenter subscriptions
        /// with this page as subscriber, taking only messages sent by a LoginPage under "Digital"
        /// and "Analog". Both handlers follow the same path: move to the main thread, take the page
        /// lock, stop if disposed, find the row by DeviceId, choose the row's class by type test,
        /// and write into the slot whose point id matches.
        /// </summary>
        private void AddNotify()
        {

            Xamarin.Forms.MessagingCenter.Subscribe<LoginPage, MessagePushModelDigital>(this, "Digital", (sender, model) =>
            {
                // The handler changes bound row properties, so the work is posted to the main
                // thread instead of running on the sender's thread.
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // Both handlers lock the same page object, so one message's writes to a row
                    // finish before another message's writes begin.
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                // A push for a device that is not in the current dictionary is
                                // dropped without any notice.
                                if (m_dictionary.TryGetValue(model.DeviceId, out var deviceBaseModel))
                                {
                                    // The type tests run in order and the first match wins. Each
                                    // row class compares the pushed point id against its own set
                                    // of point ids.
                                    if (deviceBaseModel is DeviceTypeModel deviceTypeModel)
                                    {
                                        // For a single-point row, the value and time are taken
                                        // only when the pushed point id equals the row's point id,
                                        // and Switching1 is cleared in the same step.
                                        if (deviceTypeModel.PointId == model.PointId)
                                        {
                                            deviceTypeModel.Value = model.Value.ToString();
                                            deviceTypeModel.UpdateTime = model.Time;
                                            deviceTypeModel.Switching1 = false;
                                        }
                                        // The source stored for the pushed point id is cancelled
                                        // even when that id did not match the row's point.
                                        if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (deviceBaseModel is TwoKZDeviceTypeList twoKZDeviceTypeList)
                                    {
                                        // For a two-point row, the pushed point fills either the
                                        // first slot (Value, UpdateTime) or the second slot
                                        // (Value2, TwoUpdateTime). A point that matches neither
                                        // changes no value. This branch writes no switching flags.
                                        if (twoKZDeviceTypeList.PointId == model.PointId)
                                        {
                                            twoKZDeviceTypeList.Value = model.Value.ToString();
                                            twoKZDeviceTypeList.UpdateTime = model.Time;
                                        }
                                        else if (twoKZDeviceTypeList.PointIdTwo == model.PointId)
                                        {
                                            twoKZDeviceTypeList.Value2 = model.Value.ToString();
                                            twoKZDeviceTypeList.TwoUpdateTime = model.Time;
                                        }

                                        if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (deviceBaseModel is ThreeDeviceTypeList threeDeviceTypeList)
                                    {
                                        // A three-point row pairs each point id with its own
                                        // value, time and switching flag. For example, a push
                                        // whose PointId equals TwoPointId sets only Value2,
                                        // TwoUpdateTime and Switching2.
                                        if (threeDeviceTypeList.PointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value = model.Value.ToString();
                                            threeDeviceTypeList.UpdateTime = model.Time;
                                            threeDeviceTypeList.Switching1 = false;
                                        }
                                        else if (threeDeviceTypeList.TwoPointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value2 = model.Value.ToString();
                                            threeDeviceTypeList.TwoUpdateTime = model.Time;
                                            threeDeviceTypeList.Switching2 = false;
                                        }
                                        else if (threeDeviceTypeList.ThreePointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value3 = model.Value.ToString();
                                            threeDeviceTypeList.ThreeUpdateTime = model.Time;
                                            threeDeviceTypeList.Switching3 = false;
                                        }
                                        if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                    else if (deviceBaseModel is ControlDeviceTypeList controlDeviceTypeList)
                                    {
                                        // A control row takes the value into Value or Value2
                                        // according to the point id. UpdateTime and Switching1 are
                                        // written for every digital push to this device, whichever
                                        // point it names.
                                        if (controlDeviceTypeList.PointId == model.PointId)
                                        {
                                            controlDeviceTypeList.Value = model.Value.ToString();
                                        }
                                        else if (controlDeviceTypeList.TwoPointId == model.PointId)
                                        {
                                            controlDeviceTypeList.Value2 = model.Value.ToString();
                                        }
                                        controlDeviceTypeList.UpdateTime = model.Time;
                                        controlDeviceTypeList.Switching1 = false;
                                        if (m_tokenSources.TryGetValue(model.PointId, out var tokenSource))
                                        {
                                            tokenSource.Cancel();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while updating a row shows the short network-error
                                // alert, and that message is then dropped.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });

            // The analog handler follows the digital one but writes no switching flags and cancels
            // no token sources.
            Xamarin.Forms.MessagingCenter.Subscribe<LoginPage, MessagePushModelAnalog>(this, "Analog", (sender, model) =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    lock (this)
                    {
                        if (!m_disposed)
                        {
                            try
                            {
                                if (m_dictionary.TryGetValue(model.DeviceId, out var deviceBaseModel))
                                {
                                    // For a three-point row, only the choice of value slot depends
                                    // on the point id. UpdateTime, which is the first slot's time,
                                    // is set for every analog push to the device.
                                    if (deviceBaseModel is ThreeDeviceTypeList threeDeviceTypeList)
                                    {
                                        if (threeDeviceTypeList.PointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value = Convert.ToString(model.Value);
                                        }
                                        else if (threeDeviceTypeList.TwoPointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value2 = Convert.ToString(model.Value);
                                        }
                                        else if (threeDeviceTypeList.ThreePointId == model.PointId)
                                        {
                                            threeDeviceTypeList.Value3 = Convert.ToString(model.Value);
                                        }
                                        threeDeviceTypeList.UpdateTime = model.Time;
                                    }
                                    else if (deviceBaseModel is OneDeviceTypeList oneDeviceTypeList)
                                    {
                                        // For a two-value row, the value goes to Value or Value2
                                        // according to the point id, and UpdateTime is set for any
                                        // push to this device.
                                        if (oneDeviceTypeList.PointId == model.PointId)
                                        {
                                            oneDeviceTypeList.Value = model.Value;
                                        }
                                        else if (oneDeviceTypeList.TwoPointId == model.PointId)
                                        {
                                            oneDeviceTypeList.Value2 = model.Value;
                                        }
                                        oneDeviceTypeList.UpdateTime = model.Time;
                                    }
                                    else if (deviceBaseModel is DeviceTypeModel deviceTypeModel)
                                    {
                                        // A single-value row takes any analog push for its device
                                        // without comparing point ids.
                                        deviceTypeModel.Value = model.Value;
                                        deviceTypeModel.UpdateTime = model.Time;
                                    }
                                    else if (deviceBaseModel is FourDeviceTypeList fourDeviceTypeList)
                                    {
                                        // A four-point row sends the value to one of four slots by
                                        // point id. For example, a push naming PointIdThree sets
                                        // Value3. The shared UpdateTime is set in every case.
                                        if (fourDeviceTypeList.PointId == model.PointId)
                                        {
                                            fourDeviceTypeList.Value = model.Value;
                                        }
                                        else if (fourDeviceTypeList.PointIdTwo == model.PointId)
                                        {
                                            fourDeviceTypeList.Value2 = model.Value;
                                        }
                                        else if (fourDeviceTypeList.PointIdThree == model.PointId)
                                        {
                                            fourDeviceTypeList.Value3 = model.Value;
                                        }
                                        else if (fourDeviceTypeList.PointIdFour == model.PointId)
                                        {
                                            fourDeviceTypeList.Value4 = model.Value;
                                        }
                                        fourDeviceTypeList.UpdateTime = model.Time;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                // Errors are handled as in the digital handler: a short alert,
                                // then the message is dropped.
                                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
                            }
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Highlights the given category in the strip and then loads its devices. If the category
        /// list is empty, the strip is unbound and no device fetch is made, so the device list
        /// keeps whatever it showed before. The method is async void, so its callers, OnAppearing
        /// and the selection handler, do not wait for the device fetch to finish.
        /// </summary>
        private async void UpdateReginView(DRANORODeviceTypeState deviceType)
        {
            if (m_deviceTypeModels.Count == 0)
            {
                type_lands.ItemsSource = null;
            }
            else
            {
                foreach (var item in m_deviceTypeModels)
                {
                    // The matching category gets the light #F0F0F0 background and every other one
                    // gets #00000000, which is fully transparent (ARGB with zero alpha), so only
                    // the current category stands out.
                    if (item.DeviceType == deviceType.DeviceType)
                    {
                        item.BgkColor = "#F0F0F0";
                    }
                    else
                    {
                        item.BgkColor = "#00000000";
                    }
                }
                type_lands.ItemsSource = m_deviceTypeModels;
                // Devices are requested only after the highlight is set; RequestDevices handles
                // its own errors.
                await RequestDevices(deviceType.DeviceType);
            }
        }

        /// <summary>
        /// Replaces the category list with the categories the API returns for this controller.
        /// Categories with Id 0 or 28 are left out. Each kept category starts with the #F0F0F0
        /// background, and UpdateReginView later keeps that colour only on the current one.
        /// </summary>
        async Task RequestDeviceTypeData()
        {
            try
            {
                // The list is cleared before the request, so a failed or non-Ok response leaves
                // the strip empty.
                m_deviceTypeModels.Clear();

                var result = await ApiClient.GetInstance().GetWaterFertilizerAsync(m_devId);
                if (result.Status == Api.Models.ApiResultStatus.Ok)
                {
                    if (result.Result != null)
                    {
                        foreach (var item in result.Result)
                        {
                            // For example, a result with ids 0, 3 and 28 yields a single wrapper,
                            // the one for id 3.
                            if (item.Id != 0 && item.Id != 28)
                            {
                                var model = new DRANORODeviceTypeState()
                                {
                                    DeviceType = item,
                                    BgkColor = "#F0F0F0"
                                };
                                m_deviceTypeModels.Add(model);
                            }
                        }

                        // The first kept category becomes current. When none is kept,
                        // m_deviceTypeModel keeps its earlier value, which is null on the first
                        // load.
                        if (m_deviceTypeModels.Count > 0)
                        {
                            m_deviceTypeModel = m_deviceTypeModels[0];
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Errors show the network alert; any categories added before the failure stay in
                // the list.
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Fetches one category's devices for this controller, rebuilds m_dictionary from them, and
        /// binds lvw_devices to the rows in response order. The category id decides which row class
        /// is built and how many points that class expects. A device whose point count differs from
        /// that number keeps its base fields, and its point slots stay unset.
        /// </summary>
        async Task RequestDevices(DeviceType deviceType)
        {
            try
            {
                var result = await ApiClient.GetInstance().GetWaterFertilizerDevicePointsAsync(m_devId, deviceType.Id);
                if (result.Status == Api.Models.ApiResultStatus.Ok && result.Result != null)
                {
                    var devices = result.Result;
                    // The dictionary is cleared only after a successful response. After a failed
                    // request the previous rows stay in it and keep receiving pushes.
                    m_dictionary.Clear();
                    // Numbering for OrderNo: the nth device in the response gets n, starting at 1.
                    // The counter also advances for a device whose id TryAdd rejects.
                    int index = 1;
                    foreach (var item in devices)
                    {
                        // Each group of case labels maps to one row class, and ids that are not
                        // listed go to the default branch.
                        switch (deviceType.Id)
                        {
                            case 3:
                            case 6:
                            case 7:
                            case 8:
                            case 13:
                            case 16:
                            case 24:
                            case 26:
                            case 43:
                            case 44:
                                {
                                    var m = new DeviceTypeModel
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        Power = item.Power,
                                        Signal = item.Signal,
                                        LastDate = item.LastTime,
                                    };
                                    // A single-point row takes only the first point. A device
                                    // whose points are null or empty keeps its point fields unset.
                                    var m_points = item.Points;
                                    if (m_points != null && m_points.Length > 0)
                                    {
                                        var point = m_points[0];
                                        m.SignalType = point.SignalType;
                                        m.Value = point.Value;
                                        m.Unit = point.Unit;
                                        m.PointId = point.Id;
                                        m.PointName = point.Name;
                                        m.UpdateTime = point.UpdateTime;
                                    }
                                    // TryAdd keeps the first device seen for an id, and a later
                                    // device with the same id is dropped after using up an
                                    // OrderNo. For example, devices A(id 5), B(id 5) and C(id 7)
                                    // give row A with 1 and row C with 3.
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 9:
                            case 17:
                            case 37:
                            case 38:
                                {
                                    var m = new TwoKZDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        Power = item.Power,
                                        Signal = item.Signal,
                                        IsSwitch = true
                                    };
                                    var m_points = item.Points;
                                    // A two-point switch row needs exactly two points. The first
                                    // point fills the PointId slot and the second fills
                                    // PointIdTwo, the ids that digital pushes are matched against.
                                    if (m_points.Length == 2)
                                    {
                                        var point1 = m_points[0];
                                        var point2 = m_points[1];
                                        m.PointId = point1.Id;
                                        m.PointName = point1.Name;
                                        m.UpdateTime = point1.UpdateTime;
                                        m.Value = point1.Value;
                                        m.Unit = point1.Unit;
                                        m.PointIdTwo = point2.Id;
                                        m.PointName2 = point2.Name;
                                        m.TwoUpdateTime = point2.UpdateTime;
                                        m.Value2 = point2.Value;
                                        m.Unit2 = point2.Unit;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 22:
                            case 36:
                                {
                                    var m = new ControlDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                    };
                                    var m_points = item.Points;
                                    // A control row also needs exactly two points. Only the first
                                    // point's update time is copied.
                                    if (m_points.Length == 2)
                                    {
                                        var point1 = m_points[0];
                                        var point2 = m_points[1];
                                        m.PointId = point1.Id;
                                        m.PointName = point1.Name;
                                        m.Value = point1.Value;
                                        m.Unit = point1.Unit;
                                        m.UpdateTime = point1.UpdateTime;
                                        m.TwoPointId = point2.Id;
                                        m.PointName2 = point2.Name;
                                        m.Value2 = point2.Value;
                                        m.Unit2 = point2.Unit;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 4:
                            case 18:
                            case 31:
                                {
                                    var m = new ThreeDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                        IsSwitch = true
                                    };
                                    var m_points = item.Points;
                                    // A three-point row maps points 0, 1 and 2 to the first,
                                    // second and third slots, and the third point's name goes into
                                    // PointNames.
                                    if (m_points.Length == 3)
                                    {
                                        var point1 = m_points[0];
                                        m.PointId = point1.Id;
                                        m.PointName = point1.Name;
                                        m.UpdateTime = point1.UpdateTime;
                                        m.Value = point1.Value;
                                        m.Unit = point1.Unit;

                                        var point2 = m_points[1];
                                        m.TwoPointId = point2.Id;
                                        m.PointName2 = point2.Name;
                                        m.TwoUpdateTime = point2.UpdateTime;
                                        m.Value2 = point2.Value;
                                        m.Unit2 = point2.Unit;

                                        var point3 = m_points[2];
                                        m.ThreePointId = point3.Id;
                                        m.PointNames = point3.Name;
                                        m.ThreeUpdateTime = point3.UpdateTime;
                                        m.Value3 = point3.Value;
                                        m.Unit3 = point3.Unit;

                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 21:
                                {
                                    var m = new ThreeDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                        IsSwitch = true
                                    };

                                    var m_points = item.Points;
                                    // Type 21 needs exactly six points but shows only two of them,
                                    // points[2] and points[5], under fixed labels instead of the
                                    // point names. Only their ids go into PointId and TwoPointId,
                                    // so pushes for the other four points match no slot.
                                    if (m_points.Length == 6)
                                    {
                                        var point1 = m_points[2];
                                        m.PointName = "1路90度";
                                        m.Unit = point1.Unit;
                                        m.PointId = point1.Id;
                                        m.Value = point1.Value;
                                        m.UpdateTime = point1.UpdateTime;

                                        var point2 = m_points[5];
                                        m.PointName2 = "2路90度";
                                        m.Unit2 = point2.Unit;
                                        m.TwoPointId = point2.Id;
                                        m.Value2 = point2.Value;
                                        m.TwoUpdateTime = point2.UpdateTime;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 1:
                            case 5:
                            case 14:
                            case 15:
                            case 23:
                                {
                                    var m = new OneDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                    };
                                    var m_points = item.Points;
                                    // A one-type row needs exactly two points. Only the first
                                    // point's update time is copied.
                                    if (m_points.Length == 2)
                                    {
                                        var point1 = m_points[0];
                                        m.PointName = point1.Name;
                                        m.Unit = point1.Unit;
                                        m.PointId = point1.Id;
                                        m.Value = point1.Value;
                                        m.UpdateTime = point1.UpdateTime;
                                        var point2 = m_points[1];
                                        m.PointName2 = point2.Name;
                                        m.Unit2 = point2.Unit;
                                        m.TwoPointId = point2.Id;
                                        m.Value2 = point2.Value;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 2:
                            case 11:
                            case 12:
                            case 20:
                            case 48:
                            case 51:
                                // Plain base rows carry no point data. A push for one of these
                                // devices is found in the dictionary but matches none of the type
                                // tests in either handler.
                                var model = new DeviceBaseModel
                                {
                                    Id = item.Id,
                                    Name = item.Name,
                                    ComCode = item.ComCode,
                                    Status = item.Status,
                                    TypeId = deviceType.Id,
                                    DeviceType = deviceType.Name,
                                    DevImage = "dt" + deviceType.Id + ".png",
                                    Power = item.Power,
                                    Signal = item.Signal,
                                    LastDate = item.LastTime,
                                };
                                model.OrderNo = index++;
                                m_dictionary.TryAdd(model.Id, model);
                                break;
                            case 10:
                            case 25:
                                {
                                    var m = new FourDeviceTypeList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                    };
                                    var m_points = item.Points;
                                    // A four-point row needs exactly four points, one per slot.
                                    // Only the first point's update time is copied.
                                    if (m_points.Length == 4)
                                    {
                                        var point1 = m_points[0];
                                        m.PointName = point1.Name;
                                        m.Unit = point1.Unit;
                                        m.PointId = point1.Id;
                                        m.Value = point1.Value;
                                        m.UpdateTime = point1.UpdateTime;

                                        var point2 = m_points[1];
                                        m.PointName2 = point2.Name;
                                        m.Unit2 = point2.Unit;
                                        m.PointIdTwo = point2.Id;
                                        m.Value2 = point2.Value;

                                        var point3 = m_points[2];
                                        m.PointName3 = point3.Name;
                                        m.PointIdThree = point3.Id;
                                        m.Unit3 = point3.Unit;
                                        m.Value3 = point3.Value;

                                        var point4 = m_points[3];
                                        m.Unit4 = point4.Unit;
                                        m.Value4 = point4.Value;
                                        m.PointIdFour = point4.Id;
                                        m.PointName4 = point4.Name;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            case 33:
                                {
                                    var m = new ManyDeviceDateList
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                    };
                                    var m_points = item.Points;
                                    // Type 33 needs twelve points, taken in order. Ids and values
                                    // fill slots 1 to 12. Names come from every other point:
                                    // points 1, 3, 5, 7, 9 and 11 give PointName through
                                    // PointName6. Only the first two points supply units.
                                    if (m_points.Length == 12)
                                    {
                                        var point1 = m_points[0];
                                        m.PointName = point1.Name;
                                        m.Unit = point1.Unit;
                                        m.PointId = point1.Id;
                                        m.Value = point1.Value;
                                        m.UpdateTime = point1.UpdateTime;

                                        var point2 = m_points[1];
                                        m.Unit2 = point2.Unit;
                                        m.PointIdTwo = point2.Id;
                                        m.Value2 = point2.Value;

                                        var point3 = m_points[2];
                                        m.PointName2 = point3.Name;
                                        m.PointIdThree = point3.Id;
                                        m.Value3 = point3.Value;

                                        var point4 = m_points[3];
                                        m.PointId4 = point4.Id;
                                        m.Value4 = point4.Value;

                                        var point5 = m_points[4];
                                        m.PointName3 = point5.Name;
                                        m.PointId5 = point5.Id;
                                        m.Value5 = point5.Value;

                                        var point6 = m_points[5];
                                        m.PointId6 = point6.Id;
                                        m.Value6 = point6.Value;

                                        var point7 = m_points[6];
                                        m.PointName4 = point7.Name;
                                        m.PointId7 = point7.Id;
                                        m.Value7 = point7.Value;

                                        var point8 = m_points[7];
                                        m.PointId8 = point8.Id;
                                        m.Value8 = point8.Value;

                                        var point9 = m_points[8];
                                        m.PointName5 = point9.Name;
                                        m.PointId9 = point9.Id;
                                        m.Value9 = point9.Value;

                                        var point10 = m_points[9];
                                        m.PointId10 = point10.Id;
                                        m.Value10 = point10.Value;

                                        var point11 = m_points[10];
                                        m.PointName6 = point11.Name;
                                        m.PointId11 = point11.Id;
                                        m.Value11 = point11.Value;

                                        var point12 = m_points[11];
                                        m.PointId12 = point12.Id;
                                        m.Value12 = point12.Value;
                                    }
                                    m.OrderNo = index++;
                                    m_dictionary.TryAdd(m.Id, m);
                                }
                                break;
                            default:
                                {
                                    // Ids that are not listed get the same plain base row as the
                                    // explicit group above.
                                    var model1 = new DeviceBaseModel
                                    {
                                        Id = item.Id,
                                        Name = item.Name,
                                        ComCode = item.ComCode,
                                        Status = item.Status,
                                        TypeId = deviceType.Id,
                                        DeviceType = deviceType.Name,
                                        DevImage = "dt" + deviceType.Id + ".png",
                                        Power = item.Power,
                                        Signal = item.Signal,
                                        LastDate = item.LastTime,
                                    };
                                    model1.OrderNo = index++;
                                    m_dictionary.TryAdd(model1.Id, model1);
                                }
                                break;
                        }


                    }
                    // ConcurrentDictionary has no fixed enumeration order, so the rows are sorted
                    // by OrderNo to restore the response order, and a list snapshot is bound.
                    // Later pushes change the row objects in place rather than the bound list.
                    lvw_devices.ItemsSource = m_dictionary.Values.OrderBy(item => item.OrderNo).ToList();
                }
                else
                {
                    // A non-Ok status or a null result empties the device list, while an exception
                    // leaves the previous list on screen.
                    lvw_devices.ItemsSource = null;
                }
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Handles a selection in the category strip. If the first selected item is a category
        /// wrapper, it becomes current and UpdateReginView highlights it and loads its devices. An
        /// empty selection does nothing.
        /// </summary>
        private void Device_type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = (e.CurrentSelection as IReadOnlyList<object>).FirstOrDefault();
            if (item != null)
            {
                if (item is DRANORODeviceTypeState model)
                {
                    m_deviceTypeModel = model;
                    UpdateReginView(model);
                }
            }
        }
    }
}
