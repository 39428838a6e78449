/*
 * Foetus counts observed: UnableToDetermine takes 0, so One has the value 1, Four has 4 and
 * Multiple has 5.
 */
namespace DORVIREN.MINDAMobile.Core.WebService.DTO;

public enum NumberOfFoetusObserved
{
    UnableToDetermine,
    One,
    Two,
    Three,
    Four,
    Multiple
}
