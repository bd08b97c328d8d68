/*
 * Writes events to the Windows Application log under a named source and turns event ids into
 * message text from that source's message DLL. The constructor finds the DLL path in the registry,
 * loads the DLL as a resource-only data file and registers the source, keeping both native handles
 * in fields. FormatEventMessage reads message text from the loaded module. LogEvent writes through
 * System.Diagnostics.EventLog instead. Dispose releases both handles.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Microsoft.Win32;

using Proxy.Windows.Utilities;


namespace Proxy.Windows.Utilities
{
    public class EventLogger : IDisposable
    {
        /// <summary>
        /// Handle from RegisterEventSource. It stays zero if registration failed, and Dispose
        /// releases it only when it is nonzero.
        /// </summary>
        private nint _hEventSource = IntPtr.Zero;
        private string _dllPath = "";
        /// <summary>
        /// Module handle of the message DLL. While it is zero, FormatEventMessage returns an empty
        /// string without calling FormatMessage.
        /// </summary>
        private nint _hModule = IntPtr.Zero;
        private string _sourceName = "";
        /// <summary>
        /// Selects the top two severity bits of an event id. Shifting the masked value right by 30
        /// gives 0 to 3, which indexes rgwEventTypes.
        /// </summary>
        private const uint SEVERITY_MASK = 0xC0000000;

        private enum EventLogTypes
        {
            EVENTLOG_SUCCESS = 0x0000,
            EVENTLOG_ERROR_TYPE = 0x0001,
            EVENTLOG_WARNING_TYPE = 0x0002,
            EVENTLOG_INFORMATION_TYPE = 0x0004,
            EVENTLOG_AUDIT_SUCCESS = 0x0008,
            EVENTLOG_AUDIT_FAILURE = 0x0010
        }
        /// <summary>
        /// Indexed by severity: 0x00000001 gives 0 (SuccessAudit), 0x40000001 gives 1
        /// (Information), 0x80000001 gives 2 (Warning) and 0xC0000001 gives 3 (Error).
        /// </summary>
        private static EventLogEntryType[] rgwEventTypes = new EventLogEntryType[] {
                EventLogEntryType.SuccessAudit,
                EventLogEntryType.Information,
                EventLogEntryType.Warning,
                EventLogEntryType.Error
            };
        private enum FormatMessageFlags
        {
            FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100,
            FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200,
            FORMAT_MESSAGE_FROM_STRING = 0x00000400,
            FORMAT_MESSAGE_FROM_HMODULE = 0x00000800,
            FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000,
            FORMAT_MESSAGE_ARGUMENT_ARRAY = 0x00002000,
            FORMAT_MESSAGE_MAX_WIDTH_MASK = 0x000000FF
        }

        private enum LoadLibraryFlags
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
            LOAD_IGNORE_CODE_AUTHZ_LEVEL = 0x00000010,
            LOAD_LIBRARY_AS_IMAGE_RESOURCE = 0x00000020,
            LOAD_LIBRARY_AS_DATAFILE_EXCLUSIVE = 0x00000040,
            LOAD_LIBRARY_REQUIRE_SIGNED_TARGET = 0x00000080,
            LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
            LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200,
            LOAD_LIBRARY_SEARCH_USER_DIRS = 0x00000400,
            LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
            LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000
        }

        public EventLogger(string sourceName)
        {
            _sourceName = sourceName;
            // All native setup runs here. A failure does not throw; it leaves the affected handle
            // at zero.
            InitializeEventSource();
        }

        private void InitializeEventSource()
        {
            // The empty catch swallows registry and interop errors, so any step that has not run
            // leaves its field at its initial value.
            try
            {
                // Get the event source's message file path from the Registry
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(
                    $@"SYSTEM\CurrentControlSet\Services\EventLog\Application\{_sourceName}"))
                {
                    if (key != null)
                    {
                        // A missing value makes _dllPath null. The IsNullOrEmpty check below
                        // treats that the same as an empty path.
                        _dllPath = key.GetValue("EventMessageFile")?.ToString();
                    }
                }

                // Load the message resource DLL
                if (!string.IsNullOrEmpty(_dllPath))
                {
                    // Loading as a data file and image resource maps the DLL only so its message
                    // resources can be read; its code does not run. A failed load leaves the
                    // handle at zero.
                    _hModule = LoadLibraryEx(_dllPath, IntPtr.Zero,
                        (uint)(LoadLibraryFlags.LOAD_LIBRARY_AS_DATAFILE | LoadLibraryFlags.LOAD_LIBRARY_AS_IMAGE_RESOURCE));
                }

                // Register the event source
                _hEventSource = RegisterEventSource(null, _sourceName);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Looks up eventId in the message DLL and returns the text with %1, %2 and so on filled
        /// from insertionStrings. It returns an empty string if the module is not loaded or the
        /// lookup fails.
        /// </summary>
        public string FormatEventMessage(uint eventId, params string[] insertionStrings)
        {
            if (_hModule == IntPtr.Zero)
                return string.Empty;

            IntPtr buffer = IntPtr.Zero;
            string message = string.Empty;

            try
            {
                uint flags = (uint)(FormatMessageFlags.FORMAT_MESSAGE_FROM_HMODULE |
                           FormatMessageFlags.FORMAT_MESSAGE_ALLOCATE_BUFFER);

                // Add ARGUMENT_ARRAY flag if we have insertion strings
                flags |= (insertionStrings != null && insertionStrings.Length > 0)
                    ? (uint)FormatMessageFlags.FORMAT_MESSAGE_ARGUMENT_ARRAY
                    : (uint)FormatMessageFlags.FORMAT_MESSAGE_IGNORE_INSERTS;

                // Because ALLOCATE_BUFFER is set, the system allocates the output and stores its
                // address in buffer, so nSize 0 is accepted. The result is the character count,
                // and 0 means failure.
                int result = FormatMessage(
                    flags,
                    _hModule,
                    eventId,
                    0, // Default language
                    ref buffer,
                    0,
                    insertionStrings
                );
                int hr = Marshal.GetLastWin32Error();

                if (result > 0 && buffer != IntPtr.Zero)
                {
                    // The allocated text is UTF-16 and null-terminated, so PtrToStringUni reads it
                    // up to the terminator.
                    message = Marshal.PtrToStringUni(buffer);
                }
            }
            finally
            {
                // Runs even if the string copy throws, so the system-allocated buffer is freed on
                // every path that produced one.
                if (buffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(buffer);
            }

            return message;
        }

        public void LogEvent(uint eventId, params string[] insertionStrings)
        {
            try
            {
                using (var eventLog = new EventLog("Application"))
                {
                    eventLog.Source = _sourceName;
                    // Category 0 is used and the entry type follows the id's severity bits. The id is passed whole, so
                    // the viewer finds its text in the source's message file by the full 32-bit
                    // value, severity bits included.
                    EventInstance eventInstance = new EventInstance((long)eventId, 0,
                        rgwEventTypes[(eventId & SEVERITY_MASK) >> 30]);

                    // The insertion strings fill the placeholders of the message text. Errors such
                    // as an unregistered source are swallowed, so logging never throws to the
                    // caller.
                    eventLog.WriteEvent(eventInstance, insertionStrings);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each handle is set back to zero after release, so a second Dispose call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_hEventSource != IntPtr.Zero)
            {
                DeregisterEventSource(_hEventSource);
                _hEventSource = IntPtr.Zero;
            }
            if (_hModule != IntPtr.Zero)
            {
                FreeLibrary(_hModule);
                _hModule = IntPtr.Zero;
            }
        }

        // Native methods for loading message DLLs and formatting messages
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "LoadLibraryEx")]
        private static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, uint dwFlags);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FreeLibrary")]
        private static extern int FreeLibrary(IntPtr hModule);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "FormatMessage")]
        private static extern int FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId,
            ref IntPtr lpBuffer, uint nSize, string[] Arguments);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "RegisterEventSource")]
        private static extern IntPtr RegisterEventSource(string lpUNCServerName, string lpSourceName);

        [DllImport("advapi32.dll", SetLastError = true, EntryPoint = "DeregisterEventSource")]
        private static extern bool DeregisterEventSource(IntPtr hEventLog);
    }
}
