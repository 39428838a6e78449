/*
 * Generic list row kinds; Header, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum GenericListItemType
    {
        Header,
        Item,
        EmptySectionMessage
    }
}
