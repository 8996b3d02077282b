/*
 * Builds an in-memory tree of device groups from an API DeviceGroup tree. The three-argument
 * constructor copies path, name and id from the source group, then recurses into each source
 * child, passing itself as parent. As a result every node knows its parent, and IsRoot and IsLeaf
 * are derived from those links. Only SelTextColor raises PropertyChanged; the other settable
 * properties just store values.
 */
using AgriIot.Api.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 设备分组
    /// </summary>
    public class DevGroup : INotifyPropertyChanged
    {
        private int m_id =0;
        private string m_name;
        /// <summary>
        /// Path and parent are readonly and set only by the constructor; Id has no setter either.
        /// </summary>
        private readonly string m_path;
        private readonly DevGroup m_parent;
        private List<DevGroup> m_children = new List<DevGroup>();

        private bool m_isFold;
        private string textColor;
        public event PropertyChangedEventHandler PropertyChanged;

        public DevGroup Parent
        {
            get { return m_parent; }
        }
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }
        public int Id
        {
            get { return m_id; }
        }
        public String Path
        {
            get { return m_path; }
        }
        public Boolean IsRoot
        {
            get { return m_parent == null; }
        }
        /// <summary>
        /// True whenever the current Children list is empty, so replacing Children through its
        /// setter changes the answer.
        /// </summary>
        public Boolean IsLeaf
        {
            get { return m_children.Count == 0; }
        }
        public List<DevGroup> Children
        {
            get { return m_children; }
            set { m_children = value; }
        }
        public Boolean IsFold
        {
            get { return m_isFold; }
            set { m_isFold = value; }
        }
        public string SelTextColor { 
            get=>textColor; 
            set 
            {
                textColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SelTextColor"));
            }
        }

        public DevGroup() : this(new DeviceGroup())
        {
        }

        public DevGroup(DeviceGroup group) : this(null, group)
        {
        }
        /// <summary>
        /// 菜单分组初始化
        /// </summary>
        /// <param name="group"></param>
        public DevGroup(DevGroup parent, DeviceGroup group)
        {
            this.m_parent = parent;
            this.m_path = group.GroupPath;
            this.m_name = group.Name;
            this.m_id = group.Id;
            // A null or empty source child array leaves this node as a leaf with an empty list. A
            // group with two children, for example, produces two DevGroup nodes whose Parent is
            // this one.
            if (group.Children != null && group.Children.Length > 0)
            {
                for (int i = 0; i < group.Children.Length; i++)
                {
                    m_children.Add(new DevGroup(this, group.Children[i]));
                }
            }
        }

    }
}
