using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A reason an animal leaves the herd, with the fates (culled, sold, died) it applies to.</summary>
    public class RemovalReason
    {
        [PrimaryKey]
        public string Code { get; set; }

        public string Description { get; set; }

        /// <summary>The fates the reason applies to.</summary>
        public RemovalType Fates { get; set; }

        [Ignore]
        public string DescriptionSentenceCase => string.IsNullOrEmpty(Description)
            ? Description
            : Description.Substring(0, 1).ToUpper() + Description.Substring(1).ToLower();
    }
}
