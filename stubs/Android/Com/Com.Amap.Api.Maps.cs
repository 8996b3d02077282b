// Stands in for Com.Amap.Api.Maps of the AMap (高德) 3D map SDK: the map view, the map (its markers, polygons,
// polylines and camera, kept so that the phone can print them) and its model classes. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.OS;
using Com.Amap.Api.Maps.Model;

namespace Com.Amap.Api.Maps
{
    public class TextureMapView : Android.Views.ViewGroup
    {
        public TextureMapView(Context context) : base(context)
        {
        }

        public AMap Map { get; } = new AMap();

        public bool Created { get; private set; }

        public void OnCreate(Bundle savedInstanceState)
        {
            Created = true;
        }

        public void OnDestroy()
        {
            Created = false;
        }

        public override IEnumerable<string> ScreenLines() => Map.ScreenLines();
    }

    public class UiSettings : Java.Lang.Object
    {
        public int LogoBottomMargin { get; private set; }

        public void SetLogoBottomMargin(int margin)
        {
            LogoBottomMargin = margin;
        }
    }

    public class CameraUpdate : Java.Lang.Object
    {
        internal CameraUpdate(CameraPosition position, LatLngBounds bounds)
        {
            Position = position;
            Bounds = bounds;
        }

        internal CameraPosition Position { get; }

        internal LatLngBounds Bounds { get; }
    }

    public class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition, null);

        /// <summary>
        /// The padding is ignored; AMap leaves that many pixels free around the bounds.
        /// </summary>
        public static CameraUpdate NewLatLngBounds(LatLngBounds bounds, int padding) => new CameraUpdate(null, bounds);
    }

    public class AMap : Java.Lang.Object
    {
        public const int MapTypeNormal = 1;

        readonly List<Java.Lang.Object> m_overlays = new List<Java.Lang.Object>();

        public interface IOnMapClickListener
        {
            void OnMapClick(LatLng p0);
        }

        public class MarkerClickEventArgs : EventArgs
        {
            public MarkerClickEventArgs(Marker p0)
            {
                P0 = p0;
            }

            public bool Handled { get; set; } = true;

            public Marker P0 { get; }
        }

        public class MapClickEventArgs : EventArgs
        {
            public MapClickEventArgs(LatLng p0)
            {
                P0 = p0;
            }

            public LatLng P0 { get; }
        }

        public event EventHandler<MarkerClickEventArgs> MarkerClick;

        public event EventHandler<MapClickEventArgs> MapClick;

        public UiSettings UiSettings { get; } = new UiSettings();

        public int MapType { get; set; } = MapTypeNormal;

        /// <summary>The camera: its centre and zoom, or the bounds it shows.</summary>
        public CameraPosition CameraPosition { get; private set; }

        public LatLngBounds CameraBounds { get; private set; }

        /// <summary>The markers on the map, visible or not.</summary>
        public IEnumerable<Marker> Markers => m_overlays.OfType<Marker>();

        public IEnumerable<Polygon> Polygons => m_overlays.OfType<Polygon>();

        public Marker AddMarker(MarkerOptions options) => Add(new Marker(this, options));

        public Polygon AddPolygon(PolygonOptions options) => Add(new Polygon(this, options));

        public Polyline AddPolyline(PolylineOptions options) => Add(new Polyline(this, options));

        T Add<T>(T overlay) where T : Java.Lang.Object
        {
            m_overlays.Add(overlay);
            return overlay;
        }

        internal void Remove(Java.Lang.Object overlay) => m_overlays.Remove(overlay);

        public void Clear() => m_overlays.Clear();

        public void ReloadMap()
        {
        }

        public void MoveCamera(CameraUpdate update)
        {
            // A bounds update leaves CameraPosition null here, whereas AMap always reports the
            // camera position it worked out for the bounds.
            CameraPosition = update.Position;
            CameraBounds = update.Bounds;
        }

        /// <summary>
        /// Applies the update at once, with none of the animation over time that AMap gives.
        /// </summary>
        public void AnimateCamera(CameraUpdate update) => MoveCamera(update);

        /// <summary>A tap on the marker (the phone's touch).</summary>
        public void ClickMarker(Marker marker) => MarkerClick?.Invoke(this, new MarkerClickEventArgs(marker));

        /// <summary>A tap on the map at the point (the phone's touch).</summary>
        public void ClickMap(LatLng point) => MapClick?.Invoke(this, new MapClickEventArgs(point));

        internal IEnumerable<string> ScreenLines()
        {
            if (CameraBounds != null) yield return "Camera " + CameraBounds;
            else if (CameraPosition != null) yield return "Camera " + CameraPosition;
            foreach (var o in m_overlays)
            {
                if (o is Marker m && !m.Visible) continue;
                yield return o.ToString();
            }
        }
    }
}

namespace Com.Amap.Api.Maps.Model
{
    public class LatLng : Java.Lang.Object
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public override string ToString() => "(" + Latitude.ToString("0.######", CultureInfo.InvariantCulture) + "," + Longitude.ToString("0.######", CultureInfo.InvariantCulture) + ")";
    }

    public class LatLngBounds : Java.Lang.Object
    {
        public LatLngBounds(LatLng southwest, LatLng northeast)
        {
            Southwest = southwest;
            Northeast = northeast;
        }

        public LatLng Southwest { get; }

        public LatLng Northeast { get; }

        public override string ToString() => Southwest + "-" + Northeast;

        public class Builder : Java.Lang.Object
        {
            readonly List<LatLng> m_points = new List<LatLng>();

            public Builder Include(LatLng point)
            {
                m_points.Add(point);
                return this;
            }

            public LatLngBounds Build() => new LatLngBounds(
                new LatLng(m_points.Min(p => p.Latitude), m_points.Min(p => p.Longitude)),
                new LatLng(m_points.Max(p => p.Latitude), m_points.Max(p => p.Longitude)));
        }
    }

    public class CameraPosition : Java.Lang.Object
    {
        public CameraPosition(LatLng target, float zoom, float tilt, float bearing)
        {
            Target = target;
            Zoom = zoom;
            Tilt = tilt;
            Bearing = bearing;
        }

        public LatLng Target { get; }

        public float Zoom { get; }

        public float Tilt { get; }

        public float Bearing { get; }

        public override string ToString() => Target + " zoom " + Zoom.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>A marker's picture, made from a view: what the view shows, as the phone prints it.</summary>
    public class BitmapDescriptor : Java.Lang.Object
    {
        internal BitmapDescriptor(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public override string ToString() => Description;
    }

    public class BitmapDescriptorFactory
    {
        /// <summary>
        /// Keeps only the text that the view's ScreenLines give; AMap renders the view into a
        /// bitmap.
        /// </summary>
        public static BitmapDescriptor FromView(Android.Views.View view) => new BitmapDescriptor(string.Join(" ", view.ScreenLines()));
    }

    public class MarkerOptions : Java.Lang.Object
    {
        public string Title { get; private set; }

        public LatLng Position { get; private set; }

        public BitmapDescriptor Icon { get; private set; }

        public float AnchorU { get; private set; } = 0.5f;

        public float AnchorV { get; private set; } = 1f;

        internal Marker Added { get; set; }

        public MarkerOptions InvokeTitle(string title)
        {
            Title = title;
            return this;
        }

        public MarkerOptions InvokePosition(LatLng position)
        {
            Position = position;
            // Also moves the marker last added from these options; in AMap, changing options after
            // AddMarker does not touch the marker.
            if (Added != null) Added.Position = position;
            return this;
        }

        public MarkerOptions InvokeIcon(BitmapDescriptor icon)
        {
            Icon = icon;
            return this;
        }

        public MarkerOptions Anchor(float u, float v)
        {
            AnchorU = u;
            AnchorV = v;
            return this;
        }
    }

    public class Marker : Java.Lang.Object
    {
        readonly AMap m_map;

        internal Marker(AMap map, MarkerOptions options)
        {
            m_map = map;
            Title = options.Title;
            Position = options.Position;
            Icon = options.Icon;
            options.Added = this;
        }

        public string Title { get; }

        public LatLng Position { get; set; }

        public BitmapDescriptor Icon { get; }

        public Java.Lang.Object Object { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsInfoWindowShown { get; private set; }

        public void ShowInfoWindow() => IsInfoWindowShown = true;

        public void HideInfoWindow() => IsInfoWindowShown = false;

        public void Remove() => m_map.Remove(this);

        public override string ToString() => "Marker \"" + Title + "\" " + Position + (Icon != null && Icon.Description.Length > 0 ? " [" + Icon + "]" : "");
    }

    public class PolygonOptions : Java.Lang.Object
    {
        public List<LatLng> Points { get; } = new List<LatLng>();

        public float StrokeWidth { get; private set; } = 10;

        public int FillColor { get; private set; }

        public int StrokeColor { get; private set; }

        public PolygonOptions Add(params LatLng[] points)
        {
            Points.AddRange(points);
            return this;
        }

        public PolygonOptions InvokeStrokeWidth(float width)
        {
            StrokeWidth = width;
            return this;
        }

        public PolygonOptions InvokeFillColor(int color)
        {
            FillColor = color;
            return this;
        }

        public PolygonOptions InvokeStrokeColor(int color)
        {
            StrokeColor = color;
            return this;
        }
    }

    public class Polygon : Java.Lang.Object
    {
        readonly AMap m_map;

        internal Polygon(AMap map, PolygonOptions options)
        {
            m_map = map;
            Points = options.Points.ToList();
            FillColor = options.FillColor;
            StrokeColor = options.StrokeColor;
        }

        public IList<LatLng> Points { get; }

        public int FillColor { get; }

        public int StrokeColor { get; }

        public void Remove() => m_map.Remove(this);

        public override string ToString() =>
            "Polygon fill #" + unchecked((uint)FillColor).ToString("X8") + " " + string.Join(" ", Points);
    }

    public class PolylineOptions : Java.Lang.Object
    {
        public IList<LatLng> Points { get; set; } = new List<LatLng>();

        public float Width { get; private set; } = 10;

        public int Color { get; private set; }

        public PolylineOptions InvokeWidth(float width)
        {
            Width = width;
            return this;
        }

        public PolylineOptions InvokeColor(int color)
        {
            Color = color;
            return this;
        }
    }

    public class Polyline : Java.Lang.Object
    {
        readonly AMap m_map;

        internal Polyline(AMap map, PolylineOptions options)
        {
            m_map = map;
            Points = options.Points.ToList();
            Color = options.Color;
        }

        public IList<LatLng> Points { get; }

        public int Color { get; }

        public float ZIndex { get; set; }

        public void Remove() => m_map.Remove(this);

        public override string ToString() => "Polyline #" + unchecked((uint)Color).ToString("X8") + " " + string.Join(" ", Points);
    }
}
