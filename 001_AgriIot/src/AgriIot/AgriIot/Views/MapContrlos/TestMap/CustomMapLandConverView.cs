/*
 * Holds map data for a Xamarin.Forms view and signals each update by setting a bindable bool flag
 * instead of raising a dedicated event. Update methods first copy the caller's data into private
 * lists or fields, which are exposed read-only. They then set the matching flag, so anything
 * reacting to that property change reads the new values. The On* methods pass taps to subscribers
 * of the click events, with this view as the sender. A bindable property only reports a change
 * when its value differs, so a flag that is set to true must go back to false before the next
 * update is noticed.
 */
using AgriIot.Api.Models;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace AgriIot.Views
{
    public sealed class CustomMapLandConverView : View
    {
        /// <summary>
        /// The null defaultValue is not used, because each defaultValueCreator supplies the
        /// starting value: false for every flag except IsMarkerNameVisibleProperty, which starts
        /// true.
        /// </summary>
        public static readonly BindableProperty IsUpdateDataProperty = BindableProperty.Create(propertyName: "UpdateData", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsMainMapLayoutProperty = BindableProperty.Create(propertyName: "IsMainMapLayout", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsUpdateCenterProperty = BindableProperty.Create(propertyName: "UpdateCenter", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsMarkerNameVisibleProperty = BindableProperty.Create(propertyName: "IsMarkerNameVisible", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return true; });
        public static readonly BindableProperty IsDevUpdateDataProperty = BindableProperty.Create(propertyName: "DevUpdateData", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsPatrolTapGestureProperty = BindableProperty.Create(propertyName: "IsPatrolTapGesture", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsLocationStartProperty = BindableProperty.Create(propertyName: "IsLocationStart", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsDevRemoveUpdateDataProperty = BindableProperty.Create(propertyName: "DevRemoveUpdateData", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsChangePolygonColorProperty = BindableProperty.Create(propertyName: "ChangePolygonColor", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsUpdateTownDataProperty = BindableProperty.Create(propertyName: "SetingDevUpdateData", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsDeleteMapViewProperty = BindableProperty.Create(propertyName: "DeleteMapView", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        public static readonly BindableProperty IsPatrolPathShowProperty = BindableProperty.Create(propertyName: "IsPatrolPathShow", returnType: typeof(bool), declaringType: typeof(CustomMapView), defaultValue: null, defaultValueCreator: (bindable) => { return false; });
        
        /// <summary>
        /// The lists are readonly and the public properties return these same instances, so a
        /// caller holding one sees later Clear and AddRange calls rather than a snapshot.
        /// </summary>
        readonly List<MapItem> m_data = new List<MapItem>();
        /// <summary>
        /// Devices to remove, each stored as its devtype and id joined by a comma.
        /// </summary>
        readonly List<string> m_revdata = new List<string>();
        readonly List<IotHistoryInput> m_historyLineData = new List<IotHistoryInput>();
        
        readonly List<IotLandConverRegion> m_townDatas = new List<IotLandConverRegion>();
        readonly List<IotLandConver> m_landDatas = new List<IotLandConver>();
        
        
        public List<IotLandConverRegion> TownMapLandDatas => m_townDatas;
        public List<IotLandConver> MapLandDatas => m_landDatas;
        public List<IotHistoryInput> HistoryLineDatas => m_historyLineData;

        public CustomMapLandConverView() { }

        public event EventHandler<MapClickedEventArgs> MapLandClicked;
        public event EventHandler<MarkerClickedEventArgs> MapSingleTownClicked;
        public event EventHandler<MapClickedEventArgs> MapClicked;
        public event EventHandler<MarkerClickedEventArgs> MarkerClicked;
        
        public bool IsMainMap { get; private set; }
        public bool IsPatrolPathShow
        {
            get => (bool)GetValue(IsPatrolPathShowProperty);
            set => SetValue(IsPatrolPathShowProperty, value);
        }
        
        
        public List<MapItem> Data => m_data;
        
        /// <summary>
        /// Last polygon index and water status passed to OnChangedPolygonColor, read back through
        /// PolygonLandIndex and PolygonLandWaterStates.
        /// </summary>
        int m_polygonLandStates;
        int m_polygonLandIndex;
        /// <summary>
        /// Shares m_location with OnLocationStartOrNot; setting it here changes the value but sets
        /// no flag, so nothing is notified.
        /// </summary>
        public int B_Location
        {
            get => m_location;
            set => m_location = value;
        }

        public List<string> RevData => m_revdata;
        double m_lat;
        double m_lng;
        int m_location;
        public double Lat => m_lat;
        public double Lng => m_lng;
        public int PolygonLandWaterStates => m_polygonLandStates;
        public int PolygonLandIndex => m_polygonLandIndex;
        public bool IsMarkerNameVisible
        {
            get => (bool)GetValue(IsMarkerNameVisibleProperty);
            set => SetValue(IsMarkerNameVisibleProperty, value);
        }
        public bool IsUpdateMapLandData
        {
            get => (bool)GetValue(IsUpdateDataProperty);
            set => SetValue(IsUpdateDataProperty, value);
        }
        public bool IsDeviceUpdateData
        {
            get => (bool)GetValue(IsDevUpdateDataProperty);
            set => SetValue(IsDevUpdateDataProperty, value);
        }
        public bool IsUpdateTownDatas
        {
            get => (bool)GetValue(IsUpdateTownDataProperty);
            set => SetValue(IsUpdateTownDataProperty, value);
        }
        public bool IsDevRemoveUpdateData
        {
            get => (bool)GetValue(IsDevRemoveUpdateDataProperty);
            set => SetValue(IsDevRemoveUpdateDataProperty, value);
        }
        public bool IsUpdateCenter
        {
            get => (bool)GetValue(IsUpdateCenterProperty);
            set => SetValue(IsUpdateCenterProperty, value);
        }
        public bool IsPatrolTapGestureAdd
        {
            get => (bool)GetValue(IsPatrolTapGestureProperty);
            set => SetValue(IsPatrolTapGestureProperty, value);
        }
        public bool IsLocationStart
        {
            get => (bool)GetValue(IsLocationStartProperty);
            set => SetValue(IsLocationStartProperty, value);
        }
        public bool IsPolygonLandColor
        {
            get => (bool)GetValue(IsChangePolygonColorProperty);
            set => SetValue(IsChangePolygonColorProperty, value);
        }
        public bool IsDeleteMapView
        {
            get => (bool)GetValue(IsDeleteMapViewProperty);
            set => SetValue(IsDeleteMapViewProperty, value);
        }

        /// <summary>
        /// IsMainMap is a plain CLR property, so changing it through this method sends no binding
        /// notification.
        /// </summary>
        public void MainMapLayout(bool isMainMap)
            => IsMainMap = isMainMap;

        /// <summary>
        /// The coordinates are stored before IsUpdateCenter is set, so a handler reacting to the
        /// flag reads the new Lat and Lng. A second call made while the flag is still true stores
        /// the new values without any change notification.
        /// </summary>
        public void SetCenter(double lat, double lng)
        {
            m_lat = lat;
            m_lng = lng;
            IsUpdateCenter = true;
        }

        /// <summary>
        /// A null list returns early and keeps the previous items. Otherwise the contents are
        /// replaced wholesale, so an empty list clears the devices and still sets the flag.
        /// </summary>
        public void MapDeviceUpdate(List<MapItem> data)
        {
            if (data is null) return;
            m_data.Clear();
            m_data.AddRange(data);
            IsDeviceUpdateData = true;
        }

        /// <summary>
        /// Replaces Data with the single item, but sets IsUpdateTownDatas (the same flag
        /// MapViewDrawTownRegions uses) rather than IsDeviceUpdateData.
        /// </summary>
        public void MapSettingDeviceUpdate(MapItem data)
        {
            if (data is null) return;
            m_data.Clear();
            m_data.Add(data);
            IsUpdateTownDatas = true;
        }

        /// <summary>
        /// The flag is toggled rather than set to true, so every call changes the value and raises
        /// a notification even if nothing reset it. bLoc is stored first so it is current when that
        /// notification fires.
        /// </summary>
        public void OnLocationStartOrNot(int bLoc)
        {
            m_location = bLoc;
            IsLocationStart = !IsLocationStart;
        }

        public void MapRemoveDeviceUpdate(List<MapItem> data)
        {
            if (data is null) return;
            m_revdata.Clear();
            // For an item with devtype 2 and id 15 the entry is "2,15"; the comma keeps the two
            // values distinguishable inside one string.
            foreach (var dt in data) m_revdata.Add($"{dt.devtype},{dt.id}");
            IsDevRemoveUpdateData = true;
        }

        /// <summary>
        /// Index and status are stored before the flag, so both are current when IsPolygonLandColor
        /// changes. Calls made while the flag is still true overwrite them without notification, so
        /// only the last pair survives.
        /// </summary>
        public void OnChangedPolygonColor(int index, int waterStatus)
        {
            m_polygonLandStates = waterStatus;
            m_polygonLandIndex = index;
            IsPolygonLandColor = true;
        }

        /// <summary>
        /// Raises the event with this view as sender; with no subscribers, the null-conditional
        /// call does nothing.
        /// </summary>
        public void OnMapLandSingleClicked(MapClickedEventArgs e)
            => MapLandClicked?.Invoke(this, e);

        public void OnMapSingleTownClicked(MarkerClickedEventArgs e)
            => MapSingleTownClicked?.Invoke(this, e);

        public void OnMapClicked(MapClickedEventArgs e)
            => MapClicked?.Invoke(this, e);

        /// <summary>
        /// The list is cleared before the null check. Null therefore leaves TownMapLandDatas empty
        /// but sets no flag, while an empty array clears it and does set the flag.
        /// </summary>
        public void MapViewDrawTownRegions(IotLandConverRegion[] mapLands)
        {
            m_townDatas.Clear();
            if (mapLands is null)
                return;


            m_townDatas.AddRange(mapLands);
            IsUpdateTownDatas = true;
        }

        /// <summary>
        /// Follows the same pattern as the town regions: null empties MapLandDatas without
        /// notification, and any array replaces the contents and sets IsUpdateMapLandData.
        /// </summary>
        public void MapViewDrawLandRegions(IotLandConver[] mapLands)
        {
            m_landDatas.Clear();
            if (mapLands is null)
                return;
            m_landDatas.AddRange(mapLands);
            IsUpdateMapLandData = true;
        }

        /// <summary>
        /// Unlike the region methods, the null check comes before Clear, so null keeps the previous
        /// path and leaves IsPatrolPathShow untouched.
        /// </summary>
        public void PatrolPath(IotHistoryInput[] historyInputs)
        {
            if (historyInputs is null)
                return;
            m_historyLineData.Clear();
            m_historyLineData.AddRange(historyInputs);
            IsPatrolPathShow = true;
        }
    }
}
