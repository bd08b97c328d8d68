using System;
using System.Threading.Tasks;
using ProxyDbHelper;

namespace ProxyInstallerWizardUI
{
    /// <summary>
    /// Popup that lists the SQL Server instances on this machine and the network; the one chosen
    /// becomes the administrator connection's server.
    /// </summary>
    public class SQLServerPickerPresenter
    {
        private IPickerView view;
        private IGWSystemInstallationModel model;

        public event EventHandler RequestClose;

        public SQLServerPickerPresenter(IPickerView View, INotificationView NotificationView, IGWSystemInstallationModel Model)
        {
            PageName = "Select SQL Server";
            view = View;
            model = Model;
            view.RequestSelectionComplete += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(view.SelectedItem))
                    model.SqlAdmin.SqlServerAndInstance = view.SelectedItem;
                RequestClose?.Invoke(this, EventArgs.Empty);
            };
            view.RequestCancel += (sender, e) => RequestClose?.Invoke(this, EventArgs.Empty);
            view.StartupMessage = "Searching for SQL Server instances...";
            view.UIBusy = true;
            Task.Run(() =>
            {
                try
                {
                    view.ItemList = Util.FindAvailableSQLServers(false);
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
