/*
 * Carries a device id and an integer address, with no logic.
 */
namespace AgriIot.DataLogic
{
	public class PostPoints
	{
		public long DeviceId
		{
			set;get;
		}

		public int Address
		{
			set;get;
		}
	}
}
