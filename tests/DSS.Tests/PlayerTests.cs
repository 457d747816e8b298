/*
 * Player behaviour is checked against short dictations written into fresh temp folders. The checks
 * cover transport states, partial erase with undo and redo, verbal comments, index marks and point
 * moves, instruction comments, speaker filtering, and rejection of calls in the wrong mode or
 * state. MakeDictation writes 80000 samples at 8000 Hz, which is a 10000 ms dictation, and Open
 * requires SUCCESS. Normal mode only plays; EditDirect writes changes to the file at once, and
 * Edit saves on close. One test starts FileOperation and terminates it in a finally block. The
 * ResultCode alias selects the Player library's codes.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DSS.DictationLib;
using DSS.DictationXMLLib;
using DSS.DssFormat;
using DSS.FileOperationLib;
using DSS.PlayerLib;
using OptionManagement;
using Xunit;
using ResultCode = DSS.PlayerLib.ResultCode;

namespace DSS.Tests
{
    public class PlayerTests
    {
        /// <summary>A ten-second dictation (8000 Hz) in a new folder.</summary>
        private static string MakeDictation()
        {
            // Each dictation gets its own folder, so instruction comment and management files from
            // different tests never share a directory.
            string folder = Path.Combine(Path.GetTempPath(), "player_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "AUTH0001.dss");
            DssFile.Create(8000, new short[80000]).Save(path);
            return path;
        }

        private static Player Open(string path, OpenMode mode)
        {
            Player player = new Player();
            Assert.Equal(ResultCode.SUCCESS, player.Open(path, mode));
            return player;
        }

        [Fact]
        public void Job14_PlayMovesAndWindingFollowsRewind()
        {
            using (Player player = Open(MakeDictation(), OpenMode.Normal))
            {
                // 80000 samples divided by 8000 Hz is 10 seconds, reported as 10000 ms.
                Assert.Equal(10000, player.Duration);
                player.Play();
                Thread.Sleep(300);
                // After 300 ms of playing, the check asks for only 150 ms, which leaves room for
                // scheduling delays.
                Assert.True(player.Position >= 150);
                // While playing: rewind is review, fast forward is cue; releasing goes back to play.
                Assert.Equal(ResultCode.SUCCESS, player.Rewind(true, RewindAction.Normal));
                Assert.Equal(PlayerState.REV, player.State);
                player.Rewind(false, RewindAction.Normal);
                Assert.Equal(PlayerState.Play, player.State);
                player.FastForward(true);
                Assert.Equal(PlayerState.CUE, player.State);
                player.FastForward(false);
                Assert.Equal(PlayerState.Play, player.State);
                // While stopped: fast forward, rewind, and review; releasing stops again.
                player.Stop();
                // Fast forward must move more than 500 ms during a 200 ms hold, so it runs faster
                // than real time.
                int position = player.Position;
                player.FastForward(true);
                Assert.Equal(PlayerState.FF, player.State);
                Thread.Sleep(200);
                player.FastForward(false);
                Assert.Equal(PlayerState.Stop, player.State);
                Assert.True(player.Position > position + 500);
                player.Rewind(true, RewindAction.Normal);
                Assert.Equal(PlayerState.REW, player.State);
                Thread.Sleep(200);
                player.Rewind(false, RewindAction.Normal);
                Assert.Equal(PlayerState.Stop, player.State);
                player.Rewind(true, RewindAction.Review);
                Assert.Equal(PlayerState.REV, player.State);
            }
        }

        [Fact]
        public void Job15_PartialEraseUndoRedo()
        {
            string path = MakeDictation();
            using (Player player = Open(path, OpenMode.EditDirect))
            {
                // The marks are at 2000, 5000 and 8000, and the erase covers 4000 to 6000. That
                // drops 2000 ms, so the duration goes from 10000 to 8000. The mark at 5000, inside
                // the erased span, is removed; 8000 shifts back to 6000, and 2000 stays.
                player.AddIndexMark(2000);
                player.AddIndexMark(5000);
                player.AddIndexMark(8000);
                player.Position = 4000;
                Assert.Equal(ResultCode.SUCCESS, player.StartPartialErase());
                player.Position = 6000;
                Assert.Equal(ResultCode.SUCCESS, player.EndPartialErase());
                Assert.Equal(8000, player.Duration);
                Assert.Equal(new[] { 2000, 6000 }, player.IndexMarks);
                // In EditDirect the erase is already in the file while the player is still open.
                Assert.Equal(8000, DssFile.Load(path).DurationMs);

                // Undo restores the duration, all three marks and the file together.
                Assert.Equal(ResultCode.SUCCESS, player.Undo());
                Assert.Equal(10000, player.Duration);
                Assert.Equal(new[] { 2000, 5000, 8000 }, player.IndexMarks);
                Assert.Equal(10000, DssFile.Load(path).DurationMs);

                Assert.Equal(ResultCode.SUCCESS, player.Redo());
                Assert.Equal(8000, player.Duration);
                Assert.Equal(new[] { 2000, 6000 }, player.IndexMarks);
                // Only one step was undone, so a second Redo has nothing left and returns
                // E_EDIT_UNDOREDO.
                Assert.Equal(ResultCode.E_EDIT_UNDOREDO, player.Redo());
            }
        }

        [Fact]
        public void Job16_VerbalCommentWhileRecording()
        {
            string path = MakeDictation();
            using (Player player = Open(path, OpenMode.Edit))
            {
                // Recording starts at the end, at 10000. The comment starts after about 200 ms of
                // recording, near 10200, and the check allows down to 10100.
                player.MoveEndPosition();
                Assert.Equal(ResultCode.SUCCESS, player.Rec());
                Thread.Sleep(200);
                Assert.Equal(ResultCode.SUCCESS, player.StartVerbalComment());
                Thread.Sleep(300);
                Assert.Equal(ResultCode.SUCCESS, player.EndVerbalComment());
                player.Stop();
                DssVerbalComment comment = Assert.Single(player.VerbalComments);
                Assert.True(comment.StartTime >= 10100 && comment.EndTime - comment.StartTime >= 200);
                Assert.True(player.Duration >= comment.EndTime);
            }
            // The comment is in the header, and the recording was saved on close (Edit mode).
            using (Player player = Open(path, OpenMode.Normal))
            {
                Assert.Single(player.VerbalComments);
                // About 500 ms was recorded in total, so the saved dictation is longer than 10400
                // ms.
                Assert.True(player.Duration > 10400);
            }
        }

        [Fact]
        public void Job16_VerbalCommentStartedWhileStopped()
        {
            string path = MakeDictation();
            using (Player player = Open(path, OpenMode.EditDirect))
            {
                // Started while stopped, the comment begins exactly at the current position.
                player.Position = 2000;
                Assert.Equal(ResultCode.SUCCESS, player.StartVerbalComment());
                Thread.Sleep(300);
                Assert.Equal(ResultCode.SUCCESS, player.EndVerbalComment());
                Assert.Equal(2000, Assert.Single(player.VerbalComments).StartTime);
                int duration = player.Duration;
                // A cancelled one ends its recording and keeps no audio.
                player.StartVerbalComment();
                Thread.Sleep(200);
                // Passing true cancels the comment: the duration in the player and in the file,
                // and the comment count, are all unchanged.
                Assert.Equal(ResultCode.SUCCESS, player.EndVerbalComment(true));
                player.Stop();
                Assert.Equal(duration, player.Duration);
                Assert.Equal(duration, DssFile.Load(path).DurationMs);
                Assert.Single(player.VerbalComments);
            }
        }

        [Fact]
        public void Job17_IndexMarksAndMoves()
        {
            using (Player player = Open(MakeDictation(), OpenMode.Edit))
            {
                player.AddIndexMark(3000);
                player.AddIndexMark(6000);
                // From position 0, the moves go to 3000 and then 6000. After the last mark,
                // E_NOT_FOUND is returned unless LoopMovePosition is set, in which case the move
                // wraps to the first mark.
                Assert.Equal(ResultCode.SUCCESS, player.MoveNextIndexMark());
                Assert.Equal(3000, player.Position);
                player.MoveNextIndexMark();
                Assert.Equal(6000, player.Position);
                Assert.Equal(ResultCode.E_NOT_FOUND, player.MoveNextIndexMark());
                player.LoopMovePosition = true;
                Assert.Equal(ResultCode.SUCCESS, player.MoveNextIndexMark());
                Assert.Equal(3000, player.Position);
                // Moving back from 3000 with looping on wraps to the last mark, 6000.
                player.MovePreviousIndexMark();
                Assert.Equal(6000, player.Position);
                player.MoveEndPosition();
                Assert.Equal(10000, player.Position);
                player.MoveTopPosition();
                Assert.Equal(0, player.Position);
                Assert.Equal(ResultCode.SUCCESS, player.RemoveIndexMark(3000));
                Assert.Equal(new[] { 6000 }, player.IndexMarks);
                Assert.Equal(ResultCode.E_NOT_FOUND, player.RemoveIndexMark(3000));
            }
        }

        [Fact]
        public void Job17_PointAheadOrBehindWinsOverAWrappedOne()
        {
            using (Player player = Open(MakeDictation(), OpenMode.Edit))
            {
                player.Position = 3000;
                player.StartVerbalComment();
                Thread.Sleep(50);
                player.EndVerbalComment();
                player.AddIndexMark(2000);
                player.AddIndexMark(8000);
                player.LoopMovePosition = true;
                // There is a comment at 3000 and marks at 2000 and 8000. From 6000, the next point
                // ahead is the mark at 8000, not the comment reached by wrapping; from 2500, the
                // point behind is 2000.
                player.Position = 6000;
                Assert.Equal(ResultCode.SUCCESS, player.MoveNextPoint(true, true));
                Assert.Equal(8000, player.Position);
                player.Position = 2500;
                Assert.Equal(ResultCode.SUCCESS, player.MovePreviousPoint(true, true));
                Assert.Equal(2000, player.Position);
                // Neither kind has one ahead: both wrap, and the nearer from the top is taken.
                player.Position = 9000;
                // From 9000, the wrapped candidates are the mark at 2000 and the comment at 3000,
                // and 2000 is nearer the top.
                player.MoveNextPoint(true, true);
                Assert.Equal(2000, player.Position);
            }
        }

        [Fact]
        public void Job18_InstructionComment()
        {
            string path = MakeDictation();
            using (Player player = Open(path, OpenMode.Edit))
            {
                Assert.False(player.HasInstructionComment());
                // On the instruction side with no comment yet, the duration is 0. Recording for
                // 200 ms creates the comment, and switching back shows the 10000 ms dictation
                // again.
                Assert.Equal(ResultCode.SUCCESS, player.ChangeInstructionCommentPlay(true));
                Assert.True(player.IsInstructionCommentPlay());
                Assert.Equal(0, player.Duration);
                player.Rec();
                Thread.Sleep(200);
                player.Stop();
                Assert.True(player.HasInstructionComment());
                Assert.Equal(ResultCode.SUCCESS, player.ChangeInstructionCommentPlay(false));
                Assert.False(player.IsInstructionCommentPlay());
                Assert.Equal(10000, player.Duration);
            }
            // Closing in Edit mode leaves the comment file at the path that
            // GetInstructionCommentFileName gives for the dictation.
            Assert.True(File.Exists(FileOperationUtilities.GetInstructionCommentFileName(path)));
            using (Player player = Open(path, OpenMode.Normal))
            {
                Assert.True(player.HasInstructionComment());
                // A Normal-mode player can see the comment but may not delete it.
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.DeleteInstructionComment());
            }
        }

        [Fact]
        public void Job18_DeleteInstructionCommentInBothEditModes()
        {
            // In EditDirect the started library forgets the comment, as in the program.
            FileOperation.Start(new OptionManager(Path.Combine(Path.GetTempPath(), "player_" + Guid.NewGuid().ToString("N"))), ModuleType.TranscriptionModule);
            try
            {
                // Each mode gets its own dictation, comment file and management file that names
                // the comment.
                foreach (OpenMode mode in new[] { OpenMode.EditDirect, OpenMode.Edit })
                {
                    string path = MakeDictation();
                    string comment = FileOperationUtilities.GetInstructionCommentFileName(path);
                    DssFile.Create(8000, new short[8000]).Save(comment);
                    new DictationXML(path, WorkItemKind.Dictation).SaveAll(new WorkItemProperties(WorkItemKind.Dictation)
                        { FolderPath = Path.GetDirectoryName(path), FileName = Path.GetFileName(path), InstructionCommentName = Path.GetFileName(comment) });
                    using (Player player = Open(path, mode))
                    {
                        Assert.Equal(ResultCode.SUCCESS, player.DeleteInstructionComment());
                        Assert.False(player.HasInstructionComment());
                    }
                    WorkItemProperties item;
                    Assert.True(new DictationXML(path).LoadFromManageFile(out item));
                    // In both modes, deleting clears the comment name from the management file and
                    // removes the comment file.
                    Assert.True(string.IsNullOrEmpty(item.InstructionCommentName));
                    Assert.False(File.Exists(comment));
                }
            }
            finally
            {
                // Terminate runs in finally so the static instance does not stay started after a
                // failed assertion.
                FileOperation.Instance.Terminate();
            }
        }

        [Fact]
        public void Job18_ChooseTheSideAndDeleteTheCommentWhileItPlays()
        {
            string path = MakeDictation();
            // Only the comment file is written, with no management file; the player still finds it
            // by its derived name.
            DssFile.Create(8000, new short[8000]).Save(FileOperationUtilities.GetInstructionCommentFileName(path));
            using (Player player = Open(path, OpenMode.EditDirect))
            {
                Assert.Equal(ResultCode.SUCCESS, player.ChangeInstructionCommentPlay(false));
                Assert.False(player.IsInstructionCommentPlay());
                player.ChangeInstructionCommentPlay(true);
                player.Play();
                // Deleting the comment while it plays switches back to the dictation side, which
                // still plays from its 10000 ms.
                Assert.Equal(ResultCode.SUCCESS, player.DeleteInstructionComment());
                Assert.False(player.IsInstructionCommentPlay());
                Assert.Equal(10000, player.Duration);
                player.Play();
                Thread.Sleep(100);
                Assert.True(player.Position > 0);
            }
        }

        [Fact]
        public void Job19_SpeakersByType()
        {
            // The static device list is replaced for this test and emptied in finally, so other
            // tests see no devices.
            AudioProcWrapper.SpeakerDevices = new[] { "DSS Headset", "Onboard Speakers", "DSS Foot Control Speaker" };
            try
            {
                Player player = new Player();
                string[] devices;
                Assert.Equal(ResultCode.SUCCESS, player.GetSpeakerDevices(out devices, DeviceType.Company));
                // The Company filter returns two of the three names in their given order, Other
                // returns the remaining one, and the total count includes all three.
                Assert.Equal(new[] { "DSS Headset", "DSS Foot Control Speaker" }, devices);
                player.GetSpeakerDevices(out devices, DeviceType.Other);
                Assert.Equal(new[] { "Onboard Speakers" }, devices);
                Assert.Equal(3, player.GetAllSpeakerDeviceCount());
                AudioProcWrapper.SpeakerDevices = new string[0];
                // With no devices, the call returns E_NO_DEVICE and an empty array rather than
                // null.
                Assert.Equal(ResultCode.E_NO_DEVICE, player.GetSpeakerDevices(out devices, DeviceType.All));
                Assert.Empty(devices);
            }
            finally
            {
                AudioProcWrapper.SpeakerDevices = new string[0];
            }
        }

        [Fact]
        public void CallsInTheWrongStateAreIllegal()
        {
            string path = MakeDictation();
            // A player with no open file rejects transport calls.
            Assert.Equal(ResultCode.ILLEGAL_CALL, new Player().Rewind(true, RewindAction.Normal));
            using (Player player = Open(path, OpenMode.Normal))
            {
                // Play-only mode does not edit.
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.AddIndexMark(1000));
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.StartPartialErase());
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.Rec());
            }
            using (Player player = Open(path, OpenMode.Edit))
            {
                // Ending an erase or a verbal comment that was never started is illegal.
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.EndPartialErase());
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.EndVerbalComment());
                player.Play();
                // Undo is rejected while playing. While recording, index-mark moves, mark removal
                // and switching the instruction side are rejected.
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.Undo());
                player.Rec();
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.MoveNextIndexMark());
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.RemoveIndexMark(0));
                Assert.Equal(ResultCode.ILLEGAL_CALL, player.ChangeInstructionCommentPlay(true));
                player.Stop();
            }
        }

        [Fact]
        public void CloseDictationWithAllPlayerClosesEveryPlayerOfTheFile()
        {
            string path = MakeDictation();
            Player first = Open(path, OpenMode.Normal);
            Player second = Open(path, OpenMode.Normal);
            Player other = Open(MakeDictation(), OpenMode.Normal);
            // Every player on this path is closed, so their own Close then returns ILLEGAL_CALL;
            // the player of the other file is untouched.
            Player.CloseDictationWithAllPlayer(path);
            Assert.Equal(ResultCode.ILLEGAL_CALL, first.Close());
            Assert.Equal(ResultCode.ILLEGAL_CALL, second.Close());
            Assert.Equal(ResultCode.SUCCESS, other.Close());
        }
    }
}
