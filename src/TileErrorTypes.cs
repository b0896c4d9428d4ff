namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// What went wrong with a tile.
    /// </summary>
    public enum TileErrorTypes
    {
        LoadFailed
    }
}
