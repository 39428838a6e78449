/*
 * Manages the session's batch of dry off events. It lists them as row view models, edits each
 * event's four quarter flags, adds new events with a matching treatment, and removes one event,
 * every event or the whole saved batch. State comes from the inherited _session, _dataContext and
 * _settings. Adding sets all quarter flags from a setting and gives the treatment its own animal
 * records before calling the base. It then replaces Treatment and Reason with copies from
 * BatchEventWithData for the next entry.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DryOffBatchViewModel : AnimalEventStepBaseViewModel<DryOffEvent>
    {
        public List<DryOffEventViewModel> RecentEvents
        {
            get
            {
                var batch = _session.CurrentEventBatch;
                if (batch == null) return null;

                // EditingUnsent events sort as if they were ReadyForUpload, so the two statuses
                // group together in enum order. Within a status, the newest CreatedDate comes
                // first.
                return (from x in batch.GetEventsAsType<DryOffEvent>()
                        orderby (x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status), x.CreatedDate descending
                        select MakeViewModelForEvent(x)).ToList();
            }
        }

        /// <summary>
        /// Uses First(), so every event must have at least one associated animal.
        /// </summary>
        public static DryOffEventViewModel MakeViewModelForEvent(DryOffEvent x)
        {
            return new DryOffEventViewModel
            {
                AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
                IsLFAffected = x.Data.IsLFAffected,
                IsRFAffected = x.Data.IsRFAffected,
                IsLRAffected = x.Data.IsLRAffected,
                IsRRAffected = x.Data.IsRRAffected,
                EventId = x.Id,
                StatusWithTreatment = x.StatusWithTreatment,
            };
        }

        public DryOffBatchViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
            // Stores the settings that AddEventToBatch reads for the quarter default.
            _settings = settings;
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public DialogContent QuartersDialogContent => new DialogContent
        {
            Title = "Quarters",
            PositiveButtonText = "Done",
            NegativeButtonText = "Cancel",
        };

        public void ClearAssociatedAnimals()
        {
            _session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
        }

        public void RemoveDryOffEvent(Guid eventId)
        {
            _session.CurrentEventBatch.RemoveEvent(eventId, false);
        }

        public void UpdateQuarters(Guid eventId, bool lf, bool rf, bool lr, bool rr)
        {
            // The id must belong to a dry off event in the current batch.
            var dryOffEvent = _session.CurrentEventBatch.GetEventsAsType<DryOffEvent>().Find(e => e.Id == eventId);

            // Each flag is written to both the event and its treatment so the two stay in step.
            dryOffEvent.Data.IsLFAffected = dryOffEvent.Treatment.Data.IsLFAffected = lf;
            dryOffEvent.Data.IsRFAffected = dryOffEvent.Treatment.Data.IsRFAffected = rf;
            dryOffEvent.Data.IsLRAffected = dryOffEvent.Treatment.Data.IsLRAffected = lr;
            dryOffEvent.Data.IsRRAffected = dryOffEvent.Treatment.Data.IsRRAffected = rr;
        }

        public string GetQuartersAnalyticsLabel(Guid eventId)
        {
            // Returns null when there is no batch or the id is not in it.
            if (!_session.CurrentEventBatchExists) return null;

            var dryOffEvent = _session.CurrentEventBatch.GetEventsAsType<DryOffEvent>().Find(e => e.Id == eventId);

            if (dryOffEvent == null) return null;

            // Counts the true flags, so the result is between 0 and 4. Two set quarters give "Some
            // set".
            var quartersSelectedCount = new[] {
                dryOffEvent.Data.IsLFAffected,
                dryOffEvent.Data.IsRFAffected,
                dryOffEvent.Data.IsLRAffected,
                dryOffEvent.Data.IsRRAffected,
            }.Count(x => x);

            switch (quartersSelectedCount)
            {
                case 0:
                    return "None set";
                case 4:
                    return "All set";
                case 1:
                case 2:
                case 3:
                    return "Some set";
                default:
                    return "Error";
            }
        }

        public override void AddEventToBatch()
        {
            // The chained assignment sets all eight flags, four on the event and four on the
            // treatment, to the automatic-select setting.
            Event.Data.IsLFAffected = Event.Data.IsRFAffected = Event.Data.IsLRAffected = Event.Data.IsRRAffected = Event.Treatment.Data.IsLFAffected = Event.Treatment.Data.IsRFAffected = Event.Treatment.Data.IsLRAffected = Event.Treatment.Data.IsRRAffected = _settings.DryOffAutomaticallySelectAllQuarters;
            // The treatment gets new AssociatedCow objects built from each animal. Each has a
            // fresh Id and an EventID pointing at the treatment.
            Event.Treatment.AssociatedAnimals = Event.AssociatedAnimals.Select(x => new AssociatedCow(x) { Id = Guid.NewGuid(), EventID = Event.Treatment.Id }).ToList();
            base.AddEventToBatch();

            // This runs after the base add, so the next event starts with a treatment copied from
            // BatchEventWithData and with its reason.
            Event.Treatment = Domain.Events.HealthEvent.CopyFrom(BatchEventWithData.Treatment, false, false);
            Event.Data.Reason = BatchEventWithData.Data.Reason;
        }

        public void RemoveSavedEventBatch()
        {
            // The batch id is read from the session before the session reference is cleared.
            _dataContext.EventBatches.SoftDelete(_session.CurrentEventBatch.Id);
            _session.CurrentEventBatch = null;
        }

        public DialogContent RemoveAnimalsDialog => new DialogContent
        {
            Title = "Remove all animals",
            Message = "Are you sure you want to remove all the animals?",
            PositiveButtonText = "Remove",
            NegativeButtonText = "Cancel",
            Destructive = true
        };

        public void RemoveAll()
        {
            // Empties the batch and saves it. The batch itself is kept.
            _session.CurrentEventBatch.Events.Clear();
            _session.CurrentEventBatch.SaveBatch(false);
        }
    }
}
