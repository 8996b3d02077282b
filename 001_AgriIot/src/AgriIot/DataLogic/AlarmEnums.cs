namespace AgriIot.DataLogic
{
    /// <summary>
    /// 报警类别(同 AgriIot.Emum.AlmCategoryType)
    /// </summary>
    public enum AlarmCategory { Sys = 0, Device = 1, Data = 2, Program = 3 }

    /// <summary>
    /// 报警类型(同 AgriIot.Emum.AlmType)
    /// </summary>
    public enum AlarmType { Sys = 0, Status = 1, Fail = 2, Threshold = 3, Change = 4, Process = 5, Result = 6 }

    /// <summary>
    /// 报警状态(同 AgriIot.Emum.AlmStatus)
    /// </summary>
    public enum AlarmState { Generate = 0, Answer = 1, Ignor = 2, Handle = 3, Evaluation = 4 }

    /// <summary>
    /// 报警等级(同 AgriIot.Emum.AlmLevel)
    /// </summary>
    public enum AlarmLevel { General = 1, Important = 2, Urgency = 3 }

    /// <summary>
    /// 报警处理状态(待处理、已确认、已忽略、已处理)
    /// </summary>
    public enum IotStatus { Todo = 0, Acknowledged = 1, Ignored = 2, Resolved = 3 }
}
