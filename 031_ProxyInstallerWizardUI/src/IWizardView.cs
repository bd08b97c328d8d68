using System;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the core wizard view.
  /// </summary>
  public interface IWizardView : IView
  {
    /// <summary>
    /// Event fired when the user advances forward to the next wizard page.
    /// </summary>
    event EventHandler RequestNext;

    /// <summary>
    /// Event fired when the user moves back to the previous wizard page.
    /// </summary>
    event EventHandler RequestBack;

    /// <summary>
    /// Event fired when the user cancels the wizard.
    /// </summary>
    event EventHandler RequestCancel;

    /// <summary>
    /// Sets whether the next button is enabled (and can accept input).
    /// </summary>
    bool NextEnabled { set; }

    /// <summary>
    /// Sets whether the back button is enabled (and can accept input).
    /// </summary>
    bool BackEnabled { set; }

    /// <summary>
    /// Sets a value indicating whether the cancel button should be treated as a "close" button.
    /// </summary>
    bool CancelIsClose { set; }

    /// <summary>
    /// Sets the type of the "next" button.
    /// </summary>
    NextButtonLabels NextButtonType { set; }

    /// <summary>
    /// Switches the wizard UI to show a new wizard page.
    /// </summary>
    void ShowWizardPage(string PageName, string PageDescription, IWizardPageView WizardPage);

    /// <summary>
    /// Shows the given popup UI to the user.
    /// </summary>
    void ShowPopup(IWizardPopupView PopupView);
  }
}
