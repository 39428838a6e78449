/*
 * Checklist scan outcomes 0 to 6; Ignore, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum ScanResult
    {
        Ignore = 0,
        Unchecked,
        Checked,
        NotInChecklist,
        NotInHerd,
        DuplicateUnchecked,
        DuplicateChecked
    }
}
