namespace DORVIREN.MINDASuite.Core.Utilities
{
    public static class PluralExtensions
    {
        /// <summary>
        /// The "s" a count's noun takes: none for one (or minus one), "s" otherwise.
        /// </summary>
        public static string Pluralise(this int count)
        {
            return count == 1 || count == -1 ? string.Empty : "s";
        }
    }
}
