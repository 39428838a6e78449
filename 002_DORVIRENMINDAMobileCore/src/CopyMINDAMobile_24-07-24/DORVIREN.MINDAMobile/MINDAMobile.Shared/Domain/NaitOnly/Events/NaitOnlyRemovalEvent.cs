/*
 * Produces copies of a removal event in two forms. CopyFrom keeps the original's Id and
 * UnsentEditId and copies each EID through its copy constructor; CopyGhostEventFrom gives the copy
 * a new Id, a caller-chosen status and the original's Id as UnsentEditId, and builds fresh EIDs
 * tied to the ghost. Both refresh the original with UpdateData before copying DataRaw and refresh
 * the copy afterwards. NaitOnlyRemovalData is the serialized payload.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class NaitOnlyRemovalEvent : NaitOnlyEventBase<NaitOnlyRemovalData>
	{
		public static NaitOnlyRemovalEvent CopyFrom(NaitOnlyRemovalEvent originalRemovalEvent)
		{
			// Must come before DataRaw is copied below, so the copy receives the raw data as
			// refreshed here.
			originalRemovalEvent.UpdateData();

			var copyRemovalEvent = new NaitOnlyRemovalEvent
			{
				Id = originalRemovalEvent.Id,
				CreatedDate = originalRemovalEvent.CreatedDate,
				EventDate = originalRemovalEvent.EventDate,
				EventType = originalRemovalEvent.EventType,
				AnimalGroupBPNumber = originalRemovalEvent.AnimalGroupBPNumber,
				Status = originalRemovalEvent.Status,
				UnsentEditId = originalRemovalEvent.UnsentEditId,
				LastModifiedTime = originalRemovalEvent.LastModifiedTime
			};

			copyRemovalEvent.AssociatedEids = new List<NaitOnlyAssociatedEid>();

			// Throws if the original's AssociatedEids is null; otherwise every copied EID is a new
			// object.
			foreach (var originalRemovalEventAssociatedEid in originalRemovalEvent.AssociatedEids)
			{
				copyRemovalEvent.AssociatedEids.Add(new NaitOnlyAssociatedEid(originalRemovalEventAssociatedEid));
			}

			copyRemovalEvent.DataRaw = originalRemovalEvent.DataRaw;

			//Updates json datastring with all new data.
			copyRemovalEvent.UpdateData();

			return copyRemovalEvent;
		}

		public static NaitOnlyRemovalEvent CopyGhostEventFrom(NaitOnlyRemovalEvent originalRemovalEvent, EventStatus ghostStatus)
		{
			originalRemovalEvent.UpdateData();

			// The new Id separates the ghost from the original, while UnsentEditId records which
			// event it shadows.
			var copyRemovalEvent = new NaitOnlyRemovalEvent
			{
				Id = System.Guid.NewGuid(),
				CreatedDate = originalRemovalEvent.CreatedDate,
				EventDate = originalRemovalEvent.EventDate,
				EventType = originalRemovalEvent.EventType,
				AnimalGroupBPNumber = originalRemovalEvent.AnimalGroupBPNumber,
				Status = ghostStatus,
				UnsentEditId = originalRemovalEvent.Id,
				LastModifiedTime = originalRemovalEvent.LastModifiedTime
			};

			copyRemovalEvent.AssociatedEids = new List<NaitOnlyAssociatedEid>();

			foreach (var originalRemovalEventAssociatedEid in originalRemovalEvent.AssociatedEids)
			{
				// Ghost EIDs take fresh Ids, the ghost's Id and BP number, and the Removal type,
				// copying only EID, BirthId and Selected.
				copyRemovalEvent.AssociatedEids.Add(new NaitOnlyAssociatedEid
				{
					Id = System.Guid.NewGuid(),
					EventID = copyRemovalEvent.Id,
					AnimalGroupBpNumber = copyRemovalEvent.AnimalGroupBPNumber,
					EID = originalRemovalEventAssociatedEid.EID,
					BirthId = originalRemovalEventAssociatedEid.BirthId,
					Selected = originalRemovalEventAssociatedEid.Selected,
					NaitOnlyType = NaitOnlyType.Removal
				});
			}

			copyRemovalEvent.DataRaw = originalRemovalEvent.DataRaw;

			//Updates json datastring with all new data.
			copyRemovalEvent.UpdateData();

			return copyRemovalEvent;
		}
	}

	/// <summary>
	/// Data-contract payload; only members marked DataMember are serialized, so a new field needs
	/// that attribute.
	/// </summary>
	[DataContract]
	public class NaitOnlyRemovalData
	{
		[DataMember] public RemovalType RemovalType { get; set; }

		/*Origin*/
		[DataMember] public string NaitLocationName { get; set; }
		[DataMember] public int? NaitLocationNumber { get; set; }

		/*Destination*/
		[DataMember] public string NaitDestinationLocationName { get; set; }
		[DataMember] public int? NaitDestinationLocationNumber { get; set; }

		/*Died*/
		[DataMember] public MindaEnum DisposalMethod { get; set; }
		[DataMember] public MindaEnum DiedType { get; set; }
	}
}
