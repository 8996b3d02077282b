/*
 * Tests whether a point lies in a polygon given as LatLng vertices, with the last vertex joined
 * back to the first. A point on any edge counts as inside. Otherwise a ray cast east from the
 * point is tested against each edge, and an odd number of crossings means inside. Longitude is
 * treated as x and latitude as y on a flat plane.
 */
using System.Collections.Generic;
using Com.Amap.Api.Maps.Model;

namespace AgriIot.Droid.Utils
{
    /// <summary>
    /// 空间关系判断
    /// </summary>
    public static class SpatialRelationUtil
    {
        /// <summary>
        /// 点是否在多边形内(射线法,边上的点算在内)
        /// </summary>
        public static bool isPolygonContainsPoint(List<LatLng> mPoints, LatLng point)
        {
            int nCross = 0;
            for (int i = 0; i < mPoints.Count; i++)
            {
                LatLng p1 = mPoints[i];
                LatLng p2 = mPoints[(i + 1) % mPoints.Count];
                // 点在边上
                if (isPointInLine(point, p1, p2))
                {
                    return true;
                }
                // 与水平线平行的边不计
                if (p1.Latitude == p2.Latitude)
                {
                    continue;
                }
                // The range includes the lower end of the edge and excludes the upper end. This
                // way a vertex the ray passes through is counted once rather than twice for its
                // two edges.
                if (point.Latitude < System.Math.Min(p1.Latitude, p2.Latitude) || point.Latitude >= System.Math.Max(p1.Latitude, p2.Latitude))
                {
                    continue;
                }
                double x = (point.Latitude - p1.Latitude) * (p2.Longitude - p1.Longitude) / (p2.Latitude - p1.Latitude) + p1.Longitude;
                if (x > point.Longitude)
                {
                    nCross++;
                }
            }
            // An empty list gives no crossings and therefore false.
            return nCross % 2 == 1;
        }

        static bool isPointInLine(LatLng point, LatLng p1, LatLng p2)
        {
            double cross = (p2.Longitude - p1.Longitude) * (point.Latitude - p1.Latitude) - (point.Longitude - p1.Longitude) * (p2.Latitude - p1.Latitude);
            return System.Math.Abs(cross) < 1e-12
                && point.Longitude >= System.Math.Min(p1.Longitude, p2.Longitude) && point.Longitude <= System.Math.Max(p1.Longitude, p2.Longitude)
                && point.Latitude >= System.Math.Min(p1.Latitude, p2.Latitude) && point.Latitude <= System.Math.Max(p1.Latitude, p2.Latitude);
        }
    }
}
