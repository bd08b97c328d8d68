using System;
using System.Windows.Forms;

namespace ProxyInstallerWizardUI
{
  public interface INotificationView
  {
    /// <summary>
    /// Allows us to extract the main windows handle to pass to low level API's
    /// </summary>
    IntPtr WindowHandle { get; }

    /// <summary>
    /// Sets which button Enter presses for the current page.
    /// </summary>
    void SetAcceptButton(Button acceptButton);

    void ShowError(System.Exception Exc);
    void ShowError(string ErrorMessage, params object[] Args);
    /// <summary>
    /// Returns the button the user pressed, as an int.
    /// </summary>
    int ShowError(MessageBoxButtons MBButtons, MessageBoxIcon MBIcon, string ErrorMessage, params object[] Args);

    void ShowBusyMessage(string MessageFmt, params object[] Args);
    /// <summary>
    /// Overload with a cancel callback, invoked if the user cancels while busy.
    /// </summary>
    void ShowBusyMessage(Action CancelHandler, string MessageFmt, params object[] Args);
    void HideBusyMessage();

    /// <summary>
    /// Blocks until the user answers.
    /// </summary>
    DialogResult UserPrompt(string Message, string Caption, MessageBoxButtons MBButtons, MessageBoxIcon MBIcon);
  }
}
