using System;
using System.Collections.Generic;
using Proxy.Mono.Common.Host;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Utility.PrxCom;
using Proxy.Mono.Utility.PrxConfig;

namespace Proxy.Mono.Host.PhSettings
{
    /// <summary>
    /// The host's status as reported to gateways: a record whose fields are numbered by StatusID.
    /// Each change of a field raises StatusChanged with its StatusID, after the lock is released.
    /// </summary>
    public class Status
    {
        public delegate void OnStatusChanged(int ID);

        private static Status instance;
        private static readonly object instanceLock = new object();

        private PrxCriticalSection m_crit = new PrxCriticalSection();
        private readonly Record record = new Record();

        public event OnStatusChanged StatusChanged;

        public static Status Instance
        {
            get
            {
                lock (instanceLock)
                    return instance ?? (instance = new Status());
            }
        }

        /// <summary>
        /// A copy of the status record.
        /// </summary>
        public Record Record
        {
            get
            {
                var copy = new Record();
                using (new SimpleLock(ref m_crit))
                    copy.SetRecordData(record.Data);
                return copy;
            }
        }

        /// <summary>
        /// Fills the fields that describe this machine and product, and sets the host attended.
        /// </summary>
        public void Init(DbDirectory directory)
        {
            var platform = Proxy.Mono.Utility.PrxPlatformInfo.Global.Handler;
            Set(StatusID.DID_CMN_IHT2_WORKSTATIONID, WorkstationConfig.Instance.WorkstationId.ToString("B"));
            Set(StatusID.DID_CMN_IHT2_VERSION, Proxy.Mono.Utility.PrxConfig.Global.Version.ToString());
            Set(StatusID.DID_CMN_IHT4_HOSTVERSION, Proxy.Mono.Utility.PrxConfig.Global.Version.ToString());
            Set(StatusID.DID_CMN_IHT2_MACHINE, platform.MachineName);
            Set(StatusID.DID_CMN_IHT2_PLATFORM, platform.PlatformName);
            Set(StatusID.DID_CMN_IHT3_MACADDRESSES, platform.MACAddresses);
            Set(StatusID.DID_CMN_IHT5_SESSIONID, platform.SessionId.ToString());
            Set(StatusID.DID_CMN_IHT2_HOSTCAPS, License.Instance.CheckCapability('C').ToString());
            State = HostState.ATTENDED;
        }

        public string Get(StatusID id)
        {
            string value;
            using (new SimpleLock(ref m_crit))
                return record.GetField((uint)id, out value) ? value : "";
        }

        public void Set(StatusID id, string value)
        {
            using (SimpleLock l = new SimpleLock(ref m_crit))
            {
                string old;
                if (record.GetField((uint)id, out old) && old == (value ?? ""))
                    return;
                record.AddField((uint)id, value);
                l.Unlock();
                StatusChanged?.Invoke((int)id);
            }
        }

        public void InitTransientHostRecordingGUID()
        {
            Set(StatusID.DID_CMN_IHT5_TRANSIENTHOSTRECORDINGID, Guid.NewGuid().ToString("B"));
        }

        public HostState State
        {
            get { int v; return int.TryParse(Get(StatusID.DID_CMN_IHT_RUNSTATE), out v) ? (HostState)v : HostState.BLANK; }
            set { Set(StatusID.DID_CMN_IHT_RUNSTATE, ((int)value).ToString()); }
        }

        public HostTransience Transience
        {
            get { int v; return int.TryParse(Get(StatusID.DID_CMN_IHT5_TRANSIENCE), out v) ? (HostTransience)v : HostTransience.IA_PERSISTENT; }
            set { Set(StatusID.DID_CMN_IHT5_TRANSIENCE, ((int)value).ToString()); }
        }

        public string User
        {
            get { return Get(StatusID.DID_CMN_IHT2_USER); }
            set { Set(StatusID.DID_CMN_IHT2_USER, value); }
        }

        public string ConnectName
        {
            get { return Get(StatusID.DID_CMN_IHT_CONNECTNAME); }
            set { Set(StatusID.DID_CMN_IHT_CONNECTNAME, value); }
        }

        public string ConnectProtocol
        {
            get { return Get(StatusID.DID_CMN_IHT_CONNECTPROTOCOL); }
            set { Set(StatusID.DID_CMN_IHT_CONNECTPROTOCOL, value); }
        }

        public string ConnectAddress
        {
            get { return Get(StatusID.DID_CMN_IHT_CONNECTADDRESS); }
            set { Set(StatusID.DID_CMN_IHT_CONNECTADDRESS, value); }
        }

        public string AuthenticatedName
        {
            get { return Get(StatusID.DID_CMN_IHT7_AUTHENTICATED); }
            set { Set(StatusID.DID_CMN_IHT7_AUTHENTICATED, value); }
        }

        public string AuthPackageName
        {
            get { return Get(StatusID.DID_CMN_IHT7_AUTHPACKAGENAME); }
            set { Set(StatusID.DID_CMN_IHT7_AUTHPACKAGENAME, value); }
        }

        public string ClientWorkstationID
        {
            get { return Get(StatusID.DID_CMN_IHT8_CLIENTWORKSTATIONID); }
            set { Set(StatusID.DID_CMN_IHT8_CLIENTWORKSTATIONID, value); }
        }

        public Guid ClientProcessID
        {
            get { Guid v; Guid.TryParse(Get(StatusID.DID_CMN_IHT8_CLIENTPROCESSID), out v); return v; }
            set { Set(StatusID.DID_CMN_IHT8_CLIENTPROCESSID, value.ToString("B")); }
        }

        public string ApplicationID
        {
            get { return Get(StatusID.DID_CMN_IHT8_APPLICATIONID); }
            set { Set(StatusID.DID_CMN_IHT8_APPLICATIONID, value); }
        }

        /// <summary>
        /// The settings context of the connected viewer; gateways are not told.
        /// </summary>
        public string ConnectedContext { get; set; } = "";
    }

    /// <summary>
    /// The host's capabilities, a bit mask per letter. They are set by the host's own settings;
    /// an unset letter has no capability.
    /// </summary>
    public class License
    {
        private static readonly License instance = new License();
        private readonly Dictionary<char, uint> capabilities = new Dictionary<char, uint>();

        public static License Instance
        {
            get { return instance; }
        }

        public void SetCapability(char letter, uint bits)
        {
            lock (capabilities)
                capabilities[letter] = bits;
        }

        public uint CheckCapability(char letter)
        {
            uint bits;
            lock (capabilities)
                return capabilities.TryGetValue(letter, out bits) ? bits : 0u;
        }
    }

    /// <summary>
    /// A security descriptor of the host's services, administration or settings, as the version 9
    /// host kept it.
    /// </summary>
    public class ProxySecurity_v9
    {
        public byte[] Descriptor { get; set; }
    }
}
