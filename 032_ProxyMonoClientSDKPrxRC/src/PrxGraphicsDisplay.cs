using System.Collections.Generic;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    /// <summary>
    /// Define IPrxGraphicsDisplay Interface
    /// </summary>
    public interface PrxGraphicsDisplay
    {

        /// <summary>
        /// Sets the display as jpeg data unsafe.
        /// </summary>
        /// <param name="JPEGImageData">The jpeg data.</param>
        /// <param name="Rect">Rectangle defining position of the jpeg data in final image</param>        
        void SetDisplayJPEG(byte[] JPEGImageData, SSP2007Protocol.RECT Rect);
        
        /// <summary>
        /// Sets the display bitmap.
        /// </summary>
        /// <param name="BitmapFormat">Format of raw image data</param>
        /// <param name="RawImageData">The raw image data.</param>
        /// <param name="Rect">Rectangle defining position of the image data in final image</param>
        void SetDisplayBitmap(byte[] RawImageData, SSP2007Protocol.RECT Rect, BitmapFormatEnum BitmapFormat);
        void SetDesktopClipRegion(SSP2007Protocol.RECT ScreenBoundsRectangle, List<SSP2007Protocol.RECT> ClipRegionRectangles);
        /// <summary>
        /// nID is the key that a later SetCurrentCursor call uses to select this shape.
        /// </summary>
        void DefineCursor(int nID, SSP2007Protocol.CURSORSHAPE16 CursorShape, bool IsAlphaBlended, int CursorVersion);
        void SetCurrentCursor(int ShapeID);
        void MoveCursor(int X, int Y, bool FlagSameAsMaster);
        void SetCaretPosition(SSP2007Protocol.RECT caretRect);
        void MoveRect(SSP2007Protocol.POINT from, SSP2007Protocol.RECT to);
        void SetGraphicsMode(int Width, int Height, int BytesPerPixel);
        BitmapFormatEnum GetBitmapFormat(int BytesPerPixel);
        void SetTextMode(int Rows, int Columns);
        /// <summary>
        /// Receives the whole text buffer, row by row; Render and then ScreenComplete follow.
        /// </summary>
        void SetTextScreenData(CHARATTR[] ScreenData);
        void Render();
        /// <summary>
        /// DisableRender and EnableRender come in pairs around batches of updates.
        /// </summary>
        void DisableRender();
        void EnableRender();
        void ScreenComplete();
    }
}
