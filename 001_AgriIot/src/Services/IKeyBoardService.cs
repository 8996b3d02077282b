namespace AgriIot.Services
{
	/// <summary>
	/// Resolved through DependencyService; each platform supplies its own implementation.
	/// </summary>
	public interface IKeyBoardService
	{
		/// <summary>
		/// 隐藏键盘
		/// </summary>
		void HideKeyboard();
	}
}
