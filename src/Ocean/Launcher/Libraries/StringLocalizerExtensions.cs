/*
 * Wraps a localizer so that every lookup runs with CurrentUICulture switched to a chosen culture
 * and restored afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Extensions.Localization;

namespace Ocean.Launcher.Libraries
{
    public static class StringLocalizerExtensions
    {
        /// <summary>
        /// A localizer that looks its strings up in the given culture (IStringLocalizer.WithCulture
        /// no longer exists).
        /// </summary>
        public static IStringLocalizer WithCulture(this IStringLocalizer localizer, CultureInfo culture)
        {
            return new CultureStringLocalizer(localizer, culture);
        }

        /// <summary>
        /// Hands every lookup to the inner localizer; only the culture in effect during each call
        /// changes.
        /// </summary>
        private class CultureStringLocalizer : IStringLocalizer
        {
            private readonly IStringLocalizer _inner;
            private readonly CultureInfo _culture;

            public CultureStringLocalizer(IStringLocalizer inner, CultureInfo culture)
            {
                _inner = inner;
                _culture = culture;
            }

            public LocalizedString this[string name] => InCulture(() => _inner[name]);

            public LocalizedString this[string name, params object[] arguments] => InCulture(() => _inner[name, arguments]);

            public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
            {
                // ToList makes the lookup finish inside InCulture; a lazy sequence enumerated
                // later would read the caller's culture instead.
                return InCulture(() => _inner.GetAllStrings(includeParentCultures).ToList());
            }

            // The resource lookup reads CultureInfo.CurrentUICulture.
            private T InCulture<T>(Func<T> get)
            {
                var before = CultureInfo.CurrentUICulture;
                // CurrentUICulture belongs to the current thread or async flow, so the switch does
                // not affect other threads.
                CultureInfo.CurrentUICulture = _culture;
                try
                {
                    return get();
                }
                finally
                {
                    // Restored in finally, so a lookup that throws does not leave the thread in
                    // the chosen culture.
                    CultureInfo.CurrentUICulture = before;
                }
            }
        }
    }
}
