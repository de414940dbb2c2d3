/*
 * Maps resource files to cultures once, at construction, and answers lookups with fallback keys
 * and culture fallback. The constructor takes the file list from the HTTP cache under a
 * per-base-name key, scanning the application directory tree when the cache has none. It then
 * loads each accepted file into a ResXResourceSet. Get tries the key and then each fallback key in
 * the requested culture before moving to the parent culture.
 */
using System.IO;
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web;
using System.Resources;
using System.Globalization;
using Brevity;

namespace NorlaDor
{
    /// <summary>
    /// Loads every "&lt;base&gt;.resx" and "&lt;base&gt;.&lt;culture&gt;.resx" under the application
    /// directory into one resource set per culture, and resolves keys up the culture parent chain.
    /// </summary>
    public class ResourceManager
    {
        private readonly Dictionary<CultureInfo, ResourceSet> _resources;
        private readonly bool _hasCheckedForFiles;

        public ResourceManager(string resourceBaseName)
        {
            if (_hasCheckedForFiles)
                return;

            string[] allFiles = null;
            var cacheKey = $"ResourceFiles({resourceBaseName})";
            if (HttpContext.Current != null)
                allFiles = (string[])HttpContext.Current.Cache[cacheKey];

            // An empty cached array counts as a miss, so the directory is scanned again.
            if (allFiles == null || allFiles.Length == 0)
            {
                // The wildcard also matches names like TemplateNamesOld.resx; the filter below
                // drops those.
                allFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory.EnsureTrailing("\\"), $"{resourceBaseName}*.resx", SearchOption.AllDirectories);
                if (HttpContext.Current != null)
                    HttpContext.Current.Cache[cacheKey] = allFiles;
            }

            _hasCheckedForFiles = true;

            if (allFiles.Length > 0)
            {
                _resources = new Dictionary<CultureInfo, ResourceSet>();

                foreach (var file in allFiles)
                {
                    // The culture part must contain no dot, so "TemplateNames.nb-NO.resx" yields
                    // "nb-NO".
                    var regex = new Regex($"^{resourceBaseName}\\.(?<culture>[^\\.]+)\\.resx$",
                        RegexOptions.IgnoreCase);

                    var fileName = Path.GetFileName(file);
                    if (!regex.IsMatch(fileName) && !string.Equals(fileName, $"{resourceBaseName}.resx", StringComparison.OrdinalIgnoreCase))
                        continue;
                    var enumerator = regex.Matches(fileName).GetEnumerator();

                    var resource = new ResXResourceSet(file);
                    var cultureInfo = CultureInfo.InvariantCulture;

                    if (enumerator.MoveNext() && enumerator.Current != null)
                    {
                        // "TemplateNames.en.resx" maps to culture "en"; "TemplateNames.resx" maps
                        // to invariant, and other names are skipped. A later file with the same
                        // culture overwrites an earlier one.
                        cultureInfo = new CultureInfo(((Match)enumerator.Current).Result("${culture}"));
                    }

                    _resources[cultureInfo] = resource;
                }
            }
        }

        public string Get(string key, CultureInfo culture, params string[] fallbackKeys)
        {
            // No resource files were found, so every lookup yields null.
            if (_resources == null)
                return null;

            // Example: Get("x", no, "F1") tries "x" and then "F1" in the no set. If both are
            // empty, it repeats the search in the parent culture, ending at invariant, whose value
            // is returned as is and may be null.
            if (_resources.ContainsKey(culture))
            {
                var value = _resources[culture].GetString(key);
                if (string.IsNullOrEmpty(value) && fallbackKeys != null && fallbackKeys.Length > 0)
                {
                    var fallbackKeysEnumerator = fallbackKeys.GetEnumerator();
                    while (string.IsNullOrEmpty(value) && fallbackKeysEnumerator.MoveNext())
                        value = _resources[culture].GetString((string)fallbackKeysEnumerator.Current);
                }

                if (culture == CultureInfo.InvariantCulture)
                    return value;

                return string.IsNullOrEmpty(value) ? Get(key, culture.Parent, fallbackKeys) : value;
            }

            // A culture with no file of its own is skipped by moving to its parent.
            if (culture != CultureInfo.InvariantCulture)
                return Get(key, culture.Parent, fallbackKeys);

            return _resources.ContainsKey(CultureInfo.InvariantCulture) ? Get(key, CultureInfo.InvariantCulture, fallbackKeys) : null;
        }
    }
}
