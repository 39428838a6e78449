/*
 * Drives the calving home screen: it loads the current herd's recent calving events and unresolved
 * temp-tag calvings, builds the upcoming calving schedule grouped by due date, and starts or
 * reopens a calving event in the shared ApplicationSession. Schedule loading is split from
 * display, because LoadCalvingScheduleAnimals fills a pending list that only
 * SwitchCalvingScheduleModels publishes. InvalidateLoad clears both loaded flags so callers know
 * to reload. EID lookups reuse the injected FindAnAnimalViewModel by overwriting its Scope and
 * Eid. CalvingScheduleRowModel holds one schedule row's text, click action, state and due-date
 * basis.
 */
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
  public class CalvingHomeViewModel
  {
    /// <summary>
    /// Resolved through IoC.Get on every read instead of being stored, so each access returns
    /// whatever session is registered at that moment.
    /// </summary>
    private ApplicationSession _session => IoC.Get<ApplicationSession>();
    private DataContext _dataContext;
    private ApplicationSettings _settings;
    private FindAnAnimalViewModel _animalFindingViewModel;
    private const int DAYS_AGO_RECORDED_CALVINGS = 180;

    public List<CalvingEvent> RecentCalvingEvents { get; set; }
    public bool HasLoadedExpectingAnimals { get; private set; }
    public bool HasLoadedRecentEvents { get; private set; }

    public CalvingHomeViewModel(ApplicationSettings settings, DataContext dataContext, FindAnAnimalViewModel findAnAnimalViewModel)
    {
      _dataContext = dataContext;
      _settings = settings;
      _animalFindingViewModel = findAnAnimalViewModel;
      RecentCalvingEvents = new List<CalvingEvent>();
    }
    public Herd CurrentHerd => _session.CurrentHerd;
    public bool HasTempTags => UnresolvedTempTagCalvings.Any();
    public string TempTagsButtonLabel => $"Temp tags ({UnresolvedTempTagCalvings.Count})";
    public List<RecentCalvingModel> UnresolvedTempTagCalvings { get; set; }
    public List<UpcomingCalvingDateGroupModel> CalvingScheduleAnimals { get; set; }
    /// <summary>
    /// Built by LoadCalvingScheduleAnimals but not seen through CalvingScheduleAnimals until
    /// SwitchCalvingScheduleModels copies it across.
    /// </summary>
    private List<UpcomingCalvingDateGroupModel> _newCalvingScheduleAnimals;
    public DialogContent ColourKeyDialogContent => new DialogContent{Title = null};
    public DialogContent DialogFor(FindCowResult findCowResult)
    {
      // The result is a flag set, so order matters: if both NotFound and IsMale are set, the
      // not-found dialog wins, and any other result goes to the finder's own dialogs.
      if (findCowResult.HasFlag(FindCowResult.NotFound))
        return new DialogContent { Title = "EID not found", Message = "That EID does not exist in the current herd.", PositiveButtonText = "Record anyway", NegativeButtonText = "Cancel" };
      if (findCowResult.HasFlag(FindCowResult.IsMale))
        return new DialogContent { Title = "Invalid animal", Message = "This animal is a bull.", PositiveButtonText = "Record anyway", NegativeButtonText = "Cancel" };
      else
        return _animalFindingViewModel.DialogFor(findCowResult);
    }

    /// <summary>
    /// Picks the identifier matching the lookup scope; any scope not listed gives null.
    /// </summary>
    protected string GetScopeIdentifier(LookupScope scope, Animal animal)
    {
      switch (scope)
      {
        case LookupScope.Tag:
          return animal.ManagementNumber.ToString();
        case LookupScope.BirthId:
          return animal.BirthId;
        case LookupScope.Eid:
          return animal.EId;
        case LookupScope.AhbId:
          return animal.AhbId;
        default:
          return null;
      }
    }

    public void InvalidateLoad()
    {
      HasLoadedRecentEvents = false;
      HasLoadedExpectingAnimals = false;
    }

    public (FindCowResult, Animal) AnimalKeyFromEid(string eid)
    {
      // Scope must be set to Eid before the EID so the finder searches by it; the tuple then reads
      // Animal after GetFindAnimalResult has run the lookup.
      _animalFindingViewModel.Scope = LookupScope.Eid;
      _animalFindingViewModel.Eid = eid;

      return (_animalFindingViewModel.GetFindAnimalResult(), _animalFindingViewModel.Animal);
    }

    public void StartCalvingEvent(int? animalKey = null)
    {
      // EventDate is local midnight converted to UTC, so at UTC+10 a calving on 5 March is stored
      // as 4 March 14:00 UTC, while CreatedDate keeps local time.
      _session.CurrentEvent = new CalvingEvent
      {
        Id = Guid.NewGuid(),
        EventType = EventType.Calving,
        EventDate = DateTime.Now.Date.ToUniversalTime(),
        CreatedDate = DateTime.Now,
        AnimalGroupBPNumber = CurrentHerd.AnimalGroupBPNumber,
        Status = EventStatus.ReadyForUpload,
        AssociatedAnimals = new List<AssociatedCow>()
      };

      // With a key, the animal becomes the event's first associated cow and the session's calving
      // dam; without one, the event has no animals and CurrentCalvingDam keeps its previous value.
      if (animalKey != null)
      {
        var animal = _dataContext.Animals.Get(animalKey.Value);

        _session.CurrentEvent.AssociatedAnimals.Add(new AssociatedCow()
        {
          Id = Guid.NewGuid(),
          EventID = _session.CurrentEvent.Id,
          AnimalKey = animal.AnimalKey,
          Scope = animal.PrimaryScope,
          AnimalDisplayID = animal.PrimaryIdentifier,
          AnimalManagementNumber = animal.ManagementNumber?.ToString(),
          AnimalBirthId = animal.BirthId,
          AnimalAhbId = animal.AhbId,
          AnimalEid = animal.EId,
          Warnings = null
        });
        _session.CurrentCalvingDam = animal;
      }

      // A freshly started event is never a temp-tag resolution, so the flag is cleared here.
      _session.IsResolvingTempTag = false;
    }

    public void LoadRecentCalvingEvents()
    {
      if (CurrentHerd == null)
        return;

      var calvingEvents = _dataContext.AnimalEvents.GetAllCalvingEvents(CurrentHerd.AnimalGroupBPNumber);
      // Pending events are left out of the recent list.
      RecentCalvingEvents = calvingEvents.Where(x => x.Status != EventStatus.Pending).ToList();

      // Newest temp-tag calvings come first, ordered by CreatedDate.
      var tempTagEvents = _dataContext.AnimalEvents.GetTempTagCalvingEvents(CurrentHerd.AnimalGroupBPNumber).OrderByDescending(x => x.CreatedDate);
      UnresolvedTempTagCalvings = tempTagEvents.Select(x => new RecentCalvingModel(x)).ToList();

      HasLoadedRecentEvents = true;
    }

    public string ViewOnlyText()
    {
      return "(View only)";
    }

    public void LoadCalvingScheduleAnimals()
    {
      if (_session.CurrentHerd == null)
        return;

      var models = _dataContext.Animals.GetCalvingSchedule(_session.CurrentHerd.AnimalGroupBPNumber);

      // Animals are grouped by due date, each group sorted by identifier with
      // DomainHelper.IdComparer, and groups ordered by ascending date.
      _newCalvingScheduleAnimals = (from a in models
                                    group a by a.Date into g
                                    select new UpcomingCalvingDateGroupModel
                                    {
                                      Date = g.Key,
                                      Animals = (from a in g
                                                 select new UpcomingCalvingAnimal(a.AnimalKey, a.PrimaryIdentifier, a.CalvedIndicator, a.IsDueDateBasedOnAgedPregnancyDiagnosis)).OrderBy(a => a.AnimalIdentifier, new DomainHelper.IdComparer()).ToList()
                                    }).OrderBy(x => x.Date).ToList();
      
      HasLoadedExpectingAnimals = true;
    }

    public void BeginEditEvent(RecentCalvingModel recentEvent)
    {
      // The status change is saved before the event goes into the session; the dam is taken from
      // the first associated animal, and if there is none CurrentCalvingDam is left unchanged.
      recentEvent.Event.Status = EventStatus.EditingUnsent;

      _dataContext.AnimalEvents.Update(recentEvent.Event);

      int? dam = recentEvent.Event.AssociatedAnimals?.FirstOrDefault()?.AnimalKey;

      if (dam != null)
        _session.CurrentCalvingDam = _dataContext.Animals.Get(dam.Value);

      _session.CurrentEvent = recentEvent.Event;
      _session.IsEditingUnsent = true;
    }

    public void SwitchCalvingScheduleModels()
    {
      CalvingScheduleAnimals = _newCalvingScheduleAnimals;
    }

    public string GetOverdueMessage()
    {
      // Loads only when nothing has been published yet; otherwise the switch publishes whatever
      // pending list an earlier load left.
      if (CalvingScheduleAnimals == null)
        LoadCalvingScheduleAnimals();

      SwitchCalvingScheduleModels();
      // Only dates strictly before today count, and only uncalved animals in them: yesterday with
      // 3 animals, 1 calved, plus today with 2 uncalved gives 2, so "2 animals overdue". With no
      // herd the schedule stays null, the count is 0 and the method returns null.
      var overdueCount = CalvingScheduleAnimals?.Where(x => x.Date < DateTime.Today).Sum(x => x.Animals.Count(y => y.Calved == false)) ?? 0;

      if (overdueCount == 0)
        return null;

      return overdueCount + " animal" + (overdueCount > 1 ? "s" : "") + " overdue";
    }

    public string UnsentCalvingMessage()
    {
      // Returns early without a database query when the recent list is empty, so
      // LoadRecentCalvingEvents should run first.
      if (RecentCalvingEvents.Count == 0)
        return "No recent calvings";

      // Counts unsent calvings for the herd chosen in settings, not the session's CurrentHerd; 1
      // gives "1 unsent calving", 3 gives "3 unsent calvings".
      int unsent = _dataContext.AnimalEvents.GetUnsentEventCount(_settings.SelectedHerdBPNumber, EventType.Calving);

      if (unsent < 1)
        return "All calvings uploaded";

      return string.Format("{0} unsent calving{1}", unsent, unsent == 1 ? string.Empty : "s");
    }
  }

  public class CalvingScheduleRowModel
  {
    public CalvingScheduleRowModel(string val, Action click, CalvingScheduleState state, bool isDueDateBasedOnAgedPregnancyDiagnosis = false)
    {
      Value = val;
      OnClick = click;
      State = state;
      IsDueDateBasedOnAgedPregnancyDiagnosis = isDueDateBasedOnAgedPregnancyDiagnosis;
    }

    public bool IsDueDateBasedOnAgedPregnancyDiagnosis { get; }
    public string Value { get; set; }
    public Action OnClick { get; set; }
    public CalvingScheduleState State { get; set; }
  }
}
