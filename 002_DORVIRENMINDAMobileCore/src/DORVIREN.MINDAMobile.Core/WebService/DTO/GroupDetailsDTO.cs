
/*
 * Kinds of set, from Permanent at 0 to SplitMaster at 5.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum SetType
{
    Permanent,
    PickYourOwn,
    RulesBased,
    Configurable,
    NAIT,
    SplitMaster
}
