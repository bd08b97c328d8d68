using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Proxy.Mono.Common.PrxClipboard;
using Proxy.Mono.Common.PrxDataObject;
using Proxy.Mono.Transport.MsgServer;
using Proxy.Mono.Transport.PrxNetClient.Asf;
using Proxy.Mono.Transport.TransportTCP;
using WebClientTests;
using Xunit;

/// <summary>
/// The Windows clipboard services: what is put on the clipboard, enumerated back, and a client's
/// clipboard fetched through a clipboard connection.
/// </summary>
public class ClipboardTests
{
    private readonly ClipboardServicesForWindows services = new ClipboardServicesForWindows();

    private List<FormatEtc> Captured()
    {
        ProxyDataObject dobj = services.CaptureLocalClipboard().Result;
        var formats = new List<FormatEtc>();
        dobj.BeginEnumFormats();
        while (dobj.EnumNext(out FormatEtc fmt))
            formats.Add(fmt);
        return formats;
    }

    [Fact]
    public void TextIsOfferedAsUnicodeAndAnsiText()
    {
        services.SendClipboardString("hé");

        List<FormatEtc> formats = Captured();
        Assert.Equal(new ushort[] { 13, 1 }, formats.Select(f => f.format_));
        Assert.Equal(Encoding.Unicode.GetBytes("hé\0"), formats[0].data_);
        Assert.Equal(new byte[] { (byte)'h', (byte)'?', 0 }, formats[1].data_);
        Assert.Equal("hé", ((ProxyDataObjectForWindows)services.CaptureLocalClipboard().Result).RenderToString());
    }

    [Fact]
    public void AFileIsDescribedAndItsContentsReadInChunks()
    {
        services.SendClipboardFileByStream(new ClipboardFileInfo { Name = "a.txt", Length = 5, Attributes = FileAttributes.Archive, CreationTimeUtc = DateTime.UtcNow, LastAccessTimeUtc = DateTime.UtcNow, LastWriteTimeUtc = DateTime.UtcNow }, new MemoryStream(Encoding.ASCII.GetBytes("hello")));

        var dobj = (ProxyDataObjectForWindows)services.CaptureLocalClipboard().Result;
        List<FormatEtc> formats = Captured();
        FormatEtc contents = formats.Single(f => f.name_ == "FileContents");
        byte[] group = formats.Single(f => f.name_ == "FileGroupDescriptorW").data_;
        Assert.Equal((1u, 0x20u, 5u), (BitConverter.ToUInt32(group, 0), BitConverter.ToUInt32(group, 4 + 36), BitConverter.ToUInt32(group, 4 + 68)));
        Assert.Equal("a.txt", Encoding.Unicode.GetString(group, 4 + 72, 10));
        Assert.Contains(formats, f => f.format_ == 15);
        Assert.NotEqual(dobj.RegisterFormat("FileContents"), dobj.RegisterFormat("FileGroupDescriptorW"));
        Assert.Equal(contents.format_, dobj.RegisterFormat("FileContents"));

        Assert.Null(dobj.EnumNextData(2));
        Assert.Equal(0, dobj.BeginEnumData(contents));
        Assert.NotEqual(0, dobj.BeginEnumData(contents));
        Assert.Equal("hel", Encoding.ASCII.GetString(dobj.EnumNextData(3)));
        Assert.Equal(new byte[] { (byte)'l', (byte)'o', 0 }, dobj.EnumNextData(3));
        dobj.EndEnumData();
        Assert.Throws<NotSupportedException>(() => dobj.BeginEnumData(formats.Single(f => f.format_ == 15)));
    }

    [Fact]
    public void AStreamedFileCanBeReadAgainAfterOneEnumerationEnded()
    {
        services.SendClipboardFileByStream(new ClipboardFileInfo { Name = "a.txt", Length = 5, Attributes = FileAttributes.Archive, CreationTimeUtc = DateTime.UtcNow, LastAccessTimeUtc = DateTime.UtcNow, LastWriteTimeUtc = DateTime.UtcNow }, new MemoryStream(Encoding.ASCII.GetBytes("hello")));
        var dobj = (ProxyDataObjectForWindows)services.CaptureLocalClipboard().Result;
        FormatEtc contents = Captured().Single(f => f.name_ == "FileContents");

        for (int pass = 0; pass < 2; pass++)
        {
            Assert.Equal(0, dobj.BeginEnumData(contents));
            Assert.Equal(5u, contents.size_);
            Assert.Equal("hello", Encoding.ASCII.GetString(dobj.EnumNextData(5)));
            dobj.EndEnumData();
        }
    }

    [Fact]
    public void AFileByNameIsReadFromDiskWhenItsContentsAreAskedFor()
    {
        string path = Path.Combine(Path.GetTempPath(), "clip-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(path, "on disk");
        services.SendClipboardFileByName(path);
        var dobj = (ProxyDataObjectForWindows)services.CaptureLocalClipboard().Result;
        List<FormatEtc> formats = Captured();
        FormatEtc contents = formats.Single(f => f.name_ == "FileContents");
        File.Delete(path);

        byte[] drop = formats.Single(f => f.format_ == 15).data_;
        Assert.Equal(path + "\0\0", Encoding.Unicode.GetString(drop, 20, drop.Length - 20));

        Assert.Equal(unchecked((int)0x80070002), dobj.BeginEnumData(contents));
    }

    [Fact]
    public void TheClientsClipboardIsFetchedThroughTheMessageServerTextOnly()
    {
        TransportTCP.Initialize();
        using (var gateway = new Gateway())
        {
            var server = new ClipboardMessageServer(Guid.NewGuid());
            var connected = new TaskCompletionSource<bool>();
            server.ConnectSucceeded += (s, e) => connected.TrySetResult(true);
            server.Connect("tcp", gateway.Port, "cCL", "127.0.0.1", ItemNameType.Proxyport, "host-1", "u", "p", MediumType.Runtime, MediumType.ClipboardApp, 4);
            Peer host = gateway.Accept();
            host.Admit(ItemNameType.Proxyport, "host-1");
            Assert.True(connected.Task.Wait(10000));

            Task<int> fetch = server.GetClipboard(services);
            host.Read(AsfMessage.ClipboardGetFormats);
            host.Send(AsfMessage.ClipboardFormats, MediumType.None, w =>
            {
                w.Write(3);
                foreach (ushort format in new ushort[] { 15, 7, 1 })
                {
                    w.Write(format);
                    w.Write("");
                    w.Write(-1);
                    w.Write(4u);
                }
            });
            var asked = new List<ushort>();
            foreach (string text in new[] { "oem\0", "ansi\0" })
            {
                asked.Add(host.Read(AsfMessage.ClipboardGetData).Reader().ReadUInt16());
                host.Send(AsfMessage.ClipboardData, MediumType.None, w => w.Write(Encoding.ASCII.GetBytes(text)));
            }
            Assert.True(fetch.Wait(10000));
            server.Disconnect();

            Assert.Equal(new ushort[] { 7, 1 }, asked);
            Assert.Equal("ansi", services.CurrentContentString);
            Assert.Null(((ProxyDataObject)server.DataObject).GetCacheEntry(new FormatEtc { format_ = 15, index_ = -1 }).data_);
        }
    }
}
