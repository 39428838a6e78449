/*
 * Builds the rows of a tag change's summary from the TagEvent held in the session, and completes
 * it. The animal and ID rows read only the first associated animal. CompleteEvent saves the event
 * and its animals. AddAnother calls CompleteEvent with isAddingAnother true, which keeps Event and
 * the add-event flow, then replaces Event with a fresh TagEvent for the current herd on the same
 * date.
 */
using System;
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
    /// The summary of a tag change: the date, the animal and its new tag; finishing saves the event for upload,
    /// and "add another" saves it and starts the next tag change on the same date.
    /// </summary>
    public class TagEventSummaryViewModel : AnimalEventSummaryBaseViewModel<TagEvent>
    {
        public TagEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Tag;

        protected override string HoldingPenEditAction => "Tag edit";

        public string Title => "Summary";

        public string DateLabel => "Date";

        public string AnimalLabel => "Animal";

        public string TagLabel => "New tag";

        public string DeleteLabel => "Delete this tag change";

        public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        /// <summary>
        /// Shows TapToRecordText until an animal is attached, as on the fresh event that AddAnother
        /// creates.
        /// </summary>
        public string AnimalDisplay => Event.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID ?? TapToRecordText;

        public string TagDisplay => string.IsNullOrEmpty(Event.Data.Tag) ? TapToRecordText : Event.Data.Tag;

        /// <summary>
        /// Reads "AHB ID" only when the first animal has no birth ID but does have an AHB ID;
        /// otherwise it reads "Birth ID", even when there is no animal.
        /// </summary>
        public string OfficialIdLabel => string.IsNullOrEmpty(Event.AssociatedAnimals.FirstOrDefault()?.AnimalBirthId) && !string.IsNullOrEmpty(Event.AssociatedAnimals.FirstOrDefault()?.AnimalAhbId)
            ? "AHB ID"
            : "Birth ID";

        public bool ShouldShowIdRow() => !string.IsNullOrEmpty(GetDisplayIdentifier());

        public string GetDisplayIdentifier()
        {
            var animal = Event.AssociatedAnimals.FirstOrDefault();
            // Order of preference: the event's official ID, then the animal's birth ID, then its
            // AHB ID. When all are null the row is hidden by ShouldShowIdRow. An empty OfficialID
            // is still returned, because ?? passes over null only.
            return Event.Data.OfficialID ?? animal?.AnimalBirthId ?? animal?.AnimalAhbId;
        }

        /// <summary>Saves the tag change for upload; <paramref name="isAddingAnother"/> keeps the add-event flow on the animal screen.</summary>
        public void CompleteEvent(bool isAddingAnother)
        {
            // Without an event or an animal nothing is saved, and the add-event flow is not reset.
            if (Event == null || Event.AssociatedAnimals.Count == 0)
            {
                return;
            }

            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);
            _dataContext.AnimalEvents.AddAssociatedCows(Event.AssociatedAnimals);

            TrackFinish();

            // Only a plain finish clears Event; when adding another, Event is left in place for
            // AddAnother to replace.
            if (!isAddingAnother)
            {
                Event = null;
                ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Tag);
            }
            else
            {
                ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Tag, false);
            }
        }

        public void AddAnother()
        {
            // Captured first so the next tag change starts on the same date.
            var eventDate = Event.EventDate;
            // If the current event has no animal, CompleteEvent saves nothing, but a new event
            // still replaces the current one below.
            CompleteEvent(true);

            // The new event is ReadyForUpload with an empty animal list; the user attaches the
            // animal next.
            Event = new TagEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = DateTime.Now,
                EventDate = eventDate,
                EventType = EventType.Tag,
                Status = EventStatus.ReadyForUpload,
                AnimalGroupBPNumber = _session.CurrentHerd.AnimalGroupBPNumber,
                AssociatedAnimals = new List<AssociatedCow>()
            };
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete tag change",
            Message = "Are you sure you want to delete this tag change?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

    }
}
