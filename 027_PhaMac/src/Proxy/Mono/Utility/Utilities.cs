using Proxy.Mono.Utility.PrxLog;
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Principal;

namespace Proxy.Mono.Utility
{
    public class Utilities
    {
        /// <summary>
        /// Never throws; any failure to create the directory or a probe file yields false.
        /// </summary>
        public static bool IsDirectoryWritableNoThrow(String log_dir)
        {
            try
            {
                Directory.CreateDirectory(log_dir);
            }
            catch(Exception)
            {
                return false;
            }

            try
            {
                string filename = Path.GetRandomFileName();
                // The probe file is deleted on close, so a successful check leaves nothing behind.
                File.Create(Path.Combine(log_dir, filename), 1, FileOptions.DeleteOnClose).Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
