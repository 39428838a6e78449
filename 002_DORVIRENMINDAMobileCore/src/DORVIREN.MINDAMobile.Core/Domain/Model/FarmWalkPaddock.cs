using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A paddock in a farm walk with the cover recorded on the walk's date and the cover before it.</summary>
public class FarmWalkPaddock : Paddock
{
    [Ignore]
    public PastureCover LatestPastureCover { get; set; }

    [Ignore]
    public PastureCover PreviousPastureCover { get; set; }
}
