using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain.Model;

/// <summary>A paddock in a farm walk with the cover recorded on the walk's date and the cover before it.</summary>
public class FarmWalkPaddock : Paddock
{
    [Ignore]
    public PastureCover LatestPastureCover { get; set; }

    [Ignore]
    public PastureCover PreviousPastureCover { get; set; }

    /// <summary>Growth a day (kg DM/ha) between the previous cover and the latest, when both have a cover on different days.</summary>
    [Ignore]
    public decimal? PastureGrowth
    {
        get
        {
            if (LatestPastureCover?.Cover == null || PreviousPastureCover?.Cover == null)
            {
                return null;
            }

            var days = (LatestPastureCover.Date.Date - PreviousPastureCover.Date.Date).Days;
            return days > 0 ? (LatestPastureCover.Cover - PreviousPastureCover.Cover) / days : null;
        }
    }
}
