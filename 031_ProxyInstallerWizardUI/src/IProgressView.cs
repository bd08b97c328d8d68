namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// Interface for the progress view.
  /// </summary>
  public interface IProgressView : IWizardPageView
  {
    #region Properties

    /// <summary>
    /// Sets the main progress bar task title.
    /// </summary>
    string MajorTask { set; }

    /// <summary>
    /// Sets the message associated with the main progress bar task.
    /// </summary>
    string MajorTaskMessage { set; }

    /// <summary>
    /// Sets the percentage of total progress indicated by the main progress bar.
    /// </summary>
    int MajorTaskPercentage { set; }

    /// <summary>
    /// Sets the sub-task progress bar task title.
    /// </summary>
    string MinorTask { set; }

    /// <summary>
    /// Sets the message associated with the sub-task progress bar.
    /// </summary>
    string MinorTaskMessage { set; }

    /// <summary>
    /// Sets the percentage of sub-task progress indicated by the sub-task progress bar.
    /// </summary>
    int MinorTaskPercentage { set; }

    /// <summary>
    /// Sets whether or not the progress bars should indicate indeterminate progress.
    /// </summary>
    bool ProgressIsIndeterminate { set; }

    #endregion
  }
}
