/*
 * Loads one removal event by id and wraps it in a RecentRemovalModel for an expanded view.
 * Initialise must run before EventModel or Animals are read, since both depend on the loaded
 * event.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class ExpandRecentRemovalEventViewModel
{
  private DataContext _dataContext;
  private RemovalEvent _event;

  public RecentRemovalModel EventModel { get; private set; }
  public List<AssociatedCow> Animals => _event.AssociatedAnimals;

  public ExpandRecentRemovalEventViewModel(DataContext dataContext)
  {
    _dataContext = dataContext;
  }

  public void Initialise(Guid eventId)
  {
    _event = _dataContext.AnimalEvents.GetEventById<RemovalEvent>(eventId);
    EventModel = new RecentRemovalModel(_event);
  }
}
