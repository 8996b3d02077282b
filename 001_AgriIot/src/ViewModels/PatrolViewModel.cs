/*
 * Holds the items of a segmented header. The constructor numbers the names from 1 and marks the
 * first as selected (Status 1). ChangeCollectionStatus rebuilds the whole list with only the
 * chosen Id selected and assigns it through the property, so PropertyChanged fires.
 * CurrentSelectTypeId follows the last choice, and the enum values line up with the Ids.
 */
using System.Collections.ObjectModel;
using AgriIot.DataLogic;
using GalaSoft.MvvmLight;

namespace AgriIot.ViewModels
{
    /// <summary>
    /// 页面顶部分段选项(序号与 ConditionName.Id 一致)
    /// </summary>
    public enum Task_Condition_TypeEnum
    {
        Task_Seg_First = 1,
        Task_Seg_Second = 2,
        Task_Seg_Third = 3
    }

    /// <summary>
    /// 两个分段选项的页面模型
    /// </summary>
    public class PatrolViewModel : ViewModelBase
    {
        private ObservableCollection<ConditionName> m_colletionDataList = new ObservableCollection<ConditionName>();

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="names">各选项名称,第1个默认选中</param>
        public PatrolViewModel(params string[] names)
        {
            for (int i = 0; i < names.Length; i++)
            {
                // For example, names ("A", "B") give Id 1 with Status 1 and Id 2 with Status 0;
                // with no names the list stays empty.
                m_colletionDataList.Add(new ConditionName { Id = i + 1, Name = names[i], Status = i == 0 ? 1 : 0 });
            }
            CurrentSelectTypeId = Task_Condition_TypeEnum.Task_Seg_First;
        }

        /// <summary>
        /// 当前选中的选项
        /// </summary>
        public Task_Condition_TypeEnum CurrentSelectTypeId { get; private set; }

        /// <summary>
        /// 选项列表
        /// </summary>
        public ObservableCollection<ConditionName> ColletionDataList
        {
            get => m_colletionDataList;
            set
            {
                m_colletionDataList = value;
                RaisePropertyChanged("ColletionDataList");
            }
        }

        /// <summary>
        /// 切换选中的选项(重新生成列表,使选中模板生效)
        /// </summary>
        public void ChangeCollectionStatus(Task_Condition_TypeEnum typeId)
        {
            CurrentSelectTypeId = typeId;
            var list = new ObservableCollection<ConditionName>();
            foreach (var item in m_colletionDataList)
            {
                // An Id that matches no item leaves every Status at 0 while CurrentSelectTypeId
                // still takes the value. For example, Task_Seg_Third on a two-name list does this.
                list.Add(new ConditionName { Id = item.Id, Name = item.Name, Status = item.Id == (int)typeId ? 1 : 0 });
            }
            ColletionDataList = list;
        }
    }
}
