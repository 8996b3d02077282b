using AgriIot.Pages.Map;

namespace AgriIot.Services
{
	/// <summary>
	/// 定位服务(各平台实现)
	/// </summary>
	public interface ILocation
	{
		/// <summary>
		/// 申请定位权限并开始定位,位置回传给地块添加页
		/// </summary>
		void RequestPerssion(AddLandPage page);

		/// <summary>
		/// 停止定位
		/// </summary>
		void StopLocation();
	}
}
