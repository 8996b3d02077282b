/*
 * Holds an after-sale service provider's name, address and phone for display. Although it derives
 * from ViewModelBase, its setters only store the value and raise no change notification.
 */
using GalaSoft.MvvmLight;

namespace AgriIot.DataLogic
{
    public class AfterSaleModel : ViewModelBase
    {        private string m_company = string.Empty;
        private string m_address = string.Empty;
        private string m_phone = string.Empty;

        /// <summary>
        /// 服务商名称
        /// </summary>
        public string Company { get => m_company; set => m_company = value; }
        /// <summary>
        /// 地址
        /// </summary>
        public string Address { get => m_address; set => m_address = value; }
        /// <summary>
        /// 电话
        /// </summary>
        public string Phone { get => m_phone; set => m_phone = value; }
    }
}
