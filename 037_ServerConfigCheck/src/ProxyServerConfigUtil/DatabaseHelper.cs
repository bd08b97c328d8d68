/*
 * Wraps one FarmDbInfo object, built in the constructor, and turns its calls into model objects
 * and simple update methods for the farm database. Readers copy settings, components, gateway
 * protocols and the gateway certificate into the ModelClasses types, and most wrap each optional
 * lookup in its own try so that an absent value stays null. Writers pass numeric strings through
 * int.Parse before storing, so non-numeric input throws before the database call. The gateway
 * certificate read also looks the stored thumbprint up through CertificateUtils. Every method uses
 * the same FarmDbInfo, and Close hands that object its Close call.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Security.Principal;
using static Proxy.Log.LogManager;
using ProxyHelperManaged;
using PrxCertificateLib;
using ProxyDbHelper;

namespace ProxyServerConfigUtil
{
    public class DatabaseHelper
    {
        /// <summary>
        /// The single database accessor used by every method; it is set in the constructor and
        /// never replaced.
        /// </summary>
        private FarmDbInfo _farmDbInfo;

        /// <summary>
        /// The connection info and FarmDbInfo are built eagerly, so any exception from creating
        /// them is thrown by the constructor rather than by a later read.
        /// </summary>
        public DatabaseHelper()
        {
            var connInfo = new PrxDbConnectionInfo(true);
            _farmDbInfo = new FarmDbInfo(connInfo);
        }

        public void Close()
        {
            if (_farmDbInfo != null)
            {
                _farmDbInfo.Close();
            }
        }

        public List<PrxComponent> ReadComponents()
        {
            return _farmDbInfo.GetComponentTable(-1);
        }

        /// <summary>
        /// IdentityManagerRoot is read outside any try, so a failure there reaches the caller. The
        /// two web console roots are optional and stay null when their lookup throws.
        /// </summary>
        public PIMSettingsModel ReadPIMSettingUrls()
        {
            PIMSettingsModel _PIMSettingsModel = new PIMSettingsModel();
            _PIMSettingsModel.IdentityManagerRoot = _farmDbInfo.GetPIMSetting("IdentityManagerRoot");
            try
            {
                _PIMSettingsModel.WebConsoleRootInternal = _farmDbInfo.GetPIMSetting("WebConsoleRootInternal");
            }
            catch (Exception) { }
            try
            {
                _PIMSettingsModel.WebConsoleRootExternal = _farmDbInfo.GetPIMSetting("WebConsoleRootExternal");
            }
            catch (Exception) { }

            PrxLog.WriteInfo("ReadPIMSettingUrls WebConsoleRootInternal = {0}", _PIMSettingsModel.WebConsoleRootInternal);
            PrxLog.WriteInfo("ReadPIMSettingUrls WebConsoleRootExternal = {0}", _PIMSettingsModel.WebConsoleRootExternal);

            return _PIMSettingsModel;
        }

        /// <summary>
        /// Copies each (protocol, enabled, port) tuple into a GatewayProtocol in the order
        /// returned. The access mode and restriction fields keep their defaults of 0 and null
        /// because this query does not supply them.
        /// </summary>
        public List<GatewayProtocol> ReadAllGatewayProtocols()
        {
            List<GatewayProtocol> retVal = new List<GatewayProtocol>();
            List<(string protocol, bool enabled, ushort port)> dbValues = _farmDbInfo.GetAllGatewayProtocolSettings();
            foreach ((string protocol, bool enabled, ushort port) dbValue in dbValues)
            {
                string protocol = dbValue.protocol;
                bool enabled = dbValue.enabled;
                ushort port = dbValue.port;

                retVal.Add(new GatewayProtocol()
                {
                    Name = protocol,
                    Enabled = enabled,
                    Port = port,
                });
            }

            return retVal;
        }

        /// <summary>
        /// Reads one protocol's full row through out parameters, including access modes and
        /// restrictions. Name is not filled in, so the result identifies the protocol only through
        /// the argument the caller passed.
        /// </summary>
        public GatewayProtocol ReadGatewayProtocol(string protocol)
        {
            _farmDbInfo.GetGatewayProtocolSetting(protocol, out bool _Enabled, out ushort _Port, out int _serverAccessMode, out int _serverAccessModeHost, out string _serverRestrictions, out string _serverRestrictionsHost);
            GatewayProtocol _GatewayProtocol = new GatewayProtocol();
            _GatewayProtocol.Enabled = _Enabled;
            _GatewayProtocol.Port = _Port;
            _GatewayProtocol.ServerAccessMode = _serverAccessMode;
            _GatewayProtocol.ServerAccessModeHost = _serverAccessModeHost;
            _GatewayProtocol.ServerRestrictions = _serverRestrictions;
            _GatewayProtocol.ServerRestrictionsHost = _serverRestrictionsHost;

            return _GatewayProtocol;
        }

        /// <summary>
        /// Returns null only when the database read throws. Otherwise the stored thumbprint is
        /// looked up with the given FQDN. If that lookup yields nothing, a CertificateInfo holding
        /// just the thumbprint is returned, so callers can still see which certificate the database
        /// selects.
        /// </summary>
        public CertificateInfo ReadGatewayCertificate(string fqdn)
        {
            string _CertificateID;
            string _Thumbprint;
            DateTime _NotBefore;
            DateTime _ExpirationDate;
            string _EncodingType;
            string _CommonName;
            try
            {
                _farmDbInfo.GetGatewayCertificate(out _CertificateID, out _Thumbprint, out _NotBefore, out _ExpirationDate, out _EncodingType, out _CommonName);
            }
            catch (Exception e)
            {
                PrxLog.WriteError("ReadGatewayCertificate error:");
                PrxLog.WriteException(e);
                return null;
            }

            // A fresh CertificateUtils is created here instead of going through CertificateHelper;
            // both end in the same GetCertificateInfo call.
            CertificateUtils _certUtils = new CertificateUtils();
            CertificateInfo cert = _certUtils.GetCertificateInfo(_Thumbprint, fqdn);
            if (cert == null)
            {
                cert = new CertificateInfo()
                {
                    Thumbprint = _Thumbprint
                };
            }

            return cert;
        }

        /// <summary>
        /// Removes every component row of every type, unlike UpdatePrxComponent, which deletes rows
        /// of only one type.
        /// </summary>
        public void ClearPrxComponentTable()
        {
            _farmDbInfo.ExecuteNonQueryWithTimeout(0, "DELETE FROM PrxComponent");
        }

        /// <summary>
        /// Cleanup is delegated to the PrxCleanupActiveData stored procedure, so what it removes is
        /// defined in the database.
        /// </summary>
        public void ClearActiveTables()
        {
            _farmDbInfo.ExecuteNonQueryWithTimeout(0, "EXEC PrxCleanupActiveData;");
        }

        /// <summary>
        /// Deletes all gateway rows and then inserts one row for workstationId, so once both
        /// statements succeed the table holds exactly that gateway. Guid.ToString produces the
        /// hyphenated 32-digit form, which is placed inside quotes.
        /// </summary>
        public void ResetPrxGatewayTable(Guid workstationId)
        {
            _farmDbInfo.ExecuteNonQueryWithTimeout(0, "DELETE FROM PrxGateway");
            _farmDbInfo.ExecuteNonQueryWithTimeout(0, $"INSERT INTO PrxGateway (GatewayId) VALUES ('{workstationId.ToString()}')");
        }

        /// <summary>
        /// Adds a row without checking for an existing one. componentType must be a decimal integer
        /// string, or int.Parse throws before anything is written. InstalledDate is local time and
        /// PIMAPIKey is left null.
        /// </summary>
        public void InsertPrxComponent(string componentType, Guid workstationID, String machinename, String serviceaccount, String version, string username)
        {
            PrxComponent _PrxComponent = new PrxComponent();
            _PrxComponent.ComponentType = int.Parse(componentType);
            _PrxComponent.WorkstationId = workstationID;
            _PrxComponent.PIMAPIKey = null;
            _PrxComponent.ServerName = machinename;
            _PrxComponent.RunAs = serviceaccount;
            _PrxComponent.Version = version;
            _PrxComponent.InstalledDate = DateTime.Now;
            _PrxComponent.InstalledBy = username;

            _farmDbInfo.SetComponentTable(_PrxComponent);
        }

        /// <summary>
        /// Leaves this workstation as the only row of the given component type. Each existing row
        /// of that type is updated if its WorkstationId matches and deleted otherwise. On a match,
        /// only non-null machinename and serviceaccount overwrite stored values, and version and
        /// username are kept. Example: rows for workstations A and B, called with B, delete A and
        /// update B in place. With no match, every row of that type is deleted and a new row is
        /// inserted from all the arguments.
        /// </summary>
        public void UpdatePrxComponent(string componentType, Guid workstationID, String machinename, String serviceaccount, String version, string username, Boolean bReplaceExistingRow)
        {
            List<PrxComponent> _PrxComponentList = _farmDbInfo.GetComponentTable(int.Parse(componentType));
            bool bFoundExisting = false;
            foreach (PrxComponent _PrxComponent in _PrxComponentList)
            {
                if (_PrxComponent.WorkstationId == workstationID)
                {
                    // A null argument keeps the stored value instead of clearing it.
                    if (machinename != null)
                    {
                        _PrxComponent.ServerName = machinename;
                    }
                    if (serviceaccount != null)
                    {
                        _PrxComponent.RunAs = serviceaccount;
                    }

                    _farmDbInfo.SetComponentTable(_PrxComponent);
                    bFoundExisting = true;
                }
                else
                {
                    _farmDbInfo.DeleteComponent(_PrxComponent.WorkstationId, _PrxComponent.ComponentType);
                }
            }

            if (!bFoundExisting)
            {
                PrxComponent _PrxComponent = new PrxComponent();
                _PrxComponent.ComponentType = int.Parse(componentType);
                _PrxComponent.WorkstationId = workstationID;
                _PrxComponent.PIMAPIKey = null;
                _PrxComponent.ServerName = machinename;
                _PrxComponent.RunAs = serviceaccount;
                _PrxComponent.Version = version;
                _PrxComponent.InstalledDate = DateTime.Now;
                _PrxComponent.InstalledBy = username;

                _farmDbInfo.SetComponentTable(_PrxComponent);
            }
        }

        public void UpdatePIMSetting(string name, string value)
        {
            _farmDbInfo.SetPIMSetting(name, value);
        }

        /// <summary>
        /// Reads each setting in its own try, so a missing or failing name leaves only that field
        /// at its default (null, or false for AuditLogToTextFile) and the rest are still filled.
        /// </summary>
        public GatewaySettingsModel ReadGatewaySettings()
        {
            GatewaySettingsModel _GatewaySettingsModel = new GatewaySettingsModel();

            try
            {
                _GatewaySettingsModel.GatewayProtocolInternal = _farmDbInfo.GetGatewaySetting("GatewayProtocolInternal");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.GatewaySpecifierInternal = _farmDbInfo.GetGatewaySetting("GatewaySpecifierInternal");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.GatewayProtocolExternal = _farmDbInfo.GetGatewaySetting("GatewayProtocolExternal");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.GatewaySpecifierExternal = _farmDbInfo.GetGatewaySetting("GatewaySpecifierExternal");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.TrustedDeviceList = _farmDbInfo.GetGatewaySetting("TrustedDeviceList");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.LocalNetworkAddresses = _farmDbInfo.GetGatewaySetting("LocalNetworkAddresses");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.LocalNetworkAddressExceptions = _farmDbInfo.GetGatewaySetting("LocalNetworkAddressExceptions");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.RecordingDirectory = _farmDbInfo.GetGatewaySetting("recordingDirectory");
            }
            catch (Exception) { }
            try
            {
                _GatewaySettingsModel.AuditOutputFileName = _farmDbInfo.GetGatewaySetting("auditOutputFileName");
            }
            catch (Exception) { }
            try
            {
                // Only the exact string "1" turns this on; "true", "01" or a failed read all give
                // false.
                _GatewaySettingsModel.AuditLogToTextFile = (_farmDbInfo.GetGatewaySetting("auditLogToTextFile") == "1");
            }
            catch (Exception) { }

            PrxLog.WriteInfo("ReadGatewaySettings GatewayProtocolInternal = {0}", _GatewaySettingsModel.GatewayProtocolInternal);
            PrxLog.WriteInfo("ReadGatewaySettings GatewaySpecifierInternal = {0}", _GatewaySettingsModel.GatewaySpecifierInternal);
            PrxLog.WriteInfo("ReadGatewaySettings GatewayProtocolExternal = {0}", _GatewaySettingsModel.GatewayProtocolExternal);
            PrxLog.WriteInfo("ReadGatewaySettings GatewaySpecifierExternal = {0}", _GatewaySettingsModel.GatewaySpecifierExternal);
            PrxLog.WriteInfo("ReadGatewaySettings TrustedDeviceList = {0}", _GatewaySettingsModel.TrustedDeviceList);
            PrxLog.WriteInfo("ReadGatewaySettings LocalNetworkAddresses = {0}", _GatewaySettingsModel.LocalNetworkAddresses);
            PrxLog.WriteInfo("ReadGatewaySettings LocalNetworkAddressExceptions = {0}", _GatewaySettingsModel.LocalNetworkAddressExceptions);
            PrxLog.WriteInfo("ReadGatewaySettings RecordingDirectory = {0}", _GatewaySettingsModel.RecordingDirectory);
            PrxLog.WriteInfo("ReadGatewaySettings AuditOutputFileName = {0}", _GatewaySettingsModel.AuditOutputFileName);

            return _GatewaySettingsModel;
        }

        public void UpdateGatewaySetting(string name, string value )
        {
            _farmDbInfo.SetGatewaySetting(name, value);
        }

        /// <summary>
        /// Goes through SetConfigItem, which is separate from the SetGatewaySetting and
        /// SetPIMSetting calls used by the neighbouring update methods.
        /// </summary>
        public void UpdateConfigurationSetting(string name, string value)
        {
            _farmDbInfo.SetConfigItem(name, value);
        }

        /// <summary>
        /// The port string is parsed as an int and widened to long. Non-numeric text, or a value
        /// outside the int range, throws FormatException or OverflowException before the write;
        /// "443" stores 443.
        /// </summary>
        public void UpdateGwsPortBinding(string protocol, string port)
        {
            _farmDbInfo.SetGatewayProtocolPort(protocol, (long)int.Parse(port));
        }

        /// <summary>
        /// The hex thumbprint is turned into bytes by the same converter the IIS bindings use. The
        /// encoding type enum is stored as its integer value alongside the raw data, common name
        /// and validity dates.
        /// </summary>
        public void UpdateGwsCertificateSelection(CertificateInfo certificate)
        {
            byte[] _thumbPrintBytes = IISConfigHelper.ThumbprintStringToByteArray(certificate.Thumbprint);

            _farmDbInfo.SetGatewayCertificate(certificate.RawData, (int)certificate.EncodingType, certificate.CommonName, _thumbPrintBytes, certificate.NotBefore, certificate.ExpirationDate);
        }

        /// <summary>
        /// Licenses are one comma-separated gateway setting, read outside any try. Null, empty or
        /// whitespace gives an empty list. Otherwise empty entries are dropped but entries are not
        /// trimmed, so "A,,B" gives [A, B] and "A, B" gives [A, " B"].
        /// </summary>
        public List<string> ReadLicenseKeys()
        {
            var licensesString = _farmDbInfo.GetGatewaySetting("Licenses");

            if (string.IsNullOrWhiteSpace(licensesString))
            {
                return new List<string>();
            }

            return new List<string>(licensesString.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Inverse of ReadLicenseKeys: an empty list writes an empty string, which reads back as an
        /// empty list, and a key containing a comma is split into two on the next read.
        /// </summary>
        public void WriteLicenseKeys(List<string> keys)
        {
            _farmDbInfo.SetGatewaySetting("Licenses", String.Join(",", keys));
        }
    }
}
