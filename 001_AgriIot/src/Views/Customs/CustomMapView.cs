/*
 * Defines the data types a map control exchanges with its page, and the map view itself, which
 * acts as a mailbox between page code and whatever observes the view. Page code calls a method
 * such as MapDeviceUpdate, SetCenter or PatrolPath, which stores the payload in a private field
 * and then sets a matching bindable bool flag. An observer of that flag's change reads the payload
 * back through the read-only properties. In the other direction, the On methods raise the click
 * events with MapClickedEventArgs or MarkerClickedEventArgs. Xamarin.Forms raises no change when a
 * bindable property is set to its current value, so a flag set to true only signals again after it
 * is reset to false.
 */
using System;
using System.Collections.Generic;
using AgriIot.Api.Models;
using Xamarin.Forms;

namespace AgriIot.Views
{
    /// <summary>
    ///     地图数据
    /// </summary>
    public class MapItem
    {
        /// <summary>
        /// Plain marker record with public fields. Its id and devtype also form the removal keys
        /// built by MapRemoveDeviceUpdate.
        /// </summary>
        public int id;
        public string code;
        public string name;
        public double lat;
        public double lng;
        public int status;
        public string image;
        public int level;
        public int state; //在线离线
        public int devtype;
    }

    /// <summary>
    ///     自定义地图点击事件
    /// </summary>
    public class MapClickedEventArgs : EventArgs
    {
        /// <summary>
        ///     点击位置的纬度
        /// </summary>
        private readonly double m_lat;

        /// <summary>
        ///     点击位置的经度
        /// </summary>
        private readonly double m_lng;

        /// <summary>
        ///     点击到的地块的序号，如果没有点到地块，这里就是-1
        /// </summary>
        private readonly int m_landIndex;

        /// <summary>
        ///     点击位置的纬度
        /// </summary>
        public double Lat => m_lat;

        /// <summary>
        ///     点击位置的经度
        /// </summary>
        public double Lng => m_lng;

        /// <summary>
        ///     点击到的地块的序号，如果没有点到地块，这里就是-1
        /// </summary>
        public int LandIndex => m_landIndex;


        /// <summary>
        ///     构造
        /// </summary>
        public MapClickedEventArgs(double lat, double lng)
        {
            m_lat = lat;
            m_lng = lng;
        }

        /// <summary>
        ///     构造
        /// </summary>
        public MapClickedEventArgs(double lat, double lng, int landIndex)
        {
            this.m_lat = lat;
            this.m_lng = lng;
            this.m_landIndex = landIndex;
        }
    }

    /// <summary>
    ///     标记点击事件
    /// </summary>
    public class MarkerClickedEventArgs : EventArgs
    {
        /// <summary>
        ///     构造
        /// </summary>
        public MarkerClickedEventArgs(MapItem item)
        {
            this.m_item = item;
        }

        /// <summary>
        ///     被点击的标记项
        /// </summary>
        private readonly MapItem m_item;

        /// <summary>
        ///     被点击的标记项
        /// </summary>
        public MapItem Item => m_item;
    }


    /// <summary>
    ///     地块数据
    /// </summary>
    public class CustomAMapLandItem
    {
        /// <summary>
        ///     ID
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        ///     名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     样式
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        ///     状态 0：水量正常 1：水量紧张 2：水量干涸 3：无数据
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        ///     0: 正常，1：预警，2：报警 3:告急
        /// </summary>
        public int Level { get; set; }
    }


    /// <summary>
    ///     地图View
    /// </summary>
    public sealed class CustomMapView : View
    {
        /// <summary>
        /// Shared payload for both MapDeviceUpdate (a whole list) and MapSettingDeviceUpdate (a
        /// single item). Data returns this same list, which holds whatever the last of those calls
        /// put in.
        /// </summary>
        private readonly List<MapItem> m_data = new List<MapItem>();

        /// <summary>
        ///     棉花地块下标
        /// </summary>
        private int m_polygonLandStates;

        /// <summary>
        /// Set together with m_polygonLandStates by OnChangedPolygonColor. Both are read back
        /// through PolygonLandIndex and PolygonLandWaterStates once the colour flag changes.
        /// </summary>
        private int m_polygonLandIndex;

        /// <summary>
        /// Removal keys of the form devtype,id, filled by MapRemoveDeviceUpdate.
        /// </summary>
        private readonly List<string> m_revdata = new List<string>();

        /// <summary>
        /// Patrol route points copied in by PatrolPath and read back through HistoryLineDatas.
        /// </summary>
        private readonly List<IotHistoryInput> m_historyLineData = new List<IotHistoryInput>();

        /// <summary>
        ///     b: 定位
        /// </summary>
        private int m_location;

        /// <summary>
        ///     地图中心点的 lat、lng
        /// </summary>
        private double m_lat;
        /// <summary>
        /// Written only by SetCenter, together with m_lat.
        /// </summary>
        private double m_lng;

        /// <summary>
        ///     巡查路线
        /// </summary>
        public List<IotHistoryInput> HistoryLineDatas => m_historyLineData;

        /// <summary>
        ///     是否显示图例
        /// </summary>
        public static readonly BindableProperty IsMarkerNameVisibleProperty = BindableProperty.Create(
            propertyName: "IsMarkerNameVisible",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => true);

        /// <summary>
        ///     巡查路线展示
        /// </summary>
        public static readonly BindableProperty IsPatrolPathShowProperty = BindableProperty.Create(
            propertyName: "IsPatrolPathShow",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);
        /// <summary>
        /// Set to true by PatrolPath after HistoryLineDatas has been refilled.
        /// </summary>
        public bool IsPatrolPathShow
        {
            get => (bool)GetValue(IsPatrolPathShowProperty);
            set => SetValue(IsPatrolPathShowProperty, value);
        }

        /// <summary>
        ///     地图数据
        /// </summary>
        public List<MapItem> Data => m_data;

        /// <summary>
        ///     是否显示标记名称
        /// </summary>
        public bool IsMarkerNameVisible
        {
            get => (bool)GetValue(IsMarkerNameVisibleProperty);
            set => SetValue(IsMarkerNameVisibleProperty, value);
        }

        //地图数据
        public static readonly BindableProperty IsUpdateDataProperty = BindableProperty.Create(
            propertyName: "UpdateData",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     是否为主地图布局
        /// </summary>
        public static readonly BindableProperty IsMainMapLayoutProperty = BindableProperty.Create(
            propertyName: "IsMainMapLayout",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     UI线程更新设备数据
        /// </summary>
        public static readonly BindableProperty IsDevUpdateDataProperty = BindableProperty.Create(
            propertyName: "DevUpdateData",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        //巡查路径
        public static readonly BindableProperty IsPatrolTapGestureProperty = BindableProperty.Create(
            propertyName: "IsPatrolTapGesture",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     是否开启定位
        /// </summary>
        public static readonly BindableProperty IsLocationStartProperty = BindableProperty.Create(
            propertyName: "IsLocationStart",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     UI线程更新设备数据 从地图上面移除设备
        /// </summary>
        public static readonly BindableProperty IsDevRemoveUpdateDataProperty = BindableProperty.Create(
            propertyName: "DevRemoveUpdateData",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        /// Signals that PolygonLandIndex and PolygonLandWaterStates hold a new land colour request.
        /// Its change notification carries the name ChangePolygonColor, not IsPolygonLandColor.
        /// </summary>
        public static readonly BindableProperty IsChangePolygonColorProperty = BindableProperty.Create(
            propertyName: "ChangePolygonColor",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        /// Set by MapViewDrawRegions. Its change notifications carry the property name UpdateData,
        /// so an observer matching by name must use that string or
        /// IsUpdateDataProperty.PropertyName.
        /// </summary>
        public bool IsUpdateMapLandData
        {
            get => (bool)GetValue(IsUpdateDataProperty);
            set => SetValue(IsUpdateDataProperty, value);
        }

        /// <summary>
        /// Set by MapDeviceUpdate once Data holds the new device list. Its notifications carry the
        /// name DevUpdateData.
        /// </summary>
        public bool IsDeviceUpdateData
        {
            get => (bool)GetValue(IsDevUpdateDataProperty);
            set => SetValue(IsDevUpdateDataProperty, value);
        }

        /// <summary>
        ///     配置进来的状态
        ///     有些设备一开始是没有数据的，添加进来后需要刷新该设备数据
        /// </summary>
        public static readonly BindableProperty IsSetingDevUpdateDataProperty = BindableProperty.Create(
            propertyName: "SetingDevUpdateData",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        /// Set by MapSettingDeviceUpdate once Data holds the single newly configured device. Its
        /// notifications carry the name SetingDevUpdateData.
        /// </summary>
        public bool IsSettingUpdateData
        {
            get => (bool)GetValue(IsSetingDevUpdateDataProperty);
            set => SetValue(IsSetingDevUpdateDataProperty, value);
        }

        //移除设备
        public bool IsDevRemoveUpdateData
        {
            // Set by MapRemoveDeviceUpdate after RevData has been refilled. Its notifications
            // carry the name DevRemoveUpdateData.
            get => (bool)GetValue(IsDevRemoveUpdateDataProperty);
            set => SetValue(IsDevRemoveUpdateDataProperty, value);
        }

        /// <summary>
        ///     更新地图中心点
        /// </summary>
        public static readonly BindableProperty IsUpdateCenterProperty = BindableProperty.Create(
            propertyName: "UpdateCenter",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     更新地图中心点
        /// </summary>
        public bool IsUpdateCenter
        {
            // Set by SetCenter after Lat and Lng are stored; its notifications carry the name
            // UpdateCenter.
            get => (bool)GetValue(IsUpdateCenterProperty);
            set => SetValue(IsUpdateCenterProperty, value);
        }

        /// <summary>
        ///     一些位置操作
        /// </summary>
        public int B_Location
        {
            // Holds the code passed to OnLocationStartOrNot. Assigning it here changes no bindable
            // property and raises nothing.
            get => m_location;
            set => m_location = value;
        }


        /// <summary>
        ///     要移除的设备id
        /// </summary>
        public List<string> RevData => m_revdata;

        /// <summary>
        ///     地图中心点
        /// </summary>
        public double Lat => m_lat;

        public double Lng => m_lng;

        /// <summary>
        /// Water status stored by OnChangedPolygonColor, passed through exactly as given.
        /// </summary>
        public int PolygonLandWaterStates => m_polygonLandStates;

        public int PolygonLandIndex => m_polygonLandIndex;

        /// <summary>
        ///     是否开启巡查模式
        /// </summary>
        public bool IsPatrolTapGestureAdd
        {
            get => (bool)GetValue(IsPatrolTapGestureProperty);
            set => SetValue(IsPatrolTapGestureProperty, value);
        }
        /// <summary>
        /// 是否开启定位
        /// </summary>
        public bool IsLocationStart
        {
            // Flipped by OnLocationStartOrNot rather than assigned, so its current value carries
            // no on/off meaning; B_Location holds the requested state.
            get => (bool)GetValue(IsLocationStartProperty);
            set => SetValue(IsLocationStartProperty, value);
        }

        /// <summary>
        ///     修改某一地块颜色
        /// </summary>
        public bool IsPolygonLandColor
        {
            get => (bool)GetValue(IsChangePolygonColorProperty);
            set => SetValue(IsChangePolygonColorProperty, value);
        }


        /// <summary>
        /// 释放当前的Map View Controller
        /// </summary>
        public static readonly BindableProperty IsDeleteMapViewProperty = BindableProperty.Create(
            propertyName: "DeleteMapView",
            returnType: typeof(bool),
            declaringType: typeof(CustomMapView),
            defaultValueCreator: (bindable) => false);

        /// <summary>
        ///     删除当前Map的ViewController
        /// </summary>
        public bool IsDeleteMapView
        {
            // Its change notifications carry the name DeleteMapView, not IsDeleteMapView.
            get => (bool)GetValue(IsDeleteMapViewProperty);
            set => SetValue(IsDeleteMapViewProperty, value);
        }

        /// <summary>
        ///     地图双击事件
        /// </summary>
        public event EventHandler<MapClickedEventArgs> MapDoubleClicked;

        /// <summary>
        ///     地图单击事件
        /// </summary>
        public event EventHandler<MapClickedEventArgs> MapSingleClicked;

        /// <summary>
        ///     地图单击事件
        /// </summary>
        public event EventHandler<MapClickedEventArgs> MapClicked;

        /// <summary>
        ///     标记单击
        /// </summary>
        public event EventHandler<MarkerClickedEventArgs> MarkerClicked;

        /// <summary>
        ///     地块列表
        /// </summary>
        private readonly List<CustomAMapLandItem> m_landDatas = new List<CustomAMapLandItem>();

        /// <summary>
        /// All state comes from the field initialisers and the bindable property defaults.
        /// </summary>
        public CustomMapView()
        {

        }

        /// <summary>
        ///     是否为主地图
        /// </summary>
        public bool IsMainMap { get; private set; } = false;

        /// <summary>
        /// Only records the flag in IsMainMap. No bindable property is set, so no change
        /// notification goes out.
        /// </summary>
        public void MainMapLayout(bool isMainMap)
        {
            this.IsMainMap = isMainMap;
        }


        /// <summary>
        ///     更新地图中心点
        /// </summary>
        public void SetCenter(double lat, double lng)
        {
            m_lat = lat;
            m_lng = lng;
            // The coordinates are stored before the flag is set, so an observer reacting to the
            // change reads the new values.
            IsUpdateCenter = true;
        }

        public void MapDeviceUpdate(List<MapItem> data)
        {
            if (data == null)
            {
                // A null list leaves the previous Data contents and the flag untouched.
                return;
            }

            // The list is refilled in place rather than replaced, so a reference obtained earlier
            // through Data sees the new contents.
            m_data.Clear();
            m_data.AddRange(data);
            IsDeviceUpdateData = true;
        }

        /// <summary>
        ///     UI线程调用
        /// </summary>
        /// <param name="data"></param>
        public void MapSettingDeviceUpdate(MapItem data)
        {
            if (data == null)
            {
                return;
            }

            // Overwrites whatever MapDeviceUpdate left in Data, leaving just this one device.
            m_data.Clear();
            m_data.Add(data);
            IsSettingUpdateData = true;
        }

        /// <summary>
        /// 开启或者暂停定位
        /// </summary>
        /// <param name="bLoc">1开启 0暂停</param>
        public void OnLocationStartOrNot(int bLoc)
        {
            m_location = bLoc;
            // Toggled rather than assigned, so every call produces a change. Calling twice with 1
            // flips the flag false, true, false while B_Location stays 1.
            IsLocationStart = !IsLocationStart;
        }

        /// <summary>
        ///     地图中移除设备
        /// </summary>
        public void MapRemoveDeviceUpdate(List<MapItem> data)
        {
            if (data == null)
            {
                return;
            }

            m_revdata.Clear();
            foreach (var t in data)
            {
                // For devtype 3 and id 17 the key is 3,17.
                m_revdata.Add(t.devtype + "," + t.id);
            }

            IsDevRemoveUpdateData = true;
        }

        /// <summary>
        ///     改变指定地块颜色，棉花灌溉使用
        /// </summary>
        /// <param name="index"> 地块下标 </param>
        /// <param name="waterStatus"> 0：普通 1：告急 2：预警 3：干涸 </param>
        /// <returns></returns>
        public void OnChangedPolygonColor(int index, int waterStatus)
        {
            m_polygonLandStates = waterStatus;
            m_polygonLandIndex = index;
            // Index and status are stored before the flag, so the observer reads a matching pair.
            IsPolygonLandColor = true;
        }


        /// <summary>
        ///     触发 MapDoubleClicked 事件
        /// </summary>
        /// <param name="e"></param>
        public void OnMapDoubleClicked(MapClickedEventArgs e)
        {
            // With no subscribers, the null-conditional call makes raising the event a no-op; the
            // other On methods below behave the same way.
            MapDoubleClicked?.Invoke(this, e);
        }

        /// <summary>
        ///     触发 MapSingleClicked 事件
        /// </summary>
        /// <param name="e"></param>
        public void OnMapSingleClicked(MapClickedEventArgs e)
        {
            MapSingleClicked?.Invoke(this, e);
        }

        /// <summary>
        ///     远程回调标记被点击的方法
        /// </summary>
        /// <param name="e">被点击标记的数据</param>
        public void OnMarkerClicked(MarkerClickedEventArgs e)
        {
            MarkerClicked?.Invoke(this, e);
        }

        /// <summary>
        ///     远程回调地图被点击的方法
        /// </summary>
        /// <param name="e">被点击的坐标</param>
        public void OnMapClicked(MapClickedEventArgs e)
        {
            MapClicked?.Invoke(this, e);
        }

        /// <summary>
        ///     地块列表
        /// </summary>
        public List<CustomAMapLandItem> MapLandDatas => m_landDatas;

        public void MapViewDrawRegions(List<CustomAMapLandItem> mapLands)
        {
            // Clearing happens before the null check, so a null list empties MapLandDatas but sets
            // no flag. This differs from the device methods, which keep their old data on null.
            m_landDatas.Clear();

            if (mapLands == null)
            {
                return;
            }
            m_landDatas.AddRange(mapLands);
            IsUpdateMapLandData = true;
        }

        public void PatrolPath(IotHistoryInput[] historyInputs)
        {
            if (historyInputs == null) return;
            m_historyLineData.Clear();
            m_historyLineData.AddRange(historyInputs);
            // The array is copied into the list, so reassigning elements of historyInputs
            // afterwards does not change HistoryLineDatas. A null array keeps the previous route.
            IsPatrolPathShow = true;
        }
    }
}
