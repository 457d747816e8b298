using System;
using System.Collections.Generic;

namespace DSS.PlayerLib
{
	/// <summary>
	/// Play information kept with a history snapshot.
	/// </summary>
	public sealed class PlayInfoData
	{
		/// <summary>
		/// Playback position in milliseconds.
		/// </summary>
		public int Position { get; set; }
	}

	/// <summary>
	/// Index marks, verbal comments and play information of a recording, with snapshots for undo
	/// and redo of edits.
	/// </summary>
	public sealed class PlayerHistory
	{
		private readonly Stack<Tuple<IndexMarkList, VerbalCommentList, int>> undoStack = new Stack<Tuple<IndexMarkList, VerbalCommentList, int>>();
		private readonly Stack<Tuple<IndexMarkList, VerbalCommentList, int>> redoStack = new Stack<Tuple<IndexMarkList, VerbalCommentList, int>>();

		public PlayerHistory()
		{
			Clear();
		}

		public IndexMarkList IndexMark { get; private set; }

		public VerbalCommentList VerbalComment { get; private set; }

		public PlayInfoData PlayInfo { get; private set; }

		/// <summary>
		/// True once the recording was edited.
		/// </summary>
		public bool IsEdited { get; set; }

		/// <summary>
		/// Keeps the current state for a later Undo; the redo snapshots are dropped.
		/// </summary>
		public void Backup()
		{
			undoStack.Push(Snapshot());
			redoStack.Clear();
		}

		/// <summary>
		/// Goes back to the last backed-up state.
		/// </summary>
		public void Undo()
		{
			if(undoStack.Count > 0)
			{
				redoStack.Push(Snapshot());
				Restore(undoStack.Pop());
			}
		}

		/// <summary>
		/// Goes forward to the state the last Undo left.
		/// </summary>
		public void Redo()
		{
			if(redoStack.Count > 0)
			{
				undoStack.Push(Snapshot());
				Restore(redoStack.Pop());
			}
		}

		/// <summary>
		/// Empties the marks, comments and snapshots.
		/// </summary>
		public void Clear()
		{
			undoStack.Clear();
			redoStack.Clear();
			IndexMark = new IndexMarkList();
			VerbalComment = new VerbalCommentList();
			PlayInfo = new PlayInfoData();
			IsEdited = false;
		}

		/// <summary>
		/// Replaces the marks and comments (as read from a dictation when it is opened).
		/// </summary>
		internal void Load(IndexMarkList indexMark, VerbalCommentList verbalComment)
		{
			Clear();
			IndexMark = indexMark;
			VerbalComment = verbalComment;
		}

		private Tuple<IndexMarkList, VerbalCommentList, int> Snapshot()
		{
			return Tuple.Create(IndexMark.Clone(), VerbalComment.Clone(), PlayInfo.Position);
		}

		private void Restore(Tuple<IndexMarkList, VerbalCommentList, int> snapshot)
		{
			IndexMark = snapshot.Item1;
			VerbalComment = snapshot.Item2;
			PlayInfo.Position = snapshot.Item3;
		}
	}
}
