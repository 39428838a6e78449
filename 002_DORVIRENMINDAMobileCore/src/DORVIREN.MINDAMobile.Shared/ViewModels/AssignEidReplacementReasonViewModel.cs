/*
 * Lets the user pick an EID replacement reason for the session's current Assign EID event.
 * Initialise loads the choices, SelectReason writes the pick onto the current event, and
 * UpdateEditFromHoldingPen copies it onto the first event of the session batch.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class AssignEidReplacementReasonViewModel
    {
        protected DataContext _dataContext;

        protected ApplicationSession _session
        {
            get { return IoC.Get<ApplicationSession>(); }
        }

        public List<MindaEnum> OptionsList { get; private set; } = new List<MindaEnum>();

        public AssignEidReplacementReasonViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Null when the session's current event is not an AssignEidEvent, in which case every
        /// member that reads Event.Data throws.
        /// </summary>
        public virtual AssignEidEvent Event
        {
            get
            {
                return _session.CurrentEvent as AssignEidEvent;
            }
            set
            {
                _session.CurrentEvent = value;
            }
        }

        public string Title => "Reason";

        public bool IsDialogDismissable => false;

        /// <summary>
        /// Requires that a reason has already been set on the event.
        /// </summary>
        public string ReplacementReason => Event.Data.ReplacementReason.Description;

        public void Initialise()
        {
            // OptionsList stays an empty list until this runs.
            OptionsList = _dataContext.MindaEnums.GetOptionsForType(MindaEnumType.EidReplacementReason);
        }

        public void SelectReason(MindaEnum reason)
        {
            Event.Data.ReplacementReason = reason;
        }

        public void UpdateEditFromHoldingPen()
        {
            // The session batch must hold at least one event, or First throws. A first event that
            // is not an AssignEidEvent casts to null.
            var originalevent = _session.CurrentEventBatch.Events.First() as AssignEidEvent;
            originalevent.Data.ReplacementReason = Event.Data.ReplacementReason;
            originalevent.UpdateData();
            // UpdateData runs on both the original event and the edited event after the reason has
            // been copied.
            Event.UpdateData();
        }
    }
}
