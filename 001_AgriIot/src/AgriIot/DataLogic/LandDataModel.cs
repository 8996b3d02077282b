/*
 * Describes one plot of land for the home page list. Only Status raises PropertyChanged, so a
 * bound view follows changes to the open or closed state; changes to any other property after
 * binding are not announced.
 */
using System.ComponentModel;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 首页地块
    /// </summary>
    public class LandDataModel : INotifyPropertyChanged
    {
        private int m_status;

        public string Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// 作物
        /// </summary>
        public string Crop { get; set; }

        /// <summary>
        /// 面积
        /// </summary>
        public float Area { get; set; }
        public string SoilType { get; set; }
        public string WaterType { get; set; }

        /// <summary>
        /// 地块状态（0:已关闭;1:已打开）
        /// </summary>
        public int Status
        {
            get => m_status;
            set
            {
                // The event fires on every assignment, even when the value does not change.
                m_status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Status"));
            }
        }
        public string CreateTime { get; set; }
        public string GroupPath { get; set; }

        /// <summary>
        /// 湿度上限
        /// </summary>
        public float HighHumi { get; set; }

        /// <summary>
        /// 是否显示详情
        /// </summary>
        public bool IsShow { get; set; }
        public bool IsHidden { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
