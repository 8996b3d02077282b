/*
 * Switches the map page between the device group type panel and the add-land stack, and clears the
 * show flag on every device image entry.
 */
using AgriIot.Serve;
using System.Linq;
using Xamarin.Forms;

namespace AgriIot.Pages.Map
{
    public partial class MapPage : ContentPage, IDataUpdatable
    {
        private void ShowDeviceGroupType(bool bShow)
        {
            // The background, group stack and group view always take bShow, and stack_addland
            // always takes its opposite, so the two panels never show together.
            if (bShow)
            {
                bgStack.IsVisible = true;
                groupStack.IsVisible = true;
                groupView.IsVisible = true;

                stack_addland.IsVisible = false;
            }
            else
            {
                bgStack.IsVisible = false;
                groupStack.IsVisible = false;
                groupView.IsVisible = false;

                stack_addland.IsVisible = true;
            }
        }

        private void ResetDeviceTypeSel()
        {
            // The loop leaves every entry's bShow false, so the Id ordering does not change the
            // outcome.
            var list = m_DeviceImageInfoDict.Values.OrderBy(item => item.Id).ToList();
            foreach (var item in list)
            {
                if (item.bShow == true)
                {
                    item.bShow = false;
                }
            }
        }
    }
}
