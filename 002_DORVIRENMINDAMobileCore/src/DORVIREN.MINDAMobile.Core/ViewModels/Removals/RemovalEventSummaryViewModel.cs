/*
 * Builds the text rows of a removal's summary screen from the removal held in the session, and
 * completes the removal. Each Display property either formats the event's data or falls back to
 * TapToRecordText when a value is missing. For NAIT-enrolled herds it also chooses the
 * acknowledgement message and decides whether to warn that the "from" location is not the herd's
 * default NAIT location. CompleteEvent saves the event and its animals through the data context,
 * clears Event, and resets the add-event flow for the Removal section.
 */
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
    /// The summary of a removal: type, date, animals, reason, and for NAIT-enrolled herds the NAIT details the
    /// removal type calls for; finishing saves the removal for upload.
    /// </summary>
    public class RemovalEventSummaryViewModel : AnimalEventSummaryBaseViewModel<RemovalEvent>
    {
        public RemovalEventSummaryViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        protected override EventCategory Category => EventCategory.Removal;

        protected override string HoldingPenEditAction => "Removal edit";

        public bool EnrolledInNait => _session.NaitEnrolled;

        public bool IsDiedEvent => Event.Data.RemovalType == RemovalType.Died;

        /// <summary>
        /// Editable only once a died type has been chosen, on a died removal, in a NAIT-enrolled
        /// herd.
        /// </summary>
        public bool CanEditDiedType => IsDiedEvent && EnrolledInNait && Event.Data.DiedType != null;

        public string Title => "Summary";

        public string DeleteLabel => "Delete this removal";

        public string TypeLabel => "Type";

        /// <summary>
        /// A died removal with a died type shows "&lt;removal type&gt; - &lt;died type&gt;"; every
        /// other removal shows only the removal type's description.
        /// </summary>
        public string TypeDisplay => IsDiedEvent && Event.Data.DiedType != null
            ? $"{Event.Data.RemovalType.Description()} - {Event.Data.DiedType.Description.HumanReadableString()}"
            : Event.Data.RemovalType.Description();

        public string DateLabel => "Date";

        public string DateDisplay => Event.EventDate.ToLocalTime().GetDateTheWayEliLikesIt();

        public string AnimalLabel => Event.AssociatedAnimals.Count == 1 ? "Animal" : "Animals";

        /// <summary>
        /// One animal shows its display ID; any other count shows the number, so 3 gives "3
        /// animals" and 0 gives "0 animals".
        /// </summary>
        public string AnimalDisplay => Event.AssociatedAnimals.Count == 1
            ? Event.AssociatedAnimals[0].AnimalDisplayID
            : $"{Event.AssociatedAnimals.Count} animals";

        public string ReasonLabel => "Reason";

        public string ReasonDisplay => string.IsNullOrEmpty(Event.ReasonDisplay) ? TapToRecordText : Event.ReasonDisplay;

        public string BuyerDetailsLabel => "Buyer";

        public string BuyerDetailsDisplay => Event.BuyerDetailsEntered ? Event.BuyerDetailsDisplay : TapToRecordText;

        public string NaitDestinationLabel => "Destination NAIT location";

        public string NaitDestinationDisplay => LocationDisplay(Event.Data.NaitDestinationNumber, Event.Data.NaitDestinationName);

        public string CurrentLocationLabel => "From NAIT location";

        public string CurrentLocationDisplay => LocationDisplay(Event.Data.NaitCurrentLocationNumber, Event.Data.NaitCurrentLocationName);

        public string DisposalMethodLabel => "Disposal method";

        public string DisposalMethodDisplay => string.IsNullOrEmpty(Event.Data.DisposalMethod?.Description)
            ? TapToRecordText
            : Event.Data.DisposalMethod.Description.HumanReadableString();

        public string NaitEnrolledMessage
        {
            get
            {
                // Herds not enrolled in NAIT get no message at all.
                if (!EnrolledInNait)
                {
                    return null;
                }
                // NAIT number 1 is the accredited entity, as LocationDisplay also shows. Died
                // removals skip this check and the next one, so they always get the
                // acknowledgement.
                if (!IsDiedEvent && Event.Data.NaitDestinationNumber == 1)
                {
                    return "This NAIT event will not be sent to NAIT as you have selected the Accredited entity";
                }
                // The null check stops an unset "from" location from counting as equal to an unset
                // destination, since two null int? values compare equal.
                if (!IsDiedEvent && Event.Data.NaitCurrentLocationNumber != null && Event.Data.NaitCurrentLocationNumber == Event.Data.NaitDestinationNumber)
                {
                    return "This NAIT event will not be sent to NAIT as you have selected the same from & to NAIT location";
                }

                var count = Event.AssociatedAnimals.Count;
                // With 3 animals this reads "...submitting 3 NAIT events to NAIT"; with 1 animal
                // it reads "1 NAIT event".
                return $"By finishing this event, you acknowledge that DORVIREN will be submitting {count} NAIT {(count == 1 ? "event" : "events")} to NAIT";
            }
        }

        /// <summary>
        /// When the session has holding-pen reference data, the default location comes from it;
        /// otherwise it comes from the stored NAIT details of the current herd. It is null when no
        /// NAIT details are found either way.
        /// </summary>
        private int? _defaultNaitLocation => _session.HoldingPenReferenceData == null
            ? _dataContext.NaitDetails.GetForHerd(_session.CurrentHerd.AnimalGroupBPNumber)?.DefaultNaitLocation
            : _session.HoldingPenReferenceData.NaitDetails?.DefaultNaitLocation;

        /// <summary>
        /// Shown only when a "from" location is set and differs from the default; a null default
        /// counts as different, so any set location then shows the message.
        /// </summary>
        public bool ShouldShowPICAMessage => EnrolledInNait && Event.Data.NaitCurrentLocationNumber != null && Event.Data.NaitCurrentLocationNumber != _defaultNaitLocation;

        public string PICAMessage => "The NAIT number you have advised the animals are moving from is not the opted in NAIT number for your MINDA herd. Please ensure the PICA of this NAIT number has given permission for DORVIREN to notify NAIT of this movement";

        /// <summary>
        /// Example: (12345, "Home") gives "12345\nHome", (12345, " ") gives "12345", null gives
        /// TapToRecordText, and 1 gives the accredited entity text whatever the name.
        /// </summary>
        private string LocationDisplay(int? number, string name)
        {
            if (number == null)
            {
                return TapToRecordText;
            }
            if (number == 1)
            {
                return MobileAppConstants.AccreditedEntityText;
            }
            return string.IsNullOrWhiteSpace(name) ? number.ToString() : $"{number}\n{name}";
        }

        public void CompleteEvent()
        {
            // A call with no event or no animals returns at once, so a second call after Event has
            // been cleared does nothing.
            if (Event == null || Event.AssociatedAnimals.Count == 0)
            {
                return;
            }

            // The count is taken here because it is read from Event, which is cleared a few steps
            // later.
            TrackAnimalCount(Event.AssociatedAnimals.Count);

            // The order is: update the event's data, hand the event to the data context, record
            // its animals, then clear Event.
            Event.UpdateData();
            _dataContext.AnimalEvents.CompleteEvent(Event);
            _dataContext.AnimalEvents.AddAssociatedCows(Event.AssociatedAnimals);
            // After this the Display properties cannot be read until a new event is set, because
            // they dereference Event.
            Event = null;

            TrackFinish();

            // Uses the default for the optional second argument, unlike the tag summary's
            // add-another path, which passes false.
            ResetAddEventFromPreviousActivityOnCompleteEvent(MindaSection.Removal);
        }

        public DialogContent DeleteConfirmationDialog => new DialogContent
        {
            Title = "Delete removal",
            Message = "Are you sure you want to delete this removal?",
            PositiveButtonText = "Delete",
            NegativeButtonText = "Cancel"
        };

    }
}
