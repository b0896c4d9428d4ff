/*
 * A WPF canvas that paints a TileCollection's grid of tile bitmaps, scaled and shifted so the
 * collection's trimmed pixel area fills the requested size. Setting TileCollection precomputes the
 * scale ratios and the tile rectangle, then invalidates the visual so OnRender repaints the grid
 * from those values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NLog;
using WELNEVEL.TCC;

namespace WELNEVEL.MapSuiteEx
{
	public class TileCacheCanvas : Canvas
	{
		static readonly Logger logger = LogManager.GetCurrentClassLogger();

		TileCollection _tc = null;
		internal TileCollection TileCollection
		{
			get { return _tc; }
			set
			{
				_tc = value;
				if (_tc != null)
				{
					// Ratio of requested size to the pixel size left after trimming the delta
					// columns: 800 requested over 1024 - 112 - 112 = 800 pixels gives 1.
					_wRatio = _tc.RequestedWidth / (_tc.PixelWidth - _tc.DeltaLeftCols - _tc.DeltaRightCols);
					_hRatio = _tc.RequestedHeight / (_tc.PixelHeight - _tc.DeltaTopRows - _tc.DeltaBottomRows);
					_initialDestRectWidth = _tc.TilePixelWidth * _wRatio;
					_initialDestRectHeight = _tc.TilePixelWidth * _hRatio;
					// Starting offsets are negative, so the trimmed rows and columns fall outside
					// the canvas.
					_initialDestRectY = -(_tc.DeltaTopRows * _hRatio);
					_initialDestRectX = -(_tc.DeltaLeftCols * _wRatio);
					// The rectangle is one unit larger than the step between tiles, so
					// neighbouring tiles overlap by one unit.
					_destRect.Width = _initialDestRectWidth + 1;
					_destRect.Height = _initialDestRectHeight + 1;
				}
				this.InvalidateVisual();
			}
		}

		Rect _destRect = new Rect();
		double _wRatio;
		double _hRatio;
		double _initialDestRectX;
		double _initialDestRectY;
		double _initialDestRectWidth;
		double _initialDestRectHeight;

		public TileCacheCanvas()
		{
			VisualBitmapScalingMode = BitmapScalingMode.HighQuality;
		}

		protected override void OnRender(DrawingContext dc)
		{
			if (_tc == null || dc == null) return;

			try
			{
				Tile[] tiles;
				double x;
				double y = _initialDestRectY;
				for (int r = 0; r < _tc.RowCount; r++)
				{
					tiles = _tc.Tiles[r];
					_destRect.Y = y;
					x = _initialDestRectX;
					for (int c = 0; c < _tc.ColCount; c++)
					{
						_destRect.X = x;
						// A tile without a bitmap image is left blank; the others are still drawn.
						var image = tiles[c].Image as BitmapImage;
						if (image != null) dc.DrawImage(image, _destRect);
						x += _initialDestRectWidth;
					}
					y += _initialDestRectHeight;
				}
			}
			catch (Exception ex)
			{
				// Any other error stops the rest of the frame, and is only logged.
				logger.ErrorException(ex.Message, ex);
			}
		}
	}
}
