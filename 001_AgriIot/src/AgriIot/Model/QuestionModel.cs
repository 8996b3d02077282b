/*
 * Holds a question being sent to an expert and a returned question record. The record's Status
 * sets both the display text and the color.
 */
using Xamarin.Forms;

namespace AgriIot.DataLogic
{
	public class QuestionInput
	{
		public string CropId
		{
			set;get;
		}

		public string ExpertId
		{
			set;
			get;
		}

		public string Asking
		{
			set;
			get;
		}

		public string Photo
		{
			set;
			get;
		}
	}

	public class QuestionModel
	{
		public string Id
		{
			set;get;
		}

		public string Expert
		{
			set;
			get;
		}

		public string Asking
		{
			set;
			get;
		}

		public string Photo
		{
			set;
			get;
		}

		public string AskTime
		{
			set;
			get;
		}

		public string Answer
		{
			set;
			get;
		}

		public string AnswerTime
		{
			set;
			get;
		}

		public int Status
		{
			set
			{
				m_status = value;
				// 0 gives black 未回答 and any other value gives green 已回答. StrStatus and StatusColor
				// also have public setters, so assigning them directly can make them disagree with
				// Status.
				if (m_status == 0)
				{
					StatusColor = Color.Black;
					StrStatus = "未回答";
				}
				else
				{
					StatusColor = Color.Green;
					StrStatus = "已回答";
				}
			}

			get
			{
				return m_status;
			}
		}

		public string StrStatus
		{
			set;get;
		}

		public Color StatusColor
		{
			set;
			get;
		}

		private int m_status;
	}
}
