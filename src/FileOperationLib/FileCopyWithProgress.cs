/*
 * Provides two file copies that report progress through a callback after each block and treat the
 * callback's answer as a request to cancel. Copy streams a local file into dest and then gives
 * dest the source's last write time. Download_DeviceVPN reads a client device file fully into
 * memory and then writes it to dest. On any result other than NORMAL, both delete dest.
 */
using System;
using System.IO;
using DSS.CFAWrapperLib;
using DSS.FileOperationLib.Log;

namespace DSS.FileOperationLib
{
    /// <summary>File copy that reports its progress and can be cancelled.</summary>
    internal static class FileCopyWithProgress
    {
        private const string className = "FileCopyWithProgress";
        /// <summary>
        /// Blocks are 64 KiB in both copies.
        /// </summary>
        private const int BLOCK_SIZE = 64 * 1024;

        /// <summary>Progress of a copy; returning true cancels it.</summary>
        internal delegate bool CopyCallback(long copySize, long totalSize);

        /// <summary>
        /// Copies src to dest (replacing it) block by block, calling callback after each block.
        /// A cancel or an error leaves no dest file.
        /// </summary>
        internal static ResultCode Copy(string dest, string src, CopyCallback callback)
        {
            ResultCode rtn = ResultCode.NORMAL;
            try
            {
                using (FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream output = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    long total = input.Length;
                    long done = 0;
                    byte[] buffer = new byte[BLOCK_SIZE];
                    int read;
                    do
                    {
                        // The last pass reads 0 bytes and still calls the callback with done equal
                        // to the total. Example: a 100 KiB file calls back with 65536, then
                        // 102400, then 102400 again.
                        read = input.Read(buffer, 0, buffer.Length);
                        output.Write(buffer, 0, read);
                        done += read;
                        // The total is passed as at least 1, so an empty file calls back with (0,
                        // 1) and callers can divide by it.
                        if (callback != null && callback(done, Math.Max(total, 1)))
                        {
                            rtn = ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                            break;
                        }
                    }
                    while (read > 0);
                }
                if (rtn == ResultCode.NORMAL)
                {
                    // The time stamp is set after both streams are closed, so the flush on close
                    // cannot alter it.
                    File.SetLastWriteTime(dest, File.GetLastWriteTime(src));
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "Copy", src + " -> " + dest, ex);
                // Any exception, including a failure to open either file, gives UNKNOWN_ERROR.
                rtn = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
            }
            if (rtn != ResultCode.NORMAL)
            {
                // Removes dest after a cancel or an error.
                FileOperationUtilities.DeleteFile(new FileInfo(dest));
            }
            return rtn;
        }

        /// <summary>Download from a recorder over the remote session.</summary>
        internal static ResultCode Download_DeviceVPN(string dest, string src, ClientFileAccesserWrapper.PROGRESSNOTIFYFUNC callback)
        {
            // The client file is read whole first (its size is known only then), then written to
            // dest block by block with progress; a non-zero answer of callback cancels.
            IntPtr handle;
            // If the open fails, nothing is written and the result is an access error.
            if (!ClientDeviceFile.OpenFile(src, out handle, FileAcess_VPN.Read))
            {
                Logging.Error(className, "Download_DeviceVPN", src);
                return ResultCode.FILE_OPE_FILE_ACCESS_ERROR;
            }
            MemoryStream data = new MemoryStream();
            try
            {
                byte[] buffer = new byte[BLOCK_SIZE];
                uint read;
                do
                {
                    // Reads until a call returns 0 bytes. The whole file is held in the
                    // MemoryStream.
                    ClientDeviceFile.ReadFile(handle, ref buffer, buffer.Length, out read);
                    data.Write(buffer, 0, (int)read);
                }
                while (read > 0);
            }
            finally
            {
                // The handle is closed even when reading throws. Such an exception is not caught
                // in this method and reaches the caller.
                ClientDeviceFile.CloseFile(handle);
            }
            ResultCode rtn = ResultCode.NORMAL;
            try
            {
                byte[] bytes = data.ToArray();
                // Kept at 1 or more so an empty file never reports a total of 0.
                ulong total = (ulong)Math.Max(bytes.Length, 1);
                using (FileStream output = new FileStream(dest, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    int done = 0;
                    // Because this is a do-while, an empty file still makes one pass that writes 0
                    // bytes and calls back once.
                    do
                    {
                        int count = Math.Min(BLOCK_SIZE, bytes.Length - done);
                        output.Write(bytes, done, count);
                        done += count;
                        // This callback takes the total first and the bytes done second, unlike
                        // CopyCallback. Any non-zero answer cancels the download.
                        if (callback != null && callback(total, (ulong)done, 0) != 0)
                        {
                            rtn = ResultCode.FILE_OPE_FILE_OPERATION_CANCEL;
                            break;
                        }
                    }
                    while (done < bytes.Length);
                }
            }
            catch (Exception ex)
            {
                Logging.Error(className, "Download_DeviceVPN", src + " -> " + dest, ex);
                rtn = ResultCode.FILE_OPE_FILE_OPERATION_UNKNOWN_ERROR;
            }
            if (rtn != ResultCode.NORMAL)
            {
                // A cancel or a write error leaves no partial dest file.
                FileOperationUtilities.DeleteFile(new FileInfo(dest));
            }
            return rtn;
        }
    }
}
