namespace AgriIot.Serve
{
    /// <summary>
    /// 软键盘(各平台实现)
    /// </summary>
    public interface IKeyboardHelper
    {
        /// <summary>
        /// 隐藏键盘
        /// </summary>
        void HideKeyboard();
    }
}
