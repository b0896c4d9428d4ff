/*
 * Describes a failed tile: its level, row, column, visibility, error kind and exception. IsLoaded
 * starts true and Image null; both stay writable for event handlers.
 */
using System;
using System.Windows.Media.Imaging;

namespace WELNEVEL.MapSuiteEx
{
	public class TileErrorEventArgs : EventArgs
	{

		public bool IsLoaded;
		public BitmapImage Image;
		public readonly int Level;
		public readonly long Row;
		public readonly long Col;
		public readonly bool IsVisible;
		public readonly TileErrorTypes Error;
		public readonly Exception Exception;

		public TileErrorEventArgs(TCC.Tile tile, TileErrorTypes error, Exception exception)
		{
			IsLoaded = true;
			Image = null;
			Level = tile.Level;
			Row = tile.Row;
			Col = tile.Col;
			IsVisible = tile.IsVisible;
			Error = error;
			Exception = exception;
		}
		/// <summary>
		/// Same as the first constructor but from plain numbers; row and column are widened to
		/// long.
		/// </summary>
		public TileErrorEventArgs(int level, int row, int col, bool isVisible, TileErrorTypes error, Exception exception)
		{
			IsLoaded = true;
			Image = null;
			Level = level;
			Row = row;
			Col = col;
			IsVisible = isVisible;
			Error = error;
			Exception = exception;
		}
	}
}
