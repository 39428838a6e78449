using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    [Flags]
    public enum FindCowResult
    {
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
        IsDry = 512
    }
}
