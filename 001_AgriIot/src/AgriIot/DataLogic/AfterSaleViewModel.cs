/*
 * Exposes a bindable list of after-sale service providers, seeded with a single entry. Assigning a
 * new collection raises PropertyChanged for AfterSale so bindings switch to it, while adding or
 * removing items relies on ObservableCollection's own notifications.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 售后服务页面模型
    /// </summary>
    public class AfterSaleViewModel : ViewModelBase
    {
        private ObservableCollection<AfterSaleModel> m_afterSale = new ObservableCollection<AfterSaleModel>
        {
            new AfterSaleModel { Company = "售后服务中心", Address = "全国服务网点", Phone = "400-000-0000" }
        };

        /// <summary>
        /// 售后服务商列表
        /// </summary>
        public ObservableCollection<AfterSaleModel> AfterSale
        {
            get => m_afterSale;
            set
            {
                m_afterSale = value;
                RaisePropertyChanged("AfterSale");
            }
        }
    }
}
