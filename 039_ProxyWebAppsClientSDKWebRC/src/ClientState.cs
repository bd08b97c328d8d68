/*
 * Tracks per client what must be sent next: a full-refresh flag, a grid of damaged cells, the last
 * cursor position and shape, and the current view. AddRectangle collects damaged areas only while
 * no full refresh is pending; GetImageDiff hands out the flag with the merged rectangles and
 * clears the flag, while GetCursorDiff reports only cursor values that changed. SetTextMode or
 * SetGraphicsMode has to run before DoRefresh, AddRectangle or GetImageDiff, because those use the
 * grid that the mode calls create.
 */
using Proxy.Mono.ClientSDK.PrxRC;
using System.Drawing;

namespace Proxy.WebApps.ClientSDK.WebRC
{
	internal class ClientState
	{
		/// <summary>
		/// Damaged areas are widened to whole cells of 32 by 32 pixels.
		/// </summary>
		private const int UpdateGridCellWidth = 32;
		private const int UpdateGridCellHeight = 32;

		public ClientState()
		{
			// Starting with Refresh set makes the first image diff ask for the whole screen.
			Refresh = true;
			CurrentViewMonitor = 0;
			CurrentViewRectangle = Rectangle.Empty;
			InTextMode = false;
		}

		public void SetView(int viewMonitor, Rectangle viewRectangle)
		{
			// Only a changed rectangle forces a refresh; a change of monitor alone does not.
			if (CurrentViewRectangle != viewRectangle)
				DoRefresh();

			CurrentViewMonitor = viewMonitor;
			CurrentViewRectangle = viewRectangle;
		}

		public void SetTextMode(Rectangle screenRectangle)
		{
			InTextMode = true;
			UpdatedRegion = new UpdatesOnGrid(screenRectangle, UpdateGridCellWidth, UpdateGridCellHeight);
		}

		public void SetGraphicsMode(Rectangle screenRectangle)
		{
			InTextMode = false;
			UpdatedRegion = new UpdatesOnGrid(screenRectangle, UpdateGridCellWidth, UpdateGridCellHeight);
		}

		public bool ShowEntireDesktop
		{
			get
			{
				// The whole desktop is shown in text mode, on monitor 0, or when no view rectangle
				// is set.
				if (InTextMode)
					return true;
				else
					return ((CurrentViewMonitor == 0) || CurrentViewRectangle.IsEmpty);
			}
		}

		public bool Refresh
		{
			get; private set;
		}

		public void DoRefresh()
		{
			Refresh = true;
			UpdatedRegion.ResetGrid();
		}

		public void AddRectangle(Rectangle rect)
		{
			// While a full refresh is pending, partial areas are dropped, since the whole screen
			// goes out anyway.
			if (Refresh)
				return;

			UpdatedRegion.AddRectangle(rect);
		}

		public class CursorDiff
		{
			public CursorDiff(CursorPos? lastCursorPos, int? lastCursorShape)
			{
				LastCursorPos = lastCursorPos;
				LastCursorShape = lastCursorShape;
			}

			public CursorPos? LastCursorPos { get; private set; }
			public int? LastCursorShape { get; private set; }
		}

		/// <summary>
		/// Returns the current value for each of position and shape only where it differs from the
		/// previous one, then stores the current values. Null in the result means unchanged.
		/// </summary>
		public CursorDiff GetCursorDiff(CursorPos? currentCursorPos, int? currentCursorShape)
		{
			// Nullable comparison: a change from a value to null also yields null, so it looks the
			// same as no change.
			CursorPos? posChange =
				LastCursorPos != currentCursorPos ?
				currentCursorPos : null;

			int? shapeChange =
				LastCursorShape != currentCursorShape ?
				currentCursorShape : null;

			var diff = new CursorDiff(posChange, shapeChange);

			LastCursorPos = currentCursorPos;
			LastCursorShape = currentCursorShape;

			return diff;
		}

		public class ImageDiff
		{
			public ImageDiff(bool refresh, Rectangle[] updatedRegionRectangles)
			{
				Refresh = refresh;
				UpdatedRegionRectangles = updatedRegionRectangles;
			}

			public bool Refresh { get; private set; }
			public Rectangle[] UpdatedRegionRectangles { get; private set; }
		}

		public ImageDiff GetImageDiff()
		{
			// The rectangles are read even when Refresh is set; the result is null when no cell is
			// marked.
			Rectangle[] updatedRegionRectangles = UpdatedRegion.GetUpdatedRectangles();

			var diff = new ImageDiff(Refresh, updatedRegionRectangles);
			// Cleared after each read, so a refresh is reported once.
			Refresh = false;

			return diff;
		}

		private UpdatesOnGrid UpdatedRegion { get; set; }
		private CursorPos? LastCursorPos { get; set; }
		private int? LastCursorShape { get; set; }

		public int CurrentViewMonitor { get; private set;  }
		public Rectangle CurrentViewRectangle { get; private set; }
		public bool InTextMode { get; private set; }
	}
}
