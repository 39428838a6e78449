/*
 * Data contracts for a single holding pen event. HoldingPenEventDTO carries the event's identity,
 * dates, version, validation status and messages, approval and lock flags, and an untyped event
 * payload. It also holds who submitted and last edited the event as SourceLookupDTO values, and
 * the management numbers the animal held as HistoricalManagementNumbersDTO entries. The two helper
 * classes only hold values and are filled through their constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DORVIREN.MINDAMobile.Core.WebService.DTO
{
    [DataContract]
    public class HoldingPenEventDTO
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string EventType { get; set; }
        [DataMember] public DateTimeOffset Date { get; set; }
        [DataMember] public DateTimeOffset RecordedTime { get; set; }
        [DataMember] public int Version { get; set; }
        [DataMember] public string FinalValidationStatus { get; set; }
        [DataMember] public int Status { get; set; }
        [DataMember] public string StatusDescription { get; set; }
        [DataMember] public bool AutoApprovable { get; set; }
        [DataMember] public string AnimalGroupBpNumber { get; set; }
        /// <summary>
        /// Nullable, so an event may carry no animal key, for example one tied only to the animal
        /// group number.
        /// </summary>
        [DataMember] public int? AnimalKey { get; set; }
        [DataMember] public SourceLookupDTO Source { get; set; }
        [DataMember] public SourceLookupDTO LastEdited { get; set; }
        /// <summary>
        /// Typed as object, so no shape is enforced here and readers must inspect or convert the
        /// payload themselves.
        /// </summary>
        [DataMember] public object EventData { get; set; }
        [DataMember] public bool HerdLocked { get; set; }
        [DataMember] public List<string> Warnings { get; set; }
        [DataMember] public List<string> Errors { get; set; }
        [DataMember] public List<HistoricalManagementNumbersDTO> HistoricalManagementNumbers { get; set; }
    }

    [DataContract]
    public class SourceLookupDTO
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string Submitter { get; set; }

        /// <summary>
        /// Both values are set only here, and the class declares no parameterless constructor, so
        /// code that creates it must supply an id and a submitter.
        /// </summary>
        public SourceLookupDTO(string id, string submitter)
        {
            Id = id;
            Submitter = submitter;
        }
    }

    [DataContract]
    public class HistoricalManagementNumbersDTO
    {
        /// <summary>
        /// This value is text, unlike the integer value in HistoricManagementNumberDTO, so moving
        /// between the two needs parsing or formatting.
        /// </summary>
        [DataMember] public string Value { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
        [DataMember] public DateTime? EndTime { get; set; }

        /// <summary>
        /// Lets the type be created empty, for example by a deserializer, with its properties
        /// filled afterwards.
        /// </summary>
        public HistoricalManagementNumbersDTO() {}

        public HistoricalManagementNumbersDTO(string value, DateTime startTime, DateTime? endTime)
        {
            Value = value;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
