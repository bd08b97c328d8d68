using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Proxy.Mono.Common.MediaDataStream;
using Xunit;

public class MediaPacketTests
{
    private static MediaPacket RoundTrip(MediaPacket packet)
    {
        MemoryStream stream = new MemoryStream();
        packet.Serialize(new BinaryWriter(stream));
        Assert.Equal(packet.Size, (int)stream.Length);
        byte[] bytes = stream.ToArray();
        Assert.Equal(packet.PacketSize, MediaPacket.GetPacketSizeFromHeader(bytes, 0, bytes.Length));
        return MediaPacket.Parse(new BinaryReader(new MemoryStream(bytes)), ProtocolVesions.FirstSupportedVersion);
    }

    [Fact]
    public void EachPacketTypeSurvivesSerializeAndParse()
    {
        PacketMediaError error = Assert.IsType<PacketMediaError>(RoundTrip(new PacketMediaError(-5, "décodeur absent")));
        Assert.Equal(-5, error.ErrorCode);
        Assert.Equal("décodeur absent", error.ErrorString);

        PacketVideoDescriptor descriptor = Assert.IsType<PacketVideoDescriptor>(RoundTrip(new PacketVideoDescriptor(
            MediaType.Screen, 2, 1, -1920, 0, 1920, 1080, VideoOrientation.Left, 30, CodecID.H264, new byte[] { 0x67, 0x42 }, new byte[] { 0x68 })));
        Assert.Equal((MediaType.Screen, (short)2, (short)1, -1920, 1920, 1080, VideoOrientation.Left, 30, CodecID.H264),
            (descriptor.Media, descriptor.MediaStreamID, descriptor.ScreenID, descriptor.ScreenOriginX, descriptor.ScreenWidth, descriptor.ScreenHeight, descriptor.Orientation, descriptor.FrameRate, descriptor.Codec));
        Assert.Equal(new byte[] { 0x67, 0x42 }, descriptor.SPS);
        Assert.Equal(new byte[] { 0x68 }, descriptor.PPS);

        byte[] frame = { 9, 1, 2, 3, 4, 9 };
        PacketVideoData slice = new PacketVideoData(3, PacketVideoData.MediaFlags.KeyFrame | PacketVideoData.MediaFlags.PartialFrame, 1000, 900, frame, 1, 4);
        PacketVideoData data = Assert.IsType<PacketVideoData>(RoundTrip(slice));
        Assert.Equal((short)3, data.MediaStreamID);
        Assert.Equal(PacketVideoData.MediaFlags.KeyFrame | PacketVideoData.MediaFlags.PartialFrame, data.Flags);
        Assert.Equal((1000L, 900L), (data.PresentationTimeUs, data.DecodeTimeUs));
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, data.Data);

        PacketVideoDataBatch batch = new PacketVideoDataBatch(new List<PacketVideoData> { slice });
        batch.Add(new PacketVideoData(3, PacketVideoData.MediaFlags.EndOfStream, 2000, 2000, null));
        PacketVideoDataBatch parsedBatch = Assert.IsType<PacketVideoDataBatch>(RoundTrip(batch));
        Assert.Equal(2, parsedBatch.VideoDataBatch.Count);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, parsedBatch.VideoDataBatch[0].Data);
        Assert.Equal(PacketVideoData.MediaFlags.EndOfStream, parsedBatch.VideoDataBatch[1].Flags);
        Assert.Null(parsedBatch.VideoDataBatch[1].Data);
    }

    [Fact]
    public async Task AsyncSerializeAndParseReadPacketsInSequence()
    {
        MemoryStream stream = new MemoryStream();
        await new PacketMediaError(7, null).SerializeAsync(stream);
        await new PacketVideoData(1, PacketVideoData.MediaFlags.CodecConfig, 5, 5, new byte[] { 42 }).SerializeAsync(stream);
        stream.Position = 0;

        PacketMediaError error = Assert.IsType<PacketMediaError>(await MediaPacket.ParseAsync(stream, ProtocolVesions.FirstSupportedVersion));
        Assert.Equal(7, error.ErrorCode);
        Assert.Null(error.ErrorString);
        PacketVideoData data = Assert.IsType<PacketVideoData>(await MediaPacket.ParseAsync(stream, ProtocolVesions.FirstSupportedVersion));
        Assert.Equal(new byte[] { 42 }, data.Data);
        await Assert.ThrowsAsync<IOException>(() => MediaPacket.ParseAsync(stream, ProtocolVesions.FirstSupportedVersion));
    }

    [Fact]
    public void StreamParseLeavesTheStreamOpenForTheNextPacket()
    {
        MemoryStream stream = new MemoryStream();
        new PacketMediaError(7, null).Serialize(new BinaryWriter(stream));
        new PacketVideoData(1, PacketVideoData.MediaFlags.None, 5, 5, new byte[] { 42 }).Serialize(new BinaryWriter(stream));
        stream.Position = 0;

        Assert.IsType<PacketMediaError>(MediaPacket.Parse(stream, ProtocolVesions.FirstSupportedVersion));
        PacketVideoData data = Assert.IsType<PacketVideoData>(MediaPacket.Parse(stream, ProtocolVesions.FirstSupportedVersion));
        Assert.Equal(new byte[] { 42 }, data.Data);
    }

    [Fact]
    public void PacketOf16MegabytesIsRefused()
    {
        PacketVideoData tooBig = new PacketVideoData(1, PacketVideoData.MediaFlags.None, 0, 0, new byte[(1 << 24) - PacketVideoData.MinSize]);
        Exception refused = Assert.ThrowsAny<Exception>(() => tooBig.Serialize(new BinaryWriter(new MemoryStream())));
        Assert.Contains("16MB", refused.Message);

        PacketVideoData largest = new PacketVideoData(1, PacketVideoData.MediaFlags.None, 0, 0, new byte[(1 << 24) - 1 - PacketVideoData.MinSize]);
        largest.Serialize(new BinaryWriter(new MemoryStream()));
    }

    [Fact]
    public void UnknownTypeShortHeaderAndShortBodyAreRejected()
    {
        Assert.Equal(0, MediaPacket.GetPacketSizeFromHeader(new byte[] { 1, 2, 3 }, 0, 3));
        byte[] unknownType = BitConverter.GetBytes((9u << 24) | 0u);
        Assert.ThrowsAny<Exception>(() => MediaPacket.Parse(new BinaryReader(new MemoryStream(unknownType)), 3));
        byte[] shortError = BitConverter.GetBytes(((uint)MediaPacketType.ERROR << 24) | 4u);
        Exception wrongSize = Assert.ThrowsAny<Exception>(() => MediaPacket.Parse(new BinaryReader(new MemoryStream(shortError)), 3));
        Assert.Contains("PacketMediaError", wrongSize.Message);
    }
}
