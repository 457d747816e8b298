// Stand-in for the client file access of a remote session (the library that reaches the files of
// a recorder attached to the client machine). Here the client is this machine: every call acts on
// the local file or folder at the given path.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DSS.CFAWrapperLib
{
    /// <summary>Access mode of an opened client file.</summary>
    public enum FileAcess_VPN
    {
        /// <summary>Read only.</summary>
        Read,
    }

    /// <summary>Client file access.</summary>
    public static class ClientFileAccesserWrapper
    {
        /// <summary>Progress of a client copy; a non-zero answer stops it.</summary>
        public delegate uint PROGRESSNOTIFYFUNC(ulong totalSize, ulong copySize, uint userParam);
    }

    /// <summary>Folders of the client.</summary>
    public static class ClientDeviceDirectory
    {
        /// <summary>Paths of the files in a folder.</summary>
        public static string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }
    }

    /// <summary>Files of the client.</summary>
    public static class ClientDeviceFile
    {
        /// <summary>Attributes of a file.</summary>
        public static FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        /// <summary>Sets the attributes of a file.</summary>
        public static void SetAttributes(string path, FileAttributes attributes)
        {
            File.SetAttributes(path, attributes);
        }

        /// <summary>Deletes a file.</summary>
        public static void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>Opens a file for reading; false when it cannot be opened.</summary>
        public static bool OpenFile(string path, out IntPtr handle, FileAcess_VPN access)
        {
            handle = IntPtr.Zero;
            FileStream stream;
            try
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            handle = GCHandle.ToIntPtr(GCHandle.Alloc(stream));
            return true;
        }

        /// <summary>Reads up to size bytes into the start of buffer; readSize is 0 at the end of the file.</summary>
        public static void ReadFile(IntPtr handle, ref byte[] buffer, int size, out uint readSize)
        {
            FileStream stream = (FileStream)GCHandle.FromIntPtr(handle).Target;
            readSize = (uint)stream.Read(buffer, 0, size);
        }

        /// <summary>Closes a file opened by OpenFile.</summary>
        public static void CloseFile(IntPtr handle)
        {
            GCHandle gcHandle = GCHandle.FromIntPtr(handle);
            ((FileStream)gcHandle.Target).Dispose();
            gcHandle.Free();
        }
    }
}
