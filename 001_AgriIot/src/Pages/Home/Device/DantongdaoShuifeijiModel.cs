/*
 * Holds a device's point data as plain settable properties: a list of general points plus one
 * separately named point per control, so callers reach each control directly instead of searching
 * the list.
 */
using System.Collections.Generic;
using AgriIot.DataLogic;
using Xamarin.Forms.Internals;

namespace AgriIot.Pages.Home.Device
{
    public class DantongdaoShuifeijiModel
    {
        /// <summary>
        /// Null until assigned, since no constructor or initializer creates the list.
        /// </summary>
        public List<PointDataModel> NormalModel { get; set; }

        public PointDataModel AutoHandleControl { get; set; }

        public PointDataModel ChangeControlModel { get; set; }

        public PointDataModel DampUpLimitModel { get; set; }

        public PointDataModel DampDownLimitModel { get; set; }

        public PointDataModel WaterTimeLenControlModel { get; set; }

        public PointDataModel WaterAmountControlModel { get; set; }

        public PointDataModel ShuifeiliangControlModel { get; set; }

        public PointDataModel ShuifeiClearModel { get; set; }

        public PointDataModel FeiyeClearModel { get; set; }

        public PointDataModel StartWaterControlModel { get; set; }

        public PointDataModel EndWaterControlModel { get; set; }
    }
}
