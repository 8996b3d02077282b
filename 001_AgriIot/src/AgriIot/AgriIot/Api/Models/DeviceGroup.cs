/*
 * Models device groups as a tree, where each DeviceGroup holds its child groups, alongside a flat
 * DeviceGroupBrif with only id, name and path.
 */
using System.Collections.Generic;

namespace AgriIot.Api.Models
{
    public sealed class DeviceGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int OrderNo { get; set; }
        public int ParentId { get; set; }
        public string GroupPath { get; set; }
        public string CreateTime { get; set; }
        public float Area { get; set; }

        public DeviceGroup[] Children { get; set; }

        public DeviceGroup()
        {

        }

        /// <summary>
        /// Copies the given children deeply: each child is rebuilt through this same constructor,
        /// so the whole subtree is copied level by level; two children each with one grandchild
        /// give two new child objects and two new grandchild objects.
        /// </summary>
        public DeviceGroup(int id,  string name, string path, string time, int pid, int orderNo, DeviceGroup[] children)
        {
            Id = id;
            Name = name;
            GroupPath = path;
            ParentId = pid;
            CreateTime = time;
            OrderNo = orderNo;
            // A null or empty array is stored as given, which also ends the recursion at leaf
            // groups.
            if (children == null || children.Length == 0)
            { Children = children; return; }
            List<DeviceGroup> groups = new List<DeviceGroup>();
            foreach(var e in children)
            {
                groups.Add(new DeviceGroup(e.Id, e.Name, e.GroupPath, e.CreateTime, e.ParentId, e.OrderNo, e.Children));
            }
            Children = groups.ToArray();
        }
    }

    public class DeviceGroupBrif
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string GroupPath { get; set; }
    }
}
