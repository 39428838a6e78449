/*
 * Builds a tag event for the web service from a domain tag event. It carries the tag as an integer
 * management number and whether an existing number is altered.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class TagEventDTO : AnimalEventDTO
    {
        [DataMember]
        public int ManagementNumber { get; set; }

        [DataMember]
        public bool AlterExistingManagementNumber { get; set; }

        public TagEventDTO(TagEvent animalEvent, AssociatedCow associatedCow, bool hasExistingTag) 
            : base(animalEvent, associatedCow)
        {
            // int.Parse throws FormatException on a non-numeric tag, and ArgumentNullException on
            // a null one.
            ManagementNumber = int.Parse(animalEvent.Data.Tag);
            AlterExistingManagementNumber = hasExistingTag;
        }

        public TagEventDTO() { }
    }
}
