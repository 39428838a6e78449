/*
 * Base data contract for animal events sent to the web service. The two-argument constructor fills
 * the shared identity and date fields from a domain event and its cow. Subclasses then add their
 * own members.
 */
using System;
using System.Runtime.Serialization;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class AnimalEventDTO
    {
        [DataMember]
        public Guid EventId { get; set; }

        [DataMember]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public DateTime Date { get; set; }

        [DataMember]
        public int AnimalKey { get; set; }

        /// <summary>
        /// Not set by either constructor, so it stays null unless a caller assigns it.
        /// </summary>
        [DataMember]
        public int? Version { get; set; }

        public AnimalEventDTO(AnimalEvent animalEvent, AssociatedCow associatedCow)
        {
            this.EventId = associatedCow.Id;
            this.Date = animalEvent.EventDate.EnsureSqlDateIsNotTheWrongKind(); 
            this.AnimalKey = associatedCow.AnimalKey;
        }

        /// <summary>
        /// Leaves all members at their defaults, for serializers and for subclasses that fill
        /// values later.
        /// </summary>
        public AnimalEventDTO()
        {
        }
    }
}
