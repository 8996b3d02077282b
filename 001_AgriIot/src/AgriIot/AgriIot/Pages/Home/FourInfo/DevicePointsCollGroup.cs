/*
 * Holds a named group of IotPoint items; the group is itself the list of points.
 */
using AgriIot.Api.Models;
using System.Collections.Generic;

namespace AgriIot.Pages.Home.FourInfo
{
    public class DevicePointsCollGroup : List<IotPoint>
    {
        public string Name { get; private set; }

        /// <summary>
        /// The base List constructor copies the given points, so later changes to that list don't
        /// show here.
        /// </summary>
        public DevicePointsCollGroup(string name, List<IotPoint> points) : base(points)
        {
            Name = name;
        }
    }
}
