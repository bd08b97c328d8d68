using System;
using System.Windows.Forms;
using Proxy.SDK;

namespace ProxyRecordingPlayer
{
    static class Program
    {
        /// <summary>
        /// ProxyRecordingPlayer.exe recording-file-or-URL output-file: exports the recording to the
        /// output file (mp4, or another format through the export profile).
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            ExportDialog dialog = new ExportDialog();
            // The dialog raises this unchecked when it closes.
            dialog.ExportDialogClosed += delegate { };
            // The output file comes first: it chooses the encoder the other calls go to.
            dialog.SetOutputFile(args[1]);
            dialog.SetVideoFromURL(args[0]);
            Application.Run(dialog);
        }

        /// <summary>
        /// The text of an encoder's error code: the SDK's lookup in GatewayHelper (033).
        /// </summary>
        public static string GetProxyErrorInfo(int code)
        {
            return GatewayHelper.GetProxyErrorInfo(code);
        }
    }
}
