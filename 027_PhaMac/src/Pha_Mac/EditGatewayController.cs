/*
 * Runs a sheet that edits a gateway profile's port, protocol and station specifier, then tests the
 * connection before closing. A constructor snapshots the starting values into the Original
 * properties, and AwakeFromNib fills the controls from them. OK copies the control values into
 * Port, Protocol and StationSpecifier, sets IsChanged, and starts a test through the pha service.
 * It subscribes to TestGatewayConnectionReport for the result, and that handler either asks
 * whether to keep a failed profile, shows a certificate sheet, or closes the sheet one second
 * after success. Cancel aborts a running test, or otherwise ends the sheet with IsCanceled set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prx = Proxy.Mono.Utility.PrxConfig;
using Pcons = Proxy.Mono.Utility.PrxCom;
using Foundation;
using AppKit;
using HostedServices = Phs;
using ProxyPort.Common;
using System.Threading.Tasks;

namespace Pha_Mac
{
    public partial class EditGatewayController : NSWindowController
    {
        /// <summary>
        /// Combo entry that stands for port 0. HandleOk compares the combo text against it to map
        /// the choice back to 0.
        /// </summary>
        readonly NSString StandardPort = new NSString("<Standard>");

        #region Constructors
        public EditGatewayController (ObjCRuntime.NativeHandle handle) : base (handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public EditGatewayController (NSCoder coder) : base(coder)
        {
			Initialize();
        }
        		
		/// <summary>
		/// Defaults for a new gateway: standard port (0), protocol "WSS", empty station specifier,
		/// editable.
		/// </summary>
		public EditGatewayController () : base ("EditGateway")
        {
            ReadOnly = false;
			OriginalPort = Port = 0;
            OriginalProtocol = Protocol = "WSS";
            OriginalStationSpecifier = StationSpecifier = "";
            IsChanged = false;
            IsCanceled = false;
			Initialize();
		}

        public EditGatewayController (int port, string protocol, string stationSpecifier, bool readOnly) 
            : base ("EditGateway")
        {
            ReadOnly = readOnly;
			OriginalPort = Port = port;
            // Null protocol or station become "", so the comparisons in HandleOk work on strings.
            OriginalProtocol = Protocol = protocol ?? "";
            OriginalStationSpecifier = StationSpecifier = stationSpecifier ?? "";
            IsChanged = false;
            IsCanceled = false;
			Initialize();
		}
		#endregion

		// Shared initialization code
		void Initialize()
		{
		}

        #region Public Properties
        public bool ReadOnly { get; private set;}
        public int OriginalPort {get; private set;}
        public string OriginalProtocol {get; private set;}
        public string OriginalStationSpecifier {get; private set;}
        public int Port { get; private set; }
        public string Protocol { get; private set; }
        public string StationSpecifier { get; private set; }
        /// <summary>
        /// Set only when the user accepts the certificate sheet after a test; otherwise it stays
        /// null.
        /// </summary>
        public Pcons.ProxyCertError AcceptedCertError { get; private set; }
        public bool IsChanged { get; private set; }
        public bool IsCanceled { get; private set; }
        //strongly typed window accessor
        public new EditGateway Window
		{
			get {
				return (EditGateway)base.Window;
			}
		}

        /// <summary>
        /// Reads ReadOnly, Port, Protocol and StationSpecifier as the constructor set them.
        /// ReadOnly disables the three inputs, not the OK button.
        /// </summary>
        public override void AwakeFromNib()
        {
            comboPort.Enabled = !ReadOnly;
            comboProtocol.Enabled = !ReadOnly;
            txtStationSpecifier.Enabled = !ReadOnly;
            txtTestingLabel.Hidden = true;

            //button Ok
            btnOk.Activated += HandleOk;

            //button Cancel
            btnCancel.Activated += HandleCancel;

            comboPort.Add(StandardPort);

            // The setting is a comma-separated list. int.Parse throws on an entry that is not a
            // number, and zero is skipped because StandardPort already represents it. For example,
            // "443,0,8443" adds 443 and 8443.
            Prx.Global.Handler.GetValue("known_gateway_ports", out string knownPorts);
            if (knownPorts != null)
            {
                List<string> portList = new List<string>(knownPorts.Split(','));
                foreach (string port in portList)
                    if (int.Parse(port) != 0)
                        comboPort.Add(new NSString(port));
            }

            // A nonzero port is added as its own entry so it can be selected even if the setting
            // does not list it.
            if (Port == 0)
                comboPort.Select(StandardPort);
            else
            {
                NSString strPort = new NSString(Port.ToString());
                comboPort.Add(strPort);
                comboPort.Select(strPort);
            }
            comboProtocol.Select(new NSString(Protocol));
            txtStationSpecifier.StringValue = StationSpecifier;
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Has two modes, chosen by inGatewayTest: abort a running test and stay open, or discard
        /// the edits and close.
        /// </summary>
        async void HandleCancel (object sender, EventArgs e)
		{
            if (inGatewayTest)
            {
                // Unsubscribes before cancelling, so a report that arrives afterwards does not
                // reach OnTestGatewayConnectionReport and end the sheet.
                AppController.Instance.Services.pha.TestGatewayConnectionReport -= this.OnTestGatewayConnectionReport;
                await AppController.Instance.Services.pha.CancelTestGateway();
                this.txtTestingLabel.Hidden = true;
                EnableUIElements(true);
                inGatewayTest = false;
            }
            else
            {
                // Leaving without a test resets IsChanged, so the values read by HandleOk count as
                // unchanged.
                IsChanged = false;
                IsCanceled = true;
			    Window.SheetParent.EndSheet(Window);
            }
        }

		async void HandleOk (object sender, EventArgs e)
		{
            string portText = comboPort.StringValue;
            // "<Standard>" gives 0 and "8443" gives 8443. Text that parses as neither leaves Port
            // at its previous value.
            if (portText == StandardPort.ToString())
                Port = 0;
            else if (int.TryParse(portText, out int parsedPort))
                Port = parsedPort;
            Protocol = comboProtocol.StringValue ?? "";
            StationSpecifier = txtStationSpecifier.StringValue ?? "";
            // For example, if the original values were 0/"WSS"/"" and the user picks 443,
            // IsChanged is true even though the test has not run yet.
            IsChanged = Port != OriginalPort || Protocol != OriginalProtocol || StationSpecifier != OriginalStationSpecifier;

            //Test connection to Gateway
            //--------------------------

            bool gatewayTestResult = await TestGateway();
        }

        /// <summary>
        /// Subscribes before starting the test, so the report cannot be missed. The returned true
        /// says nothing about the outcome, which arrives only through the report handler.
        /// </summary>
        async Task<bool> TestGateway()
        {
            EnableUIElements(false);
            txtTestingLabel.StringValue = "Testing connection to Gateway...".tr();
            txtTestingLabel.Hidden = false;
            inGatewayTest = true;
            AppController.Instance.Services.pha.TestGatewayConnectionReport += this.OnTestGatewayConnectionReport;
            await AppController.Instance.Services.pha.TestGateway(Protocol, Port, StationSpecifier);
            return true;
        }

        /// <summary>
        /// Inside this handler, Protocol and Port name the parameters, not the properties of the
        /// same name. Station is what gets passed to the certificate sheet.
        /// </summary>
        void OnTestGatewayConnectionReport(string Protocol, int Port, string Station, int hResult, string Message, Pcons.ProxyCertError CertError)
        {
            // Marshalled to the main thread because every branch updates AppKit controls or
            // sheets.
            InvokeOnMainThread(async delegate ()
            {
                AppController.Instance.Services.pha.TestGatewayConnectionReport -= this.OnTestGatewayConnectionReport;
                inGatewayTest = false;
                // A nonzero hResult means the test failed. The message shows it as eight hex
                // digits, e.g. 5 appears as 0x00000005.
                if (hResult != 0)
                {
                    txtTestingLabel.Hidden = true;
                    bool DoDeleteProfile = await HostSettingsController.ActionDialog2Btn(Window, ("Connection to the Gateway failed with the error: 0x{0:x8} - {1}" +
                        ". Do you want to add this profile anyway?").Format(hResult, Message),"Yes","No", NSAlertStyle.Warning);
                    // "Yes" closes the sheet with IsCanceled false, keeping the entered values.
                    // "No" re-enables editing, marks IsCanceled and leaves the sheet open.
                    if (DoDeleteProfile == true)
                    {
                        this.IsCanceled = false;
                        Window.SheetParent.EndSheet(Window);
                    }
                    else
                    {
                        EnableUIElements(true);
                        this.txtTestingLabel.Hidden = true;
                        IsCanceled = true;
                    }
                    return;
                }
                // A certificate problem opens a nested sheet. Accepting it follows the same
                // success path as below and also records AcceptedCertError.
                if (CertError != null && CertError.Error != 0)
                {
                    GatewayCertificateController ctrlGwsCert = new GatewayCertificateController(Station, CertError);
                    Window.BeginSheet(ctrlGwsCert.Window, delegate (nint nint1) {
                        if (ctrlGwsCert.Canceled == false)
                        {
                            this.AcceptedCertError = CertError;
                            this.txtTestingLabel.StringValue = "Connection to Gateway is OK.".tr();
                            // The timer is also registered for ModalPanel mode so it fires while
                            // the sheet runs its run loop in that mode. Cancel is disabled for the
                            // one-second delay before closing.
                            this.closeDialogTimer = NSTimer.CreateScheduledTimer(1, delegate (NSTimer t) { this.CloseWindowOnTimer(t); });
                            NSRunLoop.Current.AddTimer(this.closeDialogTimer, NSRunLoopMode.ModalPanel);
                            this.btnCancel.Enabled = false;
                            this.IsCanceled = false;
                        }
                        else
                        {
                            EnableUIElements(true);
                            this.txtTestingLabel.Hidden = true;
                            this.IsCanceled = true;
                        }
                    });
                    return;
                }
                this.txtTestingLabel.StringValue = "Connection to Gateway is OK.".tr();
                this.closeDialogTimer = NSTimer.CreateScheduledTimer(1, delegate(NSTimer t){this.CloseWindowOnTimer(t);});
                NSRunLoop.Current.AddTimer(this.closeDialogTimer, NSRunLoopMode.ModalPanel);
                this.btnCancel.Enabled = false;
                this.IsCanceled = false;
            });
        }

        /// <summary>
        /// Invalidates and clears the one-shot timer before ending the sheet, so the same timer
        /// cannot close it a second time.
        /// </summary>
        void CloseWindowOnTimer(NSTimer timer)
        {
            if (this.closeDialogTimer != null)
            {
                if (this.closeDialogTimer.IsValid)
                {
                    this.closeDialogTimer.Invalidate();
                    this.closeDialogTimer = null;
                }
            }
            Window.SheetParent.EndSheet(Window);
        }
        #endregion

        #region Private functions
        /// <summary>
        /// Leaves Cancel untouched, so it stays usable to abort a running test. Passing true
        /// enables the inputs without checking ReadOnly.
        /// </summary>
        private void EnableUIElements(bool enabled)
        {
            comboPort.Enabled = enabled;
            comboProtocol.Enabled = enabled;
            txtStationSpecifier.Enabled = enabled;
            btnOk.Enabled = enabled;
        }
        #endregion

        #region Private fields
        NSTimer closeDialogTimer;  // variable pointing to the timer used to automatically close the dialog box after a successful test result
        /// <summary>
        /// True from TestGateway until the report arrives or Cancel aborts the test.
        /// </summary>
        bool inGatewayTest;
        #endregion
    }
}
