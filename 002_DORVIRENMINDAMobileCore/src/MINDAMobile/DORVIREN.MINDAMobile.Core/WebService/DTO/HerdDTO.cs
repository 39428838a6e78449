/*
 * Describes a herd for the web service: its name, group BP number, customer name and a list of
 * Permissions values for access.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HerdDTO
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string AnimalGroupBPNumber { get; set; }

        [DataMember]
        public string CustomerName { get; set; }

        [DataMember]
        public List<Permissions> Accesses { get; set; }
    }
}
