/*
 * Applies a list of change requests on a worker task while the wizard's buttons are disabled, then
 * restarts, recycles or signals services as the applied changes require. OnWizardPageLoad stores
 * the parent, disables Back, Next and Exit, and starts BackgroundProcess with Task.Run. Each
 * change's requirement flags are OR-ed into one set that decides which services are restarted,
 * which Gateway control codes are sent and which services are started if stopped. Progress text
 * passes through UpdateProgress, which hops to the UI thread with Invoke, appends to the results
 * box and logs. When the worker ends, with or without errors, OnBackgroundProcessComplete
 * re-enables Next and Exit on the UI thread.
 */
using Proxy.Log;
using Proxy.OnDemandMgr.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    public partial class ExecuteChangesPage : System.Windows.Forms.UserControl, IWizardPageInterface
    {
        /// <summary>
        /// Changes to apply, in list order; set once by the constructor and read only by
        /// BackgroundProcess.
        /// </summary>
        private List<ChangeRequest> crList;

        // I/O variables

        private IWizardPageParentInterface _parent;

        public ExecuteChangesPage(List<ChangeRequest> changes)
        {
            InitializeComponent();
            crList = changes;
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;

            // Called on the UI thread here, so UpdateProgress appends directly without Invoke.
            UpdateProgress("Beginning configuration ...");

            // All three buttons are disabled so the user cannot navigate or exit while the worker
            // runs; only Next and Exit are re-enabled by OnBackgroundProcessComplete, so Back
            // stays off.
            _parent.ConfigureBackButton(false, null);
            _parent.ConfigureNextButton(false, null);
            _parent.ConfigureCancelButton(false, null);

            // The task is discarded, but BackgroundProcess catches every exception and its finally
            // block always signals completion to the page.
            _ = Task.Run(BackgroundProcess);
        }

        /// <summary>
        /// Intentionally empty: Back is disabled for the whole life of this page.
        /// </summary>
        public void OnWizardPageBackButton()
        {

        }

        /// <summary>
        /// Available only after completion; loads WelcomePage so the system is evaluated again from
        /// the start.
        /// </summary>
        public void OnWizardPageNextButton()
        {
            // Restart the process
            _parent.LoadWizardPage(new WelcomePage());
        }

        public void OnWizardPageCancelButton()
        {
            // Close app
            _parent.ExitApplication();
            return;
        }


        private void OnBackgroundProcessComplete()
        {
            // Called from the worker's finally block; re-enters itself on the UI thread. Invoke is
            // synchronous, so the worker waits until the buttons are configured.
            if (InvokeRequired)
            {
                Invoke((Action)(() => { this.OnBackgroundProcessComplete(); }));
                return;
            }

            UpdateProgress("Configuration complete!");
            progressBar.Hide();

            lblMessage.Text = "Configuration complete! Click [Next] to reevaluate changes, or [Exit] to close application.";
            _parent.ConfigureNextButton(true, null);
            _parent.ConfigureCancelButton(true, "Exit");
        }

        // This is called on the worker thread (from above) to update progress
        // to the UI, how this is done is dependant on the UI model.
        // For the Windows Forms model, this function uses the Invoke function

        private void UpdateProgress(string msg)
        {
            // Invoke blocks the worker until the UI thread has appended the line, which keeps
            // messages in the order they were produced.
            if (InvokeRequired)
            {
                Invoke((Action)(() => { this.UpdateProgress(msg); }));
                return;
            }
            txtResults.Text += msg + "\r\n";
            txtResults.SelectionLength = 0;
            // Clearing the selection and moving the caret to the end keeps the insertion point
            // after the newest line.
            txtResults.SelectionStart = txtResults.TextLength;
            LogManager.PrxLog.WriteInfo("Progress: " + msg);
        }

        // This function will either start or restart (if running) the
        // specified service, dependant on the bRestart flag.  It queries the status of
        // the service, and if it is running, stops it and waits for it to stop.
        // Then it starts the service, and prints the result.

        private void Internal_StartOrRestartWindowsService(string svcName, string svcDescription, bool bRestart = true)
        {
            // Set only when the service should be started afterwards; stays false if opening or
            // stopping the service throws.
            bool bStart = false;
            ServiceController sc = null;

            if (bRestart)
            {
                try
                {
                    sc = new ServiceController(svcName);

                    // Stop is requested only when the service is Running; other states fall
                    // through to the wait loop.
                    if (sc.Status.Equals(ServiceControllerStatus.Running))
                    {
                        UpdateProgress(string.Format("{0} stopping.", svcDescription));
                        sc.Stop();
                    }

                    DateTime startNow = DateTime.Now;

                    // Half-second pause before the first refresh gives the stop request time to
                    // register.
                    Thread.Sleep(500);
                    sc.Refresh();

                    // Wait up to 5 minutes for the service to stop.
                    while (DateTime.Now < startNow.AddMinutes(5) && !sc.Status.Equals(ServiceControllerStatus.Stopped))
                    {
                        LogManager.PrxLog.WriteInfo ("{0} status = {1}, waiting for Stopped", svcName, sc.Status);
                        Thread.Sleep(500);
                        sc.Refresh();
                    }
                    LogManager.PrxLog.WriteInfo ("{0} status = {1}.", svcName, sc.Status);

                    // Set even if the five-minute wait expired, so Start is attempted anyway, e.g.
                    // on a service still in StopPending.
                    bStart = true;
                }
                catch (System.Exception e)
                {
                    LogManager.PrxLog.WriteError("BackgroundProcess/ExecuteChangesPage: trying to stop {0} threw execption:", svcDescription);
                    LogManager.PrxLog.WriteException(e);
                }
            }
            else
            {
                try
                {
                    sc = new ServiceController(svcName);
                    // Start-only path: a Running service is left alone, any other status (e.g.
                    // Stopped) leads to a start attempt.
                    bStart = !sc.Status.Equals(ServiceControllerStatus.Running);
                }
                catch (System.Exception e)
                {
                    LogManager.PrxLog.WriteError("BackgroundProcess/ExecuteChangesPage: trying to open {0} threw execption:", svcDescription);
                    LogManager.PrxLog.WriteException(e);
                }
            }

            if (bStart)
            {
                try
                {
                    sc.Start();

                    // The status is read after only 100 ms, with no wait for Running, so the
                    // reported status may be StartPending.
                    Thread.Sleep(100);

                    sc.Refresh();
                    UpdateProgress(string.Format("{0} started, current status = {1}.", svcDescription, sc.Status));
                }
                catch (System.Exception e)
                {
                    LogManager.PrxLog.WriteError("BackgroundProcess/ExecuteChangesPage: trying to start {0} threw execption:", svcDescription);
                    LogManager.PrxLog.WriteException(e);
                    UpdateProgress(string.Format("**** Exception occurred starting {0} ****", svcDescription));
                    UpdateProgress(e.Message + "\r\n");
                }
            }
            sc.Close();
        }

        // This sends the process-defined control code to the
        // service.

        private void Internal_SendWindowsServiceControlCode(string svcName, string svcDescription, int code, string opDescription)
        {
            ServiceController sc = null;

            try
            {
                sc = new ServiceController(svcName);

                // Control codes are sent only to a Running service; otherwise a progress line
                // reports that nothing was sent.
                if (sc.Status.Equals(ServiceControllerStatus.Running))
                {
                    sc.ExecuteCommand(code);
                    UpdateProgress(string.Format("Sent code {0} ({1}) to {2}", code, opDescription, svcDescription));
                }
                else
                {
                    UpdateProgress(string.Format("{0} is not running, cannot send control code {1}.", svcDescription, code));
                }
            }
            catch (System.Exception e)
            {
                // Format arguments are ordered so {0} is the description and {1} the code.
                LogManager.PrxLog.WriteError("BackgroundProcess/ExecuteChangesPage: trying to send service control code={1} to {0} threw execption:", svcDescription, code);
                LogManager.PrxLog.WriteException(e);
                UpdateProgress(string.Format("**** Exception occurred sending control code={1} to {0} ****", svcDescription, code));
                UpdateProgress(e.Message + "\r\n");
            }
            sc.Close();
        }

        // This is the background process for perfoming changes in the
        // context of an additional thread.

        private void BackgroundProcess()
        {
            try
            {
                // The database helper is initialized once, before any change executes.
                GlobalState.changemanager.InitializeDatabaseHelper();

                // Perform change requests ...

                ChangeRequestFinalizeRequirements review = ChangeRequestFinalizeRequirements.None;

                // A failing change is logged and reported, and the loop goes on to the next one;
                // its requirements are not added, because GetRequirements runs after
                // ExecuteChange.
                foreach (ChangeRequest cr in crList)
                {
                    try
                    {
                        UpdateProgress(cr.TypeDescription + ": " + cr.ToString());
                        cr.ExecuteChange();
                        // Requirements accumulate by bitwise OR: a change needing
                        // RestartWebConsole plus another needing ReloadGWSSettings leaves both
                        // flags in review.
                        review |= cr.GetRequirements();
                    }
                    catch (ChangeRequestWarning e)
                    {
                        LogManager.PrxLog.WriteError ("BackgroundProcess/ExecuteChange ChangeRequestWarning:");
                        LogManager.PrxLog.WriteException(e);
                        UpdateProgress("Warning: error occurred on previous change:\r\n   " + e.Message + "\r\n");
                    }
                    catch (System.Exception e)
                    {
                        LogManager.PrxLog.WriteError ("BackgroundProcess/ExecuteChange error:");
                        LogManager.PrxLog.WriteException(e);
                        UpdateProgress("**** Exception occurred on previous change ****");
                        UpdateProgress(e.Message + "\r\n");
                    }
                }

                // Finish up ... default is to restart everything

                ChangeRequestFinalizeRequirements rr = ChangeRequestFinalizeRequirements.RestartAllServices;
                // rr starts with RestartAllServices; the closing pass starts (if not running) each
                // service whose flag is still set in rr.
                var recycleManager = new ProxyOnDemandMgrHelperClass();

                if (review.HasFlag(ChangeRequestFinalizeRequirements.RestartAuthenticationMgr))
                {
                    // A null proposed configuration counts as not installed, so no restart is
                    // attempted.
                    if (GlobalState._proposedConfiguration?.bIsPIMInstalled ?? false)
                    {
                        Internal_StartOrRestartWindowsService("ProxyAuthenticationService", "Authentication Manager Service", true);
                        // Targets this service's flag in rr so the closing start-if-stopped pass
                        // does not handle the service just restarted.
                        rr.ClearFlag(ChangeRequestFinalizeRequirements.RestartAuthenticationMgr);
                    }
                }

                if (review.HasFlag(ChangeRequestFinalizeRequirements.RestartWebConsole))
                {
                    if (GlobalState._proposedConfiguration?.bIsWCInstalled ?? false)
                    {
                        // Without a pool name nothing is recycled and the RestartWebConsole flag
                        // is left in rr.
                        if (GlobalState._proposedConfiguration?.applicationPoolWC != null)
                        {
                            recycleManager.RecycleApplicationPool(GlobalState._proposedConfiguration.applicationPoolWC);
                            UpdateProgress(string.Format("Web Console application pool ({0}) recycled.",
                                GlobalState._proposedConfiguration.applicationPoolWC));
                            rr.ClearFlag(ChangeRequestFinalizeRequirements.RestartWebConsole);
                        }
                    }
                }

                if (review.HasFlag(ChangeRequestFinalizeRequirements.RestartTerminalClientServer))
                {
                    if (GlobalState._proposedConfiguration?.bIsWebAppsInstalled ?? false)
                    {
                        Internal_StartOrRestartWindowsService("ProxyTerminalClientService", "Terminal Client Service", true);
                        rr.ClearFlag(ChangeRequestFinalizeRequirements.RestartTerminalClientServer);
                    }
                }

                // A full Gateway restart covers all reload needs. The else branch sends one custom
                // control code per reload flag, and is also taken when a restart was requested but
                // the proposed configuration does not show the Gateway installed.
                if (review.HasFlag(ChangeRequestFinalizeRequirements.RestartGatewayServer) && (GlobalState._proposedConfiguration?.bIsGWSInstalled ?? false))
                {
                    Internal_StartOrRestartWindowsService("ProxyGatewayService", "Gateway Service", true);
                    rr.ClearFlag(ChangeRequestFinalizeRequirements.RestartGatewayServer);
                }
                else
                {
                    foreach (var target in new[] {
                    (ChangeRequestFinalizeRequirements.ReloadGWSCertificate, 202),
                    (ChangeRequestFinalizeRequirements.ReloadGWSProtocols, 203),
                    (ChangeRequestFinalizeRequirements.ReloadGWSPeriodicTasks, 204),
                    (ChangeRequestFinalizeRequirements.ReloadGWSSettings, 205),
                    (ChangeRequestFinalizeRequirements.ReloadGWSLicenses, 206),
                    (ChangeRequestFinalizeRequirements.ReloadGWSAuthMgrDiscovery, 221)})
                    {
                        // The codes 202 through 221 fall within the 128 to 255 range Windows
                        // reserves for service-defined control codes.
                        if (review.HasFlag(target.Item1))
                        {
                            // Each code goes out only if its flag was set by some change, and only
                            // while the Gateway service is running.
                            Internal_SendWindowsServiceControlCode("ProxyGatewayService", "Gateway Service", target.Item2, FinalizeRequirements.RequirementToDescription(target.Item1));
                        }
                    }
                }

                // Start services if they've been stopped.

                if (rr.HasFlag(ChangeRequestFinalizeRequirements.RestartAuthenticationMgr))
                {
                    Internal_StartOrRestartWindowsService("ProxyAuthenticationService", "Authentication Manager Service", false);
                }
                if (rr.HasFlag(ChangeRequestFinalizeRequirements.RestartTerminalClientServer))
                {
                    Internal_StartOrRestartWindowsService("ProxyTerminalClientService", "Terminal Client Service", false);
                }
                if (rr.HasFlag(ChangeRequestFinalizeRequirements.RestartGatewayServer))
                {
                    Internal_StartOrRestartWindowsService("ProxyGatewayService", "Gateway Service", false);
                }
            }
            catch (System.Exception e)
            {
                // Catches failures outside the per-change loop, such as database helper setup or
                // the recycle helper.
                LogManager.PrxLog.WriteError ("BackgroundProcess/toplevel error:");
                LogManager.PrxLog.WriteException(e);
                UpdateProgress("\r\n**** Exception occurred ****");
                UpdateProgress(e.Message);
            }
            finally
            {
                // Runs on every path, so the Next and Exit buttons are always re-enabled.
                OnBackgroundProcessComplete();
            }

        }


    }
}
