/*
 * Pairs an id with time spans, each showing its open and close times as one text.
 */
namespace AgriIot.DataLogic
{
	public class PostOperations
	{
		public long Id
		{
			set;
			get;
		}

		public OperationSpan[] Spans
		{
			set;
			get;
		}
	}

	public class OperationSpan
	{
		public string OpenTime
		{
			set;
			get;
		}

		public string CloseTime
		{
			set;
			get;
		}

		public string RangeDate
		{
			get
			{
				// The two times are joined by four dashes, so 08:00 and 09:00 give 08:00----09:00.
				return OpenTime + @"----" + CloseTime;
			}
		}
	}
}
