/*
 * Converts a WGS84 longitude and latitude to GCJ-02 by adding offsets. The offsets come from two
 * polynomial-and-sine series taken around 105°E, 35°N and are scaled by the ellipsoid radii at
 * that latitude. Points outside a rectangular box around China come back unchanged. The result is
 * text of the form "lng,lat".
 */
using System;
using System.Globalization;

namespace AgriIot.Utils
{
    /// <summary>
    /// 坐标系转换: WGS84(GPS) 转 GCJ02(高德地图)
    /// </summary>
    public static class PositionConvertUtil
    {
        const double a = 6378245.0;                   // 长半轴
        const double ee = 0.00669342162296594323;     // 偏心率平方

        /// <summary>
        /// WGS84 转 GCJ02, 返回 "经度,纬度"; 国外的点不转换
        /// </summary>
        public static string wgs84togcj02(double lng, double lat)
        {
            if (out_of_china(lng, lat))
            {
                return Format(lng, lat);
            }
            double dlat = transformlat(lng - 105.0, lat - 35.0);
            double dlng = transformlng(lng - 105.0, lat - 35.0);
            double radlat = lat / 180.0 * Math.PI;
            double magic = Math.Sin(radlat);
            magic = 1 - ee * magic * magic;
            double sqrtmagic = Math.Sqrt(magic);
            // Turns the series value into degrees of latitude by dividing by the meridian radius
            // a(1-ee)/(1-ee·sin²φ)^1.5 times π/180; magic·sqrtmagic is that power 1.5.
            dlat = (dlat * 180.0) / ((a * (1 - ee)) / (magic * sqrtmagic) * Math.PI);
            // Longitude uses the radius of the parallel instead: a/√(1-ee·sin²φ) times cos φ. That
            // radius shrinks toward the north, so the same series value gives a larger shift in
            // degrees.
            dlng = (dlng * 180.0) / (a / sqrtmagic * Math.Cos(radlat) * Math.PI);
            return Format(lng + dlng, lat + dlat);
        }

        /// <summary>
        /// The round-trip format keeps every digit. The invariant culture keeps the decimal point a
        /// dot under locales that write a comma, which would otherwise clash with the comma
        /// separator.
        /// </summary>
        static string Format(double lng, double lat) =>
            lng.ToString("R", CultureInfo.InvariantCulture) + "," + lat.ToString("R", CultureInfo.InvariantCulture);

        static double transformlat(double lng, double lat)
        {
            double ret = -100.0 + 2.0 * lng + 3.0 * lat + 0.2 * lat * lat + 0.1 * lng * lat + 0.2 * Math.Sqrt(Math.Abs(lng));
            ret += (20.0 * Math.Sin(6.0 * lng * Math.PI) + 20.0 * Math.Sin(2.0 * lng * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(lat * Math.PI) + 40.0 * Math.Sin(lat / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(lat / 12.0 * Math.PI) + 320 * Math.Sin(lat * Math.PI / 30.0)) * 2.0 / 3.0;
            return ret;
        }

        static double transformlng(double lng, double lat)
        {
            double ret = 300.0 + lng + 2.0 * lat + 0.1 * lng * lng + 0.1 * lng * lat + 0.1 * Math.Sqrt(Math.Abs(lng));
            ret += (20.0 * Math.Sin(6.0 * lng * Math.PI) + 20.0 * Math.Sin(2.0 * lng * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(lng * Math.PI) + 40.0 * Math.Sin(lng / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(lng / 12.0 * Math.PI) + 300.0 * Math.Sin(lng / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }

        /// <summary>
        /// This is only a rectangle, so points in neighbouring countries that fall inside it are
        /// still shifted.
        /// </summary>
        static bool out_of_china(double lng, double lat) => lng < 72.004 || lng > 137.8347 || lat < 0.8293 || lat > 55.8271;
    }
}
