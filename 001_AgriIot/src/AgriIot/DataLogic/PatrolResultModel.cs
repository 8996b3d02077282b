/*
 * Holds one patrol feedback record: the land and growth period it belongs to, the plant figures
 * measured, the images and a status code. StrReturnStatus turns Status into display text by
 * looking it up in ComConstants.ReturnTaskStatusList, so the text depends on what that list holds.
 */
using System.Collections.ObjectModel;
using AgriIot.Common;

namespace AgriIot.DataLogic
{
    /// <summary>
    /// 巡检反馈
    /// </summary>
    public class PatrolResultModel
    {
        public long Id { get; set; }

        /// <summary>
        /// 第一张图片
        /// </summary>
        public string ImagePathFirst { get; set; }

        /// <summary>
        /// 全部图片(Name 为图片地址)
        /// </summary>
        public ObservableCollection<ConditionName> ImagePaths { get; set; }
        public string Describe { get; set; }
        public string LandId { get; set; }
        public string LandName { get; set; }

        /// <summary>
        /// 株高、株宽、叶片数、出苗率
        /// </summary>
        public float PlantHeight { get; set; }
        /// <summary>
        /// The four measurements are floats, so the leaf count and the emergence rate may also hold
        /// fractions.
        /// </summary>
        public float PlantWidth { get; set; }
        public float LeafNum { get; set; }
        public float EmeRate { get; set; }
        public string User { get; set; }
        public long GrowId { get; set; }
        public string GrowName { get; set; }

        /// <summary>
        /// 反馈状态 0 正常 1 异常
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 反馈状态文本
        /// </summary>
        public string StrReturnStatus
        {
            get
            {
                // Find returns null when no entry has a matching Id. For example, a Status with no
                // entry in the list yields an empty string rather than an exception.
                var item = ComConstants.ReturnTaskStatusList.Find(s => s.Id == Status);
                return item != null ? item.Name : string.Empty;
            }
        }
        public string GroupPath { get; set; }
        public long PatrolTaskId { get; set; }
        public int CompanyId { get; set; }
        public string CreatedTime { get; set; }
    }
}
