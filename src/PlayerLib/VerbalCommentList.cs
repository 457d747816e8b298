using System.Collections.Generic;
using System.Linq;
using DSS.DssFormat;

namespace DSS.PlayerLib
{
	/// <summary>
	/// Verbal comments of a recording: spans [StartTime, EndTime) in milliseconds, sorted by start.
	/// </summary>
	public sealed class VerbalCommentList
	{
		private readonly List<DssVerbalComment> comments;

		public VerbalCommentList()
		{
			comments = new List<DssVerbalComment>();
		}

		public VerbalCommentList(IEnumerable<DssVerbalComment> items)
		{
			comments = items.OrderBy(c => c.StartTime).ToList();
		}

		public List<DssVerbalComment> ToList()
		{
			return new List<DssVerbalComment>(comments);
		}

		public VerbalCommentList Clone()
		{
			return new VerbalCommentList(comments);
		}

		/// <summary>
		/// SUCCESS when both lists hold the same comments, E_FAIL otherwise.
		/// </summary>
		public ResultCode Compare(VerbalCommentList other)
		{
			return comments.SequenceEqual(other.comments) ? ResultCode.SUCCESS : ResultCode.E_FAIL;
		}

		public ResultCode Add(DssVerbalComment comment)
		{
			if(comment.StartTime >= comment.EndTime)
			{
				return ResultCode.E_INVALID_ARG;
			}
			comments.Add(comment);
			comments.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Index of the comment that contains the position, or -1.
		/// </summary>
		public int Find(int position)
		{
			return comments.FindIndex(c => c.StartTime <= position && position < c.EndTime);
		}

		/// <summary>
		/// Cuts [start, end) out of the comments: comments inside it go, comments across its edges
		/// are trimmed; with shift the parts after it move back by its length (the audio was erased).
		/// </summary>
		public void RemoveRange(int start, int end, bool shift)
		{
			int length = shift ? end - start : 0;
			List<DssVerbalComment> result = new List<DssVerbalComment>();
			foreach(DssVerbalComment c in comments)
			{
				int s = c.StartTime < start ? c.StartTime : (c.StartTime < end ? start : c.StartTime - length);
				int e = c.EndTime <= start ? c.EndTime : (c.EndTime <= end ? start : c.EndTime - length);
				if(s < e)
				{
					result.Add(new DssVerbalComment(s, e));
				}
			}
			comments.Clear();
			comments.AddRange(result);
		}

		/// <summary>
		/// Moves the comments forward by length where audio was inserted at start; a comment across
		/// start grows.
		/// </summary>
		public void Insert(int start, int length)
		{
			for(int i = 0; i < comments.Count; i++)
			{
				DssVerbalComment c = comments[i];
				comments[i] = new DssVerbalComment(c.StartTime >= start ? c.StartTime + length : c.StartTime,
					c.EndTime > start ? c.EndTime + length : c.EndTime);
			}
		}

		/// <summary>
		/// Start of the first comment after the position, or -1.
		/// </summary>
		public int Next(int position)
		{
			return comments.Select(c => c.StartTime).Where(p => p > position).DefaultIfEmpty(-1).First();
		}

		/// <summary>
		/// Start of the last comment before the position, or -1.
		/// </summary>
		public int Previous(int position)
		{
			return comments.Select(c => c.StartTime).Where(p => p < position).DefaultIfEmpty(-1).Last();
		}
	}
}
