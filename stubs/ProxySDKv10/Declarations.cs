// Stand-in for declarations of the native ProxySDKv10 type library that the product's sources
// name but do not hold. Members are added as callers use them.
namespace ProxySDKv10
{
    public enum CertErrorAction
    {
        certerroractionCancel = 0,
        certerroractionContinue = 1,
    }

    public enum ActiveRecordingProperty
    {
        activerecordingpropAll = 0,
    }

    public interface IProxySecurity_v9 { }

    public interface IProxyLicense { }

    public interface IProxyHAHostReport { }

    public interface IProxyGWSettings { }

    public interface IProxyGWGatewayReport { }

    public interface IProxyGWActiveRecording { }

    public interface ProxySpeakerCustomization : IProxyCustomization { }
}
