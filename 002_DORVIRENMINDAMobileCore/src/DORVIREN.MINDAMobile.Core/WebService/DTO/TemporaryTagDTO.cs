/*
 * Flattens a calving event into a data-contract object for the web service, copying its header
 * fields and the calf and temporary-tag details held in its Data. The parameterless constructor
 * leaves every property at its default for deserialisation, and the other constructor needs a
 * calving event with Data loaded.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class TemporaryTagDTO
    {
        public TemporaryTagDTO()
        {
        }

        public TemporaryTagDTO(CalvingEvent calvingEvent)
        {
            Id = calvingEvent.Id;
            AnimalGroupBpNumber = calvingEvent.AnimalGroupBPNumber;
            EventDate = calvingEvent.EventDate;
            CreatedDate = calvingEvent.CreatedDate;
            // Uses -1 as the animal key when the event has no associated animals, because the
            // property is a non-nullable int.
            AnimalKey = calvingEvent.AssociatedAnimals.FirstOrDefault()?.AnimalKey ?? -1;
            Notes = calvingEvent.Notes;
            // Nullable ids from Data stay null in the DTO when they were not recorded.
            CalfSexId = calvingEvent.Data.CalfSexId;
            CalfFateId = calvingEvent.Data.CalfFateId;
            BirthIdPrefix = calvingEvent.Data.BirthIdPrefix;
            BirthIdYear = calvingEvent.Data.BirthIdYear;
            BirthIdSequence = calvingEvent.Data.BirthIdSequence;
            TemporaryTagIdAlphanumeric = calvingEvent.Data.TemporaryTagIdAlphanumeric;
            TemporaryTagColourId = calvingEvent.Data.TemporaryTagColourId;
            AssistanceLevelId = calvingEvent.Data.AssistanceLevelId;
            Comments = calvingEvent.Data.Comments;
        }

        /// <summary>
        /// No Name is given on any member, so each is serialised under its own property name.
        /// </summary>
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string AnimalGroupBpNumber { get; set; }
        [DataMember]
        public DateTime EventDate { get; set; }
        [DataMember]
        public DateTime CreatedDate { get; set; }
        [DataMember]
        public int AnimalKey { get; set; }
        [DataMember]
        public string Notes { get; set; }
        [DataMember]
        public int? CalfSexId { get; set; }
        [DataMember]
        public int? CalfFateId { get; set; }
        [DataMember]
        public string BirthIdPrefix { get; set; }
        [DataMember]
        public int? BirthIdYear { get; set; }
        [DataMember]
        public int? BirthIdSequence { get; set; }
        [DataMember]
        public string TemporaryTagIdAlphanumeric { get; set; }
        [DataMember]
        public int? TemporaryTagColourId { get; set; }
        [DataMember]
        public int? AssistanceLevelId { get; set; }
        [DataMember]
        public string Comments { get; set; }
    }
}
