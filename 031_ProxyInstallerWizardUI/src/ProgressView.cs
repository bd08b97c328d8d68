using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Progress of detection, execution and layout: the overall task with its bar, the current
    /// step with its bar.
    /// </summary>
    public class ProgressView : WizardViewBaseUserControl, IProgressView
    {
        private readonly Label majorTask, majorTaskMessage, minorTask, minorTaskMessage;
        private readonly ProgressBar majorProgress, minorProgress;

        public ProgressView()
        {
            TableLayoutPanel table = ViewLayout.Table(this);
            majorTask = table.Row(null, ViewLayout.Text(""));
            majorTaskMessage = table.Row(null, ViewLayout.Text(""));
            majorProgress = table.Row(null, new ProgressBar());
            minorTask = table.Row(null, ViewLayout.Text(""));
            minorTaskMessage = table.Row(null, ViewLayout.Text(""));
            minorProgress = table.Row(null, new ProgressBar());
        }

        public string MajorTask { set { this.OnUIThread(() => majorTask.Text = value); } }
        public string MajorTaskMessage { set { this.OnUIThread(() => majorTaskMessage.Text = value); } }
        public int MajorTaskPercentage { set { this.OnUIThread(() => majorProgress.Value = System.Math.Max(0, System.Math.Min(100, value))); } }
        public string MinorTask { set { this.OnUIThread(() => minorTask.Text = value); } }
        public string MinorTaskMessage { set { this.OnUIThread(() => minorTaskMessage.Text = value); } }
        public int MinorTaskPercentage { set { this.OnUIThread(() => minorProgress.Value = System.Math.Max(0, System.Math.Min(100, value))); } }

        public bool ProgressIsIndeterminate
        {
            set { this.OnUIThread(() => majorProgress.Style = minorProgress.Style = value ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous); }
        }
    }
}
