/*
 * Shows a window that steps through gateway configurations currently reporting errors, one at a
 * time. RefreshErrors drives every redraw: FindBestErrorMatch rescans the settings and picks the
 * error at the 1-based position currentError, ShowCurrentError fills in the message and button
 * states, and ShowErrorNavigation shows the "Error n of m" controls. It runs after the nib loads,
 * on each StatusUpdate from the parent window controller, and after each back, forward or
 * certificate action. Closing the window unsubscribes from StatusUpdate and calls StopModal, and
 * InvokeHostSettings records whether the window was closed to edit host settings.
 */
using System;
using CoreGraphics;
using AppKit;
using Foundation;
using ObjCRuntime;
using Proxy.Mono.Host.PhSettings;
using Proxy.Mono.Utility.PrxCom;
using System.Linq;

namespace Pha_Mac
{
	[Register ("GatewayErrorController")]
	public class GatewayErrorController : NSWindowController
	{
        /// <summary>
        /// Shared settings instance whose GatewayConfigs list is rescanned on every refresh.
        /// </summary>
        Settings settings = Settings.Instance;

        /// <summary>
        /// Count of erroring configurations found by the last FindBestErrorMatch scan.
        /// </summary>
        private int numberOfErrors;
        /// <summary>
        /// 1-based position of the shown error within that scan; 0 means none is selected, which
        /// FindBestErrorMatch turns into the first error if any exist.
        /// </summary>
        private int currentError;
        /// <summary>
        /// Configuration whose error is shown, or null when there is none; ShowCurrentError,
        /// GetCurrentErrorText and OnAcceptCert all read it.
        /// </summary>
        private GatewayConfig currentConfig;

        [Outlet]
        NSButton btnAcceptCert { get; set; }

        [Outlet]
        NSButton btnClose { get; set; }

        [Outlet]
        NSButton btnCopyToClipboard { get; set; }

        [Outlet]
        NSButton btnEditHostSettings { get; set; }

        [Outlet]
        NSButton btnErrorBack { get; set; }

        [Outlet]
        NSButton btnErrorForward { get; set; }

        [Outlet]
        NSTextField txtErrorMessage { get; set; }

        [Outlet]
        NSTextField txtErrorNumbering { get; set; }

        void ReleaseDesignerOutlets ()
        {
            // Each outlet is disposed and then set to null, so a repeated call skips outlets that
            // are already released.
            if (btnAcceptCert != null) {
                btnAcceptCert.Dispose ();
                btnAcceptCert = null;
            }

            if (btnEditHostSettings != null) {
                btnEditHostSettings.Dispose ();
                btnEditHostSettings = null;
            }

            if (btnCopyToClipboard != null) {
                btnCopyToClipboard.Dispose ();
                btnCopyToClipboard = null;
            }

            if (btnErrorBack != null) {
                btnErrorBack.Dispose ();
                btnErrorBack = null;
            }

            if (btnErrorForward != null) {
                btnErrorForward.Dispose ();
                btnErrorForward = null;
            }

            if (btnClose != null) {
                btnClose.Dispose ();
                btnClose = null;
            }

            if (txtErrorNumbering != null) {
                txtErrorNumbering.Dispose ();
                txtErrorNumbering = null;
            }

            if (txtErrorMessage != null) {
                txtErrorMessage.Dispose ();
                txtErrorMessage = null;
            }
        }

        // Called when created from unmanaged code
        public GatewayErrorController (NativeHandle handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created via the designer
        [Export ("initWithCoder:")]
		public GatewayErrorController (NSCoder coder) : base (coder)
		{
            Initialize ();
        }

        // Called when created directly from a XIB file
        public GatewayErrorController (MainWindowController notificationParent) : base ("GatewayError")
		{
            // Only this constructor sets NotificationParent and subscribes to StatusUpdate; its
            // base call loads the window from the nib named GatewayError.
            NotificationParent = notificationParent;
            numberOfErrors = 0;
            currentError = 0;
            currentConfig = null;
            InvokeHostSettings = false;

            // This subscription keeps the shown error current while settings change; OnWillClose
            // removes it.
            NotificationParent.StatusUpdate += OnStatusUpdate;

            Initialize ();
		}

		void Initialize ()
		{
		}

        public override void AwakeFromNib ()
        {
            // Outlets are connected only once the nib has loaded, so handlers are wired here
            // rather than in the constructor.
            btnClose.Activated += OnClose;
            btnAcceptCert.Activated += OnAcceptCert;
            btnEditHostSettings.Activated += OnEditHostSettings;
            btnCopyToClipboard.Activated += OnCopyToClipboard;
            btnErrorBack.Activated += OnErrorBack;
            btnErrorForward.Activated += OnErrorForward;

            Window.WillClose += OnWillClose;

            // First fill of the window, which picks the first error because currentError starts at
            // 0.
            RefreshErrors ();
        }
        private MainWindowController NotificationParent { get; set; }

        public bool InvokeHostSettings { get; private set; }

        void OnStatusUpdate (object sender, EventArgs e)
        {
            RefreshErrors ();
        }

        private void RefreshErrors ()
        {
            FindBestErrorMatch ();
            ShowCurrentError ();
            ShowErrorNavigation ();
        }

        void OnErrorForward (object sender, EventArgs e)
        {
            // Forward stops at the last error, so this step never pushes currentError past
            // numberOfErrors.
            if (currentError < numberOfErrors)
            {
                currentError++;
                RefreshErrors ();
            }
        }

        void OnErrorBack (object sender, EventArgs e)
        {
            // Going back from 1 reaches 0, which FindBestErrorMatch maps back to the first error,
            // so the display stays on error 1.
            if (currentError > 0)
            {
                currentError--;
                RefreshErrors ();
            }
        }

        private void ShowCurrentError ()
        {
            // With nothing to show, both action buttons are disabled, while btnEditHostSettings
            // stays enabled.
            if (currentConfig == null)
            {
                txtErrorMessage.StringValue = Extensions.tr ("No errors.");
                btnAcceptCert.Enabled = false;
                btnCopyToClipboard.Enabled = false;
                return;
            }

            var errorType = currentConfig.GetConfigErrorType ();
            
            txtErrorMessage.StringValue = GetCurrentErrorText ();
            // Only a certificate error can be accepted, but any error type enables copying.
            btnAcceptCert.Enabled = errorType == ConfigErrorType.CertError;
            btnCopyToClipboard.Enabled = errorType != ConfigErrorType.NoError;

            // The reporting help is appended to the displayed text only; OnCopyToClipboard copies
            // GetCurrentErrorText without it.
            if (errorType != ConfigErrorType.NoError)
            {
                txtErrorMessage.StringValue += Extensions.tr (
                    "You can use the 'Copy Text to Clipboard' button to copy this text to paste "
                    + "that into an IM window or email to report this problem. If you are instructed to make "
                    + "configuration changes for this Host, use the 'Edit Host Settings...' button to open the "
                    + "Host Control Panel.\r\n");
            }
        }

        private string GetCurrentErrorText ()
        {
            // The status is printed with {2:x8} as eight lowercase hex digits, for example 255
            // becomes 0x000000ff, and the message text comes from HRESULT.GetProxyErrorString for
            // the same status.
            switch (currentConfig.GetConfigErrorType ())
            {
                case ConfigErrorType.NoError:
                    return Extensions.tr ("No errors.");
                case ConfigErrorType.CertError:
                    return string.Format (
                        Extensions.tr ("The Gateway configuration '{0} via {1}' is reporting error code 0x{2:x8}. The error message "
                        + "is: '{3}'. Click on the 'Accept SSL Certificate...' button to fix this problem.\r\n\r\n"),
                        currentConfig.StationSpecifier,
                        currentConfig.Protocol,
                        currentConfig.LastStatus,
                        HRESULT.GetProxyErrorString (currentConfig.LastStatus));
                case ConfigErrorType.RegularError:
                    return string.Format (
                        Extensions.tr ("The Gateway configuration '{0} via {1}' is reporting error code 0x{2:x8}. The error message "
                        + "is: '{3}'.\r\n\r\n"),
                        currentConfig.StationSpecifier,
                        currentConfig.Protocol,
                        currentConfig.LastStatus,
                        HRESULT.GetProxyErrorString (currentConfig.LastStatus));
                default:
                    return Extensions.tr ("No errors.");
            }
        }

        private void FindBestErrorMatch ()
        {
            // Selection state is rebuilt from scratch on each call; only currentError carries over
            // and decides which error to pick.
            numberOfErrors = 0;
            currentConfig = null;
            GatewayConfig lastErrorConfig = null;
            bool found = false;

            // The loops work on a copied array rather than on the live GatewayConfigs collection.
            GatewayConfig[] configs = settings.GatewayConfigs.CopyToArray();
            foreach (GatewayConfig config in configs)
            {
                // Statuses equal to S_OK, or to the 1 that OnAcceptCert writes after a certificate
                // action, are not counted as errors.
                if (config.LastStatus != HRESULT.S_OK && config.LastStatus != 1)
                {
                    bool configErrorStillExists = true;
                    // An error is dropped if any configuration sharing its GatewayGUID, itself
                    // included, passes HRESULT.SUCCEEDED; the loop stops at the first such match.
                    for (int index = 0; configErrorStillExists && index < configs.Count (); index++)
                    {
                        GatewayConfig gatewayConfig = configs [index];
                        if (gatewayConfig.GatewayGUID == config.GatewayGUID)
                        {
                            if (HRESULT.SUCCEEDED (gatewayConfig.LastStatus))
                            {
                                configErrorStillExists = false;
                            }
                        }
                    }

                    if (configErrorStillExists)
                    {
                        numberOfErrors++;
                        lastErrorConfig = config;

                        if (!found)
                        {
                            // currentError 0 selects the first error and becomes 1; otherwise the
                            // error whose running count equals currentError is chosen, for example
                            // currentError 3 picks the third erroring configuration.
                            if (currentError == 0)
                            {
                                currentError = 1;
                                currentConfig = config;
                                found = true;
                            }
                            if (currentError == numberOfErrors)
                            {
                                currentError = numberOfErrors;
                                currentConfig = config;
                                found = true;
                            }
                        }
                    }
                }
            }
            
            // With no errors the position resets to 0, so when errors appear again the display
            // starts at the first one.
            if (numberOfErrors == 0)
            {
                currentError = 0;
                currentConfig = null;
                return;
            }

            // When the saved position lies past the end, for example currentError 3 with only 2
            // errors left, the selection is clamped to the last error and currentError becomes 2.
            if (!found && currentError > 0)
            {
                currentError = numberOfErrors;
                currentConfig = lastErrorConfig;
            }
        }

        private void ShowErrorNavigation ()
        {
            // Navigation controls appear only with two or more errors, though the numbering text
            // is updated either way.
            bool displayErrorNavigation = numberOfErrors > 1;
            btnErrorBack.Hidden = !displayErrorNavigation;
            btnErrorForward.Hidden = !displayErrorNavigation;
            txtErrorNumbering.Hidden = !displayErrorNavigation;
            txtErrorNumbering.StringValue = string.Format ("Error {0} of {1}", currentError, numberOfErrors);
        }

        void OnAcceptCert (object sender, EventArgs e)
        {
            // Without a selected config or certificate error there is nothing to accept, so the
            // view is just redrawn from the current settings.
            if (currentConfig == null || currentConfig.CertError == null)
            {
                RefreshErrors ();
                return;
            }

            // The config and certificate error are captured before the sheet opens, so the
            // completion acts on the error that was shown even if a StatusUpdate changes
            // currentConfig in the meantime.
            GatewayConfig sheetConfig = currentConfig;
            var sheetCertError = sheetConfig.CertError;
            GatewayCertificateController gatewayCertificateController = new GatewayCertificateController (sheetConfig.StationSpecifier, sheetCertError);
            Window.BeginSheet (gatewayCertificateController.Window, async (nint nint) => 
            {
                // A nonzero Action means the sheet recorded a decision; setting LastStatus to 1
                // makes FindBestErrorMatch skip this config from then on.
                if (sheetCertError.Action != 0)
                {
                    sheetConfig.LastStatus = 1;
                    await AppController.Instance.OnCertErrorActionChanged();
                    // The position moves forward unless it was at the last error, in which case it
                    // moves back; if no errors remain, currentConfig is null after the refresh and
                    // the window closes.
                    if (currentError < numberOfErrors)
                    {
                        currentError++;
                    }
                    else
                    {
                        currentError--;
                    }
                    RefreshErrors ();
                    if (currentConfig == null)
                    {
                        NSApplication.SharedApplication.StopModal ();
                        Window.Close ();
                    }
                }
            });
        }

        void OnEditHostSettings (object sender, EventArgs e)
        {
            // The flag stays readable through the public getter after the window has closed.
            InvokeHostSettings = true;
            NSApplication.SharedApplication.StopModal ();
            Window.Close ();
        }

        void OnCopyToClipboard (object sender, EventArgs e)
        {
            // Clearing first takes ownership of the general pasteboard, so the error text replaces
            // its previous contents.
            NSPasteboard.GeneralPasteboard.ClearContents ();
            NSPasteboard.GeneralPasteboard.SetStringForType (GetCurrentErrorText (), "NSStringPboardType");
        }

        void OnClose (object sender, EventArgs e)
        {
            Window.Close ();
        }

        void OnWillClose (object sender, EventArgs e)
        {
            // Unsubscribing stops the parent from driving RefreshErrors on the closed window;
            // StopModal runs however the window was closed.
            NotificationParent.StatusUpdate -= OnStatusUpdate;
            NSApplication.SharedApplication.StopModal ();
        }

		// New strongly typed window accessor
		public new GatewayError Window {
			// Casts the base window to GatewayError; the cast throws if the window is of another
			// type.
			get { return (GatewayError)base.Window; }
		}
	}
}
