/*
 * Backs the screen where a user types or picks a 15-character EID for the animal on the session's
 * current assign-EID event. Initialise restores the last-used scope, loads that animal and the
 * herd's available EIDs, then builds a sectioned list filtered by the typed EID or by the birth-ID
 * parts. UpdateValidation checks the typed EID against the current event batch, assign events
 * stored on the device, herd animals and replacement entries. It sets ValidationResult and the
 * existing-animal fields, which GetDialogContentForResult then reads to choose a dialog.
 * UpdateEvent writes the spaced form of the EID into the event data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;using DORVIREN.MINDAMobile.Core.Domain.Events;using DORVIREN.MINDAMobile.Core.Domain.Model;using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;using DORVIREN.MINDAMobile.Core.Services;using DORVIREN.MINDASuite.Core;using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class AssignEidEnterEidViewModel
	{
		/// <summary>
		/// Shared by CanNext, the counter display, FormatEid, the length check in validation and
		/// the too-short message.
		/// </summary>
		private const int EID_LENGTH = 15;

		protected DataContext _dataContext;
		
		/// <summary>
		/// Resolved from IoC on every access rather than stored, so each read sees whatever session
		/// the container holds at that moment.
		/// </summary>
		protected ApplicationSession _session
		{
			get { return IoC.Get<ApplicationSession>(); }
		}
		
		public AssignEidEnterEidViewModel(DataContext dataContext)
		{
			_dataContext = dataContext;
		}
		
		/// <summary>
		/// The getter uses an as-cast, so it yields null when the session's current event is not an
		/// AssignEidEvent.
		/// </summary>
		public virtual AssignEidEvent Event
		{
			get
			{
				return _session.CurrentEvent as AssignEidEvent;
			}
			set
			{
				_session.CurrentEvent = value;
			}
		}
		
		public string Title { get { return "New EID"; } }
		public string NoAvailableEIDText { get { return "No available EIDs"; } }

		public AssignEidScope Scope { get; set; }
		
		public string Eid { get; set; } = "";
		private string _prefix;
		public event EventHandler BirthIdPrefixValueChanged;
		
		/// <summary>
		/// Uppercases the input and keeps only the characters that each match IsValidPtptPartial on
		/// their own; null or empty input stores null. The change event fires on every set, even
		/// when the stored value is unchanged.
		/// </summary>
		public string BirthIdPrefix
		{
			get => _prefix;
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					var uppercase = value.ToUpper();
					var filtered = uppercase.Where(x => DomainHelper.IsValidPtptPartial.IsMatch(x.ToString()));
					_prefix = new string(filtered.ToArray());
				}
				else
				{
					_prefix = null;
				}
				BirthIdPrefixValueChanged?.Invoke(this, new ());
				
			}
		}

		public string BirthIdYear { get; set; }
		public string BirthIdSequence { get; set; }
		
		/// <summary>
		/// Counts the raw typed text, spaces included; for example, six typed characters show "6 /
		/// 15".
		/// </summary>
		public string EidCounterDisplay => $"{Eid.Length} / {EID_LENGTH}";
		
		/// <summary>
		/// The first associated animal, or null when the event has none.
		/// </summary>
		public AssociatedCow EventAnimal => Event.AssociatedAnimals.FirstOrDefault();
		public string AnimalDisplay => "Animal: " + EventAnimal?.AnimalDisplayID;

		public EidValidationResult ValidationResult { get; private set; }

		/// <summary>
		/// Next is enabled only in EID scope when exactly 15 characters are typed; birth-ID scope
		/// never enables it.
		/// </summary>
		public bool CanNext => Scope switch
		{
			AssignEidScope.Eid => Eid?.Length == EID_LENGTH,
			_ => false
		};

		public Animal Animal { get; private set; }
		List<UnassignedEidWithReplacement> _unassignedEids { get; set; }
		/// <summary>
		/// True when the loaded animal already carries an EID, meaning the new tag replaces an
		/// existing one.
		/// </summary>
		public bool IsReplacement => Animal?.EId != null;
		public List<SectionModel> FilteredUnassignedEidList { get; private set; }

		public int ExistingAnimalKey { get; private set; }
		public string ExistingAnimalDisplay { get; private set; }
		
		public bool IsDialogDismissable => false;
		public bool EnrolledInNait => _session.NaitEnrolled;

		/// <summary>
		/// LoadAnimal must run before LoadUnassignedEids because the filtering it triggers reads
		/// Animal.BirthId.
		/// </summary>
		public void Initialise()
		{
			Scope = _session.LastUsedAssignEidScope;
			LoadAnimal();
			LoadUnassignedEids();
		}
		
		private void LoadAnimal()
		{
			Animal = _dataContext.Animals.Get(EventAnimal.AnimalKey, false, false);
		}

		#region Unassigned Eids
		/// <summary>
		/// EIDs from the available list that assign events stored on the device already use; this
		/// is filled once at load and ApplyFilter does not refresh it.
		/// </summary>
		private List<string> _eidsAssignedInOtherEvents;
		private void LoadUnassignedEids()
		{
			_unassignedEids = _dataContext.AvailableEids.GetForHerdWithReplacement(_session.CurrentHerd.AnimalGroupBPNumber);
			// Only the EIDs from the herd's available list are checked against stored assign
			// events.
			_eidsAssignedInOtherEvents = _dataContext.AnimalEvents.CheckForAssignEidEventsWithEids(_session.CurrentHerd.AnimalGroupBPNumber, _unassignedEids.Select(x => x.Eid).ToList());
			ApplyFilter();
		}

		/// <summary>
		/// Call after changing Scope, Eid or any birth-ID part to rebuild the displayed sections.
		/// </summary>
		public void ApplyFilter()
		{
			FilteredUnassignedEidList = FilterUnassignedEids();
		}

		/// <summary>
		/// Builds up to three sections in order. "Suggested" holds entries whose birth ID matches
		/// the animal's, even if another event already uses them. "Available EIDs" and
		/// "Replacements" hold the remaining entries, minus any used by stored events or by the
		/// current batch. Empty sections are left out, so the result can be an empty list. Each
		/// section keeps the relevance order from the sort.
		/// </summary>
		public List<SectionModel> FilterUnassignedEids()
		{
			var sortedList = Scope switch
			{
				AssignEidScope.Eid => FilterSortByEid(_unassignedEids, Eid),
				_ => FilterSortByBirthId(_unassignedEids, BirthIdPrefix, BirthIdYear, BirthIdSequence)
			};
			
			var existingBirthId = new List<UnassignedEidWithReplacement>();
			// With no birth ID on the animal, nothing is suggested and every entry goes through
			// the usage filters.
			if (!string.IsNullOrEmpty(Animal.BirthId))
				existingBirthId = sortedList.Where(x => x.BirthId == Animal.BirthId).ToList();
			// The Except uses the type's default equality, and the suggested items come from
			// sortedList itself, so those exact entries are removed.
			var existingBirthIdNotAssignedInOtherEvents = sortedList
				.Except(existingBirthId)
				.Where(r => !_eidsAssignedInOtherEvents.Contains(r.Eid))
				.Where(r => !_session.CurrentEventBatch.GetEventsAsType<AssignEidEvent>()
                    .Any(e => e.Data.Eid == r.Eid)).ToList();
			
			var eidsOnly = existingBirthIdNotAssignedInOtherEvents.Where(x => !x.Replacement);
			var replacementsOnly = existingBirthIdNotAssignedInOtherEvents.Where(x => x.Replacement);
			
			var list = new List<SectionModel>();
			
			if (existingBirthId.Any())
				list.Add(new() { Header = "Suggested", Items = existingBirthId.Select(x => new UnassignedEidViewModel(x)).Cast<object>().ToList() });

			if (eidsOnly.Any()) 
				list.Add(new() { Header = "Available EIDs", Items = eidsOnly.Select(x => new UnassignedEidViewModel(x)).Cast<object>().ToList() });
			
			if (replacementsOnly.Any()) 
				list.Add(new() { Header = "Replacements", Items = replacementsOnly.Select(x => new UnassignedEidViewModel(x)).Cast<object>().ToList() });

			return list;
		}

        /// <summary>
        /// Highest relevance first; ties are ordered by the EID string.
        /// </summary>
        public static List<UnassignedEidWithReplacement> FilterSortByEid(List<UnassignedEidWithReplacement> list, string eid)
        {
            return DomainHelper.FilterByEid(list, x => x.Eid, eid)
                               .OrderByDescending(x => x.Relevance)
                               .ThenBy(x => x.Item.Eid)
                               .Select(x => x.Item)
                               .ToList();
        }

        /// <summary>
        /// Highest relevance first; ties are ordered by birth ID through IdComparer.
        /// </summary>
        public static List<UnassignedEidWithReplacement> FilterSortByBirthId(List<UnassignedEidWithReplacement> list, string prefix, string year, string sequence)
        {
            return DomainHelper.FilterByBirthId(list, x => x.BirthId, prefix, year, sequence)
                               .OrderByDescending(x => x.Relevance)
                               .ThenBy(x => x.Item.BirthId, new DomainHelper.IdComparer())
                               .Select(x => x.Item)
                               .ToList();
        }
		#endregion

		/// <summary>
		/// Each lookup uses the formatted EID, so a 15-character entry such as "982000123456789" is
		/// compared as "982 000123456789". The checks run in a fixed priority: current batch,
		/// device, herd, replacement for another animal, leading zero, then length. Only the first
		/// match becomes the result.
		/// </summary>
		public void UpdateValidation()
		{
			var existingAnimal = _dataContext.Animals.GetPrimaryIdByEid(_session.CurrentHerd.AnimalGroupBPNumber, FormatEid(Eid)).FirstOrDefault();
			var existingAssignedEventInSession = _session.CurrentEventBatch.GetEventsAsType<AssignEidEvent>().FirstOrDefault(e => e.Data.Eid == FormatEid(Eid));
			var existingAssignedEventOnDevice = _dataContext.AnimalEvents.GetAssignEidEventsWithNewEid(_session.CurrentHerd.AnimalGroupBPNumber, FormatEid(Eid)).FirstOrDefault();

			// Matches a replacement entry for this EID that belongs to an animal with a different
			// birth ID.
			var isBeingAssignedToSomeone = _unassignedEids.Any(x => x.Eid == FormatEid(Eid) && x.BirthId != Animal.BirthId && x.Replacement);
			
			if (existingAssignedEventInSession != null)
			{
				ValidationResult = EidValidationResult.ExistsInSession;
			}
			else if (existingAssignedEventOnDevice != null)
			{
				ValidationResult = EidValidationResult.ExistsOnDevice;
			}
			else if (existingAnimal != null)
			{
				ValidationResult = EidValidationResult.ExistsInHerd;
			}
			else if (isBeingAssignedToSomeone)
			{
				ValidationResult = EidValidationResult.EidIntendedForAnotherAnimal;
			}
			else if (Eid?.FirstOrDefault() == '0')
			{
				ValidationResult = EidValidationResult.LeadingZero;
			}
			else if (Eid?.Length != EID_LENGTH)
			{
				ValidationResult = EidValidationResult.TooShort;
			}
			else
			{
				ValidationResult = EidValidationResult.Valid;
			}
			
			// Only the three "exists" results update ExistingAnimalKey and ExistingAnimalDisplay;
			// every other result leaves their previous values in place.
			switch (ValidationResult)
			{
				case EidValidationResult.ExistsInHerd:
					ExistingAnimalKey = existingAnimal.AnimalKey;
					ExistingAnimalDisplay = existingAnimal.PrimaryIdentifier;
					break;
				case EidValidationResult.ExistsInSession:
					// The key falls back to 0 when the event has no associated animal.
					ExistingAnimalKey = existingAssignedEventInSession.AssociatedAnimals.FirstOrDefault()?.AnimalKey ?? 0;
					ExistingAnimalDisplay = existingAssignedEventInSession.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID;
					break;
				case EidValidationResult.ExistsOnDevice:
					ExistingAnimalKey = existingAssignedEventOnDevice.AssociatedAnimals.FirstOrDefault()?.AnimalKey ?? 0;
					ExistingAnimalDisplay = existingAssignedEventOnDevice.AssociatedAnimals.FirstOrDefault()?.AnimalDisplayID;
					break;
			}
		}

		public void SetLastUsedAssignEidScope()
		{
			_session.LastUsedAssignEidScope = Scope;
		}
		
		/// <summary>
		/// Only input of exactly 15 characters is reformatted: whitespace is dropped and one space
		/// is placed after the third character. Any other length is returned as typed.
		/// </summary>
		private string FormatEid(string eid)
		{
			if (eid.Length != EID_LENGTH)
			{
				return eid;
			}
			
			var charList = eid.Where(c => !char.IsWhiteSpace(c));
			return string.Join("", charList.Take(3)) + " " + string.Join("", charList.Skip(3));
		}

		public void UpdateEvent()
		{
			// Stores the spaced form produced by FormatEid, matching the form used in the
			// validation lookups.
			Event.Data.Eid = FormatEid(Eid);
		}
		
		/// <summary>
		/// For the "exists" results, ExistingAnimalKey is compared with the event animal's key to
		/// choose the this-animal or other-animal wording, so UpdateValidation must run first.
		/// Valid maps to null.
		/// </summary>
		public DialogContent GetDialogContentForResult(EidValidationResult validationResult)
		{
			switch (validationResult)
			{
				case EidValidationResult.TooShort:
					return EidTooShortDialog;
				case EidValidationResult.LeadingZero:
					return EidLeadingZeroDialog;
				case EidValidationResult.ExistsInHerd:
					return ExistingAnimalKey == EventAnimal?.AnimalKey ? EidExistsInHerdThisAnimalDialog : EidExistsInHerdOtherAnimalDialog;
				case EidValidationResult.ExistsInSession:
					return ExistingAnimalKey == EventAnimal?.AnimalKey ? EidExistsInSessionThisAnimalDialog : EidExistsInSessionOtherAnimalDialog;
				case EidValidationResult.ExistsOnDevice:
					return ExistingAnimalKey == EventAnimal?.AnimalKey ? EidExistsOnDeviceThisAnimalDialog : EidExistsOnDeviceOtherAnimalDialog;
				case EidValidationResult.EidIntendedForAnotherAnimal:
					return EidIntendedForAnotherAnimalDialog;
				default:
					return null;
			}
		}

		/// <summary>
		/// The user may continue past herd, device and replacement conflicts; session duplicates
		/// and format errors force a re-type.
		/// </summary>
		public bool DialogIsContinuable(EidValidationResult validationResult)
		{
			switch (validationResult)
			{
				case EidValidationResult.ExistsInHerd:
				case EidValidationResult.ExistsOnDevice:
				case EidValidationResult.EidIntendedForAnotherAnimal:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Each access builds a new instance, so messages that include ExistingAnimalDisplay read
		/// its value at that moment.
		/// </summary>
		public DialogContent EidTooShortDialog => new DialogContent
		{
			Title = "EID invalid",
			Message = $"EID must contain {EID_LENGTH} digits.",
			PositiveButtonText = "Re-type EID"
		};
		
		public DialogContent EidLeadingZeroDialog => new DialogContent
		{
			Title = "Leading zeros",
			Message = "This EID has leading zeros.",
			PositiveButtonText = "Re-type EID"
		};
		
		public DialogContent EidExistsInHerdOtherAnimalDialog => new DialogContent
		{
			Title = "EID assigned to another animal",
			Message = "This EID is allocated to animal " + ExistingAnimalDisplay + " in your herd.",
			NegativeButtonText = "Re-type EID",
			PositiveButtonText = "Continue"
		};
		
		public DialogContent EidExistsInHerdThisAnimalDialog => new DialogContent
		{
			Title = "EID assigned to this animal",
			Message = "This EID is allocated to this animal in your herd.",
			NegativeButtonText = "Re-type EID",
			PositiveButtonText = "Continue"
		};

		/// <summary>
		/// Offers only a re-type button, consistent with session duplicates not being continuable.
		/// </summary>
		public DialogContent EidExistsInSessionOtherAnimalDialog => new DialogContent
		{
			Title = "EID already in use",
			Message = "This EID tag has been assigned to animal " + ExistingAnimalDisplay + ".",
			PositiveButtonText = "Re-type EID"
		};
		
		public DialogContent EidExistsInSessionThisAnimalDialog => new DialogContent
		{
			Title = "EID already in use",
			Message = "This EID tag has been assigned to this animal.",
			PositiveButtonText = "Re-type EID"
		};
		
		public DialogContent EidExistsOnDeviceOtherAnimalDialog => new DialogContent
		{
			Title = "EID already in use",
			Message = "This EID tag has been assigned to animal " + ExistingAnimalDisplay + ".",
			NegativeButtonText = "Re-type EID",
			PositiveButtonText = "Continue"
		};
		
		public DialogContent EidExistsOnDeviceThisAnimalDialog => new DialogContent
		{
			Title = "EID already in use",
			Message = "This EID tag has been assigned to this animal.",
			NegativeButtonText = "Re-type EID",
			PositiveButtonText = "Continue"
		};
		
		public DialogContent EidIntendedForAnotherAnimalDialog => new DialogContent
		{
			Title = "Replacement EID",
			Message = "This EID is a replacement for a different animal in your herd.",
			NegativeButtonText = "Re-type EID",
			PositiveButtonText = "Continue"
		};
	}
}
