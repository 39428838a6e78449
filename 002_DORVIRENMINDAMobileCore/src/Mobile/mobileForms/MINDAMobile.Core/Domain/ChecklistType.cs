namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>The kind of a checklist; the values are MINDA's.</summary>
    public enum ChecklistType
    {
        /// <summary>A list of animals to check, made by the user.</summary>
        Animal = 0,
        /// <summary>The name the upload uses for animal checklists.</summary>
        Default = Animal,
        Job = 1,
        ClearForSale = 2
    }
}
