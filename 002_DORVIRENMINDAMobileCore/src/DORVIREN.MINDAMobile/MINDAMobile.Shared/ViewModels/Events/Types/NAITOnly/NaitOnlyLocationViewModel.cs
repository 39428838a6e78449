/*
 * Backs a screen where the user picks or types a location number for the NAIT-only event held in
 * the session, which is a register, removal or feeder calf event. Initialise loads the herd's
 * default location and favourites into list sections, copies the event's stored location number
 * into NaitNumber, and validates it. Validation rejects a leading zero and otherwise checks the
 * last digit as a weighted check digit. UpdateEvent turns the entered text back into a number and
 * a matching friendly name, writes both into the event's data, and saves the event unless a
 * holding pen event is being edited. UpdateEvent reads lists filled by LoadNaitDestinations, so
 * Initialise must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class NaitOnlyLocationViewModel
	{
        protected DataContext _dataContext;

        /// <summary>
        /// Resolved from the container on every access rather than cached, so it always reflects
        /// the current session objects.
        /// </summary>
        protected ApplicationSession _session { get { return IoC.Get<ApplicationSession>(); } }
        public virtual string Title { get { return "Location"; } }
        public List<SectionModel> Sections { get; private set; }

        private NaitDetails _naitDetails;
        private List<NaitLocation> _staticLocations;

        public bool HasLoadedEvents { get; set; }

        /// <summary>
        /// Decides whether UpdateEvent persists the event; while a holding pen event is being
        /// edited, nothing is written to the data context here.
        /// </summary>
        protected bool _isEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;

        readonly string TAG = $"{MobileAppConstants.TAG} {nameof(NaitOnlyLocationViewModel)}";

        public readonly string AccreditedEntityLabel = MobileAppConstants.AccreditedEntityText;
        public readonly string MyNaitLocationLabel = "My NAIT location";
        public readonly string NaitFavouritesLabel = "Favourites";
        readonly string LeadingZeroValidationMessage = "NAIT number cannot begin with 0";
        readonly string InvalidFormatValidationMessage = "NAIT number is invalid";

        /// <summary>
        /// Leaves _dataContext and Sections null, so the loading and updating methods need the
        /// other constructor.
        /// </summary>
        public NaitOnlyLocationViewModel() { }

        public NaitOnlyLocationViewModel(DataContext dataContext)
		{
            _dataContext = dataContext;
            Sections = new List<SectionModel>();
		}

		public Herd CurrentHerd { get { return _session.CurrentHerd;  } }

        protected string _naitNumber;
        protected int? _eventNaitDestinationNumber;
        protected string _eventNaitDestinationName;

        public event EventHandler<string> NaitNumberValueChanged;

        public string NaitNumber
        {
            get => _naitNumber;
            // Every assignment raises NaitNumberValueChanged, including the one made by
            // LoadDestinationFromEvent during Initialise.
            set
            {
                _naitNumber = value;
                NaitNumberValueChanged?.Invoke(this, _naitNumber);
            }
        }

        public bool NaitNumberEntered
        {
            get => !string.IsNullOrWhiteSpace(_naitNumber);
        }

        /// <summary>
        /// Empty text gives an empty ValidationMessage, so NaitNumberEntered is also required to
        /// block moving on with nothing entered.
        /// </summary>
        public virtual bool CanNext => string.IsNullOrWhiteSpace(ValidationMessage) && NaitNumberEntered;

        public string ValidationMessage { get; internal set; }

        /// <summary>
        /// False here, so location 1 is rejected by IsValidNaitFormat and no accredited entity row
        /// is offered; subclasses can override it to allow both.
        /// </summary>
        protected virtual bool _accreditedEntityIsAcceptable { get { return false; } }

        public void LoadRecentEvents()
        {
            // The flag is only set when a herd is present; no events are loaded in this method.
            if (CurrentHerd == null)
                return;

            HasLoadedEvents = true;
        }

        public virtual void UpdateEvent()
        {
            // Refreshes the number and name fields from the typed text before they are copied into
            // whichever event type is current.
            UpdatePrivateNaitNumber();

            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    var regEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent;
                    regEvent.Data.NaitLocationNumber = _eventNaitDestinationNumber;
                    regEvent.Data.NaitLocationName = _eventNaitDestinationName;
                    regEvent.UpdateData();
                    break;
                case NaitOnlyType.Removal:
                    var remEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent;
                    remEvent.Data.NaitLocationNumber = _eventNaitDestinationNumber;
                    remEvent.Data.NaitLocationName = _eventNaitDestinationName;
                    remEvent.UpdateData();
                    break;
                case NaitOnlyType.FeederCalf:
                    var fcEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                    fcEvent.Data.NaitLocationNumber = _eventNaitDestinationNumber;
                    fcEvent.Data.NaitLocationName = _eventNaitDestinationName;
                    fcEvent.UpdateData();
                    break;
            }

            _session.CurrentNaitOnlyEvent.LastModifiedTime = DateTime.Now;

            // Event types outside the three cases skip the data copy but still get the timestamp
            // and the save.
            if (!_isEditingHoldingPen)
            {
                _dataContext.NaitOnly.Update(_session.CurrentNaitOnlyEvent); //don't update full event so that we don't take the incomplete status from any holding pen events
            }
        }

        public void UpdateValidation()
        {
            // Cleared first so an empty entry ends with no message, and CanNext stays false only
            // through NaitNumberEntered.
            ValidationMessage = "";

            if (NaitNumberEntered)
            {
                //NAIT can't start with 0, so if it does, can't be valid
                if (NaitNumber.StartsWith("0", StringComparison.InvariantCulture))
                {
                    // int.TryParse would read "0123" as 123 and could pass the check digit test,
                    // so the leading zero is caught before parsing.
                    ValidationMessage = LeadingZeroValidationMessage;
                    return;
                }
                else if (!IsValidNaitFormat())
                {
                    ValidationMessage = InvalidFormatValidationMessage;
                }
            }
        }

        public void Initialise()
        {
            LoadNaitDestinations();
            LoadDestinationFromEvent();
            UpdateValidation();
        }

        public void LoadNaitDestinations()
        {
            _naitDetails = _dataContext.NaitDetails.GetForHerd(CurrentHerd.AnimalGroupBPNumber);
            // Cleared so that calling this again rebuilds the sections instead of appending
            // duplicates.
            Sections.Clear();

            _staticLocations = new List<NaitLocation>();
            if (_accreditedEntityIsAcceptable)
            {
                _staticLocations.Add(new NaitLocation()
                {
                    FriendlyName = AccreditedEntityLabel,
                    NaitLocationNumber = 1 //Accredited Entity Default/Main location is always 1
                });
            }

            // The herd's own default location is always in the first section, after the accredited
            // entity row when that is allowed.
            _staticLocations.Add(new NaitLocation()
            {
                FriendlyName = MyNaitLocationLabel,
                NaitLocationNumber = _naitDetails.DefaultNaitLocation.Value
            });

            Sections.Add(new SectionModel()
            {
                HideHeader = true,
                Items = _staticLocations.ToList<object>()
            });

            // The favourites section is added only when the herd has saved locations, so the list
            // shows one or two sections.
            if (_naitDetails.NaitLocations.Any())
            {
                Sections.Add(new SectionModel()
                {
                    Header = NaitFavouritesLabel,
                    Items = _naitDetails.NaitLocations.ToList<object>()
                });
            }
        }

        public virtual void LoadDestinationFromEvent()
        {
            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                    var regEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRegisterEvent;
                    _eventNaitDestinationNumber = regEvent.Data.NaitLocationNumber;
                    _eventNaitDestinationName = regEvent.Data.NaitLocationName;
                    break;
                case NaitOnlyType.Removal:
                    var remEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent;
                    _eventNaitDestinationNumber = remEvent.Data.NaitLocationNumber;
                    _eventNaitDestinationName = remEvent.Data.NaitLocationName;
                    break;
                case NaitOnlyType.FeederCalf:
                    var fcEvent = _session.CurrentNaitOnlyEvent as NaitOnlyFeederCalfEvent;
                    _eventNaitDestinationNumber = fcEvent.Data.NaitLocationNumber;
                    _eventNaitDestinationName = fcEvent.Data.NaitLocationName;
                    break;
            }

            // A missing location number shows as empty text, which UpdateValidation treats as
            // nothing entered and leaves without a message.
            NaitNumber = _eventNaitDestinationNumber?.ToString() ?? string.Empty;
        }

        public bool IsValidNaitFormat()
        {
            // Text that is not a whole number, or is zero or negative, fails before any digit
            // check.
            if (!int.TryParse(NaitNumber, out var nait) || nait <= 0)
                return false;

            if (nait == 1)
                return _accreditedEntityIsAcceptable;

            // Uses the parsed value rather than the raw text, so the digits carry no sign, spaces
            // or leading zeros.
            var digits = nait.ToString();

            int even = 0;
            int odd = 0;
            bool isEven = true; // Starting with the second-to-last digit

            // Iterate through the remaining digits using a loop
            for (int i = digits.Length - 2; i >= 0; i--)
            {
                int currentDigit = int.Parse(digits[i].ToString());

                if (isEven)
                {
                    even += currentDigit;
                }
                else
                {
                    odd += currentDigit;
                }

                isEven = !isEven; // Toggle even/odd for the next iteration
            }

            // Calculate modulo 10 of the sums
            int x = (3 * even + odd) % 10;
            // For "1236", the loop gives even 3+1=4 and odd 2, so x=(12+2)%10=4 and checksum=6,
            // which matches the last digit; "1234" fails.
            int checksum = (10 - x) % 10;

            //Check checksum matches
            return int.Parse(digits[digits.Length - 1].ToString()) == checksum;
        }

        protected void UpdatePrivateNaitNumber()
        {
            // Reset first so that unparseable text stores no number and an empty name rather than
            // the values from a previous call.
            _eventNaitDestinationNumber = null;
            _eventNaitDestinationName = string.Empty;

            if (int.TryParse(NaitNumber, out var naitInt))
            {
                _eventNaitDestinationNumber = naitInt;

                // Static entries are searched before favourites, so if a favourite shares the
                // herd's default number the name saved is "My NAIT location".
                var naitLocation = _staticLocations.Concat(_naitDetails.NaitLocations).FirstOrDefault(item => item.NaitLocationNumber == naitInt);

                if (naitLocation != null)
                {
                    // A valid number that matches no listed location is saved with an empty name.
                    _eventNaitDestinationName = naitLocation.FriendlyName;
                }
            }
        }

        //Only Removals Culled or Sold, otherwise return false so the screen is skipped
        public virtual bool ShouldChooseDestinationLocation()
        {
            switch (_session.CurrentNaitOnlyEventType)
            {
                case NaitOnlyType.Register:
                case NaitOnlyType.FeederCalf:
                    return false;
                case NaitOnlyType.Removal:
                    var remEvent = _session.CurrentNaitOnlyEvent as NaitOnlyRemovalEvent;
                    // Other removal types return false and skip the screen.
                    return (remEvent.Data.RemovalType == RemovalType.Culled || remEvent.Data.RemovalType == RemovalType.Sold);
            }

            // Reached for any event type not handled by the switch.
            return false;
        }
    }
}
