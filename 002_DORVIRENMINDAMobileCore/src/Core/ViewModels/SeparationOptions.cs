/*
 * Yes or No choice; Yes is 0, so an unset value reads as Yes.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum SeparationOptions
    {
        Yes,
        No
    }
}
