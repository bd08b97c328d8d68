using System;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// What the code-built views share: running a member on the control's own thread (presenters
    /// set and read views from worker tasks) and a two-column table of labelled rows.
    /// </summary>
    internal static class ViewLayout
    {
        internal static void OnUIThread(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        internal static T OnUIThread<T>(this Control control, Func<T> function)
        {
            return control.InvokeRequired ? (T)control.Invoke(function) : function();
        }

        internal static TableLayoutPanel Table(Control owner)
        {
            TableLayoutPanel table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoScroll = true, Padding = new Padding(10) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            owner.Controls.Add(table);
            return table;
        }

        /// <summary>
        /// Adds a row: the label (none when null) and the control, which spans both columns when
        /// there is no label.
        /// </summary>
        internal static T Row<T>(this TableLayoutPanel table, string label, T control) where T : Control
        {
            if (label != null)
                table.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left });
            if (!(control is Label))
                control.Width = Math.Max(control.Width, 300);
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            table.Controls.Add(control);
            if (label == null)
                table.SetColumnSpan(control, 2);
            return control;
        }

        internal static Label Text(string text)
        {
            return new Label { Text = text, AutoSize = true, MaximumSize = new System.Drawing.Size(760, 0) };
        }
    }
}
