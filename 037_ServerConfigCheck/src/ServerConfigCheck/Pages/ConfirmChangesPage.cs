/*
 * Shows the pending change requests as checked rows, adds greyed "After Updates" rows for the
 * follow-up steps those changes require, and passes only the checked change requests to
 * ExecuteChangesPage. The change list either comes from the caller or, when it is null, is
 * computed on load by comparing the global proposed configuration with the current one.
 */
using Proxy.Log;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Cryptography;
using PrxCertificateLib;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// Confirmation page: summarizes the requested changes, lets the user undo some of those changes.
    /// </summary>
    public partial class ConfirmChangesPage : UserControl, IWizardPageInterface
    {
        protected IWizardPageParentInterface _parent;
        private UserControl _previousPage;
        private List<ChangeRequest> _changes = new List<ChangeRequest>();

        /// <summary>
        /// A null changes list makes OnWizardPageLoad compute the list itself; previousPage decides
        /// where Back returns.
        /// </summary>
        public ConfirmChangesPage(UserControl previousPage, List<ChangeRequest> changes = null)
        {
            InitializeComponent();
            this._previousPage = previousPage;
            this._changes = changes;
        }

        public void OnWizardPageLoad(IWizardPageParentInterface parent)
        {
            if (this._changes == null)
            {
                // called from initial setup, we need to generate the dictionary of change requests by comparing current state to 
                // proposed state.
                ConfigurationState proposed = GlobalState._proposedConfiguration;
                ConfigurationState current = GlobalState._currentConfiguration;
                if (proposed == null || current == null)
                {
                    throw new Exception("Invalid state in ConfirmChanges");
                }

                // When the comparison yields no changes, the no-changes page replaces this one and
                // the list is not built.
                if (!proposed.ComputeChanges(current))
                {
                    // changes would amount to nothing, show the "no changes" page.
                    parent.LoadWizardPage(new NoChangesPage(null));
                    return;
                }
                this._changes = proposed.changeRequestList;
            }

            _parent = parent;
            _parent.ConfigureNextButton(true, "Confirm");

            // Load listview
            lvChangeRequests.Items.Clear();
            // Flags from every change are OR-ed together, so each follow-up step is listed once
            // however many changes require it.
            ChangeRequestFinalizeRequirements reqFlags = ChangeRequestFinalizeRequirements.None;
            foreach (ChangeRequest change in this._changes)
            {
                ListViewItem item = new ListViewItem(
                    new string[] {
                        change.TypeDescription,
                        change.ToString()
                    });
                item.Checked = true;
                lvChangeRequests.Items.Add(item);

                reqFlags |= change.GetRequirements();
            }


            // Add / update final steps based on computed requirements
            foreach (var reqAndDesc in FinalizeRequirements.ChangeRequestFinalizeRequirementsDescription)
            {
                // Follow-up rows are appended after all the change rows, in the order of the
                // description table.
                if (reqFlags.HasFlag(reqAndDesc.Item1))
                {
                    ListViewItem item = new ListViewItem(new string[] { "After Updates", reqAndDesc.Item2 });
                    item.Checked = true;
                    // Grey text marks a row as a fixed follow-up step; lvChangeRequests_ItemCheck
                    // uses this colour to recognise such rows.
                    item.ForeColor = System.Drawing.SystemColors.GrayText;
                    lvChangeRequests.Items.Add(item);
                }
            }
        }

        public void OnWizardPageBackButton()
        {
            // Returning to a given previous page keeps that page's state; otherwise the computed
            // list is discarded so it is recomputed on the next pass.
            if (_previousPage != null)
            {
                _parent.LoadWizardPage(_previousPage);
            }
            else
            {
                GlobalState._proposedConfiguration.changeRequestList = null;
                _parent.LoadWizardPage(new GatewayDirectoriesPage());
            }
        }

        public void OnWizardPageNextButton()
        {
            List<ChangeRequest> checkedItems = new List<ChangeRequest>();
            // Walks only the first _changes.Count rows, which are the change rows in the same
            // order as _changes, so row i maps to change i and the follow-up rows are skipped.
            for (int i = 0; i < _changes.Count; i++)
            {
                ListViewItem item = lvChangeRequests.Items[i];
                ChangeRequest change = _changes[i];
                if (item.Checked)
                {
                    checkedItems.Add(change);
                }
            }

            // Stays on this page when every change is unchecked.
            if (checkedItems.Count == 0)
            {
                MessageBox.Show("No change items are selected.  Please select one or more items, or use Cancel to return to current configuration page.", "Error");
                return;
            }

            _parent.LoadWizardPage(new ExecuteChangesPage(checkedItems));
        }

        public void OnWizardPageCancelButton()
        {
            // Discards any computed changes before returning to the welcome page.
            if (GlobalState._proposedConfiguration != null)
            {
                GlobalState._proposedConfiguration.changeRequestList = null;
            }

            _parent.LoadWizardPage(new WelcomePage());
        }

        private void lvChangeRequests_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Any check change on a grey follow-up row is replaced by Indeterminate, so the user
            // cannot turn these steps off.
            if (lvChangeRequests.Items[e.Index].ForeColor == SystemColors.GrayText)
            {
                e.NewValue = CheckState.Indeterminate;
            }
        }
    }
}
