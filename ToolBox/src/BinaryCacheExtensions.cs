using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ToolBox
{
    /// <summary>
    /// Validity periods per entry type, kept for each cache.
    /// </summary>
    public static class BinaryCacheExtensions
    {
        private static readonly ConditionalWeakTable<IBinaryCache, Dictionary<string, TimeSpan>> validations =
            new ConditionalWeakTable<IBinaryCache, Dictionary<string, TimeSpan>>();

        /// <summary>
        /// Entries of the given type stay valid for the given period in this cache, instead of
        /// its <see cref="IBinaryCache.ValidPeriod"/>.
        /// </summary>
        public static void RegisterItemValidation(this IBinaryCache cache, string type, TimeSpan validationPeriod)
        {
            Dictionary<string, TimeSpan> periods = validations.GetOrCreateValue(cache);
            lock (periods)
            {
                periods[type] = validationPeriod;
            }
        }

        /// <summary>
        /// The validity period of entries of the type in this cache: the registered one, else the
        /// cache's ValidPeriod.
        /// </summary>
        public static TimeSpan? GetItemValidation(this IBinaryCache cache, string type)
        {
            Dictionary<string, TimeSpan> periods;
            TimeSpan period;
            if (validations.TryGetValue(cache, out periods))
            {
                lock (periods)
                {
                    if (periods.TryGetValue(type, out period))
                    {
                        return period;
                    }
                }
            }
            return cache.ValidPeriod;
        }
    }
}
