/*
 * Scan outcomes 0 to 7; NotInTagBucket's explicit 5 equals its implicit position, and Ignore is
 * the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum NaitOnlyScanResult
    {
        Ignore = 0,
        Unchecked,
        Checked,
        AlreadyRegistered,
		AlreadyAssigned,
        NotInTagBucket = 5,
        DuplicateUnchecked,
        DuplicateChecked
    }
}
