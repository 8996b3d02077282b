namespace AgriIot.DataLogic
{
    /// <summary>
    /// 设备类型的约定
    /// </summary>
    public static class DefineDeviceTypes
    {
        /// <summary>
        /// 电动截止阀
        /// </summary>
        public const int ElectricValve = 18;

        /// <summary>
        /// 控制命令等待设备回复的时长(秒):电动截止阀动作慢为90秒,其余25秒
        /// </summary>
        public static int GetTimeoutLen(int typeId)
        {
            return typeId == ElectricValve ? 90 : 25;
        }
    }
}
