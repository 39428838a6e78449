/*
 * Group animal screen modes; ViewOnly, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum GroupAnimalScreenMode
    {
        ViewOnly,
        Edit,
        Create
    }
}
