using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>
    /// The rules of the farm's identifiers (tags, birth IDs, AHB IDs, EIDs), seasons, and searching animals by them.
    /// </summary>
    public static class DomainHelper
    {
        #region Identifier formats

        /// <summary>A management (tag) number.</summary>
        public static readonly Regex TagRegex = new Regex(@"^\d{1,5}$", RegexOptions.Compiled);

        /// <summary>A temporary tag: letters and digits.</summary>
        public static readonly Regex TempTagRegex = new Regex(@"^[A-Za-z0-9]{1,8}$", RegexOptions.Compiled);

        /// <summary>A participant code, the prefix of a birth ID.</summary>
        public static readonly Regex BirthIDPrefixRegex = new Regex(@"^[A-Z]{1,4}$", RegexOptions.Compiled);

        /// <summary>A character that may be typed into a participant code.</summary>
        public static readonly Regex IsValidPtptPartial = new Regex(@"^[A-Z]$", RegexOptions.Compiled);

        /// <summary>A character that is neither a letter nor a digit.</summary>
        public static readonly Regex SpecialCharacterRegex = new Regex(@"^[^A-Za-z0-9]$", RegexOptions.Compiled);

        public static readonly Regex BirthIDRegex = new Regex(@"^(?<Prefix>[A-Za-z]{1,4})-?(?<Year>\d{2})-?(?<SequenceNumber>\d{1,5})$", RegexOptions.Compiled);

        public static readonly Regex AhbIDRegex = new Regex(@"^(?<Prefix>\d{1,6})-?(?<Year>\d{2})-?(?<SequenceNumber>\d{1,5})$", RegexOptions.Compiled);

        /// <summary>A whole EID: 15 or 16 digits, with or without the space after the country code.</summary>
        public static readonly Regex EIDRegex = new Regex(@"^\d{3,4} ?\d{12}$", RegexOptions.Compiled);

        /// <summary>The two-digit year code of a birth or AHB ID.</summary>
        public static string GetYearCode(int year)
        {
            return (year % 100).ToString("D2");
        }

        public static string BirthId(string prefix, string year, string sequence)
        {
            if (string.IsNullOrWhiteSpace(prefix) || string.IsNullOrWhiteSpace(year) || string.IsNullOrWhiteSpace(sequence))
            {
                return null;
            }

            var yearCode = year.Trim().Length > 2 ? year.Trim().Substring(year.Trim().Length - 2) : year.Trim().PadLeft(2, '0');
            return $"{prefix.Trim().ToUpper()}-{yearCode}-{sequence.Trim()}";
        }

        public static string BirthId(string prefix, int? year, int? sequence)
        {
            if (!year.HasValue || !sequence.HasValue)
            {
                return null;
            }

            return BirthId(prefix, GetYearCode(year.Value), sequence.Value.ToString());
        }

        public static string AhbId(string herdCode, string year, string sequence)
        {
            return BirthId(herdCode, year, sequence);
        }

        /// <summary>The two-digit year of a birth ID, or null when <paramref name="birthId"/> is not one.</summary>
        public static string BirthYearFromBirthId(string birthId)
        {
            var match = BirthIDRegex.Match(birthId ?? string.Empty);
            return match.Success ? match.Groups["Year"].Value : null;
        }

        /// <summary>An EID as stored and compared: digits only.</summary>
        public static string SanitiseEid(string eid)
        {
            return eid == null ? null : new string(eid.Where(char.IsLetterOrDigit).ToArray());
        }

        #endregion

        /// <summary>The dairy season a date falls in, named by the year it starts (1 June).</summary>
        public static int Season(DateTime date)
        {
            return date.Month >= 6 ? date.Year : date.Year - 1;
        }

        /// <summary>Orders identifiers the way farmers read them: numbers by value, then text with its numbers by value.</summary>
        public class IdComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (x == y) return 0;
                if (x == null) return 1;
                if (y == null) return -1;

                var xParts = Regex.Split(x, @"(\d+)");
                var yParts = Regex.Split(y, @"(\d+)");
                for (var i = 0; i < Math.Min(xParts.Length, yParts.Length); i++)
                {
                    int result;
                    if (long.TryParse(xParts[i], out var xNumber) && long.TryParse(yParts[i], out var yNumber))
                    {
                        result = xNumber.CompareTo(yNumber);
                    }
                    else
                    {
                        result = string.Compare(xParts[i], yParts[i], StringComparison.OrdinalIgnoreCase);
                    }

                    if (result != 0) return result;
                }
                return xParts.Length.CompareTo(yParts.Length);
            }
        }

        #region Searching

        /// <summary>
        /// The items whose tag starts with <paramref name="filter"/>, or whose birth or AHB ID contains it, or
        /// (when <paramref name="searchEid"/>) whose EID ends with it.
        /// </summary>
        public static IEnumerable<T> Search<T>(this IEnumerable<T> items, Func<T, string> tag, Func<T, string> birthId,
            Func<T, string> ahbId, Func<T, string> eid, string filter, bool searchEid = true)
        {
            if (string.IsNullOrWhiteSpace(filter))
            {
                return items;
            }

            var text = filter.Trim();
            var sanitisedEid = SanitiseEid(text);
            return items.Where(x =>
                (tag(x)?.StartsWith(text, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (birthId(x)?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (ahbId(x)?.Contains(text, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (searchEid && sanitisedEid.Length > 0 && (SanitiseEid(eid(x))?.EndsWith(sanitisedEid) ?? false)));
        }

        /// <summary>The items with the EID <paramref name="eid"/> (<paramref name="exact"/>) or an EID ending with it.</summary>
        public static IEnumerable<T> SearchByEid<T>(IEnumerable<T> items, Func<T, string> eidSelector, string eid, bool exact)
        {
            var search = SanitiseEid(eid);
            if (string.IsNullOrEmpty(search))
            {
                return Enumerable.Empty<T>();
            }

            return items.Where(x =>
            {
                var itemEid = SanitiseEid(eidSelector(x));
                return itemEid != null && (exact ? itemEid == search : itemEid.EndsWith(search));
            });
        }

        /// <summary>The items whose tag starts with <paramref name="tag"/>; an exact match is the more relevant.</summary>
        public static IEnumerable<(T Item, int Relevance)> FilterByTag<T>(IEnumerable<T> items, Func<T, string> tagSelector, string tag)
        {
            var search = tag?.Trim() ?? string.Empty;
            return items
                .Select(x => (Item: x, Tag: tagSelector(x)))
                .Where(x => x.Tag != null && x.Tag.StartsWith(search, StringComparison.OrdinalIgnoreCase))
                .Select(x => (x.Item, x.Tag.Equals(search, StringComparison.OrdinalIgnoreCase) ? 1 : 0));
        }

        /// <summary>The items whose EID contains <paramref name="eid"/>; an exact match, then an ending, is the more relevant.</summary>
        public static IEnumerable<(T Item, int Relevance)> FilterByEid<T>(IEnumerable<T> items, Func<T, string> eidSelector, string eid)
        {
            var search = SanitiseEid(eid) ?? string.Empty;
            return items
                .Select(x => (Item: x, Eid: SanitiseEid(eidSelector(x))))
                .Where(x => x.Eid != null && x.Eid.Contains(search))
                .Select(x => (x.Item, x.Eid == search ? 2 : x.Eid.EndsWith(search) ? 1 : 0));
        }

        /// <summary>The items whose birth ID matches the parts given; each part matched exactly adds to the relevance.</summary>
        public static IEnumerable<(T Item, int Relevance)> FilterByBirthId<T>(IEnumerable<T> items, Func<T, string> birthIdSelector,
            string prefix, string year, string sequence)
        {
            return FilterByParts(items, birthIdSelector, BirthIDRegex, prefix, year, sequence);
        }

        /// <summary>The items whose AHB ID matches the parts given; each part matched exactly adds to the relevance.</summary>
        public static IEnumerable<(T Item, int Relevance)> FilterByAhbId<T>(IEnumerable<T> items, Func<T, string> ahbIdSelector,
            string herdCode, string year, string sequence)
        {
            return FilterByParts(items, ahbIdSelector, AhbIDRegex, herdCode, year, sequence);
        }

        private static IEnumerable<(T Item, int Relevance)> FilterByParts<T>(IEnumerable<T> items, Func<T, string> selector, Regex format,
            string prefix, string year, string sequence)
        {
            var searched = new[] { prefix?.Trim(), year?.Trim(), sequence?.Trim() };
            foreach (var item in items)
            {
                var match = format.Match(selector(item) ?? string.Empty);
                if (!match.Success)
                {
                    continue;
                }

                var parts = new[] { match.Groups["Prefix"].Value, match.Groups["Year"].Value, match.Groups["SequenceNumber"].Value };
                var relevance = 0;
                var matches = true;
                for (var i = 0; i < parts.Length && matches; i++)
                {
                    if (string.IsNullOrEmpty(searched[i]))
                    {
                        continue;
                    }

                    matches = parts[i].StartsWith(searched[i], StringComparison.OrdinalIgnoreCase);
                    if (parts[i].Equals(searched[i], StringComparison.OrdinalIgnoreCase))
                    {
                        relevance++;
                    }
                }

                if (matches)
                {
                    yield return (item, relevance);
                }
            }
        }

        #endregion
    }
}
