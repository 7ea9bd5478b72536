/*
 * Maps a 1-based character range of a text screen to a rectangle in screen coordinates by
 * photographing the text window and rebuilding its character grid from the pixels.
 * GetControlBoundingRectangle drives the work: it finds the largest visible leaf child window,
 * turns the client origin into screen coordinates, asks TryMeasureGrid for the grid and then
 * projects the range onto it. TryMeasureGrid owns the captured bitmap for the whole measurement
 * and passes it, with one background ARGB value, to the pixel helpers. The helpers keep no state
 * between calls, so every call starts from a fresh capture. Each step works on the cluster list
 * left by the one before: clusters are found, thin ones dropped, tall ones split, matched to text
 * rows by FindBestOffset, and only then measured horizontally row by row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text
{
	/// <summary>
	/// Computes the screen-space rectangle for a range of characters on a text screen.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The text-area child window of the top-level window is captured into a bitmap with a single
	/// <c>BitBlt</c>. The background color is read from pixel (0,0), and every pixel row that holds a
	/// pixel differing from it is marked as having content. Runs of such rows become pixel clusters.
	/// </para>
	/// <para>
	/// The clusters are matched against the non-blank rows of <c>screenText</c> by trying every
	/// consecutive window of clusters and keeping the one whose cluster midpoints fit a regular row
	/// pitch best. From the matched clusters the cell height, the vertical offset of the grid and,
	/// per row, the centre of the first glyph and the cell width are measured.
	/// </para>
	/// <para>
	/// Each character index i maps to row i / columns and column i % columns within <c>screenText</c>.
	/// The rectangle is projected from the measured grid; when too few rows or clusters are found, an
	/// even grid over the whole client area is used instead.
	/// </para>
	/// </remarks>
	internal static class TextBoundingRectangleHelper
	{
		/// <summary>
		/// Prefix for the trace messages written by TryMeasureGrid and IsCloseToBackground.
		/// </summary>
		const string CLASS_NAME = "TextBoundingRectangleHelper";

		#region User32/GDI Imports
		/// <summary>Enumerates child windows recursively. Keywords: EnumChildWindows FindControl TextArea handle enumeration.</summary>
		[DllImport("user32.dll")]
		private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

		/// <summary>Gets the bounding rectangle of a window. Keywords: GetWindowRect window bounds screen coordinates.</summary>
		[DllImport("user32.dll")]
		private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

		/// <summary>Checks whether a window is visible. Keywords: IsWindowVisible filter hidden windows.</summary>
		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hWnd);

		/// <summary>Gets the device context for a window. Keywords: GetDC screen DC bulk capture.</summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);

		/// <summary>Releases a device context. Keywords: ReleaseDC cleanup DC.</summary>
		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

		/// <summary>Block-transfers pixel data. Keywords: BitBlt bitmap capture batch pixel transfer.</summary>
		[DllImport("gdi32.dll")]
		private static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest, IntPtr hdcSrc, int xSrc, int ySrc, TernaryRasterOperations rop);

		/// <summary>Retrieves the client area rectangle. Keywords: GetClientRect client area bounds.</summary>
		[DllImport("user32.dll")]
		private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

		/// <summary>Converts client-area coordinates to screen coordinates. Keywords: ClientToScreen offset conversion.</summary>
		[DllImport("user32.dll")]
		private static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

		/// <summary>
		/// Callback for EnumChildWindows; returning true moves on to the next window and returning
		/// false ends the enumeration early, which HasChildWindow relies on.
		/// </summary>
		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		/// <summary>
		/// Matches the Win32 RECT layout so GetWindowRect and GetClientRect can fill it directly;
		/// the field order must stay Left, Top, Right, Bottom.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int Left, Top, Right, Bottom;
			/// <summary>
			/// Right and Bottom lie past the last pixel, so a rectangle from GetClientRect gives
			/// the client size directly; e.g. Left 0 and Right 640 give Width 640.
			/// </summary>
			public readonly int Width => Right - Left;
			public readonly int Height => Bottom - Top;
			/// <summary>
			/// Used by FindTextAreaWindowHandle to pick the biggest leaf window; a zero or negative
			/// area never wins there because that search starts at 0.
			/// </summary>
			public readonly int Area => Width * Height;
		}

		/// <summary>
		/// Matches the Win32 POINT layout for ClientToScreen, which rewrites X and Y in place.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int X, Y;
		}

		/// <summary>
		/// Declares only the raster operation the capture uses; SRCCOPY copies source pixels into
		/// the bitmap unchanged.
		/// </summary>
		private enum TernaryRasterOperations : uint
		{
			SRCCOPY = 0x00CC0020,
		}

		#endregion User32/GDI Imports

		#region Pixel cluster analysis

		/// <summary>
		/// Maximum number of columns walked outward from a row's outermost ink column when
		/// searching for the end of the endpoint glyph. If ink continues beyond this limit,
		/// no glyph centre is reported for the row.
		/// </summary>
		private const int EndpointScanLimit = 20;

		/// <summary>
		/// Minimum column distance between a row's first and last non-blank character before
		/// the row's measured cell pitch is used for the median cell width. Short rows give
		/// pitch samples dominated by glyph-shape noise; the fallback median is more reliable there.
		/// </summary>
		private const int MinCharsForCellWidthSample = 10;

		/// <summary>
		///  Small padding added to the width of the measured text rectangle. Keywords: padding highlight bounding box.
		/// </summary>
		private const int HighlightPadding = 2;

		/// <summary>
		///  Padding added to the width of the rectangle computed from the Sparse-Screen fallback grid. Keywords: padding fallback highlight bounding box.
		/// </summary>
		private const int FallbackHighlightPadding = 6;

		/// <summary>
		/// Number of equal-width vertical zones the client-area bitmap is split into during
		/// cluster detection. A row already marked as having content is skipped by later zones.
		/// </summary>
		private const int NumberOfVerticalScanZones = 4;

		/// <summary>
		/// Variance beyond which the offset found against all non-blank rows is considered implausible
		/// and a match against the non-separator rows is tried instead.
		/// </summary>
		private const double HighVarianceThreshold = 50.0;

		/// <summary>
		/// Per-channel tolerance used when comparing a pixel to the background color while
		/// walking out to the end of an endpoint glyph. Anti-aliased edges differ slightly
		/// from the background and are treated as background within this distance.
		/// </summary>
		private const int BackgroundColorTolerance = 30;

		/// <summary>
		/// A run of consecutive pixel rows that hold content; TopPixelY and BottomPixelY are both
		/// inclusive bitmap rows, so a one-row cluster has equal values and a height of Bottom -
		/// Top + 1.
		/// </summary>
		private readonly struct PixelRowCluster
		{
			public readonly int TopPixelY;
			public readonly int BottomPixelY;

			public PixelRowCluster(int topPixelY, int bottomPixelY)
			{
				this.TopPixelY = topPixelY;
				this.BottomPixelY = bottomPixelY;
			}

		}

		/// <summary>
		/// Per-row geometry measured directly on the captured bitmap.
		/// </summary>
		private readonly struct RowMeasurement
		{
			/// <summary>X centre of the row's first character, in client coordinates.</summary>
			public readonly double FirstGlyphCenterX;

			/// <summary>0-based column of the row's first non-blank character.</summary>
			public readonly int FirstCharCol;

			/// <summary>Measured per-row cell pitch, or the median cell width when the row
			/// gave no measurement.</summary>
			public readonly double CellWidth;

			public RowMeasurement(double firstGlyphCenterX, int firstCharCol, double cellWidth)
			{
				FirstGlyphCenterX = firstGlyphCenterX;
				FirstCharCol = firstCharCol;
				CellWidth = cellWidth;
			}
		}

		/// <summary>
		/// Collective grid measurement: cell dimensions, grid origin and per-row measurements.
		/// </summary>
		private readonly struct GridMeasurement
		{
			/// <summary>
			/// Keyed by 0-based screen row and holding only rows whose glyphs were measured; in
			/// fallback mode it is empty, so every lookup falls through to the grid-wide values.
			/// </summary>
			public readonly Dictionary<int, RowMeasurement> RowData;
			public readonly double CellHeight;
			/// <summary>
			/// Client y of the top edge of screen row 0; row r starts at DeadZoneY + r *
			/// CellHeight.
			/// </summary>
			public readonly double DeadZoneY;
			/// <summary>
			/// Pitch for rows missing from RowData, and the value written into rows that gave no
			/// pitch of their own.
			/// </summary>
			public readonly double MedianCellWidth;
			/// <summary>
			/// Client x of column 0's left edge, taken as the median of the per-row
			/// reconstructions; 0 when no row gave a pitch, and always 0 in fallback mode.
			/// </summary>
			public readonly double GridOriginX;
			/// <summary>
			/// Set only on the sparse-screen path; it selects FallbackHighlightPadding.
			/// </summary>
			public readonly bool IsFallback;

			public GridMeasurement(Dictionary<int, RowMeasurement> rowData, double cellHeight, double deadZoneY, double medianCellWidth, double gridOriginX, bool isFallback = false)
			{
				RowData = rowData;
				CellHeight = cellHeight;
				DeadZoneY = deadZoneY;
				MedianCellWidth = medianCellWidth;
				GridOriginX = gridOriginX;
				IsFallback = isFallback;
			}
		}

		/// <summary>
		/// Result of searching for the cluster-to-screen-row assignment offset that
		/// minimises the variance, together with the geometry and the matched clusters.
		/// </summary>
		private readonly struct OffsetResult
		{
			/// <summary>
			/// Index in the cluster list of the first cluster of the winning window; 0 when no
			/// window was scored.
			/// </summary>
			public readonly int Offset;
			public readonly double CellHeight;
			public readonly double DeadZoneY;
			/// <summary>
			/// Mean squared deviation of the per-row dead-zone estimates from their median;
			/// double.MaxValue when no window was scored.
			/// </summary>
			public readonly double Variance;
			/// <summary>
			/// Paired by index with the row list given to FindBestOffset; null when no window was
			/// scored.
			/// </summary>
			public readonly List<PixelRowCluster> GridClusters;

			public OffsetResult(int offset, double cellHeight, double deadZoneY, double variance, List<PixelRowCluster> gridClusters)
			{
				Offset = offset;
				CellHeight = cellHeight;
				DeadZoneY = deadZoneY;
				Variance = variance;
				GridClusters = gridClusters;
			}
		}

		#endregion Pixel cluster analysis

		#region GetControlBoundingRectangle

		/// <summary>
		/// Computes the screen-space bounding rectangle for the specified character range using pixel cluster analysis.
		/// </summary>
		/// <param name="topLevelHwnd">Window handle used to locate the child text control</param>
		/// <param name="rows">Number of rows of Text Screen</param>
		/// <param name="columns">Number of columns of Text Screen</param>
		/// <param name="screenText">The visible characters of the text screen, row after row.</param>
		/// <param name="position">1-based position of the first character in the range</param>
		/// <param name="length">Number of characters in the range</param>
		/// <param name="boundingRectangle">When this method returns <c>true</c>, the Windows screen coordinates for the rectangle in which the text is encompassed</param>
		public static bool GetControlBoundingRectangle(IntPtr topLevelHwnd, int rows, int columns, string screenText, int position, int length, out System.Drawing.Rectangle boundingRectangle)
		{
			// Set before any early return, so callers see an empty rectangle whenever false is
			// returned.
			boundingRectangle = Rectangle.Empty;

			if (rows <= 0 || columns <= 0 || topLevelHwnd == IntPtr.Zero)
			{
				return false;
			}

			// All measurement runs on the child window that draws the text, not on the top-level
			// frame, so bitmap coordinates equal its client coordinates.
			IntPtr hwnd = FindTextAreaWindowHandle(topLevelHwnd);
			if (hwnd == IntPtr.Zero)
			{
				return false;
			}

			POINT origin = new POINT { X = 0, Y = 0 };
			// Screen position of the client area's top-left corner, added at the end to turn the
			// client-space projection into screen coordinates.
			if (!ClientToScreen(hwnd, ref origin)) return false;

			RECT clientRect;
			if (!GetClientRect(hwnd, out clientRect))
			{
				return false;
			}

			// All geometry below comes from this call; it returns false when no grid can be
			// matched, but succeeds with an even grid (IsFallback) when the screen is too sparse
			// to match.
			if (!TryMeasureGrid(hwnd, clientRect.Width, clientRect.Height, rows, columns, screenText,
					out GridMeasurement grid))
			{
				return false;
			}

			// Each character index i lies in row i / columns and column i % columns.
			int zeroBasedStart = position - 1;
			// Example with 80 columns, position 85 and length 80: zeroBasedStart 84 gives row 1
			// and column 4, and zeroBasedEnd 163 gives endRow 2, so the range spans two rows.
			int currentRow = zeroBasedStart / columns;
			int currentColumn = zeroBasedStart % columns;
			int zeroBasedEnd = zeroBasedStart + length - 1;
			int endRow = zeroBasedEnd / columns;

			double left, top, cellPitchForRow;
			// A row measured on the bitmap is projected from its own first glyph and pitch, which
			// follows per-row drift better than grid-wide values; rows missing from RowData, such
			// as blank rows or every row in fallback mode, use the grid origin and median pitch.
			if (grid.RowData.TryGetValue(currentRow, out RowMeasurement startRowMeasurement))
			{
				// FirstGlyphCenterX is the centre of the row's first character cell,
				// so that cell's left edge is half a pitch to its left.
				double startRowLeft = startRowMeasurement.FirstGlyphCenterX - 0.5 * startRowMeasurement.CellWidth;
				// Example: FirstGlyphCenterX 14, CellWidth 8 and FirstCharCol 1 give startRowLeft
				// 10, so column 4 starts at 10 + (4 - 1) * 8 = 34; a column before FirstCharCol
				// gives a negative step and is placed to the left.
				left = startRowLeft + (currentColumn - startRowMeasurement.FirstCharCol) * startRowMeasurement.CellWidth;
				cellPitchForRow = startRowMeasurement.CellWidth;
			}
			else
			{
				// Fallback: use grid calculated values directly.
				left = grid.GridOriginX + currentColumn * grid.MedianCellWidth;
				cellPitchForRow = grid.MedianCellWidth;
			}

			// Vertical placement always uses the grid-wide cell height; e.g. DeadZoneY 9,
			// CellHeight 16 and row 1 give a top of 25.
			top = grid.DeadZoneY + currentRow * grid.CellHeight;

			// Left and top are floored here, and right and bottom are ceiled below, so fractional
			// cell edges stay inside the rectangle.
			int boundingRectangleLeft = (int) Math.Floor(left) + origin.X;
			int boundingRectangleTop = (int) Math.Floor(top) + origin.Y;
			// The even fallback grid is less exact than a measured one, so its rectangle is
			// widened more.
			int padding = grid.IsFallback ? FallbackHighlightPadding : HighlightPadding;

			int boundingRectangleWidth;
			int boundingRectangleHeight;
			if (endRow > currentRow)
			{
				// Multi-row range: extends from the start column to the end of the row
				// and down over every row of the range.
				double right = left + (columns - currentColumn) * cellPitchForRow;
				boundingRectangleWidth = (int) Math.Ceiling(right) - (int) Math.Floor(left) + padding;
				int boundingRectangleRows = endRow - currentRow + 1;
				double bottom = top + boundingRectangleRows * grid.CellHeight;
				boundingRectangleHeight = (int) Math.Ceiling(bottom) - (int) Math.Floor(top);
			}
			else
			{
				// Single-row range: cover length cells (at least one).
				double right = left + (length > 0 ? length * cellPitchForRow : cellPitchForRow);
				boundingRectangleWidth = (int) Math.Ceiling(right) - (int) Math.Floor(left) + padding;
				double bottom = top + grid.CellHeight;
				boundingRectangleHeight = (int) Math.Ceiling(bottom) - (int) Math.Floor(top);
			}

			boundingRectangle = new Rectangle(boundingRectangleLeft, boundingRectangleTop, boundingRectangleWidth, boundingRectangleHeight);
			return true;
		}

		/// <summary>
		/// Captures the client area in a single BitBlt and measures the cell geometry, the grid
		/// origin and the per-row glyph positions and cell pitches. Falls back to an even grid
		/// over the client area when too few rows or clusters are found.
		/// </summary>
		private static bool TryMeasureGrid(IntPtr hwnd, int clientWidth, int clientHeight, int rows, int columns, string screenText,
				out GridMeasurement grid)
		{
			string method = "TryMeasureGrid";
			grid = default(GridMeasurement);

			// Repeats the caller's checks so the method can stand alone; new Bitmap throws for a
			// zero width or height.
			if (hwnd == IntPtr.Zero || clientWidth <= 0 || clientHeight <= 0)
			{
				return false;
			}

			// A blank screenText has no rows to pair with pixel clusters, so no grid can be
			// derived.
			if (string.IsNullOrWhiteSpace(screenText) || rows <= 0 || columns <= 0)
			{
				return false;
			}

			// The bitmap covers exactly the client area, so bitmap pixel (x, y) is client point
			// (x, y).
			using (Bitmap bitmap = new Bitmap(clientWidth, clientHeight))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					// This DC belongs to the bitmap's Graphics, so BitBlt writes into the managed
					// bitmap.
					IntPtr screenDc = graphics.GetHdc();
					IntPtr windowDc = GetDC(hwnd);
					try
					{
						// Single bulk copy of the entire text-area region into the managed Bitmap.
						BitBlt(screenDc, 0, 0, clientWidth, clientHeight,
								windowDc, 0, 0, TernaryRasterOperations.SRCCOPY);
					}
					finally
					{
						// Both DCs are released in the finally block, even if the copy throws, and
						// before any pixel of the bitmap is read.
						graphics.ReleaseHdc(screenDc);
						ReleaseDC(hwnd, windowDc);
					}
				}

				// The background color is taken from the top-left pixel.
				Color bgColor = bitmap.GetPixel(0, 0);
				// Every later content test compares against this one ARGB value; only
				// FindEndpointGlyphCenter allows a tolerance around it.
				int bgArgb = bgColor.ToArgb();

				// Order matters: clusters shorter than 5 pixel rows are dropped before splitting,
				// so they do not pull down the median height that SplitOversizedClusters measures
				// against.
				List<PixelRowCluster> clusters = FindVerticalClusters(bitmap, clientWidth, clientHeight, bgArgb);
				List<PixelRowCluster> usableClusters = FilterThinClusters(clusters, minClusterHeight: 5);
				usableClusters = SplitOversizedClusters(usableClusters);

				// usableRows includes separator rows such as lines of dashes; nonBlankRows leaves
				// them out and serves the sparse test and the retry below.
				List<int> usableRows = GetNonBlankRowIndices(screenText, rows, columns);
				List<int> nonBlankRows = GetNonBlankNonSeparatorRowIndices(screenText, rows, columns);

				// Fewer than two rows or clusters leave no row spacing to measure, and fewer
				// clusters than text rows cannot all be paired, so an even grid over the client
				// area is returned; e.g. 640 x 384 with 80 columns and 24 rows gives 8 x 16 cells.
				if (usableRows.Count < 2 || usableClusters.Count < 2 || usableClusters.Count < nonBlankRows.Count)
				{
					Diagnostic.TraceVerbose($"{CLASS_NAME}.{method}: Entering Sparse-Screen fallback (nonBlankRows={usableRows.Count}, clusters={usableClusters.Count}).");

					double fallbackCellWidth = (double) clientWidth / columns;
					double fallbackCellHeight = (double) clientHeight / rows;

					grid = new GridMeasurement(new Dictionary<int, RowMeasurement>(), fallbackCellHeight, 0.0, fallbackCellWidth, 0.0, isFallback: true);
					return true;
				}

				// Pairs clusters with all non-blank rows first; GridClusters stays null when
				// clusters are fewer than rows or no window yields a positive cell height.
				OffsetResult offsetResult = FindBestOffset(usableClusters, usableRows);

				// A poor fit is retried without separator rows, and the retry is kept only if its
				// variance is lower; when usableRows outnumbers the clusters the first pass scores
				// nothing and leaves double.MaxValue, so this retry is the only way to a grid.
				if (offsetResult.Variance > HighVarianceThreshold &&
					nonBlankRows.Count < usableRows.Count &&
					nonBlankRows.Count >= 2 &&
					usableClusters.Count >= nonBlankRows.Count)
				{
					OffsetResult positiveAnchorResult = FindBestOffset(usableClusters, nonBlankRows);
					if (positiveAnchorResult.Variance < offsetResult.Variance)
					{
						offsetResult = positiveAnchorResult;
						// usableRows is swapped together with the clusters so the loop below pairs
						// each row with the cluster matched to it.
						usableRows = nonBlankRows;
					}
				}

				if (offsetResult.GridClusters == null)
				{
					Diagnostic.TraceWarning($"{CLASS_NAME}.{method}: Unable to find a valid grid mapping. Failed to get rectangle.");
					return false;
				}

				List<PixelRowCluster> orderedMatchedClusters = offsetResult.GridClusters;
				double cellHeight = offsetResult.CellHeight;
				double deadZoneY = offsetResult.DeadZoneY;
				var rowData = new Dictionary<int, RowMeasurement>(usableRows.Count);
				var cellPitches = new List<double>();
				var gridXOriginVotes = new List<double>();
				// usableRows[ci] and GridClusters[ci] describe the same text row, because
				// FindBestOffset took exactly usableRows.Count consecutive clusters.
				for (int ci = 0; ci < usableRows.Count; ci++)
				{
					int rowIdx = usableRows[ci];
					PixelRowCluster cluster = orderedMatchedClusters[ci];

					GetTrimmedRowExtent(screenText, rowIdx, columns, out int firstChar, out int lastChar);
					// A skipped row gets no RowData entry and is later projected from the
					// grid-wide values.
					if (firstChar < 0) continue;

					// Per-row cell pitch and first-char x from the outermost ink columns.
					FindHorizontalInkExtent(bitmap, clientWidth, cluster.TopPixelY, cluster.BottomPixelY, bgArgb, out int inkL, out int inkR);
					// Ink extent uses an exact background match; a row with no ink, or whose only
					// ink lies in a single column, gives no span to measure.
					if (inkL < 0 || inkR <= inkL) continue;

					// Centre of the first glyph, found by walking right from the leftmost ink
					// column to the end of the connected ink.
					double first = FindEndpointGlyphCenter(bitmap, cluster.TopPixelY,
															cluster.BottomPixelY, inkL,
															clientWidth, bgArgb, scanForward: true);
					if (first < 0) continue;

					double rowCellWidth = 0.0;
					// Number of cell steps between the first and last glyph centres; e.g.
					// characters in columns 2 and 22 give 20.
					int usedCells = lastChar - firstChar;
					if (usedCells > 0)
					{
						double lastGlyphCenter = FindEndpointGlyphCenter(bitmap, cluster.TopPixelY,
																		cluster.BottomPixelY, inkR,
																		clientWidth, bgArgb, scanForward: false);
						if (lastGlyphCenter < 0) continue;
						// Example: a first centre of 14 and a last of 174 across 20 steps give a
						// pitch of (174 - 14) / 20 = 8.
						rowCellWidth = (lastGlyphCenter - first) / usedCells;
						// Only rows spanning at least MinCharsForCellWidthSample steps feed the
						// median; shorter rows still keep their own pitch in RowData.
						if (rowCellWidth > 0.0 && usedCells >= MinCharsForCellWidthSample)
						{
							cellPitches.Add(rowCellWidth);
						}
					}

					if (rowCellWidth > 0.0)
					{
						// Back-projects column 0's left edge: first 14, firstChar 1 and pitch 8
						// give 14 - 1.5 * 8 = 2.
						double originReconstruction = first - ((firstChar + 0.5) * rowCellWidth);
						gridXOriginVotes.Add(originReconstruction);
					}

					// A single-character row stores a pitch of 0 here, which is replaced with the
					// median below.
					rowData[rowIdx] = new RowMeasurement(first, firstChar, rowCellWidth);
				}

				double medianCellWidth;
				if (cellPitches.Count > 0)
				{
					cellPitches.Sort();
					// Takes the element at Count / 2, the upper middle for even counts; e.g.
					// sorted 7.9, 8.0, 8.1, 8.2 give 8.1.
					medianCellWidth = cellPitches[cellPitches.Count / 2];
				}
				else
				{
					// No long row gave a sample, so the client width is split evenly; e.g. 640 /
					// 80 = 8.
					medianCellWidth = (double) clientWidth / columns;
				}

				double gridOriginX = 0.0;
				if (gridXOriginVotes.Count > 0)
				{
					gridXOriginVotes.Sort();
					// The median vote resists rows whose first glyph was misread; gridOriginX is
					// used only for rows missing from RowData.
					gridOriginX = gridXOriginVotes[gridXOriginVotes.Count / 2];
				}

				// Backfill any row without a cell-width measurement with the median pitch;
				// without this, the projection would use pitch = 0 for those rows.
				List<int> rowsWithoutCellWidth = new List<int>();
				// Keys are gathered first and rewritten in a second loop so the dictionary is not
				// written while it is being enumerated.
				foreach (KeyValuePair<int, RowMeasurement> kvp in rowData)
				{
					if (kvp.Value.CellWidth <= 0.0)
					{
						rowsWithoutCellWidth.Add(kvp.Key);
					}
				}
				foreach (int rowWithoutCellWidth in rowsWithoutCellWidth)
				{
					RowMeasurement prev = rowData[rowWithoutCellWidth];
					rowData[rowWithoutCellWidth] = new RowMeasurement(prev.FirstGlyphCenterX, prev.FirstCharCol, medianCellWidth);
				}

				// Empty when every paired row was skipped for lack of text, ink or a glyph end,
				// leaving nothing to project from.
				if (rowData.Count == 0)
				{
					Diagnostic.TraceWarning($"{CLASS_NAME}.{method}: Unable to create rowData. Failed to get rectangle.");
					return false;
				}

				// isFallback defaults to false here, so measured grids get the tighter
				// HighlightPadding.
				grid = new GridMeasurement(rowData, cellHeight, deadZoneY, medianCellWidth, gridOriginX);
				return true;
			}
		}

		#endregion GetControlBoundingRectangle

		#region FindTextAreaWindowHandle

		/// <summary>
		/// Walks the child windows of the top-level window and returns the visible child without
		/// children of its own that has the largest area, or <see cref="IntPtr.Zero"/> if none is found.
		/// </summary>
		private static IntPtr FindTextAreaWindowHandle(IntPtr topLevelHWND)
		{
			if (topLevelHWND == IntPtr.Zero) return IntPtr.Zero;

			IntPtr largestWindowHandle = IntPtr.Zero;
			int largestArea = 0;

			// EnumChildWindows visits descendants at every depth, so nested text areas are found;
			// the callback updates the captured locals for each candidate.
			EnumChildWindows(topLevelHWND, (hWnd, lParam) =>
			{
				if (!IsWindowVisible(hWnd)) return true;
				// Only leaf windows compete; a window that hosts other windows is passed over.
				if (HasChildWindow(hWnd)) return true;

				if (GetWindowRect(hWnd, out RECT r))
				{
					int area = r.Area;
					// Strict comparison keeps the first window found when two have the same area.
					if (area > largestArea)
					{
						largestArea = area;
						largestWindowHandle = hWnd;
					}
				}
				return true;
			}, IntPtr.Zero);

			return largestWindowHandle;
		}

		/// <summary>
		/// Reports whether a window has at least one child window. Used to skip
		/// wrapper windows when looking for the text area.
		/// </summary>
		internal static bool HasChildWindow(IntPtr hwnd)
		{
			bool hasChild = false;
			// Stopping at the first child keeps the check cheap; hasChild stays false when the
			// callback is never called.
			EnumChildWindows(hwnd, (childHwnd, lParam) =>
			{
				// First child found -> stop enumerating and report true
				hasChild = true;
				return false; // returning false stops EnumChildWindows early
			}, IntPtr.Zero);
			return hasChild;
		}

		#endregion FindTextAreaWindowHandle

		#region Cluster analysis

		/// <summary>
		/// Determines the 0-based columns of the first and last non-blank character of a row
		/// in screenText (both inclusive). Whitespace and NUL characters count as blank.
		/// Both outputs are -1 when the row holds no non-blank character.
		/// </summary>
		private static void GetTrimmedRowExtent(string screenText, int row, int columns,
				out int firstCol, out int lastCol)
		{
			firstCol = -1;
			lastCol = -1;

			// Row r starts at r * columns in the flat screenText; an index past the end of a short
			// text ends the scan, leaving the row partly or wholly blank.
			int rowStart = row * columns;
			for (int col = 0; col < columns; col++)
			{
				int idx = rowStart + col;
				if (idx >= screenText.Length) break;

				char c = screenText[idx];
				// Same blank rule as GetNonBlankRowIndices, so a row listed there always yields
				// firstCol >= 0 here.
				if (char.IsWhiteSpace(c) || c == '\0') continue;

				if (firstCol < 0) firstCol = col;
				lastCol = col;
			}
		}

		/// <summary>
		/// Marks every pixel row of the bitmap that contains at least one pixel differing from the
		/// background, scanning the bitmap in vertical zones, and collapses the resulting presence map
		/// into contiguous clusters.
		/// </summary>
		private static List<PixelRowCluster> FindVerticalClusters(Bitmap bitmap, int width, int height, int bgArgb)
		{
			// Example: width 643 gives bandWidth 160 and zones 0-159, 160-319, 320-479 and
			// 480-642, the last taking the remainder; a width under 4 leaves the first three zones
			// empty and the last covering the whole row.
			int bandWidth = width / NumberOfVerticalScanZones;
			bool[] hasContent = new bool[height];

			for (int zoneIndex = 0; zoneIndex < NumberOfVerticalScanZones; zoneIndex++)
			{
				int xStart = zoneIndex * bandWidth;
				int xEnd = (zoneIndex == NumberOfVerticalScanZones - 1) ? width : (zoneIndex + 1) * bandWidth;
				for (int y = 0; y < height; y++)
				{
					// A row already marked by an earlier zone is skipped, so each row is scanned
					// only until its first non-background pixel in any zone.
					if (hasContent[y]) continue;
					for (int x = xStart; x < xEnd; x++)
					{
						// Exact comparison: a pixel differing from the background in any channel,
						// alpha included, marks the row.
						if (bitmap.GetPixel(x, y).ToArgb() != bgArgb)
						{
							hasContent[y] = true;
							break;
						}
					}
				}
			}

			return FindClustersFromPresenceMap(hasContent, height);
		}

		/// <summary>
		/// Removes clusters shorter than the specified minimum pixel height.
		/// </summary>
		private static List<PixelRowCluster> FilterThinClusters(List<PixelRowCluster> clusters,
				int minClusterHeight)
		{
			var filtered = new List<PixelRowCluster>(clusters.Count);
			for (int i = 0; i < clusters.Count; i++)
			{
				// Example: with a minimum of 5, a cluster from row 10 to row 13 has height 4 and
				// is dropped.
				int height = clusters[i].BottomPixelY - clusters[i].TopPixelY + 1;
				if (height >= minClusterHeight) filtered.Add(clusters[i]);
			}
			return filtered;
		}

		/// <summary>
		/// Splits clusters whose pixel height exceeds 1.8x the median cluster height into two clusters
		/// at the midpoint, so that rows merged into one cluster are separated again.
		/// Runs before offset selection so FindBestOffset sees 1-to-1 geometry.
		/// </summary>
		private static List<PixelRowCluster> SplitOversizedClusters(List<PixelRowCluster> clusters)
		{
			// With fewer than three clusters there is too little to take a median from, so nothing
			// is split.
			if (clusters.Count < 3) return clusters;

			var heights = new List<int>(clusters.Count);
			for (int i = 0; i < clusters.Count; i++)
			{
				heights.Add(clusters[i].BottomPixelY - clusters[i].TopPixelY + 1);
			}
			heights.Sort();
			// Upper-middle median of the heights; e.g. heights 14, 14, 15 and 30 give 15 and a
			// threshold of 27, so only the 30-row cluster is split.
			int median = heights[heights.Count / 2];
			if (median <= 0) return clusters;

			double threshold = median * 1.8;
			var split = new List<PixelRowCluster>(clusters.Count);
			for (int i = 0; i < clusters.Count; i++)
			{
				int height = clusters[i].BottomPixelY - clusters[i].TopPixelY + 1;
				if (height > threshold)
				{
					// Example: a cluster from 30 to 59 has mid 44 and becomes 30-43 and 45-59,
					// with pixel row 44 in neither half; each oversized cluster is split once,
					// however tall it is.
					int mid = (clusters[i].TopPixelY + clusters[i].BottomPixelY) / 2;
					split.Add(new PixelRowCluster(clusters[i].TopPixelY, mid - 1));
					split.Add(new PixelRowCluster(mid + 1, clusters[i].BottomPixelY));
				}
				else
				{
					split.Add(clusters[i]);
				}
			}
			return split;
		}

		/// <summary>
		/// Finds the cluster-window offset whose assigned grid positions have the lowest variance.
		/// For each candidate start index, computes the cell height and vertical offset from
		/// the clusters within the window, then measures the deviation of each cluster's midpoint
		/// from the predicted grid position. The offset with the least deviation wins.
		/// </summary>
		private static OffsetResult FindBestOffset(List<PixelRowCluster> clusters,
				List<int> nonBlankRows)
		{
			int n = nonBlankRows.Count;
			// Last starting index for a window of n clusters; negative when clusters are fewer
			// than rows, and then no window is tried.
			int maxOffset = clusters.Count - n;
			int bestOffset = 0;
			double bestCellHeight = 0;
			double bestDeadZoneY = 0;
			double bestVariance = double.MaxValue;
			List<PixelRowCluster> bestGridClusters = null;

			for (int offset = 0; offset <= maxOffset; offset++)
			{
				// Windows are consecutive because rows and clusters keep their top-to-bottom
				// order; only the starting cluster varies.
				List<PixelRowCluster> gridClusters = clusters.GetRange(offset, n);

				var cellHeightCandidates = new List<double>();
				for (int i = 1; i < n; i++)
				{
					// Pixel distance per text row between neighbouring clusters; e.g. tops 10 and
					// 58 for rows 0 and 3 give 48 / 3 = 16, which bridges the blank rows between
					// them.
					double clusterDelta = gridClusters[i].TopPixelY - gridClusters[i - 1].TopPixelY;
					int rowDelta = nonBlankRows[i] - nonBlankRows[i - 1];
					if (rowDelta > 0 && clusterDelta > 0)
						cellHeightCandidates.Add(clusterDelta / rowDelta);
				}
				// A window with no positive step cannot define a cell height and is not scored.
				if (cellHeightCandidates.Count == 0) continue;

				cellHeightCandidates.Sort();
				double candidateCellHeight = cellHeightCandidates[cellHeightCandidates.Count / 2];
				if (candidateCellHeight <= 0) continue;

				var deadZoneCandidates = new List<double>();
				for (int i = 0; i < n; i++)
				{
					double clusterMidY = (gridClusters[i].TopPixelY + gridClusters[i].BottomPixelY) / 2.0;
					double rowBase = nonBlankRows[i] + 0.5;
					// Each row predicts the top of row 0: a cluster midpoint of 17 for row 0 with
					// height 16 gives 17 - 0.5 * 16 = 9.
					deadZoneCandidates.Add(clusterMidY - rowBase * candidateCellHeight);
				}
				deadZoneCandidates.Sort();
				double candidateDeadZoneY = deadZoneCandidates[deadZoneCandidates.Count / 2];

				double sumSq = 0;
				for (int i = 0; i < deadZoneCandidates.Count; i++)
				{
					double yDiff = deadZoneCandidates[i] - candidateDeadZoneY;
					sumSq += yDiff * yDiff;
				}
				// Mean squared spread of those predictions around their median; a regular pitch
				// gives values near 0, and a window shifted off the text rows gives larger ones.
				double variance = sumSq / deadZoneCandidates.Count;

				// Strict comparison keeps the lowest offset on ties.
				if (variance < bestVariance)
				{
					bestVariance = variance;
					bestOffset = offset;
					bestCellHeight = candidateCellHeight;
					bestDeadZoneY = candidateDeadZoneY;
					bestGridClusters = gridClusters;
				}
			}

			return new OffsetResult(bestOffset, bestCellHeight, bestDeadZoneY, bestVariance, bestGridClusters);
		}

		/// <summary>
		/// Returns the screenText row indices that contain at least one non-blank character.
		/// </summary>
		private static List<int> GetNonBlankRowIndices(string screenText, int rows, int columns)
		{
			var result = new List<int>();
			if (string.IsNullOrEmpty(screenText) || rows <= 0 || columns <= 0) return result;

			int expectedLength = rows * columns;
			// A screenText shorter than rows * columns yields no rows, which sends TryMeasureGrid
			// into its even-grid fallback.
			if (screenText.Length < expectedLength) return result;

			for (int row = 0; row < rows; row++)
			{
				int rowStart = row * columns;
				int rowEnd = Math.Min(rowStart + columns, screenText.Length);
				for (int i = rowStart; i < rowEnd; i++)
				{
					char c = screenText[i];
					if (!char.IsWhiteSpace(c) && c != '\0')
					{
						result.Add(row);
						break;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the screenText row indices that are non-blank and not separator rows.
		/// A row that contains only one repeated non-alphanumeric character (e.g. a row of dashes
		/// or asterisks) counts as a separator row.
		/// </summary>
		private static List<int> GetNonBlankNonSeparatorRowIndices(string screenText, int rows, int columns)
		{
			var result = new List<int>();
			if (string.IsNullOrEmpty(screenText) || rows <= 0 || columns <= 0) return result;

			int expectedLength = rows * columns;
			if (screenText.Length < expectedLength) return result;

			for (int row = 0; row < rows; row++)
			{
				int rowStart = row * columns;
				int rowEnd = Math.Min(rowStart + columns, screenText.Length);
				if (IsNonBlankNonSeparatorRow(screenText, rowStart, rowEnd))
				{
					result.Add(row);
				}
			}

			return result;
		}

		private static bool IsNonBlankNonSeparatorRow(string screenText, int startIndex, int endIndex)
		{
			// '\0' means no symbol seen yet; it cannot clash with a real filler because NUL
			// characters are skipped as blank.
			char repeatedFillerCandidate = '\0';

			for (int i = startIndex; i < endIndex; i++)
			{
				char c = screenText[i];
				if (char.IsWhiteSpace(c) || c == '\0') continue;

				// Any letter or digit marks the row as real text.
				if (char.IsLetterOrDigit(c)) return true;

				if (repeatedFillerCandidate == '\0')
				{
					repeatedFillerCandidate = c;
				}
				else if (c != repeatedFillerCandidate)
				{
					// A second, different symbol means the row is no single repeated filler; e.g.
					// "-+-" returns true while "=== ===" returns false.
					return true;
				}
			}

			// Reached for rows that are blank or hold only one repeated symbol.
			return false;
		}

		/// <summary>
		/// Scans every scanline within a cluster for the leftmost and rightmost column that differs
		/// from the background and returns them as the row's ink bounds.
		/// If no ink pixels are found, inkLeft is -1.
		/// </summary>
		private static void FindHorizontalInkExtent(Bitmap bitmap, int width,
				int clusterTop, int clusterBottom, int bgArgb, out int inkLeft, out int inkRight)
		{
			// inkLeft starts past the last column and inkRight before the first, so any ink
			// narrows them.
			inkLeft = width;
			inkRight = -1;

			for (int y = clusterTop; y <= clusterBottom; y++)
			{
				// Each scanline checks only columns left of the best inkLeft so far, and the loop
				// below only columns right of inkRight, so later scanlines cost less once the
				// extent is wide.
				for (int x = 0; x < inkLeft; x++)
				{
					if (bitmap.GetPixel(x, y).ToArgb() != bgArgb)
					{
						inkLeft = x;
						break;
					}
				}
				for (int x = width - 1; x > inkRight; x--)
				{
					if (bitmap.GetPixel(x, y).ToArgb() != bgArgb)
					{
						inkRight = x;
						break;
					}
				}
			}

			// inkRight also stays -1 when no ink was found.
			if (inkLeft >= width) inkLeft = -1;
		}

		/// <summary>
		/// Whether a pixel is close enough to the background color to count as background:
		/// each of the red, green and blue channels may differ by at most
		/// <see cref="BackgroundColorTolerance"/>.
		/// </summary>
		private static bool IsCloseToBackground(int pixelArgb, int bgArgb)
		{
			if (pixelArgb == bgArgb) return true;

			// Alpha is ignored; the channels are read from the packed ARGB value, red in bits
			// 16-23.
			int pixR = (pixelArgb >> 16) & 0xFF;
			int pixG = (pixelArgb >> 8) & 0xFF;
			int pixB = pixelArgb & 0xFF;

			int bgR = (bgArgb >> 16) & 0xFF;
			int bgG = (bgArgb >> 8) & 0xFF;
			int bgB = bgArgb & 0xFF;

			// Example with tolerance 30: background (0, 0, 0) and pixel (20, 25, 10) count as
			// background, while (40, 0, 0) does not.
			bool result = Math.Abs(pixR - bgR) <= BackgroundColorTolerance
				&& Math.Abs(pixG - bgG) <= BackgroundColorTolerance
				&& Math.Abs(pixB - bgB) <= BackgroundColorTolerance;
			if (result && pixelArgb != bgArgb)
			{
				Diagnostic.TraceVerbose(TraceCategory.TEXT, $"{CLASS_NAME}.{nameof(IsCloseToBackground)}: Pixel (R={pixR}, G={pixG}, B={pixB}) treated as background (R={bgR}, G={bgG}, B={bgB}) within tolerance {BackgroundColorTolerance}");
			}
			return result;
		}

		/// <summary>
		/// Walks from the cluster's outermost ink column in the given direction for as long as
		/// each column contains a pixel that is not close to the background, and returns the
		/// midpoint between the starting column and the last such column. The walk also ends at
		/// the bitmap edge. Returns -1 if ink continues past <see cref="EndpointScanLimit"/> columns.
		/// </summary>
		private static double FindEndpointGlyphCenter(Bitmap bitmap, int clusterTop, int clusterBottom,
				int inkEdgeX, int bitmapWidth, int bgArgb, bool scanForward)
		{
			int direction = scanForward ? 1 : -1;
			// Last column known to hold ink; the result is the midpoint between the start column
			// and this one.
			int currentInkEdge = inkEdgeX;

			for (int steps = 1; steps <= EndpointScanLimit; steps++)
			{
				int candidateX = inkEdgeX + steps * direction;

				if (candidateX < 0 || candidateX >= bitmapWidth)
				{
					// At the bitmap edge the walk ends at the last column inside it, which held
					// ink.
					currentInkEdge = inkEdgeX + (steps - 1) * direction;
					return (inkEdgeX + currentInkEdge) / 2.0;
				}

				bool foundContentInColumn = false;
				for (int y = clusterTop; y <= clusterBottom; y++)
				{
					int pixelArgb = bitmap.GetPixel(candidateX, y).ToArgb();
					if (!IsCloseToBackground(pixelArgb, bgArgb))
					{
						foundContentInColumn = true;
						break;
					}
				}

				if (foundContentInColumn)
				{
					currentInkEdge = candidateX;
				}
				else
				{
					// Example: starting at 10 with ink in columns 11 to 17 and none in 18 gives
					// (10 + 17) / 2 = 13.5; walking backward from 100 in the same way gives a
					// centre below 100.
					return (inkEdgeX + currentInkEdge) / 2.0;
				}
			}

			// Ink in every column up to the limit means no glyph end was found, and the caller
			// skips the row.
			return -1;
		}

		/// <summary>
		/// Walks a presence map and collects each contiguous run of content rows
		/// into a <see cref="PixelRowCluster"/> with its top and bottom pixel-row indices.
		/// The input array is not modified.
		/// </summary>
		private static List<PixelRowCluster> FindClustersFromPresenceMap(bool[] hasContent, int length)
		{
			var clusters = new List<PixelRowCluster>();
			bool inCluster = false;
			int clusterStart = -1;
			for (int y = 0; y < length; y++)
			{
				if (hasContent[y])
				{
					if (!inCluster) { clusterStart = y; inCluster = true; }
				}
				else if (inCluster)
				{
					clusters.Add(new PixelRowCluster(clusterStart, y - 1));
					inCluster = false;
				}
			}
			// A run reaching the last pixel row is closed at length - 1; e.g. [false, true, true,
			// false, true] gives clusters 1-2 and 4-4.
			if (inCluster) clusters.Add(new PixelRowCluster(clusterStart, length - 1));
			return clusters;
		}

		#endregion Cluster analysis
	}
}
