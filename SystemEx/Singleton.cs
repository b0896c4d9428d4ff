using System;

namespace WELNEVEL.SystemEx
{
    /// <summary>
    /// Hands out one lazily made instance of <typeparamref name="T"/> for each T.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T());

        /// <summary>
        /// The one instance of T, made on first use.
        /// </summary>
        public static T Instance
        {
            get { return _instance.Value; }
        }
    }
}
