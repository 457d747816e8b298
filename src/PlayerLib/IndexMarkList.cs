using System.Collections.Generic;
using System.Linq;

namespace DSS.PlayerLib
{
	/// <summary>
	/// Index marks of a recording: positions in milliseconds, kept sorted and unique.
	/// </summary>
	public sealed class IndexMarkList
	{
		private readonly List<int> marks;

		public IndexMarkList()
		{
			marks = new List<int>();
		}

		public IndexMarkList(IEnumerable<int> positions)
		{
			marks = positions.Distinct().OrderBy(p => p).ToList();
		}

		public int[] ToArray()
		{
			return marks.ToArray();
		}

		public IndexMarkList Clone()
		{
			return new IndexMarkList(marks);
		}

		/// <summary>
		/// SUCCESS when both lists hold the same marks, E_FAIL otherwise.
		/// </summary>
		public ResultCode Compare(IndexMarkList other)
		{
			return marks.SequenceEqual(other.marks) ? ResultCode.SUCCESS : ResultCode.E_FAIL;
		}

		/// <summary>
		/// Adds a mark; E_FAIL when a mark is already there.
		/// </summary>
		public ResultCode Add(int position)
		{
			int index = marks.BinarySearch(position);
			if(index >= 0)
			{
				return ResultCode.E_FAIL;
			}
			marks.Insert(~index, position);
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Removes the mark at the position; E_NOT_FOUND when there is none.
		/// </summary>
		public ResultCode Remove(int position)
		{
			return marks.Remove(position) ? ResultCode.SUCCESS : ResultCode.E_NOT_FOUND;
		}

		/// <summary>
		/// Removes the marks in [start, end); with shift the marks after the span move back by its
		/// length (the audio of the span was erased).
		/// </summary>
		public void RemoveRange(int start, int end, bool shift)
		{
			marks.RemoveAll(p => start <= p && p < end);
			if(shift)
			{
				for(int i = 0; i < marks.Count; i++)
				{
					if(marks[i] >= end)
					{
						marks[i] -= end - start;
					}
				}
			}
		}

		/// <summary>
		/// Moves the marks at or after start forward by length (audio was inserted at start).
		/// </summary>
		public void Insert(int start, int length)
		{
			for(int i = 0; i < marks.Count; i++)
			{
				if(marks[i] >= start)
				{
					marks[i] += length;
				}
			}
		}

		/// <summary>
		/// The first mark after the position, or -1.
		/// </summary>
		public int Next(int position)
		{
			return marks.Where(p => p > position).DefaultIfEmpty(-1).First();
		}

		/// <summary>
		/// The last mark before the position, or -1.
		/// </summary>
		public int Previous(int position)
		{
			return marks.Where(p => p < position).DefaultIfEmpty(-1).Last();
		}
	}
}
