/*
 * Declares the contract between a wizard host and its pages. The host loads a page, sets the back,
 * next and cancel buttons, and can exit or cancel the sequence. Each page receives the host on
 * load and handles the three button presses. Also defines combinable restart and reload flags, and
 * connectivity outcomes.
 */
using System;
using System.Windows.Forms;

namespace ServerConfigCheck
{
    public interface IWizardPageParentInterface
    {
        void LoadWizardPage(UserControl page);

        void ExitApplication();

        void ConfigureBackButton(bool enabled, string text);

        void ConfigureNextButton(bool enabled, string text);

        void ConfigureCancelButton(bool enabled, string text);

        void CancelMainWizardSequence();
    }

    public interface IWizardPageInterface
    {
        void OnWizardPageLoad(IWizardPageParentInterface parent);

        void OnWizardPageBackButton();

        void OnWizardPageNextButton();

        void OnWizardPageCancelButton();
    }

    [Flags]
    public enum ChangeRequestFinalizeRequirements
    {
        None = 0,

        RestartAuthenticationMgr = (1 << 0),
        RestartWebConsole = (1 << 1),
        RestartGatewayServer = (1 << 2),
        RestartTerminalClientServer = (1 << 3),

        /// <summary>
        /// Reload flags start at bit 8, so bits 4 to 7 stay free.
        /// </summary>
        ReloadGWSCertificate = (1 << 8),
        ReloadGWSProtocols = (1 << 9),
        ReloadGWSPeriodicTasks = (1 << 10),
        ReloadGWSSettings = (1 << 11),
        ReloadGWSAuthMgrDiscovery = (1 << 12),
        ReloadGWSLicenses = (1 << 13),

        /// <summary>
        /// Combines the four restart bits (value 15) and no reload bits.
        /// </summary>
        RestartAllServices = (RestartAuthenticationMgr | RestartWebConsole | RestartGatewayServer | RestartTerminalClientServer)
    }

    internal enum GwsConnectivityResult
    {
        NotChecked,
        Reachable,
        NotRunning,
        Unreachable
    }
}
