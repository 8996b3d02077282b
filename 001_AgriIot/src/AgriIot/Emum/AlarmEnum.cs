/*
 * Enumerations that describe an alarm: the kind of fault, how far its handling has gone, how
 * urgent it is, and which category raised it.
 */
namespace AgriIot.Emum
{
    public enum AlmType
    {
        SystemUnusual = 0,
        StateUnusual = 1,
        HandleError = 2,
        DataUltralimit = 3,
        ChangeUltralimit = 4,
        ProcessUnusual = 5,
        ResultUnusual = 6
    }

    public enum AlmStatus { Generate = 0, Answer = 1, Ignore = 2, Handled = 3, Appraised = 4 }

    /// <summary>
    /// Levels start at 1, so the default value 0 of an AlmLevel field matches no named member.
    /// </summary>
    public enum AlmLevel { Common = 1, Important = 2, Urgency = 3 }

    public enum AlmCategoryType
    {
        /// <summary>
        /// 系统预警
        /// </summary>
        System = 0,
        /// <summary>
        /// 设备预警
        /// </summary>
        Device = 1,
        /// <summary>
        /// 数据预警
        /// </summary>
        Data = 2,
        /// <summary>
        /// 轮灌程序
        /// </summary>
        Program = 3
    }
}
