using WELNEVEL.SystemEx.Localization;

namespace WELNEVEL.MapSuiteEx
{
    /// <summary>
    /// Marker through which <see cref="ATranslator{T}"/> reads this assembly's resources
    /// (WELNEVEL.MapSuiteEx.Resources).
    /// </summary>
    internal sealed class TH : ATranslator<TH>
    {
    }
}
