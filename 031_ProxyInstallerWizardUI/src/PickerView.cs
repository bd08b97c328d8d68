using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Popup that offers a list to pick one entry from.
    /// </summary>
    public class PickerView : Form, IPickerView, IWizardPopupView
    {
        private readonly Label message = new Label { Dock = DockStyle.Top, Height = 40 };
        private readonly ListBox items = new ListBox { Dock = DockStyle.Fill };
        private readonly Button ok = new Button { Text = "OK", Width = 90 };
        private readonly Button cancel = new Button { Text = "Cancel", Width = 90 };

        public event EventHandler RequestSelectionComplete;
        public event EventHandler RequestCancel;

        public PickerView()
        {
            ClientSize = new Size(420, 360);
            StartPosition = FormStartPosition.CenterParent;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(items);
            Controls.Add(message);
            Controls.Add(buttons);
            ok.Click += (sender, e) => RequestSelectionComplete?.Invoke(this, EventArgs.Empty);
            items.DoubleClick += (sender, e) => RequestSelectionComplete?.Invoke(this, EventArgs.Empty);
            cancel.Click += (sender, e) => RequestCancel?.Invoke(this, EventArgs.Empty);
            AcceptButton = ok;
        }

        public object NativeUIObject => this;

        public List<string> ItemList
        {
            set
            {
                this.OnUIThread(() =>
                {
                    items.Items.Clear();
                    items.Items.AddRange(value.ToArray());
                    message.Text = value.Count == 0 ? "None found." : "Select one:";
                });
            }
        }

        public string SelectedItem => this.OnUIThread(() => items.SelectedItem as string);

        public bool UIBusy
        {
            set { this.OnUIThread(() => { items.Enabled = ok.Enabled = !value; UseWaitCursor = value; }); }
        }

        public string StartupMessage { set { this.OnUIThread(() => message.Text = value); } }

        public void ShowErrorMessage(string Message)
        {
            this.OnUIThread(() => { message.ForeColor = Color.Firebrick; message.Text = Message; });
        }
    }
}
