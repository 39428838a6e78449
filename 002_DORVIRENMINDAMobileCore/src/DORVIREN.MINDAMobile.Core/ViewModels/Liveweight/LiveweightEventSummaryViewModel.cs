/*
 * Drives the liveweight summary screen. Events are the batch's weights, or only the current event
 * while a holding pen event is edited. The average and the animal count use only the events
 * EventUtils.GetApplicableEvents picks from them. Completion, deletion and holding pen write-back
 * act on UnsentEvents only, and each reading recomputes from the session, so no cache has to be
 * refreshed.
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
    /// The summary of a liveweight session: the date, the average weight and the animals weighed; finishing saves
    /// the session's unsent weights for upload.
    /// </summary>
    public class LiveweightEventSummaryViewModel : AnimalEventSummaryBaseViewModel<LiveweightEvent>
    {
        public LiveweightEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Liveweight;

        protected override string HoldingPenEditAction => "Liveweight edit";

        protected override bool IsBatchSummary => true;

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string AnimalLabel => "Animal";

        public string DeleteLabel => "Delete this weighing session";

        public string AddAnotherLabel => "Add another weight";

        /// <summary>
        /// While a holding pen event is edited, the current event alone is used, cast with "as", so
        /// a non-liveweight event would give a single null entry.
        /// </summary>
        public List<LiveweightEvent> Events => !IsEditingHoldingPen
            ? _session.CurrentEventBatch.GetEventsAsType<LiveweightEvent>()
            : new List<LiveweightEvent> { _session.CurrentEvent as LiveweightEvent };

        public override List<LiveweightEvent> UnsentEvents => Events.Where(x => x.Status.IsUnsent()).ToList();

        private List<LiveweightEvent> ApplicableEvents => EventUtils.GetApplicableEvents(Events);

        /// <summary>
        /// The first event's date, in local time, stands for the whole session.
        /// </summary>
        public string DateDisplay => Events.FirstOrDefault()?.EventDate.ToLocalTime().GetDateTheWayEliLikesIt() ?? string.Empty;

        public string DateWarningMessage
        {
            get
            {
                // Null when every event is editable. Otherwise the editable events are counted;
                // for example, 2 gives "the 2 unsent weights", while 1 gives "the 1 unsent
                // weight".
                if (!Events.Any(x => !x.Status.IsEditable()))
                {
                    return null;
                }

                var savedCount = Events.Count(x => x.Status.IsEditable());
                return $"This will only update the {savedCount} unsent weight{(savedCount > 1 ? "s" : string.Empty)}";
            }
        }

        public string WeightLabelDisplay => IsEditingHoldingPen ? "Weight" : "Average weight";

        /// <summary>
        /// For example, applicable weights of 450 and 455 show "452.5 kg"; no applicable events
        /// show nothing.
        /// </summary>
        public string AverageDisplay => ApplicableEvents.Any() ? $"{ApplicableEvents.Average(e => e.Data.Weight):N1} kg" : string.Empty;

        public string CountDisplay
        {
            get
            {
                // Animals are counted through each event's associations, not by counting events.
                var count = ApplicableEvents.Sum(e => e.AssociatedAnimals.Count);
                return count == 1 ? "1 animal" : $"{count} animals";
            }
        }

        public void CompleteEvent()
        {
            // Counts animals across unsent events before they are completed.
            TrackAnimalCount(UnsentEvents.Sum(x => x.AssociatedAnimals.Count));

            UnsentEvents.ForEach(e => e.UpdateData());
            // Order: serialise the data, mark events complete, store the animal links, hard-delete
            // the saved batch, then clear the session batch.
            _dataContext.AnimalEvents.CompleteEvents(UnsentEvents);
            _dataContext.AnimalEvents.AddAssociatedCows(UnsentEvents.SelectMany(x => x.AssociatedAnimals));
            RemoveCurrentSavedBatch(DeleteType.Hard);
            _session.CurrentEventBatch = null;

            TrackFinish();

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Liveweight);
        }

        /// <summary>Only an unsent weight is written back to the holding pen event.</summary>
        protected override void ApplyChangesToHoldingPenEvent(LiveweightEvent liveweightEvent)
        {
            // Each unsent event, not the argument, is handed to the base implementation.
            UnsentEvents.ForEach(base.ApplyChangesToHoldingPenEvent);
        }

        public DialogContent DeleteConfirmationDialog
        {
            get
            {
                // For example, 1 gives "delete 1 unsent weight", 2 gives "delete 2 unsent weights"
                // and 3 gives "delete all 3 unsent weights".
                var count = UnsentEvents.Sum(e => e.AssociatedAnimals.Count);
                return new DialogContent
                {
                    Title = "Delete session",
                    Message = $"This will delete {(count > 2 ? $"all {count}" : $"{count}")} unsent weight{(count > 1 ? "s" : string.Empty)} entered this session.",
                    PositiveButtonText = "Delete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
    }
}
