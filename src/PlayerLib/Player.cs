/*
 * Playback-seek and editing operations of the player: rewind/review, partial erase, undo/redo,
 * verbal comments, index marks, jumps between marks, switching to the instruction comment, and
 * speaker enumeration. Almost every public method first asks a matching IsExecute… check and
 * returns ILLEGAL_CALL with a warning log when it refuses. Editing paths work on
 * objCurrentPlayControl cast to IRecControl, then update mainHistory or icHistory depending on
 * whether instruction-comment play is active. They then raise the CallUpdate… notifications and,
 * for the main dictation, write the header. Two-step edits keep their start point in erasePosition
 * or verbalCommentPosition between calls; both are reset to int.MinValue to mean nothing pending.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Reflection;

using DSS.Common;
using DSS.DeviceOperation;
using DSS.DictationLib;
using DSS.DssFormat;
using DSS.FileOperationLib;

namespace DSS.PlayerLib
{
	/// <summary>
	/// プレイヤークラス
	/// </summary>
	public sealed partial class Player : IDisposable
	{
		#region 再生制御

		#region 早送り・早戻し

		/// <summary>
		/// 早送り・早戻しを開始または終了する
		/// </summary>
		/// <param name="enable">true：開始、false：終了</param>
		/// <param name="action">RewindActionに定義された値</param>
		/// <returns>結果コード</returns>
		public ResultCode Rewind(bool enable, RewindAction action)
		{
			if(!IsExecuteRewind(action))
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			MethodBase method = MethodInfo.GetCurrentMethod();
			PlayerLog.Info(method, PlayerLog.Args(enable, action));
			
			// The default command is Stop. When enable is false, Stop is sent unless the switch
			// below replaces it with previousState.
			PlayerState commandPlayerState = PlayerState.Stop;
			if(enable)
			{
				// A Normal rewind becomes REV only while playback or a forward/backward seek is
				// running; from any other state it is a plain REW. A Review rewind is always REV.
				// Example: Normal from Stop gives REW, Normal from Play gives REV.
				if(action == RewindAction.Normal && (playerState==PlayerState.Play || playerState==PlayerState.CUE || playerState==PlayerState.REV))
				{
					commandPlayerState = PlayerState.REV;
				}
				else if(action == RewindAction.Review)
				{
					commandPlayerState = PlayerState.REV;
				}
				else
				{
					commandPlayerState = PlayerState.REW;
				}
			}
			// previousState is the state to return to when the seek ends. Play and Rec both store
			// Play, so ending a seek started during recording resumes playback, not recording.
			// Seek states leave previousState untouched, so switching between seeks keeps the
			// original state. Example: Play, then Rewind(true, Normal) stores Play; Rewind(false,
			// Normal) while in REV sends Play.
			switch(playerState)
			{
				case PlayerState.Play:
				case PlayerState.Rec:
					previousState = PlayerState.Play;
					break;
				case PlayerState.FF:
				case PlayerState.CUE:
				case PlayerState.REW:
				case PlayerState.REV:
					if(!enable)
					{
						commandPlayerState = previousState;
					}
					break;
				default:
					previousState = PlayerState.Stop;
					break;
			}
			// The method name is spelled as declared. Both the enable flag and the resolved target
			// state are passed on.
			return SetSeekCommnad(enable, commandPlayerState);
		}
		#endregion

		#endregion


		#region 編集操作

		#region 部分消去

		/// <summary>
		/// 部分消去を開始する
		/// </summary>
		public ResultCode StartPartialErase()
		{
			if(!IsExecuteStartPartialErase())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());

			// Only the start is recorded here. EndPartialErase pairs it with the position at that
			// moment, so the range can be marked in either direction.
			erasePosition = Position;
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// 部分消去を終了する
		/// </summary>
		public ResultCode EndPartialErase()
		{
			return EndPartialErase(false);
		}

		/// <summary>
		/// 部分消去を終了する
		/// </summary>
		/// <param name="cancel">前回の部分消去の開始位置をキャンセルする場合はtrue</param>
		public ResultCode EndPartialErase(bool cancel)
		{
			if(!IsExecuteEndPartialErase())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args(cancel));
			
			ResultCode result = ResultCode.E_FAIL;
			try
			{
				// 消去する前の情報を取得
				IRecControl objRecControl = (IRecControl)objCurrentPlayControl;
				// A cancel skips the erase, but the selection is still cleared and erasePosition
				// is still reset below.
				if(!cancel)
				{
					// Playback is stopped before reading Position, so the end of the range is
					// taken from a stopped cursor.
					Stop();
					int currentDuration = Position;
					// Ordering the two points lets the erase work in either direction. Example:
					// start 5000 and current 2000 select 2000..5000.
					int min = Math.Min(erasePosition, currentDuration);
					int max = Math.Max(erasePosition, currentDuration);
					objRecControl.SetSelection((uint)min, (uint)max);
					// A non-negative return from PartialErase is treated as success; anything else
					// gives E_FAIL without touching the history.
					if(objRecControl.PartialErase() >= 0)
					{
						// 消去後の情報に更新
						objCurrentPlayControl.SetPosition((uint)min);
						CallUpdateDuration(Duration);
						CallUpdatePosition(min);
						if(!IsInstructionCommentPlay())
						{
							// Snapshots taken before the change are compared afterwards, so
							// index-mark and verbal-comment notifications fire only when the lists
							// actually changed.
							IndexMarkList indexMark = mainHistory.IndexMark.Clone();
							VerbalCommentList verbalComment = mainHistory.VerbalComment.Clone();
							// The pre-erase position is written into PlayInfo before Backup, so
							// the backed-up state carries it; Undo later reads PlayInfo.Position
							// to place the cursor.
							mainHistory.PlayInfo.Position = currentDuration;
							mainHistory.Backup();
							// Index marks and verbal comments inside min..max are removed so the
							// lists match the shortened audio.
							mainHistory.IndexMark.RemoveRange(min, max, true);
							mainHistory.VerbalComment.RemoveRange(min, max, true);
							mainHistory.IsEdited = true;

							if(mainHistory.IndexMark.Compare(indexMark) != ResultCode.SUCCESS)
							{
								CallUpdateIndexMark();
							}
							if(mainHistory.VerbalComment.Compare(verbalComment) != ResultCode.SUCCESS)
							{
								CallUpdateVerbalComment();
							}
							// The header is rewritten after the list changes so the stored mark
							// and comment data follow the edit.
							WriteHeaderInfo();
						}
						else
						{
							// For the instruction comment only the position is stored before
							// Backup; its marks and comments are not handled here.
							icHistory.PlayInfo.Position = currentDuration;
							icHistory.Backup();
						}
						result = ResultCode.SUCCESS;

						// 録音編集BOXなら消去した音声を内容にあわせたファイルに上書き保存
						if(openMode == global::DSS.PlayerLib.OpenMode.EditDirect)
						{
							result = SaveForEditDirect();
						}
					}
					else
					{
						result = ResultCode.E_FAIL;
					}
				}
				else
				{
					result = ResultCode.SUCCESS;
				}
				// Both uint.MaxValue bounds clear the selection on the erase and cancel paths, so
				// a later edit does not reuse it. An exception skips this step.
				objRecControl.SetSelection(uint.MaxValue, uint.MaxValue);
			}
			catch(Exception e)
			{
				// If an exception comes after result was set to SUCCESS (for example from the
				// save), the result is downgraded so success is never reported after an exception.
				if(result == ResultCode.SUCCESS)
				{
					result = ResultCode.E_FAIL;
				}
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			// Reset on every path past the guard, including failure and exception, so the next
			// erase needs a new StartPartialErase.
			erasePosition = int.MinValue;
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		#endregion


		#region 取消・やり直し

		/// <summary>
		/// 取消を行う
		/// </summary>
		public ResultCode Undo()
		{
			if(!IsExecuteUndo())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			ResultCode result = ResultCode.E_FAIL;
			try
			{
				// 取消を行う前の情報を取得
				int currentDuration = Position;
				IRecControl objRecControl = (IRecControl)objCurrentPlayControl;
				// A negative return from the audio undo gives E_EDIT_UNDOREDO and leaves the
				// histories unchanged.
				if(objRecControl.Undo() >= 0)
				{
					// 取消後の情報に更新
					int newDuration = Duration;
					// The cursor is clamped to the new length because an undo can shorten the
					// audio. Example: Position 8000 and new Duration 6000 put the cursor at 6000.
					int min = Math.Min(Position, newDuration);
					objCurrentPlayControl.SetPosition((uint)min);
					CallUpdateDuration(newDuration);
					CallUpdatePosition(min);
					if(!IsInstructionCommentPlay())
					{
						IndexMarkList indexMark = mainHistory.IndexMark.Clone();
						VerbalCommentList verbalComment = mainHistory.VerbalComment.Clone();
						mainHistory.PlayInfo.Position = currentDuration;
						mainHistory.Undo();
						mainHistory.IsEdited = true;
						if(mainHistory.IndexMark.Compare(indexMark) != ResultCode.SUCCESS)
						{
							CallUpdateIndexMark();
						}
						if(mainHistory.VerbalComment.Compare(verbalComment) != ResultCode.SUCCESS)
						{
							CallUpdateVerbalComment();
						}
						WriteHeaderInfo();
						// After the history undo, the cursor goes to the position stored in the
						// restored history, clamped again to the new length.
						min = Math.Min(mainHistory.PlayInfo.Position, newDuration);
					}
					else
					{
						icHistory.PlayInfo.Position = currentDuration;
						icHistory.Undo();
						min = Math.Min(icHistory.PlayInfo.Position, newDuration);
					}
					// This second SetPosition replaces the temporary clamp made above with the
					// history-derived position.
					objCurrentPlayControl.SetPosition((uint)min);
					CallUpdatePosition(min);

					// 録音編集BOXなら取消した音声を内容にあわせたファイルに上書き保存
					result = SaveForEditDirect();
				}
				else
				{
					result = ResultCode.E_EDIT_UNDOREDO;
				}
			}
			catch(Exception e)
			{
				if(result == ResultCode.SUCCESS)
				{
					result = ResultCode.E_FAIL;
				}
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// やり直しを行う
		/// </summary>
		public ResultCode Redo()
		{
			if(!IsExecuteRedo())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			ResultCode result = ResultCode.E_FAIL;
			try
			{
				IRecControl objRecControl = (IRecControl)objCurrentPlayControl;
				if(objRecControl.Redo() >= 0)
				{
					// やり直し後の情報に更新
					int newDuration = Duration;
					// This works like Undo, except that Redo stores no current position in the
					// history before history.Redo.
					int min = Math.Min(Position, newDuration);
					objCurrentPlayControl.SetPosition((uint)min);
					CallUpdateDuration(newDuration);
					CallUpdatePosition(min);
					if(!IsInstructionCommentPlay())
					{
						IndexMarkList indexMark = mainHistory.IndexMark.Clone();
						VerbalCommentList verbalComment = mainHistory.VerbalComment.Clone();
						mainHistory.Redo();
						mainHistory.IsEdited = true;
						if(mainHistory.IndexMark.Compare(indexMark) != ResultCode.SUCCESS)
						{
							CallUpdateIndexMark();
						}
						if(mainHistory.VerbalComment.Compare(verbalComment) != ResultCode.SUCCESS)
						{
							CallUpdateVerbalComment();
						}
						WriteHeaderInfo();
						min = Math.Min(mainHistory.PlayInfo.Position, newDuration);
					}
					else
					{
						icHistory.Redo();
						min = Math.Min(icHistory.PlayInfo.Position, newDuration);
					}
					objCurrentPlayControl.SetPosition((uint)min);
					CallUpdatePosition(min);

					// 録音編集BOXならやり直した音声を内容にあわせたファイルに上書き保存
					result = SaveForEditDirect();
				}
				else
				{
					result = ResultCode.E_EDIT_UNDOREDO;
				}
			}
			catch(Exception e)
			{
				if(result == ResultCode.SUCCESS)
				{
					result = ResultCode.E_FAIL;
				}
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}
		#endregion


		#region ボイスコメント

		/// <summary>
		/// ボイスコメント編集を開始する（録音中は開始位置の設定のみ、それ以外は停止してボイスコメントのみの録音を開始する）
		/// </summary>
		public ResultCode StartVerbalComment()
		{
			if(!IsExecuteStartVerbalComment())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());
			ResultCode result = ResultCode.E_FAIL;

			// During recording only the start point is set, and only once. A second call while a
			// start is pending leaves result at E_FAIL.
			if(playerState == PlayerState.Rec)
			{
				if(verbalCommentPosition < 0)
				{
					verbalCommentPosition = Position;
					result = ResultCode.SUCCESS;
				}
			}
			else
			{
				// Outside recording the player is stopped first, so the comment starts at the
				// stopped position. The result is then whatever Rec returns.
				Stop();
				verbalCommentPosition = Position;
				// When not recording, the player is stopped and a recording is started that exists
				// only for the verbal comment.
				verbalCommentOnlyRecording = true;
				result = Rec();
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// ボイスコメント編集を終了する（編集を終了してボイスコメントを作成する）
		/// </summary>
		public ResultCode EndVerbalComment()
		{
			return EndVerbalComment(false);
		}

		/// <summary>
		/// ボイスコメント編集を終了する（ボイスコメント録音をキャンセルすることも可能）
		/// </summary>
		/// <param name="cancel">true：キャンセル、false：通常</param>
		public ResultCode EndVerbalComment(bool cancel)
		{
			if(!IsExecuteEndVerbalComment())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args(cancel));
			ResultCode result = ResultCode.E_FAIL;
			// Without a pending start (verbalCommentPosition is int.MinValue) nothing happens and
			// E_FAIL is returned.
			if(verbalCommentPosition >= 0)
			{
				if(!cancel)
				{
					// A recording made only for the comment is stopped here; stopping adds the comment.
					if(verbalCommentOnlyRecording)
					{
						verbalCommentOnlyRecording = false;
						result = Stop();
					}
					else
					{
						// As with partial erase, the two points are ordered. recordingInfo
						// receives the current duration and position before the comment is added.
						int currentDuration = Position;
						int min = Math.Min(verbalCommentPosition, currentDuration);
						int max = Math.Max(verbalCommentPosition, currentDuration);
						recordingInfo.CurrentDuration = Duration;
						recordingInfo.CurrentPosition = currentDuration;
						// A zero-length range adds nothing but still succeeds. Example: start 3000
						// and end 3000 give SUCCESS with no comment.
						if(min < max)
						{
							result = recordingInfo.AddVerbalComment(new DssVerbalComment(min, max));
							if(result == ResultCode.SUCCESS)
							{
								CallUpdateVerbalComment();
							}
						}
						else
						{
							result = ResultCode.SUCCESS;
						}
					}
				}
				else
				{
					// On cancel, a comment-only recording is discarded through CancelRecording;
					// otherwise only the pending start is dropped.
					result = verbalCommentOnlyRecording ? CancelRecording() : ResultCode.SUCCESS;
				}
				// Both flags are cleared on every path inside this block, so the next comment
				// starts fresh.
				verbalCommentPosition = int.MinValue;
				verbalCommentOnlyRecording = false;
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		#endregion


		#region インデックスマーク＆ボイスコメントへの移動

		/// <summary>
		/// 再生位置を先頭に移動する
		/// </summary>
		public ResultCode MoveTopPosition()
		{
			if(!IsExecuteMovePosition())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());

			ResultCode result = ResultCode.E_FAIL;
			int position = 0;
			// The setter's result is read back; notification and SUCCESS happen only if the player
			// really ended up at the target, otherwise E_FAIL.
			Position = position;
			if(Position == position)
			{
				CallUpdatePosition(position);
				result = ResultCode.SUCCESS;
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// 再生位置を終端に移動する
		/// </summary>
		public ResultCode MoveEndPosition()
		{
			if(!IsExecuteMovePosition())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());

			ResultCode result = ResultCode.E_FAIL;
			// Unlike MoveTopPosition, playback is stopped before jumping to the end. Duration is
			// read after the stop.
			Stop();
			int position = Duration;
			Position = position;
			if(Position == position)
			{
				CallUpdatePosition(position);
				result = ResultCode.SUCCESS;
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// インデックスマークの先頭位置に移動する
		/// </summary>
		public ResultCode MoveNextIndexMark()
		{
			if(!IsExecuteMoveIndexMark())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			int nextIndexMark = 0;
			// loopMovePosition is passed to the search. A non-SUCCESS search result is returned as
			// it is, with no move.
			ResultCode result = GetNextIndexMark(out nextIndexMark, loopMovePosition);
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), nextIndexMark.ToString());
				Position = nextIndexMark;
				if(Position == nextIndexMark)
				{
					CallUpdatePosition(nextIndexMark);
					result = ResultCode.SUCCESS;
				}
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// インデックスマークの先頭位置に移動する
		/// </summary>
		public ResultCode MovePreviousIndexMark()
		{
			if(!IsExecuteMoveIndexMark())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			int previousIndexMark = 0;
			ResultCode result = GetPreviousIndexMark(out previousIndexMark, loopMovePosition);
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), previousIndexMark.ToString());
				Position = previousIndexMark;
				if(Position == previousIndexMark)
				{
					CallUpdatePosition(previousIndexMark);
					result = ResultCode.SUCCESS;
				}
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// ボイスコメントの先頭位置に移動する
		/// </summary>
		public ResultCode MoveNextVerbalComment()
		{
			if(!IsExecuteMoveVerbalComment())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			int nextVerbalComment = 0;
			ResultCode result = GetNextVerbalComment(out nextVerbalComment, loopMovePosition);
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), nextVerbalComment.ToString());
				Position = nextVerbalComment;
				if(Position == nextVerbalComment)
				{
					CallUpdatePosition(nextVerbalComment);
					result = ResultCode.SUCCESS;
				}
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// ボイスコメントの先頭位置に移動する
		/// </summary>
		public ResultCode MovePreviousVerbalComment()
		{
			if(!IsExecuteMoveVerbalComment())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			int previousVerbalComment = 0;
			ResultCode result = GetPreviousVerbalComment(out previousVerbalComment, loopMovePosition);
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), previousVerbalComment.ToString());
				Position = previousVerbalComment;
				if(Position == previousVerbalComment)
				{
					CallUpdatePosition(previousVerbalComment);
					result = ResultCode.SUCCESS;
				}
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// インデックスマーク＆ボイスコメントの先頭位置に移動する（ループ設定がある場合は残りのポイントがなければ先頭へ移動する）
		/// </summary>
		public ResultCode MoveNextPoint(bool indexMark, bool verbalComment)
		{
			// An argument error is checked before state, so a call with both flags false always
			// gets E_INVALID_ARG.
			if(!indexMark && !verbalComment)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), ResultCode.E_INVALID_ARG.ToString());
				return ResultCode.E_INVALID_ARG;
			}
			bool indexMarkEnable = IsExecuteMoveIndexMark();
			bool verbalCommentEnable = IsExecuteMoveVerbalComment();
			if(!indexMarkEnable && !verbalCommentEnable)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			// Kinds whose moves are not allowed right now are dropped. If the caller asked only
			// for disallowed kinds, the result is ILLEGAL_CALL.
			if(!indexMarkEnable)
			{
				indexMark = false;
			}
			if(!verbalCommentEnable)
			{
				verbalComment = false;
			}
			if(!indexMark && !verbalComment)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			ResultCode result = ResultCode.SUCCESS;
			int nextPoint = 0;
			int nextIndexMark = 0;
			int nextVerbalComment = 0;
			// A kind with no next point drops out of the choice. If both drop out, the result is
			// E_NOT_FOUND.
			if(indexMark)
			{
				if(GetNextIndexMark(out nextIndexMark, loopMovePosition) != ResultCode.SUCCESS)
				{
					indexMark = false;
				}
			}
			if(verbalComment)
			{
				if(GetNextVerbalComment(out nextVerbalComment, loopMovePosition) != ResultCode.SUCCESS)
				{
					verbalComment = false;
				}
			}
			if(indexMark && verbalComment)
			{
				// When both kinds have a candidate, NearerPoint chooses between them. The flag is
				// true here and false in MovePreviousPoint.
				nextPoint = NearerPoint(nextIndexMark, nextVerbalComment, true);
			}
			else if(indexMark)
			{
				nextPoint = nextIndexMark;
			}
			else if(verbalComment)
			{
				nextPoint = nextVerbalComment;
			}
			else
			{
				result = ResultCode.E_NOT_FOUND;
			}
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), nextPoint.ToString());
				Position = nextPoint;
				if(Position == nextPoint)
				{
					CallUpdatePosition(nextPoint);
					result = ResultCode.SUCCESS;
				}
			}
			// Failures here are logged at warning level, since not finding a point is an ordinary
			// outcome.
			PlayerLog.FailedWarn(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// インデックスマーク＆ボイスコメントの先頭位置に移動する（ループ設定がある場合は前のポイントがなければ終端へ移動する）
		/// </summary>
		public ResultCode MovePreviousPoint(bool indexMark, bool verbalComment)
		{
			if(!indexMark && !verbalComment)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), ResultCode.E_INVALID_ARG.ToString());
				return ResultCode.E_INVALID_ARG;
			}
			bool indexMarkEnable = IsExecuteMoveIndexMark();
			bool verbalCommentEnable = IsExecuteMoveVerbalComment();
			if(!indexMarkEnable && !verbalCommentEnable)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			if(!indexMarkEnable)
			{
				indexMark = false;
			}
			if(!verbalCommentEnable)
			{
				verbalComment = false;
			}
			if(!indexMark && !verbalComment)
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			ResultCode result = ResultCode.SUCCESS;
			int previousPoint = 0;
			int previousIndexMark = 0;
			int previousVerbalComment = 0;
			// This mirrors MoveNextPoint, using the previous-point searches and NearerPoint with
			// false.
			if(indexMark)
			{
				if(GetPreviousIndexMark(out previousIndexMark, loopMovePosition) != ResultCode.SUCCESS)
				{
					indexMark = false;
				}
			}
			if(verbalComment)
			{
				if(GetPreviousVerbalComment(out previousVerbalComment, loopMovePosition) != ResultCode.SUCCESS)
				{
					verbalComment = false;
				}
			}
			if(indexMark && verbalComment)
			{
				previousPoint = NearerPoint(previousIndexMark, previousVerbalComment, false);
			}
			else if(indexMark)
			{
				previousPoint = previousIndexMark;
			}
			else if(verbalComment)
			{
				previousPoint = previousVerbalComment;
			}
			else
			{
				result = ResultCode.E_NOT_FOUND;
			}
			if(result == ResultCode.SUCCESS)
			{
				PlayerLog.Info(MethodInfo.GetCurrentMethod(), previousPoint.ToString());
				Position = previousPoint;
				if(Position == previousPoint)
				{
					CallUpdatePosition(previousPoint);
					result = ResultCode.SUCCESS;
				}
			}
			// As in MoveNextPoint, a missing point is logged only as a warning.
			PlayerLog.FailedWarn(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}
		#endregion


		#region インデックスマーク

		/// <summary>
		/// インデックスマークを追加する（現在の再生位置に追加）
		/// </summary>
		public ResultCode AddIndexMark()
		{
			// Uses the current position.
			return AddIndexMark(Position);
		}

		/// <summary>
		/// インデックスマークを追加する
		/// </summary>
		/// <param name="position">追加するインデックスマークの位置</param>
		public ResultCode AddIndexMark(int position)
		{
			if(!IsExecuteAddIndexMark())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			int duration = Duration;
			// Positions past the end are rejected; this check does not test for negative values.
			if(position > duration)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), ResultCode.E_INVALID_ARG.ToString());
				return ResultCode.E_INVALID_ARG;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), position.ToString());
			ResultCode result = ResultCode.E_FAIL;
			// During recording the mark goes to recordingInfo, which first gets the current
			// duration. In other states it goes into mainHistory.
			if(playerState == PlayerState.Rec)
			{
				recordingInfo.CurrentDuration = duration;
				result = recordingInfo.AddIndexMark(position);
			}
			else if(mainHistory.VerbalComment.Find(position) == -1)
			{
				result = mainHistory.IndexMark.Add(position);
				if(result == ResultCode.SUCCESS)
				{
					mainHistory.IsEdited = true;
					WriteHeaderInfo();
				}
			}
			if(result == ResultCode.SUCCESS)
			{
				CallUpdateIndexMark();
			}
			PlayerLog.FailedWarn(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// インデックスマークを削除する（現在の再生位置から削除）
		/// </summary>
		public ResultCode RemoveIndexMark()
		{
			// Uses the current position.
			return RemoveIndexMark(Position);
		}

		/// <summary>
		/// インデックスマークを削除する
		/// </summary>
		/// <param name="position">削除するインデックスマークの位置</param>
		public ResultCode RemoveIndexMark(int position)
		{
			if(!IsExecuteRemoveIndexMark())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			if(position > Duration)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), ResultCode.E_INVALID_ARG.ToString());
				return ResultCode.E_INVALID_ARG;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), position.ToString());
			// Marks are removed only from mainHistory; this method has no recording branch.
			ResultCode result = mainHistory.IndexMark.Remove(position);
			if(result == ResultCode.SUCCESS)
			{
				mainHistory.IsEdited = true;
				WriteHeaderInfo();
				CallUpdateIndexMark();
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}
		#endregion


		#region 指示者コメント

		/// <summary>
		/// 指示者コメント再生に移行する
		/// </summary>
		/// <param name="commentPlay">true：指示者コメント再生に移行する（初期値：false）</param>
		public ResultCode ChangeInstructionCommentPlay(bool commentPlay)
		{
			if(!IsExecuteChangeInstructionCommentPlay())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args(commentPlay));
			ResultCode result = ResultCode.E_FAIL;
			try
			{
				// Playback stops before the current control is swapped.
				Stop();
				if(commentPlay)
				{
					// オープン直後のIC初回再生時
					if(objInstructionPlayControl == null)
					{
						AUDIOFORMAT audioFormat;
						objMainPlayControl.GetAudioFormat(out audioFormat);
						PlayerFilePath filePath = new PlayerFilePath();
						filePath.CurrentPath = FileUtil.GetNewInstructionCommentPath(mainFile.CurrentPath);
						IRecControl objRecControl = NewRecControl(audioFormat, filePath.CurrentPath);
						if(objRecControl != null)
						{
							objInstructionPlayControl = (IPlayControl)objRecControl;
							commentFile = filePath;
							if(mainFile.CurrentPassword != null)
							{
								commentFile.CurrentPassword = mainFile.CurrentPassword;
							}
						}
						else
						{
							result = ResultCode.E_FAIL;
							// The throw sends control to the catch block with result still E_FAIL,
							// so the current control is left unchanged.
							throw new Exception();
						}
					}
					objCurrentPlayControl = objInstructionPlayControl;
				}
				else
				{
					objCurrentPlayControl = objMainPlayControl;
				}
				// The speaker, speed, tone, noise-cancel and channel-separator settings kept on
				// the Player are applied to the control that is now current.
				objCurrentPlayControl.SetSpeakerDevice(speakerName);
				objCurrentPlayControl.SetVolume(speakerVolume);
				objCurrentPlayControl.SetMute(speakerMute);
				objCurrentPlayControl.SetSpeedControlValue(speedControlValue);
				objCurrentPlayControl.SetToneControlValue(toneControlValue, 100);
				objCurrentPlayControl.SetNoiseCancelValue((int)noiseCancelerValue);
				objCurrentPlayControl.SetChannelSeparatorValue((int)channelSeparaterValue);
				// In the edit modes the control is used as a recorder, so the microphone device
				// and level are applied as well.
				if(openMode == OpenMode.Edit ||
				   openMode == OpenMode.EditDirect)
				{
					IRecControl objRecControl = (IRecControl)objCurrentPlayControl;
					objRecControl.SetMicrophoneDevice(microphoneName);
					objRecControl.SetMicrophoneLevel(microphoneLevel);
				}
				// Pending erase and verbal-comment starts are dropped, since they were positions
				// in the other audio.
				erasePosition = int.MinValue;
				verbalCommentPosition = int.MinValue;
				// All views are refreshed because duration, position, marks and comments now come
				// from the other control.
				CallUpdateDuration(Duration);
				CallUpdatePosition(Position);
				CallUpdateIndexMark();
				CallUpdateVerbalComment();
				result = ResultCode.SUCCESS;
			}
			catch(Exception e)
			{
				if(result == ResultCode.SUCCESS)
				{
					result = ResultCode.E_FAIL;
				}
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		/// <summary>
		/// 指示者コメントを再生中かどうか
		/// </summary>
		/// <returns>true：指示者コメント再生中、false：指示者コメントを再生していない</returns>
		public bool IsInstructionCommentPlay()
		{
			bool result = false;
			try
			{
				if(objInstructionPlayControl != null)
				{
					// True only when the instruction-comment control exists and is the current
					// one. An exception is logged and the result is false.
					if(objInstructionPlayControl.Equals(objCurrentPlayControl))
					{
						result = true;
					}
				}
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			return result;
		}

		/// <summary>
		/// 指示者コメントが存在するかどうか
		/// </summary>
		/// <returns>true：指示者コメントが存在する、false：指示者コメントは存在しない</returns>
		public bool HasInstructionComment()
		{
			bool result = false;
			try
			{
				if(objInstructionPlayControl != null)
				{
					uint ret = 0;
					// A control that exists but has zero duration counts as no instruction
					// comment.
					objInstructionPlayControl.GetDuration(out ret);
					if(ret > 0)
					{
						result = true;
					}
				}
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			return result;
		}

		/// <summary>
		/// 指示者コメントを削除する
		/// </summary>
		public ResultCode DeleteInstructionComment()
		{
			if(!IsExecuteDeleteInstructionComment())
			{
				PlayerLog.Warn(MethodInfo.GetCurrentMethod(), ResultCode.ILLEGAL_CALL.ToString());
				return ResultCode.ILLEGAL_CALL;
			}
			PlayerLog.Info(MethodInfo.GetCurrentMethod(), PlayerLog.Args());
			ResultCode result = ResultCode.E_FAIL;
			try
			{
				// The state is captured before the switch below, because after that switch
				// IsInstructionCommentPlay returns false.
				bool commentPlay = IsInstructionCommentPlay();
				if(IsInstructionCommentPlay())
				{
					objCurrentPlayControl = objMainPlayControl;
				}
				if(objInstructionPlayControl != null)
				{
					// The COM object is released only when it really is one, and then the
					// reference is dropped, so the next ChangeInstructionCommentPlay(true) creates
					// a new control.
					if(Marshal.IsComObject(objInstructionPlayControl)) Marshal.ReleaseComObject(objInstructionPlayControl);
					objInstructionPlayControl = null;
				}
				// The instruction-comment history is cleared in every open mode.
				icHistory.Clear();
				// The file on disk and its association with the dictation are removed only in
				// EditDirect mode; in Edit mode they go when the dictation is saved.
				if(openMode == OpenMode.EditDirect)
				{
					if(commentFile.CurrentPath != null)
					{
						DeleteFile(commentFile.CurrentPath);
					}
					commentFile = null;
					if(FileOperation.Instance != null)
					{
						FileOperation.Instance.RemoveAssociateInstructionComment(objOpenDictation);
					}
				}
				// If the comment was playing, ChangeInstructionCommentPlay(false) reapplies the
				// device settings and refreshes the views for the main audio. Its result becomes
				// this method's result.
				if(commentPlay)
				{
					result = ChangeInstructionCommentPlay(false);
				}
				else
				{
					result = ResultCode.SUCCESS;
				}
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			return result;
		}
		#endregion

		#endregion


		#region デバイス操作

		/// <summary>
		/// スピーカデバイスの総数を取得する
		/// </summary>
		/// <returns>デバイスの総数（デバイスの取得に失敗した場合は0が返る）</returns>
		public int GetAllSpeakerDeviceCount()
		{
			// Returns the total stored by the last GetSpeakerDevices call that got an enumerator;
			// it does not enumerate devices itself.
			return speakerDeviceCount;
		}

		/// <summary>
		/// スピーカデバイス一覧を取得する
		/// </summary>
		/// <param name="devices">デバイス一覧</param>
		/// <param name="type">デバイスのタイプ</param>
		/// <returns>成功した場合はResultCode.SUCCESS、指定した種類のデバイスが見つからない場合はResultCode.E_NO_DEVICE</returns>
		public ResultCode GetSpeakerDevices(out string[] devices, DeviceType type)
		{
			// An empty array is assigned first, so the out value is never null, even on error.
			devices = new string[0];
			MethodBase method = MethodInfo.GetCurrentMethod();
			PlayerLog.Info(method, PlayerLog.Args(type));

			ResultCode result = ResultCode.E_NO_DEVICE;
			try
			{
				IEnumSpeakerDevice objEnumSpearker = AudioProcWrapper.GetEnumSpeakerDevice();
				if(objEnumSpearker != null)
				{
					StringCollection collection = new StringCollection();
					int count = objEnumSpearker.GetCount();
					for(int i=0 ; i<count ; i++)
					{
						string name;
						objEnumSpearker.GetDeviceName(i, out name);
						// Each name is classified with AudioUtilities.IsCompanyDevice. All keeps
						// every device, Company keeps matches and Other keeps non-matches.
						bool companyResult = AudioUtilities.IsCompanyDevice(name);
						if(type == DeviceType.All ||
	 					   (type == DeviceType.Company && companyResult == true) ||
						   (type == DeviceType.Other && companyResult == false))
						{
							collection.Add(name);
						}
					}
					// If no device passes the filter, the result stays E_NO_DEVICE. A null
					// enumerator gives E_FAIL instead.
					if(collection.Count > 0)
					{
						devices = new string[collection.Count];
						collection.CopyTo(devices, 0);
						result = ResultCode.SUCCESS;
					}
					// The stored count is the unfiltered total, not the number of names returned.
					speakerDeviceCount = count;
					// The enumerator is released only if it is a COM object. An exception inside
					// the loop skips this release and the count update.
					if(Marshal.IsComObject(objEnumSpearker)) Marshal.ReleaseComObject(objEnumSpearker);
				}
				else
				{
					result = ResultCode.E_FAIL;
				}
			}
			catch(Exception e)
			{
				PlayerLog.Error(MethodInfo.GetCurrentMethod(), string.Empty, e);
			}
			PlayerLog.FailedError(result, MethodInfo.GetCurrentMethod(), result.ToString());
			return result;
		}

		#endregion
	}
}
