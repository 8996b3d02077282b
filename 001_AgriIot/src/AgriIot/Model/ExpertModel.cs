/*
 * Holds an expert's profile; setting Sex also fills the display text StrSex.
 */
namespace AgriIot.DataLogic
{
	public class Experts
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

		public int Sex
		{
			set
			{
				m_sex = value;
				// 0 gives 男 and 1 gives 女; other values leave StrSex unchanged, null if never set.
				switch (m_sex)
				{
					case 0:
						StrSex = "男";
						break;
					case 1:
						StrSex = "女";
						break;
				}
			}

			get
			{
				return m_sex;
			}
		}

		public string StrSex
		{
			// The private setter means StrSex changes only through Sex.
			private set;get;
		}

		/// <summary>
		/// 出生日期
		/// </summary>
		public string Birth
		{
			set;get;
		}

		public string School
		{
			set;
			get;
		}

		public string Major
		{
			set;
			get;
		}

		public string Unit
		{
			set;
			get;
		}

		public string Duty
		{
			set;
			get;
		}

		public string Title
		{
			set;get;
		}

		public string Introduction
		{
			set;get;
		}

		public string Phone
		{
			set;
			get;
		}

		public string Email
		{
			set;
			get;
		}

		public string Photo
		{
			set;
			get;
		}

		private int m_sex;
	}
}
