namespace DORVIREN.MINDAMobile.Core
{
    public static class ObjectExtensions
    {
        /// <summary>Whether there is a value (the session's checklist, ...).</summary>
        public static bool IsNotNull<T>(this T value) where T : class
        {
            return value != null;
        }
    }
}
