/*
 * Lets the user edit three comma-separated address lists held in the shared GlobalState proposed
 * configuration: local network ranges, exceptions to those ranges, and trusted devices. On load,
 * each string is split into a single-column list view, taken from the proposed configuration or,
 * when that value is null, from the current configuration. On Next, each list view is joined back
 * into a comma string and stored in the proposed configuration before the following page loads.
 * Add and edit go through a modal input dialog whose text must pass ValidateNetworkAddressInput.
 * The "common" buttons merge a fixed entry set into the ranges or devices list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace ServerConfigCheck.Pages
{
    /// <summary>
    /// Wizard page driven by its parent, which calls OnWizardPageLoad first and then one of the
    /// Back, Next or Cancel handlers.
    /// </summary>
    public class NetworkInformationPage : UserControl, IWizardPageInterface
    {
        /// <summary>
        /// Set only in OnWizardPageLoad, so every navigation handler depends on that call having
        /// run first.
        /// </summary>
        protected IWizardPageParentInterface _parent;

        private System.ComponentModel.IContainer components;

        private Label lblTitle;
        private GroupBox grpRanges;
        private ListView lstRanges;
        private ColumnHeader colRanges;
        private Button btnAddRange;
        private Button btnEditRange;
        private Button btnRemoveRange;
        private Button btnAddCommonRanges;

        private GroupBox grpExceptions;
        private ListView lstExceptions;
        private ColumnHeader colExceptions;
        private Button btnAddException;
        private Button btnEditException;
        private Button btnRemoveException;

        private GroupBox grpDevices;
        private ListView lstDevices;
        private ColumnHeader colDevices;
        private Button btnAddDevice;
        private Button btnEditDevice;
        private Button btnRemoveDevice;
        private Button btnAddCommonDevices;

        /// <summary>
        /// Fixed entries merged by AddCommonEntries into either the ranges list or the devices
        /// list. They use the same three forms the validator accepts: IPv4 with a bracketed mask, a
        /// plain address, and IPv6 with a prefix length.
        /// </summary>
        private static readonly string[] CommonRanges = new string[]
        {
            "10.0.0.0[255.0.0.0]",
            "192.168.0.0[255.255.0.0]",
            "172.16.0.0[255.240.0.0]",
            "127.0.0.1",
            "FE80::/10",
            "FEC0::/10",
            "::1"
        };

        public NetworkInformationPage()
        {
            // Only builds and wires the controls; list contents are not read from GlobalState
            // until OnWizardPageLoad.
            InitializeComponent();
        }

        //-----------------------------------------------------------------------------------------------------------------

        public void OnWizardPageLoad( IWizardPageParentInterface parent )
        {
            _parent = parent;

            _parent.ConfigureBackButton( true, null );
            _parent.ConfigureNextButton( true, null );
            _parent.ConfigureCancelButton( true, null );

            // The ?? falls back only on null. An empty string saved by an earlier Next is kept, so
            // a list the user emptied stays empty when the page is revisited.
            PopulateList( lstRanges, GlobalState._proposedConfiguration.localNetworkAddresses ?? GlobalState._currentConfiguration.localNetworkAddresses );
            PopulateList( lstExceptions, GlobalState._proposedConfiguration.localNetworkAddressExceptions ?? GlobalState._currentConfiguration.localNetworkAddressExceptions );
            PopulateList( lstDevices, GlobalState._proposedConfiguration.trustedDeviceList ?? GlobalState._currentConfiguration.trustedDeviceList );
        }

        //-----------------------------------------------------------------------------------------------------------------

        public void OnWizardPageBackButton()
        {
            // Nothing is written to the proposed configuration here; edits made on this page are
            // stored only when leaving with Next.
            _parent.LoadWizardPage( new GatewayServerAccessPage() );
        }

        //-----------------------------------------------------------------------------------------------------------------

        public void OnWizardPageNextButton()
        {
            // An empty list view yields "" rather than null, which later stops OnWizardPageLoad
            // from falling back to the current configuration.
            string ranges = UnparseList( lstRanges );
            string exceptions = UnparseList( lstExceptions );
            string devices = UnparseList( lstDevices );

            GlobalState._proposedConfiguration.localNetworkAddresses = ranges;
            GlobalState._proposedConfiguration.localNetworkAddressExceptions = exceptions;
            GlobalState._proposedConfiguration.trustedDeviceList = devices;

            // The three values are stored before the next page is loaded, so that page already
            // sees them in GlobalState.
            _parent.LoadWizardPage( new GatewayDirectoriesPage() );
        }

        //-----------------------------------------------------------------------------------------------------------------

        public void OnWizardPageCancelButton()
        {
            _parent.CancelMainWizardSequence();
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstRanges_SelectedIndexChanged( object sender, EventArgs e )
        {
            // The list views are single-select, so the count is either 0 or 1, and both buttons
            // follow it together.
            bool has = lstRanges.SelectedItems.Count > 0;

            btnEditRange.Enabled = has;
            btnRemoveRange.Enabled = has;
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstRanges_DoubleClick( object sender, EventArgs e )
        {
            EditSelected( lstRanges, "Edit Local Address Range" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnAddRange_Click( object sender, EventArgs e )
        {
            // The dialog returns null on Cancel, on invalid text, or on empty text, so any
            // non-null value is already validated and trimmed.
            string value = ShowInputDialog(
                "Enter address range (e.g. 10.0.0.0[255.0.0.0] or 192.168.1.0/24):",
                "Add Local Address Range",
                "" );
            
            if( value == null )
                return;

            // Prevent exact duplicates.
            if( lstRanges.Items.Cast<ListViewItem>().Any( i => i.Text == value ) )
                return;

            // The duplicate check above uses ordinal ==, so entries differing only in letter case,
            // such as "fe80::/10" and "FE80::/10", can both be added here.
            lstRanges.Items.Add( value );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnEditRange_Click( object sender, EventArgs e )
        {
            EditSelected( lstRanges, "Edit Local Address Range" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnRemoveRange_Click( object sender, EventArgs e )
        {
            // With single selection, SelectedItems[0] is the only selected row.
            if( lstRanges.SelectedItems.Count > 0 )
                lstRanges.Items.Remove( lstRanges.SelectedItems[ 0 ] );
        }
        
        //-----------------------------------------------------------------------------------------------------------------

        private void btnAddCommonRanges_Click( object sender, EventArgs e )
        {
            AddCommonEntries( lstRanges );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstExceptions_SelectedIndexChanged( object sender, EventArgs e )
        {
            bool has = lstExceptions.SelectedItems.Count > 0;

            btnEditException.Enabled = has;
            btnRemoveException.Enabled = has;
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstExceptions_DoubleClick( object sender, EventArgs e )
        {
            EditSelected( lstExceptions, "Edit Local Address Range Exception" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnAddException_Click( object sender, EventArgs e )
        {
            string value = ShowInputDialog(
                "Enter address range (e.g. 10.0.0.0[255.0.0.0] or 192.168.1.0/24):",
                "Add Local Address Range Exception",
                "" );

            if( value == null )
                return;

            // Same case-sensitive duplicate check as the ranges list; it is not shared with the
            // other two lists.
            if( lstExceptions.Items.Cast<ListViewItem>().Any( i => i.Text == value ) )
                return;

            lstExceptions.Items.Add( value );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnEditException_Click( object sender, EventArgs e )
        {
            EditSelected( lstExceptions, "Edit Local Address Range Exception" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnRemoveException_Click( object sender, EventArgs e )
        {
            if( lstExceptions.SelectedItems.Count > 0 )
                lstExceptions.Items.Remove( lstExceptions.SelectedItems[ 0 ] );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstDevices_SelectedIndexChanged( object sender, EventArgs e )
        {
            bool has = lstDevices.SelectedItems.Count > 0;

            btnEditDevice.Enabled = has;
            btnRemoveDevice.Enabled = has;
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void lstDevices_DoubleClick( object sender, EventArgs e )
        {
            EditSelected( lstDevices, "Edit Trusted Device" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnAddDevice_Click( object sender, EventArgs e )
        {
            string value = ShowInputDialog(
                "Enter device address or range:",
                "Add Trusted Device",
                "" );

            if( value == null )
                return;

            // Uses the same check as the other lists, so a device entry may also appear in the
            // ranges list.
            if( lstDevices.Items.Cast<ListViewItem>().Any( i => i.Text == value ) )
                return;

            lstDevices.Items.Add( value );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnEditDevice_Click( object sender, EventArgs e )
        {
            EditSelected( lstDevices, "Edit Trusted Device" );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnRemoveDevice_Click( object sender, EventArgs e )
        {
            if( lstDevices.SelectedItems.Count > 0 )
                lstDevices.Items.Remove( lstDevices.SelectedItems[ 0 ] );
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void btnAddCommonDevices_Click( object sender, EventArgs e )
        {
            AddCommonEntries( lstDevices );
        }

        //-----------------------------------------------------------------------------------------------------------------

        // Breaks a comma separated value list into separate items in the list view
        private void PopulateList( ListView lv, string csv )
        {
            // Clearing first keeps repeated page loads from appending a second copy of the
            // entries.
            lv.Items.Clear();

            if( string.IsNullOrEmpty( csv ) )
                return;

            foreach( string part in csv.Split( new char[] { ',' } ) )
            {
                string t = part.Trim();

                if( t.Length > 0 )
                    lv.Items.Add( t );
            }
        }

        //-----------------------------------------------------------------------------------------------------------------

        // Builds a comma separated value list from the values in a list view
        private string UnparseList( ListView lv )
        {
            // The reverse of PopulateList: items are joined in display order with no spaces, and
            // an empty list gives "".
            return string.Join( ",", lv.Items.Cast<ListViewItem>().Select( i => i.Text ) );
        }

        //-----------------------------------------------------------------------------------------------------------------

        // Perform the actual editing work on an item from a list view
        private void EditSelected( ListView lv, string title )
        {
            // Guards against double-clicks on empty space and against edit clicks when nothing is
            // selected.
            if( lv.SelectedItems.Count == 0 )
                return;

            ListViewItem selectedItem = lv.SelectedItems[0];
            string selectedValue = selectedItem.Text;

            // All three lists use this same prompt, with only the title changing, and the current
            // text is offered as the default.
            string value = ShowInputDialog(
                "Enter address range (e.g. 10.0.0.0[255.0.0.0] or 192.168.1.0/24):",
                title,
                selectedValue );

            // On Cancel or invalid input the item keeps its old text. Unlike the add handlers, no
            // duplicate check is made here.
            if( value == null )
                return;

            selectedItem.Text = value;
        }

        //-----------------------------------------------------------------------------------------------------------------

        private void AddCommonEntries( ListView lv )
        {
            // The set starts with the items already shown and ignores case, so an existing
            // "fe80::/10" blocks the common "FE80::/10".
            HashSet<string> existing = new HashSet<string>( lv.Items.Cast<ListViewItem>().Select( i => i.Text ), StringComparer.OrdinalIgnoreCase );

            foreach( string candidate in CommonRanges )
            {
                if( !existing.Contains( candidate ) )
                {
                    lv.Items.Add( candidate );
                    // Also recording each added candidate in the set keeps a repeated entry in
                    // CommonRanges from being added twice.
                    existing.Add( candidate );
                }
            }
        }

        //-----------------------------------------------------------------------------------------------------------------

        // Simple input dialog with validation
        private string ShowInputDialog(string prompt, string title, string defaultValue)
        {
            // Builds a small modal form in code on each call, with a prompt label, one text box,
            // and OK and Cancel buttons.
            Form dialog = new Form();

            dialog.Text = title;
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterParent;
            dialog.MinimizeBox = false;
            dialog.MaximizeBox = false;
            dialog.ClientSize = new Size(420, 110);

            Label lbl = new Label();
            lbl.Text = prompt;
            lbl.Location = new Point( 10, 12 );
            lbl.Size = new Size( 400, 32 );
            lbl.AutoSize = false;

            TextBox txt = new TextBox();
            txt.Text = defaultValue;
            txt.Location = new Point( 10, 48 );
            txt.Size = new Size( 400, 22 );

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point( 255, 76 );
            ok.Size = new Size( 75, 26 );

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point( 338, 76 );
            cancel.Size = new Size( 75, 26 );

            dialog.Controls.AddRange( new Control[] { lbl, txt, ok, cancel } );
            // AcceptButton and CancelButton let Enter act as OK and Esc as Cancel; each button's
            // DialogResult closes the form with that result.
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;

            if( dialog.ShowDialog() == DialogResult.OK )
            {
                // Validation runs on the trimmed text. Empty text fails every check in
                // ValidateNetworkAddressInput, so it leads to the message below rather than a
                // silent return.
                if( ValidateNetworkAddressInput( txt.Text.Trim() ) )
                {
                    string result = txt.Text.Trim();
                    return result.Length > 0 ? result : null;
                }

                // After the message the method returns null and does not reopen the dialog, so the
                // user must start the add or edit again.
                MessageBox.Show("Please enter a valid address range in the form of an IPv4 address, an IPv6 address, an IPv4 address with mask, or an IPv6 address with bitcount.", "Invalid Entry");
            }

            return null;
        }

        //-----------------------------------------------------------------------------------------------------------------

        protected bool ValidateNetworkAddressInput( string value )
        {
            // Validate as IPv6 address
            bool retVal = IsValidIPV6Address( value );

            // The forms are tried in order: plain IPv6, plain IPv4, IPv4 with a bracketed mask,
            // then IPv6 with a bit count. The first match returns true.
            if( !retVal )
            {
                // Validate as IPv4 address
                retVal = IsValidIPV4Address( value );

                if( !retVal )
                {
                    // Validate as IPv4 address with mask
                    int leftBracketIndex = value.IndexOf( '[' );
                    // IndexOf finds the first '[' and the first ']'. Any text after the first ']'
                    // is ignored by the mask check.
                    int rightBracketIndex = value.IndexOf( ']' );

                    if( leftBracketIndex > 0 && rightBracketIndex > leftBracketIndex )
                    {
                        string IPv4Address = value.Substring( 0, leftBracketIndex );
                        string subnetMask = value.Substring( leftBracketIndex + 1, ( rightBracketIndex - leftBracketIndex - 1 ) );

                        // The mask only has to pass the same IPv4 check as an address, so its bits
                        // are not checked for being contiguous, and a mask starting with 0 is
                        // rejected.
                        if( IsValidIPV4Address( IPv4Address ) && IsValidIPV4Address( subnetMask ) )
                        {
                            return true;
                        }
                    }

                    // Validate as IPv6 with bit count    
                    string[] addressSegments = value.Split( new char[]{'/'} );

                    // Only exactly one '/' qualifies. "FE80::/10" splits into "FE80::" and "10"; a
                    // value with two slashes falls through to the final return false.
                    if( addressSegments.Length == 2 )
                    {
                        // The part before the slash must be an IPv6 address, so an IPv4 address
                        // with /24 returns false here.
                        if( !IsValidIPV6Address( addressSegments[ 0 ] ) )
                        {
                            return false;
                        }

                        int bitCount = -1;

                        // The bit count must parse as an integer from 10 to 128 inclusive, so
                        // "FE80::/10" passes and "FE80::/8" does not.
                        if( Int32.TryParse( addressSegments[ 1 ], out bitCount ) && bitCount >= 10 && bitCount <= 128 )
                        {
                            return true;
                        }
                    }                
                }
            }

            // Validated as IPv6 address or IPv4 address, or none of the above
            return retVal;
        }

        //-----------------------------------------------------------------------------------------------------------------

        public bool IsValidIPV4Address( string ipAddress )
        {
            // A dot is required, which rules out plain numbers such as "167772160" that
            // IPAddress.TryParse would otherwise accept as IPv4.
            if( ipAddress.IndexOf( '.' ) == -1 )
            {
                return false;
            }

            if( ipAddress.IndexOf( '.' ) != -1 )
            {
                // Exactly three dots rules out shortened forms such as "10.1", which TryParse
                // would expand to a full address.
                if( ipAddress.Count( c => c == '.' ) != 3 )
                {
                    return false;
                }
            }

            // 0 not allowed as first character (e.g. subnet masks can start with 0)
            if( ipAddress.StartsWith( "0" ) )
            {
                return false;
            }

            // Exclude hexadecimal values
            if( ipAddress.IndexOf( "0x" ) != -1 )
            {
                return false;
            }

            IPAddress address;

            // TryParse also accepts IPv6 text, so the AddressFamily test limits the result to
            // IPv4.
            if( IPAddress.TryParse( ipAddress, out address ) && address.AddressFamily == AddressFamily.InterNetwork )
            {
                return true;
            }

            return false;
        }

        //-----------------------------------------------------------------------------------------------------------------        

        public bool IsValidIPV6Address( string ipAddress )
        {
            // A colon is required for IPv6, and '%' is refused, so scoped addresses such as
            // "fe80::1%3" are rejected even though TryParse accepts them.
            if( ipAddress.IndexOf( ":" ) == -1 || ipAddress.IndexOf( "%" ) != -1 )
            {
                return false;
            }

            try
            {
                IPAddress address;

                // The AddressFamily test keeps out any colon-free IPv4 result, so only
                // InterNetworkV6 addresses count.
                if( IPAddress.TryParse( ipAddress, out address ) && address.AddressFamily == AddressFamily.InterNetworkV6 )
                {
                    return true;
                }

                return false;
            }
            catch( Exception )
            {
                return false;
            }
        }

        //-----------------------------------------------------------------------------------------------------------------

        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal. components is never assigned in InitializeComponent, so
            // this branch only runs if it is set elsewhere.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three stacked group boxes, each holding a details-view list view with one
        /// column and its side buttons. Edit and Remove start disabled until a selection exists,
        /// and each list's SelectedIndexChanged and DoubleClick events, plus every button Click,
        /// are wired to the handlers above. Only the ranges and devices groups get a "common"
        /// button.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblTitle = new Label();
            this.grpRanges = new GroupBox();
            this.lstRanges = new ListView();
            this.colRanges = new ColumnHeader();
            this.btnAddRange = new Button();
            this.btnEditRange = new Button();
            this.btnRemoveRange = new Button();
            this.btnAddCommonRanges = new Button();
            this.grpExceptions = new GroupBox();
            this.lstExceptions = new ListView();
            this.colExceptions = new ColumnHeader();
            this.btnAddException = new Button();
            this.btnEditException = new Button();
            this.btnRemoveException = new Button();
            this.grpDevices = new GroupBox();
            this.lstDevices = new ListView();
            this.colDevices = new ColumnHeader();
            this.btnAddDevice = new Button();
            this.btnEditDevice = new Button();
            this.btnRemoveDevice = new Button();
            this.btnAddCommonDevices = new Button();
            this.grpRanges.SuspendLayout();
            this.grpExceptions.SuspendLayout();
            this.grpDevices.SuspendLayout();
            this.SuspendLayout();

            // lblTitle
            this.lblTitle.AutoSize = true;
            this.lblTitle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.lblTitle.Location = new Point( 22, 15 );
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new Size( 138, 20 );
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Network Information";
            // 
            // grpRanges
            // 
            this.grpRanges.Controls.Add( this.lstRanges );
            this.grpRanges.Controls.Add( this.btnAddRange );
            this.grpRanges.Controls.Add( this.btnEditRange );
            this.grpRanges.Controls.Add( this.btnRemoveRange );
            this.grpRanges.Controls.Add( this.btnAddCommonRanges );
            this.grpRanges.Location = new Point( 12, 44 );
            this.grpRanges.Name = "grpRanges";
            this.grpRanges.Padding = new Padding( 4, 5, 4, 5 );
            this.grpRanges.Size = new Size( 786, 185 );
            this.grpRanges.TabIndex = 1;
            this.grpRanges.TabStop = false;
            this.grpRanges.Text = "\"Local Network\" Address Ranges";
            // 
            // lstRanges
            // 
            this.lstRanges.Columns.AddRange( new ColumnHeader[] { this.colRanges } );
            this.lstRanges.FullRowSelect = true;
            this.lstRanges.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lstRanges.HideSelection = false;
            this.lstRanges.Location = new Point( 8, 24 );
            this.lstRanges.MultiSelect = false;
            this.lstRanges.Name = "lstRanges";
            this.lstRanges.Size = new Size( 560, 150 );
            this.lstRanges.TabIndex = 0;
            this.lstRanges.UseCompatibleStateImageBehavior = false;
            this.lstRanges.View = System.Windows.Forms.View.Details;
            this.lstRanges.SelectedIndexChanged += new EventHandler( this.lstRanges_SelectedIndexChanged );
            this.lstRanges.DoubleClick += new EventHandler( this.lstRanges_DoubleClick );
            // 
            // colRanges
            // 
            this.colRanges.Text = "Address Range";
            this.colRanges.Width = 540;
            // 
            // btnAddRange
            // 
            this.btnAddRange.Location = new Point( 578, 24 );
            this.btnAddRange.Name = "btnAddRange";
            this.btnAddRange.Size = new Size( 200, 30 );
            this.btnAddRange.TabIndex = 1;
            this.btnAddRange.Text = "Add Range...";
            this.btnAddRange.UseVisualStyleBackColor = true;
            this.btnAddRange.Click += new EventHandler( this.btnAddRange_Click );
            // 
            // btnEditRange
            // 
            this.btnEditRange.Enabled = false;
            this.btnEditRange.Location = new Point( 578, 60 );
            this.btnEditRange.Name = "btnEditRange";
            this.btnEditRange.Size = new Size( 200, 30 );
            this.btnEditRange.TabIndex = 2;
            this.btnEditRange.Text = "Edit Range...";
            this.btnEditRange.UseVisualStyleBackColor = true;
            this.btnEditRange.Click += new EventHandler( this.btnEditRange_Click );
            // 
            // btnRemoveRange
            // 
            this.btnRemoveRange.Enabled = false;
            this.btnRemoveRange.Location = new Point( 578, 96 );
            this.btnRemoveRange.Name = "btnRemoveRange";
            this.btnRemoveRange.Size = new Size( 200, 30 );
            this.btnRemoveRange.TabIndex = 3;
            this.btnRemoveRange.Text = "Remove Range";
            this.btnRemoveRange.UseVisualStyleBackColor = true;
            this.btnRemoveRange.Click += new EventHandler( this.btnRemoveRange_Click );
            // 
            // btnAddCommonRanges
            // 
            this.btnAddCommonRanges.Location = new Point( 578, 144 );
            this.btnAddCommonRanges.Name = "btnAddCommonRanges";
            this.btnAddCommonRanges.Size = new Size( 200, 30 );
            this.btnAddCommonRanges.TabIndex = 4;
            this.btnAddCommonRanges.Text = "Add Common Ranges";
            this.btnAddCommonRanges.UseVisualStyleBackColor = true;
            this.btnAddCommonRanges.Click += new EventHandler( this.btnAddCommonRanges_Click );
            // 
            // grpExceptions
            // 
            this.grpExceptions.Controls.Add( this.lstExceptions );
            this.grpExceptions.Controls.Add( this.btnAddException );
            this.grpExceptions.Controls.Add( this.btnEditException );
            this.grpExceptions.Controls.Add( this.btnRemoveException );
            this.grpExceptions.Location = new Point( 12, 239 );
            this.grpExceptions.Name = "grpExceptions";
            this.grpExceptions.Padding = new Padding( 4, 5, 4, 5 );
            this.grpExceptions.Size = new Size( 786, 155 );
            this.grpExceptions.TabIndex = 2;
            this.grpExceptions.TabStop = false;
            this.grpExceptions.Text = "\"Local Network\" Address Range Exceptions";
            // 
            // lstExceptions
            // 
            this.lstExceptions.Columns.AddRange( new ColumnHeader[] { this.colExceptions } );
            this.lstExceptions.FullRowSelect = true;
            this.lstExceptions.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lstExceptions.HideSelection = false;
            this.lstExceptions.Location = new Point( 8, 24 );
            this.lstExceptions.MultiSelect = false;
            this.lstExceptions.Name = "lstExceptions";
            this.lstExceptions.Size = new Size( 560, 120 );
            this.lstExceptions.TabIndex = 0;
            this.lstExceptions.UseCompatibleStateImageBehavior = false;
            this.lstExceptions.View = View.Details;
            this.lstExceptions.SelectedIndexChanged += new EventHandler( this.lstExceptions_SelectedIndexChanged );
            this.lstExceptions.DoubleClick += new EventHandler( this.lstExceptions_DoubleClick );
            // 
            // colExceptions
            // 
            this.colExceptions.Text = "Address Range";
            this.colExceptions.Width = 540;
            // 
            // btnAddException
            // 
            this.btnAddException.Location = new Point( 578, 24 );
            this.btnAddException.Name = "btnAddException";
            this.btnAddException.Size = new Size( 200, 30 );
            this.btnAddException.TabIndex = 1;
            this.btnAddException.Text = "Add Range...";
            this.btnAddException.UseVisualStyleBackColor = true;
            this.btnAddException.Click += new EventHandler( this.btnAddException_Click );
            // 
            // btnEditException
            // 
            this.btnEditException.Enabled = false;
            this.btnEditException.Location = new Point( 578, 60 );
            this.btnEditException.Name = "btnEditException";
            this.btnEditException.Size = new Size( 200, 30 );
            this.btnEditException.TabIndex = 2;
            this.btnEditException.Text = "Edit Range...";
            this.btnEditException.UseVisualStyleBackColor = true;
            this.btnEditException.Click += new EventHandler( this.btnEditException_Click );
            // 
            // btnRemoveException
            // 
            this.btnRemoveException.Enabled = false;
            this.btnRemoveException.Location = new Point( 578, 96 );
            this.btnRemoveException.Name = "btnRemoveException";
            this.btnRemoveException.Size = new Size( 200, 30 );
            this.btnRemoveException.TabIndex = 3;
            this.btnRemoveException.Text = "Remove Range";
            this.btnRemoveException.UseVisualStyleBackColor = true;
            this.btnRemoveException.Click += new EventHandler( this.btnRemoveException_Click );
            // 
            // grpDevices
            // 
            this.grpDevices.Controls.Add( this.lstDevices );
            this.grpDevices.Controls.Add( this.btnAddDevice );
            this.grpDevices.Controls.Add( this.btnEditDevice );
            this.grpDevices.Controls.Add( this.btnRemoveDevice );
            this.grpDevices.Controls.Add( this.btnAddCommonDevices );
            this.grpDevices.Location = new Point( 12, 404 );
            this.grpDevices.Name = "grpDevices";
            this.grpDevices.Padding = new Padding( 4, 5, 4, 5 );
            this.grpDevices.Size = new Size( 786, 185 );
            this.grpDevices.TabIndex = 3;
            this.grpDevices.TabStop = false;
            this.grpDevices.Text = "Trusted Device List";
            // 
            // lstDevices
            // 
            this.lstDevices.Columns.AddRange( new ColumnHeader[] { this.colDevices } );
            this.lstDevices.FullRowSelect = true;
            this.lstDevices.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.lstDevices.HideSelection = false;
            this.lstDevices.Location = new Point( 8, 24 );
            this.lstDevices.MultiSelect = false;
            this.lstDevices.Name = "lstDevices";
            this.lstDevices.Size = new Size( 560, 150 );
            this.lstDevices.TabIndex = 0;
            this.lstDevices.UseCompatibleStateImageBehavior = false;
            this.lstDevices.View = View.Details;
            this.lstDevices.SelectedIndexChanged += new EventHandler( this.lstDevices_SelectedIndexChanged );
            this.lstDevices.DoubleClick += new EventHandler( this.lstDevices_DoubleClick );
            // 
            // colDevices
            // 
            this.colDevices.Text = "Address Range";
            this.colDevices.Width = 540;
            // 
            // btnAddDevice
            // 
            this.btnAddDevice.Location = new Point( 578, 24 );
            this.btnAddDevice.Name = "btnAddDevice";
            this.btnAddDevice.Size = new Size( 200, 30 );
            this.btnAddDevice.TabIndex = 1;
            this.btnAddDevice.Text = "Add Device...";
            this.btnAddDevice.UseVisualStyleBackColor = true;
            this.btnAddDevice.Click += new EventHandler( this.btnAddDevice_Click );
            // 
            // btnEditDevice
            // 
            this.btnEditDevice.Enabled = false;
            this.btnEditDevice.Location = new Point( 578, 60 );
            this.btnEditDevice.Name = "btnEditDevice";
            this.btnEditDevice.Size = new Size( 200, 30 );
            this.btnEditDevice.TabIndex = 2;
            this.btnEditDevice.Text = "Edit Device...";
            this.btnEditDevice.UseVisualStyleBackColor = true;
            this.btnEditDevice.Click += new EventHandler( this.btnEditDevice_Click );
            // 
            // btnRemoveDevice
            // 
            this.btnRemoveDevice.Enabled = false;
            this.btnRemoveDevice.Location = new Point( 578, 96 );
            this.btnRemoveDevice.Name = "btnRemoveDevice";
            this.btnRemoveDevice.Size = new Size( 200, 30 );
            this.btnRemoveDevice.TabIndex = 3;
            this.btnRemoveDevice.Text = "Remove Device";
            this.btnRemoveDevice.UseVisualStyleBackColor = true;
            this.btnRemoveDevice.Click += new EventHandler( this.btnRemoveDevice_Click );
            // 
            // btnAddCommonDevices
            // 
            this.btnAddCommonDevices.Location = new Point( 578, 144 );
            this.btnAddCommonDevices.Name = "btnAddCommonDevices";
            this.btnAddCommonDevices.Size = new Size( 200, 30 );
            this.btnAddCommonDevices.TabIndex = 4;
            this.btnAddCommonDevices.Text = "Add Common Devices";
            this.btnAddCommonDevices.UseVisualStyleBackColor = true;
            this.btnAddCommonDevices.Click += new EventHandler( this.btnAddCommonDevices_Click );
            // 
            // NetworkInformationPage
            // 
            this.AutoScaleDimensions = new SizeF( 9F, 20F );
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add( this.grpDevices );
            this.Controls.Add( this.grpExceptions );
            this.Controls.Add( this.grpRanges );
            this.Controls.Add( this.lblTitle );
            this.Margin = new Padding( 4, 5, 4, 5 );
            this.Name = "NetworkInformationPage";
            this.Size = new Size( 810, 600 );
            this.grpRanges.ResumeLayout( false );
            this.grpExceptions.ResumeLayout( false );
            this.grpDevices.ResumeLayout( false );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
    }
}
