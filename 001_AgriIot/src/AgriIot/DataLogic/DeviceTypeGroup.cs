/*
 * Tree node describing a device type and its device count, with display colours and images. The
 * full constructor copies its scalar arguments and rebuilds the child array by recursively
 * constructing a fresh DeviceTypeGroup for each child, so the new tree shares no node objects with
 * the input. Name is normalised on assignment, replacing one specific name with another.
 */
using System.Collections.Generic;

namespace AgriIot.DataLogic
{
    public sealed class DeviceTypeGroup
    {
        /// <summary>
        /// 基表id
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 设备类型Id
        /// </summary>
        public int DeviceTypeId { get; set; }
        /// <summary>
        /// 设备类型总数
        /// </summary>
        public int DeviceCount { get; set; }
        /// <summary>
        /// 设备类型名称
        /// </summary>
        private string m_name = string.Empty; 
        public string Name { get=>m_name; set 
            { 
                m_name = value;
                // The substitution also runs for every child copied by the constructor, because
                // the copy goes through this setter.
                if (m_name == "链路设备")
                {
                    m_name = "智能网关";
                }
            }
        }
        /// <summary>
        /// 父级id
        /// </summary>
        public int ParentId { get; set; }
        /// <summary>
        /// 子级列表
        /// </summary>
        public DeviceTypeGroup[] Children { get; set; }
        /// <summary>
        /// 是否开启统计
        /// </summary>
        private bool m_bIsCount = true;
        /// <summary>
        /// Defaults to true for new instances.
        /// </summary>
        public bool B_IsCount { get=>m_bIsCount; set=>m_bIsCount = value; }

        /// <summary>
        /// 控制图片
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// 显示颜色
        /// </summary>
        private string m_kzColor = "#00a0ea";
        private string m_cjColor = "#23ac38";

        /// <summary>
        /// 显示颜色
        /// </summary>       
        public string CjColor { get=>m_cjColor;set=>m_cjColor=value; }
        public string KZColor { get => m_kzColor; set => m_kzColor = value; }

        /// <summary>
        /// 显示图片
        /// </summary>
        private string m_imageCJ = string.Empty;
        private string m_imageKZ = string.Empty;

        public string ImageCJ
        {
            get => m_imageCJ;
            set
            {
                m_imageCJ = value;
            }
        }
        public string ImageKZ { get => m_imageKZ; set => m_imageKZ = value; }

        public DeviceTypeGroup() { }

        public DeviceTypeGroup(int id, string name, int deviceCount, int deviceTypeId, string image, int parentId, DeviceTypeGroup[] children)
        {
            this.Id = id;
            this.Name = name;
            this.DeviceCount = deviceCount;
            this.DeviceTypeId = deviceTypeId;
            this.ParentId = parentId;
            this.Image = image;

            // A null or empty children array is stored as given, so Children may be null, an empty
            // array or a copied array.
            if (children == null || children.Length == 0)
            {
                this.Children = children;
            }
            else
            {
                List<DeviceTypeGroup> list = new List<DeviceTypeGroup>();
                for (int i = 0; i < children.Length; i++)
                {
                    DeviceTypeGroup temp = children[i];
                    // Passing temp.Children down copies grandchildren at each level. The copy
                    // keeps id, name, count, type id, image and parent id, but not colours, images
                    // or the counting flag, which take their defaults.
                    list.Add(new DeviceTypeGroup(temp.Id, temp.Name, temp.DeviceCount, temp.DeviceTypeId, temp.Image, temp.ParentId, temp.Children));
                }
                this.Children = list.ToArray();
            }

        }

    }
}
