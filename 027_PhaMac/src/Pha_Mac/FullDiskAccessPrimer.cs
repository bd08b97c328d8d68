/*
 * Tries to read a few protected locations under the user's home folder, to find out whether macOS
 * denies access to them. PrimeOnce probes each path from GetCandidatePaths through TryProbe, logs
 * the outcome and combines the results. A true result means at least one probe was refused.
 * OpenFullDiskAccessSettings is separate and opens the matching privacy pane in System Settings.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using Foundation;
using Proxy.Debug;

namespace Pha_Mac
{
    internal static class FullDiskAccessPrimer
    {
        /// <summary>
        /// Every path is probed even after a denial, because the OR keeps going. Any exception
        /// other than those TryProbe catches is logged, and the result gathered up to that point is
        /// returned.
        /// </summary>
        public static bool PrimeOnce()
        {
            bool accessDenied = false;

            try
            {
                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer starting probe.");

                foreach (string path in GetCandidatePaths ())
                {
                    accessDenied |= TryProbe (path);
                }

                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer completed. accessDenied={0}", accessDenied);
            }
            catch (Exception ex)
            {
                _ = Log.WriteError (LogTypes.Host, "FullDiskAccessPrimer failed.");
                _ = Log.WriteException (LogTypes.Host, ex);
            }

            return accessDenied;
        }

        private static string[] GetCandidatePaths()
        {
            string homeDirectory = Environment.GetFolderPath (Environment.SpecialFolder.UserProfile);

            return
            [
            Path.Combine (homeDirectory, "Library", "Application Support", "com.apple.TCC", "TCC.db"),
            Path.Combine (homeDirectory, "Library", "Mail"),
            Path.Combine (homeDirectory, "Library", "Safari")
        ];
        }

        public static void OpenFullDiskAccessSettings()
        {
            _ = NSWorkspace.SharedWorkspace.OpenUrl (new NSUrl ("x-apple.systempreferences:com.apple.preference.security?Privacy_AllFiles"));
        }

        private static bool TryProbe(string path)
        {
            // A missing path counts as not denied, so a result of true needs at least one path
            // that exists.
            if (!File.Exists (path) && !Directory.Exists (path))
            {
                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer skipped missing path {0}", path);
                return false;
            }

            try
            {
                // A directory is probed by reading its first entry, and a file by reading one
                // byte. Either read is enough to make the system check access. The wide FileShare
                // flags let the file be opened while other processes hold it.
                if (Directory.Exists (path))
                {
                    _ = Directory.EnumerateFileSystemEntries (path).FirstOrDefault ();
                }
                else
                {
                    using FileStream stream = new FileStream (path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    _ = stream.ReadByte ();
                }

                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer probe succeeded for {0}", path);
                return false;
            }
            catch (UnauthorizedAccessException ex)
            {
                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer probe was denied for {0}: {1}", path, ex.Message);
                // Only this exception counts as a denial.
                return true;
            }
            catch (IOException ex)
            {
                _ = Log.WriteInfo (LogTypes.Host, "FullDiskAccessPrimer probe failed for {0}: {1}", path, ex.Message);
                // Other I/O errors, such as a locked or unreadable file, are logged but do not
                // count as a denial.
                return false;
            }
        }
    }
}
