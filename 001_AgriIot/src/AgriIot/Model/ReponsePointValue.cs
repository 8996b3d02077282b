/*
 * Holds one value reading; the setter turns True and False into 开 and 关.
 */
namespace AgriIot.DataLogic
{
	public class PointValue
	{
		public int Id
		{
			set;get;
		}

		public string Value
		{
			set
			{
				m_value = value;
				// The match is case-sensitive and the original text is not kept; any other string,
				// or null, is stored as given.
				if (m_value == "True")
				{
					m_value = "开";
				}
				else if (m_value == "False")
				{
					m_value = "关";
				}
			}

			get
			{
				return m_value;
			}
		}

		public byte Quality
		{
			set;get;
		}

		public string Time
		{
			set;
			get;
		}

		private string m_value = string.Empty;
    }
}
