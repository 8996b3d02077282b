/*
 * Interfaces for handing a result object back and for flagging that data needs updating again.
 */
namespace AgriIot.Serve
{
    public interface IDataReturnBack
    {
        object ObjectDataReturn { get; set; }
    }

    public interface IDataUpdatable
    {
        bool IsDataReUpdate { get; set; }
    }
}
