/*
 * Exports one recording to a video file through one of two hidden ActiveX encoders: prxEncoder2
 * when the output path ends in "mp4", prxEncoder otherwise. Callers set the output, the input (a
 * URL or a gateway session) and optional audio, then the form's Load event calls Begin. Begin
 * either starts encoding at once or first downloads remote audio to a temp file with WebClient and
 * encodes from its completion handler. Encoder and download events update the progress bar, status
 * line and title, and every run ends in OnSuccess or OnError. The flags running, downloading_audio
 * and closing hold a close request open while work is in progress, and OnSuccess or OnError finish
 * that close.
 */
using System;
using System.IO;
using System.Windows.Forms;
using AxPRXENCLib;
using PRXCMNLib;
using System.Net;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ProxyRecordingPlayer
{	
	/// <summary>
	/// Each input setter sends its data to the encoder that mp4_encoding selects at the moment of
	/// the call, and only SetOutputFile changes that flag. SetOutputFile must therefore run before
	/// SetVideoFromURL, SetVideoFromGateway and SetAudio, and all of them before Load fires Begin.
	/// </summary>
	public class ExportDialog : System.Windows.Forms.Form
	{
        /// <summary>
        /// True routes every encoder call to prxEncoder2, false to prxEncoder; it starts true and
        /// is recomputed from the output file extension.
        /// </summary>
        bool mp4_encoding;
        /// <summary>
        /// True from just before StartEncoding until OnSuccess or OnError; while set, a close
        /// request cancels encoding instead of closing.
        /// </summary>
        bool running;
        /// <summary>
        /// Set once by CloseExportDialog; afterwards OnSuccess and OnError close the form
        /// themselves.
        /// </summary>
        bool closing;
        /// <summary>
        /// Total length from onEncodeStart, in milliseconds (it is shown divided by 1000 as
        /// seconds); 0 means progress events are ignored.
        /// </summary>
        int encoding_length;
        string output_file;

        // the session key (file name or session id not including the path)
        string session_key;
		
        // audio file for download
        bool download_audio;
        /// <summary>
        /// True only while DownloadFileAsync is in flight; a close request then cancels the
        /// download first.
        /// </summary>
        bool downloading_audio;
        Uri audio_download_uri;
        /// <summary>
        /// Audio start offset in seconds, held for a remote file until its download finishes, then
        /// multiplied by 1000 for the encoder.
        /// </summary>
        int input_audio_offset;
        WebClient web_client;
        /// <summary>
        /// Temp file path that receives the downloaded audio; FormClosed deletes it when it is set.
        /// </summary>
        string audio_local_url;

		private System.Windows.Forms.PictureBox pictureCopy;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.Windows.Forms.TextBox textBoxAbove;
		private System.Windows.Forms.TextBox textBoxBelow;
		private System.Windows.Forms.PictureBox pictureInfo;
		private System.Windows.Forms.Button buttonPlay;
		private System.Windows.Forms.Button buttonFolder;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Label labelComplete;
        private AxPRXENCLib.AxProxyEncoder prxEncoder;
		private System.Windows.Forms.TextBox labelStatus;
        private AxPRXENC2Lib.AxProxyEncoder2 prxEncoder2;

        /// <summary>
        /// Hides the text caret of the given window so the read-only text boxes show no blinking
        /// cursor.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool HideCaret(IntPtr hWnd);

        /// <summary>
        /// Dialog closed event
        /// </summary>
        public event ExportDialogClosedHandler ExportDialogClosed = null;
        /// <summary>
        /// Raised from FormClosed after the temp audio file is removed.
        /// </summary>
        public delegate void ExportDialogClosedHandler();
		
		private System.ComponentModel.IContainer components;

        public ExportDialog()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            prxEncoder.appname = System.Windows.Forms.Application.ProductName;

            //attach to the Proxy Encoder event handlers
            prxEncoder.onConnectAudioSuccess += new AxPRXENCLib._ProxyEncoderEvents_onConnectAudioSuccessEventHandler(prxEncoder_onConnectAudioSuccess);
            prxEncoder.onConnectProgress += new AxPRXENCLib._ProxyEncoderEvents_onConnectProgressEventHandler(prxEncoder_onConnectProgress);
            prxEncoder.onEncodeComplete += new AxPRXENCLib._ProxyEncoderEvents_onEncodeCompleteEventHandler(prxEncoder_onEncodeComplete);
            prxEncoder.onEncodeError += new AxPRXENCLib._ProxyEncoderEvents_onEncodeErrorEventHandler(prxEncoder_onEncodeError);
            prxEncoder.onEncodeProgress += new AxPRXENCLib._ProxyEncoderEvents_onEncodeProgressEventHandler(prxEncoder_onEncodeProgress);
            prxEncoder.onEncodeStart += new AxPRXENCLib._ProxyEncoderEvents_onEncodeStartEventHandler(prxEncoder_onEncodeStart);

            // Encoder2 event handlers
            prxEncoder2.appname = Application.ProductName;
            prxEncoder2.onConnectAudioSuccess += new AxPRXENC2Lib._ProxyEncoder2Events_onConnectAudioSuccessEventHandler(PrxEncoder2_onConnectAudioSuccess);
            prxEncoder2.onConnectProgress += new AxPRXENC2Lib._ProxyEncoder2Events_onConnectProgressEventHandler(PrxEncoder2_onConnectProgress);
            prxEncoder2.onEncodeComplete += new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeCompleteEventHandler(PrxEncoder2_onEncodeComplete);
            prxEncoder2.onEncodeError += new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeErrorEventHandler(PrxEncoder2_onEncodeError);
            prxEncoder2.onEncodeProgress += new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeProgressEventHandler(PrxEncoder2_onEncodeProgress);
            prxEncoder2.onEncodeStart += new AxPRXENC2Lib._ProxyEncoder2Events_onEncodeStartEventHandler(PrxEncoder2_onEncodeStart);

            // Defaults to the mp4 encoder until SetOutputFile decides from the path.
            mp4_encoding = true;
            running = false;
            closing = false;
            encoding_length = 0;
            output_file = null;
            session_key = "";
        
            // audio file for download
            download_audio = false;
            downloading_audio = false;
            audio_download_uri = null;
            input_audio_offset = 0;
            web_client = null;
            audio_local_url = null;

            // The bar holds a 0–100 percentage, shared by the download and encoding progress
            // handlers.
            progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Value = 0;
			
			buttonPlay.Enabled = false;
			buttonFolder.Enabled = false;
			
			// Starts as Cancel; OnSuccess and OnError relabel it Close.
			buttonClose.Text = "Cancel";

			// fix title
			this.Text = "Export Recording";
		}

		/// <summary>
		/// Sets the video for conversion from URL
		/// </summary>
		public void SetVideoFromURL(string videourl)
		{
            // Only the last path segment is kept, e.g. ".../rec/s1.prx" gives "s1.prx", which is
            // then shown in the title during progress.
            this.session_key = Path.GetFileName(videourl);

            if (mp4_encoding)
                prxEncoder2.SetInputRecordingFileURL(videourl, "", null);
            else
    			prxEncoder.SetInputRecordingFileURL(videourl, "", null);

            this.textBoxAbove.Lines = new string[] { "Converting from URL:", videourl };
            // A zero-length selection at the end leaves no text highlighted, and focus then moves
            // to the progress bar.
            this.textBoxAbove.Select(this.textBoxAbove.Text.Length, 0);
			progressBar.Select();

			// hide caret
			HideCaret(this.textBoxAbove.Handle);
		}
        /// <summary>
        /// Sets the video for conversion via Gateway
        /// </summary>
        public void SetVideoFromGateway(string bstrProtocol, string bstrStationName,
            string bstrSessionKey, string credentials, IProxyCertError certError)
        {
            // The session id is used as the title key in place of a file name.
            this.session_key = bstrSessionKey;

            if (mp4_encoding)
                prxEncoder2.SetInputGatewayRecordedSession(bstrProtocol, bstrStationName, bstrSessionKey, credentials, certError);
            else
                prxEncoder.SetInputGatewayRecordedSession(bstrProtocol, bstrStationName, bstrSessionKey, credentials, certError);

            this.textBoxAbove.Lines = new string[] { "Converting via Gateway " + bstrStationName, "SessionID: " + bstrSessionKey };
            this.textBoxAbove.Select(this.textBoxAbove.Text.Length, 0);
            progressBar.Select();

            // hide caret
            HideCaret(this.textBoxAbove.Handle);

            // fix title
            this.Text = "Export Recording: " + bstrSessionKey;
        }
        /// <summary>
        /// Sets the output video file
        /// </summary>
        public void SetOutputFile(string outputPath)
		{
			output_file = outputPath;

            // Ordinal, case-insensitive test on the end of the path: "Out.MP4" selects prxEncoder2
            // and "out.wmv" selects prxEncoder.
            mp4_encoding = this.output_file.EndsWith("mp4", StringComparison.OrdinalIgnoreCase);
            if (mp4_encoding)
                prxEncoder2.SetOutputVideoFile(output_file);
            else
    			prxEncoder.SetOutputVideoFile(output_file);

			this.textBoxBelow.Lines = new string[] {"Destination:", outputPath};
			
			this.textBoxBelow.Select(this.textBoxBelow.Text.Length, 0);
			progressBar.Select();
			
			// hide caret
			HideCaret(this.textBoxBelow.Handle);
    	}

        /// <summary>
        /// Sets the audio file (local or online via http://)
        /// </summary>
        public void SetAudio(string audiourl, int audiostartposition)
        {
            // it is a local file and we do not need to download it
            this.audio_download_uri = new System.Uri(audiourl);
            // Local paths and file: URIs count as files; a relative path makes the Uri constructor
            // throw UriFormatException above.
            if (this.audio_download_uri.IsFile)
            {
                if (mp4_encoding)
                {
                    // The offset goes to the encoder in milliseconds, e.g. 5 seconds becomes 5000;
                    // an offset of 0 makes no call.
                    prxEncoder2.SetInputAudioFile(audiourl);
                    // apply start position
                    if (audiostartposition != 0)
                        prxEncoder2.SetInputAudioOffset(audiostartposition * 1000);
                }
                else
                {
                    prxEncoder.SetInputAudioFile(audiourl);
                    // apply start position
                    if (audiostartposition != 0)
                        prxEncoder.SetInputAudioOffset(audiostartposition * 1000);
                }
            }
            else
            {
                // it is on the web and we need to download it first
                download_audio = true;
                // The download and the offset are applied later, in Begin and
                // DownloadFileCompleted.
                input_audio_offset = audiostartposition;
            }
        }

        /// <summary>
        /// Points ProxyEncoder to the file and starts conversion
        /// </summary>
        void Begin()
        {
            // start downloading audio file first
            if (download_audio)
            {
                //display feedback
                this.labelStatus.Text = "Downloading Audio file.";
                this.Text = "Downloading Audio file.";
                // A new WebClient for this run; its completion handler continues the export.
                web_client = new System.Net.WebClient();
                // set event handlers
                web_client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(web_client_DownloadProgressChanged);
                web_client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(web_client_DownloadFileCompleted);

                // get temporary local file
                audio_local_url = Path.GetTempFileName();

                // download the file asynchronously
                downloading_audio = true;
                // Only failures raised before the transfer starts are caught here; later failures
                // and cancellation arrive in DownloadFileCompleted.
                try
                {
                    web_client.DownloadFileAsync(this.audio_download_uri, this.audio_local_url);
                }
                catch (Exception e)
                {
                    downloading_audio = false;
                    this.OnError(String.Format("Audio download failed. Error: {0}", e.Message));
                    return;
                }
                // Encoding is not started here; DownloadFileCompleted calls BeginEncoding after
                // the audio is in place.
                return;
            }

            // otherwise begin encoding
            BeginEncoding();
        }
        void BeginEncoding()
        {
            // Only the legacy encoder is given a profile file; prxEncoder2 gets none.
            if (!mp4_encoding)
            {
                //save profile with additional settings
                byte[] encodingProfile = Properties.Resources.ExportRecording;
                string fileProfile = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ExportRecordingClickOnce.prx");
                // The embedded profile is written only when the file is absent, so an existing
                // file in the Personal folder is reused as it stands.
                if (!File.Exists(fileProfile))
                    File.WriteAllBytes(fileProfile, encodingProfile);
                prxEncoder.SetInputProfileFile(fileProfile);
            }
    		
            // Set before starting so that a close request during a failing start still takes the
            // cancel path; OnError clears it on failure.
            running = true;
			try 
			{
                // Point and start!
                if (mp4_encoding)
                    prxEncoder2.StartEncoding();
                else
                    prxEncoder.StartEncoding();
            }
            catch (COMException comEx)
            {
                this.OnError(String.Format("Conversion Error: {0:x}.", Program.GetProxyErrorInfo(comEx.ErrorCode)));
                return;
            }
        }

        private void web_client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancelled is set after CloseExportDialog calls CancelAsync; OnError then closes the
            // form because closing is already true.
            if (e.Cancelled)
            {
                //display feedback
                this.downloading_audio = false;

                this.OnError("Audio download has been canceled.");
                return;
            }

            if (e.Error != null)
            {
                //display feedback
                this.downloading_audio = false;

                this.OnError(String.Format("Audio download failed. Error: {0}", e.Error.Message));
                return;
            }

            //display feedback
            this.labelStatus.Text = String.Format("Audio download finished successfully.");
            // Restores the title that Begin and the progress handler replaced with download
            // status.
            this.Text = "Export Recording";
            this.downloading_audio = false;

            // point to audio file and apply start position
            if (mp4_encoding)
            {
                // The downloaded copy replaces the remote URI as the audio input; offset 3 seconds
                // becomes 3000.
                prxEncoder2.SetInputAudioFile(audio_local_url);
                if (input_audio_offset != 0)
                    prxEncoder2.SetInputAudioOffset(input_audio_offset * 1000);
            }
            else
            {
                prxEncoder.SetInputAudioFile(audio_local_url);
                if (input_audio_offset != 0)
                    prxEncoder.SetInputAudioOffset(input_audio_offset * 1000);
            }

            this.BeginEncoding();
        }
        private void web_client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // ProgressPercentage runs 0–100, matching the bar's range.
            this.progressBar.Value = e.ProgressPercentage;
            this.labelStatus.Text = String.Format("Downloading Audio file: {0}%.", this.progressBar.Value.ToString());
            this.Text = String.Format("{0}% of Audio file", this.progressBar.Value.ToString());
        }

        /// <summary>
        /// Work starts only when the form loads, so every setter must have run before the form is
        /// shown.
        /// </summary>
        private void ExportDialog_Load(object sender, System.EventArgs e)
		{
            Begin();
		}

        private void buttonPlay_Click(object sender, System.EventArgs e)
        {
            // The file is checked again at click time because it may have been moved or deleted
            // after the conversion.
            if (output_file == null || !System.IO.File.Exists(output_file))
            {
                MessageBox.Show(this, "Could not find the output file.", Application.ProductName + " Error");
                return;
            }

            try
            {
                System.Diagnostics.Process.Start(output_file);
            }
            catch (Exception excep)
            {
                MessageBox.Show(this, String.Format("Exception while trying to open output file: {0}", excep.Message), Application.ProductName + " Error");
                return;
            }
        }

        private void buttonFolder_Click(object sender, System.EventArgs e)
        {
            if (output_file == null || !System.IO.File.Exists(output_file))
            {
                MessageBox.Show(this, "Could not find the output file.", Application.ProductName + " Error");
                return;
            }

            try
            {
                // "/select," opens the folder with the file highlighted; quotes are stripped so
                // the path stays inside one quoted argument.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + output_file.Replace("\"", "") + "\"");
            }
            catch (Exception excep)
            {
                MessageBox.Show(this, String.Format("Exception while trying to open output file: {0}", excep.Message), Application.ProductName + " Error");
                return;
            }
        }

		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			CloseExportDialog();
		}

		private void ExportDialog_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			CloseExportDialog();
			// While downloading or encoding, the close is refused here and finished later by
			// OnSuccess or OnError, which call Close once closing is set.
			if (downloading_audio || running)
				e.Cancel = true;
		}

		/// <summary>
		/// Runs once the form is really closed, after any deferred close has finished.
		/// </summary>
		private void ExportDialog_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
            // remove local audio file if it was downloaded
            if (audio_local_url != null)
                System.IO.File.Delete(audio_local_url);

            ExportDialogClosed();
        }
		
		public void CloseExportDialog()
		{
			// Makes repeat requests a no-op, including the nested FormClosing that this method's
			// own Close call raises.
			if (closing)
				return;
				
			closing = true;

            // if it downloads, cancel this first
            if (downloading_audio)
            {
                // A download is cancelled before anything else; encoding has not started yet in
                // this state.
                web_client.CancelAsync();
                return;
            }

            if (running)
			{
                // point and cancel!
                try
				{
                    // The form stays open after cancelling until an encoder completion or error
                    // event runs OnSuccess or OnError.
                    if (mp4_encoding)
                        prxEncoder2.CancelEncoding();
                    else
    					prxEncoder.CancelEncoding();
                }
				catch(COMException)
				{
					// If the cancel call itself fails, encoding is treated as stopped and the form
					// closes at once.
					running = false;
					this.Close();
				}
			}
			else
			{
				this.Close();
			}
		}

		//  Event handlers

        private void prxEncoder_onEncodeStart(object sender, _ProxyEncoderEvents_onEncodeStartEvent e)
        {
            // e.g. 90000 ms shows as "90 seconds"; integer division truncates 90999 to 90 as well.
            encoding_length = e.ulLength;
            this.labelStatus.Text = String.Format("Connected. Encoding length: {0} seconds.", encoding_length / 1000);
        }

        private void prxEncoder_onEncodeProgress(object sender, _ProxyEncoderEvents_onEncodeProgressEvent e)
		{			
			// Skips progress before onEncodeStart has supplied a length, which also avoids
			// dividing by zero.
			if (encoding_length == 0)
				return;
			
			// Float ratio times 100, truncated: 30000 of 120000 ms gives 25.
			progressBar.Value = (int) (((float) e.ulTime / encoding_length) * 100);
			this.labelStatus.Text = String.Format("Converted {0} seconds ({1}%).", e.ulTime / 1000, progressBar.Value.ToString());
			
			this.Text = String.Format("{0}% of {1}", progressBar.Value.ToString(), session_key);
        }

        private void prxEncoder_onEncodeError(object sender, _ProxyEncoderEvents_onEncodeErrorEvent e)
        {
            this.OnError(String.Format("Conversion Error: {0:x}.", Program.GetProxyErrorInfo(e.lErrorID)));
            return;
        }

        private void prxEncoder_onEncodeComplete(object sender, _ProxyEncoderEvents_onEncodeCompleteEvent e)
        {
            // Encoding was successful - no more to do
            this.OnSuccess();
        }

		/// <summary>
		/// Ends a successful run; Play and Open Folder are enabled only here.
		/// </summary>
		void OnSuccess()
		{
			running = false;
			this.buttonClose.Text = "Close";
			buttonPlay.Enabled = true;
			buttonFolder.Enabled = true;
			
			pictureCopy.Hide();
			pictureInfo.Show();
			labelComplete.Show();
			labelComplete.Text = "Conversion Complete";
			labelStatus.Text = "Conversion completed successfully.";
			this.Text = "Conversion complete";
			
			// A close requested during the run is completed now.
			if (closing)
				this.Close();
		}

		/// <summary>
		/// Ends a failed or cancelled run; Play and Open Folder stay disabled.
		/// </summary>
		void OnError(string error_text)
		{
			running = false;
			
			this.buttonClose.Text = "Close";

			pictureCopy.Hide();
			pictureInfo.Show();
			labelComplete.Show();
			
			labelComplete.Text = "Conversion Error";
			labelStatus.Text = error_text;
			this.Text = "Conversion failed";
			
			// A close deferred during a download or encoding is completed here.
			if (closing)
				this.Close();
		}

		/// <summary>
		/// Computes a progress user message by ulProgress
		/// </summary>
        /// <param name="ulProgress">progress value. >=3999 when connected</param>
        /// <returns>string progress message</returns>
        private string ComputeProgressMessage( int ulProgress)
        {
            // Thresholds are tested from highest to lowest and the first match wins, e.g. 2500 is
            // below 3000 but at least 2200, so it gives "Authenticating end-to-end...".
            if (ulProgress >= 3999)
            {
                // Connection complete
                return "Connection complete";
            }
            if (ulProgress >= 3000)
            {
                // Connected, receiving data
                return "Receiving data...";
            }
            if (ulProgress >= 2200)
            {
                // Network authentication negotiation
                return "Authenticating end-to-end...";
            }
            if (ulProgress >= 1999)
            {
                // Gateway connected.  Waiting for data
                return "Waiting for data...";
            }
            if (ulProgress >= 1800)
            {
                // Gateway connected. Starting up
                return "Gateway is initializing...";
            }
            if (ulProgress >= 1400)
            {
                // Gateway authentication negotiation
                return ("Gateway is authenticating...");
            }
            if (ulProgress >= 1200)
            {
                // Gateway Connection
                return ("Gateway is connecting...");
            }
            if (ulProgress >= 1080)
            {
                // WOL, waiting to retry connection
                return ("Gateway is retrying after WOL...");
            }
            if (ulProgress >= 1040)
            {
                // WOL, sending Wake On Lan signal
                return ("Gateway is sending WOL signal...");
            }
            if (ulProgress >= 1000)
            {
                // Gateway searching for workstation
                return ("Gateway is searching...");
            }
            // Values from 999 down to 800 are not reached by the gateway branches above, which all
            // require 1000 or more.
            if (ulProgress >= 999)
            {
                // Waiting for server / end to start sending data
                return ("Waiting for data...");
            }

            if (ulProgress >= 800)
            {
                // Initialization
                return "Initializing...";
            }
            if (ulProgress >= 400)
            {
                // Network authentication negotiation
                return "Authenticating...";
            }
            if (ulProgress >= 200)
            {
                // Connection
                return "Connecting...";
            }
            // Any negative value falls through every test and gives an empty status line.
            if (ulProgress >= 0)
            {
                // Searching
                return "Searching...";
            }

            return "";
        }

        private void prxEncoder_onConnectProgress(object sender, _ProxyEncoderEvents_onConnectProgressEvent e)
        {
            // Connection stages replace the status text until onEncodeStart reports the length.
            this.labelStatus.Text = this.ComputeProgressMessage(e.ulProgress);
        }
        private void prxEncoder_onConnectAudioSuccess(object sender, _ProxyEncoderEvents_onConnectAudioSuccessEvent e)
        {
        }

        //  Encoder2 Event handlers

        private void PrxEncoder2_onEncodeStart(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onEncodeStartEvent e)
        {
            // Encoder2 reports the length in a type that needs a cast to int.
            encoding_length = (int)e.ulLength;
            this.labelStatus.Text = String.Format("Connected. Encoding length: {0} seconds.", encoding_length / 1000);
        }
        private void PrxEncoder2_onEncodeProgress(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onEncodeProgressEvent e)
        {
            if (encoding_length == 0)
                return;

            // Same percentage rule as the legacy handler: 45000 of 60000 ms gives 75.
            progressBar.Value = (int)(((float)e.ulTime / encoding_length) * 100);
            this.labelStatus.Text = String.Format("Converted {0} seconds ({1}%).", e.ulTime / 1000, progressBar.Value.ToString());

            this.Text = String.Format("{0}% of {1}", progressBar.Value.ToString(), session_key);
        }
        private void PrxEncoder2_onEncodeError(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onEncodeErrorEvent e)
        {
            // The same error path as the legacy encoder, so both end in OnError.
            this.OnError(String.Format("Conversion Error: {0:x}.", Program.GetProxyErrorInfo(e.lErrorID)));
            return;
        }
        private void PrxEncoder2_onEncodeComplete(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onEncodeCompleteEvent e)
        {
            // Encoding was successful - no more to do
            this.OnSuccess();
        }
        private void PrxEncoder2_onConnectProgress(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onConnectProgressEvent e)
        {
            this.labelStatus.Text = this.ComputeProgressMessage(e.ulProgress);
        }
        private void PrxEncoder2_onConnectAudioSuccess(object sender, AxPRXENC2Lib._ProxyEncoder2Events_onConnectAudioSuccessEvent e)
        {
        }

        /// <summary>
        /// Releases designer-created components, then the form.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDialog));
			this.pictureCopy = new System.Windows.Forms.PictureBox();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.textBoxAbove = new System.Windows.Forms.TextBox();
			this.textBoxBelow = new System.Windows.Forms.TextBox();
			this.buttonPlay = new System.Windows.Forms.Button();
			this.buttonFolder = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.pictureInfo = new System.Windows.Forms.PictureBox();
			this.labelComplete = new System.Windows.Forms.Label();
			this.prxEncoder = new AxPRXENCLib.AxProxyEncoder();
			this.labelStatus = new System.Windows.Forms.TextBox();
            this.prxEncoder2 = new AxPRXENC2Lib.AxProxyEncoder2();
            ((System.ComponentModel.ISupportInitialize)(this.pictureCopy)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.prxEncoder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.prxEncoder2)).BeginInit();
            this.SuspendLayout();
			// 
			// pictureCopy
			// 
			this.pictureCopy.Image = ((System.Drawing.Image)(resources.GetObject("pictureCopy.Image")));
			this.pictureCopy.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureCopy.InitialImage")));
			this.pictureCopy.Location = new System.Drawing.Point(84, 15);
			this.pictureCopy.Margin = new System.Windows.Forms.Padding(4);
			this.pictureCopy.Name = "pictureCopy";
			this.pictureCopy.Size = new System.Drawing.Size(348, 62);
			this.pictureCopy.TabIndex = 0;
			this.pictureCopy.TabStop = false;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(16, 145);
			this.progressBar.Margin = new System.Windows.Forms.Padding(4);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(487, 17);
			this.progressBar.TabIndex = 1;
			// 
			// textBoxAbove
			// 
			this.textBoxAbove.BackColor = System.Drawing.SystemColors.Control;
			this.textBoxAbove.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxAbove.Location = new System.Drawing.Point(16, 100);
			this.textBoxAbove.Margin = new System.Windows.Forms.Padding(4);
			this.textBoxAbove.Multiline = true;
			this.textBoxAbove.Name = "textBoxAbove";
			this.textBoxAbove.ReadOnly = true;
			this.textBoxAbove.Size = new System.Drawing.Size(485, 38);
			this.textBoxAbove.TabIndex = 2;
			// 
			// textBoxBelow
			// 
			this.textBoxBelow.BackColor = System.Drawing.SystemColors.Control;
			this.textBoxBelow.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxBelow.Location = new System.Drawing.Point(17, 197);
			this.textBoxBelow.Margin = new System.Windows.Forms.Padding(4);
			this.textBoxBelow.Multiline = true;
			this.textBoxBelow.Name = "textBoxBelow";
			this.textBoxBelow.ReadOnly = true;
			this.textBoxBelow.Size = new System.Drawing.Size(484, 54);
			this.textBoxBelow.TabIndex = 3;
			// 
			// buttonPlay
			// 
			this.buttonPlay.Location = new System.Drawing.Point(187, 258);
			this.buttonPlay.Margin = new System.Windows.Forms.Padding(4);
			this.buttonPlay.Name = "buttonPlay";
			this.buttonPlay.Size = new System.Drawing.Size(100, 28);
			this.buttonPlay.TabIndex = 4;
			this.buttonPlay.Text = "&Play";
			this.buttonPlay.UseVisualStyleBackColor = true;
			this.buttonPlay.Click += new System.EventHandler(this.buttonPlay_Click);
			// 
			// buttonFolder
			// 
			this.buttonFolder.Location = new System.Drawing.Point(295, 258);
			this.buttonFolder.Margin = new System.Windows.Forms.Padding(4);
			this.buttonFolder.Name = "buttonFolder";
			this.buttonFolder.Size = new System.Drawing.Size(100, 28);
			this.buttonFolder.TabIndex = 5;
			this.buttonFolder.Text = "Open &Folder";
			this.buttonFolder.UseVisualStyleBackColor = true;
			this.buttonFolder.Click += new System.EventHandler(this.buttonFolder_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Location = new System.Drawing.Point(403, 258);
			this.buttonClose.Margin = new System.Windows.Forms.Padding(4);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(100, 28);
			this.buttonClose.TabIndex = 6;
			this.buttonClose.Text = "Cancel";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// pictureInfo
			// 
			this.pictureInfo.Image = ((System.Drawing.Image)(resources.GetObject("pictureInfo.Image")));
			this.pictureInfo.InitialImage = ((System.Drawing.Image)(resources.GetObject("pictureInfo.InitialImage")));
			this.pictureInfo.Location = new System.Drawing.Point(16, 15);
			this.pictureInfo.Margin = new System.Windows.Forms.Padding(4);
			this.pictureInfo.Name = "pictureInfo";
			this.pictureInfo.Size = new System.Drawing.Size(60, 62);
			this.pictureInfo.TabIndex = 7;
			this.pictureInfo.TabStop = false;
			this.pictureInfo.Visible = false;
			// 
			// labelComplete
			// 
			this.labelComplete.AutoSize = true;
			this.labelComplete.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelComplete.Location = new System.Drawing.Point(88, 32);
			this.labelComplete.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
			this.labelComplete.Name = "labelComplete";
			this.labelComplete.Size = new System.Drawing.Size(201, 25);
			this.labelComplete.TabIndex = 8;
			this.labelComplete.Text = "Conversion Complete";
			this.labelComplete.Visible = false;
			// 
			// prxEncoder
			// 
			this.prxEncoder.Enabled = true;
			this.prxEncoder.Location = new System.Drawing.Point(330, 12);
			this.prxEncoder.Margin = new System.Windows.Forms.Padding(4);
            this.prxEncoder.Name = "prxEncoder";
			this.prxEncoder.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("prxEncoder.OcxState")));
			this.prxEncoder.Size = new System.Drawing.Size(240, 240);
			this.prxEncoder.TabIndex = 9;
			this.prxEncoder.Visible = false;
			// 
			// labelStatus
			// 
			this.labelStatus.BackColor = System.Drawing.SystemColors.Control;
			this.labelStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.labelStatus.Location = new System.Drawing.Point(19, 166);
			this.labelStatus.Margin = new System.Windows.Forms.Padding(4);
			this.labelStatus.Name = "labelStatus";
			this.labelStatus.ReadOnly = true;
			this.labelStatus.Size = new System.Drawing.Size(481, 15);
			this.labelStatus.TabIndex = 10;
			this.labelStatus.Text = "Starting conversion.";
			// 
			// prxEncoder2
			// 
			this.prxEncoder2.Enabled = true;
            this.prxEncoder2.Location = new System.Drawing.Point(-53, 210);
            this.prxEncoder2.Name = "prxEncoder2";
			this.prxEncoder2.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("prxEncoder2.OcxState")));
			this.prxEncoder2.Size = new System.Drawing.Size(240, 240);
			this.prxEncoder2.TabIndex = 11;
			this.prxEncoder2.Visible = false;
            // 
            // ExportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(517, 302);
            this.Controls.Add(this.prxEncoder2);
            this.Controls.Add(this.labelStatus);
            this.Controls.Add(this.prxEncoder);
            this.Controls.Add(this.labelComplete);
            this.Controls.Add(this.pictureInfo);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.buttonFolder);
            this.Controls.Add(this.buttonPlay);
            this.Controls.Add(this.textBoxBelow);
            this.Controls.Add(this.textBoxAbove);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.pictureCopy);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(4);
			this.MaximizeBox = false;
			this.Name = "ExportDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Export Recording";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ExportDialog_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ExportDialog_FormClosed);
			this.Load += new System.EventHandler(this.ExportDialog_Load);
			((System.ComponentModel.ISupportInitialize)(this.pictureCopy)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.prxEncoder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.prxEncoder2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion
	}
}
