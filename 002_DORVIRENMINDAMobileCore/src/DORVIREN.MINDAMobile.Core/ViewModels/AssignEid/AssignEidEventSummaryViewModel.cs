/*
 * Summary of an EID session, shown from the cached batch (_events). Initalise must run before the
 * display properties are read, since they use that cache or fall back to Event. Date, location and
 * reason come from the first event. Counts and warnings cover the batch. CompleteEvent stores the
 * unsent events with their associated animals, removes the saved batch, clears it from the session
 * and records analytics.
 */
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>
    /// The summary of an EID session: the date, the animals given EIDs and their NAIT location; finishing saves
    /// the session's unsent assignments for upload.
    /// </summary>
    public class AssignEidEventSummaryViewModel : AnimalEventSummaryBaseViewModel<AssignEidEvent>
    {
        public AssignEidEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.AssignEid;

        protected override string HoldingPenEditAction => "Assign EID edit";

        protected override bool IsBatchSummary => true;

        /// <summary>
        /// Falls back to the current event while the cache is empty.
        /// </summary>
        private AssignEidEvent FirstEvent => _events.FirstOrDefault() ?? Event;

        public string DateLabel => "Date";

        public string DateDisplay => FirstEvent?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string DateWarningMessage
        {
            get
            {
                // Null when every event can still be edited. With 3 events of which 1 is sent, the
                // message reads "only update the 2 unsent EIDs".
                if (!_events.Any(x => !x.Status.IsEditable()))
                {
                    return null;
                }

                var unsentCount = _events.Count(x => x.Status.IsEditable());
                return $"This will only update the {unsentCount} unsent EID{(unsentCount > 1 ? "s" : string.Empty)}";
            }
        }

        public string CountLabel => AnimalCount == 1 ? "Animal" : "Animals";

        public string CountDisplay => AnimalCount == 1 ? "1 animal" : $"{AnimalCount} animals";

        /// <summary>
        /// Adds up the associated animals of the events EventUtils returns from the cache.
        /// </summary>
        private int AnimalCount => EventUtils.GetApplicableEvents(_events).Sum(x => x.AssociatedAnimals.Count);

        public string LocationLabel => "NAIT location";

        public string LocationDisplay
        {
            get
            {
                var number = FirstEvent?.Data.NaitDestinationNumber;
                // No NAIT number yet shows the tap-to-record text. A number with a name shows the
                // name on a second line.
                if (number == null)
                {
                    return TapToRecordText;
                }
                var name = FirstEvent.Data.NaitDestinationName;
                return string.IsNullOrWhiteSpace(name) ? number.ToString() : $"{number}\n{name}";
            }
        }

        public string ReasonLabel => "Replacement reason";

        public string ReasonDisplay => FirstEvent?.Data.ReplacementReason?.Description?.HumanReadableString() ?? string.Empty;

        public string AddAnotherLabel => "Add another EID";

        public string DeleteLabel => "Delete this EID session";

        public string NaitEnrolledMessage
        {
            get
            {
                // No acknowledgement is shown when the session is not NAIT enrolled.
                if (!_session.NaitEnrolled)
                {
                    return null;
                }

                var count = UnsentEvents.Count;
                return $"By finishing this event, you acknowledge that DORVIREN will be submitting {count} NAIT EID {(count == 1 ? "event" : "events")} to NAIT";
            }
        }

        public void Initalise()
        {
            RefreshEventCache();
        }

        public void CompleteEvent()
        {
            // Reloads the cache and counts the animals before the events are stored. The batch is
            // cleared only after both events and animals are saved.
            RefreshEventCache();
            TrackAnimalCount(UnsentEvents.Sum(x => x.AssociatedAnimals.Count));

            UnsentEvents.ForEach(e => e.UpdateData());
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;

            TrackFinish();

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.AssignEid);
        }

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                // 3 or more gives "all 3 unsent EIDs", 2 gives "2 unsent EIDs", and 1 gives "1
                // unsent EID".
                var count = UnsentEvents.Count;
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {(count > 2 ? $"all {count}" : $"{count}")} unsent EID{(count > 1 ? "s" : string.Empty)} assigned this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }
}
