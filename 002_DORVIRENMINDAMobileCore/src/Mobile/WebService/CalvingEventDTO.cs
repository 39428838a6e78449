/*
 * Converts a domain CalvingEvent into a data-contract DTO, building on the fields that the
 * AnimalEventDTO base copies. Enum values are sent as their names. Calf birth ID, production type
 * and NAIT location are filled only for reared calves, and two-digit birth years are widened to
 * four digits.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System.Linq;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.WebService
{
	[DataContract]
	public class CalvingEventDTO : AnimalEventDTO
	{
		[DataMember]
		public string Sex { get; set; }
		[DataMember]
		public string Fate { get; set; }
		[DataMember]
		public BirthIdDTO BirthId { get; set; } // Was earlier CalfID
		[DataMember]
		public string AssistanceLevel { get; set; }
		[DataMember]
		public string Note { get; set; }
		[DataMember]
		public List<string> Comments { get; set; }

		[DataMember]
		public string ProductionType { get; set; }
		[DataMember]
		public int? NaitLocationNumber { get; set; }

		public CalvingEventDTO(CalvingEvent calvingEvent, AssociatedCow animal) : base(calvingEvent, animal)
		{
			// The base constructor runs first with the event and cow. After that, this call adds
			// the calving-specific fields.
			CopyValuesFromEvent(calvingEvent);
		}

		public CalvingEventDTO() { }

		public void CopyValuesFromEvent(CalvingEvent calvingEvent)
		{
			Sex = calvingEvent.Data.CalfSex.ToString();
			Fate = calvingEvent.Data.CalfFate.ToString();
			
			if (calvingEvent.Data.CalfFate == CalfFate.Reared)
			{
				ProductionType = calvingEvent.Data.ProductionType?.Description;
				NaitLocationNumber = calvingEvent.Data.NaitCurrentLocationNumber;
				// A birth ID is built only when both year and sequence are present. Otherwise
				// BirthId keeps whatever value it already had.
				if (calvingEvent.Data.BirthIdYear != null && calvingEvent.Data.BirthIdSequence != null)
					BirthId = new BirthIdDTO { Herd = calvingEvent.Data.BirthIdPrefix, Sequence = calvingEvent.Data.BirthIdSequence.Value, Year = FixupYear(calvingEvent.Data.BirthIdYear.Value) };
			}
			else
			{
				// For any calf that is not reared, the three reared-only fields are cleared, so
				// reusing an instance leaves no stale values behind.
				BirthId = null;
				ProductionType = null;
				NaitLocationNumber = null;
			}

			// An Unknown assistance level is sent as null, the same as a missing one.
			if(calvingEvent.Data.AssistanceLevel != null && calvingEvent.Data.AssistanceLevel != DORVIREN.MINDAMobile.Core.Domain.Model.AssistanceLevel.Unknown)
			{
				AssistanceLevel = calvingEvent.Data.AssistanceLevel.ToString();
			}
			else
			{
				AssistanceLevel = null;
			}
			// Each comment code is sent as its name. CommentCodes must not be null, because Select
			// throws on a null source.
			Comments = calvingEvent.Data.CommentCodes.Select(c => c.ToString()).ToList();
			Note = calvingEvent.Notes;
		}

		// Two digit years are taken to be in the 2000s.
		int FixupYear(int year)
		{
			// For example, 23 becomes 2023, while 2023 passes through unchanged.
			if (year < 100)
				year += 2000;
			return year;
		}

	}
}
