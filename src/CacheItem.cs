using System;

namespace com.zalronex.coreext.cachemanager{
    /// <summary>
    /// Элемент. Значение кэша
    /// </summary>
    internal sealed class CacheItem
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public CacheItem() {
            // The creation time is set once and never refreshed, so expiry is measured from when
            // the entry was added, not from its last read.
            this.TimeCreation = DateTime.Now;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="key">Идетификатор</param>
        /// <param name="item">Значение</param>
        public CacheItem(string key, object item) : this()
        {
            // Holds the full key (prefix and key) used by the store dictionary, so Maintenance()
            // can remove the entry by this value.
            Key = key;
            Item = item;
        }

        #endregion

        /// <summary>
        /// Значение
        /// </summary>
        public object Item { get; set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Метка времени значения
        /// </summary>
        public DateTime TimeCreation { get; private set; }
    }
}
