/*
 * Supplies combo specifications whose kitchen tag is not blank, reading them through the client
 * and keeping them in the process-wide MemoryCache under one fixed key. The public method goes
 * through the cache-or-fetch path and filters the result. A fetch that returns an empty list is
 * not cached, so later calls keep asking the client until it returns combos.
 */
using Resto.Front.Api.Integration.Combo;
using Resto.Front.Api.Integration.Combo.Common;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Newtonsoft.Json;

namespace Resto.Front.Api.KitchenOrderUpdater
{
    public class ComboSpecificationProvider
    {
        /// <summary>
        /// Because the cache is MemoryCache.Default, every instance in the process reads and
        /// overwrites this one entry.
        /// </summary>
        private const string CacheKey = "KOU.ComboServiceCachedCombos";
        private readonly MemoryCache _cache = MemoryCache.Default;
        private readonly IComboSpecificationClient _comboSpecificationClient;
        private readonly int _comboSettingsCacheExpirationTimeoutInMinutes;
        private readonly ILog _log;

        public ComboSpecificationProvider(ILog log, [NotNull] IComboSpecificationClient comboSpecificationClient, int comboSettingsCacheExpirationTimeoutInMinutes)
        {
            // Zero is accepted here; only negative timeouts are rejected.
            if (comboSettingsCacheExpirationTimeoutInMinutes < 0)
                throw new ArgumentOutOfRangeException(nameof(comboSettingsCacheExpirationTimeoutInMinutes));
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _comboSpecificationClient = comboSpecificationClient ?? throw new ArgumentNullException(nameof(comboSpecificationClient));
            _comboSettingsCacheExpirationTimeoutInMinutes = comboSettingsCacheExpirationTimeoutInMinutes;
        }

        /// <summary>
        /// Always calls the client and returns its list. A non-empty list is stored with an
        /// absolute expiry of now plus the configured minutes, so with a 10-minute timeout the
        /// entry lapses 10 minutes after the fetch, however often it is read.
        /// </summary>
        private IReadOnlyList<ComboSpecification> GetAvailableCombos()
        {
            var result = _comboSpecificationClient.GetCombos();
            if (result.Any())
            {
                _cache.Set(CacheKey, result, DateTimeOffset.UtcNow.AddMinutes(_comboSettingsCacheExpirationTimeoutInMinutes));
                _log.InfoFormat(@"Updated combos cache. New count: {0}. Combo data: '{1}'", result.Count.ToString(), JsonConvert.SerializeObject(result));
            }

            return result;
        }

        private IReadOnlyList<ComboSpecification> GetAvailableCachedCombos()
        {
            // The type check also treats an entry of any other type as a miss, which falls through
            // to a fresh fetch.
            if (_cache.Contains(CacheKey) && _cache.Get(CacheKey) is IReadOnlyList<ComboSpecification> cachedValue)
            {
                return cachedValue;
            }

            return GetAvailableCombos();
        }

        /// <summary>
        /// Возвращает список комбо с кухонным тегом
        /// </summary>
        public IReadOnlyList<ComboSpecification> GetCombosWithKitchenTags()
        {
            var cachedCombos = GetAvailableCachedCombos();
            // Blank, whitespace-only or null tags are dropped, and a new list is built on every
            // call.
            return cachedCombos.Where(x => string.IsNullOrWhiteSpace(x.KitchenTag) == false).ToList();
        }
    }
}
