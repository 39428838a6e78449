/*
 * String helpers that change the case of the first letter and find the n-th occurrence of a
 * character.
 */
namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class StringExtensions
    {
        public static string FirstLetterToUpper(this string @string)
        {
            if (string.IsNullOrWhiteSpace(@string))
                return @string;

            // The whole string is lowercased first, so "hELLO wORLD" becomes "Hello world";
            // FirstLetterToLower, by contrast, leaves the rest unchanged.
            char[] letters = @string.ToLower().ToCharArray();
            if (letters.Length > 0)
                letters[0] = char.ToUpper(letters[0]);

            return new string(letters);
        }

        public static string FirstLetterToLower(this string @string)
        {
            if (string.IsNullOrWhiteSpace(@string))
                return @string;

            char[] letters = @string.ToCharArray();
            if (letters.Length > 0)
                letters[0] = char.ToLower(letters[0]);

            return new string(letters);
        }

        /// <summary>
        /// Returns the index of the occurence-th match of toFind, counting from one, or -1 when
        /// there are fewer matches or occurence is zero or less. For ',' in "a,b,c" with occurence
        /// 2, the first search finds 1 and the next, starting at 2, finds 3.
        /// </summary>
        public static int CustomIndexOf(this string source, char toFind, int occurence)
        {
            var index = -1;
            for (var i = 0; i < occurence; i++)
            {
                index = source.IndexOf(toFind, index + 1);
                if (index == -1) break;
            }
            return index;
        }
    }
}
