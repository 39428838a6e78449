/*
 * Builds the outgoing pasture cover event from a domain PastureCover by copying farm, paddock,
 * cover and date one to one. The parameterless constructor lets serializers create an empty
 * instance and fill it.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DORVIREN.MINDAMobile.Core.Domain.Model;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class PastureCoverEventDTO
    {
        [DataMember(Name = "farmIdField")]
        public int FarmId { get; set; }

        [DataMember(Name = "paddockIdField")]
        public int PaddockId { get; set; }

        [DataMember(Name = "coverField")]
        public decimal? Cover { get; set; }


        /// <summary>
        /// Json.NET reads and writes this date in ISO 8601 form through IsoDateTimeConverter; the
        /// wire name still comes from DataMember.
        /// </summary>
        [DataMember(Name = "dateField")]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public System.DateTime Date { get; set; }


        public PastureCoverEventDTO() { }

        public PastureCoverEventDTO(PastureCover pastureCover)
        {            
            FarmId = pastureCover.FarmId;
            PaddockId = pastureCover.PaddockId;
            Cover = pastureCover.Cover;
            Date = pastureCover.Date;
        }
    }
}
