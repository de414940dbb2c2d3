// Stand-in for the Brevity string helpers, which no registry here serves (see README.md):
// only the member that the export calls.
using System;

namespace Brevity
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the string with the suffix appended, unless it already ends with it.
        /// </summary>
        public static string EnsureTrailing(this string value, string suffix)
        {
            return value.EndsWith(suffix, StringComparison.Ordinal) ? value : value + suffix;
        }
    }
}
