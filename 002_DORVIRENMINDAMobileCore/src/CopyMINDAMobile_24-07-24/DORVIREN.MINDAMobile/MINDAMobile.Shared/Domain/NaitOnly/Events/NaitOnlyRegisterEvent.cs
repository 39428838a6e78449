/*
 * Copies a register event either exactly, keeping its Id, or as a ghost with a fresh Id that
 * points back through UnsentEditId. Both call UpdateData on the original, copy header fields, EIDs
 * and DataRaw, then call UpdateData on the copy.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class NaitOnlyRegisterEvent : NaitOnlyEventBase<NaitOnlyRegisterData>
	{
		public static NaitOnlyRegisterEvent CopyFrom(NaitOnlyRegisterEvent originalRegisterEvent)
		{
			// Runs on the original before its DataRaw is read below, so the copy takes the raw
			// data as UpdateData leaves it.
			originalRegisterEvent.UpdateData();

			// Keeps the original's Id and UnsentEditId, so the result stands for the same event
			// rather than a new one.
			var copyRegisterEvent = new NaitOnlyRegisterEvent
			{
				Id = originalRegisterEvent.Id,
				CreatedDate = originalRegisterEvent.CreatedDate,
				EventDate = originalRegisterEvent.EventDate,
				EventType = originalRegisterEvent.EventType,
				AnimalGroupBPNumber = originalRegisterEvent.AnimalGroupBPNumber,
				Status = originalRegisterEvent.Status,
				UnsentEditId = originalRegisterEvent.UnsentEditId,
				LastModifiedTime = originalRegisterEvent.LastModifiedTime
			};

			copyRegisterEvent.AssociatedEids = new List<NaitOnlyAssociatedEid>();

			// Each EID goes through the copy constructor, so the new list holds new objects; a
			// null AssociatedEids on the original throws here.
			foreach (var originalRegisterEventAssociatedEid in originalRegisterEvent.AssociatedEids)
			{
				copyRegisterEvent.AssociatedEids.Add(new NaitOnlyAssociatedEid(originalRegisterEventAssociatedEid));
			}

			copyRegisterEvent.DataRaw = originalRegisterEvent.DataRaw;

			//Updates json datastring with all new data.
			copyRegisterEvent.UpdateData();

			return copyRegisterEvent;
		}

		public static NaitOnlyRegisterEvent CopyGhostEventFrom(NaitOnlyRegisterEvent originalRegisterEvent, EventStatus ghostStatus)
		{
			originalRegisterEvent.UpdateData();

			var copyRegisterEvent = new NaitOnlyRegisterEvent
			{
				Id = System.Guid.NewGuid(),
				CreatedDate = originalRegisterEvent.CreatedDate,
				EventDate = originalRegisterEvent.EventDate,
				EventType = originalRegisterEvent.EventType,
				AnimalGroupBPNumber = originalRegisterEvent.AnimalGroupBPNumber,
				Status = ghostStatus,
				UnsentEditId = originalRegisterEvent.Id,
				LastModifiedTime = originalRegisterEvent.LastModifiedTime
			};

			copyRegisterEvent.AssociatedEids = new List<NaitOnlyAssociatedEid>();

			foreach (var originalRegisterEventAssociatedEid in originalRegisterEvent.AssociatedEids)
			{
				// Each ghost EID gets its own Id, points EventID at the ghost and takes its BP
				// number, copying only EID, BirthId and Selected.
				copyRegisterEvent.AssociatedEids.Add(new NaitOnlyAssociatedEid
				{
					Id = System.Guid.NewGuid(),
					EventID = copyRegisterEvent.Id,
					AnimalGroupBpNumber = copyRegisterEvent.AnimalGroupBPNumber,
					EID = originalRegisterEventAssociatedEid.EID,
					BirthId = originalRegisterEventAssociatedEid.BirthId,
					Selected = originalRegisterEventAssociatedEid.Selected,
					NaitOnlyType = NaitOnlyType.Register
				});
			}

			copyRegisterEvent.DataRaw = originalRegisterEvent.DataRaw;

			//Updates json datastring with all new data.
			copyRegisterEvent.UpdateData();

			return copyRegisterEvent;
		}
	}

	/// <summary>
	/// Only members marked DataMember take part in data-contract serialization, so a new field
	/// needs the attribute to be kept.
	/// </summary>
	[DataContract]
	public class NaitOnlyRegisterData
	{
		[DataMember] public MindaEnum ProductionType { get; set; }

		[DataMember] public string NaitLocationName { get; set; }
		[DataMember] public int? NaitLocationNumber { get; set; }
		[DataMember] public System.DateTime? BirthDate { get; set; }
	}
}
