using System;
using System.Net;
using System.Net.NetworkInformation;
using Proxy.Mono.NETSDK.PrxPlatformInfoHandler_NETSDK;
using Xunit;

public class PrxPlatformInfoNETSDKTests
{
    private readonly PrxPlatformInfoNETSDK info = new PrxPlatformInfoNETSDK();

    [Fact]
    public void ReportsTheMachineAndItsUser()
    {
        Assert.Equal(Environment.MachineName, info.MachineName);
        Assert.StartsWith(IPGlobalProperties.GetIPGlobalProperties().HostName, info.FullyQualifiedDomainName);
        Assert.Equal(System.Diagnostics.Process.GetCurrentProcess().SessionId, info.SessionId);
        if (OperatingSystem.IsWindows())
        {
            Assert.EndsWith("\\" + Environment.UserName, info.CurrentUsername);
        }
        else
        {
            Assert.Equal(Environment.UserName, info.CurrentUsername);
        }
    }

    [Fact]
    public void ReportsEveryInterfaceMacAndAReachableIPv4Address()
    {
        Assert.Equal(NetworkInterface.GetAllNetworkInterfaces().Length, info.MACAddresses.Split(',').Length);
        string ip = info.IPv4Address;
        if (ip != "")
        {
            Assert.Equal(System.Net.Sockets.AddressFamily.InterNetwork, IPAddress.Parse(ip).AddressFamily);
            Assert.NotEqual("127.0.0.1", ip);
        }
    }

    [Fact]
    public void ClientUniqueCodeIsRandomAndKeptPerHandler()
    {
        string code = info.ClientUniqueCode;
        Assert.Equal(32, code.Length);
        Assert.Equal(code, info.ClientUniqueCode);
        Assert.NotEqual(code, new PrxPlatformInfoNETSDK().ClientUniqueCode);
    }
}
