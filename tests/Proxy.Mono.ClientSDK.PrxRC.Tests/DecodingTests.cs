using System;
using System.IO;
using System.Linq;
using Proxy.Mono.Transport.PrxNetClient;
using Xunit;
using static Proxy.Mono.ClientSDK.PrxRC.Tests.Host;

namespace Proxy.Mono.ClientSDK.PrxRC.Tests
{
    public class DecodingTests
    {
        private static ScreenProtocol RunDos(TestDisplay display, byte[] data)
        {
            var stream = new MemoryStream(data);
            var handler = new InboundHandlerDOS(stream, display);
            ScreenProtocol mode = ScreenProtocol.DOS;
            while (stream.Position < stream.Length)
                mode = handler.InterpretNextCommand();
            return mode;
        }

        private static TestDisplay RunSsp(params byte[][] messages)
        {
            var display = new TestDisplay();
            var stream = new MemoryStream(Bytes(messages));
            var handler = new InboundHandlerSSP2007(stream, display);
            while (stream.Position < stream.Length)
                handler.InterpretNextCommand();
            return display;
        }

        private static byte[] Pixel(byte[] bitmap, int width, int x, int y, int bytesPerPixel = 4)
        {
            return bitmap.Skip((y * width + x) * bytesPerPixel).Take(bytesPerPixel).ToArray();
        }

        [Fact]
        public void DosTextScreenReachesTheDisplayAndTheStreamSwitchesToSSP2007()
        {
            var display = new TestDisplay();
            byte[] palette = Bytes(17, 0, new byte[4], 0x80);
            byte[] block = Bytes(16, 0, 0, (ushort)10, new byte[10]);
            ScreenProtocol mode = RunDos(display, Bytes(TextMode(80, 25), TextRow(0, "HELLO"), TextRow(1, "WORLD"),
                palette, block, Bytes(1, 0), EndOfScreen, ToSSP2007));

            Assert.Equal(ScreenProtocol.UMSC, mode);
            Assert.Equal((25, 80), (display.Rows, display.Columns));
            Assert.Equal(new[] { "WORLD" }, display.Texts);
            Assert.Equal("WORLD", display.Row(1));
            Assert.Equal(1, display.Screens);
        }

        [Fact]
        public void DosGraphicsModeShowsANotice()
        {
            var display = new TestDisplay();
            RunDos(display, Bytes(241, new byte[7]));
            Assert.Equal((25, 80), (display.Rows, display.Columns));
            Assert.Equal(new[] { "The Host screen is currently in a graphics mode." }, display.Texts);
        }

        [Theory]
        [InlineData(new byte[] { 240, 0, 0, 25, 0 })]
        [InlineData(new byte[] { 240, 0, 161, 25, 0 })]
        [InlineData(new byte[] { 0, 0, 65 })]
        [InlineData(new byte[] { 32 })]
        [InlineData(new byte[] { 99 })]
        public void DosStreamCorruptionIsRejected(byte[] data)
        {
            Assert.Throws<StreamCorruptException>(() => RunDos(new TestDisplay(), data));
        }

        [Fact]
        public void DosUnknownOsModeIsUnsupported()
        {
            Assert.Throws<UnsupportedScreenDataProtocolError>(() => RunDos(new TestDisplay(), new byte[] { 255, 9 }));
        }

        [Fact]
        public void HextileTilesAreDecodedAcrossPartialData()
        {
            byte[] bg = { 0x33, 0x22, 0x11, 0 }, fg = { 0xCC, 0xBB, 0xAA, 0 }, red = { 0, 0, 0xFF, 0 };
            byte[] raw = Enumerable.Range(0, 8 * 4 * 4).Select(i => (byte)i).ToArray();
            byte[] tiles = Bytes(
                2 | 4 | 8, bg, fg, 1, 0x11, 0x10,   // background, foreground, one 2x1 subrect at (1,1)
                8 | 16, 1, red, 0x00, 0x00,         // background carried over, one coloured 1x1 subrect
                1, raw);                            // raw 8x4 tile
            TestDisplay display = RunSsp(Enable(40, 4, 32),
                StartRect(5, 40, 4, tiles.Length, tiles.Take(10).ToArray()),
                ContinueRect(tiles.Skip(10).ToArray()), ScreenComplete);

            Assert.Equal((40, 4, 4), (display.Width, display.Height, display.BytesPerPixel));
            Assert.Equal(BitmapFormatEnum.RGB32Bit, display.Format);
            Assert.Equal(40 * 4 * 4, display.Bitmap.Length);
            Assert.Equal(bg, Pixel(display.Bitmap, 40, 0, 0));
            Assert.Equal(fg, Pixel(display.Bitmap, 40, 1, 1));
            Assert.Equal(fg, Pixel(display.Bitmap, 40, 2, 1));
            Assert.Equal(bg, Pixel(display.Bitmap, 40, 3, 1));
            Assert.Equal(red, Pixel(display.Bitmap, 40, 16, 0));
            Assert.Equal(bg, Pixel(display.Bitmap, 40, 17, 0));
            Assert.Equal(raw.Take(4), Pixel(display.Bitmap, 40, 32, 0));
            Assert.Equal(raw.Skip(raw.Length - 4), Pixel(display.Bitmap, 40, 39, 3));
            Assert.Equal(1, display.Screens);
        }

        [Fact]
        public void Hextile16BitPixelsKeepTwoBytesEach()
        {
            byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] tile = Bytes(1, pixels);
            TestDisplay display = RunSsp(Enable(2, 2, 16), StartRect(5, 2, 2, tile.Length, tile));

            Assert.Equal(BitmapFormatEnum.RGB16Bit, display.Format);
            Assert.Equal(pixels, display.Bitmap);
        }

        [Fact]
        public void JpegIsHandedOnWholeAndOtherPictureTypesAreSkipped()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0xFF, 0xD9 };
            TestDisplay display = RunSsp(Enable(8, 8, 32),
                StartRect(0x20000003, 8, 8, jpeg.Length, jpeg.Take(4).ToArray()), ContinueRect(jpeg.Skip(4).ToArray()),
                StartRect(4, 8, 8, 2, new byte[2]));

            Assert.Equal(jpeg, display.Jpeg);
            Assert.Equal((8, 8), (display.Rect.Right, display.Rect.Bottom));
            Assert.Equal(1, display.Renders);
            Assert.Null(display.Bitmap);
        }

        [Fact]
        public void MetadataOfAnotherKindIsSkippedWhole()
        {
            TestDisplay display = RunSsp(Bytes(0x43, 10u, (ushort)0x21, 4u, new byte[] { 1, 2, 3, 4 }), ScreenComplete);

            Assert.Equal(1, display.Screens);
        }

        [Fact]
        public void SSP2007CorruptionIsRejected()
        {
            Assert.Throws<StreamCorruptException>(() => RunSsp(Enable(8, 8, 32), StartRect(3, 8, 8, 2, new byte[4])));
            Assert.Throws<StreamCorruptException>(() => RunSsp(Enable(8, 8, 32), ContinueRect(new byte[4])));
            byte[] outside = Bytes(8, 1, 0x03, 0x01);   // a 1x2 subrect from row 3 of a 4-row tile
            Assert.Throws<StreamCorruptException>(() => RunSsp(Enable(16, 4, 32), StartRect(5, 16, 4, outside.Length, outside)));
            Assert.Throws<StreamCorruptException>(() => RunSsp(Bytes(0x99, 0u)));
        }
    }
}
