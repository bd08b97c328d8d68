/*
 * Lets the user pick the SSL certificate for the proposed configuration's FQDN from a grouped,
 * owner-drawn list. OnWizardPageLoad works out a preferred thumbprint from the global proposed
 * configuration. LoadCertificates then fetches and sorts the candidates, picks a default index and
 * calls UpdateUI to rebuild the list. Rows are added in the same order as AvailableCertificates,
 * so a row index is also an index into that list, which selection, validation and Next all rely
 * on. Refresh and the wizard button save the current thumbprint first so the reload can reselect
 * the same certificate.
 */
using PrxCertificateLib;
using Proxy.Log;
using static Proxy.Log.LogManager;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ServerConfigCheck.Pages
{
    public partial class CertificateSelectionPage : UserControl, IWizardPageInterface
    {
        /// <summary>
        /// These keys must equal the Name values given to the ListView groups in
        /// InitializeComponent, because UpdateUI looks the groups up by these strings.
        /// </summary>
        private const string inuseGroup = "inuseCertificatesGroup";
        private const string matchingGroup = "matchingCertificatesGroup";
        private const string otherGroup = "otherCertificatesGroup";
        private const string invalidGroup = "invalidCertificatesGroup";
        /// <summary>
        /// A row whose Tag is this sentinel object is reported as no selection (-1) by
        /// SelectedCertificateIndex.
        /// </summary>
        private object nullItemTag = new object();
        /// <summary>
        /// Kept in lowercase so LoadCertificates can compare it with each certificate's lowercased
        /// thumbprint; null means there is no preferred certificate.
        /// </summary>
        private string selectedCertificateThumbprint;
        private List<CertificateInfo> AvailableCertificates;
        private ProxyHelperManaged.SystemIcon systemIconInformation;
        private ProxyHelperManaged.SystemIcon systemIconError;
        /// <summary>
        /// Shared by three members: LoadCertificates chooses it, UpdateUI reselects that row after
        /// rebuilding, and the SelectedCertificateIndex getter overwrites it with the list's
        /// current selection.
        /// </summary>
        private int selectedIndex;
        protected IWizardPageParentInterface _parent;

        private int SelectedCertificateIndex
        {
            // Returns the selected row's index, which is also its index in AvailableCertificates,
            // or -1 when nothing is selected; as a side effect it stores the result in
            // selectedIndex.
            get
            {
                selectedIndex = -1;
                if (availableCertificatesEntry.SelectedIndices.Count > 0)
                {
                    // Only the first selected index matters, since MultiSelect is off.
                    int selIndex = availableCertificatesEntry.SelectedIndices[0];
                    if (availableCertificatesEntry.Items[selIndex].Tag != nullItemTag)
                    {
                        selectedIndex = selIndex;
                    }
                    else
                    {
                        selectedIndex = -1;
                    }
                }
                return selectedIndex;
            }

            // Selects and focuses the row only when the value is within the current item count;
            // out-of-range values, including -1, are ignored.
            set
            {
                if (value >= 0 && value < availableCertificatesEntry.Items.Count)
                {
                    availableCertificatesEntry.Items[value].Selected = true;
                    availableCertificatesEntry.Focus();
                }
            }
        }

        public CertificateSelectionPage()
        {
            InitializeComponent();
            // OwnerDraw is turned on after both handlers are attached; with owner drawing, the
            // header handler must ask for default drawing or the column headers would be left
            // blank.
            availableCertificatesEntry.DrawSubItem += AvailableCertificatesEntry_DrawSubItem;
            availableCertificatesEntry.DrawColumnHeader += AvailableCertificatesEntry_DrawColumnHeader;
            availableCertificatesEntry.OwnerDraw = true;

            // These icons are drawn in the first column: the information icon for usable
            // certificates, the error icon otherwise. Both are released in OnHandleDestroyed.
            systemIconInformation = new ProxyHelperManaged.SystemIcon(0x4f, 0x101);
            systemIconError = new ProxyHelperManaged.SystemIcon(0x50, 0x101);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Disposes each icon once and nulls the field, so a later handle destruction does not
            // dispose it again.
            if (systemIconInformation != null)
            {
                systemIconInformation.Dispose();
                systemIconInformation = null;
            }
            if (systemIconError != null)
            {
                systemIconError.Dispose();
                systemIconError = null;
            }
        }

        private void AvailableCertificatesEntry_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            CertificateInfo certInfo = e.Item.Tag as CertificateInfo;
            // Only the first column of rows that carry a CertificateInfo is custom drawn,
            // replacing the v/x text with an icon; every other cell uses default drawing.
            if (certInfo != null && e.ColumnIndex == 0)
            {
                e.DrawDefault = false;
                e.DrawBackground();
                // The icon area is a square the height of the row, anchored at the cell's left
                // edge, so the icon keeps its proportions whatever the column width.
                Rectangle bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, e.Bounds.Height, e.Bounds.Height);
                e.Graphics.DrawIcon(certInfo.CanBeUsed ? systemIconInformation.Icon : systemIconError.Icon, bounds);
            }
            else
            {
                e.DrawDefault = true;
            }
        }

        private void AvailableCertificatesEntry_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            _parent = parent;

            // Load from first binding, in case in multi-binding scenario, and the selected binding has no SSL certificate.
            string thumbprint = GlobalState._proposedConfiguration.newCertificateSelection?.Thumbprint;
            // The preferred thumbprint comes first from the certificate chosen on an earlier visit
            // to this page, then from the first web binding's certificate, then from the gateway
            // certificate. Each fallback runs only when the previous result is null or empty.
            if (string.IsNullOrEmpty(thumbprint))
                thumbprint = GlobalState._proposedConfiguration.webBindings?[0]?.cert?.Thumbprint;
            if (string.IsNullOrEmpty(thumbprint))
                thumbprint = GlobalState._proposedConfiguration.gwsCertInfo?.Thumbprint;

            // An empty string is folded to null, so only a real thumbprint sets the preferred
            // selection.
            if (thumbprint == "")
                thumbprint = null;

            if (thumbprint != null)
            {
                selectedCertificateThumbprint = thumbprint.ToLower();
                PrxLog.WriteInfo("CertificateSelectionPage::OnWizardPageLoad found user previously had certificate {0} selected", thumbprint);
            }
            else
            {
                PrxLog.WriteInfo("CertificateSelectionPage::OnWizardPageLoad found mismatched WC/GWS certs, not setting a default");
            }
            LoadCertificates();
        }

        public void OnWizardPageBackButton()
        {
            _parent.LoadWizardPage(new PortSelectionPage());
        }

        public void OnWizardPageNextButton()
        {
            // Throws when no usable certificate is selected, which stops the method before the
            // selection is stored or the next page is loaded. When it returns,
            // SelectedCertificateIndex is a valid index into AvailableCertificates.
            ValidateCertificateSelection();
            GlobalState._proposedConfiguration.newCertificateSelection = AvailableCertificates[SelectedCertificateIndex];
            _parent.LoadWizardPage(new URLConfirmationPage());
        }

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        public void LoadCertificates()
        {
            // Find the exact certificate if possible, the certificate whose Common Name or SAN exactly matches the FQDN if possible,
            // and otherwise just a certificate that is valid (even if it doesn't match the FQDN)
            int exactIndex = -1, fullFQDNIndex = -1, viableIndex = -1;
            CertificateUtils certUtils = new CertificateUtils();

            AvailableCertificates = certUtils.FindMatchingCertificates(GlobalState._proposedConfiguration.fqdn);
            // Sorted by expiration date in descending order, so the latest-expiring certificate
            // comes first and wins in the first-match searches below.
            AvailableCertificates.Sort((CertificateInfo a, CertificateInfo b) => { 
                return b.ExpirationDate.CompareTo(a.ExpirationDate);
            });

            for (int i = 0; i < AvailableCertificates.Count; ++i)
            {
                PrxLog.WriteInfo("Found certificate: #{0} - Thumbprint: {1}, Common Name: {2}, Friendly Name: {3}, Not Before: {4}, Expiration date: {5}, Issuer: {6}, Valid: {7}, Can Be Used: {8}, Has Private Key: {9}, Validation Status: {10}",
                    i, AvailableCertificates[i].Thumbprint, AvailableCertificates[i].CommonName,
                    AvailableCertificates[i].FriendlyName, AvailableCertificates[i].NotBefore, AvailableCertificates[i].ExpirationDate, 
                    AvailableCertificates[i].Issuer, AvailableCertificates[i].Valid, AvailableCertificates[i].CanBeUsed, AvailableCertificates[i].HasPrivateKey,
                    AvailableCertificates[i].ValidationStatus);

                // One pass chooses up to three candidates. exactIndex is a certificate whose
                // thumbprint equals the saved one. fullFQDNIndex is the first usable FQDN match.
                // viableIndex is the first certificate not claimed by the two earlier branches,
                // whether or not it can be used. Example: with [A usable and matching, B not
                // matching] and no saved thumbprint, fullFQDNIndex is 0 and viableIndex is 1, so A
                // is selected.
                if (AvailableCertificates[i].Thumbprint.ToLower() == selectedCertificateThumbprint)
                {
                    exactIndex = i;
                }
                else if (AvailableCertificates[i].MatchingFQDN && AvailableCertificates[i].CanBeUsed && fullFQDNIndex == -1)
                {
                    fullFQDNIndex = i;
                }
                else if (viableIndex == -1)
                {
                    viableIndex = i;
                }
            }
            PrxLog.WriteInfo("Certificate best match info: Exact: {0}, Best FQDN: {1}, Other: {2}", exactIndex, fullFQDNIndex, viableIndex);

            selectedIndex = -1;
            // Priority is the exact match, then the FQDN match, then any other certificate; an
            // empty certificate list leaves -1, so nothing is selected.
            if (exactIndex != -1)
                selectedIndex = exactIndex;
            else if (fullFQDNIndex != -1)
                selectedIndex = fullFQDNIndex;
            else
                selectedIndex = viableIndex;

            // Assigned before UpdateUI rebuilds the rows; UpdateUI then selects selectedIndex
            // again on the new rows.
            SelectedCertificateIndex = selectedIndex;
            UpdateUI();
        }

        /// <summary>
        /// True when the certificate's thumbprint matches, ignoring case, the gateway certificate
        /// or any web binding's certificate in the proposed configuration.
        /// </summary>
        bool IsCertificateCurrentlyInUse(CertificateInfo cert)
        {
            if (String.Equals(cert.Thumbprint, GlobalState._proposedConfiguration.gwsCertInfo?.Thumbprint, StringComparison.OrdinalIgnoreCase))
                return true;

            if (GlobalState._proposedConfiguration?.webBindings != null)
            {
                foreach (var b in GlobalState._proposedConfiguration.webBindings)
                {
                    if (String.Equals(cert.Thumbprint, b.cert?.Thumbprint, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }

            return false;
        }

        private void UpdateUI()
        {
            // Group memberships are cleared before the items, so no group keeps references to
            // removed rows.
            availableCertificatesEntry.Groups[inuseGroup].Items.Clear();
            availableCertificatesEntry.Groups[matchingGroup].Items.Clear();
            availableCertificatesEntry.Groups[otherGroup].Items.Clear();
            availableCertificatesEntry.Groups[invalidGroup].Items.Clear();
            availableCertificatesEntry.Items.Clear();
            foreach (CertificateInfo info in AvailableCertificates)
            {
                // Columns follow the header order: validity marker, common name, expiration,
                // friendly name and issuer. The Tag links the row back to its CertificateInfo for
                // drawing and selection, and the tooltip shows the validation status.
                ListViewItem item = new ListViewItem(new string[] { info.Valid ? "v" : "x", info.CommonName, info.ExpirationDate.ToString(), info.FriendlyName, info.Issuer });
                item.Tag = info;
                item.ToolTipText = info.ValidationStatus;
                // Rows are added to Items in list order, so a row's index equals its
                // AvailableCertificates index; the group assignment below only affects display.
                availableCertificatesEntry.Items.Add(item);
                // Unusable certificates default to the invalid group, and usable ones go to
                // matching or other by FQDN. Being in use overrides all of these, so an unusable
                // certificate that is in use still appears under Currently in Use.
                string groupKey = invalidGroup;
                if (info.CanBeUsed)
                {
                    if (info.MatchingFQDN)
                    {
                        groupKey = matchingGroup;
                    }
                    else
                    {
                        groupKey = otherGroup;
                    }
                }

                if (IsCertificateCurrentlyInUse(info))
                {
                    groupKey = inuseGroup;
                }
                availableCertificatesEntry.Groups[groupKey].Items.Add(item);
            }
            // This bounds check covers -1 and a stale index larger than the new list.
            if (selectedIndex >= 0 && selectedIndex < AvailableCertificates.Count)
            {
                availableCertificatesEntry.Items[selectedIndex].Selected = true;
                availableCertificatesEntry.Focus();
            }

            // The matching group's header gains an "Other" prefix when at least one in-use
            // certificate is listed above it.
            if (availableCertificatesEntry.Groups[inuseGroup].Items.Count == 0)
                availableCertificatesEntry.Groups[matchingGroup].Header = "Certificates for " + GlobalState._proposedConfiguration.fqdn;
            else
                availableCertificatesEntry.Groups[matchingGroup].Header = "Other Certificates for " + GlobalState._proposedConfiguration.fqdn;
        }

        private void ValidateCertificateSelection()
        {
            // Saving the thumbprint also confirms that SelectedCertificateIndex is non-negative,
            // which the indexing below needs. The checks run in order, so only the first failure's
            // message is thrown.
            if (!SaveSelectedThumbprint())
            {
                throw new Exception("A certificate must be selected to continue.");
            }
            
            if (!AvailableCertificates[SelectedCertificateIndex].MatchingFQDN)
            {
                throw new Exception("The fully qualified domain name (FQDN) specified must match a Subject Alternative Name (SAN) in the certificate.  Select a certificate that meets this requirement.");           
            }

            if (!AvailableCertificates[SelectedCertificateIndex].CanBeUsed)
            {
                throw new Exception(String.Format("Selected certificate cannot be used because:\n\n{0}", AvailableCertificates[SelectedCertificateIndex].ValidationStatusOnlyErrors));
            }
        }

        private bool SaveSelectedThumbprint()
        {
            if (SelectedCertificateIndex >= 0)
            {
                selectedCertificateThumbprint = AvailableCertificates[SelectedCertificateIndex].Thumbprint.ToLower();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remembers the current selection by thumbprint before reloading, so the same certificate
        /// is reselected even if sorting moves it.
        /// </summary>
        private void refreshButton_Click(object sender, EventArgs e)
        {
            SaveSelectedThumbprint();
            LoadCertificates();
        }

        private void generateButton_Click(object sender, EventArgs e)
        {
            try
            {
                string fullPath = "";
                Process whenDone = null;
                try
                {
                    // Expects the certificate wizard executable to sit beside this assembly and
                    // passes it the FQDN as its argument; WaitForExit blocks this UI thread until
                    // the wizard closes.
                    fullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ServerCertificateWizard.exe");
                    whenDone = Process.Start(fullPath, GlobalState._proposedConfiguration.fqdn);
                    whenDone.WaitForExit();
                    // A nonzero exit code only shows a message; the list is still reloaded below.
                    if (whenDone.ExitCode != 0)
                    {
                        MessageBox.Show(string.Format("Error while attempting to launch the certificate wizard at {0}: {1}", fullPath, whenDone.ExitCode), "Error");
                    }
                }
                catch (Exception ex)
                {
                    PrxLog.WriteError("CertificateSelectionPage (generateButton) error:");
                    PrxLog.WriteException(ex);
                    // Rethrown with the path, so the outer handler's message box shows where the
                    // launch was attempted.
                    throw new Exception(String.Format("Error while attempting to launch the certificate wizard at {0}: {1}", fullPath, ex.Message));
                }
                // Reloads after the wizard so newly created certificates appear, reselecting the
                // prior choice by thumbprint.
                SaveSelectedThumbprint();
                LoadCertificates();
            }
            catch (Exception ex)
            {
                // Any failure from launching, saving or reloading ends up here, where it is logged
                // and shown instead of escaping the click handler.
                PrxLog.WriteError("CertificateSelectionPage (generateButton/SaveSelectedThumbprint?) error:");
                PrxLog.WriteException(ex);
                MessageBox.Show(ex.Message, "Error");
            }
        }
    }
}
