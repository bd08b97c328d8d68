using System.Collections.Generic;
using System.Linq;
using Proxy.Common.Enums;
using Proxy.Common.Resources;
using Proxy.Common.Utils;
using Proxy.Entity.Common;
using HostServicesEnabled = ProxySDKv10.HostServicesEnabledEnum;

namespace Proxy.Entity.Web
{
    public class HostServicesEnabledItem : HostSettingItemBase
    {
        private static readonly Dictionary<HostServicesEnabled, HostService> s_Services = new Dictionary<HostServicesEnabled, HostService>
        {
            { HostServicesEnabled.servicesEnabledInputControl, HostService.hostserviceRC },
            { HostServicesEnabled.servicesEnabledFileTransfer, HostService.hostserviceFT },
            { HostServicesEnabled.servicesEnabledRemotePrinting, HostService.hostserviceRP },
            { HostServicesEnabled.servicesEnabledClipboardTransfer, HostService.hostserviceCL },
            { HostServicesEnabled.servicesEnabledChat, HostService.hostserviceCH },
            { HostServicesEnabled.servicesEnabledRemoteManagement, HostService.hostserviceAD },
            { HostServicesEnabled.servicesEnabledSpeaker, HostService.hostserviceSP },
            { HostServicesEnabled.servicesEnabledRemoteTerminal, HostService.hostserviceTM },
            { HostServicesEnabled.servicesEnabledSoftwareDeployment, HostService.hostserviceSD },
        };

        public HostServicesEnabled Value { get; set; }
        public HostServicesEnabled HostServiesAllowed { get; set; }

        public string ServicesEnabledChatDisplay => Display(HostServicesEnabled.servicesEnabledChat);
        public string ServicesEnabledClipboardTransferDisplay => Display(HostServicesEnabled.servicesEnabledClipboardTransfer);
        public string ServicesEnabledFileTransferDisplay => Display(HostServicesEnabled.servicesEnabledFileTransfer);
        public string ServicesEnabledInputControlDisplay => Display(HostServicesEnabled.servicesEnabledInputControl);
        public string ServicesEnabledRemoteManagementDisplay => Display(HostServicesEnabled.servicesEnabledRemoteManagement);
        public string ServicesEnabledRemotePrintingDisplay => Display(HostServicesEnabled.servicesEnabledRemotePrinting);
        public string ServicesEnabledRemoteTerminalDisplay => Display(HostServicesEnabled.servicesEnabledRemoteTerminal);
        public string ServicesEnabledSpeakerDisplay => Display(HostServicesEnabled.servicesEnabledSpeaker);

        private string Display(HostServicesEnabled service)
        {
            return LocalizeManager.Localize.LocalizeString((Value & service) == service ? "IDS_YES" : "IDS_NO", BrowserLocale);
        }

        /// <summary>
        /// The names of the services enabled in a HostServicesEnabled mask, comma separated, or
        /// "None".
        /// </summary>
        public static string ServiceNames(int servicesEnabled)
        {
            var names = s_Services.Where(p => (servicesEnabled & (int)p.Key) == (int)p.Key).Select(p => ProxyUtils.ServiceDisplay(p.Value)).ToList();
            return names.Count == 0 ? "None" : string.Join(", ", names);
        }
    }

    public class HostProfileSettingItem : HostSettingItemBase
    {
        public HostUserModeProfile Value { get; set; }
    }

    public class GatewayConfigsItem : HostSettingItemBase
    {
        public GatewayConfigCollection Value { get; set; }
    }

    public class ExtensionTagsItem : HostSettingItemBase
    {
        public ProxyNamedValueCollection Value { get; set; }
    }

    public class HostDiagnoticsItem : HostSettingItemBase
    {
        public DiagnoticsItemCollection Value { get; set; }
    }

    public class HostLicenseItem : HostSettingItemBase
    {
        public HostLicense Value { get; set; }
    }

    public class EncryptionItem : ProxyWebBase
    {
        public string EncCode { get; set; }
        public string EncDescription { get; set; }
    }

    public class EncryptionItemCollection : ProxyCollectionBase<EncryptionItem>
    {
    }

    public class RemoteHostSecurity : ProxyWebBase
    {
    }

    public class TSUsersSecurity : ProxyWebBase
    {
    }
}
