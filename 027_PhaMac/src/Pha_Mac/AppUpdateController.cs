/*
 * Downloads an update file from a given URL into the user's Downloads folder, shows progress in a
 * window, then opens the file through the workspace and closes the window. Loading the window from
 * its nib runs AwakeFromNib, which wires the cancel button and the WebClient events and then
 * starts DoDownload. Client callbacks are queued onto the main thread before they touch the
 * progress bar and label. The state field records the phase and decides what the cancel button
 * does, while doCancel makes cancelling happen once. CloseUpdateUI detaches the client events,
 * stops the modal session and closes the window, and CloseApp turns true only after the file was
 * opened.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;
using System.Net;
using System.IO;
using Proxy.Mono.Common.Host;

namespace Pha_Mac
{
    public partial class AppUpdateController : NSWindowController
    {
        /// <summary>
        /// Share of the 0 to 100 bar given to downloading: a complete download shows 80.
        /// </summary>
        const double DOWNLOAD_PART = 80;
        /// <summary>
        /// Bar value shown while the downloaded file is being opened.
        /// </summary>
        const double MOUNT_PART = 90;
        const double UPDATE_PART = 95;

        private enum State { NONE, DOWNLOADING, UPDATING, FINISHED, ERROR };
        /// <summary>
        /// One client serves the controller's whole lifetime; its two events are attached in
        /// AwakeFromNib and detached in CloseUpdateUI.
        /// </summary>
        private WebClient client = new WebClient();

        private State state = State.NONE;
        /// <summary>
        /// Set by the first cancel click; later clicks return early, and the completion handler
        /// treats it like a cancelled download.
        /// </summary>
        private bool doCancel = false;
        /// <summary>
        /// Full path the download is written to, set by DoDownload and opened by DoUpdate.
        /// </summary>
        private string? downloadFile;
        private string? volumePath;

        private Proxy.Mono.Utility.PrxLog.InstanceLogger? instanceLogger;

        public AppUpdateController(NativeHandle handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AppUpdateController(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Loads the window from the nib named AppUpdate; the URL is kept for DoDownload, which
        /// starts once the nib has loaded.
        /// </summary>
        public AppUpdateController(string appBlobURL, Proxy.Mono.Common.Host.HostModuleState state) : base("AppUpdate") {

            Log.WriteInfo(2097152, "AppUpdateController Called: {0}", appBlobURL);
            this.AppBlobURL = appBlobURL;

            //Copy the current modules state for the UI in case this is a command
            this.CmdState = new HostModuleState(HostServerPlatform.Mac, HostServerMode.Normal);
            this.CmdState.CopyFrom(state);

            this.CloseApp = false;
        }

        public override void AwakeFromNib() {

            base.AwakeFromNib();
            // Lets the update window show on every Space rather than only the one it opened on.
            this.Window.CollectionBehavior = NSWindowCollectionBehavior.CanJoinAllSpaces;

            this.doCancel = false;
            btnCancel.Activated += OnCancel;

            progressUpdate.MinValue = 0;
            progressUpdate.MaxValue = 100;
            progressUpdate.Indeterminate = false;

            // Handlers are attached before DoDownload runs, so no progress or completion event is
            // missed.
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileCompleted += Client_DownloadFileCompleted;

            // The download starts as soon as the window is loaded; no separate call is needed.
            this.DoDownload();
        }

        private void DoDownload() {

            Log.WriteInfo(2097152, "DoDownload Got URL: {0}", this.AppBlobURL);
            if (this.AppBlobURL == null) {
                this.ReportError("Wrong update URL.");
                return;
            }

            this.state = State.DOWNLOADING;
            this.ReportProgress(0, "Preparing download.");

            // Takes the last path segment as the local name, e.g. a URL ending in /Update.zip
            // gives Update.zip.
            var localFileName = new NSUrl(this.AppBlobURL!).LastPathComponent;
            if (localFileName == null) {
                this.ReportError("Download failed. Error: malformed URL");
                return;
            }

            // On macOS the Personal folder is the home directory, so this is the Downloads folder
            // there; CreateDirectory does nothing if it already exists.
            string downloadDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Downloads");
            System.IO.Directory.CreateDirectory(downloadDir);

            // Picks a name that does not overwrite an existing file; null when every numbered
            // variant is taken.
            downloadFile = this.GetDownloadFilePath(downloadDir, localFileName);
            if (downloadFile == null) {
                this.ReportError("Download failed. Error: Can't create download file");
                return;
            }

            try {
                // Returns at once, and progress and the result arrive through the client events;
                // an invalid URL throws here from the Uri constructor and is reported as an error.
                client.DownloadFileAsync(new Uri(AppBlobURL!), downloadFile);
                ReportProgress(0, "Download started.");
            }
            catch (Exception e) {
                this.ReportError(String.Format("Download failed: {0}", e.Message));
            }
        }

        private void DoUpdate() {

            Log.WriteInfo(2097152, "DoUpdate Got file: {0}", this.downloadFile);
            this.state = State.UPDATING;
            ReportProgress(MOUNT_PART, String.Format("Opening downloaded update image: {0}.", downloadFile));
            // Opens the downloaded file with its default handler; the success path runs only when
            // the workspace reports the open was started.
            if (NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("file://" + this.downloadFile!))) {
                ReportSuccess("Running update. Application will now exit.");
            }
            else {
                // On this path the bar fills and the message names the file, but the state stays
                // UPDATING, so a cancel click closes the window.
                this.ReportProgress(100, String.Format("Error launching {0}", downloadFile));
            }
        }

        private void ReportProgress(double value, string message) {
            progressUpdate.DoubleValue = value;
            txtUpdate.StringValue = message;
        }

        private void ReportSuccess(string message) {
            Log.WriteInfo(2097152, "ReportSuccess Success: {0}", message);
            state = State.FINISHED;
            progressUpdate.DoubleValue = 100;
            txtUpdate.StringValue = message;

            // Public flag set only on this path; it records that the update was launched.
            this.CloseApp = true;

            //Give the user a blink of time to see the done message...
            System.Threading.Thread.Sleep(1000);
            this.CloseUpdateUI();
        }

        private void ReportError(string error) {
            Log.WriteError(2097152, "ReportError Error: {0}", error);
            // Moving to ERROR and retitling the button means the next click goes through
            // OnCancel's close branch.
            state = State.ERROR;
            txtUpdate.StringValue = error;
            btnCancel.Title = "Close";
        }

        private void Client_DownloadFileCompleted(object? sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Client events can arrive off the main thread, and AppKit controls must only be
            // updated on it, so the work is queued there.
            BeginInvokeOnMainThread(() => {
                // A cancel click sets doCancel before calling CancelAsync, so either flag leads to
                // the Cancelled message, which also switches the button to Close.
                if (e.Cancelled || this.doCancel) {
                    this.ReportError("Cancelled.");
                    return;
                }
                if (e.Error != null) {
                    this.ReportError(String.Format("Download failed: {0}", e.Error.Message));
                    return;
                }

                this.DoUpdate();
            });
        }

        private void Client_DownloadProgressChanged(object? sender, DownloadProgressChangedEventArgs e)
        {
            BeginInvokeOnMainThread(() => {
                //I will use maximum 80% of the progress for the downloading part.
                double part = e.TotalBytesToReceive / 100.0;
                // E.g. 500,000 of 2,000,000 bytes: part is 20,000, 500,000 / 20,000 is 25, and
                // times 0.8 that puts the bar at 20; a finished download reaches 80.
                double value = (e.BytesReceived / part) * (DOWNLOAD_PART/100);
                // Sizes are shown in kilobytes with one decimal, from bytes divided by 1024.
                ReportProgress(value, String.Format("Downloading: {0:F1}KB of {1:F1}KB.", e.BytesReceived / 1024F, e.TotalBytesToReceive / 1024F));

            });
        }

        private void OnCancel(object? sender, EventArgs e) {
            Log.WriteInfo(2097152, "Cancel Called by User");

            // Nothing is running in these states, so the click just closes the window.
            if(state== State.ERROR || state == State.FINISHED || state == State.NONE) {
                this.CloseUpdateUI();
            }

            if (doCancel) return;
            this.doCancel = true;

            // CancelAsync ends the download through DownloadFileCompleted with Cancelled set,
            // which reports an error; a later click then closes the window because the state is
            // ERROR.
            if (state == State.DOWNLOADING) {
                client.CancelAsync();
            }

            // While the file is being opened there is nothing to abort, so cancel closes the
            // window.
            if (state == State.UPDATING) {
                this.CloseUpdateUI();

            }

        }

        private void CloseUpdateUI() {
            // Detaching first stops late client events from updating the controls of a closed
            // window.
            client.DownloadProgressChanged -= Client_DownloadProgressChanged;
            client.DownloadFileCompleted -= Client_DownloadFileCompleted;
            NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(this, "NSWorkspaceDidMountNotification", null);
            // Ends the application's modal session so the code that ran this window modally can
            // continue.
            NSApplication.SharedApplication.StopModal();
            this.Window.Close();
        }

        /// <summary>
        /// Finds an available filename by appending a number to the base name if conflicts exist.
        /// </summary>
        /// <param name="downloadDir">The directory to check for conflicts</param>
        /// <param name="appFileName">The desired filename</param>
        /// <returns>An available file path that doesn't conflict with existing files</returns>
        private string? GetDownloadFilePath(string downloadDir, string appFileName)
        {
            string tryFileName = System.IO.Path.Combine(downloadDir, appFileName);

            // If file doesn't exist, use the original name
            if (!System.IO.File.Exists(tryFileName))
            {
                return tryFileName;
            }

            // Extract filename components
            string fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(appFileName);
            string extension = System.IO.Path.GetExtension(appFileName);

            // Try appending numbers 2-99
            for (int counter = 2; counter < 100; counter++)
            {
                // E.g. with Update.zip already present, this tries Update-2.zip, then
                // Update-3.zip, and so on up to Update-99.zip.
                string newFileName = System.IO.Path.Combine(downloadDir, $"{fileNameWithoutExt}-{counter}{extension}");
                if (!System.IO.File.Exists(newFileName))
                {
                    return newFileName;
                }
            }

            // Reached once all 98 numbered names exist; DoDownload reports null as an error.
            return null;
        }

        /// <summary>
        /// Hides the base property to return the window typed as AppUpdate; the cast relies on the
        /// nib's window being that class.
        /// </summary>
        public new AppUpdate Window => (AppUpdate)base.Window!;
        string? AppBlobURL { get; set; }
        HostModuleState? CmdState { get; set; }
        public bool CloseApp { get; private set; }
        /// <summary>
        /// Created on first use and reused afterwards, tied to this controller.
        /// </summary>
        private Proxy.Mono.Utility.PrxLog.InstanceLogger Log {
            get {
                if (instanceLogger == null)
                    instanceLogger = new Proxy.Mono.Utility.PrxLog.InstanceLogger(Proxy.Debug.Log, this);
                return instanceLogger;
            }
        }
    }
}
