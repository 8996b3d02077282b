/*
 * Renders CustomMapLandConverView on Android as an AMap TextureMapView, driven by flag properties
 * on the Forms view. When IsUpdateMapLandData is set, it draws one status-coloured polygon per
 * land record, decoding the region through IDescriablize, and keeps the vertex lists for tap
 * hit-testing. When IsUpdateTownDatas is set, it redraws town outlines with name markers and
 * caches their options by name plus Id; both drawing paths then fit the camera to the points.
 * B_Location 1 or 2 starts the location client (requesting permission first if needed) and 0 stops
 * it: mode 2 keeps a location marker moving, and mode 1 stops after the first good fix. A tap
 * inside a land polygon raises OnMapLandSingleClicked with that polygon's index.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Com.Amap.Api.Maps;
using Com.Amap.Api.Maps.Model;
using Com.Amap.Api.Location;
using Android.OS;
using Android.Views;
using Android.Widget;
using AgriIot.Views;
using Xamarin.Forms.Platform.Android;
using AndroidX.Core.Content;
using AgriIot.Droid.Utils;
using Xamarin.Forms;
using AgriIot.Serve;
using Android.Graphics;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using AgriIot.Api.Models;
using Color = Android.Graphics.Color;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(AgriIot.Views.CustomMapLandConverView), typeof(AgriIot.Droid.Renderer.AMapLandConverRenderer))]
namespace AgriIot.Droid.Renderer
{
    /// <summary>
    /// Acts as both the map renderer and the location listener, so one instance owns the map view,
    /// the overlays and the location client.
    /// </summary>
    public class AMapLandConverRenderer : ViewRenderer<CustomMapLandConverView, TextureMapView>, IAMapLocationListener
    {
        TextureMapView mapView;
        private CustomMapLandConverView m_view;
        private LinearLayout m_layout;
        AmapInfoWindowAdapter s_windowAdapter;
        private AMap m_Amap;
        /// <summary>
        /// Set once a permission request has been sent; StopLocation uses it to decide whether to
        /// detach the MainActivity permission callback.
        /// </summary>
        private bool m_handlePersssion = false;
        private AMapLocationClient m_locationClient = null;
        private AMapLocationClientOption m_clientOption = null;
        /// <summary>
        /// The options for the location marker are kept so later fixes can update their position;
        /// m_locationMarkerHandle is the marker actually on the map.
        /// </summary>
        private MarkerOptions m_locationMarker;
        private Marker m_locationMarkerHandle;
        /// <summary>
        /// One vertex list per entry of MapLandDatas, in the same order, so index i matches
        /// landConvers[i] in Map_MapClick and UpdatePolygonLandColor. An entry with no valid
        /// vertices still adds an empty list.
        /// </summary>
        private readonly List<List<LatLng>> m_listLandDatas = new List<List<LatLng>>();
        private readonly string Key_id = "key_id";
        private readonly string Key_name = "key_name";
        private readonly string Key_code = "key_code";
        private readonly string Key_lat = "key_lat";
        private readonly string Key_lng = "key_lng";
        private readonly string Key_status = "key_status";
        private readonly string Key_datAlm = "key_datAlm";
        private readonly string Key_address = "key_loc";
        private readonly string Key_des = "key_des";
        private readonly string Key_img = "key_img";
        private readonly string Key_devtype = "key_devtype";
        private readonly string Key_level = "key_level";
        /// <summary>
        /// The overlays and options currently shown for towns are rebuilt on each town redraw.
        /// </summary>
        private List<Polygon> m_showTownPolygons = new List<Polygon>();
        private List<PolygonOptions> m_showTownPolygonOptions = new List<PolygonOptions>();
        private List<Marker> m_showTownMakers = new List<Marker>();
        private List<MarkerOptions> m_showTownMarkerOptions = new List<MarkerOptions>();
        /// <summary>
        /// These caches are keyed by landName + Id and last across town redraws, so a town seen
        /// before reuses its options. DrawPatrolArea clears m_allTownDict but not
        /// m_allTownMarkerDict.
        /// </summary>
        private Dictionary<string, MarkerOptions> m_allTownMarkerDict = new Dictionary<string, MarkerOptions>();
        private Dictionary<string, PolygonOptions> m_allTownDict = new Dictionary<string, PolygonOptions>();


        public AMapLandConverRenderer(Context context) : base(context)
        {

        }

        /// <summary>
        /// Set-up runs only on the first attach, when NewElement is set and OldElement is null. Any
        /// exception during set-up shows a short network alert through IMessage.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<CustomMapLandConverView> e)
        {
            try
            {
                base.OnElementChanged(e);

                if (e.NewElement == null || e.OldElement != null)
                    return;
                m_view = e.NewElement;

                m_layout = new LinearLayout(Context);
                // The native map view is created once and reused; a later call only resizes it.
                if (mapView == null)
                {
                    try
                    {
                        // Width and Height come from the Forms view and are cast to int. Before
                        // layout, Forms reports -1 for both, which Android layout params treat as
                        // MATCH_PARENT.
                        mapView = new TextureMapView(Android.App.Application.Context)
                        {
                            LayoutParameters = new LinearLayout.LayoutParams((int)m_view.Width, (int)m_view.Height)
                        };

                        // OnCreate must be called before the map is used. If creation throws, the
                        // method returns with no native control set.
                        mapView.OnCreate(null);
                    }
                    catch (Exception)
                    {
                        return;
                    }

                }
                else
                {
                    mapView.LayoutParameters = new LinearLayout.LayoutParams((int)m_view.Width, (int)m_view.Height);
                }

                // Must run before SetNativeControl, because it detaches mapView from any previous
                // parent.
                InitGaodeMapView();

                SetNativeControl(mapView);
            }
            catch (Exception)
            {
                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Each branch reacts to one flag property, and the content flags are reset to false once
        /// handled so that setting them to true again redraws.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                base.OnElementPropertyChanged(sender, e);
                //属性发生变化时刷新数据
                if (e.PropertyName == CustomMapLandConverView.IsUpdateDataProperty.PropertyName)
                {
                    //当数据发生变化时刷新
                    if (m_view.IsUpdateMapLandData)
                    {
                        DrawPatrolArea();
                        m_view.IsUpdateMapLandData = false;
                    }
                }
                else if (e.PropertyName == CustomMapLandConverView.IsUpdateTownDataProperty.PropertyName)
                {
                    //当数据发生变化时刷新
                    if (m_view.IsUpdateTownDatas)
                    {
                        // Runs synchronously on this thread before the flag is cleared.
                        DrawPatrolAreasAsync();
                        m_view.IsUpdateTownDatas = false;
                    }
                }
                else if (e.PropertyName == CustomMapLandConverView.IsLocationStartProperty.PropertyName)
                {
                    //当数据发生变化时刷新
                    if (m_view.B_Location == 1 || m_view.B_Location == 2)
                    {
                        // Modes 1 and 2 both start the client, and OnLocationChanged tells them
                        // apart; mode 0 tears the client down.
                        RequestPerssion();
                    }
                    else if (m_view.B_Location == 0)
                    {
                        StopLocation();
                    }
                }
                else if (e.PropertyName == CustomMapLandConverView.IsUpdateCenterProperty.PropertyName)
                {
                    if (m_view.IsUpdateCenter)
                    {
                        UpdateCenter(m_view.Lat, m_view.Lng);
                    }
                }
                else if (e.PropertyName == CustomMapLandConverView.IsDeleteMapViewProperty.PropertyName)
                {
                    // Destroys the native map whenever this property changes, whatever its new
                    // value; mapView is set to null so that OnElementChanged would build a new
                    // one.
                    mapView.OnDestroy();
                    mapView = null;
                }
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        private void InitGaodeMapView()
        {
            // An Android view can have only one parent, so the map view is removed from a previous
            // renderer before it is attached again.
            if (mapView.Parent is ViewRenderer<CustomMapLandConverView, TextureMapView> parent)
            {
                parent.RemoveView(mapView);
            }
            m_Amap = mapView.Map;
            UiSettings uiSettings = m_Amap.UiSettings;
            // A negative bottom margin moves the map logo 50 px down from its default position.
            uiSettings.SetLogoBottomMargin(-50);

            m_Amap.MapType = AMap.MapTypeNormal;
            // Tap handling for land polygons is wired here; see Map_MapClick.
            m_Amap.MapClick += Map_MapClick;

        }

        //绘制地图保护区域
        private void DrawPatrolArea()
        {
            // Clear removes every overlay from the map, including town outlines and the location
            // marker, and the land and town caches are reset so that indices restart at 0 and line
            // up with MapLandDatas.
            m_Amap.Clear();
            m_allTownDict.Clear();
            m_showTownPolygonOptions.Clear();
            m_listLandDatas.Clear();

            List<IotLandConver> landConvers = m_view.MapLandDatas;
            if (landConvers == null || landConvers.Count == 0)
            {
                return;
            }

            // The starting values assume positive latitude and longitude. A max starting at 0 is
            // never raised by negative coordinates, and a min starting at 90 or 180 is lowered by
            // any real point. Only the Reg bounds are used for the camera.
            double maxLat = 0;
            double minLat = 90;
            double maxLng = 0;
            double minLng = 180;
            double maxRegLat = 0;
            double minRegLat = 90;
            double maxRegLng = 0;
            double minRegLng = 180;

            try
            {
                for (int i = 0; i < landConvers.Count; i++)
                {
                    IotLandConver landConver = landConvers[i];
                    // The region string is decoded into pairs in the order [longitude, latitude].
                    double[][] longlat = DependencyService.Get<IDescriablize>().DescriablizeRegion(landConver.Region);

                    double totalLong = 0;
                    double totalLatitude = 0;

                    List<LatLng> latLngs = new List<LatLng>();
                    LatLng latLng = new LatLng(0, 0);

                    // A null or empty region still produces an empty vertex list and a polygon
                    // with no points, so the indices keep matching MapLandDatas.
                    if (longlat != null && longlat.Length > 0)
                    {
                        for (int lodex = 0; lodex < longlat.Length; lodex++)
                        {
                            double[] lg = longlat[lodex];
                            // Entries that do not hold exactly two numbers are skipped.
                            if (lg.Length == 2)
                            {
                                double lngDigit = lg[0];
                                double latDigit = lg[1];

                                if (latDigit > maxLat) { maxLat = latDigit; }
                                if (latDigit < minLat) { minLat = latDigit; }
                                if (lngDigit > maxLng) { maxLng = lngDigit; }
                                if (lngDigit < minLng) { minLng = lngDigit; }

                                if (latDigit > maxRegLat) { maxRegLat = latDigit; }
                                if (latDigit < minRegLat) { minRegLat = latDigit; }
                                if (lngDigit > maxRegLng) { maxRegLng = lngDigit; }
                                if (lngDigit < minRegLng) { minRegLng = lngDigit; }

                                // LatLng takes latitude first, so each pair is swapped here.
                                latLngs.Add(new LatLng(latDigit, lngDigit));

                                // totalLong accumulates latitudes and totalLatitude accumulates
                                // longitudes.
                                totalLong += latDigit;
                                totalLatitude += lngDigit;
                            }
                        }

                        latLng = new LatLng(totalLong / longlat.Length, totalLatitude / longlat.Length);
                    }

                    // The record's Status picks the colours; see GetPolygonOptions.
                    PolygonOptions polygonOptions = GetPolygonOptions(landConver.Status);
                    polygonOptions.Add(latLngs.ToArray());
                    m_listLandDatas.Add(latLngs);
                    var polygonLand = m_Amap.AddPolygon(polygonOptions);

                }
            }
            catch (Exception)
            {
            }

            // Example: vertices at (lat 23.1, lng 113.2) and (lat 23.3, lng 113.4) give a
            // south-west corner of (23.1, 113.2) and a north-east corner of (23.3, 113.4). An
            // exception in the loop above is swallowed, so the camera still fits the points read
            // before it.
            LatLngBounds bounds = new LatLngBounds(new LatLng(minRegLat, minRegLng), new LatLng(maxRegLat, maxRegLng));
            // The 50 is the padding in pixels between the bounds and the map edge.
            m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
        }

        //异步绘制乡镇街道显示范围
        private void DrawPatrolAreasAsync()
        {
            // Earlier town overlays are removed one by one, instead of through Clear, so that land
            // polygons and the location marker stay on the map.
            if ((m_showTownPolygons != null && m_showTownPolygons.Count > 0) || (m_showTownMakers != null && m_showTownMakers.Count > 0))
            {
                foreach (Polygon polygon in m_showTownPolygons)
                {
                    polygon.Remove();
                }
                foreach (Marker marker in m_showTownMakers)
                {
                    marker.Remove();
                }
                m_Amap.ReloadMap();
            }
            m_showTownMakers.Clear();
            m_showTownMarkerOptions.Clear();
            m_showTownPolygons.Clear();
            m_showTownPolygonOptions.Clear();

            // With no town data the old outlines are already gone and the camera does not move.
            List<IotLandConverRegion> iotLandRegions = m_view.TownMapLandDatas;
            if (iotLandRegions == null || iotLandRegions.Count == 0)
            {
                return;
            }

            double maxLat = 0;
            double minLat = 90;
            double maxLng = 0;
            double minLng = 180;
            double maxRegLat = 0;
            double minRegLat = 90;
            double maxRegLng = 0;
            double minRegLng = 180;

            PolygonOptions polygonOptions = null;
            MarkerOptions markerOptions = null;

            // Unlike DrawPatrolArea, each Longlat here is already a coordinate array, and the loop
            // has no exception guard.
            for (int i = 0; i < iotLandRegions.Count; i++)
            {
                IotLandConverRegion landRegion = iotLandRegions[i];
                double[][] longlat = landRegion.Longlat;

                double totalLong = 0;
                double totalLatitude = 0;

                List<LatLng> latLngs = new List<LatLng>();
                LatLng latLng = new LatLng(0, 0);

                // Pairs are read as [longitude, latitude]; entries without exactly two numbers are
                // skipped.
                for (int lodex = 0; lodex < longlat.Length; lodex++)
                {
                    double[] lg = longlat[lodex];
                    if (lg.Length == 2)
                    {
                        double lngDigit = lg[0];
                        double latDigit = lg[1];

                        if (latDigit > maxLat) { maxLat = latDigit; }
                        if (latDigit < minLat) { minLat = latDigit; }
                        if (lngDigit > maxLng) { maxLng = lngDigit; }
                        if (lngDigit < minLng) { minLng = lngDigit; }

                        if (latDigit > maxRegLat) { maxRegLat = latDigit; }
                        if (latDigit < minRegLat) { minRegLat = latDigit; }
                        if (lngDigit > maxRegLng) { maxRegLng = lngDigit; }
                        if (lngDigit < minRegLng) { minRegLng = lngDigit; }

                        latLngs.Add(new LatLng(latDigit, lngDigit));

                        totalLong += latDigit;
                        totalLatitude += lngDigit;
                    }
                }

                if (longlat != null && longlat.Length > 0)
                {
                    // The marker sits at the mean of the valid vertices, divided by the count of
                    // all entries. Example: (23.0, 113.0) and (23.2, 113.2) give (23.1, 113.1).
                    latLng = new LatLng(totalLong / longlat.Length, totalLatitude / longlat.Length);
                }
                // landName + Id is the cache key; a town seen before reuses its polygon and marker
                // options instead of inflating a new marker bitmap.
                if (!m_allTownDict.ContainsKey(landRegion.landName + landRegion.Id.ToString()))
                {
                    polygonOptions = new PolygonOptions();
                    polygonOptions.InvokeStrokeWidth(5);
                    // The fill has alpha 0, so only the opaque green outline of width 5 shows.
                    polygonOptions.InvokeFillColor(Color.Argb(0, 120, 173, 21));
                    polygonOptions.InvokeStrokeColor(Color.Argb(255, 120, 173, 21));
                    polygonOptions.Add(latLngs.ToArray());

                    // The name label is anchored at 50 % horizontally and 20 % from the top, so
                    // the label sits just below the town centre.
                    markerOptions = new MarkerOptions().InvokeTitle(landRegion.landName).
                        InvokePosition(latLng).InvokeIcon(GetNormalMarker(landRegion.landName, "tz")).Anchor(0.5f, 0.2f);
                    m_showTownPolygonOptions.Add(polygonOptions);
                    m_allTownDict.TryAdd(landRegion.landName + landRegion.Id.ToString(), polygonOptions);
                    m_allTownMarkerDict.TryAdd(landRegion.landName + landRegion.Id.ToString(), markerOptions);
                    m_showTownMarkerOptions.Add(markerOptions);
                }
                else
                {
                    if (m_allTownDict.TryGetValue(landRegion.landName + landRegion.Id.ToString(), out polygonOptions))
                    {
                        m_showTownPolygonOptions.Add(polygonOptions);
                    }
                    if (m_allTownMarkerDict.TryGetValue(landRegion.landName + landRegion.Id.ToString(), out markerOptions))
                    {
                        m_showTownMarkerOptions.Add(markerOptions);
                    }
                }
                // The options are added as new overlays on every redraw, cached or not, and their
                // handles are kept so the next redraw can remove them.
                m_showTownMakers.Add(m_Amap.AddMarker(markerOptions));
                m_showTownPolygons.Add(m_Amap.AddPolygon(polygonOptions));
            }


            // The camera fits all town vertices together, with 50 px of padding.
            LatLngBounds bounds = new LatLngBounds(new LatLng(minRegLat, minRegLng), new LatLng(maxRegLat, maxRegLng));
            m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
        }

        //地块状态发生改变，修改单个保护区的颜色范围
        private void UpdatePolygonLandColor()
        {
            // Swaps the polygon at PolygonLandIndex for one coloured by PolygonLandWaterStates,
            // reusing the stored vertices; it returns quietly when the index is outside
            // MapLandDatas or m_showTownPolygons.
            try
            {
                List<IotLandConver> landConvers = m_view.MapLandDatas;
                int updateIndex = m_view.PolygonLandIndex;
                if (landConvers == null || landConvers.Count <= updateIndex)
                {
                    return;
                }

                if (m_showTownPolygons.Count > updateIndex)
                {
                    IotLandConver landConver = landConvers[updateIndex];
                    if (landConver == null)
                    {
                        return;
                    }

                    //将原有的polygon移除
                    Polygon polygon = m_showTownPolygons[updateIndex];
                    // The old overlay is removed from the map before its replacement is drawn.
                    polygon.Remove();

                    PolygonOptions polygonOptions = GetPolygonOptions(m_view.PolygonLandWaterStates);
                    polygonOptions.Add(m_listLandDatas[updateIndex].ToArray());
                    var polygonLand = m_Amap.AddPolygon(polygonOptions);
                    // Example: with the list [a, b, c, d] and index 2, inserting n gives [a, b, n,
                    // c, d], and RemoveAt(3) drops c, leaving [a, b, n, d] with the order kept.
                    m_Amap.ReloadMap();

                    //将新的polygon添加到指定位置
                    m_showTownPolygons.Insert(updateIndex, polygonLand);
                    //将原有的位置polygon移除
                    m_showTownPolygons.RemoveAt(updateIndex + 1);
                }
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Hit-tests the tap against each stored land outline in order; the first polygon that
        /// contains the point wins.
        /// </summary>
        private void Map_MapClick(object sender, AMap.MapClickEventArgs e)
        {
            LatLng latLng = e.P0;
            int index = 0;
            IotLandConver iotLandConver = null;
            for (int i = 0; i < m_listLandDatas.Count; i++)
            {
                List<LatLng> latLngs = m_listLandDatas[i];
                // Uses the vertex list saved by DrawPatrolArea, so taps only match after land data
                // has been drawn.
                bool isContain = SpatialRelationUtil.isPolygonContainsPoint(latLngs, latLng);
                if (isContain)
                {
                    // 点击的marker是高亮保护区中的坐标
                    List<IotLandConver> landConvers = m_view.MapLandDatas;
                    // The index is checked against MapLandDatas because the view's list may have
                    // changed since the outlines were drawn.
                    if (landConvers.Count > i)
                    {
                        IotLandConver iotLand = landConvers[i];
                        if (iotLandConver == null)
                        {
                            index = i;
                            iotLandConver = iotLand;
                            break;
                        }
                    }
                }
            }
            if (iotLandConver != null)
            {
                // Passes the tap's latitude and longitude and the polygon's index in MapLandDatas.
                m_view.OnMapLandSingleClicked(new MapClickedEventArgs(latLng.Latitude, latLng.Longitude, index));
            }
        }

        /// <summary>
        /// Jumps the camera without animation to the given point at zoom 14 with a 15° tilt and
        /// bearing 0, then clears IsUpdateCenter; if an exception is thrown, the flag stays set.
        /// </summary>
        private void UpdateCenter(double lat, double lng)
        {
            try
            {
                LatLngBounds.Builder Boundersbuilder = new LatLngBounds.Builder();
                LatLng center = new LatLng(lat, lng) { Latitude = lat, Longitude = lng };
                CameraUpdate cameraUpdate = CameraUpdateFactory.NewCameraPosition(new CameraPosition(center, 14,
                                    15,
                                    0));
                m_Amap.MoveCamera(cameraUpdate);
                Boundersbuilder.Include(center);
                m_view.IsUpdateCenter = false;
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Status 0 gives red, 1 gives green and 2 gives yellow, each at about half opacity (alpha
        /// 127) with a stroke width of 5. Any other value sets no colours, leaving the SDK
        /// defaults.
        /// </summary>
        private PolygonOptions GetPolygonOptions(int status)
        {
            PolygonOptions polygonOptions = new PolygonOptions();
            polygonOptions.InvokeStrokeWidth(5);
            switch (status)
            {
                case 0:
                    polygonOptions.InvokeFillColor(Color.Argb(127, 255, 39, 0));
                    polygonOptions.InvokeStrokeColor(Color.Argb(127, 255, 39, 0));
                    break;
                case 1:
                    polygonOptions.InvokeFillColor(Color.Argb(127, 0, 249, 26));
                    polygonOptions.InvokeStrokeColor(Color.Argb(127, 0, 249, 26));
                    break;
                case 2:
                    polygonOptions.InvokeFillColor(Color.Argb(127, 255, 215, 0));
                    polygonOptions.InvokeStrokeColor(Color.Argb(127, 255, 215, 0));
                    break;
            }
            return polygonOptions;
        }

        /// <summary>
        /// Renders the custom_info_window layout, with the label drawable and the given name, into
        /// a marker bitmap. On failure it logs the message and returns null; the image argument is
        /// not read.
        /// </summary>
        private BitmapDescriptor GetNormalMarker(string name, string image)
        {
            try
            {
                View infoWindow = LayoutInflater.From(Context).Inflate(Resource.Layout.custom_info_window, null);
                ImageView bgImage = (ImageView)infoWindow.FindViewById(Resource.Id.badge);

                bgImage.SetImageResource(Resource.Drawable.biaoqian);

                TextView tvTitle = (TextView)infoWindow.FindViewById(Resource.Id.title);
                tvTitle.SetText(name, TextView.BufferType.Normal);
                // FromView snapshots the inflated view, so later changes to infoWindow do not
                // affect the marker.
                return BitmapDescriptorFactory.FromView(infoWindow);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Keeps m_layout sized to the renderer. Example: l = 0, r = 1080, t = 0 and b = 1920
        /// measure it at exactly 1080 × 1920.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            try
            {
                base.OnLayout(changed, l, t, r, b);

                int measuredWidth = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
                int measuredHeight = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

                m_layout.Measure(measuredWidth, measuredHeight);
                m_layout.Layout(0, 0, r - l, b - t);
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /**
         * 检查现在是否有定位权限
         */
        public bool CheckPerssion()
        {
            // Returns true only when both coarse and fine permissions are granted. Otherwise it
            // subscribes the callback, sends request 200 through the activity behind Context, and
            // returns false; location then starts from Current_PermissionCallBack.
            bool flag = true;
            var permissionList = new[]{Android.Manifest.Permission.AccessCoarseLocation,
                                                Android.Manifest.Permission.AccessFineLocation};
            foreach (var str in permissionList)
            {
                if (ContextCompat.CheckSelfPermission(Context, str) != (int)Permission.Granted)
                {
                    flag = false;
                }
            }

            if (!flag)
            {
                MainActivity.Current.PermissionCallBack += Current_PermissionCallBack;
                m_handlePersssion = true;

                AndroidX.Core.App.ActivityCompat.RequestPermissions(
                                        Context.GetActivity(),
                                        permissionList,
                                        200);
            }
            return flag;
        }

        /// <summary>
        /// The same teardown as in the location service: it detaches the callback if a request was
        /// made, destroys the client and clears the option, so the next start rebuilds both.
        /// </summary>
        private void StopLocation()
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
        /// Starts at once when permission is already held; otherwise it waits for the permission
        /// callback.
        /// </summary>
        public void RequestPerssion()
        {
            if (false == CheckPerssion())
            {
                return;
            }
            StartLocation();
        }

        /**
         * 开始定位
         */
        private void StartLocation()
        {
            // High accuracy with address lookup and a 10000 ms interval; the option and the client
            // are reused until StopLocation clears them.
            if (m_clientOption == null)
            {
                m_clientOption = new AMapLocationClientOption();
                m_clientOption.SetLocationMode(AMapLocationClientOption.AMapLocationMode.HightAccuracy);
                m_clientOption.SetInterval(10000);
                m_clientOption.SetNeedAddress(true);
            }
            if (m_locationClient == null)
            {
                m_locationClient = new AMapLocationClient(Context);
                m_locationClient.SetLocationListener(this);
                m_locationClient.SetLocationOption(m_clientOption);
            }

            // Stop, then start, so that a repeated request restarts a client that is already
            // running.
            m_locationClient.StopLocation();
            m_locationClient.StartLocation();
        }

        private void Current_PermissionCallBack(object sender, PermissionEventArgs e)
        {
            // Only a granted result for request code 200 starts location; a denial is ignored here
            // and no message is shown.
            if (e.RequestCode == 200)
            {
                if (e.B_Permisson)
                {
                    StartLocation();
                }
            }
        }

        //添加默认的定位MARKER
        private void AddLocationMarker(LatLng latLng)
        {
            // The first call inflates the marker icon with the location drawable, anchored at 30 %
            // of its size, and adds it to the map; later calls only move it.
            try
            {
                if (m_locationMarker == null)
                {
                    View infoWindow = LayoutInflater.From(Context).Inflate(Resource.Layout.custom_info_window, null);
                    ImageView bgImage = (ImageView)infoWindow.FindViewById(Resource.Id.badge);

                    bgImage.SetImageResource(Resource.Drawable.dingwei);
                    BitmapDescriptor bitmapDescriptor = BitmapDescriptorFactory.FromView(infoWindow);

                    //绘制中心位置Maker
                    m_locationMarker = new MarkerOptions().InvokePosition(latLng).
                        InvokeIcon(bitmapDescriptor).Anchor(0.3f, 0.3f);

                    m_locationMarkerHandle = m_Amap.AddMarker(m_locationMarker);
                }
                else
                {
                    m_locationMarker.InvokePosition(latLng);
                    if (m_locationMarkerHandle != null)
                    {
                        m_locationMarkerHandle.Position = latLng;
                    }
                }

                List<MapItem> mapItems = m_view.Data;
                if (mapItems != null)
                {
                    // With exactly one data item, the camera fits a box spanning that item and the
                    // current position, so both are in view.
                    if (mapItems.Count == 1)
                    {
                        MapItem mapItem = mapItems[0];

                        LatLngBounds bounds = new LatLngBounds(new LatLng(mapItem.lat, mapItem.lng), new LatLng(latLng.Latitude, latLng.Longitude));
                        m_Amap.AnimateCamera(CameraUpdateFactory.NewLatLngBounds(bounds, 50));
                    }
                }
            }
            catch (Exception)
            {

                DependencyService.Get<IMessage>().ShortAlert("您的网络信号弱或网络异常");
            }
        }

        /// <summary>
        /// Location client callback. A non-zero ErrorCode shows a toast with the code and the info,
        /// and the mode in B_Location decides what a good fix does.
        /// </summary>
        public void OnLocationChanged(AMapLocation p0)
        {
            if (p0 != null)
            {
                if (p0.ErrorCode == 0)
                {
                    // Mode 2 tracks continuously. AddLocationMarker runs only for the first fix,
                    // so the camera fit happens once; later fixes just move the marker.
                    if (m_view.B_Location == 2)
                    {
                        LatLng latLng = new LatLng(p0.Latitude, p0.Longitude);

                        if (m_locationMarker == null)
                        {
                            AddLocationMarker(latLng);
                        }
                        else
                        {
                            m_locationMarker.InvokePosition(latLng);
                            if (m_locationMarkerHandle != null)
                            {
                                m_locationMarkerHandle.Position = latLng;
                            }
                        }
                    }
                    else if (m_view.B_Location == 1)
                    {
                        // Mode 1 only needs one successful fix: it resets the mode to 0 and tears
                        // the client down.
                        m_view.B_Location = 0;
                        StopLocation();
                    }
                }
                else
                {
                    Toast.MakeText(MainActivity.Current, "定位失败" + p0.ErrorCode + ", errInfo:" + p0.ErrorInfo, ToastLength.Short).Show();
                }
            }
        }
    }
}
