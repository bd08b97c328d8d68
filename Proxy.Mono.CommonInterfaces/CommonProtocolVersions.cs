using Proxy.Mono.Common.MediaDataStream;

namespace Proxy.Mono.CommonInterfaces.VersionNumbering
{
    /// <summary>
    /// The versions of the media stream protocol that the clients speak. The media packets (001)
    /// know their first supported version and no later one, so that is the current one.
    /// </summary>
    public static class CommonProtocolVersions
    {
        public static readonly int CurrentMajorVersion = ProtocolVesions.FirstSupportedVersion;
    }
}
