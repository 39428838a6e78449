/*
 * Lets the user pick an event date for the session's current event and pushes it onto the stored
 * events. The date is shown and validated in local time but written to events in UTC. Initialise
 * must run before ValidateDate, because it sets the bounds that ValidateDate uses. Edits made
 * while a holding pen event is open also update the session's current event batch.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class EnterEventDateViewModel
    {
        protected readonly DataContext _dataContext;

        /// <summary>
        /// The session is fetched from IoC on every access, not cached.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        private bool _isEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;

        public EnterEventDateViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public virtual string Title => "Date";

        public DateTime Date { get; set; }

        public DateTime MaxDate { get; protected set; }

        public DateTime MinDate { get; protected set; }

        public virtual void Initialise()
        {
            if (_session.CurrentEvent != null)
            {
                Date = _session.CurrentEvent.EventDate.ToLocalTime();
            }
            else
            {
                Date = DateTime.Today;
            }

            // The range runs from midnight 240 days ago to the last tick of today, so a date late
            // tonight still passes the MaxDate check.
            MinDate = DateTime.Now.AddDays(-240).Date;
            MaxDate = DateTime.Now.Date.AddDays(1).AddTicks(-1);
        }

        public virtual void UpdateEvent()
        {
            if (_isEditingHoldingPen is false)
            {
                _session.CurrentEvent.EventDate = Date.ToUniversalTime();
                return;
            }

            // In holding pen mode the change is written only when the date differs, and then also
            // copied to the batch's first event.
            if (_session.CurrentEvent.EventDate != Date)
            {
                _session.CurrentEvent.EventDate = Date.ToUniversalTime();

                if (_session.CurrentEventBatchExists)
                {
                    _session.CurrentEventBatch.Events[0].EventDate = Date.ToUniversalTime();
                }
            }
        }

        public void RemoveSavedEventBatch()
        {
            // The batch is soft-deleted before the session reference is cleared, which needs a
            // non-null CurrentEventBatch.
            _dataContext.EventBatches.SoftDelete(_session.CurrentEventBatch.Id);
            _session.CurrentEventBatch = null;
        }

        public bool ValidateDate(DateTime dateTime)
        {
            // Both bounds are inclusive.
            if (MaxDate < dateTime || dateTime < MinDate)
            {
                return false;
            }

            return true;
        }

        public void EventDateChanged()
        {
            if (!_session.CurrentEventBatchExists)
            {
                return;
            }

            // Every event in the batch gets the UTC date before the batch is saved.
            foreach (var animalEvent in _session.CurrentEventBatch.Events)
            {
                if (animalEvent.EventDate != Date.ToUniversalTime())
                {
                    animalEvent.EventDate = Date.ToUniversalTime();
                }
            }

            _session.CurrentEventBatch.SaveBatch(_isEditingHoldingPen);
        }

        /// <summary>
        /// The message matches the 240-day bound set in Initialise.
        /// </summary>
        public DialogContent InvalidDate => new DialogContent
        {
            Title = "Invalid date",
            Message = "Date cannot be more than 240 days old or in the future.",
            PositiveButtonText = "OK"
        };

        public bool EnrolledInNait => _session.NaitEnrolled;
    }
}
