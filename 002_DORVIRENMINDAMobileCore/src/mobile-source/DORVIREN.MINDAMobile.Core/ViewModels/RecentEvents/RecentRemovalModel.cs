/*
 * Holds the display models for recent removals. Each RecentRemovalModel turns one removal event
 * into its date, animal summary, type, reason and status text. RecentRemovalDateGroupModel
 * collects those models under one date.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class RecentRemovalDateGroupModel
{
  public DateTime Date { get; set; }
  public string DateDisplay => Date.ToLocalTime().GetDateTheWayEliLikesIt(false);
  public List<RecentRemovalModel> Removals { get; set; }

  public RecentRemovalDateGroupModel()
  {
    // Starts empty so callers can add removals without a null check.
    Removals = new List<RecentRemovalModel>();
  }
}

public class RecentRemovalModel
{
  public RemovalEvent Event;

  public RecentRemovalModel(RemovalEvent animalEvent)
  {
    Event = animalEvent;
  }

  public string EventDateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt(false);

  public bool ShowHeader { get; set; }

  public string AnimalSummary
  {
    get
    {
      // Only exactly one animal shows its ID. Any other count, zero included, shows a number such
      // as "0 animals".
      if (Event.AssociatedAnimals.Count == 1)
      {
        return $"Animal {Event.AssociatedAnimals.First().AnimalDisplayID}";
      }
      else
      {
        return $"{Event.AssociatedAnimals.Count} animals";
      }
    }
  }

  public string RemovalType => Event.Data.RemovalType.Description();

  public string Reason => Event.Data.ReasonDescription;

  public EventStatus Status => Event.Status;

  public bool MultiAnimal => Event.AssociatedAnimals.Count > 1;

  public List<AssociatedCow> Animals => Event.AssociatedAnimals;

  /// <summary>
  /// Format "N" gives 32 hex digits with no hyphens.
  /// </summary>
  public string EventId => Event.Id.ToString("N");
}
