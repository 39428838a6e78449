/*
 * Animal lookup outcomes as bit flags that combine with bitwise OR.
 */
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// Each named value after None is a distinct power of two from 1 to 134217728, so NotFound |
    /// NotInMilk is 2 + 256 = 258 and both can be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum FindCowResult
    {
        /// <summary>
        /// None is 0: no flags set, and HasFlag(None) is true for any value.
        /// </summary>
        None = 0,
        NoHerd = 1,
        NotFound = 2,
        MultipleMatches = 4,
        AlreadyAdded = 8,
        DuplicateEvent = 16,
        AlreadyInBatch = 32,
        IsMale = 64,
        IsFemale = 128,
        NotInMilk = 256,
        IsDry = 512,
        CowIsDead = 1024,
        CowHasBeenDiscarded = 2048,
        AnimalTreatedInBatchWithoutAntibiotic = 4096,
        AnimalTreatedInBatchWithQuarters = 8192,
        AnimalTreatedInBatchWithVaccination = 16384,
        NotPregChecked = 32768,
        NotBCS = 65536,
        NoBreedingInfoIsKnown = 131072,
        BreedingInfoIsNotPossibleForThisAnimal = 262144,
        ManuallyInputWhyChooseDifferentEidOrManualEidDialog = 524288,
        ManuallyInputWhyChooseTypedNLISDiallog = 1048576,
        ManuallyInputWhyChooseTypedOtherIdDiallog = 2097152,
        IneligibleCattle = 4194304,
        TagMismatch = 8388608,
        BirthIdInUse = 16777216,
        InHoldingPen = 33554432,
        SINo = 67108864,
        NotInThisList = 134217728
    }
}
