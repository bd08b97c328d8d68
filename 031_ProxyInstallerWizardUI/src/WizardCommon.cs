using ProxyDbHelper;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WixToolset.BootstrapperApplicationApi;

namespace ProxyInstallerWizardUI
{
    // Common base for wizard views
    //
    public class WizardViewBaseUserControl : UserControl, IWizardPageView, INotificationView
    {
        private BusyForm busyView = null;

        public WizardViewBaseUserControl() : base()
        {
            // A form is created here before any message is shown, so the first HideBusyMessage
            // closes this instance.
            busyView = new BusyForm();
        }

        
        // IWizardPageView overrides
        public virtual object NativeUIObject
        {
            get
            {
                return this;
            }
        }
        public virtual void EnableUI(bool Enable)
        {
            // The wait cursor is the inverse of Enabled, so a disabled page always shows it.
            this.UseWaitCursor = !Enable;
            this.Enabled = Enable;
        }

        public virtual INotificationView NotificationView
        {
            get { return this; }
        }

        public IntPtr WindowHandle => Handle;

        // INotificationView overrides
        public void HideBusyMessage()
        {
            // This may be called with no busy form open, for example at the start of
            // ShowBusyMessageWithInvoke, so the null check is needed. Clearing the field stops a
            // closed form from being closed twice.
            if (busyView != null)
            {
                busyView.Close();
                busyView = null;
            }
            this.UseWaitCursor = false;
        }

        public virtual void ShowBusyMessage(string MessageFmt, params object[] Args)
        {
            ShowBusyMessageWithInvoke(null, MessageFmt, Args);
        }

        // INotificationView overrides
        public virtual void ShowBusyMessage(Action CancelHandler, string MessageFmt, params object[] Args)
        {
            ShowBusyMessageWithInvoke(CancelHandler, MessageFmt, Args);
        }

        public void SetAcceptButton(Button acceptButton)
        {
            return;
        }
        public virtual void ShowError(Exception Exc)
        {
            // Only the message of the exception is shown. The type and the stack trace are not
            // displayed.
            ShowErrorWithInvoke(Exc.Message);
        }

        public virtual void ShowError(string ErrorMessage, params object[] Args)
        {
            // string.Format throws when Args has fewer items than the placeholders in
            // ErrorMessage.
            ShowErrorWithInvoke(string.Format(ErrorMessage, Args));
        }

        /// <summary>
        /// Shows an error with custom buttons and icons.
        /// For the remaining overloads this method is called using defaults.
        /// Outside the WizardViewBaseUserControl you can change what buttons and icons you would like to pass if you are using your own implementation of the INotificationView. 
        /// Return value is the button the user pressed. It is of type System.Windows.Forms DialogResult but it is cast to int, so as to avoid having to import that library to do user prompts.
        /// </summary>
        public virtual int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcon, string ErrorMessage, params object[] Args)
        {
            return ShowErrorWithInvoke(string.Format(ErrorMessage, Args), MBButtons, MBIcon);
        }

        public DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon)
        {
            return MessageBox.Show(this, Message, Caption, MBButtons, MBIcon);
        }

        /// <summary>
        /// Shows a message box to the user with a message, invoked on the UI thread when called from another thread.
        /// The default buttons and icons are the OK button and the Hand icon.
        /// The return value is the user selection.
        /// </summary>
        private int ShowErrorWithInvoke(string ErrorString, MessageBoxButtons MBButtons = MessageBoxButtons.OK, MessageBoxIcon MBIcon = MessageBoxIcon.Error)
        {
            int retval;
            // Called from a worker thread, the box is shown through a synchronous Invoke on the UI
            // thread. retval is filled inside the delegate and returned once Invoke comes back.
            if (this.InvokeRequired)
            {
                retval = 0;
                // Initialised because the compiler requires a value before the lambda captures it.
                // The value is overwritten by the nested call.
                this.Invoke((MethodInvoker)(() => { retval = ShowErrorWithInvoke(ErrorString, MBButtons, MBIcon); }));
                return retval;
            }
            else
            {
                // DialogResult is cast to int so callers can read the pressed button without
                // referring to Windows Forms types.
                return (int)MessageBox.Show(this, ErrorString, "Error", MBButtons, MBIcon);
            }

        }
        private void ShowBusyMessageWithInvoke(Action CancelHandler, string MessageFmt, params object[] Args)
        {
            // MessageBox and BusyForm must be created on the control's own thread. The call
            // re-enters itself there and the outer call stops.
            if (this.InvokeRequired)
            {
                this.Invoke((MethodInvoker)(() => { ShowBusyMessageWithInvoke(CancelHandler, MessageFmt, Args); }));
                return;
            }
            // Any busy form already shown is closed first, so at most one is open at a time and a
            // repeated call replaces its message.
            HideBusyMessage();

            // A null format only clears the busy form and keeps the wait cursor. It is a way to
            // show "busy" without any dialog.
            if (MessageFmt != null)
            {
                busyView = new BusyForm();
                busyView.Message = string.Format(MessageFmt, Args);

                // The cancel handler is wired only when one is given. Without it the busy form's
                // cancel request does nothing here.
                if (CancelHandler != null)
                {
                    // The event's sender and args are dropped. The caller's Action is simply run
                    // when cancel is requested.
                    busyView.RequestCancel += new EventHandler((o, e) => { CancelHandler(); });
                }

                busyView.DisplayView();
            }

            // This is set even when no form is shown. HideBusyMessage is what clears it again.
            this.UseWaitCursor = true;
        }

        public void ResetDefaultSelectedButton()
        {
            Control Parent = this.Parent;
            // The search matches on the type name and walks up the ancestors until the wizard
            // container is reached. If no ancestor has that name, the call does nothing.
            while (Parent != null && Parent.GetType().Name != "WizardContainerView")
            {
                Parent = Parent.Parent;
            }

            if (Parent != null)
            {
                ((WizardContainerView)Parent).ResetDefaultSelectedButton();
            }

        }

        public virtual void ResetDefaultFocus()
        {
            // Controls are visited in tab order. The first TextBox or CheckBox gets the focus, and
            // other control types are skipped.
            Control target = this.GetNextControl(null, true);
            while (target != null)
            {
                if (typeof(TextBox).IsInstanceOfType(target) || typeof(CheckBox).IsInstanceOfType(target))
                {
                    target.Select();
                    break;
                }

                target = GetNextControl(target, true);
            }
            // The loop ends with target set to null only when no TextBox or CheckBox exists, so
            // this is logged as information rather than treated as an error.
            if (target == null)
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("Form {0} didn't reset default focus", new object[] { Name });
            }
        }
    }

    /// <summary>
    /// Structure to hold EISV component information
    /// </summary>
    public class EISVComponentInfo
    {
        public EISVComponentInfo()
        {
            DbComponent = null; // from PM, if this is set that means this PM is installed with esiv the information is required to connect to the DB and update the information about all installed components in the SS partition tables.
            LocallyInstalledVersion = ""; // version of locally installed (perhaps old) version of selectable component
            PackageVersion = ""; // version that would be installed with this proxy instance
            SqlServerInstance = ""; // from local registry, where SS stuff is
            SqlServerDatabase = ""; // from local registry, where SS stuff is
            ProgramDir = "";
        }

        public PrxComponent DbComponent { get; set; }
        public string LocallyInstalledVersion { get; set; }
        public string PackageVersion { get; set; }
        public string SqlServerInstance { get; set; }
        public string SqlServerDatabase { get; set; }
        public string ProgramDir { get; set; }
    }

    //
    // Structure to hold EISV component information
    //
    public class EISVComponentInfo2
    {
        public EISVComponentInfo2()
        {
            InstalledLocation = "";
            InstalledVersion = "";
            PackageVersion = "";
            // The list starts empty and SelectedOperation is LeaveAlone, so a component that
            // nobody has filled in is not changed.
            AllowedOperations = new List<UserRequestState>();
            SelectedOperation = UserRequestState.LeaveAlone;
            Warnings = new List<string>();
        }

        public string InstalledLocation { get; set; }
        public string InstalledVersion { get; set; }
        public List<UserRequestState> AllowedOperations { get; set; }
        public UserRequestState SelectedOperation { get; set; }

        public string PackageVersion { get; set; }
        public List<string> Warnings { get; set; }
    }


    /// <summary>
    /// args that pass between SecretCertWizardSelectView and SecretCertWizardMainView (in particular command directives that launch a specific registration wizard page).
    /// </summary>
    public class SecretCertWizardEventArgs
    {
        public SecretCertWizardEventArgs(string _command)
        {
            command = _command;
            thumbprint = null;
            // A result of Cancel is the default until the launched page reports otherwise. The
            // thumbprint stays null unless a page sets it.
            result = DialogResult.Cancel;
        }

        public string command { get; set; }
        public string thumbprint { get; set; }
        public DialogResult result { get; set; }
    }

    public class WelcomePresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model = null;
        private IWizardPageView view = null;
        private INotificationView notificationView = null;

        public WelcomePresenter(
            IWizardPageView View,
            INotificationView NotificationView,
            IGWSystemInstallationModel Model)
        {
            this.PageName = "Installer";
            this.PageDescription = "Welcome to the bundle installer.";

            this.model = Model;
            this.view = View;
            this.notificationView = NotificationView;
        }
    }

    public class PackageInfo
    {
        public PackageInfo(
            string PackageIdParam,
            string DescriptionParam,
            string BundledVersionParam)
        {
            PackageId = PackageIdParam;
            DetectedState = PackageState.Unknown;

            // An empty string gives Version 0.0, because new Version(string) would throw on it.
            // Any other text must parse, for example "1.2.3", or the constructor throws.
            if (BundledVersionParam != "")
            {
                BundledVersion = new Version(BundledVersionParam);
            }
            else
            {
                BundledVersion = new Version();
            }

            // A null InstalledVersion means no installed version has been recorded. It is separate
            // from BundledVersion, which is never null.
            InstalledVersion = null;
            RelatedPackageOperation = RelatedOperation.None;
            Description = DescriptionParam;
        }

        public string PackageId { get; protected set; }
        public string Description { get; protected set; }
        public Version BundledVersion { get; protected set; }
        public PackageState DetectedState { set; get; }
        public RelatedOperation RelatedPackageOperation { set; get; }
        public Version RelatedPackageVersion { get; set; }

        
        /// <summary>
        /// Corresponds to current component version installed on system
        /// </summary>
        public Version InstalledVersion { get; set; }
       
    };

    /// <summary>
    /// Data collected that pertains to LocallyInstalledProxyPackageInfo.
    /// </summary>
    public class LocallyInstalledProxyPackageInfo
    {
        /// <summary>
        /// Desired install directory for proxy being installed.
        /// </summary>
        public string programDir; // desired install directory
    }

    public class PackagePlanInfo
    {
        public enum PlannedAction
        {
            Install,
            Upgrade,
            Remove,
            None,
            Repair
        }

        public PackagePlanInfo(
            string PackageId, 
            Version PackageInstalledVersion, 
            PlannedAction PackageAction,
            Version PackageTargetVersion)
        {
            Id = PackageId;
            InstalledVersion = PackageInstalledVersion;
            TargetVersion = PackageTargetVersion;
            Action = PackageAction;
            PlannedRequestState = RequestState.None;
            ForcePlannedState = false;
            HideFromUI = false;
        }

        /// <summary>
        /// This form records a package with no versions and no planned action. InstalledVersion and
        /// TargetVersion stay null.
        /// </summary>
        public PackagePlanInfo(string PackageId)
        {
            Id = PackageId;
            InstalledVersion = null;
            TargetVersion = null;
            Action = PlannedAction.None;
            PlannedRequestState = RequestState.None;
            ForcePlannedState = false;
            HideFromUI = false;
        }

        public String Id { get; set; }
        public Version InstalledVersion { get; set; }
        public Version TargetVersion { get; set; }
        public PlannedAction Action { get; set; }
        public RequestState PlannedRequestState { get; set; }
        public bool ForcePlannedState { get; set; }
        public bool HideFromUI { get; set; }
    }
    
    public abstract class WizardPageGenerator
    {
        /// <summary>
        /// A settable static that holds the single generator. It must be assigned before any page
        /// is requested through it.
        /// </summary>
        public static WizardPageGenerator Instance { get; set; }
        protected WizardPageGenerator()
        {
        }
        public abstract WizardPagePresenter DisplayWizardPage(WizardPages Page);
        public abstract void DisplayPopupPage(PopupPages Page);
    }

}
