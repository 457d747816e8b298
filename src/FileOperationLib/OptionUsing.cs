using System;
using System.Threading;

namespace DSS.FileOperationLib
{
    /// <summary>
    /// Marks that the library itself is applying option settings, so the change events it
    /// causes meanwhile are ignored (see OptionManagerDataChange).
    /// </summary>
    internal class OptionUsing : IDisposable
    {
        private static int usingCount;
        private bool disposed;

        public OptionUsing()
        {
            Interlocked.Increment(ref usingCount);
        }

        /// <summary>true while at least one OptionUsing is alive</summary>
        public static bool IsUsing
        {
            get { return Volatile.Read(ref usingCount) > 0; }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                Interlocked.Decrement(ref usingCount);
            }
        }
    }
}
