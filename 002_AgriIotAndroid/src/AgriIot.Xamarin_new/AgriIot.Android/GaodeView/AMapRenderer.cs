/*
 * Renders a Xamarin.Forms CustomMapView on Android with the AMap SDK, drawing land polygons with
 * name markers, device markers, a patrol polyline and a current-location marker. The element acts
 * as a command channel: it sets a boolean or mode property, OnElementPropertyChanged routes it to
 * a drawing method, and the flag is reset to false so the next request raises a change again.
 * Drawing methods keep polygons, their point lists and device markers in fields so that later map
 * taps, recolouring and hide/show requests can find them by list index or by a "devtype,id" key.
 * Marker and map taps go back to the element as events, and location fixes from an
 * AMapLocationClient either mark the user's position once or stream positions as map clicks. Many
 * methods catch any exception and show a short alert through a dependency service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

using AndroidX.Core.App;
using AndroidX.Core.Content;

using Com.Amap.Api.Location;
using Com.Amap.Api.Maps;
using Com.Amap.Api.Maps.Model;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Polyline = Com.Amap.Api.Maps.Model.Polyline;
using View = Android.Views.View;
using Android.Widget;
using AgriIot.Views;
using System.Linq;

[assembly: ExportRenderer(typeof(AgriIot.Views.CustomMapView), typeof(AgriIot.Droid.Renderer.AMapRenderer))]
namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// Hosts a TextureMapView as the native control; the two listener interfaces let it receive map
    /// taps and location fixes.
    /// </summary>
    public class AMapRenderer : ViewRenderer<AgriIot.Views.CustomMapView, TextureMapView>, AMap.IOnMapClickListener
        , IAMapLocationListener
    {
        /// <summary>
        /// Bundle keys written when device markers are created and read back in Map_MarkerClick and
        /// UndateDeviceRemoves, so both sides must use the same constants.
        /// </summary>
        readonly string Key_id = "key_id";
        readonly string Key_name = "key_name";
        readonly string Key_code = "key_code";
        readonly string Key_lat = "key_lat";
        readonly string Key_lng = "key_lng";
        readonly string Key_status = "key_status";
        readonly string Key_devtype = "key_devtype";
        readonly string Key_level = "key_level";

        /// <summary>
        /// Native map view; set to null on a delete request, after which OnElementChanged builds a
        /// new one.
        /// </summary>
        TextureMapView mapView = null;
        CustomMapView m_view = null;
         
        /// <summary>
        /// Measured and laid out in OnLayout to the renderer's full size.
        /// </summary>
        LinearLayout m_layout = null;
        /// <summary>
        /// Map object taken from mapView in InitGaodeMapView; every overlay in this class is added
        /// through it.
        /// </summary>
        AMap m_Amap = null;
        /// <summary>
        /// Last device marker created or last marker tapped; map taps hide its info window, and on
        /// a non-main map a tap moves it to the tapped point.
        /// </summary>
        Marker m_selectedMarker = null;

        /// <summary>
        /// Set once the permission callback has been subscribed, so StopLocation knows to
        /// unsubscribe it.
        /// </summary>
        bool m_handlePersssion;
        AMapLocationClient m_locationClient = null;
        AMapLocationClientOption m_clientOption = null;
        /// <summary>
        /// Options kept between fixes so later fixes reuse the same icon and only change the
        /// position.
        /// </summary>
        MarkerOptions m_locationMarker = null;
        Marker m_locationMarkerItem = null;

        /// <summary>
        /// Device markers currently shown; UndateDeviceRemoves moves hidden ones out of this list.
        /// </summary>
        List<Marker> m_uncacheMarkerList = new List<Marker>();
        /// <summary>
        /// Hidden device markers keyed "devtype,id" (devtype 3, id 12 gives "3,12"); RefreshMap
        /// shows them again instead of creating new markers.
        /// </summary>
        Dictionary<string, Marker> m_cacheMarkerDict = new Dictionary<string, Marker>();

        /// <summary>
        /// Polygons in the same order as MapLandDatas, so index i in this list, in m_listLandData
        /// and in the land data all describe the same land.
        /// </summary>
        List<Polygon> m_landPolygon = new List<Polygon>();
        /// <summary>
        /// Converted vertex lists for each land, used for hit tests in Map_MapClick and to redraw a
        /// polygon in UpdatePolygonLandColor.
        /// </summary>
        readonly List<List<LatLng>> m_listLandData = new List<List<LatLng>>();
        public AMapRenderer(Context context) : base(context)
        {

        }
        /// <summary>
        /// Sets up the native map only on the first attach (new element, no old one); later element
        /// swaps return at once and keep the current control.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CustomMapView> e)
        {
            try
            {
                base.OnElementChanged(e);
                if (null == e.NewElement || null != e.OldElement)
                {
                    return;
                }

                this.m_view = e.NewElement;
                // A new layout is created on every first attach; OnLayout sizes it.
                this.m_layout = new LinearLayout(Context);
                // A map view kept from an earlier attach is reused and only resized; a new one
                // gets OnCreate(null) because it has no saved state to restore.
                if (null == mapView)
                {
                    try
                    {

                        mapView = new TextureMapView(Android.App.Application.Context);
                        mapView.LayoutParameters = new LinearLayout.LayoutParams((int)this.m_view.Width, (int)this.m_view.Height);
                        mapView.OnCreate(null);
                    }
                    catch (Exception)
                    {
                        // If the native map cannot be created, the method returns before
                        // SetNativeControl, so no native control is set.
                        return;
                    }
                }
                else
                {
                    mapView.LayoutParameters = new LinearLayout.LayoutParams((int)this.m_view.Width, (int)this.m_view.Height);
                }
                // Must run before SetNativeControl so the view is detached from any old renderer
                // parent and m_Amap is ready before the control is attached.
                InitGaodeMapView();
                SetNativeControl(mapView);
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        /// <summary>
        /// Each branch matches one command property on the element, runs its drawing method only
        /// when the value is true, then writes false back; that write raises this handler again but
        /// then does nothing because the value is false.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {

                base.OnElementPropertyChanged(sender, e);

                if (e.PropertyName == CustomMapView.IsUpdateDataProperty.PropertyName)
                {
                    if (this.m_view.IsUpdateMapLandData)
                    {
                        this.DrawPatrolArea();
                        this.m_view.IsUpdateMapLandData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDevUpdateDataProperty.PropertyName)
                {
                    if (this.m_view.IsDeviceUpdateData)
                    {
                        this.RefreshMap();
                        this.m_view.IsDeviceUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsPatrolPathShowProperty.PropertyName)
                {
                    if (m_view.IsPatrolPathShow)
                    {
                        UpdatePatrolPath();

                    }
                    // Reset even when the value was already false, unlike the other flags.
                    this.m_view.IsPatrolPathShow = false;

                }
                else if (e.PropertyName == CustomMapView.IsChangePolygonColorProperty.PropertyName)
                {
                    if (this.m_view.IsPolygonLandColor)
                    {
                        this.UpdatePolygonLandColor();
                        this.m_view.IsPolygonLandColor = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDevRemoveUpdateDataProperty.PropertyName)
                {
                    if (this.m_view.IsDevRemoveUpdateData)
                    {
                        this.UndateDeviceRemoves();
                        this.m_view.IsDevRemoveUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsUpdateCenterProperty.PropertyName)
                {
                    if (this.m_view.IsUpdateCenter)
                    {
                        // UpdateCenter resets IsUpdateCenter itself, so no reset is done here.
                        this.UpdateCenter(this.m_view.Lat, this.m_view.Lng);
                    }
                }
                else if (e.PropertyName == CustomMapView.IsSetingDevUpdateDataProperty.PropertyName)
                {
                    if (this.m_view.IsSettingUpdateData)
                    {
                        this.SetingDeviceAddress();
                        this.m_view.IsSettingUpdateData = false;
                    }
                }
                else if (e.PropertyName == CustomMapView.IsLocationStartProperty.PropertyName)
                {
                    // B_Location 1 asks for permission and starts a one-shot fix, 0 stops the
                    // client; other values, such as 2 used in OnLocationChanged, do nothing here.
                    if (this.m_view.B_Location == 1)
                    {
                        RequestPerssion();
                    }
                    else if (this.m_view.B_Location == 0)
                    {
                        StopLocation();
                    }
                }
                else if (e.PropertyName == CustomMapView.IsDeleteMapViewProperty.PropertyName)
                {
                    if (m_view.IsDeleteMapView)
                    {
                        // Destroys the native view and drops the reference, so the next
                        // OnElementChanged on a new element builds a fresh TextureMapView.
                        mapView.OnDestroy();
                        mapView = null;
                        m_view.IsDeleteMapView = false;
                    }
                }

            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Draws the history track as one polyline and animates the camera to fit it; the history
        /// coordinates are used as given, with no WGS-84 conversion.
        /// </summary>
        void UpdatePatrolPath()
        {
            List<LatLng> points = new List<LatLng>();
            LatLng point;
            List<AgriIot.Api.Models.IotHistoryInput> data = m_view.HistoryLineDatas;
            // Extremes start at 0 for maxima and at 90/180 for minima and only widen, so for
            // points at lat 30.1 and 30.3 the box runs from 30.1 to 30.3.
            double lat_max = 0, lat_min = 90, lng_max = 0, lng_min = 180;
            foreach (AgriIot.Api.Models.IotHistoryInput item in data)
            {
                double lng = Convert.ToDouble(item.Lng);
                double lat = Convert.ToDouble(item.Lat);
                {
                    point = new LatLng(lat, lng);
                    points.Add(point);

                    if (lat > lat_max) lat_max = lat;
                    if (lat < lat_min) lat_min = lat;
                    if (lng > lng_max) lng_max = lng;
                    if (lng < lng_min) lng_min = lng;
                }
            }
            // An empty history draws nothing and leaves the camera where it is.
            if (points.Count == 0)
            {
                return;
            }
            var poLine = new PolylineOptions().InvokeWidth(8).InvokeColor((int)Android.Graphics.Color.Green);
            poLine.Points = points;
            var line = m_Amap.AddPolyline(poLine);
            // Z index 3 sets the track's drawing order relative to other overlays, which keep
            // their default.
            line.ZIndex = 3;
            LatLngBounds bounds = new LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(lat_min, lng_min), new Com.Amap.Api.Maps.Model.LatLng(lat_max, lng_max));

            // The padding of 50 keeps the track's outermost points away from the view edge.
            m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
        }

        /// <summary>
        /// Reattaches the native view and wires map settings and tap events; it runs on each first
        /// attach, so a reused map view gets its handlers added again.
        /// </summary>
        void InitGaodeMapView()
        {
            // A view still held by an old renderer must be removed from it before SetNativeControl
            // can add it to this one.
            if (this.mapView.Parent != null)
            {
                var old = this.mapView.Parent as ViewRenderer<CustomMapView, TextureMapView>;
                old?.RemoveView(this.mapView);
            }

            m_Amap = mapView.Map;

            var setting = m_Amap.UiSettings;
            // A negative bottom margin moves the map logo down from its default position.
            setting.SetLogoBottomMargin(-50);
            this.m_Amap.MapType = AMap.MapTypeNormal;
            this.m_Amap.MarkerClick += Map_MarkerClick;
            this.m_Amap.MapClick += Map_MapClick;
        }

        /// <summary>
        /// Redraws all land from MapLandDatas: it wipes the map and every cache, then adds one
        /// polygon and one name marker per land and fits the camera to all land points.
        /// </summary>
        void DrawPatrolArea()
        {
            // Clear removes every overlay, device markers included, so both marker caches are
            // emptied too; otherwise they would refer to markers no longer on the map.
            this.m_Amap.Clear();
            m_cacheMarkerDict.Clear();
            this.m_uncacheMarkerList.Clear();
            this.m_listLandData.Clear();
            this.m_landPolygon.Clear();

            List<CustomAMapLandItem> data = this.m_view.MapLandDatas;
            // With no land, the camera centres on the position stored in the common cache instead
            // of fitting bounds.
            if (data == null || data.Count == 0)
            {
                UpdateCenter(AgriIot.Common.CommonCache.GetInstance().Lat, AgriIot.Common.CommonCache.GetInstance().Lng);
                return;
            }
            double lat_max = 0, lat_min = 90, lng_max = 0, lng_min = 180;
            double latx_max = 0, latx_min = 90, lngx_max = 0, lngx_min = 180;
            for (int i = 0; i < data.Count; i++)
            {
                CustomAMapLandItem item = data[i];
                // Each region string becomes an array of coordinate pairs; entries that are not
                // exactly two numbers are skipped below.
                double[][] searchPoints = DependencyService.Get<Serve.IDescriablize>().DescriablizeRegion(item.Region);
                double avgLat = 0;
                double avgLng = 0;
                List<LatLng> points = new List<LatLng>();
                LatLng point = new LatLng(0, 0);
                for (int ii = 0; ii < searchPoints.Length; ii++)
                {
                    double[] searchpoints = searchPoints[ii];
                    if (searchpoints.Length == 2)
                    {
                        {
                            // The converter returns a comma-separated pair; the code uses its
                            // second field as the latitude and its first as the longitude of the
                            // drawn point.
                            string aa = AgriIot.Utils.PositionConvertUtil.wgs84togcj02(searchpoints[0], searchpoints[1]);

                            string[] ss = aa.Split(',');
                            if (ss.Length == 2)
                            {
                                double lat = Convert.ToDouble(ss[0]);
                                double lng = Convert.ToDouble(ss[1]);
                                // Only the latx/lngx extremes go into the final camera bounds.
                                if (lng > lat_max) lat_max = lng;
                                if (lng < lat_min) lat_min = lng;
                                if (lat > lng_max) lng_max = lat;
                                if (lat < lng_min) lng_min = lat;

                                if (lng > latx_max) latx_max = lng;
                                if (lng < latx_min) latx_min = lng;

                                if (lat > lngx_max) lngx_max = lat;
                                if (lat < lngx_min) lngx_min = lat;
                                points.Add(new LatLng(lng, lat));

                                avgLat += lng;
                                avgLng += lat;
                            }
                        }
                    }
                }
                // The label point is the mean of the converted points, and the divisor is the full
                // entry count, so a region of three pairs averages those three.
                if (searchPoints != null && searchPoints.Length > 0)
                {
                    point = new LatLng(avgLat / searchPoints.Length, avgLng / searchPoints.Length);
                }
                // Land uses its own status as the water-state bits that choose the colour.
                PolygonOptions polygonOptions = GetPolygonOptions(item.Level, item.Status);

                polygonOptions.Add(points.ToArray());
                // Added in the same order as the polygons so both lists share the index of
                // MapLandDatas.
                m_listLandData.Add(points);

                // Land name markers get the "tz" icon and carry no Bundle, so tapping one only
                // selects it in Map_MarkerClick.
                MarkerOptions markerOptions = new MarkerOptions().InvokeTitle(item.Name).InvokePosition(point).InvokeIcon(GetNormalMarker(item.Name, "tz")).Anchor(0.5f, 0.2f);

                m_Amap.AddMarker(markerOptions);
                Polygon polygon = m_Amap.AddPolygon(polygonOptions);
                this.m_landPolygon.Add(polygon);
            }

            LatLngBounds bounds = new LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(latx_min, lngx_min), new Com.Amap.Api.Maps.Model.LatLng(latx_max, lngx_max));
            m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
        }

        /// <summary>
        /// Reads the device data stored on the marker as a Bundle and raises OnMarkerClicked with
        /// it and the marker's current position.
        /// </summary>
        private void Map_MarkerClick(object sender, AMap.MarkerClickEventArgs e)
        {
            // The marker is stored as selected before the Bundle check, so land markers without
            // data still become the selected marker.
            this.m_selectedMarker = e.P0;
            Bundle bundle = this.m_selectedMarker.Object as Bundle;
            if (null == bundle)
            {
                return;
            }
            int id = bundle.GetInt(Key_id);
            string name = bundle.GetString(Key_name);
            string code = bundle.GetString(Key_code);
            int devtype = bundle.GetInt(Key_devtype);
            this.m_view.OnMarkerClicked(new Views.MarkerClickedEventArgs(

            new Views.MapItem
            {
                id = id,
                name = name,
                code = code,
                devtype = devtype,
                lat = this.m_selectedMarker.Position.Latitude,
                lng = this.m_selectedMarker.Position.Longitude
            }));

        }

        /// <summary>
        /// On the main map a tap is hit-tested against the land polygons; on other maps it moves
        /// the camera and the selected marker to the tapped point.
        /// </summary>
        private void Map_MapClick(object sender, AMap.MapClickEventArgs e)
        {
            if (this.m_view.IsMainMap)
            {
                LatLng point = e.P0;
                int index = 0;

                CustomAMapLandItem selected_item = null;
                // Every polygon containing the point is checked; the one with the highest Level
                // wins, and on equal levels the earliest index stays, so lands 0 (level 1) and 2
                // (level 2) both hit gives index 2.
                for (int i = 0; i < m_listLandData.Count; i++)
                {
                    List<LatLng> points = m_listLandData[i];
                    bool exsited = AgriIot.Droid.Utils.SpatialRelationUtil.isPolygonContainsPoint(points, point);
                    if (exsited)
                    {
                        List<CustomAMapLandItem> data = this.m_view.MapLandDatas;
                        // Guards against the land list being shorter than the stored point lists,
                        // which can happen if MapLandDatas changed after the last draw.
                        if (data.Count > i)
                        {
                            CustomAMapLandItem ii = data[i];
                            if (selected_item == null)
                            {
                                index = i;
                                selected_item = ii;
                            }
                            else if (ii.Level > selected_item.Level)
                            {
                                index = i;
                                selected_item = ii;
                            }
                        }
                    }
                }
                if (selected_item != null)
                {
                    // Only the winning index is passed; a tap outside all land raises no event.
                    this.m_view.OnMapSingleClicked(new Views.MapClickedEventArgs(point.Latitude, point.Longitude, index));
                }

                if (null != this.m_selectedMarker && this.m_selectedMarker.IsInfoWindowShown)
                {
                    this.m_selectedMarker.HideInfoWindow();
                }
            }
            else
            {
                LatLng point = new LatLng(e.P0.Latitude, e.P0.Longitude);
                // Zoom 14, tilt 15 and bearing 0, the same camera UpdateCenter uses.
                CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(point, 14, 15, 0));
                this.m_Amap.MoveCamera(cameraUpdate);
                if (null != this.m_selectedMarker)
                {
                    if (this.m_selectedMarker.IsInfoWindowShown)
                    {
                        this.m_selectedMarker.HideInfoWindow();
                    }
                    // Moving the selected marker lets the user pick a position by tapping, which
                    // is then reported through OnMapClicked.
                    this.m_selectedMarker.Position = point;
                    this.m_selectedMarker.Position = point;
                }
                this.m_view.OnMapClicked(new Views.MapClickedEventArgs(point.Latitude, point.Longitude));
            }
        }

        /// <summary>
        /// Jumps the camera, without animation, to the given point at zoom 14, tilt 15 and bearing
        /// 0, then clears the element's IsUpdateCenter flag.
        /// </summary>
        void UpdateCenter(double lat, double lng)
        {
            try
            {


                LatLngBounds.Builder builder = new LatLngBounds.Builder();
                LatLng point = new LatLng(lat, lng) { Latitude = lat, Longitude = lng };
                CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(point, 14, 15, 0));
                this.m_Amap.MoveCamera(cameraUpdate);
                builder.Include(point);
                this.m_view.IsUpdateCenter = false;
            }

            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Adds device markers from Data, or shows cached hidden ones again, and fits the camera to
        /// them when no land is drawn.
        /// </summary>
        void RefreshMap()
        {
            List<Views.MapItem> data = this.m_view.Data;
            try
            {
                LatLng point;
                int index = 0;
                double lat_max = 0, lat_min = 90, lng_max = 0, lng_min = 180;
                foreach (Views.MapItem item in data)
                {
                    // index counts only newly added markers and is checked before each item, so at
                    // most 81 new markers are added per refresh; cached markers shown again do not
                    // count.
                    if (index > 80)
                    {
                        break;
                    }
                    // The device longitude is passed first, and the returned pair is read as
                    // longitude, then latitude, matching DrawPatrolArea.
                    string aa = AgriIot.Utils.PositionConvertUtil.wgs84togcj02(item.lng, item.lat);
                    string[] ss = aa.Split(',');
                    if (ss.Length == 2)
                    {
                        double lat = Convert.ToDouble(ss[0]);
                        double lng = Convert.ToDouble(ss[1]);
                        point = new LatLng(lng, lat);
                        if (lng > lat_max) lat_max = item.lat;
                        if (lng < lat_min) lat_min = item.lat;
                        if (lat > lng_max) lng_max = item.lng;
                        if (lat < lng_min) lng_min = item.lng;

                        // A device in RevData that already has a hidden cached marker is made
                        // visible and skipped, so it is not drawn a second time.
                        if (m_cacheMarkerDict.Keys.Count > 0)
                        {
                            string key = item.devtype + "," + item.id;
                            if (m_view.RevData.Contains(key))
                            {
                                m_cacheMarkerDict.TryGetValue(key, out Marker marker);
                                if (marker != null)
                                {
                                    marker.Visible = true;
                                    continue;
                                }

                            }
                        }
                        // The Bundle carries the device fields that Map_MarkerClick and
                        // UndateDeviceRemoves read back from the marker.
                        Bundle bundle = new Bundle();
                        bundle.PutInt(Key_id, item.id);
                        bundle.PutInt(Key_devtype, item.devtype);
                        bundle.PutString(Key_name, item.name);
                        bundle.PutString(Key_code, item.code);
                        bundle.PutDouble(Key_lat, item.lat);
                        bundle.PutDouble(Key_lng, item.lng);

                        bundle.PutInt(Key_level, item.level);
                        bundle.PutInt(Key_status, item.status);

                        string img = item.image;
                        if (string.IsNullOrEmpty(img))
                        {
                            // Devices without an image use a drawable named "dt" plus the device
                            // type, for example "dt5" for type 5.
                            img = "dt" + item.devtype;
                        }
                        MarkerOptions markerOptions = new MarkerOptions().InvokeTitle(item.name).InvokePosition(point).InvokeIcon(GetNormalMarker(item.name, img));
                        markerOptions.Anchor(0.3f, 0.3f);

                        Marker item1s = this.m_Amap.AddMarker(markerOptions);
                        item1s.Object = bundle;
                        this.m_uncacheMarkerList.Add(item1s);
                        // After the loop the last new marker is the selected one.
                        this.m_selectedMarker = item1s;
                        index++;
                    }
                }
                // When land is drawn, DrawPatrolArea has already framed the camera, so device
                // bounds are applied only without land, with a wider padding of 150.
                if (this.m_view.MapLandDatas == null || this.m_view.MapLandDatas.Count == 0)
                {
                    LatLngBounds bounds = new LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(lat_min, lng_min), new Com.Amap.Api.Maps.Model.LatLng(lat_max, lng_max));
                    m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 150));
                }
            }

            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        /// <summary>
        /// Clears the map and, when Data holds exactly one device, places its marker at the stored
        /// coordinates without conversion and centres on it; any other count leaves the map empty.
        /// </summary>
        void SetingDeviceAddress()
        {
            List<Views.MapItem> data = this.m_view.Data;
            try
            {
                m_Amap.Clear();
                if (data != null && data.Count == 1)
                {
                    LatLng point;
                    Views.MapItem item = data[0];
                    {
                        point = new LatLng(item.lat, item.lng);
                        Bundle bundle = new Bundle();
                        bundle.PutInt(Key_id, item.id);
                        bundle.PutInt(Key_devtype, item.devtype);
                        bundle.PutString(Key_name, item.name);
                        bundle.PutString(Key_code, item.code);
                        bundle.PutDouble(Key_lat, item.lat);
                        bundle.PutDouble(Key_lng, item.lng);

                        bundle.PutInt(Key_level, item.level);
                        bundle.PutInt(Key_status, item.status);

                        MarkerOptions markerOptions = new MarkerOptions().InvokeTitle(item.name).InvokePosition(point).InvokeIcon(GetNormalMarker(item.name, "dt" + item.devtype));
                        markerOptions.Anchor(0.3f, 0.3f);

                        Marker item1s = this.m_Amap.AddMarker(markerOptions);
                        item1s.Object = bundle;
                        this.m_selectedMarker = item1s;
                        UpdateCenter(item.lat, item.lng);
                    }
                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }

        }

        /// <summary>
        /// Hides every shown or cached device marker whose "devtype,id" key is in RevData and keeps
        /// it in the cache so RefreshMap can show it again.
        /// </summary>
        void UndateDeviceRemoves()
        {
            List<string> removeIds = this.m_view.RevData;
            try
            {
                List<Marker> tmp = new List<Marker>();
                // A copy is iterated because matching markers are removed from m_uncacheMarkerList
                // inside the loop.
                tmp.AddRange(m_uncacheMarkerList);
                tmp.AddRange(m_cacheMarkerDict.Values);
                foreach (Marker item in tmp)
                {
                    // Every marker in both lists was created with a Bundle in RefreshMap, so the
                    // cast and key reads find the device fields.
                    Bundle bundle = (Bundle)item.Object;
                    int id = bundle.GetInt(Key_id);
                    int devType = bundle.GetInt(Key_devtype);
                    string code = devType + "," + id;
                    if (removeIds.Contains(code))
                    {
                        item.Visible = false;
                        // TryAdd leaves an existing entry for the same key in place, so a marker
                        // already cached is not replaced.
                        m_cacheMarkerDict.TryAdd(code, item);//缓存设备,保留在界面
                        m_uncacheMarkerList.Remove(item);
                    }

                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Redraws the land at PolygonLandIndex with colours from PolygonLandWaterStates, reusing
        /// its stored vertices so the outline is unchanged.
        /// </summary>
        void UpdatePolygonLandColor()
        {
            try
            {
                List<CustomAMapLandItem> data = this.m_view.MapLandDatas;
                int index = this.m_view.PolygonLandIndex;
                // An index past the land list or past the drawn polygons returns without change,
                // for example index 4 with only 4 lands.
                if (null == data || data.Count <= index)
                {
                    return;
                }
                if (m_landPolygon.Count > index)
                {
                    CustomAMapLandItem item = data[index];

                    if (null == item || string.IsNullOrEmpty(item.Region))
                    {
                        return;
                    }
                    Polygon polygon = m_landPolygon[index];
                    // The old polygon leaves the map before the new one is added, so the land is
                    // not drawn twice.
                    polygon.Remove();
                    PolygonOptions polygonOptions = GetPolygonOptions(item.Level, this.m_view.PolygonLandWaterStates);
                    polygonOptions.Add(m_listLandData[index].ToArray());

                    Polygon polygon1 = m_Amap.AddPolygon(polygonOptions);
                    m_Amap.ReloadMap();

                    // Inserting at index and removing the next entry replaces the list slot,
                    // keeping the list aligned with MapLandDatas.
                    this.m_landPolygon.Insert(index, polygon1);
                    m_landPolygon.RemoveAt(index + 1);
                }
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Picks fill and stroke colours from the water-state bits in the order bit 2, then bit 1,
        /// then bit 0, and falls back to the land level; for example waterStates 6 (binary 110)
        /// takes the bit-2 colour.
        /// </summary>
        PolygonOptions GetPolygonOptions(int level, int waterStates)
        {
            PolygonOptions polygonOptions = new PolygonOptions();
            polygonOptions.InvokeStrokeWidth(5);
            bool first = ((waterStates & 1) == 1);//否
            bool second = (((waterStates >> 1) & 1) == 1);//需水
            bool third = (((waterStates >> 2) & 1) == 1);//已浇水

            if (third)//浇水
            {
                // Alpha 127 draws the fill and stroke about half transparent.
                polygonOptions.InvokeFillColor((int)Android.Graphics.Color.Argb(127, 144, 195, 32));
                polygonOptions.InvokeStrokeColor((int)Android.Graphics.Color.Argb(127, 144, 195, 32));
            }
            else if (second)//需水
            {
                polygonOptions.InvokeFillColor((int)Android.Graphics.Color.Argb(127, 197, 57, 8));
                polygonOptions.InvokeStrokeColor((int)Android.Graphics.Color.Argb(127, 197, 57, 8));
            }
            else if (first)//屏蔽
            {
                polygonOptions.InvokeFillColor((int)Android.Graphics.Color.Argb(127, 25, 106, 214));
                polygonOptions.InvokeStrokeColor((int)Android.Graphics.Color.Argb(127, 25, 106, 214));
            }
            else
            {
                // With no state bit set, level 1 gets one colour and every other level the second.
                if (level == 1)
                {
                    polygonOptions.InvokeFillColor((int)Android.Graphics.Color.Argb(127, 157, 224, 189));
                    polygonOptions.InvokeStrokeColor((int)Android.Graphics.Color.Argb(127, 157, 224, 189));
                }
                else
                {
                    polygonOptions.InvokeFillColor((int)Android.Graphics.Color.Argb(127, 2, 180, 154));
                    polygonOptions.InvokeStrokeColor((int)Android.Graphics.Color.Argb(127, 2, 180, 154));
                }

            }
            return polygonOptions;
        }

        /// <summary>
        /// Builds a marker icon from the marker layout: "tz" selects the land icon, "dt-1" a fixed
        /// drawable, and any other value is looked up as a drawable by name.
        /// </summary>
        BitmapDescriptor GetNormalMarker(string name, string image)
        {
            try
            {
                var marker = "tz";
                var wuren = "dt" + (-1);
                View view = LayoutInflater.From(Context).Inflate(Resource.Layout.LayoutMarker, null);

                var iv = view.FindViewById<ImageView>(Resource.Id.iv);
                if (image == marker)
                {
                    iv.SetImageResource(Resource.Drawable.iconmarker);
                }
                else if (image == wuren)//无人机
                {

                    iv.SetImageResource(Resource.Drawable.dt_wrj);
                }
                else
                {
                    // The name is resolved at run time, so an image name with no drawable of that
                    // name finds no resource id.
                    iv.SetImageResource(base.Context.Resources.GetIdentifier(image, "drawable", base.Context.PackageName));
                }

                // The name label is filled in only when the element asks for visible names;
                // otherwise the layout's default text stays.
                if (this.m_view.IsMarkerNameVisible)
                {
                    var tvName = view.FindViewById<TextView>(Resource.Id.tv_name);
                    tvName.SetText(name, TextView.BufferType.Normal);

                }

                return BitmapDescriptorFactory.FromView(view);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e.Message);
            }
            // Returns null if inflating or rendering fails; the error is only written to the
            // console.
            return null;
        }

        /// <summary>
        /// Gives m_layout an exact measure of the renderer's width and height and lays it out at
        /// the origin after the base layout.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                base.OnLayout(changed, l, t, r, b);
                int width = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int height = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                m_layout.Measure(width, height);
                m_layout.Layout(0, 0, r - l, b - t);
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }


        /// <summary>
        /// Listener callback: hides the selected marker's info window and reports the tapped point
        /// through OnMapClicked.
        /// </summary>
        public void OnMapClick(LatLng p0)
        {
            if (null != this.m_selectedMarker)
            {
                this.m_selectedMarker.HideInfoWindow();
            }
            this.m_view.OnMapClicked(new Views.MapClickedEventArgs(p0.Latitude, p0.Longitude));
        }

        #region 定位

        /// <summary>
        /// Returns true only if both coarse and fine location are granted; otherwise it subscribes
        /// to the activity's permission callback, asks for both with request code 200 and returns
        /// false.
        /// </summary>
        public bool CheckPerssion()
        {
            bool permission = true;
            string[] pers =  {
                Manifest.Permission.AccessCoarseLocation,
                Manifest.Permission.AccessFineLocation
            };
            foreach (string item in pers)
            {
                if (ContextCompat.CheckSelfPermission(Context, item) != Permission.Granted)
                {
                    permission = false;
                }
            }
            if (!permission)
            {
                // The callback finishes the start once the user answers, since this call returns
                // before the answer arrives.
                MainActivity.Current.PermissionCallBack += new EventHandler<PermissionEventArgs>(Current_PermissionCallBack);
                m_handlePersssion = true;
                ActivityCompat.RequestPermissions(Context.GetActivity(), pers, 200);
            }
            return permission;
        }

        /// <summary>
        /// Unsubscribes the permission callback if one was added and fully releases the location
        /// client, so the next StartLocation builds a new client.
        /// </summary>
        void StopLocation()
        {
            if (m_handlePersssion)
            {
                MainActivity.Current.PermissionCallBack -= Current_PermissionCallBack;
            }
            if (m_locationClient != null)
            {
                m_locationClient.StopLocation();
                m_locationClient.UnRegisterLocationListener(this);
                m_locationClient.OnDestroy();
                m_locationClient = null;
            }
            if (m_clientOption != null)
            {
                m_clientOption = null;
            }
        }
        /// <summary>
        /// Starts location only when permission is already held; otherwise
        /// Current_PermissionCallBack starts it later.
        /// </summary>
        public void RequestPerssion()
        {
            if (!CheckPerssion()) return;
            StartLocation();
        }

        /// <summary>
        /// Creates the options and the client only when they are missing, then restarts the client
        /// so a running request is replaced.
        /// </summary>
        void StartLocation()
        {
            if (m_clientOption == null)
            {
                m_clientOption = new AMapLocationClientOption();
                m_clientOption.SetLocationMode(AMapLocationClientOption.AMapLocationMode.HightAccuracy);
                // Fixes are requested every 5000 ms, which matters for mode 2 where each fix is
                // reported.
                m_clientOption.SetInterval(5000);//ms
                m_clientOption.SetNeedAddress(true);
            }
            if (m_locationClient == null)
            {
                m_locationClient = new AMapLocationClient(Context);
                m_locationClient.SetLocationListener(this);
                m_locationClient.SetLocationOption(m_clientOption);
            }
            m_locationClient.StopLocation();
            m_locationClient.StartLocation();
        }

        void Current_PermissionCallBack(object sender, PermissionEventArgs e)
        {
            // Only answers to request code 200, the code used in CheckPerssion, are handled; a
            // denial leaves location off.
            if (e.RequestCode == 200)
            {
                if (e.B_Permisson == true)
                {
                    StartLocation();
                }
            }
        }

        /// <summary>
        /// Shows the user's position with a single marker; the options are built once and later
        /// fixes remove the old marker and add one at the new point.
        /// </summary>
        void AddLocationMarker(LatLng latLng)
        {
            try
            {
                if (m_locationMarker == null)
                {
                    View view = LayoutInflater.From(Context).Inflate(Resource.Layout.LayoutMarker, null);

                    var iv = view.FindViewById<ImageView>(Resource.Id.iv);
                    iv.SetImageResource(Resource.Drawable.ic_location_blue);
                    var bitmap = BitmapDescriptorFactory.FromView(view);
                    m_locationMarker = new MarkerOptions().InvokePosition(latLng).InvokeIcon(bitmap).Anchor(0.3f, 0.3f);
                    m_locationMarkerItem = m_Amap.AddMarker(m_locationMarker);
                }
                else
                {
                    m_locationMarker.InvokePosition(latLng);
                    m_locationMarkerItem?.Remove();
                    m_locationMarkerItem = m_Amap.AddMarker(m_locationMarker);
                }

                List<Views.MapItem> data = this.m_view.Data;
                // With exactly one device in Data, the camera fits both the device and the user's
                // position with padding 50.
                if (data != null && data.Count == 1)
                {
                    Views.MapItem item1 = data[0];
                    LatLngBounds bounds = new LatLngBounds(new Com.Amap.Api.Maps.Model.LatLng(item1.lat, item1.lng), latLng);
                    m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
                }
                // The user's position is also reported to the element as a map click.
                m_view.OnMapClicked(new Views.MapClickedEventArgs(latLng.Latitude, latLng.Longitude));
            }
            catch (Exception)
            {
                DependencyService.Get<Serve.IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }
        /// <summary>
        /// Handles each fix by mode: B_Location 2 reports every fix as a map click, while 1 shows
        /// the position marker once, sets the mode to 0 and stops the client.
        /// </summary>
        public void OnLocationChanged(AMapLocation p0)
        {
            if (p0 != null)
            {
                // Error code 0 marks a valid fix; any other code shows a toast with the code and
                // error text.
                if (p0.ErrorCode == 0)
                {
                    if (m_view.B_Location == 2)
                    {
                        this.m_view.OnMapClicked(new Views.MapClickedEventArgs(p0.Latitude, p0.Longitude));
                    }
                    else if (m_view.B_Location == 1)
                    {
                        AddLocationMarker(new LatLng(p0.Latitude, p0.Longitude));
                        m_view.B_Location = 0;
                        this.StopLocation();
                        //单次定位
                    }
                }
                else
                {
                    //如果定位失败
                    Toast.MakeText(MainActivity.Current, "定位失败" + p0.ErrorCode + ", errInfo:" + p0.ErrorInfo, ToastLength.Short).Show();
                }
            }
        }

        #endregion
    }
}
