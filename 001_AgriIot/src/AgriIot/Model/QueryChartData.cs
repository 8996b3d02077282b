/*
 * Groups point ids with start and end time strings for one query.
 */
namespace AgriIot.DataLogic
{
    public class QueryPointsParams
    {
        public long[] Ids { set; get; }
        public string StartTime { set; get; }
        public string EndTime { set; get; }
    }
}
