/*
 * Copies the destination location number and name held by the base location view model into the
 * session's current NAIT-only event, picking the data fields by event type, and reads them back
 * for display. UpdateEvent calls UpdatePrivateNaitNumber first, then writes the fields, stamps
 * LastModifiedTime and saves through the data context unless a holding pen is being edited.
 * LoadDestinationFromEvent runs the other way, filling the private fields and the NaitNumber text
 * from removal and feeder calf events.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class NaitOnlyDestinationLocationViewModel : NaitOnlyLocationViewModel
{
    private readonly string TAG = String.Format("{0} {1}", MobileAppConstants.TAG, "NaitOnlyDestinationLocationViewModel");

    public NaitOnlyDestinationLocationViewModel() : base()
    {
    }

    public NaitOnlyDestinationLocationViewModel(DataContext dataContext) : base(dataContext)
    {

    }

    /// <summary>
    /// Overrides the base check so an accredited entity is accepted on this screen.
    /// </summary>
    protected override bool _accreditedEntityIsAcceptable { get => true; }

    public override string Title { get => "Destination"; }

    public override void UpdateEvent()
    {
        UpdatePrivateNaitNumber();
        // Register events keep the destination in their general location fields, while removal and
        // feeder calf events have separate destination fields; any other type skips the copy but
        // still gets the timestamp and the save below.
        switch (_session.CurrentNaitOnlyEventType)
        {
            case NaitOnlyType.Register:
                var registerEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent;
                registerEvent.Data.NaitLocationNumber = _eventNaitDestinationNumber;
                registerEvent.Data.NaitLocationName = _eventNaitDestinationName;
                registerEvent.UpdateData();
                break;
            case NaitOnlyType.Removal:
                var removalEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent;
                removalEvent.Data.NaitDestinationLocationNumber = _eventNaitDestinationNumber;
                removalEvent.Data.NaitDestinationLocationName = _eventNaitDestinationName;
                removalEvent.UpdateData();
                break;
            case NaitOnlyType.FeederCalf:
                var feederCalfEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                feederCalfEvent.Data.NaitDestinationLocationNumber = _eventNaitDestinationNumber;
                feederCalfEvent.Data.NaitDestinationLocationName = _eventNaitDestinationName;
                feederCalfEvent.UpdateData();
                break;
        }

        _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;
        // While a holding pen is being edited, only the in-memory session event changes and
        // nothing is written through the data context.
        if (!_isEditingHoldingPen)
        {
            _dataContext.NaitOnly.Update(_session.CurrentNaitOnlyEvent);
        }
    }

    public override void LoadDestinationFromEvent()
    {
        // Register events are not read back here, so for them the private fields keep their
        // current values before NaitNumber is set.
        switch (_session.CurrentNaitOnlyEventType)
        {
            case NaitOnlyType.Removal:
                var removalEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent;
                _eventNaitDestinationNumber = removalEvent.Data.NaitDestinationLocationNumber;
                _eventNaitDestinationName = removalEvent.Data.NaitDestinationLocationName;
                break;
            case NaitOnlyType.FeederCalf:
                var feederCalfEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                _eventNaitDestinationNumber = feederCalfEvent.Data.NaitDestinationLocationNumber;
                _eventNaitDestinationName = feederCalfEvent.Data.NaitDestinationLocationName;
                break;
        }

        // Null and 1 both give an empty string; any other number, such as 4521, shows as its text
        // "4521".
        NaitNumber = _eventNaitDestinationNumber.HasValue && _eventNaitDestinationNumber.Value != 1 ? _eventNaitDestinationNumber.ToString() : string.Empty;
    }

    public override bool ShouldChooseDestinationLocation()
    {
        // WE don't gather destinations on this view model
        return false;
    }
}
