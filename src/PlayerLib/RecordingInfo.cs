using DSS.DssFormat;

namespace DSS.PlayerLib
{
	/// <summary>
	/// What is recorded in one recording pass: where it started, and the index marks and verbal
	/// comments added while it ran (positions of the recording as it grows).
	/// </summary>
	public sealed class RecordingInfo
	{
		internal RecordingInfo(int startPosition, int startDuration)
		{
			StartPosition = startPosition;
			StartDuration = startDuration;
			CurrentPosition = startPosition;
			CurrentDuration = startDuration;
			IndexMark = new IndexMarkList();
			VerbalComment = new VerbalCommentList();
		}

		/// <summary>
		/// Position where the recording started (milliseconds).
		/// </summary>
		public int StartPosition { get; private set; }

		/// <summary>
		/// Duration of the dictation when the recording started (milliseconds).
		/// </summary>
		public int StartDuration { get; private set; }

		/// <summary>
		/// Duration reached by the recording so far.
		/// </summary>
		public int CurrentDuration { get; set; }

		/// <summary>
		/// Recording position reached so far.
		/// </summary>
		public int CurrentPosition { get; set; }

		public IndexMarkList IndexMark { get; private set; }

		public VerbalCommentList VerbalComment { get; private set; }

		/// <summary>
		/// Adds an index mark; E_INVALID_ARG past the current duration.
		/// </summary>
		public ResultCode AddIndexMark(int position)
		{
			if(position < 0 || position > CurrentDuration)
			{
				return ResultCode.E_INVALID_ARG;
			}
			return IndexMark.Add(position);
		}

		/// <summary>
		/// Adds a verbal comment; E_INVALID_ARG when it ends past the current position.
		/// </summary>
		public ResultCode AddVerbalComment(DssVerbalComment comment)
		{
			if(comment.StartTime < 0 || comment.EndTime > CurrentPosition)
			{
				return ResultCode.E_INVALID_ARG;
			}
			return VerbalComment.Add(comment);
		}
	}
}
