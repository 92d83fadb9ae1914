namespace com.zalronex.coreext.cachemanager
{
    /// <summary>
    /// Keeps a single process-wide registry of stores, each found by its name and
    /// created on first request.
    /// </summary>
    public sealed class CacheManager : CacheBase
    {
        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        private CacheManager() { }

        #endregion

        #region Переопределение свойств


        private static CacheStorageService _cache = new CacheStorageService();

        private static int _durationDefault = 5;

        /// <summary>
        /// Интервал кэширования по умолчанию
        /// </summary>
        public static int DurationDefault
        {
            get
            {
                return _durationDefault;
            }

            set
            {
                if (_durationDefault == value)
                {
                    return;
                }

                _durationDefault = value;
            }
        }

        private static int _maxQueriesDefault = 5000;

        /// <summary>
        /// Количество запросов по достижению которого срабатывает Maintenance(), по умолчанию
        /// </summary>
        public static int MaxQueriesDefault
        {
            get
            {
                return _maxQueriesDefault;
            }

            set
            {
                if (_maxQueriesDefault == value)
                {
                    return;
                }

                _maxQueriesDefault = value;
            }
        }

        #endregion

        #region Работа с кэшем

        /// <summary>
        /// Получить хранилище кэша по идентификатору
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <param name="prefix">Префикс значений кэша</param>
        /// <returns></returns>
        public static CacheService Get(string key, string prefix)
        {
            CacheService res = null;
            try
            {
                lock (_cache )
                {
                    // Stores are keyed by their name alone; the prefix plays no part
                    // in finding an existing store.
                    string endKey = getKey(key);
                    if (_cache.ContainsKey(endKey))
                    {
                        // An existing store is returned unchanged; the prefix passed on this call
                        // is ignored along with the current default values.
                        _cache.TryGetValue(endKey, out res);
                    }
                    else
                    {
                        // Defaults are read only when a store is created, so changing them later
                        // does not affect stores that already exist.
                        res =  new CacheService(_durationDefault, _maxQueriesDefault, prefix);
                        _cache.Add(endKey, res);
                    }
                }
            }
            catch
            {
                throw;
            }
            return res;
        }

        /// <summary>
        /// Получить хранилище кэша по идентификатору
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns></returns>
        public static CacheService Get(string key)
        {
            // Each new store gets its prefix from the current time, and calls made in the same
            // second receive the same prefix.
            return Get(key, getUnique());
        }
        
        /// <summary>
        /// Наличие хранилища кэша
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns></returns>
        public static bool IsExists(string key)
        {
            bool res;
            lock (_cache)
            {
                res = _cache.ContainsKey(getKey(key));
            }
            return res;
        }

        /// <summary>
        /// Метод полной очистки кэша
        /// </summary>
        public static void Flush()
        {
            try
            {
                lock (_cache)
                {
                    // Removes the stores from the registry without flushing them; any caller that
                    // still holds a store keeps its entries, and Get will then create a new, empty
                    // store under the same name.
                    _cache.Clear();
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
