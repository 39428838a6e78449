/*
 * Reads the current herd's mating events, newest first, groups them by local calendar day and
 * counts animals not yet uploaded. Each event becomes a RecentMatingEventBatchViewModel that
 * formats bull, batch and product text by event type, and each day becomes a
 * RecentMatingEventDateGroupModel holding those batches. LoadRecentEvents fills the list and the
 * count, and BeginEditEvent hands one event to the session for editing.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Domain;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Task = System.Threading.Tasks.Task;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class MatingHomeViewModel
  {
    private DataContext _dataContext;
    private ApplicationSettings _settings;
    /// <summary>
    /// Evaluated through IoC.Get on every read rather than stored in a field.
    /// </summary>
    private ApplicationSession _session => IoC.Get<ApplicationSession>();

    public List<RecentMatingEventDateGroupModel> RecentEvents { get; private set; }
    public int UnsentEventsCount { get; private set; }
    public bool HasLoadedEvents { get; set; }

    public MatingHomeViewModel(ApplicationSettings settings, DataContext dataContext)
    {
      _dataContext = dataContext;
      _settings = settings;

      RecentEvents = new List<RecentMatingEventDateGroupModel>();
    }

    public Herd CurrentHerd => _session.CurrentHerd;

    public string UnsentEventsMessage
    {
      get
      {
        // No groups gives "No recent events" whatever the count; otherwise a count of 0 reads as
        // all uploaded, 1 gives "1 unsent event" and 3 gives "3 unsent events".
        if (RecentEvents.Count == 0)
          return "No recent events";

        if (UnsentEventsCount < 1)
          return "All events uploaded";

        return $"{UnsentEventsCount} unsent event{(UnsentEventsCount == 1 ? string.Empty : "s")}";
      }
    }

    public void LoadRecentEvents()
    {
      // Without a herd, the earlier lists, count and HasLoadedEvents are left unchanged.
      if (CurrentHerd == null)
        return;

      // Sorting newest first means the first event seen for a day sets that group's EventDate and
      // carries the day header.
      var matingEvents = _dataContext.AnimalEvents.GetAllMatingEvents(CurrentHerd.AnimalGroupBPNumber).OrderByDescending(x => x.EventDate).ToList();

      var totalEvents = 0;
      var events = new List<RecentMatingEventDateGroupModel>();
      var batches = new List<RecentMatingEventBatchViewModel>();
      foreach (var e in matingEvents)
      {
        var batch = new RecentMatingEventBatchViewModel(_dataContext)
        {
          Event = e
        };

        // Groups by local calendar day, not by the stored instant, so two events on the same UTC
        // day can land in different groups after conversion.
        var dateGroup = events.FirstOrDefault(x => x.EventDate.ToLocalTime().Date == e.EventDate.ToLocalTime().Date);
        if (dateGroup == null)
        {
          dateGroup = new RecentMatingEventDateGroupModel
          {
            EventDate = e.EventDate
          };

          events.Add(dateGroup);

          batch.ShowHeader = true;
        }

        dateGroup.Batches.Add(batch);
        batches.Add(batch);

        // Counts animals, not events: an event with 3 associated animals, 1 of them Uploaded, adds
        // 2.
        totalEvents += e.AssociatedAnimals.Count(x => x.Status != EventStatus.Uploaded);
      }

      UnsentEventsCount = totalEvents;
      RecentEvents = events;

      HasLoadedEvents = true;
    }

    /// <summary>
    /// Persists the EditingUnsent status through AnimalEvents.Update, then puts the same event
    /// object in the session with IsEditingUnsent set for the later editing steps.
    /// </summary>
    public void BeginEditEvent(RecentMatingEventBatchViewModel recentEvent)
    {
      recentEvent.Event.Status = EventStatus.EditingUnsent;

      _dataContext.AnimalEvents.Update(recentEvent.Event);

      _session.CurrentEvent = recentEvent.Event;
      _session.IsEditingUnsent = true;
    }
  }

  public class RecentMatingEventBatchViewModel
  {
    private MatingEvent _event;
    private DataContext _dataContext;

    public RecentMatingEventBatchViewModel(DataContext dataContext)
    {
      Cows = new List<AssociatedCow>();
      _dataContext = dataContext;
    }

    public string EventDateDisplay => _event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

    public List<AssociatedCow> Cows { get; set; }

    public MatingEvent Event
    {
      get { return _event; }
      set
      {
        // Cows follows the event's AssociatedAnimals, so value must not be null or this setter
        // throws.
        _event = value;
        Cows = _event.AssociatedAnimals;
      }
    }

    public void Initialise(Guid eventId)
    {
      Event = _dataContext.AnimalEvents.GetEventById<MatingEvent>(eventId);
      Cows = Event.AssociatedAnimals;
    }

    public bool ShowHeader { get; set; }

    public string CowSummary
    {
      get
      {
        // Exactly one cow shows its display ID; any other count, 0 included, reads like "4
        // animals".
        if (Cows.Count == 1)
          return $"Animal {Cows.First().AnimalDisplayID}";

        return $"{Cows.Count} animals";
      }
    }

    public string EventTypeDisplay => Event.EventType.Description();

    public string BullDisplay
    {
      get
      {
        var displayTemplate = "Bull {0}";
        // DIY mating shows the bull code as stored; natural mating falls back to a message when no
        // display ID exists; other event types show nothing.
        switch (Event.EventType)
        {
          case EventType.DIYMating:
            return string.Format(displayTemplate, Event.Data.BullCode);

          case EventType.NaturalMating:
            if (string.IsNullOrEmpty(Event.Data.BullDisplayId))
              return "No bull recorded";

            return string.Format(displayTemplate, Event.Data.BullDisplayId);
        }

        return string.Empty;
      }
    }

    public string Detail
    {
      get
      {
        if (Event.EventType == EventType.DIYMating)
        {
          if (string.IsNullOrEmpty(Event.Data.SemenBatchCode))
            return "No batch recorded";

          return Event.Data.SemenBatchCode;
        }

        return string.Empty;
      }
    }

    /// <summary>
    /// True for the same two event types that BullDisplay formats.
    /// </summary>
    public bool HasExtraDetail => Event.EventType == EventType.DIYMating || Event.EventType == EventType.NaturalMating;

    public string ProductDisplay
    {
      get
      {
        if (Event.EventType == EventType.DIYMating)
        {
          if (string.IsNullOrEmpty(Event.Data.Product.Description()))
            return "No product recorded";

          return Event.Data.Product.Description();
        }

        return string.Empty;
      }
    }
  }

  /// <summary>
  /// One day in the recent list; EventDate comes from the first event added, which is the day's
  /// latest when LoadRecentEvents fills it.
  /// </summary>
  public class RecentMatingEventDateGroupModel
  {
    public DateTime EventDate { get; set; }
    public string EventDateDisplay => EventDate.ToLocalTime().GetDateTheWayEliLikesIt();
    public List<RecentMatingEventBatchViewModel> Batches { get; set; }

    public RecentMatingEventDateGroupModel()
    {
      Batches = new List<RecentMatingEventBatchViewModel>();
    }
  }
}
