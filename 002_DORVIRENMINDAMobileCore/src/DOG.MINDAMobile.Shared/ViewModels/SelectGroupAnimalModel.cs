/*
 * Extends a group animal entry with flags for whether it can be selected or is already added, and
 * with validation results. It also turns a validation result into warning text that depends on the
 * session's current event type.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class SelectGroupAnimalModel : GroupAnimalModel
	{
		/// <summary>
		/// Resolved once, when the entry is created.
		/// </summary>
		protected readonly ApplicationSession Session = IoC.Get<ApplicationSession>();

		public bool Selectable { get; set; }
		public bool AlreadyAdded { get; set; }
		public GroupAnimalValidationResult ValidationResult { get; set; }
		public GroupAnimalValidationResult PrimaryValidationResult { get; set; }

		public SelectGroupAnimalModel(Animal animal, bool selected = false, bool alreadyAdded = false) : base(animal, selected)
		{
			AlreadyAdded = alreadyAdded;
		}

		public SelectGroupAnimalModel(AnimalWithIds animal, bool selected = false, bool alreadyAdded = false) : base(animal, selected)
		{
			AlreadyAdded = alreadyAdded;
		}

		public string WarningResultText(GroupAnimalValidationResult prioritisedResult)
		{
			var currentEventType = Session.CurrentEventType;

			// A duplicate reads "Short return" for either mating type, "Duplicate removal" for a
			// removal, and otherwise "Duplicate " plus the event type's description. Other results
			// use their own description.
			if (prioritisedResult == GroupAnimalValidationResult.DuplicateEvent)
			{
				if (currentEventType == EventType.DIYMating || currentEventType == EventType.NaturalMating)
				{
					return "Short return";
				}

				if (currentEventType == EventType.Removal)
				{
					return "Duplicate removal";
				}

				return "Duplicate " + Session.CurrentEventType.DescriptionMiddleOfSentenceCase();
			}

			return prioritisedResult.Description();
		}
	}
}
