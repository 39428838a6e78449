/*
 * Holds fixed English labels for the calving step screens and a shared button as compile-time
 * constants.
 */
namespace DORVIREN.MINDAMobile
{
    /// <summary>Titles of the calving step screens.</summary>
    public static class ScreenTitles
    {
        public const string CalfSexTitle = "Calf sex";
        public const string CalfCommentTitle = "Comments";
        public const string CalvingNotesTitle = "Notes";
        public const string TemporaryTagNumberTitle = "Temporary ID";
        public const string TemporaryTagColourTitle = "Tag colour";
    }

    /// <summary>Labels shared by many screens.</summary>
    public static class CommonText
    {
        /// <summary>
        /// Const strings are copied into the code that uses them when it is compiled, so changing a
        /// value needs those users rebuilt.
        /// </summary>
        public const string DoneButtonLabel = "Done";
    }
}
