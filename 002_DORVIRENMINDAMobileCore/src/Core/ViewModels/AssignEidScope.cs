/*
 * Chooses between EID and birth ID; Eid, at 0, is the default.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public enum AssignEidScope
    {
        Eid,
        BirthId
    }
}
