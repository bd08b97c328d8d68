// Stand-in for the interop declarations of the product's native recording-to-video encoder
// type library PRXENCLib (the ActiveX control that 007's AxProxyEncoder hosts): the members the
// wrapper calls and the event interface its multicaster implements. The encoder itself is a
// native renderer that cannot run here; nothing implements IProxyEncoder.
using System.Runtime.InteropServices;
using PRXCMNLib;

namespace PRXENCLib
{
    public enum ProxyEncoderMode { }

    public interface IProxyEncoder
    {
        [DispId(10)] IProxyVersion Version { get; }
        [DispId(73)] string appname { get; set; }
        void GetSupportedVideoCodecList(out object pvarVideoCodecList);
        void GetSupportedAudioCodecList(out object pvarAudioCodecList);
        void GetSupportedAudioFormatList(string bstrAudioCodec, out object pvarAudioFormatList);
        void SetInputLocalRecordingFile(string bstrProxyFileName);
        void SetInputGatewayRecordedSession(string bstrProtocol, string bstrStationName, string bstrSessionKey, string bstrCredentials, IProxyCertError pCertError);
        void SetInputGatewayRecordedSessionFile(string bstrProtocol, string bstrStationName, string bstrFilename, string bstrCredentials, IProxyCertError pCertError);
        void SetInputRecordingFileURL(string bstrRecordingURL, string bstrCredentials, IProxyCertError pCertError);
        void SetInputAudioFile(string bstrAudioFileName);
        void SetInputProfileFile(string bstrProfileFileName);
        void SetOutputVideoFile(string bstrVideoFileName);
        void SetVideoParams(ProxyEncoderMode eMode, int ulFrameWidth, int ulFrameHeight, int ulQuality, int ulPeakBitRate, int ulTimePerFrame, int ulKeyFrameDistance);
        void SetInputVideoRange(int lVideoStartTime, int lVideoEndTime);
        void SetInputAudioRange(int lAudioStartTime, int lAudioEndTime);
        void SetInputAudioOffset(int lAudioStartOffset);
        void SetOutputDescription(string bstrAuthor, string bstrCopyRight, string bstrTitle, string bstrDescription);
        void SetVideoCodecInfo(string bstrVideoCodecName);
        void SetAudioCodecInfo(string bstrAudioCodecName, string bstrAudioFormatName);
        void StartEncoding();
        void CancelEncoding();
        string GetErrorDescription(int lErrorID);
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _ProxyEncoderEvents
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
