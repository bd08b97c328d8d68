using System;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
  /// <summary>
  /// The database page: server and instance, database, login, and the buttons that browse for a
  /// server or a database.
  /// </summary>
  public interface IDatabaseParamsView : IWizardPageView
  {
    event EventHandler RequestDatabaseServerBrowse;
    event EventHandler RequestDatabaseBrowse;

    string SQLServerAndInstance { get; set; }
    string SQLDatabase { get; set; }
    string Username { get; set; }
    string Password { get; set; }
    SqlAuthenticationType AuthenticationType { get; set; }

    /// <summary>
    /// When set, the server and database cannot be changed.
    /// </summary>
    bool DisallowDbChange { set; }
  }
}
