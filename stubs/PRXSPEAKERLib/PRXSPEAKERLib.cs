// Stand-in for the interop declarations of the product's native speaker (remote audio) type
// library PRXSPEAKERLib (the ActiveX control that 012's AxProxySpeaker hosts): the members the
// wrapper calls and the event interface its multicaster implements, with the interface id and
// dispatch ids that the ProxySDKv10 copy of _ProxySpeakerEvents (017) shows. The speaker itself
// is a native audio device that cannot run here; nothing implements IProxySpeaker.
using System.Runtime.InteropServices;
using PRXCMNLib;

namespace PRXSPEAKERLib
{
    public interface IProxySpeaker
    {
        [DispId(2)] string controlID { get; }
        [DispId(3)] string workstationID { get; }
        [DispId(4)] IProxyVersion Version { get; }
        [DispId(6)] IProxyStation currentStation { get; }
        [DispId(7)] IProxyCustomization customization { get; set; }
        [DispId(17)] int deadConnectionTimeout { get; set; }
        [DispId(18)] int isEncrypted { get; }
        [DispId(19)] IProxyEncryptionState encryptionState { get; }
        [DispId(20)] IProxyCertError certError { get; }
        [DispId(21)] int displayMessages { get; set; }
        [DispId(22)] string appname { get; set; }
        [DispId(24)] IProxyServerAuthInfo serverAuthInfo { get; }
        [DispId(25)] string audioEndpoint { get; set; }
        void connectToHost(IProxyStation pHost, IProxyCertError pCertError);
        void connectToHostByName(string bstrProtocol, string bstrStationSpecifier, string bstrCredentials);
        void connectToHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, IProxyCertError pCertError);
        void disconnect();
        void mute();
        void unmute();
        void getActiveAudioEndpoints(out object pvarEndpointNames, out object pvarEndpointIDs, out object pvarEndpointStates);
        void setOutputAudioEndpointById(string bstrEndpointId);
    }

    [ComImport, Guid("F63235A2-2910-11E2-A0AC-005056C00008"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ProxySpeakerEvents
    {
        [DispId(100)] void onConnectSucceeded();
        [DispId(101)] void onConnectFailed(int hr);
        [DispId(102)] void onDisconnect(int hrResult);
        [DispId(104)] void onExchangeIDs(string bstrControlID);
        [DispId(107)] void onConnectProgress(int nProgress);
        [DispId(113)] void onHelpInfo(int nHelpID);
        [DispId(130)] void onSpeakerMuted();
        [DispId(131)] void onSpeakerUnmuted();
    }
}
