/*
 * A contract for a flag that DataReload sets true to mark a page's data for reloading.
 */
using Xamarin.Forms;

namespace AgriIot.Serve
{
    public interface IDataUpdatable
    {
        bool IsDataReUpdate { get; set; }
    }
}
