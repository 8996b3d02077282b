/*
 * Picks the view template for each status record by its runtime type, so one list can show mixed
 * record kinds. The constructor builds all six templates once, and OnSelectTemplate returns one of
 * them for each item. A null item gets no template. A device status record is shown with the
 * warning view, and any type not tested falls back to the object view.
 */
using AgriIot.Api.Models;
using AgriIot.Pages.Home.CurtainMachine;
using Xamarin.Forms;

namespace AgriIot.DataTemplateSelector
{
    public class CurtainStateDataTemplateSelector : Xamarin.Forms.DataTemplateSelector
    {
        public DataTemplate status00;
        public DataTemplate status11;
        public DataTemplate status12;
        public DataTemplate status20;
        public DataTemplate status13;
        public DataTemplate status30;
        /// <summary>
        /// The templates are built once here and reused for every item, instead of being created on
        /// each selection.
        /// </summary>
        public CurtainStateDataTemplateSelector()
        {
            this.status00 = new DataTemplate(typeof(stateTypeByObject));
            this.status11 = new DataTemplate(typeof(stateTypeByWarnning));
            this.status12 = new DataTemplate(typeof(stateTypeByAlarm));
            this.status13 = new DataTemplate(typeof(stateTypeByFault));
            this.status20 = new DataTemplate(typeof(stateTypeByMaintance));
            this.status30 = new DataTemplate(typeof(stateTypeByManipulate));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item == null)
                return null;

            // The type tests run in order and the first match wins, so each record type maps to
            // exactly one template.
            if (item is ZMLibDeviceStatus)
            {
                return this.status11;
            }
            if (item is ZMLibAlarmTable)
            {
                return this.status12;
            } 
            if (item is ZMLibFaultTable)
            {
                return this.status13;
            } 
            if (item is ZMLibMaintenanceTable)
            {
                return this.status20;
            } 
            if (item is ZMLibOperationTable)
            {
                return this.status30;
            }

            // Any non-null item that matches none of the five tests, for example a plain string,
            // gets the object view.
            return this.status00;
        }
    }
}
