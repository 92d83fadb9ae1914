using System;
using System.Collections;
using System.Collections.Generic;

namespace com.zalronex.coreext.cachemanager
{
    /// <summary>
    /// Сервис кэширования
    /// </summary>
    public sealed class CacheService : CacheBase, IDisposable
    {
        /// <summary>
        /// Счётчик числа запросов до вызова Maintenance()
        /// </summary>
        private int _cntQueries = 0;
        /// <summary>
        /// Хранилище кэша
        /// </summary>
        private CacheStorageItem _cache = new CacheStorageItem();
        /// <summary>
        /// Время последнего обращения к кэшу
        /// </summary>
        private DateTime _lastQuery = DateTime.Now;
        /// <summary>
        /// Префикс кэша
        /// </summary>
        private string _keyPrefix = "";

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="duration">Интервал кэширования в минутах</param>
        /// <param name="maxqueries">Количество запросов по достижению которого срабатывает Maintenance()</param>
        internal CacheService(int duration, int maxqueries) : base()
        {
            // Values are stored without checks, so zero or negative numbers pass straight through
            // to the expiry and cleanup tests.
            _duration = duration;
            _maxQueries = maxqueries;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="duration">Интервал кэширования в минутах</param>
        /// <param name="maxqueries">Количество запросов по достижению которого срабатывает Maintenance()</param>
        /// <param name="prefix">Префикс кэша</param>
        internal CacheService(int duration, int maxqueries, string prefix) : this(duration, maxqueries)
        {
            _keyPrefix = prefix;
        }

        #endregion

        #region Переопределение свойств

        /// <summary>
        /// Префикс кэша
        /// </summary>
        public string KeyPrefix
        {
            get
            {
                return _keyPrefix;
            }

            set
            {
                if (_keyPrefix == value)
                {
                    return;
                }

                // Entries already stored stay under keys built from the old prefix, so after a
                // change they can no longer be reached by key until they expire.
                _keyPrefix = value;
            }
        }

        #endregion

        #region Внутренние методы

        /// <summary>
        /// Добавление элемента в хранилище кэша
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <param name="value">Кэш</param>
        /// <returns></returns>
        public bool Add(string key, object value)
        {
            bool res = false;
            try
            {
                lock (_cache)
                {
                    // The prefix and key are joined, so the same key used in stores with different
                    // prefixes maps to different entries.
                    string endKey = getKey(_keyPrefix + key);
                    // An existing key is never overwritten; the method returns false and the old
                    // value and its creation time are kept.
                    if (!_cache.ContainsKey(endKey))
                    {
                        _cache.Add(endKey, new CacheItem(endKey, value));
                        res = true;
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
        /// Метод очистки кэша
        /// </summary>
        private void Maintenance()
        {
            CacheItem cacheItem = null;
            try
            {
                // Runs on either condition: the query counter has reached the limit, or the store
                // was idle for at least the duration since the last Get.
                TimeSpan timeSpan = DateTime.Now.Subtract(_lastQuery);
                if (_cntQueries >= _maxQueries || timeSpan.TotalMinutes >= _duration)
                {
                    lock (_cache)
                    {
                        // Iterates over a copy of the values, since removing from the dictionary
                        // while enumerating it directly would throw.
                        IEnumerator iCache = new List<CacheItem>(_cache.Values).GetEnumerator();
                        while (iCache.MoveNext())
                        {
                            cacheItem = (CacheItem)iCache.Current;
                            timeSpan = DateTime.Now.Subtract(cacheItem.TimeCreation);
                            if (timeSpan.TotalMinutes >= _duration)
                            {
                                _cache.Remove(cacheItem.Key);
                            }
                        }
                        // The counter is reset only when a sweep actually runs, so it starts
                        // counting toward MaxQueries again from zero.
                        _cntQueries = 0;
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                cacheItem = null;
            }
        }

        #endregion

        #region Работа с кэшем

        /// <summary>
        /// Удаление кэша
        /// </summary>
        /// <param name="key">Идетификатор</param>
        public bool Remove(string key)
        {
            bool res = false;
            try
            {
                lock (_cache)
                {
                    string endKey = getKey(_keyPrefix + key);
                    if (_cache.ContainsKey(endKey))
                    {
                        _cache.Remove(endKey);
                        res = true;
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
        /// Получение кэша
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns></returns>
        public T Get<T>(string key)
        {
            T res = default(T);
            CacheItem cacheItem = null;
            try
            {
                lock (_cache)
                {
                    // An entry whose age in minutes is equal to or greater than Duration is
                    // removed here, and the call returns default(T) just as it would for a missing
                    // key.
                    string endKey = getKey(_keyPrefix + key);
                    if (_cache.ContainsKey(endKey))
                    {
                        _cache.TryGetValue(endKey, out cacheItem);
                        TimeSpan timeSpan = DateTime.Now.Subtract(cacheItem.TimeCreation);
                        if (timeSpan.TotalMinutes < _duration)
                        {
                            // The cast throws InvalidCastException if T does not match the stored
                            // type; a stored null gives default(T) for a reference type.
                            res = (T)cacheItem.Item;
                        }
                        else
                        {
                            if (_cache.ContainsKey(endKey))
                            {
                                _cache.Remove(endKey);
                            }
                        }
                    }
                }
                // Tested before the counter is incremented, so with MaxQueries 5000 the sweep runs
                // on the 5001st Get, because 5000 earlier calls have already been counted.
                if (_cntQueries >= _maxQueries || DateTime.Now.Subtract(_lastQuery).TotalMinutes >= _duration)
                {
                    Maintenance();
                }
                // Only Get updates the last query time and the counter; Add, Remove and IsExists
                // do not count as queries.
                lock (_cache)
                {
                    _lastQuery = DateTime.Now;
                    _cntQueries++;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                cacheItem = null;
            }
            return res;
        }

        /// <summary>
        /// Наличие кэш-значения
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns></returns>
        public bool IsExists(string key)
        {
            // Reports an entry that has expired but has not yet been removed as still present.
            lock (_cache)
            {
                return _cache.ContainsKey(getKey(_keyPrefix + key));
            }
        }

        /// <summary>
        /// Метод полной очистки кэша
        /// </summary>
        public void Flush()
        {
            try
            {
                lock (_cache)
                {
                    _cache.Clear();
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Приведение к IEnumerable
        /// </summary>
        /// <returns></returns>
        public IEnumerable GetItems()
        {
            // Returns a copy of the values taken under the lock, so another thread writing to the
            // store does not disturb its enumeration.
            lock (_cache)
            {
                return new List<CacheItem>(_cache.Values);
            }
        }

        /// <summary>
        /// Приведение к List<T>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> ToList<T>()
        {
            // Every stored value is cast to T, including expired entries not yet swept; one value
            // of a different type makes the whole call throw.
            List<T> list = new List<T>();
            CacheItem cacheItem;
            lock (_cache)
            {
                IEnumerator iCache = _cache.GetEnumerator();
                iCache.Reset();
                while (iCache.MoveNext())
                {
                    cacheItem = ((KeyValuePair<string, CacheItem>)iCache.Current).Value;
                    list.Add((T)cacheItem.Item);
                }
            }
            return list;
        }

        /// <summary>
        /// Освобождение объекта
        /// </summary>
        public void Dispose()
        {
            Flush();
        }

        #endregion
    }
}
