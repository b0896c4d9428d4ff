namespace WELNEVEL.TCC
{
	/// <summary>
	/// A mosaic of tiles, the size it was asked for, and the pixels cut off at its edges.
	/// </summary>
	public class TileCollection
	{
		private double _requestedWidth;
		private double _requestedHeight;
		private int _pixelWidth;
		private int _pixelHeight;
		private int _deltaLeftCols;
		private int _deltaRightCols;
		private int _deltaTopRows;
		private int _deltaBottomRows;
		private int _tilePixelWidth;
		private int _rowCount;
		private int _colCount;
		private Tile[][] _tiles;

		/// <summary>Width in pixels that the mosaic is drawn at.</summary>
		public double RequestedWidth
		{
			get { return _requestedWidth; }
			set { _requestedWidth = value; }
		}

		/// <summary>Height in pixels that the mosaic is drawn at.</summary>
		public double RequestedHeight
		{
			get { return _requestedHeight; }
			set { _requestedHeight = value; }
		}

		/// <summary>Width in pixels of all whole tiles together.</summary>
		public int PixelWidth
		{
			get { return _pixelWidth; }
			set { _pixelWidth = value; }
		}

		/// <summary>Height in pixels of all whole tiles together.</summary>
		public int PixelHeight
		{
			get { return _pixelHeight; }
			set { _pixelHeight = value; }
		}

		/// <summary>Pixels cut off at the left edge.</summary>
		public int DeltaLeftCols
		{
			get { return _deltaLeftCols; }
			set { _deltaLeftCols = value; }
		}

		/// <summary>Pixels cut off at the right edge.</summary>
		public int DeltaRightCols
		{
			get { return _deltaRightCols; }
			set { _deltaRightCols = value; }
		}

		/// <summary>Pixels cut off at the top edge.</summary>
		public int DeltaTopRows
		{
			get { return _deltaTopRows; }
			set { _deltaTopRows = value; }
		}

		/// <summary>Pixels cut off at the bottom edge.</summary>
		public int DeltaBottomRows
		{
			get { return _deltaBottomRows; }
			set { _deltaBottomRows = value; }
		}

		/// <summary>Width in pixels of one square tile.</summary>
		public int TilePixelWidth
		{
			get { return _tilePixelWidth; }
			set { _tilePixelWidth = value; }
		}

		/// <summary>Number of tile rows.</summary>
		public int RowCount
		{
			get { return _rowCount; }
			set { _rowCount = value; }
		}

		/// <summary>Number of tile columns.</summary>
		public int ColCount
		{
			get { return _colCount; }
			set { _colCount = value; }
		}

		/// <summary>The tiles, as Tiles[row][col].</summary>
		public Tile[][] Tiles
		{
			get { return _tiles; }
			set { _tiles = value; }
		}
	}
}
