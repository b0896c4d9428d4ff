using System.Windows.Media;

namespace WELNEVEL.TCC
{
	/// <summary>
	/// One tile of a cached mosaic: its place in the tile grid and its picture.
	/// </summary>
	public class Tile
	{
		private int _level;
		private long _row;
		private long _col;
		private bool _isVisible;
		private ImageSource _image;

		/// <summary>Zoom level of the tile.</summary>
		public int Level
		{
			get { return _level; }
			set { _level = value; }
		}

		/// <summary>Row of the tile in its level's grid.</summary>
		public long Row
		{
			get { return _row; }
			set { _row = value; }
		}

		/// <summary>Column of the tile in its level's grid.</summary>
		public long Col
		{
			get { return _col; }
			set { _col = value; }
		}

		/// <summary>Whether the tile lies in the visible area.</summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			set { _isVisible = value; }
		}

		/// <summary>The tile's picture.</summary>
		public ImageSource Image
		{
			get { return _image; }
			set { _image = value; }
		}
	}
}
