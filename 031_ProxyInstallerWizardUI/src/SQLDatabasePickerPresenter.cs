using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Popup that lists the databases of the administrator connection's server; the one chosen
    /// becomes its database.
    /// </summary>
    public class SQLDatabasePickerPresenter
    {
        private IPickerView view;
        private IGWSystemInstallationModel model;

        public event EventHandler RequestClose;

        public SQLDatabasePickerPresenter(IPickerView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Select Database";
            view = View;
            model = Model;
            view.RequestSelectionComplete += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(view.SelectedItem))
                    model.SqlAdmin.SqlDatabaseName = view.SelectedItem;
                RequestClose?.Invoke(this, EventArgs.Empty);
            };
            view.RequestCancel += (sender, e) => RequestClose?.Invoke(this, EventArgs.Empty);
            view.StartupMessage = string.Format("Reading the databases of {0}...", model.SqlAdmin.SqlServerAndInstance);
            view.UIBusy = true;
            SqlConnectionParameters server = model.SqlAdmin;
            Task.Run(() =>
            {
                try
                {
                    List<string> databases = new List<string>();
                    PrxDbConnectionInfo master = new PrxDbConnectionInfo(server.SqlServerAndInstance, "master", server.authType, server.authUsername, server.authPassword);
                    using (SqlConnection connection = new SqlConnection(master.ConnectionString))
                    {
                        connection.Open();
                        using (SqlDataReader reader = new SqlCommand("SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name", connection).ExecuteReader())
                        {
                            while (reader.Read())
                                databases.Add(reader.GetString(0));
                        }
                    }
                    view.ItemList = databases;
                }
                catch (Exception ex)
                {
                    view.ShowErrorMessage(ex.Message);
                }
                view.UIBusy = false;
            });
        }

        public string PageName { get; }
    }
}
