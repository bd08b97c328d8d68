/*
 * Decodes hextile-encoded screen rectangles read from a binary stream into a caller's pixel
 * buffer. The rectangle is walked in 16x16 tiles, row by row. Each tile starts with a subencoding
 * byte that selects either raw pixels or a background fill followed by optional subrectangles in
 * the foreground colour or in their own colours. A reader chosen by the wire's bytes per pixel
 * turns each colour into a 32-bit value, byte-swapped when the protocol is big-endian, and a
 * writer chosen by the destination bitmap format stores that value. The factory builds the writers
 * at construction, and each DecodeHextiles call picks the reader and writer pair that the fill and
 * copy helpers then use.
 */
using System;
using System.IO;

using static Proxy.Mono.ClientSDK.PrxRC.SSP2007Protocol;

// Hextile rectangular display data decode facilities for SSP remote control protocol.
// SSP = Simplified Screen Protocol


namespace Proxy.Mono.ClientSDK.PrxRC
{
    //
    // Hextile decoding methods for remote console hextile encoded rectangles.
    // Move the remote console rectangles into a host destination buffer with stride matching the local bitmap
    //
    internal class HextileDecoder
    {
        /// <summary>
        /// Tiles are 16 pixels square, and tiles on the right and bottom edges are trimmed to the
        /// pixels left in the rectangle. Sixteen is also the range of the 4-bit x, y, width and
        /// height fields in subrectangle bytes.
        /// </summary>
        private const int TILE_SIZE = 16;

        //
        // Properties of SSP hextile encoding
        //
        private const uint encHextileRaw = 1;
        /// <summary>
        /// These values are bits of the per-tile subencoding byte, and one byte can carry several
        /// of them. For example, 0x0E means a background colour, a foreground colour and
        /// foreground-coloured subrectangles.
        /// </summary>
        private const uint encHextileBackgroundSpecified = 2;
        private const uint encHextileForegroundSpecified = 4;
        private const uint encHextileAnySubrects = 8;
        private const uint encHextileSubrectsColoured = 16;

        /// <summary>
        /// The reader and writer picked by the current DecodeHextiles call. CheckDestinationRange,
        /// FillSolidRectAtAlignedDest and CopyPixelsToAlignedDestination depend on them, so those
        /// helpers only work after a call has set them.
        /// </summary>
        private HextileDecoderWriter writer;
        private HextileDecoderReader reader;

        // Current tile writer(s)
        private HextileDecoderWriter writer16Bit;
        /// <summary>
        /// One writer per wire pixel size, made from the bitmap formats passed to the constructor.
        /// </summary>
        private HextileDecoderWriter writer24Bit;
        private HextileDecoderWriter writer32Bit;

        /// <summary>
        /// Stateless readers for 2, 3 and 4 bytes per wire pixel, created once and reused across
        /// calls.
        /// </summary>
        HextileDecoderReader16Bit reader16Bit;
        HextileDecoderReader24Bit reader24Bit;
        HextileDecoderReader32Bit reader32Bit;


        //
        // Not currently used
        //
        private uint encHextilePackXY(uint x, uint y)
        {
            // Packs x into the high nibble and y into the low nibble; x=3, y=10 gives 0x3A.
            return (((x) << 4) | (y));
        }

        /// <summary>
        /// Width and height are stored minus one so that 1 to 16 fits in a nibble; w=16, h=1 gives
        /// 0xF0.
        /// </summary>
        private uint encHextilePackWH(uint w, uint h)
        { return ((((w - 1) << 4) | (h - 1))); }

        /// <summary>
        /// The extract helpers undo that packing. For the xy byte 0x3A, x is 3 and y is 10. For the
        /// wh byte 0x21, the width is 2+1=3 and the height is 1+1=2.
        /// </summary>
        private byte encHextileExtractX(byte b)
        {
            return (byte)(b >> 4);
        }
        private byte encHextileExtractY(byte b)
        {
            return (byte)(b & 0x0F);
        }
        private byte encHextileExtractWidth(byte b)
        {
            return (byte)((b >> 4) + 1);
        }
        private byte encHextileExtractHeight(byte b)
        {
            return (byte)((b & 0x0F) + 1);
        }


        /// <summary>
        /// Each destination format must be one the factory knows, or construction throws; all three
        /// writers exist before any decode.
        /// </summary>
        public HextileDecoder(BitmapFormatEnum BitmapFormat16Bit, BitmapFormatEnum BitmapFormat24Bit, BitmapFormatEnum BitmapFormat32Bit)
        {
            reader16Bit = new HextileDecoderReader16Bit();
            reader24Bit = new HextileDecoderReader24Bit();
            reader32Bit = new HextileDecoderReader32Bit();

            writer16Bit = HextileDecoderWriterFactory.Create(BitmapFormat16Bit);
            writer24Bit = HextileDecoderWriterFactory.Create(BitmapFormat24Bit);
            writer32Bit = HextileDecoderWriterFactory.Create(BitmapFormat32Bit);
        }

        /// <summary>
        /// Allocates Width by Height pixels sized by the writer for the given wire pixel size;
        /// 1024x768 with a 4-byte writer gives 3,145,728 bytes. A BytesPerPixel other than 2, 3 or
        /// 4 leaves the pixel size at 0 and returns an empty array.
        /// </summary>
        public byte[] GenerateDestinationBuffer(int Width, int Height, int BytesPerPixel)
        {
            int TileDestinationBitmapBytesPerPixel = 0;
            if (BytesPerPixel == 2)            // 16bpp hextiles
                TileDestinationBitmapBytesPerPixel = writer16Bit.BytesPerPixel;
            else if (BytesPerPixel == 3)     // 24bpp hextiles
                TileDestinationBitmapBytesPerPixel = writer24Bit.BytesPerPixel;
            else if (BytesPerPixel == 4) // 32bpp hextiles
                TileDestinationBitmapBytesPerPixel = writer32Bit.BytesPerPixel;

            return new byte[Height * (Width * TileDestinationBitmapBytesPerPixel)];
        }

        //
        // Top level read remote display hextile
        // The protocol can write a limited set of bpp formats to the stream. 
        //
        public bool DecodeHextiles(int BytesPerPixel, BinaryReader _dataSource, byte[] _dest, int _destSize, int _destLineWidth, RECT _decodeRect, bool ProtocolPixelFormatBigEndian = false)
        {
            // Select reader according to source bytes per pixel
            if (BytesPerPixel == 2)
            {
                // Wire sizes of 2, 3 and 4 bytes per pixel select the matching reader and writer;
                // any other size throws before anything is read.
                reader = reader16Bit;
                writer = writer16Bit;
            }
            else if (BytesPerPixel == 3)
            {
                reader = reader24Bit;
                writer = writer24Bit;
            }
            else if (BytesPerPixel == 4)
            {
                reader = reader32Bit;
                writer = writer32Bit;
            }
            else
            {
                throw new Exception(string.Format("Unsupported Hextile bytes per pixel: {0}", BytesPerPixel));
            }
            // Colour fields on the wire use the wire pixel size, not the destination size.
            int rectDataBytesPerPixel = BytesPerPixel;

            byte[] hextilePixelData;
            // Both colours start at 0 for each call and carry over from tile to tile, so a tile
            // that specifies no background or foreground reuses the last one sent.
            uint backgroundColour32Bit = 0;
            uint ForegroundColour32Bit = 0;

            //
            // per line bytes
            // destination data buffer line stride = _destLineWidth
            //
            _destLineWidth = writer.BytesPerPixel * _decodeRect.Width;
            // for each tile : rectangleTileDecode()
            for (int rectPredTop = _decodeRect.Top; rectPredTop < _decodeRect.Bottom; rectPredTop += TILE_SIZE)
            {
                // Right and Bottom are exclusive. A rectangle 40 pixels wide gives tiles at Left,
                // Left+16 and Left+32 with widths 16, 16 and 8.
                for (int rectPredLeft = _decodeRect.Left; rectPredLeft < _decodeRect.Right; rectPredLeft += TILE_SIZE)
                {
                    int TileWidth = TILE_SIZE;
                    int TileHeight = TILE_SIZE;

                    if ((_decodeRect.Right - rectPredLeft) < TILE_SIZE)
                    {
                        TileWidth = _decodeRect.Right - rectPredLeft;
                    }
                    if ((_decodeRect.Bottom - rectPredTop) < TILE_SIZE)
                    {
                        TileHeight = _decodeRect.Bottom - rectPredTop;
                    }

                    // Every tile starts with exactly one subencoding byte; a stream that ends
                    // early makes BinaryReader throw.
                    byte subencodingMask = _dataSource.ReadByte(); // Read ONE subencoding BYTE

                    SSP2007Protocol.RECT TileDecodeRect = new SSP2007Protocol.RECT(rectPredLeft, rectPredTop, rectPredLeft + TileWidth, rectPredTop + TileHeight);

                    // A raw tile holds TileWidth by TileHeight wire pixels and nothing else. The
                    // other bits of its mask are ignored, and the stored background and foreground
                    // stay unchanged.
                    if ((subencodingMask & encHextileRaw) != 0)
                    {
                        CopyPixelsToAlignedDestination(_dataSource, _dest, _destLineWidth, TileDecodeRect, ProtocolPixelFormatBigEndian);
                        continue;
                    }

                    // Every non-raw tile is first filled with the background colour, whether the
                    // colour was just read or carried over from an earlier tile.
                    if ((subencodingMask & encHextileBackgroundSpecified) != 0)
                    {
                        hextilePixelData = ReadExactly(_dataSource, rectDataBytesPerPixel);
                        backgroundColour32Bit = reader.ConvertColorTo32(hextilePixelData, 0);
                        if (ProtocolPixelFormatBigEndian)
                            backgroundColour32Bit = reader.ConvertPixelFormat(backgroundColour32Bit, ProtocolPixelFormatBigEndian);
                    }

                    // Raster block with background fill
                    FillSolidRectAtAlignedDest(backgroundColour32Bit, _dest, _destLineWidth, TileDecodeRect);

                    if ((subencodingMask & encHextileForegroundSpecified) != 0)
                    {
                        // Read foreground color
                        hextilePixelData = ReadExactly(_dataSource, rectDataBytesPerPixel);
                        ForegroundColour32Bit = reader.ConvertColorTo32(hextilePixelData, 0);

                        if (ProtocolPixelFormatBigEndian)
                            ForegroundColour32Bit = reader.ConvertPixelFormat(ForegroundColour32Bit, ProtocolPixelFormatBigEndian);
                    }

                    // When subrectangles are present, the next byte is their count (0 to 255), and
                    // all subrectangle bytes are read in one block.
                    if ((subencodingMask & encHextileAnySubrects) != 0)
                    {
                        byte TileSubcount = _dataSource.ReadByte(); // Read tile subrectangles count

                        byte[] SubrectsData = null;

                        // Coloured subrectangles take the wire pixel size plus 2 bytes each; with
                        // 3-byte pixels and 4 subrectangles, 20 bytes are read.
                        if ((subencodingMask & encHextileSubrectsColoured) != 0)
                        {
                            // Coloured subrects: each subrect is (colour, xy, wh)
                            SubrectsData = ReadExactly(_dataSource, (TileSubcount * (2 + rectDataBytesPerPixel)));

                            // SubWeight moves through the block: the colour, then the xy byte,
                            // then the wh byte.
                            int SubWeight = 0;
                            for (int i = 0; i < TileSubcount; i++)
                            {
                                uint SubrectColour = 0;
                                SubrectColour = reader.ConvertColorTo32(SubrectsData, SubWeight);
                                if (ProtocolPixelFormatBigEndian)
                                    SubrectColour = reader.ConvertPixelFormat(SubrectColour, ProtocolPixelFormatBigEndian);
                                SubWeight = SubWeight + rectDataBytesPerPixel;

                                // Positions are relative to the tile. In a tile at (32,16), an xy
                                // byte of 0x3A places the subrectangle at (35,26).
                                int SubRectX = encHextileExtractX(SubrectsData[SubWeight]) + rectPredLeft;
                                int SubRectY = encHextileExtractY(SubrectsData[SubWeight]) + rectPredTop;
                                SubWeight = SubWeight + 1;
                                int SubRectWidth = encHextileExtractWidth(SubrectsData[SubWeight]);
                                int SubRectHeight = encHextileExtractHeight(SubrectsData[SubWeight]);
                                SubWeight = SubWeight + 1;

                                // A subrectangle that would reach past the tile's right or bottom
                                // edge stops decoding with StreamCorruptException before anything
                                // is drawn for it.
                                CheckSubrectInTile(SubRectX, SubRectY, SubRectWidth, SubRectHeight, TileDecodeRect);
                                SSP2007Protocol.RECT SubColourRect = new SSP2007Protocol.RECT(SubRectX, SubRectY, SubRectX + SubRectWidth, SubRectY + SubRectHeight);
                                FillSolidRectAtAlignedDest(SubrectColour, _dest, _destLineWidth, SubColourRect);
                            }
                        }
                        else
                        {
                            // Foreground coloured subrects: each subrect is (xy, wh), NOT (colour, xy, wh)
                            SubrectsData = ReadExactly(_dataSource, TileSubcount * 2);

                            int w = 0;
                            for (int i = 0; i < TileSubcount; i++)
                            {
                                int SubRectX = encHextileExtractX(SubrectsData[w]) + rectPredLeft;
                                int SubRectY = encHextileExtractY(SubrectsData[w]) + rectPredTop;
                                w = w + 1;
                                int SubRectWidth = encHextileExtractWidth(SubrectsData[w]);
                                int SubRectHeight = encHextileExtractHeight(SubrectsData[w]);
                                w = w + 1;

                                CheckSubrectInTile(SubRectX, SubRectY, SubRectWidth, SubRectHeight, TileDecodeRect);
                                SSP2007Protocol.RECT foregroundRect = new SSP2007Protocol.RECT(SubRectX, SubRectY, SubRectX + SubRectWidth, SubRectY + SubRectHeight);
                                FillSolidRectAtAlignedDest(ForegroundColour32Bit, _dest, _destLineWidth, foregroundRect);
                            }
                        }
                    } // (subencodingMask && encHextileAnySubrects)
                } // column margins
            } // row margins
            // Returns true whenever decoding finishes; read errors and bounds failures leave by
            // exceptions, with tiles already decoded kept in the destination.
            return true;
        }

        /// <summary>
        /// BinaryReader.ReadBytes can return fewer bytes at the end of the stream, so a short read
        /// becomes EndOfStreamException.
        /// </summary>
        private static byte[] ReadExactly(BinaryReader DataSource, int Count)
        {
            byte[] data = DataSource.ReadBytes(Count);
            if (data.Length != Count)
                throw new EndOfStreamException();
            return data;
        }

        /// <summary>
        /// Checks only the right and bottom edges; x and y come from a nibble added to the tile
        /// origin, so they cannot fall left of or above the tile.
        /// </summary>
        private static void CheckSubrectInTile(int SubRectX, int SubRectY, int SubRectWidth, int SubRectHeight, RECT Tile)
        {
            if (SubRectX + SubRectWidth > Tile.Right || SubRectY + SubRectHeight > Tile.Bottom)
                throw new StreamCorruptException("Hextile subrectangle exceeds tile bounds");
        }

        /// <summary>
        /// Byte offsets use absolute rectangle coordinates, and the arithmetic is done in long. For
        /// Left=16, Top=0, Right=32, Bottom=16, a stride of 256 and 4-byte pixels: first = 64 and
        /// last = 64 + 15*256 + 64 = 3968, which must not exceed the buffer length.
        /// </summary>
        private void CheckDestinationRange(byte[] Destination, int DestinationLineWidth, RECT Rect)
        {
            long width = (long)Rect.Right - Rect.Left;
            long height = (long)Rect.Bottom - Rect.Top;
            // Empty or inverted rectangles write nothing, so they are accepted without a range
            // check.
            if (width <= 0 || height <= 0)
                return;
            long first = (long)Rect.Top * DestinationLineWidth + (long)Rect.Left * writer.BytesPerPixel;
            long last = first + (height - 1) * DestinationLineWidth + width * writer.BytesPerPixel;
            if (Rect.Top < 0 || Rect.Left < 0 || DestinationLineWidth < 0 || first < 0 || last > Destination.Length)
                throw new StreamCorruptException("Hextile rectangle exceeds destination buffer");
        }

        /// <summary>
        /// Writes the same 32-bit colour through the current writer to every pixel of the
        /// rectangle, one row at a time, stepping the row start by the stride.
        /// </summary>
        private void FillSolidRectAtAlignedDest(uint _color, byte[] _dest, int _destLineWidth, RECT _fillRect)
        {
            CheckDestinationRange(_dest, _destLineWidth, _fillRect);
            int tileWidth = (_fillRect.Right - _fillRect.Left);
            int tileHeight = (_fillRect.Bottom - _fillRect.Top);
            int tileOffsetDest = (_fillRect.Top * _destLineWidth) + (_fillRect.Left * writer.BytesPerPixel);
            for (int line = 0; line < tileHeight; line++)
            {
                for (int pixelOffsetOntoLine = 0; pixelOffsetOntoLine < tileWidth; pixelOffsetOntoLine++)
                {
                    writer.ConvertColor32ToDestination(_color, _dest, tileOffsetDest + (pixelOffsetOntoLine * writer.BytesPerPixel));
                }
                tileOffsetDest += _destLineWidth;
            }
        }

        /// <summary>
        /// Reads exactly width × height wire pixels for the tile and writes them into the
        /// destination rows at the tile's position.
        /// </summary>
        private void CopyPixelsToAlignedDestination(BinaryReader DataSource, byte[] Destination, int DestinationLineWidth, RECT CopyRect, bool ProtocolPixelFormatBigEndian)
        {
            CheckDestinationRange(Destination, DestinationLineWidth, CopyRect);
            int tileWidth = CopyRect.Right - CopyRect.Left;
            int tileHeight = CopyRect.Bottom - CopyRect.Top;
            int tileOffsetDest = (CopyRect.Top * DestinationLineWidth) + (CopyRect.Left * writer.BytesPerPixel);

            // A 16x16 tile of 3-byte wire pixels reads 48 bytes per line, 768 bytes in all.
            int tileLine = tileWidth * reader.BytesPerPixel;
            byte[] tileData = ReadExactly(DataSource, tileLine * tileHeight);

            // A direct block copy is only valid when source and destination pixel sizes match and
            // both the protocol and the destination are little-endian; otherwise every pixel is
            // converted, and swapped as the tile colours are.
            if (reader.BytesPerPixel == writer.BytesPerPixel && !writer.BigEndian && !ProtocolPixelFormatBigEndian)
            {
                for (int Line = 0; Line < tileHeight; Line++)
                {
                    // The entire tile line can be block copied where destination bytes per pixel == read bytes per pixel
                    // and endianness of the pixel is right.
                    Buffer.BlockCopy(tileData, (int)Line * tileLine, Destination, tileOffsetDest, tileLine);
                    tileOffsetDest += DestinationLineWidth;
                }
                return;
            }

            // Line by line, converting pixels where necessary
            for (int Line = 0; Line < tileHeight; Line++)
            {
                for (int PixelOffsetOntoLine = 0; PixelOffsetOntoLine < tileWidth; PixelOffsetOntoLine++)
                {
                    // Each pixel is read to 32 bits, swapped if the protocol is big-endian, then
                    // stored in the writer's layout, so sizes and byte orders may differ between
                    // wire and destination.
                    uint Color32 = reader.ConvertPixelFormat(reader.ConvertColorTo32(tileData, reader.BytesPerPixel * (((int)Line * tileWidth) + PixelOffsetOntoLine)), ProtocolPixelFormatBigEndian);
                    writer.ConvertColor32ToDestination(Color32, Destination, tileOffsetDest + (PixelOffsetOntoLine * writer.BytesPerPixel));
                }
                tileOffsetDest += DestinationLineWidth;
            }
        }

        /// <summary>
        /// Swaps the two bytes: 0x1234 becomes 0x3412.
        /// </summary>
        public static ushort byteSwap(ushort Word)
        {
            return (ushort)(((0xff00 & Word) >> 8) | ((0xff & Word) << 8));
        }

        /// <summary>
        /// Reverses all four bytes: 0x11223344 becomes 0x44332211.
        /// </summary>
        public static uint byteSwap(uint Long)
        {
            return ((0xff000000 & Long) >> 24 | (0xff0000 & Long) >> 8 | (0xff00 & Long) << 8 | (0xff & Long) << 24);
        }
    }

    //
    // Tile colour readers: upscale the raw data on the wire to the internal 32 bit format used by remote console
    //
    class HextileDecoderReader16Bit : HextileDecoderReader
    {
        // Converts 2 bytes to uint32
        public uint ConvertColorTo32(byte[] ColorBytes, int ColorBytesOffset)
        {
            // Read little-endian uint16, zero extend to uint32
            return (BitConverter.ToUInt16(ColorBytes, ColorBytesOffset));
        }
        /// <summary>
        /// A big-endian wire pixel only needs its two bytes swapped; the upper 16 bits stay zero.
        /// </summary>
        public uint ConvertPixelFormat(uint _pixel, bool PixelFormatBigEndian)
        {
            if (PixelFormatBigEndian)
            {
                _pixel = HextileDecoder.byteSwap((ushort)_pixel);
            }
            return _pixel;
        }
        public int BytesPerPixel { get { return 2; } }
    }

    class HextileDecoderReader24Bit : HextileDecoderReader
    {
        // Converts three bytes [2, 1, 0] to uint32
        public uint ConvertColorTo32(byte[] ColorBytes, int ColorBytesOffset)
        {
            // Bytes are taken low-first: 10 20 30 gives 0x302010.
            return (uint)(ColorBytes[2 + ColorBytesOffset] << 16) | (uint)(ColorBytes[1 + ColorBytesOffset] << 8) | ColorBytes[0 + ColorBytesOffset];
        }
        /// <summary>
        /// 24-bit pixels are never swapped, so the big-endian flag has no effect for them.
        /// </summary>
        public uint ConvertPixelFormat(uint _pixel, bool PixelFormatBigEndian)
        {
            return _pixel;
        }
        public int BytesPerPixel { get { return 3; } }
    }

    class HextileDecoderReader32Bit : HextileDecoderReader
    {
        // Converts 4 bytes "as is" as native uint32
        public uint ConvertColorTo32(byte[] ColorBytes, int ColorBytesOffset)
        {
            // If the conversion throws, the colour is returned as 0.
            uint val = 0;
            try
            {
                val = BitConverter.ToUInt32(ColorBytes, ColorBytesOffset);
            }
            catch (Exception)
            {
            }
            return val;
        }
        /// <summary>
        /// Big-endian 32-bit wire pixels have all four bytes reversed.
        /// </summary>
        public uint ConvertPixelFormat(uint _pixel, bool PixelFormatBigEndian)
        {
            if (PixelFormatBigEndian)
            {
                _pixel = HextileDecoder.byteSwap(_pixel);
            }
            return _pixel;
        }
        public int BytesPerPixel { get { return 4; } }
    }

    class HextileDecoderWriterFactory
    {
        /// <summary>
        /// The low bits of the format select the writer and the flag bits set its byte order. An
        /// unknown format throws.
        /// </summary>
        public static HextileDecoderWriter Create(BitmapFormatEnum BitmapFormat)
        {
            HextileDecoderWriter _inst = null;

            switch (BitmapFormat & BitmapFormatEnum.FormatMask)
            {
                case BitmapFormatEnum.RGB16Bit:
                    _inst = new RGBWriter16Bit();
                    break;
                case BitmapFormatEnum.RGB24Bit:
                    _inst = new RGBWriter24Bit();
                    break;
                case BitmapFormatEnum.RGB32Bit:
                    _inst = new RGBWriter32Bit();
                    break;

                // 32 bit writer with a padding first byte (alpha none), big endian by default
                case BitmapFormatEnum.RGB32BitAlphaNoneSkipFirst:
                    _inst = new RGBWriter32BitAlphaNoneSkipFirst();
                    break;
                default:
                    throw new Exception("Unknown bitmap format specified");
            }

            // Big endian destination pixel format

            if ((BitmapFormat & BitmapFormatEnum.FlagMask).HasFlag(BitmapFormatEnum.BigEndian))
                _inst.BigEndian = true;

            // The factory only ever sets BigEndian to true, so the skip-first writer, which starts
            // big-endian, stays big-endian whatever flags are given.
            return _inst;
        }
    }

    //
    // Tile colour pixel writers: 16 bit, 24 bit and 32 bit destination pixels
    //

    // 24 bit pixels as B, G, R
    public class RGBWriter24Bit : HextileDecoderWriter
    {
        /// <summary>
        /// Stores the low three bytes of the colour as blue, green, red; the top byte is dropped
        /// and BigEndian is not consulted.
        /// </summary>
        public void ConvertColor32ToDestination(uint Color32, byte[] DestinationColor, int DestinationColorOffset)
        {
            // Blue
            DestinationColor[DestinationColorOffset] = (byte)(Color32 & 0xff);
            // Green
            DestinationColor[1 + DestinationColorOffset] = (byte)((Color32 & 0xff00) >> 8);
            // Red
            DestinationColor[2 + DestinationColorOffset] = (byte)((Color32 & 0xff0000) >> 16);
        }

        public int BytesPerPixel { get { return 3; } }

        private bool bigEndian = false;
        public bool BigEndian
        {
            get
            {
                return bigEndian;
            }
            set
            {
                bigEndian = value;
            }
        }
    }

    // 32 bit ARGB pixels, little or big endian
    public class RGBWriter32Bit : HextileDecoderWriter
    {
        public void ConvertColor32ToDestination(uint Color32, byte[] DestinationColor, int DestinationColorOffset)
        {
            // Big-endian output stores alpha, red, green, blue; little-endian stores blue, green,
            // red, alpha. 0xFF102030 becomes FF 10 20 30 or 30 20 10 FF.
            if (bigEndian)
            {
                // Blue
                DestinationColor[DestinationColorOffset + 3] = (byte)(Color32 & 0xff);
                // Green
                DestinationColor[DestinationColorOffset + 2] = (byte)((Color32 & 0xff00) >> 8);
                // Red
                DestinationColor[DestinationColorOffset + 1] = (byte)((Color32 & 0xff0000) >> 16);
                // Alpha
                DestinationColor[DestinationColorOffset] = (byte)((Color32 & 0xff000000) >> 24);
            }
            else
            {
                // Blue
                DestinationColor[DestinationColorOffset] = (byte)(Color32 & 0xff);
                // Green
                DestinationColor[DestinationColorOffset + 1] = (byte)((Color32 & 0xff00) >> 8);
                // Red
                DestinationColor[DestinationColorOffset + 2] = (byte)((Color32 & 0xff0000) >> 16);
                // Alpha
                DestinationColor[DestinationColorOffset + 3] = (byte)((Color32 & 0xff000000) >> 24);
            }
        }

        public int BytesPerPixel { get { return 4; } }

        private bool bigEndian = false;
        public bool BigEndian
        {
            get
            {
                return bigEndian;
            }
            set
            {
                bigEndian = value;
            }
        }
    }

    // 16 bit pixels, little or big endian
    public class RGBWriter16Bit : HextileDecoderWriter
    {
        public void ConvertColor32ToDestination(uint Color32, byte[] DestinationColor, int DestinationColorOffset)
        {
            // Stores the low 16 bits of the colour, with the high byte first when big-endian.
            if (bigEndian)
            {
                DestinationColor[DestinationColorOffset] = (byte)((Color32 & 0xff00) >> 8);
                DestinationColor[DestinationColorOffset + 1] = (byte)(Color32 & 0xff);
            }
            else
            {
                DestinationColor[DestinationColorOffset] = (byte)(Color32 & 0xff);
                DestinationColor[1 + DestinationColorOffset] = (byte)((Color32 & 0xff00) >> 8);
            }
        }

        public int BytesPerPixel { get { return 2; } }

        private bool bigEndian = false;
        public bool BigEndian
        {
            get
            {
                return bigEndian;
            }
            set
            {
                bigEndian = value;
            }
        }
    } //RGBWriter16Bit

    // 32 bit pixels with a padding first byte (alpha none), big endian by default
    public class RGBWriter32BitAlphaNoneSkipFirst : HextileDecoderWriter
    {
        private bool bigEndian = false;
        public RGBWriter32BitAlphaNoneSkipFirst()
        {
            // Starts big-endian, unlike the other writers.
            bigEndian = true;
        }

        /// <summary>
        /// The first byte is always 0. Big-endian gives 0, red, green, blue; otherwise 0, blue,
        /// green, red. The top byte of the colour is never written.
        /// </summary>
        public void ConvertColor32ToDestination(uint Color32, byte[] DestinationColor, int DestinationColorOffset)
        {
            if (bigEndian)
            {
                DestinationColor[DestinationColorOffset] = 0;
                DestinationColor[1 + DestinationColorOffset] = (byte)((Color32 & 0xff0000) >> 16);
                DestinationColor[2 + DestinationColorOffset] = (byte)((Color32 & 0xff00) >> 8);
                DestinationColor[3 + DestinationColorOffset] = (byte)(Color32 & 0xff);
            }
            else
            {
                DestinationColor[DestinationColorOffset] = 0;
                DestinationColor[3 + DestinationColorOffset] = (byte)((Color32 & 0xff0000) >> 16);
                DestinationColor[2 + DestinationColorOffset] = (byte)((Color32 & 0xff00) >> 8);
                DestinationColor[1 + DestinationColorOffset] = (byte)(Color32 & 0xff);
            }
        }

        public int BytesPerPixel
        {
            get
            {
                return 4;
            }
        }

        public bool BigEndian
        {
            get
            {
                return bigEndian;
            }
            set
            {
                bigEndian = value;
            }
        }
    }
}
