using System.Collections.Generic;

namespace com.zalronex.coreext.cachemanager
{
    /// <summary>
    /// Хранилище
    /// </summary>
    /// <typeparam name="T">Может быть как CacheItem так и CacheService в зависимости от управляющего.</typeparam>
    internal class CacheStorage<T> : Dictionary<string, T> { }

    /// <summary>
    /// Хранилище. Сервис кэширования
    /// </summary>
    internal sealed class CacheStorageService : CacheStorage<CacheService>{ }

    /// <summary>
    /// Хранилище. Значение кэша
    /// </summary>
    internal sealed class CacheStorageItem : CacheStorage<CacheItem> { }
}
