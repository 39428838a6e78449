/*
 * Sections of the group animal list; Unknown, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum GroupAnimalsSectionType
    {
        Unknown,
        Warning,
        NotYetAdded,
        AlreadyAdded
    }
}
