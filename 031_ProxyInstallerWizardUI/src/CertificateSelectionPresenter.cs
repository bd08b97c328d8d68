/*
 * Lists the certificates that match the preferred FQDN and picks a default, then checks and stores
 * the user's choice in the install model. Load fills the view in three steps: it sorts the
 * certificates newest expiry first, then picks the current thumbprint, else the first FQDN match,
 * else another entry. Validate and SaveState both write the selected thumbprint back through
 * SaveSelectedThumbprint. SaveState may also set on-demand application access when the thumbprint
 * differs from what Load started with. Refresh and the external certificate wizard both save the
 * current selection before reloading, so that choice is found again as an exact match.
 */
using ProxyDbHelper;
using System;
using System.Collections.Generic;
using Proxy.Log;
using PrxCertificateLib;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace ProxyInstallerWizardUI
{
    internal class CertificateSelectionPresenter : WizardPagePresenter
    {
        private IGWSystemInstallationModel model;
        private INotificationView notificationView;
        private ICertificateSelectionView view;
        /// <summary>
        /// The thumbprint as Load found it, in lower case. SaveState compares against it to tell
        /// whether the user changed certificates on this page.
        /// </summary>
        private String originalThumbprint;

        public CertificateSelectionPresenter(ICertificateSelectionView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            base.PageName = "SSL Certificate Selection";
            base.PageDescription = "Select the SSL certificate to be used on this machine. This certificate is selected in Internet Information Services (IIS) for the Web Console and Authentication Manager applications, and is selected in the Gateway Server.";

            this.view = View;
            // Subscriptions are made once, in the constructor, so each view event runs its handler
            // once for the life of this presenter.
            view.RequestRefresh += new EventHandler(View_RequestRefresh);
            view.RequestWizard += new EventHandler(View_RequestWizard);

            this.model = Model;
            this.notificationView = NotificationView;
        }

        /// <summary>
        /// Runs the whole lookup on a pool thread and sets view properties from that thread. Every
        /// call rebuilds the list and the selection from scratch.
        /// </summary>
        public override async System.Threading.Tasks.Task Load()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                int exactMatchIndex = -1;
                int bestFQDNMatchIndex = -1;
                int otherIndex = -1;

                Proxy.Log.LogManager.PrxLog.WriteInfo("Certificate selection - load, with model.CertificateThumbprint={0}, model.FQDN={1}", model.CertificateThumbprint, model.PreferredFQDN);

                // Lower-casing here and in SaveSelectedThumbprint lets the comparison below ignore
                // case. CertificateThumbprint must be non-null, or ToLower throws before any
                // certificate is listed.
                model.CertificateThumbprint = model.CertificateThumbprint.ToLower();
                originalThumbprint = model.CertificateThumbprint;

                CertificateUtils certUtils = new CertificateUtils();
                List<PrxCertificateLib.CertificateInfo> allCert = certUtils.FindMatchingCertificates(model.PreferredFQDN);

                // Comparing b to a sorts by expiration date in descending order, so the
                // certificate that expires last comes first and wins the first-match searches
                // below.
                allCert.Sort((a, b) => b.ExpirationDate.CompareTo(a.ExpirationDate));

                // The list is assigned before the index so that SelectedCertificateIndex refers to
                // this new list.
                view.AvailableCertificates = allCert;

                for(int i=0;i<allCert.Count; i++)
                {
                    Proxy.Log.LogManager.PrxLog.WriteInfo("Found certificate: #{0} - Thumbprint: {1}, Common Name: {2}, Friendly Name: {3}, Not Before: {4}, Expiration date: {5}, Issuer: {6}, Valid: {7}, Can Be Used: {8}, Has Private Key: {9}, Validation Status: {10}",
                        i, allCert[i].Thumbprint, allCert[i].CommonName, allCert[i].FriendlyName, allCert[i].NotBefore, allCert[i].ExpirationDate, allCert[i].Issuer, allCert[i].Valid, allCert[i].CanBeUsed, allCert[i].HasPrivateKey, allCert[i].ValidationStatus);

                    // For an exact match a later entry overwrites an earlier one. For FQDN and
                    // other matches only the first one is kept. Example: sorted [A matches FQDN, B
                    // matches FQDN, C has the model's thumbprint] gives exact=2, best=0, other=1,
                    // and C is selected.
                    if (allCert[i].Thumbprint.ToLower() == model.CertificateThumbprint)
                    {
                        exactMatchIndex = i;
                    } else if(allCert[i].MatchingFQDN && bestFQDNMatchIndex == -1)
                    {
                        bestFQDNMatchIndex = i;
                    }
                    else if(otherIndex == -1)
                    {
                        otherIndex = i;
                    }
                }

                Proxy.Log.LogManager.PrxLog.WriteInfo("Certificate best match info: Exact: {0}, Best FQDN: {1}, Other: {2}", exactMatchIndex, bestFQDNMatchIndex, otherIndex);

                int selectIndex = -1;

                // Priority order is exact thumbprint, then first FQDN match, then first other
                // entry. With an empty list all three stay -1, so nothing is selected.
                if(exactMatchIndex != -1)
                {
                    selectIndex = exactMatchIndex;
                } else if (bestFQDNMatchIndex != -1)
                {
                    selectIndex = bestFQDNMatchIndex;
                }
                else
                {
                    selectIndex = otherIndex;
                }

                view.SelectedCertificateIndex = selectIndex;
                // The FQDN is shown read from the model; this page never writes it back.
                view.FQDN = model.PreferredFQDN;
            }
            );
        }

        public override async System.Threading.Tasks.Task SaveState()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                SaveSelectedThumbprint();
                // Access is decided only once: when the thumbprint changed and the setting is
                // still Uninitialized. A self-signed certificate gives Disabled and any other
                // gives Enabled. A value set earlier is left alone.
                if (originalThumbprint != model.CertificateThumbprint && OnDemandApplicationAccessType.Uninitialized == model.OnDemandApplicationAccess)
                {
                    CertificateUtils certificateUtils = new CertificateUtils();

                    if (certificateUtils.IsCertificateSelfSigned(model.CertificateThumbprint))
                    {
                        model.OnDemandApplicationAccess = OnDemandApplicationAccessType.Disabled;
                    }
                    else
                    {
                        model.OnDemandApplicationAccess = OnDemandApplicationAccessType.Enabled;
                    }

                    Proxy.Log.LogManager.PrxLog.WriteInfo("CertificateSelectionPresenter set OnDemandApplicationAccess={0} based on cert={1}", model.OnDemandApplicationAccess.ToString(), model.CertificateThumbprint);
                }
            });
        }

        public override async System.Threading.Tasks.Task Validate()
        {
            await System.Threading.Tasks.Task.Run(() =>
            {
                // Validation also saves the selection into the model. The checks run in order:
                // something is selected, its name matches the FQDN, and it can be used. The first
                // one that fails throws its message.
                if(!SaveSelectedThumbprint()) {
                    throw new Exception("A certificate must be selected to continue.");
                } else if(!view.AvailableCertificates[view.SelectedCertificateIndex].MatchingFQDN)
                {
                    throw new Exception("Selected certificate common name must match the fully qualified domain name (FQDN) specified.");
                }else if(!view.AvailableCertificates[view.SelectedCertificateIndex].CanBeUsed)
                {
                    // Only the error part of the validation status is shown, after a blank line.
                    throw new Exception(string.Format("Selected certificate cannot be used because:\n\n{0}", view.AvailableCertificates[view.SelectedCertificateIndex].ValidationStatusOnlyErrors));
                }
            });
        }

        private Boolean SaveSelectedThumbprint()
        {
            // A negative index, such as the -1 Load sets for an empty list, leaves the model
            // thumbprint unchanged and returns false.
            if(view.SelectedCertificateIndex >= 0) {
                model.CertificateThumbprint = view.AvailableCertificates[view.SelectedCertificateIndex].Thumbprint.ToLower();
                return true;
            } else
            {
                return false;
            }
        }

        private async void View_RequestWizard(object sender, EventArgs e)
        {
            // The busy message is shown first and hidden in the finally block, so it goes away
            // even if the reload below throws.
            notificationView.ShowBusyMessage("");
            try
            {
                await System.Threading.Tasks.Task.Run(() =>
                {
                    // Determine the target directory of the current executable.
                    string AssemblyPath = "";
                    Process ProcessHandle = null;
                    try
                    {
                        // Determine the path of the process.
                        AssemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ServerCertificateWizard.exe");

                        // Create the process.  Pass the FQDN for the cert wizard to check against.
                        ProcessHandle = Process.Start(AssemblyPath, model.PreferredFQDN);

                        // Wait for the process to finish.
                        ProcessHandle.WaitForExit();

                        // Log the exit code.
                        Proxy.Log.LogManager.PrxLog.WriteInfo("Certificate wizard process returned {0}", ProcessHandle.ExitCode);

                        // If the process failed, display an error to the user and cancel the operation.
                        if (0 != ProcessHandle.ExitCode)
                        {
                            notificationView.ShowError("Error while attempting to launch the certificate wizard at {0}: {1}", AssemblyPath, ProcessHandle.ExitCode);
                        }

                    }
                    catch (Exception exc)
                    {
                        // Display a UI message.
                        notificationView.ShowError("Error while attempting to launch the certificate wizard at {0}: {1}", AssemblyPath, exc.Message);
                    }                
                });

                
                // Saving before the reload makes Load treat the current choice as the exact match,
                // so the selection survives even though the new list can contain certificates the
                // wizard created.
                this.SaveSelectedThumbprint();
                await this.Load();
            }
            finally
            {
                notificationView.HideBusyMessage();
            }
        }

        private async void View_RequestRefresh(object sender, EventArgs e)
        {
            // Keeps the user's current pick as the exact match across the reload; with nothing
            // selected, the previous model thumbprint is used.
            this.SaveSelectedThumbprint();

            await this.Load();
        }
    }
}
