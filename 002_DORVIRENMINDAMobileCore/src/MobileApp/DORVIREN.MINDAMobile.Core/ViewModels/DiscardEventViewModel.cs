/*
 * Builds the text of the confirmation dialogs shown before deleting events, discarding changes or
 * returning home, and writes a log entry once the user confirms. The instance properties read the
 * current event, event batch or NAIT-only event from the session and pass them to static factory
 * methods, which can also be called directly. The wording follows the count: above one gives
 * "these N ... events", otherwise "this ... event". Each log method that depends on a session
 * event returns early when that event is null.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class DiscardEventViewModel
    {
        /// <summary>
        /// The session is resolved through IoC on every access. No field holds it.
        /// </summary>
        protected ApplicationSession _session => IoC.Get<ApplicationSession>();

        /// <summary>
        /// The batch count wins when the batch and its Events exist. Otherwise the current event's
        /// animals are counted, then 0. For example, a batch of 3 events gives 3 even if the
        /// current event has 5 animals.
        /// </summary>
        public int AnimalEventCount => _session.CurrentEventBatch?.Events?.Count ?? _session.CurrentEvent?.AssociatedAnimals?.Count ?? 0;

        /// <summary>
        /// Reads CurrentEvent.EventType directly, so a current event must exist when this is read.
        /// </summary>
        public DialogContent BackDiscardConfirmationDialog => CreateOnBackDeleteDialog(_session.CurrentEvent.EventType, AnimalEventCount);

        public DialogContent NaitOnlyDeleteConfirmationDialog => CreateNaitOnlyDeleteDialog(_session.CurrentNaitOnlyEvent);

        public DialogContent NavigateHomeDeleteConfirmationDialog => CreateNavigateHomeDeleteDialog();

        public DialogContent NavigateHomeSavedConfirmationDialog => CreateNavigateHomeSavedDialog();

        public static DialogContent CreateOnBackDeleteDialog(EventType eventType, int eventCount)
        {
            var eventTypeText = GetEventTypeText(eventType);

            // With 3 natural mating events the message becomes "Are you sure you want to delete
            // these 3 natural mating events?". Counts of 1 or 0 use "this ... event".
            var theseText = eventCount > 1 ? "these " + eventCount : "this";

            var eventsText = eventCount > 1 ? "events" : "event";

            return new DialogContent
            {
                Title = "Delete " + eventsText,
                Message = $"Are you sure you want to delete {theseText} {eventTypeText} {eventsText}?",
                PositiveButtonText = "Delete",
                NegativeButtonText = "Cancel",
                Destructive = true
            };
        }

        public static DialogContent CreateNaitOnlyDeleteDialog(NaitOnlyEvent naitEvent)
        {
            // Only selected EIDs are counted. With 4 EIDs and 2 selected, the message says "these
            // 2".
            var selectedEidsCount = naitEvent.AssociatedEids.Where(x => x.Selected).Count();
            var theseText = selectedEidsCount > 1 ? "these " + selectedEidsCount : "this";
            var eventsText = selectedEidsCount > 1 ? "events" : "event";

            return new DialogContent
            {
                Title = "Delete " + eventsText,
                Message = $"Are you sure you want to delete {theseText} {EnumUtil.Description(naitEvent.EventType)} {eventsText}?",
                PositiveButtonText = "Delete",
                NegativeButtonText = "Cancel",
                Destructive = true
            };
        }

        public static DialogContent CreateNavigateHomeDeleteDialog()
        {
            return new DialogContent
            {
                Title = "Discard changes",
                Message = $"Are you sure you want to discard your changes?",
                PositiveButtonText = "Discard",
                NegativeButtonText = "Cancel",
                Destructive = true
            };
        }

        public static DialogContent CreateNavigateHomeSavedDialog()
        {
            return new DialogContent
            {
                Title = "Return home",
                Message = $"You will be returned to the home page and your changes will be saved",
                PositiveButtonText = "OK",
                NegativeButtonText = "Cancel",
                Destructive = false
            };
        }

        static string GetEventTypeText(EventType eventType)
        {
            var eventTypeText = EnumUtil.Description(eventType);

            // A description that is not entirely uppercase is lowercased. An all-caps description
            // is kept as it is.
            if (eventTypeText.ToUpper() != eventTypeText)
            {
                eventTypeText = eventTypeText.ToLowerInvariant();
            }

            // The listed types replace the computed text with fixed wording. Heat and any other
            // type keep the text produced above.
            switch (eventType)
            {
                case EventType.HealthRecord:
                    eventTypeText = "health";
                    break;
                case EventType.NaturalMating:
                    eventTypeText = "natural mating";
                    break;
                case EventType.DIYMating:
                    eventTypeText = "DIY mating";
                    break;
                case EventType.NaitMovement:
                    eventTypeText = "NAIT";
                    break;
                case EventType.Removal:
                    eventTypeText = "removal";
                    break;
                case EventType.Heat:
                    break;
                default:
                    break;
            }

            return eventTypeText;
        }

        public void LogUserConfirmedDeleteFromDialog()
        {
            // Without a current event there is nothing to log, and the read of EventType below
            // would fail.
            if (_session.CurrentEvent == null) return;

            var origin = EnumUtil.Description(_session.CurrentEvent.EventType);

            // This method is used to log from calling the delete dialog, read into the dialog and capture the result
            var eventTypeText = GetEventTypeText(_session.CurrentEvent.EventType);

            // The origin is the raw description, while the message uses the formatted text.
            // "animal" becomes plural for any count other than 1, so 0 gives "0 animals".
            LogHelper.Info(origin, $"User deleted {eventTypeText} event from delete dialog. {AnimalEventCount} animal{(AnimalEventCount == 1 ? "" : "s")} deleted.");
        }

        public void LogUserConfirmedNaitOnlyDeleteFromDialog()
        {
            if (_session.CurrentNaitOnlyEvent == null) return;

            var eventTypeText = EnumUtil.Description(_session.CurrentNaitOnlyEvent.EventType);

            // This uses the same selected-EID count as the NAIT-only dialog, so the log matches
            // the number the user confirmed.
            var selectedEidsCount = _session.CurrentNaitOnlyEvent.AssociatedEids.Where(x => x.Selected).Count();

            var origin = "NAIT Only";

            LogHelper.Info(origin, $"User deleted {eventTypeText} event from delete dialog. {selectedEidsCount} animal{(selectedEidsCount == 1 ? "" : "s")} deleted.");
        }

        /// <summary>
        /// The caller supplies the origin because no session event is read here.
        /// </summary>
        public void LogUserConfirmedNavigateHomeDeleteFromDialog(string origin)
        {
            // This method is used to keep track that a user has returned home without saving changes

            LogHelper.Info(origin, $"User discarded event or activity details from return home.");
        }
    }
}
