namespace AgriIot.Api.Models
{
    /// <summary>
    /// LowEC/HighEC and LowEc/HighEc are separate properties, so a value set on one pair is not
    /// seen through the other.
    /// </summary>
    public class IotLandConver
    {
        /// <summary>
        /// 地块编号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 地块名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 作物类型
        /// </summary>
        public string Crop { get; set; }

        /// <summary>
        /// 地理位置
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// 面积(亩)
        /// </summary>
        public double Area { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// 土壤类型
        /// </summary>
        public string SoilType { get; set; }

        /// <summary>
        /// 水源类型
        /// </summary>
        public string WaterType { get; set; }

        /// <summary>
        /// 含水率保护下限
        /// </summary>
        public double LowHumi { get; set; }

        /// <summary>
        /// 含水率保护上限
        /// </summary>
        public double HighHumi { get; set; }

        /// <summary>
        /// 排序(默认排序)
        /// </summary>
        public int OrderNo { get; set; }
        /// <summary>
        /// Backing field for Status. StrStatus is only updated through the Status setter.
        /// </summary>
        private int m_status;
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            // Returns the raw code whether or not a name was mapped.
            get { return m_status; }
            set
            {
                // Store first so the getter reflects every assignment, including codes with no
                // name.
                m_status = value;
                // Only 0, 1 and 2 map to a name. Other codes leave StrStatus unchanged, so setting
                // 1 and then 5 keeps "已流转". A new object has StrStatus null even though Status
                // reads 0, until Status is assigned.
                switch (m_status)
                {
                    case 0:
                        StrStatus = "未流转";
                        break;
                    case 1:
                        StrStatus = "已流转";
                        break;
                    case 2:
                        StrStatus = "待流转";
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The private setter means only the Status setter can change this.
        /// </summary>
        public string StrStatus { get; private set; }

        public int CompanyId { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreatedTime { get; set; }

        /// <summary>
        /// 作物品种
        /// </summary>
        public string Variety { get; set; }

        /// <summary>
        /// 种植亩数
        /// </summary>
        public double Amount { get; set; }

        /// <summary>
        /// 种植时间
        /// </summary>
        public string PlantTime { get; set; }

        /// <summary>
        /// 预估产量(吨)
        /// </summary>
        public double PredictYield { get; set; }

        /// <summary>
        /// 负责人
        /// </summary>
        public string Liabler { get; set; }

        /// <summary>
        /// 最小温度
        /// </summary>
        public double LowTemp { get; set; }

        /// <summary>
        /// 最高温度
        /// </summary>
        public double HighTemp { get; set; }

        /// <summary>
        /// ec最小
        /// </summary>
        public double LowEC { get; set; }

        /// <summary>
        /// ec最大
        /// </summary>
        public double HighEC { get; set; }
        /// <summary>
        /// ec最小
        /// </summary>
        public double LowEc { get; set; }

        /// <summary>
        /// ec最大
        /// </summary>
        public double HighEc { get; set; }
        /// <summary>
        /// VipId, VipName and VipPhone are plain fields with no link to each other enforced here.
        /// </summary>
        public long VipId { get; set; }

        public string VipName { get; set; }

        public string VipPhone { get; set; }
    }
}
