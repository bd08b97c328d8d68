/*
 * Decodes the server's screen command stream for the SSP2007 mode and drives a PrxGraphicsDisplay
 * from it. InterpretNextCommand reads an opcode byte and a 32-bit length, then dispatches to a
 * handler that reads its own fixed-size struct through ReadIntoStruct, plus any payload. Each call
 * therefore leaves the reader at the start of the next command. DoEnable must come first, because
 * displayConfig supplies the resolution and bytes per pixel that later steps use. Screen
 * rectangles may arrive in pieces: partialRect and receiveBuffer carry the bytes across calls
 * until the rectangle is complete and goes to RenderScreenRectangle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Proxy.Mono.Transport.PrxNetClient.Asf;

namespace Proxy.Mono.ClientSDK.PrxRC
{
	public class InboundHandlerSSP2007 : InboundHandler
	{
		private SSP2007Protocol.SSP2007_DISPLAY_CONFIG displayConfig;
		/// <summary>
		/// Header of the rectangle being assembled. PartSize counts the bytes received so far,
		/// measured against RectSize.
		/// </summary>
		private SSP2007Protocol.SSP2007_SCREEN_PARTIAL_RECT_START partialRect;

		private byte[] receiveBuffer = null;
		private BinaryReader reader = null;
		private PrxGraphicsDisplay display = null;
		private HextileDecoder hextileDecoder;

		public InboundHandlerSSP2007(Stream InStream, PrxGraphicsDisplay Display)
		{
			Debug.Log.WriteInfo(0x800000ul, "InboundHandlerSSP2007 construct");

			reader = new BinaryReader(InStream);
			receiveBuffer = null;

			display = Display;
			// Formats for 2, 3 and 4 bytes per pixel, the same argument RenderScreenRectangle
			// later passes to GetBitmapFormat.
			hextileDecoder = new HextileDecoder(Display.GetBitmapFormat(2),
					Display.GetBitmapFormat(3),
					Display.GetBitmapFormat(4));
		}

		/// <summary>
		/// Reads exactly one command. It always returns UMSC, the mode InboundManager maps to this
		/// handler, so it never causes a handler switch. An unknown opcode throws
		/// StreamCorruptException instead of being skipped. count is the header's length field;
		/// only DoPointerShape compares it with what it reads.
		/// </summary>
		public ScreenProtocol InterpretNextCommand()
		{
			ScreenProtocol retval = ScreenProtocol.UMSC;

			SSP2007Protocol.Opcode opcode = (SSP2007Protocol.Opcode)reader.ReadByte();
			uint count = reader.ReadUInt32();

			Debug.Log.WriteInfo(0x800000ul, "InboundHandlerSSP2007.InterpretNextCommand opc = {0} (0x{1:x}) len={2}", opcode.ToString(), opcode, count);

			switch (opcode) {

				case SSP2007Protocol.Opcode.OPC_SSP2007_ENABLE:
					DoEnable(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_START_PARTIAL_SCREENDATA:
					DoStartPartialScreenData(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_CONTINUE_PARTIAL_SCREENDATA:
					DoContinuePartialScreenData(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_SETDESKTOPCLIPRGN:
					DoSetDesktopClipRgn(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_POINTER_POSITION:
					DoPointerPosition(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_POINTER_SHAPE:
					DoPointerShape(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_POINTER_SHAPE_CACHED:
					DoPointerShapeCached(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_SCREENCOMPLETE:
					DoScreenComplete(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_METADATA:
					DoMetadata(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_MOVE_RECT:
					DoMoverect(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_SUPPORTS_MULTI_MONITOR:
					DoSupportsMultiMonitor(count);
					break;

				case SSP2007Protocol.Opcode.OPC_SSP2007_SUPPORTS_MONITOR_SWITCH:
					DoSupportsMonitorSwitch(count);
					break;

				default:
					throw new StreamCorruptException(String.Format("Unsupported opcode {0}", opcode));

			}

			return retval;
		}

		private void DoEnable(uint count)
		{
			ReadIntoStruct(out displayConfig);
			// Bits per pixel are divided by 8 with integer division. Example: 1024×768 at 32 bits
			// gives 1024*768*4 = 3,145,728 bytes.
			receiveBuffer = new byte[displayConfig.dpVertRes * displayConfig.dpHorzRes * (displayConfig.nBitsPerPixel / 8)];
			display.SetGraphicsMode((int)displayConfig.dpHorzRes, (int)displayConfig.dpVertRes, (int)(displayConfig.nBitsPerPixel / 8));
		}

		/// <summary>
		/// Reads a count and then that many RECTs. The first is treated as the whole desktop and
		/// the rest as monitors. All rectangles are read before the count check so the stream stays
		/// aligned; a count of zero returns without touching the display.
		/// </summary>
		private void DoSetDesktopClipRgn(uint count)
		{
			uint rectCount = 0;
			rectCount = reader.ReadUInt32();

			List<SSP2007Protocol.RECT> allScreens = new List<SSP2007Protocol.RECT>();

			for (int i = 0; i < rectCount; i++) {
				SSP2007Protocol.RECT screen;
				ReadIntoStruct(out screen);
				allScreens.Add(screen);
			}

			if (rectCount < 1) return;

			List<SSP2007Protocol.RECT> monitors = new List<SSP2007Protocol.RECT>();
			SSP2007Protocol.RECT monitor = new SSP2007Protocol.RECT();
			int left = allScreens[0].Left;
			int right = allScreens[0].Right;
			int top = allScreens[0].Top;
			int bottom = allScreens[0].Bottom;

			// Right and Bottom of later entries are added to Left and Top. Example: {1920, 0,
			// 1280, 1024} becomes {1920, 0, 3200, 1024}. Only these entries go into monitors, so a
			// single rectangle yields an empty list.
			for (int i = 1; i < (int)rectCount; i++) {
				monitor.Left = allScreens[i].Left;
				monitor.Top = allScreens[i].Top;
				monitor.Right = allScreens[i].Right + monitor.Left;
				monitor.Bottom = allScreens[i].Bottom + monitor.Top;
				monitors.Add(monitor);

				if (monitor.Left < left) {
					left = monitor.Left;
				}
				if (monitor.Right > right) {
					right = monitor.Right;
				}
				if (monitor.Top < top) {
					top = monitor.Top;
				}
				if (monitor.Bottom > bottom) {
					bottom = monitor.Bottom;
				}
			}

			// A differing bounding box is only logged; processing continues either way.
			if (left != allScreens[0].Left || right != allScreens[0].Right || top != allScreens[0].Top || bottom != allScreens[0].Bottom) {
				Debug.Log.WriteInfo(0x800000ul, "ID_ONHOSTMULTIMONWARNING");
			}

			// The outer clip rectangle comes from displayConfig's resolution, not from the first
			// received rectangle.
			display.SetDesktopClipRegion(new SSP2007Protocol.RECT(0, 0, (int)displayConfig.dpHorzRes, (int)displayConfig.dpVertRes), monitors);
		}

		private void DoPointerShape(uint count)
		{
			SSP2007Protocol.SSP2007_POINTER_SHAPE shape;
			ReadIntoStruct(out shape);
			// Expected mask size is height × mono row bytes, plus height × colour row bytes for a
			// colour cursor, or doubled otherwise. Example: height 32 and 4 mono bytes give 128,
			// or 256 when monochrome.
			int ourSize = shape.data.csHeight * shape.data.csMonoWidthBytes;
			if (shape.data.isColorCursor != 0) {
				ourSize += (shape.data.csHeight * shape.data.csColorWidthBytes);
			}
			else {
				ourSize *= 2;
			}

			int headerSize = Marshal.SizeOf(typeof(SSP2007Protocol.SSP2007_POINTER_SHAPE));
			int actualDataSize = ourSize;
			if (ourSize != (count - headerSize)) {
				// Don't multiply the size if it is actually given to us.
				actualDataSize = shape.data.csDataSize;
			}

			// The first check throws unless the header's csDataSize exactly fits count, and it is
			// waived once the computed size reaches 65536. The second check requires the size
			// actually read plus the header to equal count.
			if ((shape.data.csDataSize + headerSize != count) && (ourSize < 65536)) {
				throw new EndOfStreamException();
			}

			if (actualDataSize + headerSize != count) {
				throw new EndOfStreamException();
			}

			// The buffer is ourSize long. The received bytes fill its front, and any shorter
			// payload leaves the tail zero.
			byte[] mouseShape = new byte[ourSize];
			if (actualDataSize < ourSize) {
				for (int i = actualDataSize; i < ourSize; i++) {
					mouseShape[i] = 0;
				}
			}

			byte[] DataBuffer = reader.ReadBytes(actualDataSize);
			ValidateReadCount(DataBuffer, actualDataSize);

			Array.Copy(DataBuffer, mouseShape, actualDataSize);

			// Caching under shapeID lets a later POINTER_SHAPE_CACHED command select this shape
			// without resending its bits.
			CachePointerShape((int)shape.data.shapeID, shape.data, mouseShape);
			display.SetCurrentCursor((int)shape.data.shapeID);

			display.MoveCursor((int)shape.hdr.PosX, (int)shape.hdr.PosY, shape.hdr.Flags.HasFlag(SSP2007Protocol.MOUSE_CONTROL_FLAGS.MOUSE_CONTROL_SAME_AS_MASTER));
		}

		/// <summary>
		/// Rejects a first part larger than the whole rectangle, allocates RectSize bytes and
		/// copies the part in. If that part is already the whole rectangle, it renders immediately.
		/// Example: RectSize 10000 and PartSize 4000 leave 6000 bytes for continuations.
		/// </summary>
		private void DoStartPartialScreenData(uint count)
		{
			ReadIntoStruct(out partialRect);
			if (partialRect.PartSize > partialRect.RectSize) {
				throw new StreamCorruptException(String.Format("Partial screen data size {0} exceeds rectangle size {1}", partialRect.PartSize, partialRect.RectSize));
			}
			receiveBuffer = new byte[partialRect.RectSize];
			if (partialRect.PartSize > 0) {
				byte[] DataBuffer = reader.ReadBytes((int)partialRect.PartSize);
				ValidateReadCount(DataBuffer, partialRect.PartSize);
				Buffer.BlockCopy(DataBuffer, 0, receiveBuffer, 0, DataBuffer.Length);

				if (partialRect.PartSize == partialRect.RectSize) {
					SSP2007Protocol.SSP2007_SCREEN_RECT rect = new SSP2007Protocol.SSP2007_SCREEN_RECT();

					rect.RectSize = partialRect.RectSize;
					rect.RectInfo = partialRect.RectInfo;
					rect.PictureType = partialRect.PictureType;
					rect.ulBitmapID = partialRect.ulBitmapID;

					RenderScreenRectangle(receiveBuffer, rect);
					partialRect = new SSP2007Protocol.SSP2007_SCREEN_PARTIAL_RECT_START();
				}
			}
		}

		/// <summary>
		/// The guards throw when no buffer exists or when the part would overrun RectSize or the
		/// buffer. Each part is appended at offset PartSize. Example: with 4000 bytes held, a
		/// 6000-byte part lands at offset 4000, the total reaches 10000 and the rectangle renders.
		/// A zero-size part reads nothing.
		/// </summary>
		private void DoContinuePartialScreenData(uint count)
		{
			SSP2007Protocol.SSP2007_SCREEN_PARTIAL_RECT_CONTINUE continueRect;
			ReadIntoStruct(out continueRect);

			if (continueRect.PartSize > 0) {
				if (receiveBuffer == null ||
				    partialRect.PartSize > partialRect.RectSize ||
				    continueRect.PartSize > partialRect.RectSize - partialRect.PartSize ||
				    partialRect.RectSize > receiveBuffer.Length) {
					throw new StreamCorruptException(String.Format("Unexpected partial screen data of size {0}", continueRect.PartSize));
				}
				byte[] DataBuffer = reader.ReadBytes((int)continueRect.PartSize);
				ValidateReadCount(DataBuffer, continueRect.PartSize);
				Buffer.BlockCopy(DataBuffer, 0, receiveBuffer, (int)partialRect.PartSize, (int)continueRect.PartSize);
				partialRect.PartSize += continueRect.PartSize;

				if (partialRect.PartSize == (partialRect.RectSize)) {
					SSP2007Protocol.SSP2007_SCREEN_RECT rect = new SSP2007Protocol.SSP2007_SCREEN_RECT();

					rect.RectSize = partialRect.RectSize;
					rect.RectInfo = partialRect.RectInfo;
					rect.PictureType = partialRect.PictureType;
					rect.ulBitmapID = partialRect.ulBitmapID;

					RenderScreenRectangle(receiveBuffer, rect);
					// Clearing the buffer makes any stray continuation fail the null check until
					// the next start.
					receiveBuffer = null;
					partialRect = new SSP2007Protocol.SSP2007_SCREEN_PARTIAL_RECT_START();
				}
			}
		}

		public void DoPointerPosition(uint count)
		{
			SSP2007Protocol.SSP2007_POINTER_POSITION position;
			ReadIntoStruct(out position);

			display.MoveCursor((int)position.PosX, (int)position.PosY, position.Flags.HasFlag(SSP2007Protocol.MOUSE_CONTROL_FLAGS.MOUSE_CONTROL_SAME_AS_MASTER));
			Debug.Log.WriteInfo(0x800000ul, "MOVE MOUSE: {0} {1}", position.PosX, position.PosY);
		}

		/// <summary>
		/// Reuses a shape stored earlier by DoPointerShape; no bitmap bytes follow the header.
		/// </summary>
		private void DoPointerShapeCached(uint count)
		{
			SSP2007Protocol.SSP2007_POINTER_SHAPE_CACHED shape;
			ReadIntoStruct(out shape);

			display.SetCurrentCursor((int)shape.shapeID);
			display.MoveCursor((int)shape.hdr.PosX, (int)shape.hdr.PosY, shape.hdr.Flags.HasFlag(SSP2007Protocol.MOUSE_CONTROL_FLAGS.MOUSE_CONTROL_SAME_AS_MASTER));
			Debug.Log.WriteInfo(0x800000ul, "MOVE MOUSE: {0} {1}", (int)shape.hdr.PosX, (int)shape.hdr.PosY);
		}

		private void DoScreenComplete(uint count)
		{
			display.Render();
			display.ScreenComplete();
		}

		/// <summary>
		/// Metadata opcode 32 is read as a caret-position struct and passed to the display. For any
		/// other opcode, DataSize bytes are read and dropped so the reader stays aligned on the
		/// next command.
		/// </summary>
		private void DoMetadata(uint count)
		{
			SSP2007Protocol.SSP2007_METADATA metadata;
			ReadIntoStruct(out metadata);

			Debug.Log.WriteInfo(0x800000ul, "METADATA: Opcode({0}), Size({1} bytes)", metadata.MetadaOpcode, metadata.DataSize);

			if (metadata.MetadaOpcode == 32) {
				SSP2007Protocol.SSP2007_CARET_POSITION caretPosition;
				ReadIntoStruct(out caretPosition);
				Debug.Log.WriteInfo(0x800000ul, "METADATA Caret Position: {0}x{1} - {2}x{3}",
					caretPosition.CaretRect.Left, caretPosition.CaretRect.Top, caretPosition.CaretRect.Right, caretPosition.CaretRect.Bottom);
				display.SetCaretPosition(caretPosition.CaretRect);
			}
			else if (metadata.DataSize > 0) {
				byte[] DataBuffer = reader.ReadBytes((int)metadata.DataSize);
				ValidateReadCount(DataBuffer, (int)metadata.DataSize);
			}
		}

		private void DoMoverect(uint count)
		{
			SSP2007Protocol.SSP2007_MOVE_RECT moveRect;
			ReadIntoStruct(out moveRect);

			Debug.Log.WriteInfo(0x800000ul, "MOVERECT: {0}x{1} to {2}x{3} - {4}x{5}", moveRect.from.X, moveRect.from.Y,
				moveRect.to.Left, moveRect.to.Top,
				moveRect.to.Right, moveRect.to.Bottom);

			display.MoveRect(moveRect.from, moveRect.to);
			display.Render();
		}

		/// <summary>
		/// The flag is read only to keep the stream aligned and is logged; DoSupportsMonitorSwitch
		/// does the same.
		/// </summary>
		private void DoSupportsMultiMonitor(uint count)
		{
			SSP2007Protocol.SSP2007_BOOLEAN_FLAG flag;
			ReadIntoStruct(out flag);

			Debug.Log.WriteInfo(0x800000ul, "SUPPORTS_MULTI_MONITOR: {0})", flag.Flag != 0);
		}

		private void DoSupportsMonitorSwitch(uint count)
		{
			SSP2007Protocol.SSP2007_BOOLEAN_FLAG flag;
			ReadIntoStruct(out flag);

			Debug.Log.WriteInfo(0x800000ul, "SUPPORTS_MONITOR_SWITCH: {0})", flag.Flag != 0);
		}

		/// <summary>
		/// Types with neither flag are logged and dropped, and their bytes have already been
		/// consumed. JPEG takes precedence when both flags are set. Hextile data is decoded into a
		/// fresh buffer in rectangle-local coordinates and then placed at RectInfo.
		/// </summary>
		private void RenderScreenRectangle(byte[] Buf, SSP2007Protocol.SSP2007_SCREEN_RECT Rect)
		{
			if (!Rect.PictureType.HasFlag(SSP2007Protocol.PICTURE_TYPE.PICTURETYPE_JPEG) &&
			    !Rect.PictureType.HasFlag(SSP2007Protocol.PICTURE_TYPE.PICTURETYPE_HEXTILE)) {

				Debug.Log.WriteInfo(0x800000ul, "UNKNOWN/UNSUPPORTED PICTURE TYPE: {0}", Rect.PictureType);
				return;
			}

			int width = (Rect.RectInfo.Right - Rect.RectInfo.Left);
			int height = (Rect.RectInfo.Bottom - Rect.RectInfo.Top);
			int bytesPerPixel = (int)(displayConfig.nBitsPerPixel / 8);
			// Example: a 64×32 rectangle at 32 bits per pixel gives a pitch of 256 bytes per row.
			long pitch = width * bytesPerPixel;

			if (Rect.PictureType.HasFlag(SSP2007Protocol.PICTURE_TYPE.PICTURETYPE_JPEG)) {
				display.SetDisplayJPEG(Buf, Rect.RectInfo);
			}
			else if (Rect.PictureType.HasFlag(SSP2007Protocol.PICTURE_TYPE.PICTURETYPE_HEXTILE)) {

				byte[] destBuffer = hextileDecoder.GenerateDestinationBuffer(width, height, bytesPerPixel);

				using (var bufferStream = new MemoryStream(Buf)) {
					using (var binaryReader = new BinaryReader(bufferStream)) {
						hextileDecoder.DecodeHextiles(bytesPerPixel, binaryReader, destBuffer, destBuffer.Length, (int)pitch, new SSP2007Protocol.RECT(0, 0, width, height), false);
						display.SetDisplayBitmap(destBuffer, Rect.RectInfo, display.GetBitmapFormat(bytesPerPixel));
					}
				}
			}

			display.Render();
		}
		/// <summary>
		/// Converts the wire shape into CURSORSHAPE16 form and defines it under ShapeID. A negative
		/// computed mask length returns without defining anything. The monochrome case counts two
		/// mask rows per line.
		/// </summary>
		private void CachePointerShape(int ShapeID, SSP2007Protocol.SSP2007_POINTER_SHAPE_DATA Shape, byte[] MouseShapeData)
		{
			SSP2007Protocol.CURSORSHAPE16 cursShape;
			int csDataSize = 6;
			int monoMaskShapeDataLength = Shape.isColorCursor != 0 ? Shape.csHeight * Shape.csMonoWidthBytes : Shape.csHeight * 2 * Shape.csMonoWidthBytes;
			int colorMaskShapeDataLength = Shape.csHeight * Shape.csColorWidthBytes;

			if ((monoMaskShapeDataLength < 0) || (colorMaskShapeDataLength < 0)) {
				return;
			}

			// Convert the cursor shape to the generic shape format.
			cursShape.csHotX = (short)Shape.csHotX;
			cursShape.csHotY = (short)Shape.csHotY;
			cursShape.csWidth = (short)Shape.csWidth;
			cursShape.csHeight = (short)Shape.csHeight;

			if (Shape.isColorCursor != 0) // If a color cursor ...
			{
				cursShape.csPlanes = (byte)Shape.csColorPlanes;
				cursShape.csBitsPixel = (byte)Shape.csColorBitsPixel;
				cursShape.csMaskWidthBytes = (short)Shape.csMonoWidthBytes;
			}
			else
			{
				cursShape.csPlanes = (byte)Shape.csMonoPlanes;
				cursShape.csBitsPixel = (byte)Shape.csMonoBitsPixel;
				cursShape.csMaskWidthBytes = (short)Shape.csMonoWidthBytes;
			}

			cursShape.csBits = MouseShapeData;
			display.DefineCursor(ShapeID, cursShape, false, csDataSize);
		}

		/// <summary>
		/// Reads exactly Marshal.SizeOf(T) bytes. Each protocol struct's marshalled size must
		/// therefore match its wire size, or every later command is misread.
		/// </summary>
		private void ReadIntoStruct<T>(out T StructureObj)
		{
			int structSize = Marshal.SizeOf(typeof(T));
			byte[] objBuf = reader.ReadBytes(structSize);
			ValidateReadCount(objBuf, structSize);
			StructureObj = Util.BufferToStruct<T>(objBuf);
		}

		private void ValidateReadCount(byte[] Buffer, int ExpectedSize)
		{
			ValidateReadCount(Buffer, (uint)ExpectedSize);
		}

		/// <summary>
		/// BinaryReader.ReadBytes returns fewer bytes instead of throwing at the end of the stream.
		/// This check turns such a short read into EndOfStreamException, which InboundManager does
		/// not report while stopping.
		/// </summary>
		private void ValidateReadCount(byte[] Buffer, uint ExpectedSize)
		{
			if (Buffer.Length != ExpectedSize)
			{
				throw new EndOfStreamException();
			}
		}
	}
}
