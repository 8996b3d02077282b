namespace AgriIot.Api.Models
{
    /// <summary>
    /// RequestCode and RequestMsg report on the request itself. The card data, with its own
    /// resultCode and resultMsg, sits in ResultMap.
    /// </summary>
    public class GPRSModel
    {
        /// <summary>
        /// 请求状态码
        /// </summary>
        public string RequestCode { get; set; }
        /// <summary>
        /// 请求状态信息
        /// </summary>
        public string RequestMsg { get; set; }
        /// <summary>
        /// 查询结果数据
        /// </summary>
        public GPRSMap ResultMap { get; set; }
    }

    /// <summary>
    /// The lower-case names are kept as written because a serializer may read and write them as the
    /// keys. Imsi is capitalised unlike its neighbours. The flow values are doubles with no unit
    /// stated, and the dates stay strings.
    /// </summary>
    public class GPRSMap
    {
        /// <summary>
        /// 代理商编码
        /// </summary>
        public string agencyCode { get; set; }
        /// <summary>
        /// 设备接入号
        /// </summary>
        public string accessNum { get; set; }
        /// <summary>
        /// 物联网卡ICCID
        /// </summary>
        public string iccid { get; set; }
        /// <summary>
        /// 物联网卡IMSI
        /// </summary>
        public string Imsi { get; set; }
        /// <summary>
        /// 运营商
        /// </summary>
        public string provider { get; set; }
        /// <summary>
        /// 归属地
        /// </summary>
        public string arrea { get; set; }
        /// <summary>
        /// 资费类型
        /// </summary>
        public string comboType { get; set; }
        /// <summary>
        /// 套餐有效期
        /// </summary>
        public double comboValue { get; set; }
        /// <summary>
        /// 套餐剩余流量
        /// </summary>
        public double remainGprs { get; set; }
        /// <summary>
        /// 套餐内已使用流量
        /// </summary>
        public double useGprs { get; set; }
        /// <summary>
        /// 成卡激活日期
        /// </summary>
        public string activateDate { get; set; }
        /// <summary>
        /// 当月流量清零日期
        /// </summary>
        public string deadLineDate { get; set; }
        /// <summary>
        /// 总流量
        /// </summary>
        public double totalGprs { get; set; }
        /// <summary>
        /// 工作状态
        /// </summary>
        public string workingCondition { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string state { get; set; }
        /// <summary>
        /// 响应码
        /// </summary>
        public string resultCode { get; set; }
        /// <summary>
        /// 响应信息
        /// </summary>
        public string resultMsg { get; set; }
    }

    /// <summary>
    /// Request body for the card query. The sign value is carried beside agencyCode and iccid, and
    /// nothing in this class computes or checks it.
    /// </summary>
    public class GPRSSendJson
    {
        /// <summary>
        /// 代理商编码
        /// </summary>
        public string agencyCode { get; set; }
        /// <summary>
        /// 物联网卡ICCID
        /// </summary>
        public string iccid { get; set; }
        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
    }
}
