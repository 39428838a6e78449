/*
 * Lets the user pick the bull for the current mating event by birth ID, narrowing the herd's bull
 * list as the ID parts are typed. Initialise pre-fills the birth ID when a bull is already chosen.
 * It then loads the herd's bulls once into _allBulls. FilterBulls rebuilds the visible Bulls list
 * from a pattern that BirthIDFilter builds from the participant code, year and sequence number.
 * UpdateEvent writes the chosen bull back into the event.
 */
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using System.Text.RegularExpressions;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class EnterBullBirthIDViewModel : FindAnAnimalViewModel
    {
        /// <summary>
        /// Full cached set for the herd, so Bulls can be re-filtered without querying again.
        /// </summary>
        private List<Animal> _allBulls;

        public override LookupScope Scope => LookupScope.BirthId;

        public EnterBullBirthIDViewModel(DataContext dataContext,
                                         ApplicationSettings settings)
            : base(dataContext, settings)
        {
            _allBulls = new List<Animal>();
            Bulls = new List<Animal>();
        }

        public MatingEvent Event
        {
            get => _session.CurrentEvent as MatingEvent;
            set => _session.CurrentEvent = value;
        }

        public override void Initialise()
        {
            base.Initialise();

            if (_session.CurrentEvent != null)
            {
                if (Event.Data.BullAnimalKey != null)
                {
                    BirthID = Event.Data.BullDisplayId;
                }
            }

            // Bulls with no birth ID are dropped because the pattern could never match them. The
            // most recently used come first, and FilterBulls keeps that order.
            _allBulls = _dataContext.Animals.GetBullsForHerd(_session.CurrentHerd.AnimalGroupBPNumber)
                                            .Where(x => !string.IsNullOrEmpty(x.BirthId))
                                            .OrderByDescending(x => x.LastUsed).ToList();

            FilterBulls();
        }

        public string Title => "Bull";

        public string BirthIDFilter
        {
            get
            {
                // With no participant code, this accepts 3 or 4 characters, each a capital letter
                // or whitespace other than A, E, I, O, U, S or Z.
                var filter = @"^((?=[^AEIOUSZ])[A-Z\s]){3,4}";
                if (!string.IsNullOrEmpty(BirthIDParticipantCode))
                {
                    filter = "^" + BirthIDParticipantCode;

                    if(BirthIDParticipantCode.Length < 4)
                    {
                        // Pads a short typed code up to the 3–4 character length, e.g. "AB" gives
                        // "^AB((?=[^AEIOUSZ])[A-Z\s]){1,2}".
                        filter += @"((?=[^AEIOUSZ])[A-Z\s]){" + (3 - BirthIDParticipantCode.Length) + "," + (4 - BirthIDParticipantCode.Length) + "}";
                    }
                }

                filter += "-" + BirthIDYear;
                if (string.IsNullOrEmpty(BirthIDYear))
                {
                    filter += "[0-9]{2}";
                }
                else if (BirthIDYear.Length == 1)
                {
                    filter += "[0-9]";
                }

                filter += "-" + BirthIDSequenceNumber;
                if (string.IsNullOrEmpty(BirthIDSequenceNumber))
                {
                    filter += "[1-9][0-9]{0,3}";
                }
                else if (BirthIDSequenceNumber.Length < 4)
                {
                    // Treats the typed digits as a prefix of up to four digits, e.g. "12" gives
                    // "-12[0-9]{0,2}$", which matches 12, 120 or 1299.
                    filter += "[0-9]{0," + (4 - BirthIDSequenceNumber.Length) + "}";
                }

                filter += "$";

                return filter;
            }
        }

        public List<Animal> Bulls { get; private set; }

        public void FilterBulls()
        {
            Regex birthIDRegex = new Regex(BirthIDFilter);

            // Cleared and refilled in place, so anything holding the Bulls list sees the new
            // matches.
            Bulls.Clear();
            Bulls.AddRange(_allBulls.Where(x => birthIDRegex.IsMatch(x.BirthId)));
        }

        public override void UpdateEvent(Animal bull)
        {
            // A null selection leaves the event unchanged.
            if (bull == null)
            {
                return;
            }

            Event.Data.BullDisplayId = bull.BirthId;
            Event.Data.BullAnimalKey = bull.AnimalKey;
        }
    }
}
