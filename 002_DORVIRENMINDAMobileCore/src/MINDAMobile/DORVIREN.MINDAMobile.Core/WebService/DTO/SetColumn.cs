/*
 * Describes one column of a set: its attribute, the comparison operator as a raw int, an optional
 * sort direction, and whether the visual refiner shows it.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    public class SetColumn
    {
        [DataMember]
        public int Id { get; set; }

        [DataMember]
        public int? ServiceBoundaryId { get; set; }

        [DataMember]
        public int? RuleId { get; set; }

        [DataMember]
        public Guid AttributeId { get; set; }

        [DataMember]
        public int Operator { get; set; }

        /// <summary>
        /// Nullable, so null is a third state apart from both sort directions.
        /// </summary>
        [DataMember]
        public bool? SortAscending { get; set; }

        [DataMember]
        public bool VisualRefinerVisible { get; set; }
    }
}
