/*
 * Records a device link event whose Content text sets Color: 上线 gives Green, 离线 gives Red.
 */
namespace AgriIot.DataLogic
{
	public class DevLinkRecord
	{
		public string Name
		{
			set;get;
		}

		public string Content
		{
			set
			{
				m_content = value;
				// Any other text leaves Color unchanged, which is null if never set.
				if (m_content == "上线")
				{
					Color = "Green";
				}

				if (m_content == "离线")
				{
					Color = "Red";
				}
			}

			get
			{
				return m_content;
			}
		}

		public string Color
		{
			set;
			get;
		}

		public int DeviceId
		{
			set;get;
		}

		public string CreateTime
		{
			set;
			get;
		}

		public int Status
		{
			set;get;
		}

		private string m_content = string.Empty;
	}
}
