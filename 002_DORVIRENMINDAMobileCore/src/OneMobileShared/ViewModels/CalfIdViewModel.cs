/*
 * Holds the three parts of a calf's birth ID as editable properties, separate from the calving
 * event. Initialise copies them from the event, the screen edits them, and Update writes them
 * back. IsBirthIDValid and IsDuplicateCalfID check the edited parts. The two dialogs report a
 * failed check, and the duplicate dialog offers to record the ID anyway.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    /// <summary>The calf ID step of a calving: the birth ID (participant code, year, sequence) of a reared calf.</summary>
    public class CalfIdViewModel : CalvingStepViewModel
    {
        public CalfIdViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
        {
        }

        public Herd CurrentHerd => _session.CurrentHerd;

        public string BirthIdPrefix { get; set; }

        public int? BirthIdYear { get; set; }

        public int? BirthIdSequence { get; set; }

        /// <summary>
        /// DomainHelper builds this from the three edited properties rather than the event's stored
        /// ID, so the checks and the duplicate dialog see edits that are not yet saved.
        /// </summary>
        private string BirthId => DomainHelper.BirthId(BirthIdPrefix, BirthIdYear, BirthIdSequence);

        /// <summary>
        /// Must run before the checks, or they test whatever the properties held from before.
        /// </summary>
        public void Initialise()
        {
            BirthIdPrefix = Event.Data.BirthIdPrefix;
            BirthIdYear = Event.Data.BirthIdYear;
            BirthIdSequence = Event.Data.BirthIdSequence;
        }

        /// <summary>
        /// The year must be 0 to 99 and the sequence 1 to 99999. A null year or sequence fails its
        /// pattern, so an empty field is invalid. For example, a matching prefix with year 24 and
        /// sequence 12 passes, while sequence 0 or 100000 fails.
        /// </summary>
        public bool IsBirthIDValid =>
            !string.IsNullOrEmpty(BirthIdPrefix)
            && DomainHelper.BirthIDPrefixRegex.IsMatch(BirthIdPrefix)
            && BirthIdYear is >= 0 and <= 99
            && BirthIdSequence is > 0 and <= 99999;

        /// <summary>Whether an animal of the herd, or another calving recorded on the device, already has the birth ID.</summary>
        public bool IsDuplicateCalfID
        {
            get
            {
                var birthId = BirthId;
                var herd = _session.CurrentHerd.AnimalGroupBPNumber;

                // The event's own Id is excluded, so re-checking a calving already stored on the
                // device does not count itself as a duplicate.
                return _dataContext.Animals.GetAnimalKey(herd, birthId) != null
                    || _dataContext.AnimalEvents.GetAllCalvingEvents(herd).Any(x => x.Id != Event.Id && x.Data.BirthId == birthId);
            }
        }

        /// <summary>
        /// Until this runs, the edits live only in the properties and the event keeps its earlier
        /// birth ID parts.
        /// </summary>
        public void Update()
        {
            Event.Data.BirthIdPrefix = BirthIdPrefix;
            Event.Data.BirthIdYear = BirthIdYear;
            Event.Data.BirthIdSequence = BirthIdSequence;
        }

        public DialogContent InvalidCalfIdDialog => new DialogContent
        {
            Title = "Invalid calf ID",
            Message = "Enter a participant code of up to 4 letters, a 2-digit year and a sequence number.",
            PositiveButtonText = "OK"
        };

        public DialogContent DuplicateCalfIdDialog => new DialogContent
        {
            Title = "Duplicate calf ID",
            Message = $"The calf ID {BirthId} is already in use. Do you want to record it anyway?",
            PositiveButtonText = "Record anyway",
            NegativeButtonText = "Cancel"
        };
    }
}
