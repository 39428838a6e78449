/*
 * Shows and saves the heat event held by the base class, for one animal or several. Display works
 * as in the mating summary, except that each animal's warnings keep their own line breaks.
 * CompleteEvent completes the event through the data context and then marks the wearable events
 * carrying the animals' ids as processed. For editing, only the date and the animals are compared
 * with the original. Summary edits are logged under the heat category.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The summary of a heat of one or more animals: shows what was recorded and saves it.</summary>
    public class HeatEventSummaryViewModel : AnimalEventSummaryBaseViewModel<HeatEvent>
    {
        public HeatEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Heat;

        protected override string HoldingPenEditAction => "Heat edit";

        #region Display

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string AnimalLabel => "Animal";

        public string AnimalDisplay
        {
            get
            {
                // A null animal list counts as none. Four animals give "4 animals".
                switch (Event.AssociatedAnimals?.Count ?? 0)
                {
                    case 0:
                        return TapToRecordText;
                    case 1:
                        return Event.AssociatedAnimals[0].AnimalDisplayID;
                    default:
                        return $"{Event.AssociatedAnimals.Count} animals";
                }
            }
        }

        /// <summary>The warnings of the animals (on heat lately), one line each.</summary>
        public string Warnings
        {
            get
            {
                var animals = Event.AssociatedAnimals ?? new List<AssociatedCow>();
                // A single animal's warnings come back whole. With more animals, each one that has
                // warnings gets a line prefixed by its ID. Its own line breaks are kept, so one
                // animal's warnings may span several lines.
                if (animals.Count == 1)
                {
                    return animals[0].Warnings;
                }

                return string.Join(Environment.NewLine, animals
                    .Where(x => !string.IsNullOrEmpty(x.Warnings))
                    .Select(x => $"{x.AnimalDisplayID}: {x.Warnings}"));
            }
        }

        public string DeleteLabel => "Delete this heat";

        #endregion

        #region Saving

        public void CompleteEvent()
        {
            // Nothing is saved without an event or without animals. Any() != true also covers a
            // null list.
            if (Event == null || Event.AssociatedAnimals?.Any() != true)
            {
                return;
            }

            // The count is read here, before Event is cleared below.
            TrackAnimalCount(Event.AssociatedAnimals.Count);

            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);

            // Heats added from wearables carry the wearable event's id: those wearable events are now dealt with.
            _dataContext.WearableEvents.SetEventStatus(Event.AssociatedAnimals.Select(x => x.Id), WearableEventStatus.Processed);
            // Event is cleared only after the wearable ids have been read from its animals. A
            // repeat call then stops at the guard.
            Event = null;

            TrackFinish();

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Heat);
        }

        #endregion

        #region Editing

        /// <summary>A heat's data is not edited on its holding pen event: only its date and animals count.</summary>
        protected override bool DiffersFromHoldingPenEvent(HeatEvent heatEvent, HeatEvent originalEvent)
        {
            // Ticks compare exact instants, so any change of time counts as a difference. Animal
            // keys must match in the same order, so reordering the same animals also counts. Both
            // events' animal lists must be non-null.
            return heatEvent.EventDate.Ticks != originalEvent.EventDate.Ticks
                || !heatEvent.AssociatedAnimals.Select(a => a.AnimalKey).SequenceEqual(originalEvent.AssociatedAnimals.Select(a => a.AnimalKey));
        }

        /// <summary>The heat screens record holding pen edits themselves (<see cref="AnimalEventSummaryBaseViewModel{T}.TrackHoldingPenEdit"/>).</summary>
        public override void TrackSummaryEdit(string fieldEdited)
        {
            // The base implementation is not called; the edit goes straight to the troubleshooting
            // service under EventCategory.Heat.
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Heat, "Summary edit", fieldEdited);
        }

        public override void UpdateUnsentEvent()
        {
            // Event and its AssociatedAnimals must be non-null, because the count is read without
            // a check.
            TrackAnimalCount(Event.AssociatedAnimals.Count);
            base.UpdateUnsentEvent();
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete heat",
            Message = "Are you sure you want to delete this heat?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

        #endregion
    }
}
