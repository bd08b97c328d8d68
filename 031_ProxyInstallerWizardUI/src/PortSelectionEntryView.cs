/*
 * Collects two settings for the installer wizard: a list of web site TCP ports, held in a
 * one-column DataTable bound to a grid, and an optional gateway SSL port where 0 means disabled.
 * Callers push values in through the property setters, which store them in fields and call
 * UpdateUI to redraw. The getters first call ExtractUI to read the controls back into those
 * fields. Both helpers marshal onto the UI thread with Invoke when needed. Typed ports pass a
 * keystroke filter and ValidateTCPPortString, and the add button acts as the accept button while
 * the port entry has text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using Proxy.Log;

namespace ProxyInstallerWizardUI
{
    public partial class PortSelectionEntryView : WizardViewBaseUserControl, IPortSelectionEntryView
    {
        /// <summary>
        /// 0 means gateway SSL is off; any other value is the listening port.
        /// </summary>
        ushort gatewaySSLPort;
        /// <summary>
        /// Ports are stored as strings under a primary key, so Rows.Contains and duplicate
        /// rejection work on the exact typed text.
        /// </summary>
        DataTable webSitePortsTable;
        INotificationView notificationView;
        /// <summary>
        /// The panel flags only take effect when UpdateUI runs, which each public setter triggers.
        /// </summary>
        bool enableGatewayPanel;
        bool enableWebSitePanel; 

        public PortSelectionEntryView(INotificationView NotificationView)
        {
            InitializeComponent();
            gatewaySSLPort = 0;
            notificationView = NotificationView;

            webSitePortsTable = new DataTable();
            // The column is named Port to match the grid column's DataPropertyName, which is what
            // binds it.
            DataColumn CommonNameColumn = webSitePortsTable.Columns.Add("Port");
            webSitePortsTable.PrimaryKey = new DataColumn[] { CommonNameColumn };
            webSitePortListDisplay.DataSource = webSitePortsTable;

            enableGatewayPanel = false;
            enableWebSitePanel = false;
        }

        public ushort GatewaySSLPort
        {
            get
            {
                // Re-reads the checkbox and text box; an invalid port with the box checked makes
                // this getter throw.
                ExtractUI();
                return gatewaySSLPort;
            }
            set
            {
                gatewaySSLPort = value;
                UpdateUI();
            }
        }

        public List<long> WebSitePorts
        {
            get
            {
                // Run only for the gateway side effect, so a bad gateway entry also makes this
                // getter throw.
                ExtractUI();
                List<long> returnValue = new List<long>();
                foreach (DataRow row in webSitePortsTable.Rows)
                {
                    // Rows hold strings, so each is parsed back; e.g. rows "80" and "443" give
                    // [80, 443], logged as "80,443".
                    long port = long.Parse((string)row[0]);
                    returnValue.Add(port);
                }
                LogManager.PrxLog.WriteInfo("PortSelectionEntryView: WebSitePorts returning value {0}", string.Join(",", returnValue));  
                return returnValue;
            }
            set
            {
                // Replaces the whole list rather than merging with it.
                webSitePortsTable.Rows.Clear();
                foreach (long port in value)
                {
                    DataRow portRow = webSitePortsTable.NewRow();
                    portRow["Port"] = port.ToString();
                    webSitePortsTable.Rows.Add(portRow);
                }
                LogManager.PrxLog.WriteInfo("PortSelectionEntryView: WebSitePorts set to {0}", string.Join(",", value));
                UpdateUI();
            }
        }

        public bool EnableGatewayPanel
        {
            set
            {
                enableGatewayPanel = value;
                UpdateUI();
            }
        }

        public bool EnableWebSitePanel
        {
            set
            {
                enableWebSitePanel = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Errors from validation surface as a message box, and the typed text stays so the user
        /// can correct it.
        /// </summary>
        private void addWebSitePortButton_Click(object sender, EventArgs e)
        {
            try
            {
                ValidateTCPPortString("Web Site Port", webSitePortEntry.Text);

                // A port already in the list is ignored silently, and its text is left in the box.
                if (!webSitePortsTable.Rows.Contains(webSitePortEntry.Text))
                {
                    webSitePortsTable.Rows.Add(webSitePortEntry.Text);
                    // Clearing the box also fires TextChanged, which drops the add button as the
                    // accept button.
                    webSitePortEntry.Text = "";
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(this, x.Message, "Error");
            }
        }

        /// <summary>
        /// Throws instead of returning false so callers can reuse the message. "443" passes; "0",
        /// "65535" and "70000" all fail, the last because TryParse rejects it.
        /// </summary>
        private void ValidateTCPPortString(string Which, string PortString)
        {
            bool Ok = false;
            ushort port;
            if( ushort.TryParse(PortString, out port) )
            {
                if (port > 0 && port < 65535)
                    Ok = true;
            }

            if (!Ok)
                throw new Exception(string.Format("The {0} entry is not a valid TCP port (range is 1 to 65534).", Which));
        }

        private void UpdateUI()
        {
            // Invoke runs this synchronously on the UI thread, so the caller sees the result once
            // it returns.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(() => UpdateUI()));
                return;
            }

            // Port 0 clears and disables the entry and unchecks the box; setting Checked can also
            // raise checkBoxEnableGatewaySSL_CheckedChanged.
            if (gatewaySSLPort == 0)
            {
                gatewaySSLPortEntry.Text = "";
                gatewaySSLPortEntry.Enabled = false;
                checkBoxEnableGatewaySSL.Checked = false;
            }
            else
            {
                gatewaySSLPortEntry.Text = gatewaySSLPort == 0 ? "8443" : gatewaySSLPort.ToString();
                gatewaySSLPortEntry.Enabled = true;
                checkBoxEnableGatewaySSL.Checked = true;
            }
            // Panel visibility is reapplied on every refresh from the two flags.
            gatewayPanel.Visible = enableGatewayPanel;
            webSitePanel.Visible = enableWebSitePanel;
        }

        private void ExtractUI()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(() => ExtractUI()));
                return;
            }

            // The checkbox, not the text, decides on/off: unchecked always stores 0, whatever the
            // box holds.
            if (checkBoxEnableGatewaySSL.Checked)
            {
                ValidateTCPPortString("Gateway SSL Port", gatewaySSLPortEntry.Text);
                gatewaySSLPort = ushort.Parse(gatewaySSLPortEntry.Text);
            }
            else
            {
                gatewaySSLPort = 0;
            }
        }

        private void checkBoxEnableGatewaySSL_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxEnableGatewaySSL.Checked)
            {
                // Turning SSL on proposes 8443 when no port is stored, otherwise the stored port,
                // e.g. 9443 stays 9443.
                gatewaySSLPortEntry.Text = gatewaySSLPort == 0 ? "8443" : gatewaySSLPort.ToString();
                gatewaySSLPortEntry.Enabled = true;
            }
            else
            {
                gatewaySSLPortEntry.Text = "";
                gatewaySSLPortEntry.Enabled = false;
            }
        }

        private void webSitePortEntry_TextChanged(object sender, EventArgs e)
        {
            // With text present, Enter adds the port; with an empty box, the accept button is
            // cleared.
            if (webSitePortEntry.Text != "")
                notificationView.SetAcceptButton(addWebSitePortButton);
            else
                notificationView.SetAcceptButton(null);
        }

        private void webSitePortListDisplay_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == webSitePortsDeleteColumn.Index)
                if (webSitePortListDisplay.Rows.Contains(webSitePortListDisplay.Rows[e.RowIndex]))
                {
                    // Before the row is deleted, its port is copied into the empty entry box so it
                    // can be edited and added again.
                    if (webSitePortEntry.Text == "")
                        webSitePortEntry.Text = (string)((DataRowView)webSitePortListDisplay.Rows[e.RowIndex].DataBoundItem).Row["Port"];
                    ((DataRowView)webSitePortListDisplay.Rows[e.RowIndex].DataBoundItem).Row.Delete();
                }
        }

        /// <summary>
        /// Shades only the delete cell under the mouse; e.RowIndex of -1 means a header, which is
        /// skipped.
        /// </summary>
        private void webSitePortListDisplay_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == webSitePortsDeleteColumn.Index && e.RowIndex >= 0)
            {
                webSitePortListDisplay.Rows[e.RowIndex].Cells[webSitePortsDeleteColumn.Index].Style.BackColor =
                        System.Drawing.SystemColors.ControlLight;
                webSitePortListDisplay.Rows[e.RowIndex].Cells[webSitePortsDeleteColumn.Index].Style.SelectionBackColor =
                        System.Drawing.SystemColors.ControlLight;
            }
        }

        private void webSitePortListDisplay_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == webSitePortsDeleteColumn.Index && e.RowIndex >= 0)
            {
                webSitePortListDisplay.Rows[e.RowIndex].Cells[webSitePortsDeleteColumn.Index].Style.BackColor =
                        System.Drawing.SystemColors.Window;
                webSitePortListDisplay.Rows[e.RowIndex].Cells[webSitePortsDeleteColumn.Index].Style.SelectionBackColor =
                        System.Drawing.SystemColors.Window;
            }
        }

        /// <summary>
        /// A row removed by the user through the grid gives its port back to the empty entry box,
        /// as the delete column does.
        /// </summary>
        private void webSitePortListDisplay_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
        {
            if (webSitePortEntry.Text == "")
                webSitePortEntry.Text = (string)((DataRowView)e.Row.DataBoundItem).Row["Port"];
        }

        /// <summary>
        /// Suppressing the key press keeps disallowed characters out of both port boxes.
        /// </summary>
        private void portEntry_KeyDown(object sender, KeyEventArgs e)
        {
            if (!AllowedPortFieldKey(e))
                e.SuppressKeyPress = true;
        }

        // This list of valid keys is used to be able to disable all others
        private bool AllowedPortFieldKey(KeyEventArgs e)
        {
            if ((e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9) ||
                    (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9) ||
                    (e.KeyCode == Keys.Left) ||
                    (e.KeyCode == Keys.Right) ||
                    (e.KeyCode == Keys.Back) ||
                    (e.KeyCode == Keys.Up) ||
                    (e.KeyCode == Keys.Down) ||
                    (e.KeyCode == Keys.Delete)
                )
                return true;
            return false;
        }
    }
}
