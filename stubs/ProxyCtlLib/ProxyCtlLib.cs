// Stand-in for the interop declarations of the product's native viewer type library ProxyCtlLib
// (the ActiveX control that 004's AxProxyViewer hosts): the members the wrapper calls, the types
// they take, and the event interface its multicaster implements. The event arguments follow the
// event-argument classes of 004. The viewer itself is a native renderer that cannot run here;
// nothing implements IProxyViewer4.
using System;
using System.Runtime.InteropServices;
using PRXCMNLib;

namespace ProxyCtlLib
{
    public enum DisplayMode { }

    [Flags]
    public enum CopyGraphicsFlags { }

    public interface ProxySettings { }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagRECT { public int left, top, right, bottom; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagPOINT { public int x, y; }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct tagSIZE { public int cx, cy; }

    public interface IProxyViewer4
    {
        [DispId(1)] DisplayMode currentDisplayMode { get; }
        [DispId(2)] int canCopyText { get; }
        [DispId(3)] int canCopyGraphics { get; }
        [DispId(4)] IProxyStation currentStation { get; }
        [DispId(5)] ProxySettings settings { get; set; }
        [DispId(6)] double sessionLength { get; }
        [DispId(7)] double sessionPosition { get; }
        [DispId(8)] string controlID { get; }
        [DispId(9)] int hasInputControl { get; }
        [DispId(10)] string workstationID { get; }
        [DispId(-515)] int Hwnd { get; }
        [DispId(11)] object Palette { get; }
        [DispId(12)] IProxyVersion Version { get; }
        [DispId(13)] IProxyCustomization customization { get; set; }
        [DispId(-518)] string Caption { get; }
        [DispId(14)] int isEncrypted { get; }
        [DispId(15)] IProxyEncryptionState encryptionState { get; }
        [DispId(16)] IProxyCertError certError { get; }
        [DispId(17)] int canAutoShareClipboard { get; }
        [DispId(18)] int hostExtentsWidth { get; }
        [DispId(19)] int hostExtentsHeight { get; }
        [DispId(20)] int canCopyToClipboard { get; }
        [DispId(21)] Array hostMonitors { get; }
        [DispId(22)] IProxyServerAuthInfo serverAuthInfo { get; }
        [DispId(23)] int hostCaps { get; }
        [DispId(24)] int serviceFeatures { get; }
        [DispId(25)] tagRECT currentMonitor { get; }
        [DispId(26)] int supportsMultiMon { get; }
        [DispId(27)] int supportsMonitorSwitch { get; }
        void connectToHost(IProxyStation pHost, IProxyCertError pCertError);
        void connectToHostByName(string bstrProtocol, string bstrStationSpecifier, string bstrCredentials);
        void connectToHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, IProxyCertError pCertError);
        void connectToRecordedSession(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrSessionKey, string bstrCredentials, IProxyCertError pCertError);
        void connectToRecordedSessionFile(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrFilename, string bstrCredentials, IProxyCertError pCertError);
        void playRecordedSessionFile(string bstrSessionFile, string bstrIndexFile);
        void playRecordedSessionURL(string bstrSessionURL, string bstrCredentials, IProxyCertError pCertError);
        void connectToVNCServer(string bstrProtocolAndPort, string bstrStationSpecifier, string bstrCredentials, IProxyCertError pCertError);
        void checkpointHost();
        void disconnect();
        void enterMarkMode();
        void exitMarkMode();
        void copyText(int x1, int y1, int x2, int y2);
        void copyGraphics(int x1, int y1, int x2, int y2, CopyGraphicsFlags lFlags);
        void getExtents(out int x1, out int y1, out int x2, out int y2);
        void pause();
        void resume();
        void fastForward(double dFactor);
        void seek(double dPosition);
        void synchronize(double dTime);
        void takeInputControl(int bUnconditional);
        void releaseInputControl();
        void sendKey(byte bVk, int dwFlags);
        void getClipboard();
        void putClipboard();
        void scrollToPoint(int x, int y);
        void copyToClipboard(int x1, int y1, int x2, int y2, CopyGraphicsFlags lFlags);
        void setView(tagPOINT origin, tagSIZE size);
        int queryHostPlatformCaps(int nID);
        void sendTextAsKeystrokes(string bstrText);
        void connectToMediaHostViaGateway(string bstrProtocol, string bstrGatewayStationSpecifier, string bstrHostKey, string bstrCredentials, IProxyCertError pCertError);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ProxyViewerEvents
    {
        void onConnectSucceeded();
        void onConnectFailed(int hr);
        void onDisconnect(int hrResult);
        void onHostModeSwitch();
        void onHostMessage(int nInfo, string bstrMessage);
        void onClearHostMessage();
        void onMarkComplete(int x1, int y1, int x2, int y2);
        void onCancelMarkMode();
        void onSeekComplete(double dPosition);
        void onPlaybackProgress(double dPosition);
        void onEndOfSession();
        void onInputControlChanged();
        void onNewPalette(object varPalette);
        void onConnectProgress(int nProgress);
        void onConnectClipboard();
        void onDisconnectClipboard();
        void onClipboardResult(int hrResult);
        void onClipboardBusy(int bBusy);
        void onFeaturesAllowed(int lFeatures);
    }
}
