using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TalnoLia.Helper
{
    public static class HelperFunctions
    {
        /// <summary>
        /// Name of the method that calls this one, for the exception events.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetMethodName()
        {
            return new StackTrace().GetFrame(1).GetMethod().Name;
        }

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, uint count);
    }
}
