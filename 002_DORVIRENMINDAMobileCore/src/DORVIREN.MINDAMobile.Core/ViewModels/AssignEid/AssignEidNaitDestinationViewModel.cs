/*
 * Chooses the NAIT location for an EID session. The base class's number and name are mapped onto
 * the event's data, and accredited entities are refused. EventLocationChanged writes the chosen
 * location to the current event, copies it to every event of the batch, and saves the batch.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The NAIT location of the animals given EIDs this session (a farm's NAIT number, never an accredited entity).</summary>
    public class AssignEidNaitDestinationViewModel : NaitDestinationViewModel<AssignEidEvent>
    {
        public AssignEidNaitDestinationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public override string Title => "Location";

        protected override int? _eventNaitDestinationNumber
        {
            get => Event.Data.NaitDestinationNumber;
            set => Event.Data.NaitDestinationNumber = value;
        }

        protected override string _eventNaitDestinationName
        {
            get => Event.Data.NaitDestinationName;
            set => Event.Data.NaitDestinationName = value;
        }

        protected override bool _accreditedEntityIsAcceptable => false;

        /// <summary>A location changed from the summary applies to every event of the session.</summary>
        public void EventLocationChanged()
        {
            // The current event takes the new location first, because that is where the value for
            // the batch events is copied from. Without a batch only the current event changes.
            UpdateEvent();

            if (!_session.CurrentEventBatchExists)
            {
                return;
            }

            foreach (var assignEidEvent in _session.CurrentEventBatch.GetEventsAsType<AssignEidEvent>())
            {
                assignEidEvent.Data.NaitDestinationNumber = Event.Data.NaitDestinationNumber;
                assignEidEvent.Data.NaitDestinationName = Event.Data.NaitDestinationName;
                // Each event's data is refreshed before the batch is saved.
                assignEidEvent.UpdateData();
            }

            _session.CurrentEventBatch.SaveBatch(IsEditingHoldingPen);
        }
    }
}
