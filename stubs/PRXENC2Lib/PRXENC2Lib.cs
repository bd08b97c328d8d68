// Stand-in for the interop declarations of the product's native mp4 encoder type library
// PRXENC2Lib (the ActiveX control that 015's AxProxyEncoder2 hosts): the members the wrapper
// calls and the event interface its multicaster implements. The encoder itself is a native
// renderer that cannot run here; nothing implements IProxyEncoder2.
using System.Runtime.InteropServices;
using PRXCMNLib;

namespace PRXENC2Lib
{
    public enum ProxyEncoder2Mode { }

    public enum ProxyEncoder2AudioAvgBytesPerSecond { }

    public interface IProxyEncoder2
    {
        [DispId(10)] IProxyVersion Version { get; }
        [DispId(73)] string appname { get; set; }
        void SetInputLocalRecordingFile(string bstrProxyFileName);
        void SetInputGatewayRecordedSession(string bstrProtocol, string bstrStationName, string bstrSessionKey, string bstrCredentials, IProxyCertError pCertError);
        void SetInputGatewayRecordedSessionFile(string bstrProtocol, string bstrStationName, string bstrFilename, string bstrCredentials, IProxyCertError pCertError);
        void SetInputRecordingFileURL(string bstrRecordingURL, string bstrCredentials, IProxyCertError pCertError);
        void SetInputAudioFile(string bstrAudioFileName);
        void SetOutputVideoFile(string bstrVideoFileName);
        void SetVideoParams(ProxyEncoder2Mode eMode, int ulFrameWidth, int ulFrameHeight, int ulQuality, int ulPeakBitRate, int ulTimePerFrame, int ulKeyFrameDistance);
        void SetInputVideoRange(int lVideoStartTime, int lVideoEndTime);
        void SetAudioParams(ProxyEncoder2AudioAvgBytesPerSecond eAvgBytesPerSecond);
        void SetInputAudioRange(int lAudioStartTime, int lAudioEndTime);
        void SetInputAudioOffset(int lAudioStartOffset);
        void SetOutputDescription(string bstrTitle, string bstrSubtitle, string bstrAuthor);
        void StartEncoding();
        void CancelEncoding();
        string GetErrorDescription(int lErrorID);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ProxyEncoder2Events
    {
        void onConnectProgress(int ulProgress);
        void onConnectVideoSuccess(int ulLength);
        void onConnectAudioSuccess(int ulLength);
        void onEncodeStart(int ulLength);
        void onEncodeProgress(int ulTime);
        void onEncodeComplete(int ulLength);
        void onEncodeError(int lErrorID);
    }
}
