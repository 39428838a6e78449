/*
 * Stores one EID linked to a NaitOnlyEvent through EventID. It has a display label and a copy
 * constructor that is used when an event is duplicated.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDASuite.Core.Domain;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class NaitOnlyAssociatedEid
    {
        public NaitOnlyAssociatedEid()
        {
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [ForeignKey(typeof(NaitOnlyEvent))]
        public Guid EventID { get; set; }

        public string AnimalGroupBpNumber { get; set; }

        public string EID { get; set; }

        public string BirthId { get; set; }

        public bool Selected { get; set; }

        public EventStatus Status { get; set; }

        public bool SoftDeleted { get; set; }

        public NaitOnlyType NaitOnlyType { get; set; }

        public DateTime UploadedTime { get; set; }

        [Ignore]
        public string LabelText
        {
            get
            {
                // Shows the EID alone when there is no birth ID, and otherwise as "EID (BirthId)".
                if (string.IsNullOrEmpty(BirthId))
                {
                    return EID;
                }

                return $"{EID} ({BirthId})";
            }
        }

        /// <summary>
        /// Copies every field, including Id and EventID, so the copy stands for the same row.
        /// </summary>
        public NaitOnlyAssociatedEid(NaitOnlyAssociatedEid original)
        {
            Id = original.Id;
            EventID = original.EventID;
            AnimalGroupBpNumber = original.AnimalGroupBpNumber;
            EID = original.EID;
            BirthId = original.BirthId;
            Selected = original.Selected;
            Status = original.Status;
            SoftDeleted = original.SoftDeleted;
            NaitOnlyType = original.NaitOnlyType;
            UploadedTime = original.UploadedTime;
        }

    }
}
