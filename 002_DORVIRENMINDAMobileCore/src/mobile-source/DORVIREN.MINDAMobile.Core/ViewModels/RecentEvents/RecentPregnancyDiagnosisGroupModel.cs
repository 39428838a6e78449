/*
 * Summarises a group of pregnancy diagnosis events for the recent events list: a date taken from
 * the first event, an animal count and the share diagnosed empty, both counted over the applicable
 * subset, and a status combined from every event.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class RecentPregnancyDiagnosisGroupModel
{
  public IEnumerable<PregnancyDiagnosisEvent> Events;
  
  // When in a group of events occurring on the same day, only the first event will render a date header
  public bool DateHeaderVisible = true;

  public RecentPregnancyDiagnosisGroupModel(IEnumerable<PregnancyDiagnosisEvent> animalEvents)
  {
    Events = animalEvents;
  }

  public string EventDateDisplay => Events.First().EventDate.ToLocalTime().GetDateTheWayEliLikesIt(false);

  public DateTime EventDate => Events.First().EventDate;

  /// <summary>
  /// Recomputed on each access, so every summary property filters Events again.
  /// </summary>
  private List<PregnancyDiagnosisEvent> _applicableEvents => 
    EventUtils.GetApplicableEvents(Events);

  public string AnimalSummary => $"{_applicableEvents.Count()} animal{(_applicableEvents.Count() == 1 ? "" : "s")}";

  public string DiagnosisSummary => $"{EmptyPercent}% empty";

  /// <summary>
  /// The decimal cast avoids integer division, and ties round to even, e.g. 3 empty of 8 gives 37.5
  /// and then 38, while 1 of 8 gives 12.5 and then 12.
  /// </summary>
  private int EmptyPercent => (int)Math.Round(100 * (decimal)_applicableEvents.Count(e => e.Data.Diagnosis == PregnancyDiagnosis.Empty) / _applicableEvents.Count(), 0, MidpointRounding.ToEven);

  /// <summary>
  /// Uses all events, not only the applicable ones.
  /// </summary>
  public EventStatus Status => EventUtils.GetStatusForLandingPage(Events.Select(x => x.Status));
}
