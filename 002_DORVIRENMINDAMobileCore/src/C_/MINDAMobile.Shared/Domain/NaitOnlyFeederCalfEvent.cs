/*
 * Defines the feeder-calf event and the fields it stores as JSON. CopyFrom makes a working copy
 * with the same Ids. CopyGhostEventFrom makes a new event with fresh Ids whose UnsentEditId points
 * back to the original. Both first flush the original's Data into DataRaw and copy that text, so
 * each copy parses its own Data object instead of sharing the original's.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class NaitOnlyFeederCalfEvent : NaitOnlyEventBase<NaitOnlyFeederCalfData>
    {
        public NaitOnlyFeederCalfEvent()
        {
        }

        /// <summary>
        /// The copy keeps the original's Id, so Equals treats the two as the same event. Each EID
        /// row is copied with its own Id and EventID unchanged.
        /// </summary>
        public static NaitOnlyFeederCalfEvent CopyFrom(NaitOnlyFeederCalfEvent originalFeederCalfEvent)
        {
            originalFeederCalfEvent.UpdateData();
            NaitOnlyFeederCalfEvent copiedEvent = new NaitOnlyFeederCalfEvent
            {
                Id = originalFeederCalfEvent.Id,
                CreatedDate = originalFeederCalfEvent.CreatedDate,
                EventDate = originalFeederCalfEvent.EventDate,
                EventType = originalFeederCalfEvent.EventType,
                AnimalGroupBPNumber = originalFeederCalfEvent.AnimalGroupBPNumber,
                Status = originalFeederCalfEvent.Status,
                UnsentEditId = originalFeederCalfEvent.UnsentEditId,
                LastModifiedTime = originalFeederCalfEvent.LastModifiedTime,
            };
            copiedEvent.AssociatedEids = new System.Collections.Generic.List<NaitOnlyAssociatedEid>();
            foreach (NaitOnlyAssociatedEid associatedEid in originalFeederCalfEvent.AssociatedEids)
            {
                copiedEvent.AssociatedEids.Add(new NaitOnlyAssociatedEid(associatedEid));
            }
            copiedEvent.DataRaw = originalFeederCalfEvent.DataRaw;
            copiedEvent.UpdateData();
            return copiedEvent;
        }

        /// <summary>
        /// The ghost gets a new Id and the caller's status. Each EID row gets a new Id and points
        /// at the ghost's Id, with its type set to FeederCalf. Status, SoftDeleted and UploadedTime
        /// on those rows are left at their defaults.
        /// </summary>
        public static NaitOnlyFeederCalfEvent CopyGhostEventFrom(NaitOnlyFeederCalfEvent originalFeederCalfEvent, EventStatus ghostStatus)
        {
            originalFeederCalfEvent.UpdateData();
            NaitOnlyFeederCalfEvent ghostEvent = new NaitOnlyFeederCalfEvent
            {
                Id = Guid.NewGuid(),
                CreatedDate = originalFeederCalfEvent.CreatedDate,
                EventDate = originalFeederCalfEvent.EventDate,
                EventType = originalFeederCalfEvent.EventType,
                AnimalGroupBPNumber = originalFeederCalfEvent.AnimalGroupBPNumber,
                Status = ghostStatus,
                UnsentEditId = originalFeederCalfEvent.Id,
                LastModifiedTime = originalFeederCalfEvent.LastModifiedTime
            };
            ghostEvent.AssociatedEids = new System.Collections.Generic.List<NaitOnlyAssociatedEid>();
            foreach (NaitOnlyAssociatedEid associatedEid in originalFeederCalfEvent.AssociatedEids)
            {
                var ghostAssociatedEid = new NaitOnlyAssociatedEid
                {
                    Id = Guid.NewGuid(),
                    EventID = ghostEvent.Id,
                    AnimalGroupBpNumber = ghostEvent.AnimalGroupBPNumber,
                    EID = associatedEid.EID,
                    BirthId = associatedEid.BirthId,
                    Selected = associatedEid.Selected,
                    NaitOnlyType = NaitOnlyType.FeederCalf
                };
                ghostEvent.AssociatedEids.Add(ghostAssociatedEid);
            }
            ghostEvent.DataRaw = originalFeederCalfEvent.DataRaw;
            ghostEvent.UpdateData();
            return ghostEvent;
        }


    }

    /// <summary>
    /// Only DataMember properties are serialised into the event's DataRaw.
    /// </summary>
    [DataContract]
    public class NaitOnlyFeederCalfData
    {
        [DataMember]
        public MindaEnum ProductionType { get; set; }

        [DataMember]
        public string NaitLocationName { get; set; }
        [DataMember]
        public int? NaitLocationNumber { get; set; }

        [DataMember]
        public DateTime? BirthDate { get; set; }

        [DataMember]
        public string NaitDestinationLocationName { get; set; }
        [DataMember]
        public int? NaitDestinationLocationNumber { get; set; }

        [DataMember]
        public DateTime? SaleDate { get; set; }
    }
}
