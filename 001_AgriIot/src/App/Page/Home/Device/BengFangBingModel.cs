/*
 * A plain holder that groups PointDataModel values: one sequence of ordinary points and four
 * separately named single points, all settable by callers.
 */
using AgriIot.DataLogic;
using System.Collections.Generic;

namespace AgriIot.Pages.Home.Device
{
    public class BengFangBingModel
    {
        public IEnumerable<PointDataModel> NormalModel { get; set; }
        public PointDataModel OneElecOpenModel { get; set; }
        public PointDataModel OneElecCloseModel { get; set; }
        public PointDataModel TwoElecOpenModel { get; set; }
        public PointDataModel TwoElecCloseModel { get; set; }
    }
}
