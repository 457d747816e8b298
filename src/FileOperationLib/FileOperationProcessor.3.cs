/*
 * Turns received files into management items, parses GUID-prefixed names, finds free sequential
 * names and adds document-tray extensions to the receive settings. Option-change events for
 * folders are queued as UPDATEFOLDER records in folderUpdateList under a lock. Changes to the
 * refresh interval restart the auto-refresh thread. FolderUpdateNotify runs directly from
 * ApplyOptionSetting, or from the timer on the context captured in mainThreadContext. It swaps out
 * the queue and applies it together with any pending subFolderRequest, in order: removals, design
 * reload, path moves, renames, additions, sync notifications, encryption and transcription-tray
 * notices.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

using DSS.FileOperationLib.Log;
using DSS.FolderLib;
using DSS.FileOperationLib.Helper;
using OptionManagement;
using DSS.DictationLib;
using System.Collections.Generic;
using DSS.FileOperationLib.Properties;
using System.Threading;
using System.Windows.Forms;
using DSSLicenseIDCheck = FileOperationComponentFacade.Constants.DSSLicenseIDCheck;

namespace DSS.FileOperationLib {
	/// <summary>
	/// 管理ファイル操作プロセッサクラス
	/// </summary>
	internal partial class FileOperationProcessor {

		/// <summary>
		/// 管理ファイルを作成して、NotificationTray or DictationTrayに登録します
		/// </summary>
		/// <param name="receivedFile">追加する元ファイル</param>
		/// <param name="targetItem">作成された管理ファイル</param>
		/// <param name="licenseIDCheck">ライセンスIDチェック</param>
		/// <returns>成功したか</returns>
		private bool CrateNewManageFile(string receivedFile,
			out WorkItemProperties targetItem, DSSLicenseIDCheck licenseIDCheck) {

			// ret starts false and every branch overwrites it; the final else also nulls
			// targetItem, because an out parameter must be assigned on every path.
			bool ret = false;

			// Document側で登録制限される拡張子はDictation側では取っておく
			List<string> exts = new List<string>();
			// Path.GetExtension keeps the dot, so a received "memo.wav" gives the single-entry
			// list [".WAV"], and a name without an extension gives [""].
			exts.Add(Path.GetExtension(receivedFile).ToUpper());

			// The Document module builds against the Document target, and the Transcription module
			// against Dictation with the license check passed through; any other module type
			// creates nothing and returns false.
			if (MyModuleType == ModuleType.DSSDocumentModule) {
				ret = MakeNewWorkItemPropertyFromOriginalFile(receivedFile,
					FoldersTargetFile.Document, exts, true, out targetItem);
			} else if (MyModuleType == ModuleType.TranscriptionModule) {
				// Only the transcription path supplies the extra false argument and
				// licenseIDCheck.
				ret = MakeNewWorkItemPropertyFromOriginalFile(receivedFile,
					FoldersTargetFile.Dictation, exts, true, out targetItem, false, licenseIDCheck);
			} else {
				targetItem = null;
				ret = false;
			}
			return ret;
		}

		/// <summary>
		/// Overload for callers that need only the original name; the GUID and status outputs are
		/// discarded.
		/// </summary>
		private bool AnalyzeFileFormat(bool isMail, string fileName, out string originalName) {
			string guid;
			string stat;
			return this.AnalyzeFileFormat(isMail, fileName, out guid, out stat, out originalName);
		}

		/// <summary>
		/// Mail names are parsed as GUID_name and other names as GUID_X_name, where X is one
		/// letter. For example, "12345678-1234-1234-1234-123456789abc_A_report.doc" gives the GUID
		/// part, stat "A" and originalName "report.doc". A name that does not match still returns
		/// true, with guid and stat null, so true means "no error" rather than "prefix found".
		/// </summary>
		private bool AnalyzeFileFormat(bool isMail, string fileName, out string guid, out string stat, out string originalName) {
			guid = null;
			stat = null;
			// These defaults let a non-matching name return with its name unchanged.
			originalName = fileName;
			try {
				if (isMail) {
					// GUID_filename形式かどうか。
					if (false == Regex.IsMatch(fileName, @"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}_.+")) {
						// The pattern needs 8-4-4-4-12 hex digits, an underscore and at least one
						// more character, so "GUID_" alone does not match and is returned as-is.
						return true; // 規定のフォーマットになく、正常処理扱い
					}
					int nUnderbar1 = 0;
					// A GUID is made only of hex digits and hyphens, so after a match the first
					// underscore is always at index 36.
					nUnderbar1 = fileName.IndexOf('_');
					guid = fileName.Substring(0, nUnderbar1);
					// Only the GUID and its underscore are removed; later underscores stay, so
					// "GUID_my_file.wav" gives "my_file.wav".
					fileName = fileName.Remove(0, nUnderbar1 + 1);
					originalName = fileName;
					return true;
				} else {
					// GUID_stat_filename形式かどうか。
					if (false == Regex.IsMatch(fileName, @"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}_[a-zA-Z]{1}_.+")) {
						// Non-mail names must have exactly one letter between two underscores
						// after the GUID, for example "GUID_A_x.doc"; "GUID_AB_x.doc" does not
						// match.
						return true; // 規定のフォーマットになく、正常処理扱い
					}
					//ファイル名からGUIDを抽出する
					int nUnderbar1 = 0;
					nUnderbar1 = fileName.IndexOf('_');
					guid = fileName.Substring(0, nUnderbar1);
					fileName = fileName.Remove(0, nUnderbar1 + 1);
					// With the GUID removed, the next underscore sits at index 1 because the
					// status is one letter, so stat is that letter.
					int nUnderbar2 = fileName.IndexOf('_');
					stat = fileName.Substring(0, nUnderbar2);
					fileName = fileName.Remove(0, nUnderbar2 + 1);
					originalName = fileName;
					return true;// 正常処理
				}
			} catch {
				// Any exception returns false; the outputs keep whatever values were assigned
				// before the failure.
				return false;// 異常処理
			}
		}

		/// <summary>
		/// 管理ファイルのサフィックスチェック
		/// </summary>
		/// <param name="strFilename">ファイル名</param>
		/// <returns>true: 正常、false: 異常</returns>
		private static bool CheckManagementFileSuffix(string strFilename) {
			// 拡張子が間違っている場合はエラーにする
			if (strFilename.Length >= ".xml.xml".Length && strFilename.EndsWith(".xml.xml", true, null)) {
				// The doubled suffix is compared ignoring case, so "Job.XML.xml" returns false
				// while "Job.xml" returns true.
				return false;
			}
			return true;
		}

		/// <summary>
		/// 渡されたオリジナルファイル名(path込み)にシーケンシャルな番号を付与してパスを返す
		/// </summary>
		/// <param name="dest">出力パス</param>
		/// <param name="source">元のパス(Idenal.xml)</param>
		/// <returns>結果</returns>
        private static ResultCode GetSequentialName(out string dest, string source) {
			// dest starts as source, so the path comes back unchanged when no renaming is needed.
			dest = source;
			// A null source returns the code -100000 with dest null.
			if (source == null) {
				//何かおかしおい・・
				return (ResultCode)(-100000);
			}

			string dir = System.IO.Path.GetDirectoryName(source);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(source);
			string extension = Path.GetExtension(source);
			// Rebuilding the name from its parts gives the same file name as source; the parts are
			// kept to form numbered candidates.
			string filename = String.Format("{0}{1}", fileNameWithoutExtension, extension);

			string souruceDestination = Path.Combine(dir, filename);
			// ファイルが存在してない場合は短絡的に終了する
			if (!File.Exists(souruceDestination)) {
				// If the source path is free, it is used as-is.
				return ResultCode.SUCCESS;
			}

			ResultCode ret = (ResultCode)(-100000);
			// Tries name~1.ext, name~2.ext and so on, and takes the first one that does not exist.
			// For example, with C:\in\a.xml and C:\in\a~1.xml both present, dest becomes
			// C:\in\a~2.xml. If every candidate up to 999998 exists, ret stays -100000 and dest
			// stays source.
			for (int i = 1; i < 999999; i++) {

				// The extension keeps its dot, so the format gives "a~1.xml" and not "a~1xml".
				string outputFileName = String.Format("{0}~{1}{2}", fileNameWithoutExtension, i, extension);
				string outputFileName_path = Path.Combine(dir, outputFileName);

				// ファイルが存在してない場合はループ終了する
				if (!File.Exists(outputFileName_path)) {
					dest = outputFileName_path;
					ret = ResultCode.SUCCESS;
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Document側に、書類トレイで受付可能拡張子を追加する。
		///
		/// ※J側の状態にするのみ
		///
		/// </summary>
		internal ResultCode AdjustOptionSetting_DM_ReceiveExtention() {
			// Runs only outside the Transcription module and only with an option manager;
			// otherwise it returns -100000 without reading anything.
			if (MyModuleType == ModuleType.TranscriptionModule || myOptionmanager == null) {
				return (ResultCode)(-100000);
			}
			ArrayList exts_list = null;
			// The Document target's supported extensions are the candidates to add; a missing or
			// empty list returns -99996.
			GetSupportExtensions(FoldersTargetFile.Document, out exts_list);
			if (exts_list == null || exts_list.Count <= 0) {
				return (ResultCode)(-99996);
			}

			// 現在のレジストリを再度読みこむ
			CfgWfReceive cfgWfReceive = null;
			// Settings are reloaded on each call, so the merge starts from the stored list rather
			// than a cached copy.
			myOptionmanager.GetCfgWfReceive(ref cfgWfReceive);
			if (cfgWfReceive == null || cfgWfReceive.cntReceivedDocumentExtensionList == null) {
				// ここでnullはないと思うけど・・
				return (ResultCode)(-99996);
			}

			List<string> addExt = new List<string>();
			foreach (string ext in exts_list) {
				// Entries shorter than two characters are skipped, and so are entries whose second
				// character is "$". The rest are stored without their first character and
				// upper-cased, so ".doc" becomes "DOC".
				if (string.IsNullOrEmpty(ext) == false && ext.Length >= 2) {
					if (ext.Substring(1, 1) != "$") {
						addExt.Add(ext.Substring(1).ToUpper());
					}
				}
			}

			ArrayList exts = new ArrayList();
			// Every existing entry is kept in its order, and a name already present (compared
			// upper-cased) is taken out of addExt, so only new names get appended.
			foreach (CfgWfExtension x in cfgWfReceive.cntReceivedDocumentExtensionList) {
				if (addExt.Contains(x.strName.ToUpper())) {
					addExt.Remove(x.strName.ToUpper()); // rigistryにあるものはスルー
				}
				exts.Add(x);
			}
			if (addExt.Count == 0) {
				// If there is nothing new, it returns 0 without writing the settings.
				return 0;
			}
			foreach (string addext in addExt) {
				CfgWfExtension addItem = new CfgWfExtension();
				addItem.strName = addext;
				// New entries are appended enabled (uiEnable = 1) after all existing entries.
				addItem.uiEnable = 1;
				exts.Add(addItem);
			}
			try {
				// The whole merged list is written back; a non-success return or an exception
				// gives -100000.
				cfgWfReceive.cntReceivedDocumentExtensionList = exts;
				OptionManagement.Return setRet = myOptionmanager.SetCfgWfReceive(cfgWfReceive);
				if (setRet != OptionManagement.Return.SUCCESS) {
					return (ResultCode)(-100000);
				}
			} catch {
				return (ResultCode)(-100000);
			}
			return 0;
		}



		/// <summary>
		/// 設定変更をアクティブにします。
		/// </summary>
		internal ResultCode ApplyOptionSetting() {
			// Disabling the timer first stops a pending timed run from firing after this direct
			// run; both runs drain the same queue.
			folderUpdateNotifyTimer.Enabled = false;
			FolderUpdateNotify(this, new EventArgs());
			return ResultCode.SUCCESS;
		}

		/// <summary>
		/// 設定変更イベントハンドラ
		/// ・各フォルダ
		/// ・自動更新処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OptionManagerDataChange(object sender, OptionManagement.OptionManagerEventArgs e) {
			// Receives option-manager change events; only folder changes and workflow general
			// settings are acted on.
			Logging.Debug(CLASSNAME, "OptionManagerDataChange", Logging.Args(e.uiDataType, e.uiOperation));

            // オプション設定使用中は通過させない
            if (OptionUsing.IsUsing)
            {
                // Events that arrive while OptionUsing.IsUsing is set are discarded, not queued,
                // so they are never replayed.
                return;
            }

            // 使用者が編集可能なフォルダである場合
			if (e.uiDataType == (uint)OptionManagement.OptionManager.DataType.Folder) {

				// フォルダー更新通知処理中のものは破棄する
				folderUpdateNotifyTimer.Enabled = false;

                // ユーザーフォルダが新規に追加された場合
				if (e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_ADD && e.clsPostObj != null)
                {
					// The lock matches the one FolderUpdateNotify uses to swap the list, so an
					// entry lands either in the batch being swapped out or in the next one.
					lock (folderUpdateList) {
						UPDATEFOLDER update;
						update.Operation = OptionManagerEventArgs.ChangeOperation.CHANGEOP_ADD;
						update.FolderBefore = null;
						update.FolderAfter = e.clsPostObj as OptionManagement.CfgFdFolder;
						folderUpdateList.Add(update);
					}
				} else if (e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_DUMMY_DELETE && e.clsPreObj != null) {
					lock (folderUpdateList) {
						UPDATEFOLDER update;
						update.Operation = OptionManagerEventArgs.ChangeOperation.CHANGEOP_DUMMY_DELETE;
						update.FolderBefore = e.clsPreObj as OptionManagement.CfgFdFolder;
						update.FolderAfter = null;
						folderUpdateList.Add(update);
					}
				} else if (e.uiOperation == (uint)OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE && e.clsPreObj != null && e.clsPostObj != null) {
					OptionManagement.CfgFdFolder pre = e.clsPreObj as OptionManagement.CfgFdFolder;
					OptionManagement.CfgFdFolder post = e.clsPostObj as OptionManagement.CfgFdFolder;

                    // 変更されていない場合は後続処理を抜ける
					if (!IsDiffFolderConfig(pre, post)) return;
                    
					lock (folderUpdateList) {
						UPDATEFOLDER update;
						update.Operation = OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE;
						update.FolderBefore = pre;
						update.FolderAfter = post;
						folderUpdateList.Add(update);
					}
				}

            // 設定情報の中から、1分足りとも変えられないよー。というオブジェクトを取得する
            // 今現在、0：ワークフロー：一般設定にある、自動更新時間を取得
			} else if (e.uiDataType == (uint)OptionManagement.OptionManager.DataType.CfgWfGeneral) {
				// Only the two refresh fields are compared; a change in either restarts the
				// refresh thread with the defaults (not once, 10 s first wait).
				OptionManagement.CfgWfGeneral preData = e.clsPreObj as OptionManagement.CfgWfGeneral;
				OptionManagement.CfgWfGeneral postData = e.clsPostObj as OptionManagement.CfgWfGeneral;

                // 未来永劫いつでもnull以外のはずなので、if（） で囲み済み
				if (preData != null && postData != null) {
					// 自動更新時間が無効（0）もしくは1分未満になったか、経過時刻（分だけ）が変わったか
					// uiRefreshInterval	直前の自動更新から一定時間（分）経過後
					// uiInterval			時刻指定した
					if (preData.uiRefreshInterval != postData.uiRefreshInterval
					 || preData.uiRefreshIntervalMinute != postData.uiRefreshIntervalMinute) {
                        // 更新前と更新後の自動更新時間をチェック
						UpdateAutoRefreshTimer();
					}
				}
			}
		}

        #region フォルダ更新通知実行処理

        /// <summary>
        /// フォルダ更新通知タイマーイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FolderUpdateNotifyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e) {
			// タイマーイベントは別スレッドから起動される。
			// 別スレッドからonelment等を叩くと例外を起こすので、メインスレッド上から起動する
			// (the context of the thread that made the processor)
			mainThreadContext.Send(state => FolderUpdateNotify(this, new EventArgs()), null);
		}

		/// <summary>
		/// フォルダ更新通知処理
		/// [フォルダ設定変更などにおける、フォルダなどの作成削除]
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FolderUpdateNotify(object sender, System.EventArgs e) {
			CfgWfGeneral cgfWfGeneral = null;

			// パス格納用リスト（更新通知対象）
			List<DSS.FolderLib.FolderReference> updateFolders = new List<DSS.FolderLib.FolderReference>();

			// パス格納用リスト（削除用）
			List<DSS.FolderLib.FolderReference> deleteFolders = new List<DSS.FolderLib.FolderReference>();

			// フォルダ設定値
			ArrayList folders = null;
			bool isAdded = false;
            // オプション設定からフォルダ情報を取得し、失敗したら強制終了
			if (myOptionmanager.GetCfgFdFolderList(ref folders) != OptionManagement.Return.SUCCESS || folders == null) {
				Logging.Error(CLASSNAME, "FolderUpdateNotify", "GetCfgFdFolderList");
				return;
			}

            // ログリソースを再びロード？
			opearionLog = new OperationLog(myOptionmanager);

			// CPの使用有無を確認
			myOptionmanager.GetCfgWfGeneral(ref cgfWfGeneral);
			// The old flag is kept so that later steps can tell whether compatibility mode flipped
			// in this run.
			bool previousIsR4Compatible = IsR4Compatible;
			// Compatibility is on only when uiDssClassic is 1; missing settings or any other value
			// turn it off.
			this.isR4Compatible = (cgfWfGeneral != null) ? (cgfWfGeneral.uiDssClassic == 1 ? true : false) : false;

			// フォルダの更新リストを取得する
			List<UPDATEFOLDER> updateFolderList = null;
			// The queue is swapped under the lock; events arriving during processing go to the new
			// list and wait for the next run.
			lock (folderUpdateList) {
				updateFolderList = folderUpdateList;
				folderUpdateList = new List<UPDATEFOLDER>();
			}

			// 元にされたフォルダのみ
			FolderReference fromFolder = null;

			// D側に追加する、dなんとかのリスト
			List<DictationReference> moveDictations = new List<DictationReference>();
			List<DictationReference> deleteDictations = new List<DictationReference>();

			// フォルダリソースの変更に従いファイルの移動
			CommandSpecification spec;
			ResultCode result = ResultCode.SUCCESS;

			// 更新処理
			if (updateFolderList == null || updateFolderList.Count == 0) {
				// Even with an empty queue, state is reset. If the compatibility flag flipped, the
				// dictation-tray root is re-announced, and when the mode is now on the refresh
				// thread restarts with a 2 s first wait.
				if (this.subFolderRequest == null) {
				//処理無し
					folderDesignFacade.IsR4Compatible = IsR4Compatible;
					subFolderRequest = null;
					isFileMove = false;

					//厄介な書類トレイのフォルダ設定の再設定をしておく
					if (IsR4Compatible != previousIsR4Compatible) {
						FolderReference upperFolder = null;
						GetPCFolderReference(out upperFolder, FolderType.DictationTray, true);
						if (upperFolder != null) {
							List<FolderReference> changedFolders1 = new List<FolderReference>();
							changedFolders1.Add(upperFolder);
							SyncNotify notify1 = new SyncNotify();
							notify1.ChangedFolderNotice(changedFolders1);
						}
						//自動更新開始時間を計算してスレッドを開始する
						if (IsR4Compatible) {
							UpdateAutoRefreshTimer(true, 2);
						}
					}
					return;
				} else {
					// A pending request with no adds, removes or renames is handled exactly like
					// no request.
					if (subFolderRequest.AddFolders.Count == 0 &&
					   subFolderRequest.RemoveFolders.Count == 0 &&
					   subFolderRequest.RenameFolders.Count == 0) {
					//処理無し
						folderDesignFacade.IsR4Compatible = IsR4Compatible;
						subFolderRequest = null;
						isFileMove = false;

						//厄介な書類トレイのフォルダ設定の再設定をしておく
						if (IsR4Compatible != previousIsR4Compatible) {
							FolderReference upperFolder = null;
							GetPCFolderReference(out upperFolder, FolderType.DictationTray, true);
							if (upperFolder != null) {
								List<FolderReference> changedFolders1 = new List<FolderReference>();
								changedFolders1.Add(upperFolder);
								SyncNotify notify1 = new SyncNotify();
								notify1.ChangedFolderNotice(changedFolders1);
							}
							//自動更新開始時間を計算してスレッドを開始する
							if (IsR4Compatible) {
								UpdateAutoRefreshTimer(true, 2);
							}
						}
						return;
					}
				}
			}

			// The wait cursor covers the long work; the finally block restores the previous cursor
			// even on an exception.
			System.Windows.Forms.Cursor currentCursol = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			try {
				//フォルダの使用者管理を追加する
				OptionUsing ou = new OptionUsing();

				List<CfgFdFolder> deleteOptionFolders = new List<CfgFdFolder>();
				CfgFdFolder[] sortedOptionFolders = null;
				// First pass: deleted folders are collected. For real folders whose path changed
				// (compared case-insensitively), MyGetRemoveList adds the old location to
				// deleteFolders.
				foreach (UPDATEFOLDER update in updateFolderList) {
					if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_DUMMY_DELETE) {
						deleteOptionFolders.Add(update.FolderBefore);
					} else if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE &&
						IsVirtualFolder(update.FolderBefore.uiType) == false) {
						try {
							string oldSavePath = PathFromOption(update.FolderBefore.strPath);
							string newSavePath = PathFromOption(update.FolderAfter.strPath);
							if (newSavePath.ToLower() != oldSavePath.ToLower()) {
								MyGetRemoveList(update.FolderBefore.uiType, ref deleteFolders);
							}
						} catch (Exception ex) {
							Logging.Error(CLASSNAME, "FolderUpdateNotify", "opeChange: remove", ex);
						}
					}
				}

				if (folderDesignFacade != null) {
					// Deleted folders are ordered by SortFolder before removal. Only those
					// resolving to CustomFolder are removed, and only successful removals are
					// reported.
					sortedOptionFolders = folderDesignFacade.SortFolder(deleteOptionFolders.ToArray());
				}
				foreach (CfgFdFolder f in sortedOptionFolders) {
					if (CreateFolderReference(out fromFolder, f) == ResultCode.SUCCESS &&
						fromFolder.FolderType == FolderType.CustomFolder) {
						CommandSpecification removeSpec;
						if (RemoveFolder(fromFolder, true, out removeSpec) == ResultCode.SUCCESS) {
							deleteFolders.Add(fromFolder);
						}
					}
				}
				if (subFolderRequest != null) {
					List<string> removeFolders = subFolderRequest.RemoveFolders;
					// Sorting in reverse puts children before their parent, so a parent that is
					// not a known folder is empty when it is deleted directly as a directory.
					removeFolders.Sort();
					removeFolders.Reverse();
					// Known subfolders go through DeleteFolder. Paths that do not resolve are
					// removed with Directory.Delete, which throws if the directory is not empty.
					// Each failure is logged and the loop continues.
					foreach (string s in removeFolders) {
						try {
							if (CreateFolderReference(out fromFolder, s) == ResultCode.SUCCESS) {
								if (fromFolder.FolderType == FolderType.SubFolder) {
									DeleteFolder(fromFolder, true, out spec);
									deleteFolders.Add(fromFolder);
								}
							} else {
								Directory.Delete(s);
							}
						} catch (Exception ex) {
							Logging.Error(CLASSNAME, "FolderUpdateNotify", "Remove SubFolder", ex);
						}
					}
				}
				//サブフォルダの更新
				folderDesignFacade.IsR4Compatible = this.IsR4Compatible;
				// The design is reloaded and subfolders re-registered before the path passes, so
				// the GetFolder lookups below see the new configuration.
				folderDesignFacade.GetNewestFolderDesign();
				folderDesignFacade.RegisterAllSubFolders();

				//書類トレイと音声トレイのパス変更
				List<UPDATEFOLDER> changeFolderUpdates = new List<UPDATEFOLDER>();

				// Second pass: a real folder is queued for moving when its new path resolves to a
				// non-subfolder and differs from the old path. This comparison is case-sensitive,
				// so "C:\Tray" to "C:\tray" is queued here even though the first pass ignored it.
				foreach (UPDATEFOLDER update in updateFolderList) {
					if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE) {
						if (IsVirtualFolder(update.FolderBefore.uiType) == false) {
							try {
								string oldSavePath = PathFromOption(update.FolderBefore.strPath);
								string newSavePath = PathFromOption(update.FolderAfter.strPath);

								//フォルダの検査する必要あり
								FolderManageInfo folderInfo = folderDesignFacade.GetFolder(newSavePath);
								if (folderInfo != null &&
								  folderInfo.InnerType != FolderType.SubFolder) {
									//場所が移動していれば、ファイルの移動対象にする
									if (newSavePath != oldSavePath) {
										changeFolderUpdates.Add(update);
									}
									//VT側のみ処理、フォルダが無効になった場合はファイルを拒否済みフォルダにいれます
									if (this.MyModuleType == ModuleType.TranscriptionModule &&
										update.FolderBefore.uiEnabled != update.FolderAfter.uiEnabled &&
										update.FolderAfter.uiEnabled == 0) {
										// When a transcription tray is disabled, its dictations
										// are collected for a Delete notice sent near the end of
										// the run.
										string transcriptionTrayPath = folderDesignFacade.PathFromOption(update.FolderBefore.strPath);

										List<DictationReference> inFiles = null;
										GetDictationOfTranscriptionTray(transcriptionTrayPath, out inFiles);

										deleteDictations.AddRange(inFiles);
									}
								}
							} catch (Exception ex) {
								Logging.Error(CLASSNAME, "FolderUpdateNotify", "opeChange", ex);
							}
						} else {
							// A virtual folder is moved only when its inner type allows a path
							// change.
							FolderType innerType = folderDesignFacade.GetInnerFolderType(update.FolderBefore.uiType);

							if (this.IsPathChangeableFolder(innerType)) {
								string oldSavePath = PathFromOption(update.FolderBefore.strPath);
								string newSavePath = PathFromOption(update.FolderAfter.strPath);
								if (newSavePath != oldSavePath) {
									changeFolderUpdates.Add(update);
								}
							}
						}
					}
				}
				// All collected path changes are applied in one call; isFileMove decides whether
				// files move with their folders.
				ChangeFolderPathWithProgressForOption(changeFolderUpdates.ToArray(), isFileMove, out spec);
				// サブフォルダ名称変更
				foreach (UPDATEFOLDER update in updateFolderList) {
					if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE) {
						if (IsVirtualFolder(update.FolderBefore.uiType) == false) {
							try {
								string oldSavePath = PathFromOption(update.FolderBefore.strPath);
								string newSavePath = PathFromOption(update.FolderAfter.strPath);
								FolderManageInfo folderInfo = folderDesignFacade.GetFolder(newSavePath);
								if (folderInfo != null &&
								  folderInfo.InnerType != FolderType.SubFolder) {
									if (newSavePath == oldSavePath) {
										if (update.FolderBefore.strName != update.FolderAfter.strName) {
											CreateFolderReference(out fromFolder, update.FolderAfter);
											if (fromFolder != null && fromFolder.FolderType != FolderType.SubFolder) {
												RenameFolder(fromFolder, true, out spec);
											}
										}
									}

									//VT側のみ処理、フォルダが有効になった場合はファイルを移動先の場所から持ってきます
									if (this.MyModuleType == ModuleType.TranscriptionModule &&
										update.FolderBefore.uiEnabled != update.FolderAfter.uiEnabled &&
										update.FolderAfter.uiEnabled != 0) {
										List<DictationReference> inFiles = null;
										GetDictationOfTranscriptionTray(folderInfo.FolderPath, out inFiles);

										moveDictations.AddRange(inFiles);
									}

								}
							} catch (Exception ex) {
								Logging.Error(CLASSNAME, "FolderUpdateNotify", "opeChange", ex);

							}
						} else {
							FolderType innerType = folderDesignFacade.GetInnerFolderType(update.FolderBefore.uiType);
							// A document-tray update refreshes the set of extensions the tray
							// accepts.
							if (innerType == FolderType.DocumentTray) {
								// DC側で許可拡張子セットを更新する
								UpdateSupportDocumentExt();
							}
						}

						// Each update, real or virtual, adds its folder to updateFolders when the
						// type resolves; this list decides the change notice below.
						CreateFolderReference(out fromFolder, update.FolderBefore.uiType);
						if (fromFolder != null) {
							updateFolders.Add(fromFolder);
						}
					}
				}
				if (subFolderRequest != null) {
					List<SubFolderCommandRequest.RenameInfo> renameFolders = subFolderRequest.RenameFolders;
					SubFolderCommandRequest.RenameInfo renameComparer = new SubFolderCommandRequest.RenameInfo();
					// After sorting with RenameInfo.Compare, renames are applied from the last
					// entry to the first.
					renameFolders.Sort(renameComparer.Compare);
					for (int i = renameFolders.Count - 1; i >= 0; i--) {
						try {
							if (CreateFolderReference(out fromFolder, renameFolders[i].OldPath) == ResultCode.SUCCESS &&
								 GetFolder(renameFolders[i].OldPath) != null) {
								if (fromFolder.FolderType == FolderType.SubFolder) {
									fromFolder.TargetName.NameIs = System.IO.Path.GetFileName(renameFolders[i].NewPath);
									RenameFolder(fromFolder, true, out spec);
									updateFolders.Add(fromFolder);
								}
							} else {
								// A rename that differs only in letter case goes through a random
								// sibling name in two moves.
								if (renameFolders[i].NewPath.ToLower() == renameFolders[i].OldPath.ToLower()) {
									string temporaryPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(renameFolders[i].NewPath), System.IO.Path.GetRandomFileName());
									Directory.Move(renameFolders[i].OldPath, temporaryPath);
									Directory.Move(temporaryPath, renameFolders[i].NewPath);
								} else {
									Directory.Move(renameFolders[i].OldPath, renameFolders[i].NewPath);
								}
								// The design ID is found by the old path, and ChangeFolderPath
								// then points it at the new path.
								uint folderDesignID = folderDesignFacade.FindFolderType(renameFolders[i].OldPath);
								folderDesignFacade.ChangeFolderPath(folderDesignID, renameFolders[i].NewPath, false, true);
							}
						} catch (Exception ex) {
							Logging.Error(CLASSNAME, "FolderUpdateNotify", "Rename SubFolder", ex);
						}
					}
				}
				// 新規追加
				foreach (UPDATEFOLDER update in updateFolderList) {
					if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_ADD) {
						try {
							FolderType innerType = folderDesignFacade.GetInnerFolderType(update.FolderAfter.uiType);
							FolderReference upperFolder = null;
							CreateFolderReference(out upperFolder, update.FolderAfter.uiParent);

							// add offline dictation
							if (innerType == FolderType.CustomFolder) {
								// Only custom folders are created from option additions; other
								// types get IS_NOT_SUPPORT_FUNCTION and leave isAdded unchanged.
								result = AddFolder(upperFolder,
												   PathFromOption(update.FolderAfter.strPath), true, out spec);
							} else {
								result = ResultCode.IS_NOT_SUPPORT_FUNCTION;
							}
							if (result == ResultCode.SUCCESS) {
								isAdded = true;
							}

						} catch (Exception ex) {
							Logging.Error(CLASSNAME, "FolderUpdateNotify", "opeAdd", ex);

						}
					}
				}

				if (subFolderRequest != null) {
					List<string> addFolders = subFolderRequest.AddFolders;
					// Ascending order puts each parent before its children, so the parent exists
					// when a child is created; paths GetFolder already knows are skipped.
					addFolders.Sort();
					foreach (string s in addFolders) {
						try {
							if (GetFolder(s) == null) {
								// make directory
								string parent = System.IO.Path.GetDirectoryName(s);
								FolderReference upperFolder = null;
								CreateFolderReference(out upperFolder, folderDesignFacade.FindFolderType(parent));
								string name = System.IO.Path.GetFileName(s);
								CommandSpecification newSpec = null;

								if (NewFolder(upperFolder, name, s, false, out newSpec) == ResultCode.SUCCESS) {
									isAdded = true;
								}
							}
						} catch (Exception ex) {
							Logging.Error(CLASSNAME, "FolderUpdateNotify", "Add SubFolder", ex);

						}
					}
				}

				// The request is consumed, so the next run sees none.
				subFolderRequest = null;

				// リリースでエラる可能性がある
				if (ou != null) {
					ou.Dispose();
					ou = null;
				}

				UpdateAccessCheckFolder();
				isFileMove = false;

				// Removed folders are announced in one notice before any change notice.
				if (deleteFolders.Count > 0) {
					SyncNotify notify2 = new SyncNotify();
					notify2.DeleteFolderNotice(deleteFolders);
				}

				// More than one changed folder, or a compatibility flip, collapses into one notice
				// for the dictation-tray and document-tray roots.
				if (updateFolders.Count > 1 || IsR4Compatible != previousIsR4Compatible) {
					updateFolders.Clear();
					FolderReference upperFolder = null;
					GetPCFolderReference(out upperFolder, FolderType.DictationTray, true);
					if (upperFolder != null) {
						updateFolders.Add(upperFolder);
					}

					FolderReference mailFolder = null;
					GetPCFolderReference(out mailFolder, FolderType.DocumentTray, true);
					if (mailFolder != null) {
						updateFolders.Add(mailFolder);
					}

					if (updateFolders.Count > 0) {
						SyncNotify notify1 = new SyncNotify();
						notify1.ChangedFolderNotice(updateFolders);
					}
				} else {
					if (updateFolders.Count > 0) {
						FolderReference upperFolder = null;
						// A single change notifies its top-level PC folder, found by design ID for
						// custom folders and subfolders and by folder type otherwise.
						if (updateFolders[0].FolderType == FolderType.CustomFolder ||
											 updateFolders[0].FolderType == FolderType.SubFolder) {
							uint designId = folderDesignFacade.FindFolderType(updateFolders[0].IDString);
							GetPCFolderReference(out upperFolder, designId, true);
						} else {
							GetPCFolderReference(out upperFolder, updateFolders[0].FolderType, true);
						}

						if (upperFolder != null) {
							updateFolders.Clear();
							updateFolders.Add(upperFolder);
							SyncNotify notify1 = new SyncNotify();
							notify1.ChangedFolderNotice(updateFolders);
						}
					}
				}

				// One add notice, without a list, is sent if any addition succeeded.
				if (isAdded) {
					SyncNotify notify2 = new SyncNotify();
					notify2.AddFolderNotice();
				}

				//ユーザー編集可能フォルダの暗号化値の更新
				foreach (UPDATEFOLDER update in updateFolderList) {
					// Encryption runs only when uiEncryption changes to 1; turning encryption off
					// triggers nothing here.
					if (update.Operation == OptionManagerEventArgs.ChangeOperation.CHANGEOP_UPDATE &&
							update.FolderBefore.uiEncryption != update.FolderAfter.uiEncryption &&
							update.FolderAfter.uiEncryption == 1) {
						EncryptItemInFolder(update.FolderAfter);
					}
				}

				// Transcription-tray notices go out after the folder notices: Add for newly
				// enabled trays, then Delete for newly disabled ones.
				if (moveDictations.Count > 0) {
					NotifyTranscriptionTray(moveDictations, NotifyType.Add);
				}
				if (deleteDictations.Count > 0) {
					NotifyTranscriptionTray(deleteDictations, NotifyType.Delete);
				}

				// 再生参照機能が切り替わったら自動更新を再始動
				if (IsR4Compatible != previousIsR4Compatible && IsR4Compatible) {
					// Restarts refresh with a 2 s first wait only when compatibility mode was just
					// turned on.
					UpdateAutoRefreshTimer(true, 2);
				}
			} finally {
				//カーソル元に戻す
				System.Windows.Forms.Cursor.Current = currentCursol;
			}
		}

		/// <summary>
		/// 自動更新スレッドを起動、再起動
		/// </summary>
		private void UpdateAutoRefreshTimer() {
			// Defaults: no one-shot fallback, and a 10 s first wait.
			UpdateAutoRefreshTimer(false, 10);
		}

		/// <summary>
		/// 自動更新スレッドを起動、再起動
		/// </summary>
		public void UpdateAutoRefreshTimer(bool once, int waitSeconds) {
			// 設定を再取得
			if (autoRefreshThread != null) {
				// Each call stops and drops the current thread, so autoRefreshThread holds at most
				// one refresh thread.
				autoRefreshThread.Abort();
				autoRefreshThread = null;
			}

			OptionManagement.CfgWfGeneral cfgWfGeneral = null;

            // オプション管理から自動更新情報を取得し、失敗したら強制終了
			if (myOptionmanager.GetCfgWfGeneral(ref cfgWfGeneral) != OptionManagement.Return.SUCCESS || cfgWfGeneral == null) {
				Logging.Error(CLASSNAME, "UpdateAutoRefreshTimer", "GetCfgWfGeneral");
				return;
			}

			// A periodic thread needs both values non-zero; for example, 15 minutes with
			// waitSeconds 2 waits 2 s, then repeats every 15 minutes. Otherwise, with once set, a
			// single refresh runs after waitSeconds; if not, no refresh thread runs after the old
			// one is stopped.
			if (cfgWfGeneral.uiRefreshInterval != 0 &&
				cfgWfGeneral.uiRefreshIntervalMinute != 0) {

				// 経過時刻（分だけ）指定
				AutoRefreshTimerParam param = new AutoRefreshTimerParam();
                param.RefreshInterval = new TimeSpan(0,0, (int)cfgWfGeneral.uiRefreshIntervalMinute,0);
				param.FirstWaitSeconds = new TimeSpan(0, 0, 0, waitSeconds);
				autoRefreshThread = new Thread(AutoRefreshTimerThread);
				autoRefreshThread.Name = "FileOperationProcessor - AutoRefreshTimerThread";
				autoRefreshThread.Start(param);
			} else if (once) {
				autoRefreshThread = new Thread(OnceRefreshTimerThread);
				autoRefreshThread.Name = "FileOperationProcessor - OnceRefreshTimerThread";
				autoRefreshThread.Start(waitSeconds);
			}
		}
        #endregion
	}
}
