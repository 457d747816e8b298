using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;

namespace DSS.PlayerLib
{
	/// <summary>
	/// プレイヤークラス: opening and closing a dictation, its state, play/stop/record, positions,
	/// the rules of each operation and the update callbacks.
	/// </summary>
	public sealed partial class Player
	{
		#region 定数・状態

		/// <summary>
		/// Players that have a dictation open.
		/// </summary>
		private static readonly List<Player> openPlayers = new List<Player>();

		private PlayerState playerState = PlayerState.Stop;
		private PlayerState previousState = PlayerState.Stop;
		private OpenMode openMode;
		private int erasePosition = int.MinValue;
		private int verbalCommentPosition = int.MinValue;
		private bool verbalCommentOnlyRecording;
		private bool loopMovePosition;
		private int speakerDeviceCount;

		private IPlayControl objCurrentPlayControl;
		private IPlayControl objMainPlayControl;
		private IPlayControl objInstructionPlayControl;
		private readonly PlayerHistory mainHistory = new PlayerHistory();
		private readonly PlayerHistory icHistory = new PlayerHistory();
		private RecordingInfo recordingInfo;
		private PlayerFilePath mainFile;
		private PlayerFilePath commentFile;
		private WorkItemProperties objOpenDictation;

		// Speaker and microphone settings given to each control (engine defaults: default device,
		// full volume, no speed, tone or filter change).
		private string speakerName;
		private int speakerVolume = 100;
		private bool speakerMute;
		private int speedControlValue;
		private int toneControlValue;
		private int noiseCancelerValue;
		private int channelSeparaterValue;
		private string microphoneName;
		private int microphoneLevel = 100;

		#endregion

		#region 更新通知

		/// <summary>
		/// The duration (milliseconds) changed.
		/// </summary>
		public event Action<int> DurationUpdated;

		/// <summary>
		/// The position (milliseconds) was moved.
		/// </summary>
		public event Action<int> PositionUpdated;

		/// <summary>
		/// The index marks changed (read them from IndexMarks).
		/// </summary>
		public event Action IndexMarkUpdated;

		/// <summary>
		/// The verbal comments changed (read them from VerbalComments).
		/// </summary>
		public event Action VerbalCommentUpdated;

		private void CallUpdateDuration(int duration)
		{
			DurationUpdated?.Invoke(duration);
		}

		private void CallUpdatePosition(int position)
		{
			PositionUpdated?.Invoke(position);
		}

		private void CallUpdateIndexMark()
		{
			IndexMarkUpdated?.Invoke();
		}

		private void CallUpdateVerbalComment()
		{
			VerbalCommentUpdated?.Invoke();
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// State of the player.
		/// </summary>
		public PlayerState State
		{
			get { return playerState; }
		}

		/// <summary>
		/// Position of the current recording in milliseconds (0 while nothing is open).
		/// </summary>
		public int Position
		{
			get
			{
				uint position = 0;
				if(objCurrentPlayControl != null)
				{
					objCurrentPlayControl.GetPosition(out position);
				}
				return (int)position;
			}
			set
			{
				if(objCurrentPlayControl != null)
				{
					objCurrentPlayControl.SetPosition((uint)Math.Max(0, value));
				}
			}
		}

		/// <summary>
		/// Duration of the current recording in milliseconds (0 while nothing is open).
		/// </summary>
		public int Duration
		{
			get
			{
				uint duration = 0;
				if(objCurrentPlayControl != null)
				{
					objCurrentPlayControl.GetDuration(out duration);
				}
				return (int)duration;
			}
		}

		/// <summary>
		/// True: moving to the next (previous) index mark or verbal comment wraps around to the
		/// first (last) one when none lies ahead (behind).
		/// </summary>
		public bool LoopMovePosition
		{
			get { return loopMovePosition; }
			set { loopMovePosition = value; }
		}

		/// <summary>
		/// Index marks of the dictation (milliseconds).
		/// </summary>
		public int[] IndexMarks
		{
			get { return mainHistory.IndexMark.ToArray(); }
		}

		/// <summary>
		/// Verbal comments of the dictation.
		/// </summary>
		public DssVerbalComment[] VerbalComments
		{
			get { return mainHistory.VerbalComment.ToList().ToArray(); }
		}

		#endregion

		#region オープン・クローズ

		/// <summary>
		/// Opens a dictation with its instruction comment, if it has one.
		/// </summary>
		/// <param name="filePath">The dictation file</param>
		/// <param name="mode">Normal: play only; Edit: edits are saved when closing; EditDirect: each edit is saved at once</param>
		public ResultCode Open(string filePath, OpenMode mode)
		{
			MethodBase method = MethodInfo.GetCurrentMethod();
			if(objMainPlayControl != null)
			{
				PlayerLog.Warn(method, ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(method, PlayerLog.Args(filePath, mode));
			try
			{
				using(DssHeaderControl header = DssHeaderControl.GetHeaderControl(filePath, false))
				{
					mainHistory.Load(new IndexMarkList(header.IndexMarks), new VerbalCommentList(header.VerbalComments));
				}
				objMainPlayControl = AudioProcWrapper.OpenControl(filePath);
				mainFile = new PlayerFilePath();
				mainFile.CurrentPath = filePath;
				openMode = mode;
				WorkItemProperties item;
				new DictationXML(filePath, WorkItemKind.Dictation).LoadFromManageFile(out item);
				objOpenDictation = item ?? new WorkItemProperties(WorkItemKind.Dictation);
				objOpenDictation.FolderPath = Path.GetDirectoryName(filePath);
				objOpenDictation.FileName = Path.GetFileName(filePath);
				icHistory.Clear();
				string commentPath = FileOperationUtilities.GetInstructionCommentFileName(filePath);
				if(File.Exists(commentPath))
				{
					objInstructionPlayControl = AudioProcWrapper.OpenControl(commentPath);
					commentFile = new PlayerFilePath();
					commentFile.CurrentPath = commentPath;
				}
				objCurrentPlayControl = objMainPlayControl;
				objCurrentPlayControl.SetSpeakerDevice(speakerName);
				objCurrentPlayControl.SetVolume(speakerVolume);
				objCurrentPlayControl.SetMute(speakerMute);
				objCurrentPlayControl.SetSpeedControlValue(speedControlValue);
				objCurrentPlayControl.SetToneControlValue(toneControlValue, 100);
				objCurrentPlayControl.SetNoiseCancelValue(noiseCancelerValue);
				objCurrentPlayControl.SetChannelSeparatorValue(channelSeparaterValue);
				if(IsEditMode())
				{
					((IRecControl)objCurrentPlayControl).SetMicrophoneDevice(microphoneName);
					((IRecControl)objCurrentPlayControl).SetMicrophoneLevel(microphoneLevel);
				}
				lock(openPlayers)
				{
					openPlayers.Add(this);
				}
			}
			catch(Exception e)
			{
				PlayerLog.Error(method, filePath, e);
				Reset();
				return ResultCode.E_FAIL;
			}
			CallUpdateDuration(Duration);
			CallUpdatePosition(Position);
			CallUpdateIndexMark();
			CallUpdateVerbalComment();
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Closes the dictation; in Edit mode its recordings are saved first.
		/// </summary>
		public ResultCode Close()
		{
			MethodBase method = MethodInfo.GetCurrentMethod();
			if(objMainPlayControl == null)
			{
				PlayerLog.Warn(method, ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(method, PlayerLog.Args());
			ResultCode result = Stop();
			if(openMode == OpenMode.Edit)
			{
				result = SaveFiles();
			}
			lock(openPlayers)
			{
				openPlayers.Remove(this);
			}
			Reset();
			PlayerLog.FailedError(result, method, result.ToString());
			return result;
		}

		/// <summary>
		/// Closes the dictation if one is open.
		/// </summary>
		public void Dispose()
		{
			if(objMainPlayControl != null)
			{
				Close();
			}
		}

		/// <summary>
		/// Closes the dictation in every player that has it open (before the file is deleted or
		/// replaced).
		/// </summary>
		public static void CloseDictationWithAllPlayer(string filePath)
		{
			Player[] players;
			lock(openPlayers)
			{
				players = openPlayers.ToArray();
			}
			foreach(Player player in players)
			{
				if(string.Equals(player.mainFile.CurrentPath, filePath, StringComparison.OrdinalIgnoreCase))
				{
					player.Close();
				}
			}
		}

		private void Reset()
		{
			objCurrentPlayControl = null;
			objMainPlayControl = null;
			objInstructionPlayControl = null;
			mainFile = null;
			commentFile = null;
			objOpenDictation = null;
			recordingInfo = null;
			mainHistory.Clear();
			icHistory.Clear();
			playerState = PlayerState.Stop;
			previousState = PlayerState.Stop;
			erasePosition = int.MinValue;
			verbalCommentPosition = int.MinValue;
			verbalCommentOnlyRecording = false;
		}

		#endregion

		#region 再生・停止・録音

		/// <summary>
		/// Plays from the current position.
		/// </summary>
		public ResultCode Play()
		{
			if(objCurrentPlayControl == null || playerState == PlayerState.Rec)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());
			objCurrentPlayControl.Play();
			playerState = PlayerState.Play;
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Stops playing, winding or recording; a recording is put into the dictation.
		/// </summary>
		public ResultCode Stop()
		{
			if(objCurrentPlayControl == null)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());
			bool recording = playerState == PlayerState.Rec;
			objCurrentPlayControl.Stop();
			playerState = PlayerState.Stop;
			ResultCode result = recording ? EndRecording() : ResultCode.SUCCESS;
			CallUpdatePosition(Position);
			return result;
		}

		/// <summary>
		/// Records from the current position (the recording is inserted there).
		/// </summary>
		public ResultCode Rec()
		{
			if(!IsEditMode() || (playerState != PlayerState.Stop && playerState != PlayerState.Play))
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());
			objCurrentPlayControl.Stop();
			recordingInfo = new RecordingInfo(Position, Duration);
			((IRecControl)objCurrentPlayControl).Rec();
			playerState = PlayerState.Rec;
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// Puts what was recorded into the marks and comments: those after the start move by the
		/// recorded length, those added while recording join them; a verbal comment still open
		/// ends here.
		/// </summary>
		private ResultCode EndRecording()
		{
			int start = recordingInfo.StartPosition;
			int length = Duration - recordingInfo.StartDuration;
			if(verbalCommentPosition >= 0)
			{
				int position = Position;
				recordingInfo.CurrentDuration = Duration;
				recordingInfo.CurrentPosition = position;
				if(Math.Min(verbalCommentPosition, position) < Math.Max(verbalCommentPosition, position))
				{
					recordingInfo.AddVerbalComment(new DssVerbalComment(Math.Min(verbalCommentPosition, position), Math.Max(verbalCommentPosition, position)));
				}
				verbalCommentPosition = int.MinValue;
			}
			if(!IsInstructionCommentPlay())
			{
				mainHistory.PlayInfo.Position = start;
				mainHistory.Backup();
				mainHistory.IndexMark.Insert(start, length);
				mainHistory.VerbalComment.Insert(start, length);
				foreach(int mark in recordingInfo.IndexMark.ToArray())
				{
					mainHistory.IndexMark.Add(mark);
				}
				foreach(DssVerbalComment comment in recordingInfo.VerbalComment.ToList())
				{
					mainHistory.VerbalComment.Add(comment);
				}
				mainHistory.IsEdited = true;
				CallUpdateIndexMark();
				CallUpdateVerbalComment();
				WriteHeaderInfo();
			}
			else
			{
				icHistory.PlayInfo.Position = start;
				icHistory.Backup();
			}
			CallUpdateDuration(Duration);
			return SaveForEditDirect();
		}

		/// <summary>
		/// Ends a recording without keeping its audio: the engine takes it back, and the position
		/// returns to where it started.
		/// </summary>
		private ResultCode CancelRecording()
		{
			objCurrentPlayControl.Stop();
			playerState = PlayerState.Stop;
			ResultCode result = ((IRecControl)objCurrentPlayControl).Undo() >= 0 ? ResultCode.SUCCESS : ResultCode.E_FAIL;
			Position = recordingInfo.StartPosition;
			CallUpdateDuration(Duration);
			CallUpdatePosition(Position);
			return result;
		}

		/// <summary>
		/// 早送りを開始または終了する (cue while playing, fast forward otherwise; at the end the
		/// state before it comes back).
		/// </summary>
		/// <param name="enable">true：開始、false：終了</param>
		public ResultCode FastForward(bool enable)
		{
			if(objCurrentPlayControl == null)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args(enable));
			PlayerState commandPlayerState = PlayerState.Stop;
			if(enable)
			{
				bool playing = playerState == PlayerState.Play || playerState == PlayerState.CUE || playerState == PlayerState.REV;
				commandPlayerState = playing ? PlayerState.CUE : PlayerState.FF;
			}
			if(playerState == PlayerState.Play || playerState == PlayerState.Rec)
			{
				previousState = PlayerState.Play;
			}
			else if(playerState == PlayerState.Stop)
			{
				previousState = PlayerState.Stop;
			}
			else if(!enable)
			{
				commandPlayerState = previousState;
			}
			return SetSeekCommnad(enable, commandPlayerState);
		}

		/// <summary>
		/// Starts winding (FF, CUE: forward; REW, REV: backward) or, when it ends, goes to the
		/// given state (Play or Stop). A recording is stopped first.
		/// </summary>
		private ResultCode SetSeekCommnad(bool enable, PlayerState state)
		{
			if(playerState == PlayerState.Rec)
			{
				Stop();
			}
			if(state == PlayerState.FF || state == PlayerState.CUE)
			{
				objCurrentPlayControl.FastForward();
			}
			else if(state == PlayerState.REW || state == PlayerState.REV)
			{
				objCurrentPlayControl.Rewind();
			}
			else if(state == PlayerState.Play)
			{
				objCurrentPlayControl.Play();
			}
			else
			{
				objCurrentPlayControl.Stop();
			}
			playerState = state;
			CallUpdatePosition(Position);
			return ResultCode.SUCCESS;
		}

		#endregion

		#region 実行可否

		private bool IsEditMode()
		{
			return objCurrentPlayControl != null && (openMode == OpenMode.Edit || openMode == OpenMode.EditDirect);
		}

		private bool IsStopOrPlay()
		{
			return playerState == PlayerState.Stop || playerState == PlayerState.Play;
		}

		/// <summary>
		/// Rewind and review: whenever a dictation is open (a recording is stopped first).
		/// </summary>
		private bool IsExecuteRewind(RewindAction action)
		{
			return objCurrentPlayControl != null;
		}

		/// <summary>
		/// Partial erase, undo, redo: edit modes, not while recording or winding; undo and redo
		/// only when stopped; the end of an erase only after its start.
		/// </summary>
		private bool IsExecuteStartPartialErase()
		{
			return IsEditMode() && IsStopOrPlay();
		}

		private bool IsExecuteEndPartialErase()
		{
			return IsEditMode() && IsStopOrPlay() && erasePosition != int.MinValue;
		}

		private bool IsExecuteUndo()
		{
			return IsEditMode() && playerState == PlayerState.Stop;
		}

		private bool IsExecuteRedo()
		{
			return IsEditMode() && playerState == PlayerState.Stop;
		}

		/// <summary>
		/// Verbal comments belong to the dictation, not to its instruction comment: edit modes;
		/// started when stopped, playing or recording, ended while recording.
		/// </summary>
		private bool IsExecuteStartVerbalComment()
		{
			return IsEditMode() && !IsInstructionCommentPlay() && (IsStopOrPlay() || playerState == PlayerState.Rec);
		}

		private bool IsExecuteEndVerbalComment()
		{
			return IsEditMode() && !IsInstructionCommentPlay() && playerState == PlayerState.Rec;
		}

		/// <summary>
		/// Moving: not while recording; to marks and comments only in the dictation.
		/// </summary>
		private bool IsExecuteMovePosition()
		{
			return objCurrentPlayControl != null && playerState != PlayerState.Rec;
		}

		private bool IsExecuteMoveIndexMark()
		{
			return IsExecuteMovePosition() && !IsInstructionCommentPlay();
		}

		private bool IsExecuteMoveVerbalComment()
		{
			return IsExecuteMovePosition() && !IsInstructionCommentPlay();
		}

		/// <summary>
		/// Index marks: edit modes, in the dictation; added also while recording.
		/// </summary>
		private bool IsExecuteAddIndexMark()
		{
			return IsEditMode() && !IsInstructionCommentPlay() && (IsStopOrPlay() || playerState == PlayerState.Rec);
		}

		private bool IsExecuteRemoveIndexMark()
		{
			return IsEditMode() && !IsInstructionCommentPlay() && IsStopOrPlay();
		}

		/// <summary>
		/// Switching to the instruction comment: not while recording; in play-only mode only when
		/// there is one.
		/// </summary>
		private bool IsExecuteChangeInstructionCommentPlay()
		{
			return objCurrentPlayControl != null && playerState != PlayerState.Rec &&
				(IsEditMode() || objInstructionPlayControl != null);
		}

		private bool IsExecuteDeleteInstructionComment()
		{
			return IsEditMode() && playerState != PlayerState.Rec && objInstructionPlayControl != null;
		}

		#endregion

		#region インデックスマーク・ボイスコメントの検索

		private ResultCode GetNextIndexMark(out int position, bool loop)
		{
			return FindPoint(mainHistory.IndexMark.Next, -1, loop, out position);
		}

		private ResultCode GetPreviousIndexMark(out int position, bool loop)
		{
			return FindPoint(mainHistory.IndexMark.Previous, int.MaxValue, loop, out position);
		}

		private ResultCode GetNextVerbalComment(out int position, bool loop)
		{
			return FindPoint(mainHistory.VerbalComment.Next, -1, loop, out position);
		}

		private ResultCode GetPreviousVerbalComment(out int position, bool loop)
		{
			return FindPoint(mainHistory.VerbalComment.Previous, int.MaxValue, loop, out position);
		}

		/// <summary>
		/// The point find gives from the current position; with loop, from wrapFrom (the other end)
		/// when there is none.
		/// </summary>
		private ResultCode FindPoint(Func<int, int> find, int wrapFrom, bool loop, out int position)
		{
			position = find(Position);
			if(position < 0 && loop)
			{
				position = find(wrapFrom);
			}
			return position < 0 ? ResultCode.E_NOT_FOUND : ResultCode.SUCCESS;
		}

		/// <summary>
		/// The nearer of two points found going forward (backward) from the current position: one
		/// ahead (behind) wins over one that wrapped around; else the nearer of the two.
		/// </summary>
		private int NearerPoint(int first, int second, bool forward)
		{
			int position = Position;
			bool firstAhead = forward ? first > position : first < position;
			bool secondAhead = forward ? second > position : second < position;
			if(firstAhead != secondAhead)
			{
				return firstAhead ? first : second;
			}
			return forward ? Math.Min(first, second) : Math.Max(first, second);
		}

		#endregion

		#region ファイル

		/// <summary>
		/// Writes the index marks and verbal comments into the dictation's header and its
		/// management file.
		/// </summary>
		private void WriteHeaderInfo()
		{
			try
			{
				using(DssHeaderControl header = DssHeaderControl.GetHeaderControl(mainFile.CurrentPath, false))
				{
					header.IndexMarks = mainHistory.IndexMark.ToArray();
					header.VerbalComments = mainHistory.VerbalComment.ToList().ToArray();
				}
				objOpenDictation.IndexMark = new List<int>(mainHistory.IndexMark.ToArray());
				objOpenDictation.VerbalComment = mainHistory.VerbalComment.ToList();
				UpdateManageFile(xml =>
				{
					xml.IndexMark = objOpenDictation.IndexMark;
					xml.VerbalComment = objOpenDictation.VerbalComment;
				});
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), mainFile.CurrentPath, e);
			}
		}

		/// <summary>
		/// In EditDirect mode writes the recordings to their files now.
		/// </summary>
		private ResultCode SaveForEditDirect()
		{
			return openMode == OpenMode.EditDirect ? SaveFiles() : ResultCode.SUCCESS;
		}

		/// <summary>
		/// Writes the dictation's samples, and the instruction comment's when it has any (else its
		/// file is deleted), to their files, and the recording time and comment name to the management file.
		/// </summary>
		private ResultCode SaveFiles()
		{
			try
			{
				((IRecControl)objMainPlayControl).Save(mainFile.CurrentPath);
				uint duration;
				objMainPlayControl.GetDuration(out duration);
				objOpenDictation.RecordingTime = (int)duration;
				if(HasInstructionComment())
				{
					((IRecControl)objInstructionPlayControl).Save(commentFile.CurrentPath);
					objOpenDictation.InstructionCommentName = Path.GetFileName(commentFile.CurrentPath);
				}
				else if(commentFile != null)
				{
					// The comment was deleted (or is empty): its file and its name go.
					DeleteFile(commentFile.CurrentPath);
					objOpenDictation.InstructionCommentName = string.Empty;
				}
				UpdateManageFile(xml =>
				{
					xml.RecordingTime = objOpenDictation.RecordingTime;
					xml.InstructionCommentName = objOpenDictation.InstructionCommentName;
				});
				return ResultCode.SUCCESS;
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), mainFile.CurrentPath, e);
				return ResultCode.E_FAIL;
			}
		}

		/// <summary>
		/// Changes the dictation's management file, when it has one, under its lock.
		/// </summary>
		private void UpdateManageFile(Action<DictationXML> change)
		{
			DictationXML xml = new DictationXML(mainFile.CurrentPath, WorkItemKind.Dictation);
			xml.Lock();
			try
			{
				if(xml.LoadFromManageFile())
				{
					change(xml);
					xml.Save(objOpenDictation);
				}
			}
			finally
			{
				xml.Unlock();
			}
		}

		private void DeleteFile(string path)
		{
			if(File.Exists(path))
			{
				File.Delete(path);
			}
		}

		/// <summary>
		/// A new, empty recording in the format given, for the file at path; null when the engine
		/// cannot make one.
		/// </summary>
		private IRecControl NewRecControl(AUDIOFORMAT format, string path)
		{
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args(format.SamplesPerSec, path));
			try
			{
				return AudioProcWrapper.NewControl(format);
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), path, e);
				return null;
			}
		}

		#endregion
	}
}
