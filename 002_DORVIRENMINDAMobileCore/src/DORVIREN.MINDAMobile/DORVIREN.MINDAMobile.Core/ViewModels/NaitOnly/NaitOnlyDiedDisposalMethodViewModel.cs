/*
 * Offers the disposal methods for the session's current removal event and records the one picked.
 * Initialise loads AnimalDisposalMethod options narrowed by the event's died type, so OptionsList
 * stays empty until it runs; both methods treat the current event as a removal event.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class NaitOnlyDiedDisposalMethodViewModel
{
    protected DataContext _dataContext;

    public string Title { get => "Disposal"; }

    /// <summary>
    /// Resolved from IoC on every read, so Event follows whichever event the session holds at that
    /// moment.
    /// </summary>
    private ApplicationSession _session { get => IoC.Get<ApplicationSession>(); }

    public NaitOnlyEvent Event { get => _session.CurrentNaitOnlyEvent; }

    public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();

    public NaitOnlyDiedDisposalMethodViewModel(DataContext dataContext)
    {
        _dataContext = dataContext;
    }

    public void Initialise()
    {
        var removeEvent = Event as NaitOnlyRemovalEvent;
        OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.AnimalDisposalMethod, removeEvent.Data.DiedType?.Value);
    }

    public void SelectDisposalMethod(MindaEnum method)
    {
        var removeEvent = Event as NaitOnlyRemovalEvent;
        removeEvent.Data.DisposalMethod = method;
    }
}
