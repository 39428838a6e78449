/*
 * Identifier kinds for lookup; Tag, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum LookupScope
    {
        Tag,
        BirthId,
        Eid,
        AhbId,
    }
}
