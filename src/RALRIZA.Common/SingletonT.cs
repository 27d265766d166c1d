using System;

namespace RALRIZA.Common
{
    /// <summary>
    /// One instance of T, made on first use (a private constructor is allowed).
    /// </summary>
    public static class SingletonT<T> where T : class
    {
        #region Fields
        private static readonly Lazy<T> _instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));
        #endregion

        public static T Instance
        {
            get
            {
                return _instance.Value;
            }
        }
    }
}
