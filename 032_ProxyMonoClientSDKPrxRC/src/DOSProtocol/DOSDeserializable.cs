/*
 * Contract for DOS protocol values that fill themselves from a BinaryReader.
 */
using System.IO;

namespace Proxy.Mono.ClientSDK.PrxRC.DOSProtocol
{
    public interface DOSDeserializable
    {
        void Deserialize(BinaryReader reader);
    }
}
