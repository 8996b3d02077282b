/*
 * Carries an integer Status and three float parameters, with no logic.
 */
namespace AgriIot.DataLogic
{
	public class AutoTaskInput
	{
		public int Status {
			get;set;
		}

		public float Param1
		{ 
			get;set;
		}

		public float Param2
		{
			get;
			set;
		}

		public float Param3
		{
			get;set;
		}
	}
}
