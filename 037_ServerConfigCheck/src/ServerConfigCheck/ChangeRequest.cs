using PrxCertificateLib;
using ProxyDbHelper;
using System;
using System.Linq;

namespace ServerConfigCheck
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DatabaseScripts {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DatabaseScripts() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ServerConfigCheck.DatabaseScripts", typeof(DatabaseScripts).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    }

    public class ChangeRequestWarning : Exception
    {
        public ChangeRequestWarning(string message) : base(message) { }
    }



    public static class ChangeRequestFinalizeRequirementsExtensions
    {
        public static ChangeRequestFinalizeRequirements ClearFlag(this ChangeRequestFinalizeRequirements value, ChangeRequestFinalizeRequirements flag)
        {
            return (ChangeRequestFinalizeRequirements)((int)value & ~(int)flag);
        }
    }

    public static class FinalizeRequirements
    {
        public static Tuple<ChangeRequestFinalizeRequirements, string>[] ChangeRequestFinalizeRequirementsDescription = new[]
        {
            Tuple.Create(ChangeRequestFinalizeRequirements.RestartAuthenticationMgr, "Restart Authentication Manager service"),
            Tuple.Create(ChangeRequestFinalizeRequirements.RestartWebConsole, "Restart Web Console service"),
            Tuple.Create(ChangeRequestFinalizeRequirements.RestartGatewayServer, "Restart Gateway Server service"),
            Tuple.Create(ChangeRequestFinalizeRequirements.RestartTerminalClientServer, "Restart Terminal Client service"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSCertificate, "Reload Gateway Settings (SSL Certificate)"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSProtocols, "Reload Gateway Settings (Protocols)"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSPeriodicTasks, "Reload Gateway Settings (Periodic Tasks)"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSSettings, "Reload Gateway Settings (General Settings)"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSAuthMgrDiscovery, "Reload Gateway Settings (Authentication discovery)"),
            Tuple.Create(ChangeRequestFinalizeRequirements.ReloadGWSLicenses, "Reload Gateway Settings (Licenses)")
        };

        public static string RequirementToDescription(ChangeRequestFinalizeRequirements req)
        {
            return ChangeRequestFinalizeRequirementsDescription.First(x => req.Equals(x.Item1)).Item2;
        }
    }

    public abstract class ChangeRequest
    {
        public bool enabled;

        public abstract void ExecuteChange();

        public abstract ChangeRequestFinalizeRequirements GetRequirements();

        public ChangeRequest()
        {
            enabled = true;
        }

        public virtual string TypeDescription { get { return "Unknown"; } }

        protected string ComponentCodeToDescription(string type) {
            // TYPE OF COMPONENT being installed: whether it's the GWSERVER, WEBCONSOLE, or AUTHMGR, or HOSTEDAPPS
            //    <Value of type>       (REQUIRED)
            //    0                     Gateway Server
            //    1                     Web Console
            //    2                     Authentication Manager
            //    3                     Web Applications

            if(type == "0")
                return "Gateway Server";
            if(type == "1")
                return "Web Console";
            if(type == "2")
                return "Authentication Manager";
            if(type == "3")
                return "Web Applications";
            return "Unknown"; 
        }
    }

    class ChangeRequest_EnsureSQLLoginWindowsAccount : ChangeRequest
    {
        string _serviceaccount;
        string _sqlinstance;
        string _databasename;

        public ChangeRequest_EnsureSQLLoginWindowsAccount(string name, PrxDbConnectionInfo connInfo)
        {
            _serviceaccount = name;
            _sqlinstance = connInfo.DbInstanceName;
            _databasename = connInfo.DbName;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription
        {
            get
            {
                return "Security";
            }
        }

        public override string ToString()
        {
            return string.Format("Ensure {0} has access to {1} {2}", _serviceaccount, _sqlinstance, _databasename);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_EnsureSQLLoginWindowsAccount account={0}, Instance={1}, Database={2}", _serviceaccount, _sqlinstance, _databasename);
            GlobalState.changemanager.EnsureSQLLoginWindowsAccount(_serviceaccount);
        }
    }

    class ChangeRequest_ClearPrxComponentTable : ChangeRequest
    {
        public ChangeRequest_ClearPrxComponentTable()
        {
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.RestartAllServices; }

        public override string TypeDescription
        {
            get
            {
                return "Database";
            }
        }

        public override string ToString()
        {
            return string.Format("Clear PrxComponent table");
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ClearPrxComponentTable");
            GlobalState.changemanager.ClearPrxComponentTable();
        }
    }

    class ChangeRequest_InsertPrxComponent : ChangeRequest
    {
        string _componentType;
        System.Guid _workstationID;
        string _machinename;
        string _serviceaccount;
        string _version;
        string _username;

        public ChangeRequest_InsertPrxComponent(string componentType, Guid workstationID, string machinename, string serviceaccount, string version, string username)
        {
            _componentType = componentType;
            _workstationID = workstationID;
            _machinename = machinename;
            _serviceaccount = serviceaccount;
            _version = version;
            _username = username;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements()
        {
            switch (int.Parse(_componentType))
            {
                case 0:
                    return ChangeRequestFinalizeRequirements.RestartGatewayServer;
                case 1:
                    return ChangeRequestFinalizeRequirements.RestartWebConsole;
                case 2:
                    return ChangeRequestFinalizeRequirements.RestartAuthenticationMgr;
                case 3:
                    return ChangeRequestFinalizeRequirements.RestartTerminalClientServer;
                default:
                    return ChangeRequestFinalizeRequirements.RestartAllServices;
            }
        }
            

        public override string TypeDescription
        {
            get
            {
                return "Database";
            }
        }

        public override string ToString()
        {
            return string.Format("{0} will be added to PrxComponent table", ComponentCodeToDescription(_componentType));
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_InsertPrxComponent: InsertPrxComponent({0}, {1}, {2})", _componentType, _workstationID, _machinename, _serviceaccount, _version, _username);
            GlobalState.changemanager.InsertPrxComponent(_componentType, _workstationID, _machinename, _serviceaccount, _version, _username);
        }
    }

    class ChangeRequest_UpdatePrxGatewayTable : ChangeRequest
    {
        string machinename;
        Guid wksID;

        public ChangeRequest_UpdatePrxGatewayTable(Guid _wksID, string _machinename)
        {
            machinename = _machinename;
            wksID = _wksID;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription
        {
            get
            {
                return "Database";
            }
        }

        public override string ToString()
        {
            return string.Format("Gateway Server is running on {0} (ID={1})", machinename, wksID.ToString().ToUpper());
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePrxGatewayTable: UpdatePrxGateway({0}, {1})", wksID, machinename);
            GlobalState.changemanager.ClearActiveTables();
            GlobalState.changemanager.ResetPrxGatewayTable(wksID);
        }
    }

    class ChangeRequest_UpdateServerID : ChangeRequest
    {
        string machinename;
        Guid serverID;

        public ChangeRequest_UpdateServerID(string _machinename)
        {
            machinename = _machinename;
            serverID = System.Guid.NewGuid();
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription { get { return "Database"; } }

        public override string ToString()
        {
            return string.Format("Update virtual ServerID on {0} (ID={1})", machinename, serverID.ToString().ToUpper());
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdateServerID: UpdatePrxGateway({0}, {1})", serverID, machinename);
            GlobalState.changemanager.UpdateConfigurationSetting("ServerID", serverID.ToString().ToUpper());
        }
    }

    class ChangeRequest_UpdatePrxComponentMachineName : ChangeRequest
    {
        string component;
        Guid wksID;
        string machinename;

        public ChangeRequest_UpdatePrxComponentMachineName(string _component, Guid _wksID, string _machinename)
        {
            component = _component;
            wksID = _wksID;
            machinename = _machinename;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription { get { return "Database"; } }

        public override string ToString()
        {
            return string.Format("{0} machine name will be set to '{1}'", ComponentCodeToDescription(component), machinename);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePrxComponentMachineName: UpdatePrxComponent({0}, {1}, {2})", component, wksID, machinename);
            GlobalState.changemanager.UpdatePrxComponent(component, wksID, machinename, null);
        }
    }
    class ChangeRequest_UpdatePrxComponentServiceAccount : ChangeRequest
    {
        string component;
        Guid wksID;
        string serviceaccount;

        public ChangeRequest_UpdatePrxComponentServiceAccount(string _component, Guid _wksID, string _serviceaccount)
        {
            component = _component;
            wksID = _wksID;
            serviceaccount = _serviceaccount;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription
        {
            get
            {
                return "Database";
            }
        }

        public override string ToString()
        {
            return string.Format("{0} service account name will be set to '{1}'", ComponentCodeToDescription(component), serviceaccount);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePrxComponentServiceAccount: UpdatePrxComponent({0}, {1}, {2})", component, wksID, serviceaccount);
            GlobalState.changemanager.UpdatePrxComponent(component, wksID, null, serviceaccount);
        }
    }

    class ChangeRequest_UpdatePrxComponentProperties : ChangeRequest
    {
        string component;
        Guid wksID;
        string fqdn;
        string serviceaccount;
        string version;
        string username;

        public ChangeRequest_UpdatePrxComponentProperties(string _component, Guid _wksID, string _fqdn, string _serviceaccount, string _version, string _username)
        {
            component = _component;
            wksID = _wksID;
            fqdn = _fqdn;
            serviceaccount = _serviceaccount;
            version = _version;
            username = _username;
        }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string TypeDescription
        {
            get
            {
                return "Database";
            }
        }

        public override string ToString()
        {
            return string.Format("{0} service account ='{1}' on {2} (ID={3})", ComponentCodeToDescription(component), serviceaccount, fqdn, wksID.ToString().ToUpper());
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePrxComponentProperties: UpdatePrxComponent({0}, {1}, {2}, {3})", component, wksID, fqdn, serviceaccount);
            GlobalState.changemanager.UpdatePrxComponent(component, wksID, fqdn, serviceaccount, version, username, true);
        }
    }

    class ChangeRequest_UpdatePIMSetting : ChangeRequest
    {
        string name;
        string value;

        public ChangeRequest_UpdatePIMSetting(string _name, string _value)
        {
            name = _name;
            value = _value;
        }

        public override string TypeDescription { get { return "Database"; } }

        public override ChangeRequestFinalizeRequirements GetRequirements() 
        { 
            return ChangeRequestFinalizeRequirements.RestartAuthenticationMgr | 
                ChangeRequestFinalizeRequirements.RestartWebConsole | 
                ChangeRequestFinalizeRequirements.ReloadGWSAuthMgrDiscovery; 
        }

        public override string ToString()
        {
            return string.Format("Setting '{0}' will be set to '{1}'", name, value);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdatePIMSetting: UpdatePIMSetting({0}, {1})", name, value);
            GlobalState.changemanager.UpdatePIMSetting(name, value);
        }
    }

    class ChangeRequest_UpdateGatewaySetting : ChangeRequest
    {
        private string name;
        private string value;

        public ChangeRequest_UpdateGatewaySetting(string _name, string _value)
        {
            name = _name;
            value = _value;

            if (_name.Equals("LocalNetworkAddresses", StringComparison.OrdinalIgnoreCase) ||
                _name.Equals("LocalNetworkAddressExceptions", StringComparison.OrdinalIgnoreCase) ||
                _name.Equals("TrustedDeviceList", StringComparison.OrdinalIgnoreCase))
                throw new Exception(String.Format("Developer error: use ChangeRequest_UpdateNetworkSetting for setting {0}", _name));
        }
        protected ChangeRequest_UpdateGatewaySetting(string _name, string _value, bool bNetworkSetting)
        {
            name = _name;
            value = _value;
        }

        public override string TypeDescription { get { return "Database"; } }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.ReloadGWSSettings; }

        public override string ToString()
        {
            return string.Format("Gateway setting '{0}' will be set to '{1}'", name, value);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_UpdateGatewaySetting: UpdateGatewaySetting({0}, {1})", name, value);
            GlobalState.changemanager.UpdateGatewaySetting(name, value);
        }
    }

    class ChangeRequest_UpdateNetworkSetting : ChangeRequest_UpdateGatewaySetting
    {
        public ChangeRequest_UpdateNetworkSetting(string _name, string _value) : base(_name, _value, true) {}

        public override ChangeRequestFinalizeRequirements GetRequirements() { 
            return ChangeRequestFinalizeRequirements.RestartAuthenticationMgr | ChangeRequestFinalizeRequirements.RestartWebConsole | ChangeRequestFinalizeRequirements.ReloadGWSSettings; 
        }
    }

    class ChangeRequest_ChangeIISBinding : ChangeRequest
    {
        string op;
        string port;
        string certThumbprint;

        public ChangeRequest_ChangeIISBinding(string _op, string _port, CertificateInfo _cert = null)
        {
            op = _op;
            port = _port;
            if (_cert != null)
                certThumbprint = _cert.Thumbprint;

            if (op != "Add" && op != "Remove")
                throw new Exception("ChangeRequest_ChangeIISBinding supports operations 'Add' and 'Remove' only");
        }

        public override string TypeDescription { get {  return "IIS Binding"; } }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.None; }

        public override string ToString()
        {
            return string.Format("{0} binding on IIS port {1}", op, port);
        }

        public override void ExecuteChange()
        {
            if (this.op == "Add")
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: AddWebSiteBinding({0}, {1}, {2})", GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
                GlobalState.changemanager.AddWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port, certThumbprint);
            }
            else if (this.op == "Remove")
            {
                Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeIISBinding: RemoveWebSiteBinding({0}, {1})", GlobalState._proposedConfiguration.actualWebSite, port);
                GlobalState.changemanager.RemoveWebSiteBinding(GlobalState._proposedConfiguration.actualWebSite, port);
            }
        }
    }

    class ChangeRequest_ChangeGWSBinding : ChangeRequest
    {
        string port;

        public ChangeRequest_ChangeGWSBinding(string _port)
        {
            port = _port;
        }

        public override string TypeDescription { get { return "GWS SSL Port"; } }

        public override ChangeRequestFinalizeRequirements GetRequirements() { return ChangeRequestFinalizeRequirements.ReloadGWSProtocols; }

        public override string ToString()
        {
            return string.Format("Gateway Server SSL listening port is {0}", port == "0" ? "< disabled >"  : port);
        }

        public override void ExecuteChange()
        {
            Proxy.Log.LogManager.PrxLog.WriteInfo("ChangeRequest_ChangeGWSBinding: UpdateGwsPortBinding({0}, {1})", "SSL", port);
            GlobalState.changemanager.UpdateGwsPortBinding("SSL", port);
        }
    }
}
