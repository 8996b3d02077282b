/*
 * Describes one indicator with its low and high limits. Setting Status fills StrStatus, and
 * setting Value compares the number against Low and High to fill StrValue.
 */
namespace AgriIot.DataLogic
{
	public class IndicatorFeatrueModel
	{
		public string Id
		{
			set;
			get;
		}

		public string Name
		{
			set;
			get;
		}

		public int DataType
		{
			set;
			get;
		}

		public string Unit
		{
			set;
			get;
		}

		public double Low
		{
			set;get;
		}

		public double High
		{
			set;get;
		}

		public string UpdateTime
		{
			set;
			get;
		}

		public long PointId
		{
			set;
			get;
		}

		public int Status
		{
			set
			{
				m_status = value;
				// Codes 0 to 4 have texts; any other code leaves StrStatus unchanged.
				switch (value)
				{
					case 0:
						StrStatus = "正常";
						break;
					case 1:
						StrStatus = "数值低于标准值";
						break;
					case 2:
						StrStatus = "数值高于标准值";
						break;
					case 3:
						StrStatus = "数据值无效";
						break;
					case 4:
						StrStatus = "未在生长周期内";
						break;
				}
			}

			get
			{
				return m_status;
			}
		}

		public string StrStatus
		{
			private set;
			get;
		}

		public string Value
		{
			set
			{
				m_value = value;
				// Bounds are inclusive and read at assignment, so set Low and High first; with Low
				// 10 and High 30, 35 gives 高 and 10 gives 正常. Unparsable text leaves StrValue
				// unchanged.
				if (double.TryParse(value, out double rslt))
				{
					if (rslt < Low)
					{
						StrValue = "低";
					}
					else if (rslt > High)
						StrValue = "高";
					else
						StrValue = "正常";
				}
			}

			get
			{
				return m_value;
			}
		}

		public string StrValue
		{
			get;
			private set;
		}

		private string m_value;
		private int m_status;
	}
}
