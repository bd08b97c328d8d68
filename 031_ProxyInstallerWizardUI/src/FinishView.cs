using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    public class FinishView : WizardViewBaseUserControl, IFinishView
    {
        private readonly Label message;
        private FinishMessageType finishMessage;
        private InstallationModeEnum installationMode;

        public FinishView()
        {
            message = ViewLayout.Table(this).Row(null, ViewLayout.Text(""));
        }

        public FinishMessageType FinishMessage { set { finishMessage = value; UpdateUI(); } }
        public InstallationModeEnum InstallationMode { set { installationMode = value; UpdateUI(); } }

        /// <summary>
        /// The message as the user reads it.
        /// </summary>
        public string Message => message.Text;

        private void UpdateUI()
        {
            string text = installationMode == InstallationModeEnum.Remove ? "The components were removed."
                : installationMode == InstallationModeEnum.Layout ? "The bundle's content was laid out." : "The installation completed successfully.";
            if (finishMessage == FinishMessageType.CompleteRebootRequired)
                text += " Restart the computer to finish.";
            else if (finishMessage == FinishMessageType.ResumeRebootRequired)
                text += " The computer must restart; the installation goes on after the restart.";
            this.OnUIThread(() => message.Text = text + "\n\nClick Close to exit.");
        }
    }
}
