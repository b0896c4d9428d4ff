using System.Resources;

namespace WELNEVEL.SystemEx.Localization
{
    /// <summary>
    /// Looks up strings in the resources of <typeparamref name="T"/>'s assembly, base name
    /// "&lt;namespace of T&gt;.Resources".
    /// </summary>
    public abstract class ATranslator<T>
    {
        private static readonly ResourceManager _resourceManager =
            new ResourceManager(typeof(T).Namespace + ".Resources", typeof(T).Assembly);

        /// <summary>
        /// The string of <paramref name="key"/> for the current UI culture.
        /// </summary>
        public static string Localise(string key)
        {
            return _resourceManager.GetString(key);
        }
    }
}
