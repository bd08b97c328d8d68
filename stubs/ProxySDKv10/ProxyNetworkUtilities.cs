// Stand-in for the native ProxySDKv10 network utilities object: it tells whether an address lies
// in a comma separated list of networks ("10.0.0.0[255.0.0.0]", "192.168.1.0/24", "fe80::/10" or
// a single address) and outside the list of exceptions.
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace ProxySDKv10
{
    public interface IProxyNetworkUtilities
    {
        int EvaluateLocalNetworkAddressWithExceptions(string address, string localNetworkAddresses, string exceptions);
    }

    [ComImport, Guid("6A0C3C52-8E0B-4F7B-9C0B-2F1E5D7A9B31"), CoClass(typeof(ProxyNetworkUtilitiesClass))]
    public interface ProxyNetworkUtilities : IProxyNetworkUtilities { }

    public class ProxyNetworkUtilitiesClass : ProxyNetworkUtilities
    {
        /// <summary>
        /// Returns 1 when the address is in one of the networks and in none of the exceptions,
        /// else 0. An address or list entry that does not parse throws FormatException.
        /// </summary>
        public int EvaluateLocalNetworkAddressWithExceptions(string address, string localNetworkAddresses, string exceptions)
        {
            IPAddress ip = IPAddress.Parse(address.Trim());
            return InList(ip, localNetworkAddresses) && !InList(ip, exceptions) ? 1 : 0;
        }

        private static bool InList(IPAddress ip, string list)
        {
            foreach (string part in (list ?? "").Split(','))
            {
                string entry = part.Trim();
                if (entry.Length > 0 && InNetwork(ip, entry))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool InNetwork(IPAddress ip, string entry)
        {
            IPAddress network;
            byte[] mask;
            int bracket = entry.IndexOf('[');
            int slash = entry.IndexOf('/');
            if (bracket >= 0)
            {
                network = IPAddress.Parse(entry.Substring(0, bracket).Trim());
                mask = IPAddress.Parse(entry.Substring(bracket + 1).TrimEnd(']').Trim()).GetAddressBytes();
            }
            else
            {
                network = IPAddress.Parse((slash >= 0 ? entry.Substring(0, slash) : entry).Trim());
                int length = network.GetAddressBytes().Length;
                int prefix = slash >= 0 ? int.Parse(entry.Substring(slash + 1).Trim()) : length * 8;
                mask = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    int bits = Math.Max(0, Math.Min(8, prefix - i * 8));
                    mask[i] = (byte)(0xFF << (8 - bits));
                }
            }

            byte[] address = (ip.IsIPv4MappedToIPv6 && network.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? ip.MapToIPv4() : ip).GetAddressBytes();
            byte[] net = network.GetAddressBytes();
            if (address.Length != net.Length || mask.Length != net.Length)
            {
                return false;
            }
            for (int i = 0; i < net.Length; i++)
            {
                if ((address[i] & mask[i]) != (net[i] & mask[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
