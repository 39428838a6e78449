using System;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class StringExtensions
    {
        #region String.FirstLetter

        /// <summary>
        /// Return a new string with the first letter changed to upper case
        /// </summary>
        /// <param name="string">Input string</param>
        /// <returns></returns>
        public static string FirstLetterToUpper(this string @string)
        {
            if(string.IsNullOrWhiteSpace(@string))
            {
                return @string;
            }

            char[] charArray = @string.ToLower().ToCharArray();

            if(charArray.Length != 0)
            {
                charArray[0] = char.ToUpper(charArray[0]);
            }

            return new string(charArray);
        }

        /// <summary>
        /// Return a new string with the first letter changed to lower case
        /// </summary>
        /// <param name="string">Input string</param>
        /// <returns></returns>
        public static string FirstLetterToLower(this string @string)
        {
            if (string.IsNullOrWhiteSpace(@string))
            {
                return @string;
            }

            char[] charArray = @string.ToCharArray();

            if(charArray.Length != 0)
            {
                charArray[0] = char.ToLower(charArray[0]);
            }

            return new string(charArray);
        }

        #endregion

        #region String.IndexOf

        /// <summary>
        /// Returns the index of the occurence of the specified character in this instance.
        /// </summary>
        /// <param name="source">Input string</param>
        /// <param name="toFind">Character to find occurence of</param>
        /// <param name="occurence">Occurence of character in source</param>
        /// <returns></returns>
        public static int CustomIndexOf(this string source, char toFind, int occurence)
        {
            int index = -1;

            for (int n = 0; n < occurence; n++)
            {
                index = source.IndexOf(toFind, index + 1);
                if(index == -1)
                {
                    break;
                }
            }

            return index;
        }

        public static string HumanReadableString(this string @string)
        {
            var output = Regex.Replace(@string, "([A-Z0-9])", " $1", RegexOptions.Compiled).Trim();
            return output.Substring(0, 1) + output.Substring(1).ToLower();
        }

        #endregion
    }
}
