/*
 * Collects damaged rectangles on a grid of fixed-size cells over a base rectangle and returns them
 * as a small set of merged rectangles. Each addition is widened to whole cells and marks them in a
 * byte grid; the first ten snapped rectangles are also kept in a list. For ten or fewer additions,
 * GetUpdatedRectangles unions that list in a GDI+ Region; for more, it builds one rectangle per
 * marked cell, joins horizontal runs, and on Windows normalizes them through a gdi32 region.
 * Results are finished by joining vertical stacks, and reading clears the grid and list except
 * where null is returned.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	public class UpdatesOnGrid
	{
		/// <summary>
		/// Up to this many additions the exact snapped rectangles are unioned; beyond it only the
		/// cell grid is used.
		/// </summary>
		private const int MAX_RECTS_FOR_REGULAR_REGION = 10;
		/// <summary>
		/// Region data type for a plain rectangle list, written to RGNDATAHEADER.iType.
		/// </summary>
		private const uint RDH_RECTANGLES = 1;

		private readonly Rectangle BaseRect;
		private readonly int CellWidth;
		private readonly int CellHeight;
		private readonly int GridWidth;
		private readonly int GridHeight;
		private readonly int LastCellWidth;
		private readonly int LastCellHeight;
		private readonly int LastWholeCellX;
		private readonly int LastWholeCellY;
		/// <summary>
		/// One byte per cell in row-major order; nonzero means damaged.
		/// </summary>
		private readonly byte[] Grid;

		private int NumberOfAddedRectangles;
		/// <summary>
		/// Holds at most MAX_RECTS_FOR_REGULAR_REGION entries, so its capacity is set one above
		/// that.
		/// </summary>
		private List<Rectangle> ShortListOfAddedRectangles;

		/// <summary>
		/// gdi32 entry points, called only on Windows by the optimized path.
		/// </summary>
		[DllImport("gdi32.dll", EntryPoint = "GetRegionData")]
		public static extern uint GetRegionData([In] IntPtr hrgn, uint nCount, IntPtr lpRgnData);

		[DllImport("gdi32.dll", EntryPoint = "ExtCreateRegion")]
		public static extern IntPtr ExtCreateRegion([In] IntPtr lpx, uint nCount, [In] IntPtr lpData);

		[DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
		public static extern int DeleteObject(IntPtr hObject);

		public UpdatesOnGrid(Rectangle gridRect, int cellWidth, int cellHeight)
		{
			BaseRect = gridRect;
			CellWidth = cellWidth;
			CellHeight = cellHeight;

			// Cell counts round up so a partial edge cell still counts: a width of 100 with
			// 32-pixel cells gives (100+31)/32 = 4 columns.
			GridWidth = (BaseRect.Width + CellWidth - 1) / CellWidth;
			GridHeight = (BaseRect.Height + CellHeight - 1) / CellHeight;

			// Width of the partial last column, 0 when the width divides evenly; 100 % 32 = 4.
			LastCellWidth = BaseRect.Width % CellWidth;
			LastCellHeight = BaseRect.Height % CellHeight;

			// Index of the last full column: with the partial column above it is 4 - 2 = 2.
			LastWholeCellX = LastCellWidth == 0 ? GridWidth - 1 : GridWidth - 2;
			LastWholeCellY = LastCellHeight == 0 ? GridHeight - 1 : GridHeight - 2;

			Grid = new byte[GridWidth * GridHeight];

			NumberOfAddedRectangles = 0;
			ShortListOfAddedRectangles = new List<Rectangle>(MAX_RECTS_FOR_REGULAR_REGION + 1);
		}

		/// <summary>
		/// Rounds left and top down and right and bottom up to cell borders measured from BaseRect,
		/// then clamps right and bottom to BaseRect. With BaseRect 0,0,100,100 and 32-pixel cells,
		/// (10,40)-(50,70) becomes (0,32)-(64,96). Division truncates toward zero, so a left or top
		/// up to one cell before BaseRect rounds to the BaseRect edge, not down.
		/// </summary>
		public Rectangle SnapToGrid(Rectangle rect)
		{
			int left = BaseRect.Left + (rect.Left - BaseRect.Left) / CellWidth * CellWidth;
			int top = BaseRect.Top + (rect.Top - BaseRect.Top) / CellHeight * CellHeight;
			int right = BaseRect.Left + (rect.Right - BaseRect.Left + CellWidth - 1) / CellWidth * CellWidth;
			int bottom = BaseRect.Top + (rect.Bottom - BaseRect.Top + CellHeight - 1) / CellHeight * CellHeight;

			right = Math.Min(right, BaseRect.Right);
			bottom = Math.Min(bottom, BaseRect.Bottom);

			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		/// <summary>
		/// Converts a pixel rectangle to cell indices with exclusive right and bottom, rounding
		/// outward: (0,32)-(64,96) gives columns 0 to 2 and rows 1 to 3, meaning cells x 0..1, y
		/// 1..2.
		/// </summary>
		public Rectangle BaseRectToGridRect(Rectangle rect)
		{
			int left = (rect.Left - BaseRect.Left) / CellWidth;
			int top = (rect.Top - BaseRect.Top) / CellHeight;
			int right = (rect.Right - BaseRect.Left - 1 + CellWidth) / CellWidth;
			int bottom = (rect.Bottom - BaseRect.Top - 1 + CellHeight) / CellHeight;

			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		public Rectangle GridCellToBaseRect(int x, int y)
		{
			// Edge cells are cut to BaseRect: column 3 in the 100-pixel example spans 96 to 100.
			int left = x * CellWidth + BaseRect.Left;
			int top = y * CellHeight + BaseRect.Top;
			int right = Math.Min(left + CellWidth, BaseRect.Right);
			int bottom = Math.Min(top + CellHeight, BaseRect.Bottom);

			return Rectangle.FromLTRB(left, top, right, bottom);
		}

		public void AddRectangle(Rectangle rect)
		{
			Rectangle snapped = SnapToGrid(rect);
			Rectangle gridRect = BaseRectToGridRect(snapped);

			// The cell range starts no lower than the first row and column of the grid; the far
			// edges are already clamped to BaseRect by SnapToGrid.
			int gridLeft = Math.Max(gridRect.Left, 0);
			int gridTop = Math.Max(gridRect.Top, 0);
			for (int y = gridTop; y < gridRect.Bottom; y++)
			{
				// Row-major index of the first cell to mark in row y; the loop bounds are
				// exclusive.
				int offset = gridLeft + y * GridWidth;
				for (int x = gridLeft; x < gridRect.Right; x++)
					Grid[offset++] = 1;
			}

			// Counted on every call, so after ten additions the list stops growing and reading
			// falls back to the grid.
			NumberOfAddedRectangles++;
			if (NumberOfAddedRectangles <= MAX_RECTS_FOR_REGULAR_REGION)
				ShortListOfAddedRectangles.Add(snapped);
		}

		public Rectangle[] GetUpdatedRectangles()
		{
			// With no additions the list is empty, so the optimized path runs and returns null for
			// the empty grid.
			if (NumberOfAddedRectangles <= MAX_RECTS_FOR_REGULAR_REGION && ShortListOfAddedRectangles.Count > 0)
				return GetUpdatedRectanglesRegular();

			return GetUpdatedRectanglesOptimized();
		}

		private Rectangle[] GetUpdatedRectanglesRegular()
		{
			Rectangle[] result;

			// The union merges overlapping snapped rectangles, and the scans with an identity
			// matrix return them as non-overlapping horizontal bands.
			using (var region = new Region(ShortListOfAddedRectangles[0]))
			{
				for (int i = 1; i < ShortListOfAddedRectangles.Count; i++)
					region.Union(ShortListOfAddedRectangles[i]);

				RectangleF[] scans;
				using (var matrix = new Matrix())
					scans = region.GetRegionScans(matrix);

				result = new Rectangle[scans.Length];
				for (int i = 0; i < scans.Length; i++)
					result[i] = Rectangle.Round(scans[i]);
			}

			// The grid is cleared even though this path read only the list, so the next batch
			// starts empty.
			ResetGrid();

			return CollapseYStacks(result);
		}

		private Rectangle[] GetUpdatedRectanglesOptimized()
		{
			// A first pass counts marked cells to size the array; with none, null is returned and
			// nothing else changes.
			int cellCount = 0;
			foreach (var cell in Grid)
				if (cell != 0)
					cellCount++;

			if (cellCount == 0)
				return null;

			var cells = new Rectangle[cellCount];
			int boundLeft = int.MaxValue;
			int boundTop = int.MaxValue;
			int boundRight = int.MinValue;
			int boundBottom = int.MinValue;
			int index = 0;

			// The row-major scan yields cells ordered by row then column, which CollapseXStacks
			// needs to find side-by-side neighbours; the bounds feed rcBound.
			for (int y = 0; y < GridHeight; y++)
			{
				int offset = y * GridWidth;
				for (int x = 0; x < GridWidth; x++)
				{
					if (Grid[offset++] != 0)
					{
						Rectangle cellRect = GridCellToBaseRect(x, y);
						boundLeft = Math.Min(boundLeft, cellRect.Left);
						boundTop = Math.Min(boundTop, cellRect.Top);
						boundRight = Math.Max(boundRight, cellRect.Right);
						boundBottom = Math.Max(boundBottom, cellRect.Bottom);
						cells[index++] = cellRect;
					}
				}
			}

			cells = CollapseXStacks(cells);

			// gdi32 is Windows only: elsewhere the strips are merged vertically as they are.
			if (!OperatingSystem.IsWindows())
			{
				ResetGrid();
				return CollapseYStacks(cells);
			}

			// Builds an RGNDATA block, a header followed by nCount RECTs, which ExtCreateRegion
			// turns into a region whose own rectangle list is then read back.
			var header = new RGNDATAHEADER();
			header.dwSize = Marshal.SizeOf(header);
			header.iType = RDH_RECTANGLES;
			header.nCount = (uint)cells.Length;
			header.nRgnSize = (uint)RECT.SizeOf * header.nCount;
			header.rcBound = new RECT(boundLeft, boundTop, boundRight, boundBottom);

			// Header of 32 bytes plus 16 per RECT: five cells need 32 + 80 = 112 bytes.
			uint dataSize = (uint)header.dwSize + header.nRgnSize;
			IntPtr data = Marshal.AllocCoTaskMem((int)dataSize);
			if (data == IntPtr.Zero)
				return null;

			Marshal.StructureToPtr(header, data, false);
			IntPtr rectPtr = data + header.dwSize;
			foreach (var cell in cells)
			{
				Marshal.StructureToPtr(new RECT(cell.Left, cell.Top, cell.Right, cell.Bottom), rectPtr, false);
				rectPtr += RECT.SizeOf;
			}

			IntPtr region = ExtCreateRegion(IntPtr.Zero, dataSize, data);
			// The buffer is freed right after creation, since the region no longer uses it.
			Marshal.FreeCoTaskMem(data);
			if (region == IntPtr.Zero)
				return null;

			// A call with zero size and no buffer returns the size needed; the second call below
			// fills the buffer.
			dataSize = GetRegionData(region, 0, IntPtr.Zero);
			if (dataSize == 0)
			{
				DeleteObject(region);
				return null;
			}

			data = Marshal.AllocCoTaskMem((int)dataSize);
			if (data == IntPtr.Zero)
			{
				DeleteObject(region);
				return null;
			}

			dataSize = GetRegionData(region, dataSize, data);
			if (dataSize == 0)
			{
				DeleteObject(region);
				Marshal.FreeCoTaskMem(data);
				return null;
			}

			var resultHeader = Marshal.PtrToStructure<RGNDATAHEADER>(data);
			var result = new Rectangle[resultHeader.nCount];
			// The rectangles follow the header at the offset its dwSize gives.
			rectPtr = data + resultHeader.dwSize;
			for (int i = 0; i < resultHeader.nCount; i++)
			{
				var rect = Marshal.PtrToStructure<RECT>(rectPtr);
				result[i] = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
				rectPtr += RECT.SizeOf;
			}

			DeleteObject(region);
			Marshal.FreeCoTaskMem(data);

			ResetGrid();

			return CollapseYStacks(result);
		}

		/// <summary>
		/// Also called by ClientState.DoRefresh to discard pending damage before a full refresh.
		/// </summary>
		public void ResetGrid()
		{
			for (int i = 0; i < Grid.Length; i++)
				Grid[i] = 0;

			NumberOfAddedRectangles = 0;
			ShortListOfAddedRectangles.Clear();
		}

		/// <summary>
		/// Orders by the first value, then by the second on ties; used to sort by X then Y.
		/// </summary>
		private int ComparePair(int x1, int y1, int x2, int y2)
		{
			int result = x1.CompareTo(x2);
			if (result == 0)
				return y1.CompareTo(y2);

			return result;
		}

		// Merges rectangles of equal width that lie directly on top of each other.
		private Rectangle[] CollapseYStacks(Rectangle[] rectangles)
		{
			if (rectangles == null || rectangles.Length < 2)
				return rectangles;

			// Sorts the given array in place by left then top, so pieces stacked in one column
			// become adjacent: (0,0)-(64,32) and (0,32)-(64,64) merge into (0,0)-(64,64).
			Array.Sort(rectangles, (rect1, rect2) => ComparePair(rect1.X, rect1.Y, rect2.X, rect2.Y));

			var collapsed = new List<Rectangle>();
			int i = 0;
			while (i < rectangles.Length)
			{
				Rectangle current = rectangles[i];
				int next = i + 1;
				while (next < rectangles.Length
					&& current.Left == rectangles[next].Left
					&& current.Right == rectangles[next].Right
					&& current.Bottom == rectangles[next].Top)
				{
					current = Rectangle.FromLTRB(current.Left, current.Top, current.Right, rectangles[next].Bottom);
					next++;
				}

				collapsed.Add(current);
				i = next;
			}

			return collapsed.ToArray();
		}

		// Merges rectangles of equal height that lie directly next to each other.
		private Rectangle[] CollapseXStacks(Rectangle[] rectangles)
		{
			// Merges only neighbours already next to each other in the array, with no sort:
			// (0,0)-(32,32) and (32,0)-(64,32) become (0,0)-(64,32).
			if (rectangles == null || rectangles.Length < 2)
				return rectangles;

			var collapsed = new List<Rectangle>();
			int i = 0;
			while (i < rectangles.Length)
			{
				Rectangle current = rectangles[i];
				int next = i + 1;
				while (next < rectangles.Length
					&& current.Top == rectangles[next].Top
					&& current.Bottom == rectangles[next].Bottom
					&& current.Right == rectangles[next].Left)
				{
					current = Rectangle.FromLTRB(current.Left, current.Top, rectangles[next].Right, current.Bottom);
					next++;
				}

				collapsed.Add(current);
				i = next;
			}

			return collapsed.ToArray();
		}

		/// <summary>
		/// Sequential packed layout of four ints, 16 bytes, matching the Win32 RECT used in region
		/// data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct RECT
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			public RECT(int left, int top, int right, int bottom)
			{
				Left = left;
				Top = top;
				Right = right;
				Bottom = bottom;
			}

			public static readonly RECT Empty = new RECT();
			public static readonly int SizeOf = Marshal.SizeOf(typeof(RECT));
		}

		/// <summary>
		/// Packed layout matching the Win32 RGNDATAHEADER, 32 bytes including rcBound.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct RGNDATAHEADER
		{
			public int dwSize;
			public uint iType;
			public uint nCount;
			public uint nRgnSize;
			public RECT rcBound;
		}
	}
}
