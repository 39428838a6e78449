/*
 * Row shape for an animal key on a date with a validity flag, plus a subclass that adds an
 * activity id and can be built from RecentActivityData.
 */
using System;
using DORVIREN.MINDAMobile.Core.Utilities;
using Newtonsoft.Json;

namespace DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
public class HistoricAnimal
{
    public int AnimalKey { get; set; }
    public DateTime Date { get; set; }
    public bool IsValid { get; set; }

    public HistoricAnimal() { }
    /// <summary>
    /// Copies all three fields, so the new instance does not change when the source does.
    /// </summary>
    public HistoricAnimal(HistoricAnimal animal) { AnimalKey = animal.AnimalKey; Date = animal.Date; IsValid = animal.IsValid; }
}

public class HistoricAnimalWithRecentActivityId : HistoricAnimal
{
    public Guid ActivityId { get; set; }
    public HistoricAnimalWithRecentActivityId() { }
    public HistoricAnimalWithRecentActivityId(RecentActivityData data)
    {
        // Uses the stored AnimalKey when present and otherwise parses one out of EventData via
        // RecentActivityHelper.
        AnimalKey = data.AnimalKey.HasValue ? data.AnimalKey.Value : RecentActivityHelper.ParseAnimalKey(data.EventData);
        Date = data.ActivityDate;
        // Animals built from activity data always start valid.
        IsValid = true;
        ActivityId = data.ActivityId;
    }
}
