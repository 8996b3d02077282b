/*
 * Groups LED region points into rows for binding. The constructor walks a concurrent dictionary
 * keyed by row number and wraps each key's point array in a RegionsGroup. RegionRowList exposes
 * those groups and raises a change notification when it is replaced.
 */
using AgriIot.Api.Models;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace AgriIot.Pages.System.LED
{
    public class RegionViewModel :  GalaSoft.MvvmLight.ViewModelBase
    {
        private ObservableCollection<RegionsGroup> m_regionListGroup = new ObservableCollection<RegionsGroup>();

        public RegionViewModel(ConcurrentDictionary<int, LedRegionPoint[]> regionPointsDict)
        {
            // This assignment goes through the setter, so the backing collection is replaced and a
            // change is raised before any group exists. The groups below are then added to this
            // new collection.
            RegionRowList = new ObservableCollection<RegionsGroup>();
            if (regionPointsDict != null)
            {
                RegionsGroup regionsGroup;
                foreach (int key in regionPointsDict.Keys)
                {
                    // Key 3 gives Id 3 and Name 第3行.
                    regionsGroup = new RegionsGroup() { Id = key,  Name= $"{"第"}{key}{"行"}" };
                    regionPointsDict.TryGetValue(key, out LedRegionPoint[] pointList);
                    // A missing or null array leaves the group empty, but the group is still
                    // added.
                    if(pointList!=null)
                    {
                        foreach (var one in pointList)
                        {
                            regionsGroup.Add(one);
                        }
                    }
                    m_regionListGroup.Add(regionsGroup);
                }
            }
        }

        public ObservableCollection<RegionsGroup> RegionRowList
        {
            get
            {
                return m_regionListGroup;
            }
            set
            {
                m_regionListGroup = value;
                RaisePropertyChanged(nameof(RegionRowList));
            }
        }
    }

    public class RegionRowModel
    {
        /// <summary>
        /// Id
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public LedRegionPoint[] RegionDataList { get; set; }
    }

    /// <summary>
    /// 分组
    /// </summary>
    public class RegionsGroup : ObservableCollection<LedRegionPoint>
    {
        /// <summary>
        /// Holds the dictionary key the group was built from.
        /// </summary>
        public int  Id { get; set; }
        /// <summary>
        /// 分组名称
        /// </summary>
        public string Name { get; set; }

    }
}
