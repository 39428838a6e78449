/*
 * Holds the calving details that a CalvingEvent stores as JSON in DataRaw. Because the class is a
 * DataContract, Json.NET writes only the DataMember properties. Enum values are therefore kept in
 * their integer Id fields, and the typed enum, comment-code and birth ID properties are recomputed
 * from the stored values.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    [DataContract]
    public class CalvingEventData
    {
        [DataMember]
        public int? CalfSexId { get; set; }
        /// <summary>
        /// Maps the stored nullable int to the enum and back; setting null clears the Id, and the
        /// same pattern is used for fate, tag colour and assistance level.
        /// </summary>
        public Model.CalfSex? CalfSex { get => CalfSexId == null ? null : (Model.CalfSex?)CalfSexId; set => CalfSexId = (int?)value; }

        [DataMember]
        public int? CalfFateId { get; set; }
        public Model.CalfFate? CalfFate { get => CalfFateId == null ? null : (Model.CalfFate?)CalfFateId; set => CalfFateId = (int?)value; }

        [DataMember]
        public string BirthIdPrefix { get; set; }
        [DataMember]
        public int? BirthIdYear { get; set; }
        [DataMember]
        public int? BirthIdSequence { get; set; }

        [DataMember]
        [Obsolete("Superceded by TemporaryTagIdAlphanumeric to allow any chars")]
        public int? TemporaryTagId { get; set; }
        [DataMember]
        public string TemporaryTagIdAlphanumeric { get; set; }
        [DataMember]
        public int? TemporaryTagColourId { get; set; }
        public TemporaryTagColor? TemporaryTagColour { get => TemporaryTagColourId == null ? null : (TemporaryTagColor?)TemporaryTagColourId; set => TemporaryTagColourId = (int?)value; }
        [DataMember]
        public DateTime? TemporaryTagUploadedDate { get; set; }
        [DataMember]
        public bool TemporaryTagDownloaded { get; set; }

        [DataMember]
        public int? AssistanceLevelId { get; set; }
        public Model.AssistanceLevel? AssistanceLevel { get => AssistanceLevelId == null ? null : (Model.AssistanceLevel?)AssistanceLevelId; set => AssistanceLevelId = (int?)value; }

        [DataMember]
        public string Comments { get; set; }
        /// <summary>
        /// Comments holds enum names separated by commas, each parsed into a BirthingCode. Blank
        /// text gives an empty array, empty entries are skipped, and a name that is not a
        /// BirthingCode makes Enum.Parse throw. The setter writes the names back joined by commas.
        /// </summary>
        public Model.BirthingCode[] CommentCodes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Comments))
                {
                    return new Model.BirthingCode[0];
                }
                return Comments.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => (Model.BirthingCode)Enum.Parse(typeof(Model.BirthingCode), x)).ToArray();
            }
            set
            {
                Comments = string.Join(",", value.Select(x => x.ToString()));
            }
        }

        /// <summary>
        /// Built only when the prefix, year and sequence are all present; if any part is missing
        /// the result is null.
        /// </summary>
        public string BirthId
        {
            get
            {
                return (string.IsNullOrEmpty(BirthIdPrefix)
                    || BirthIdYear == null
                    || BirthIdSequence == null)
                    ? null
                    : DomainHelper.BirthId(BirthIdPrefix, BirthIdYear, BirthIdSequence);
            }
        }

        [DataMember]
        public MindaEnum ProductionType { get; set; }
        [DataMember]
        public int? NaitCurrentLocationNumber { get; set; }
        [DataMember]
        public string NaitCurrentLocationName { get; set; }
    }
}
