namespace ProxyInstallerWizardUI
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Interface for the active directory object picker view.
  /// </summary>
  public interface IPickerView
  {
    /// <summary>
    /// Event fired when the named items are selected.
    /// </summary>
    event EventHandler RequestSelectionComplete;

    /// <summary>
    /// Event fired when the user cancels out of the picker.
    /// </summary>
    event EventHandler RequestCancel;

    #region Properties

    /// <summary>
    /// Sets the list of items to show in the user interface.
    /// </summary>
    List<string> ItemList { set; }

    /// <summary>
    /// Gets the one selected item.
    /// </summary>
    string SelectedItem { get; }

    /// <summary>
    /// Sets whether the UI is busy working.
    /// </summary>
    bool UIBusy { set; }

    /// <summary>
    /// Sets the message to show at startup.
    /// </summary>
    string StartupMessage { set; }

    /// <summary>
    /// Displays the specified error message to the user.
    /// </summary>
    void ShowErrorMessage(string Message);

    #endregion
  }
}
