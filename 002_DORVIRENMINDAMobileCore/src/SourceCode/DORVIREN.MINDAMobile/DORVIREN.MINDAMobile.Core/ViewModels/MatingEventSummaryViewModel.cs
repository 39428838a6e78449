/*
 * Shows and saves the mating event held by the base class, for one cow or several. The display
 * properties read the event's data and fall back to the base's tap-to-record text when a field is
 * empty. CompleteEvent returns early unless cows are attached; otherwise it records analytics,
 * updates the data, completes the event through the data context and then drops it. Editing goes
 * through the base's UpdateUnsentEvent after the animal count is logged.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The summary of a mating (DIY or natural) of one or more cows: shows what was recorded and saves it.</summary>
    public class MatingEventSummaryViewModel : AnimalEventSummaryBaseViewModel<MatingEvent>
    {
        public MatingEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Mating;

        protected override string HoldingPenEditAction => "Mating edit";

        #region Display

        public string Title => "Summary";

        public EventType EventType => Event.EventType;

        public string EventDate => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string CowDisplay
        {
            get
            {
                // A null animal list counts as none, so the tap prompt shows. Three cows give "3
                // animals".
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

        /// <summary>
        /// Product and bull code are formatted through Description() and ToString(). When either is
        /// null, the tap-to-record text shows instead.
        /// </summary>
        public string ProductDisplay => Event.Data.Product?.Description() ?? TapToRecordText;

        public string SemenBatchDisplay => string.IsNullOrEmpty(Event.Data.SemenBatchCode) ? TapToRecordText : Event.Data.SemenBatchCode;

        public string BullCodeDisplay => Event.Data.BullCode?.ToString() ?? TapToRecordText;

        public string BullBirthIdDisplay => string.IsNullOrEmpty(Event.Data.BullDisplayId) ? TapToRecordText : Event.Data.BullDisplayId;

        /// <summary>The warnings of the cows (mated or on heat lately, contract cows), one line each.</summary>
        public string Warnings
        {
            get
            {
                var animals = Event.AssociatedAnimals ?? new List<AssociatedCow>();
                // A single cow's warnings are returned as they are, possibly over several lines.
                // With more cows, each cow that has warnings gets one line prefixed by its ID,
                // with its line breaks turned into commas. Cows without warnings are left out.
                if (animals.Count == 1)
                {
                    return animals[0].Warnings;
                }

                return string.Join(Environment.NewLine, animals
                    .Where(x => !string.IsNullOrEmpty(x.Warnings))
                    .Select(x => $"{x.AnimalDisplayID}: {x.Warnings.Replace(Environment.NewLine, ", ")}"));
            }
        }

        public string AnimalAnalyticsLabel => "Animal";

        public string DateAnalyticsLabel => "Date";

        public string ProductAnalyticsLabel => "Product";

        public string BatchAnalyticsLabel => "Batch";

        public string BullAnalyticsLabel => "Bull";

        public string DeleteLabel => "Delete this mating";

        #endregion

        #region Saving

        public void CompleteEvent()
        {
            // Nothing is saved without an event or without cows. Any() != true also covers a null
            // list.
            if (Event == null || Event.AssociatedAnimals?.Any() != true)
            {
                return;
            }

            // The count is read here, before Event is set to null below.
            TrackAnimalCount(Event.AssociatedAnimals.Count);

            // The data is brought up to date before the data context completes the event. The view
            // model then lets go of the event, so a second call returns at the guard above.
            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);
            Event = null;

            TrackFinish();

            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Mating);
        }

        #endregion

        #region Editing

        /// <summary>
        /// Event and its AssociatedAnimals must be non-null here, because the count is read without
        /// a check.
        /// </summary>
        public override void UpdateUnsentEvent()
        {
            TrackAnimalCount(Event.AssociatedAnimals.Count);
            base.UpdateUnsentEvent();
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete mating",
            Message = "Are you sure you want to delete this mating?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

        #endregion
    }
}
