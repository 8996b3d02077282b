namespace AgriIot.DataLogic
{
    /// <summary>
    /// 水肥机接口返回状态(0 成功)
    /// </summary>
    public enum DRANOROErrorCode
    {
        Success = 0
    }

    /// <summary>
    /// 程序列表中的程序类别(0 轮灌程序 1 普通程序)
    /// </summary>
    public enum eDRANOROProgramType
    {
        DRANORO_AddProgram = 1
    }

    /// <summary>
    /// 定时模式序号(同 ComConstants.DRANORO_Program_TimingList: 0 星期 1 奇数日 2 偶数日 3 每日)
    /// </summary>
    public enum eDRANOROTimingModel
    {
        DailyCycle = 0,
        OddDays = 1,
        EvenDays = 2,
        UniformOne = 3
    }

    /// <summary>
    /// 定时模式的值(小于 0x80 为星期位; 0x80 奇数日 0x100 偶数日 0x200 每日)
    /// </summary>
    public enum eDRANORODayOrder
    {
        DRANORO_Odd = 0x0080,
        DRANORO_Even = 0x0100,
        DRANORO_EveryDay = 0x0200
    }

    /// <summary>
    /// 触发模式(同 ComConstants.DRANORO_ConditionList: 0 无)
    /// </summary>
    public enum eDRANOROCondition
    {
        DRANORO_Normal = 0
    }
}
