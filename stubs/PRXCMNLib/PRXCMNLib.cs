// Stand-in for the interop declarations of the product's native common type library PRXCMNLib:
// the station, version, customization, encryption-state, certificate-error and server
// authentication objects that the ActiveX controls hand out and take. Their callers here only
// pass them on, so they carry no members. Where the ProxySDKv10 copies of the same interfaces
// show an interface id, it is kept; the others are plain managed interfaces.
using System.Runtime.InteropServices;

namespace PRXCMNLib
{
    [ComImport, Guid("F632334F-2910-11E2-A0AC-005056C00008")]
    public interface IProxyVersion { }

    [ComImport, Guid("F632331A-2910-11E2-A0AC-005056C00008")]
    public interface IProxyCustomization { }

    [ComImport, Guid("F6323401-2910-11E2-A0AC-005056C00008")]
    public interface IProxyCertError { }

    public interface IProxyStation { }

    public interface IProxyEncryptionState { }

    public interface IProxyServerAuthInfo { }
}
