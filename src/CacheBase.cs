using System;

namespace com.zalronex.coreext.cachemanager
{
    /// <summary>
    /// Базовый класс кэширования
    /// </summary>
    public class CacheBase
    {
        /// <summary>
        /// Интервал кэширования в минутах
        /// <remarks>
        /// Если интервал равен 0 мин., то кэширование отключено
        /// </remarks>
        /// </summary>
        protected int _duration = 5;
        /// <summary>
        /// Количество запросов по достижению которого срабатывает Maintenance()
        /// </summary>
        protected int _maxQueries = 5000;

        /// <summary>
        /// One lock object shared by all stores and the manager, used only to serialize prefix
        /// generation in getUnique().
        /// </summary>
        private static object _sync = new object();

        /// <summary>
        /// Конструктор
        /// </summary>
        protected CacheBase() { }

        /// <summary>
        /// Генерация ключа кэша
        /// </summary>
        /// <param name="key">Идентификатор</param>
        /// <returns></returns>
        protected static string getKey(string key)
        {
            return key;
        }

        /// <summary>
        /// Уникальный префикс кэша
        /// </summary>
        /// <returns></returns>
        protected static string getUnique()
        {
            // Calls made in the same second format the same time text and get the same prefix, so
            // the lock alone does not make prefixes distinct.
            lock (_sync)
            {
                // It is necessary to prevent multiplicity of names of prefixes
                return DateTime.Now.ToString().GetHashCode().ToString("x");
            }
        }

        /// <summary>
        /// Интервал кэширования в минутах
        /// <remarks>
        /// Если интервал равен 0 мин., то кэширование отключено
        /// </remarks>
        /// </summary>
        public int Duration
        {
            // A duration of 0 or less means every entry counts as expired on its first read, which
            // in effect turns caching off.
            get
            {
                return _duration;
            }

            set
            {
                if (_duration == value)
                {
                    return;
                }

                _duration = value;
            }
        }

        /// <summary>
        /// Количество запросов по достижению которого срабатывает Maintenance()
        /// </summary>
        public int MaxQueries
        {
            get
            {
                return _maxQueries;
            }

            // Takes effect at the next Get; a value of 0 or less makes every Get run
            // Maintenance().
            set
            {
                if (_maxQueries == value)
                {
                    return;
                }

                _maxQueries = value;
            }
        }
    }
}
