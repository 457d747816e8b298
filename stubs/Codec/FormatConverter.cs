// Stand-in for the audio format library's converter that FileCopyAutoConvert drives: converts
// with the stand-in codec (DssCodec) on a thread of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DSS.DictationLib;
using DSS.DssFormat;
using DSS.FileOperationLib.Log;
using OptionManagement;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Converts a dictation (and its instruction comment) to another audio format on a thread of
    /// its own: Preparation, Start, then GetStatus/GetProgress until Complete or Interruption.
    /// An encrypted source is decrypted first with the given password.
    /// </summary>
    internal class FormatConverter : IDisposable
    {
        private const string className = "FormatConverter";

        /// <summary>Samples converted between two progress and stop checks.</summary>
        private const int BLOCK_SAMPLES = 8000;

        /// <summary>The converted dictations as they will be once the conversion is complete.</summary>
        internal List<WorkItemProperties> assumedDestDictations = new List<WorkItemProperties>();

        private readonly List<string[]> files = new List<string[]>();
        private string password;
        private DssFileFormat format;
        private Thread thread;
        private volatile ConverterStatus status = ConverterStatus.Unprocessing;
        private volatile int progress;
        private volatile bool stop;

        /// <summary>Sets up the conversion of src to dest in format.</summary>
        internal ResultCode Preparation(DictationReference dest, DictationReference src, string password, AudioFormat format)
        {
            Logging.Info(className, "Preparation", Logging.Args(dest.FilePath, src.FilePath, format));
            this.format = ToFileFormat(format);
            if (!DssCodec.CanEncode(this.format))
            {
                Logging.Error(className, "Preparation", "Unsupported format: " + format);
                return ResultCode.FILE_OPE_FILE_FORMAT_ERROR;
            }
            if (!File.Exists(src.FilePath))
            {
                return ResultCode.FILE_OPE_PARAMETER_ERROR;
            }
            this.password = password;
            this.files.Clear();
            this.files.Add(new string[] { src.FilePath, dest.FilePath });
            if (!string.IsNullOrEmpty(src.InstructionCommentName) && !string.IsNullOrEmpty(dest.InstructionCommentName))
            {
                this.files.Add(new string[] { Path2.Combine(src.FolderPath, src.InstructionCommentName), Path2.Combine(dest.FolderPath, dest.InstructionCommentName) });
            }

            WorkItemProperties assumed = new WorkItemProperties(src);
            assumed.FolderPath = dest.FolderPath;
            assumed.FileName = dest.FileName;
            assumed.InstructionCommentName = this.files.Count > 1 ? dest.InstructionCommentName : string.Empty;
            assumed.FileFormat = this.format;
            assumed.IsEncrypted = false;
            this.assumedDestDictations.Clear();
            this.assumedDestDictations.Add(assumed);
            this.status = ConverterStatus.Unprocessing;
            return ResultCode.NORMAL;
        }

        /// <summary>Starts the conversion on its own thread (wait: not used, the caller passes false).</summary>
        internal ResultCode Start(bool wait)
        {
            if (this.files.Count == 0 || this.status == ConverterStatus.Processing)
            {
                return ResultCode.FILE_OPE_PARAMETER_ERROR;
            }
            this.stop = false;
            this.progress = 0;
            this.status = ConverterStatus.Processing;
            this.thread = new Thread(this.Convert);
            this.thread.IsBackground = true;
            this.thread.Start();
            return ResultCode.NORMAL;
        }

        internal void GetStatus(out ConverterStatus status)
        {
            status = this.status;
        }

        /// <summary>Progress of the run, 0 to 100.</summary>
        internal void GetProgress(out int progress)
        {
            progress = this.progress;
        }

        /// <summary>Stops the run; it ends in Interruption and leaves no output.</summary>
        internal void Stop()
        {
            this.stop = true;
        }

        public void Dispose()
        {
            this.Stop();
            if (this.thread != null)
            {
                this.thread.Join();
                this.thread = null;
            }
        }

        private void Convert()
        {
            ResultCode result = ResultCode.NORMAL;
            List<string> written = new List<string>();
            for (int i = 0; i < this.files.Count && result == ResultCode.NORMAL; i++)
            {
                string temp = null;
                try
                {
                    string src = this.files[i][0];
                    string dest = this.files[i][1];
                    int baseProgress = i * 100 / this.files.Count;
                    int share = 100 / this.files.Count;
                    if (DssCryptMulti.IsEncrypted(src, false))
                    {
                        temp = Path.GetTempFileName();
                        result = FileOperationUtilities.ConvertHeaderResult(DssCryptMulti.DecryptFile(temp, src, this.password, (p, u) => (byte)(this.stop ? 1 : 0), 0, false));
                        if (result != ResultCode.NORMAL)
                        {
                            break;
                        }
                        src = temp;
                    }
                    if (!DssCodec.CanDecode(src))
                    {
                        result = ResultCode.FILE_OPE_FILE_FORMAT_ERROR;
                        break;
                    }
                    DssCodec.Audio audio = DssCodec.Decode(src);
                    short[] samples = new short[audio.Samples.Length];
                    for (int pos = 0; pos < samples.Length; pos += BLOCK_SAMPLES)
                    {
                        if (this.stop)
                        {
                            break;
                        }
                        Array.Copy(audio.Samples, pos, samples, pos, Math.Min(BLOCK_SAMPLES, samples.Length - pos));
                        this.progress = baseProgress + (int)((long)pos * share / Math.Max(samples.Length, 1));
                    }
                    if (this.stop)
                    {
                        result = ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                        break;
                    }
                    audio.Samples = samples;
                    written.Add(dest);
                    DssCodec.Encode(dest, this.format, audio);
                    if (i == 0)
                    {
                        this.assumedDestDictations[0].RecordingTime = (int)((long)samples.Length * 1000 / Math.Max(audio.SampleRate, 1));
                        this.assumedDestDictations[0].FileSize = new FileInfo(dest).Length;
                    }
                }
                catch (Exception ex)
                {
                    Logging.Error(className, "Convert", this.files[i][0], ex);
                    result = ResultCode.FILE_OPE_FILE_FORMAT_ERROR;
                }
                finally
                {
                    if (temp != null)
                    {
                        FileOperationUtilities.DeleteFile(new FileInfo(temp));
                    }
                }
            }
            if (result != ResultCode.NORMAL)
            {
                foreach (string path in written)
                {
                    FileOperationUtilities.DeleteFile(new FileInfo(path));
                }
            }
            this.progress = result == ResultCode.NORMAL ? 100 : this.progress;
            this.status = result == ResultCode.NORMAL ? ConverterStatus.Complete : ConverterStatus.Interruption;
        }

        /// <summary>File format of a conversion format.</summary>
        private static DssFileFormat ToFileFormat(AudioFormat format)
        {
            switch (format)
            {
                case AudioFormat.None:
                    return DssFileFormat.Unknown;
                case AudioFormat.DSS_Mode_1:
                case AudioFormat.DSS_Mode_2:
                    return DssFileFormat.DSS;
                case AudioFormat.DS2_Mode_1:
                case AudioFormat.DS2_Mode_2:
                case AudioFormat.DS2_Mode_3:
                    return DssFileFormat.DS2;
                case AudioFormat.WMA_Mode_1:
                case AudioFormat.WMA_Mode_2:
                case AudioFormat.WMA_Mode_3:
                case AudioFormat.WMA_Mode_4:
                case AudioFormat.WMA_Mode_5:
                case AudioFormat.WMA_Mode_6:
                case AudioFormat.WMA_Mode_7:
                case AudioFormat.WMA_Mode_8:
                    return DssFileFormat.WMA;
                default:
                    return DssFileFormat.WAV;
            }
        }
    }
}
