/*
 * Keeps a row-major grid of character and attribute cells for a text-mode host screen and pushes
 * it to a PrxGraphicsDisplay. The constructor sizes the grid from the column and row counts and
 * switches the display to text mode. PutRow, PutMessage and the scroll methods all write through
 * SetRow, which clips to the grid and marks the row dirty. EndOfScreen logs a dump of the grid,
 * hands the whole array to the display, then renders and signals completion. A cell's index is row
 * * totalColumns + column.
 */
using System;
using Proxy.Mono.ClientSDK.PrxRC.DOSProtocol;

namespace Proxy.Mono.ClientSDK.PrxRC
{
    class TextHostScreen
    {
        private uint totalColumns;
        private uint totalRows;

        /// <summary>
        /// Scan line count from ModeToHeight, at least 1.
        /// </summary>
        private uint cursorHeight;

        private PrxGraphicsDisplay display;
        private CHARATTR[] screenData;
        /// <summary>
        /// One flag per row, set by SetRow.
        /// </summary>
        private bool[] dirtyWorkRows;

        public TextHostScreen(PrxGraphicsDisplay Display, byte Mode, byte NumberOfColumns, byte NumberOfRows)
        {
            totalColumns = NumberOfColumns;
            totalRows = NumberOfRows;
            display = Display;

            cursorHeight = ModeToHeight(Mode);
            // uint product; e.g. 80 columns by 25 rows gives 2000 cells.
            screenData = new CHARATTR[totalRows * totalColumns];
            dirtyWorkRows = new bool[totalRows];

            display.SetTextMode(NumberOfRows, NumberOfColumns);
        }
                
        public void PutRow(uint Row, byte[] Data, uint StartColumn, uint NumberOfColumns)
        {
            SetRow(Row, Data, StartColumn, NumberOfColumns);
        }

        public uint Columns
        {
            get { return totalColumns; } 
        }

        public uint Rows
        {
            get { return totalRows; } 
        }

        public void EndOfScreen()
        {
            string screenDump = "";
            for(int r = 0; r < totalRows; r++)
            {
                for(int c = 0; c < totalColumns; c++)
                {
                    char ascii = (char)screenData[r*totalColumns+c].ch;
                    byte attrs = screenData[r*totalColumns+c].attr;
                    // Zero characters print as '.' so the log stays readable; each cell prints as
                    // its character then its attribute in two hex digits, e.g. A[07].
                    if (ascii == (char)0)
                    {
                        ascii = '.';
                    }

                    screenDump += string.Format("{0}[{1:x2}]", ascii, attrs);
                }

                screenDump += "\n";
            }
            Debug.Log.WriteInfo(0x800000UL, "{0}", screenDump);

            // The display gets the whole grid before Render and ScreenComplete are called.
            display.SetTextScreenData(screenData);
            display.Render();
            display.ScreenComplete();
        }

        /// <summary>
        /// Scrolls the TextScreen up by copying the destination row's bytes into the source row.  
        /// </summary>
        /// <param name="row">Row to be scrolled.  Does the copy down into this row.</param>
        public void ScrollUp(uint row)
        {
            // Copies row+1 into row; for the last row, GetRow returns null and SetRow leaves the
            // row unchanged.
            SetRow(row, GetRow(row+1), 0, totalColumns);
        }

        public void ScrollDown(uint row)
        {
            // For row 0, row-1 wraps to uint.MaxValue, so GetRow returns null and nothing changes.
            SetRow(row, GetRow(row-1), 0, totalColumns);
        }

        public void PutCursorPosition(byte Row, byte Column)
        {
        }

        public void PutCursorMode(ushort CurosrMode)
        {
        }

        public void PutMessage(uint Row, uint StartColumn, byte Attribute, string Msg)
        {
            // Text is cut to 80 characters, and each char is cast to byte, keeping only its low 8
            // bits; the 160-byte buffer holds two bytes per character.
            const int ColumnLimit = 80;
            uint numberOfChars = (uint)Math.Min(ColumnLimit, Msg.Length);
            byte[] rowData = new byte[160];
            for(int i = 0; i < numberOfChars; i++)
            {
                rowData[i*2] = (byte)Msg[i];
                rowData[i*2+1] = Attribute;
            }

            // The character count is passed as the column count, and SetRow clips it further to
            // the columns left after StartColumn.
            PutRow(Row, rowData, StartColumn, numberOfChars);
        }
                
        private uint ModeToHeight(byte mode)
        {
            // For a byte mode, the shifted high byte is 0, so mode 7 gives a height of 7 and mode
            // 0 is raised to 1.
            uint maxscan = (uint)(mode & 0xFF);
            uint minscan = (uint)((mode & 0xFF00) >> 8);
            return Math.Max(1, maxscan - minscan);
        }

        private void SetRow(uint Row, byte[] Data, uint StartColumn, uint ColumnsToCopy)
        {
            if (Data == null)
            {
                return;
            }

            // Writes that start outside the grid are dropped without error.
            if ((Row >= totalRows) || (StartColumn >= totalColumns))
            {
                // invalid screen write command.  do nothing.
                return;
            }

            // Clips the copy at the row end: StartColumn 70 with 20 columns on an 80-column screen
            // copies 10.
            if (ColumnsToCopy > totalColumns - StartColumn)
            {
                ColumnsToCopy = (totalColumns - StartColumn);
            }

            CHARATTR ca = new CHARATTR();
            uint offset = (Row * totalColumns) + StartColumn;
            // Stops when either the requested columns or the complete byte pairs in Data run out;
            // an odd trailing byte is ignored.
            for (int i = 0; i + 1 < Data.Length && i < ColumnsToCopy * 2; i += 2)
            {
                ca.ch = Data[i];
                ca.attr = Data[i + 1];
                screenData[offset++] = ca;
            }
            dirtyWorkRows[Row] = true;
        }

        private byte[] GetRow(uint Row)
        {
            if (Row >= totalRows)
            {
                return null;
            }

            // Two bytes per cell, character then attribute, the same layout SetRow reads, so a row
            // can round-trip through GetRow and SetRow.
            byte[] retVal = new byte[totalColumns*2];
            
            uint offset = Row * totalColumns;
            for (int i = 0; i < totalColumns; i++)
            {
                retVal[i * 2] = screenData[offset + i].ch;
                retVal[i * 2 + 1] = screenData[offset + i].attr;
            }

            return retVal;
        }
    }      
}
