/*
 * A small fixed dialog that shows a message while work runs, with an optional Cancel button.
 * DisplayView shows the Cancel button only if RequestCancel already has a subscriber. A click on
 * it is passed on as a RequestCancel event, so subscribers must attach before DisplayView is
 * called.
 */
#region " Imports "

using System;
using System.Windows.Forms;


#endregion " Imports "

#region " Namespace "

namespace ProxyInstallerWizardUI
{
    #region [ Class ]

    public partial class BusyForm : Form
    {

        #region " Events "

        /// <summary>
        /// Raised when the user clicks Cancel; whether anything is subscribed when DisplayView is
        /// called also decides whether the button is shown.
        /// </summary>
        public event EventHandler RequestCancel;

        #endregion " Events "

        #region " Constructors "
	
        /// <summary>
        /// Class constructor function.
        /// </summary>
        public BusyForm()
        {
            InitializeComponent();
        }

        #endregion " Constructors "

        #region " Properties "

        /// <summary>
        /// Write-only; setting it replaces the label text straight away.
        /// </summary>
        public string Message
        {
            set { messageDisplay.Text = value; }
        }
        
        #endregion " Properties "

        #region " Public Functions "

        public void DisplayView()
        {
            // Button visibility is set only here, so a handler added after DisplayView does not
            // make the button appear.
            if (null != this.RequestCancel)
            {
                cancelButton.Visible = true;
            }
            else
            {
                cancelButton.Visible = false;
            }
            // Show is non-modal, so the caller carries on while the form is displayed.
            this.Show();
        }

        #endregion " Public Functions "

        #region " Private Functions "

        private void NotifyRequestCancel()
        {
            // Copying the delegate to a local first means a handler removed by another thread
            // between the check and the call cannot cause a null call.
            EventHandler Handler = this.RequestCancel;

            if (Handler != null)
            {
                Handler(this, new EventArgs());
            }
        }
       
        #endregion " Private Functions "

        #region " Event Handlers "

        private void cancelButton_Click(object sender, EventArgs e)
        {
            NotifyRequestCancel();
        }


        #endregion " Event Handlers "

    }

    #endregion [ Class ]

}
#endregion " Namespace "
