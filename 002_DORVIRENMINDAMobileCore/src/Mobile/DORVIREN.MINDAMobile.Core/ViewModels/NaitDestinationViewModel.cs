/*
 * Drives an animal event step where the user picks or types a NAIT destination number. Initialise
 * loads the herd's fixed and favourite locations into Sections, copies the event's stored number
 * into NaitNumber, then validates it. UpdateValidation sets ValidationMessage, which together with
 * a non-blank number decides CanNext. UpdateEvent writes the parsed number and any matching
 * location name back through abstract properties that subclasses map onto their event, and it
 * relies on LoadNaitDestinations having filled the location lists first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public abstract class NaitDestinationViewModel<T> : AnimalEventStepBaseViewModel<T> where T : AnimalEvent, new()
	{
		private NaitDetails _naitDetails;
		private List<NaitLocation> _staticLocations;

		protected abstract int? _eventNaitDestinationNumber { get; set; }
		protected abstract string _eventNaitDestinationName { get; set; }
		public readonly string AccreditedEntityLabel = MobileAppConstants.AccreditedEntityText;
		public readonly string MyNaitLocationLabel = "My NAIT location";
		public readonly string NaitFavouritesLabel = "Favourites";
		public virtual string Title { get { return "Destination"; } }
		public List<SectionModel> Sections { get; private set; }
		public Herd CurrentHerd { get { return _session.CurrentHerd; } }

		protected abstract bool _accreditedEntityIsAcceptable { get; }

		private string _naitNumber;
		public string NaitNumber
		{
			get { return _naitNumber; }
			set
			{
				_naitNumber = value;
				// Fires on every assignment, including the one from LoadDestinationFromEvent, but
				// does not revalidate, so callers must call UpdateValidation.
				NaitNumberValueChanged?.Invoke(this, _naitNumber);
			}
		}

		public event EventHandler<string> NaitNumberValueChanged;

		public bool NaitNumberEntered { get { return !string.IsNullOrWhiteSpace(_naitNumber); } }

		public bool CanNext { get { return string.IsNullOrWhiteSpace(ValidationMessage) && NaitNumberEntered; } }

		public string ValidationMessage { get; private set; }

		readonly string LeadingZeroValidationMessage = "NAIT number cannot begin with 0";
		readonly string InvalidFormatValidationMessage = "NAIT number is invalid";

		public NaitDestinationViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
		{
			Sections = new List<SectionModel>();
		}

		public void Initialise()
		{
			LoadNaitDestinations();
			LoadDestinationFromEvent();
			UpdateValidation();
		}

		public void UpdateValidation()
		{
			ValidationMessage = "";

			if (NaitNumberEntered)
			{
				// Checked on the raw text because int.TryParse would accept "0123" and silently
				// drop the zero.
				if (NaitNumber.StartsWith("0", StringComparison.InvariantCulture))
				{
					ValidationMessage = LeadingZeroValidationMessage;
					return;
				}
				if (!IsValidNaitFormat())
				{
					ValidationMessage = InvalidFormatValidationMessage;
				}
			}
		}

		public bool IsValidNaitFormat()
		{
			if (!int.TryParse(NaitNumber, out var NAIT_number) || NAIT_number <= 0) return false;
			// 1 is the number given to the accredited entity entry, so it bypasses the check digit
			// and is valid only when the subclass allows that entry.
			if (NAIT_number == 1) return _accreditedEntityIsAcceptable;
			var digits = NAIT_number.ToString(System.Globalization.CultureInfo.InvariantCulture);
			var checkDigit = 0;
			var eSum = 0;
			var addToE = true;
			// Walks leftwards from the second-to-last digit, giving alternate digits weight 3
			// (eSum) and 1; e.g. 1234 gives eSum 3+1=4, other 2, (12+2)%10=4, expected 6, so 1234
			// fails and 1236 passes.
			for (var i = digits.Length - 2; i >= 0; i--)
			{
				var digit = int.Parse(digits[i].ToString());
				if (addToE) eSum += digit;
				else checkDigit += digit;
				addToE = !addToE;
			}

			var eMod = (3 * eSum + checkDigit) % 10;
			// The outer modulo turns an eMod of 0 into check digit 0 rather than 10.
			var expectedCheckDigit = (10 - eMod) % 10;
			return int.Parse(digits[^1].ToString()) == expectedCheckDigit;
		}

		public void LoadNaitDestinations()
		{
			_naitDetails = _dataContext.NaitDetails.GetForHerd(CurrentHerd.AnimalGroupBPNumber);

			Sections.Clear();

			_staticLocations = new List<NaitLocation>();

			if (_accreditedEntityIsAcceptable)
			{
				_staticLocations.Add(new NaitLocation { FriendlyName = AccreditedEntityLabel, NaitLocationNumber = 1 });
			}

			_staticLocations.Add(new NaitLocation { FriendlyName = MyNaitLocationLabel, NaitLocationNumber = _naitDetails.DefaultNaitLocation.Value });

			// Fixed entries go in a headerless first section, and the favourites section is added
			// only when the herd has any.
			Sections.Add(new SectionModel { HideHeader = true, Items = _staticLocations.ToList<object>() });

			if (_naitDetails.NaitLocations.Any())
			{
				Sections.Add(new SectionModel { Header = NaitFavouritesLabel, Items = _naitDetails.NaitLocations.ToList<object>() });
			}
		}

		public void LoadDestinationFromEvent()
		{
			// A null stored number becomes empty text, so NaitNumberEntered and CanNext start
			// false.
			NaitNumber = _eventNaitDestinationNumber?.ToString() ?? string.Empty;
		}

		public void UpdateEvent()
		{
			if (int.TryParse(NaitNumber, out int naitNumber))
			{
				_eventNaitDestinationNumber = naitNumber;

				// Fixed entries are searched before favourites, so a favourite sharing a number
				// takes the fixed label, and a number with no match clears any earlier name.
				var matchedName = _staticLocations.Concat(_naitDetails.NaitLocations).FirstOrDefault(item => item.NaitLocationNumber == naitNumber);

				if (matchedName != null)
				{
					_eventNaitDestinationName = matchedName.FriendlyName;
				}
				else
				{
					_eventNaitDestinationName = null;
				}
			}
			else
			{
				// Blank or non-numeric text clears both event fields.
				_eventNaitDestinationNumber = null;
				_eventNaitDestinationName = null;
			}
		}
	}
}
