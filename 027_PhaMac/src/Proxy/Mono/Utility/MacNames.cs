using System;
using System.Buffers;
using System.Runtime.InteropServices;

namespace Proxy.Mono.Utility
{
    internal static class MacNames
    {
        private const uint kCFStringEncodingUTF8 = 0x08000100;

        [DllImport("/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration",
                   EntryPoint = "SCDynamicStoreCopyComputerName")]
        private static extern IntPtr SCDynamicStoreCopyComputerName(
            IntPtr store, IntPtr nameEncoding);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
                   EntryPoint = "CFStringGetLength")]
        private static extern long CFStringGetLength(IntPtr handle);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
                   EntryPoint = "CFStringGetCString")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CFStringGetCString(
            IntPtr theString, IntPtr buffer, IntPtr bufferSize, uint encoding);

        [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation",
                   EntryPoint = "CFRelease")]
        private static extern void CFRelease(IntPtr cf);

        internal static string GetComputerName()
        {
            // Off macOS there is no SystemConfiguration framework: the name .NET reports.
            if (!OperatingSystem.IsMacOS())
                return Environment.MachineName;
            // Returns a retained string that must be released with CFRelease, which the outer
            // finally does on every path.
            IntPtr cfString = SCDynamicStoreCopyComputerName(IntPtr.Zero, IntPtr.Zero);
            if (cfString == IntPtr.Zero)
                return Environment.MachineName;

            try
            {
                // Worst case: UTF-16 length × 4 bytes for UTF-8, plus NUL terminator
                int bufBytes = checked((int)(CFStringGetLength(cfString) * 4 + 1));
                IntPtr buf = Marshal.AllocHGlobal(bufBytes);
                try
                {
                    // Returns false when the buffer is too small or the text cannot convert, and
                    // the fallback name is used.
                    if (!CFStringGetCString(cfString, buf, bufBytes, kCFStringEncodingUTF8))
                        return Environment.MachineName;

                    return Marshal.PtrToStringUTF8(buf) ?? Environment.MachineName;
                }
                finally
                {
                    Marshal.FreeHGlobal(buf);
                }
            }
            finally
            {
                CFRelease(cfString);
            }
        }
    }
}
