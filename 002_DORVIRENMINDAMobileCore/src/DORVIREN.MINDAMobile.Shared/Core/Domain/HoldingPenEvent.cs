/*
 * Stores a holding-pen event as a SQLite row, keyed by Id and indexed by herd and by animal.
 * Values SQLite cannot store directly are kept in flat columns. The [Ignore] properties build
 * Source and LastEdited from two string columns each, and convert Warnings, Errors and
 * HistoricalManagementNumbers to and from JSON text. The copy constructor copies every stored
 * column, so the [Ignore] views on a copy return the same values as on the original.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>An event held in MINDA's holding pen, waiting to be approved, edited or deleted.</summary>
    public class HoldingPenEvent
    {
        public HoldingPenEvent()
        {
        }

        /// <summary>
        /// Copies one column at a time; all the JSON and EventData values are strings, so the copy
        /// shares no list with the original. Any new stored column must be added here as well, or
        /// copies will lose it.
        /// </summary>
        public HoldingPenEvent(HoldingPenEvent original)
        {
            Id = original.Id;
            AnimalGroupBpNumber = original.AnimalGroupBpNumber;
            AnimalKey = original.AnimalKey;
            EventType = original.EventType;
            LandingPageType = original.LandingPageType;
            Date = original.Date;
            RecordedTime = original.RecordedTime;
            Version = original.Version;
            FinalValidationStatus = original.FinalValidationStatus;
            Status = original.Status;
            StatusDescription = original.StatusDescription;
            AutoApprovable = original.AutoApprovable;
            SourceId = original.SourceId;
            Submitter = original.Submitter;
            LastEditedId = original.LastEditedId;
            LastEditedSubmitter = original.LastEditedSubmitter;
            EventData = original.EventData;
            HerdLocked = original.HerdLocked;
            ActionAtTime = original.ActionAtTime;
            UploadStatus = original.UploadStatus;
            AnimalWasEdited = original.AnimalWasEdited;
            SerialisedWarnings = original.SerialisedWarnings;
            SerialisedErrors = original.SerialisedErrors;
            SerialisedHistoricalManagementNumbers = original.SerialisedHistoricalManagementNumbers;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public string AnimalGroupBpNumber { get; set; }

        [Indexed]
        public int? AnimalKey { get; set; }

        public HoldingPenEventType EventType { get; set; }

        public HoldingPenLandingPageType LandingPageType { get; set; }

        public DateTimeOffset Date { get; set; }

        public DateTimeOffset RecordedTime { get; set; }

        public int Version { get; set; }

        public string FinalValidationStatus { get; set; }

        public int Status { get; set; }

        public string StatusDescription { get; set; }

        public bool AutoApprovable { get; set; }

        public string SourceId { get; set; }

        public string Submitter { get; set; }

        public string LastEditedId { get; set; }

        public string LastEditedSubmitter { get; set; }

        /// <summary>The event's data as MINDA sent it (JSON).</summary>
        public string EventData { get; set; }

        public bool HerdLocked { get; set; }

        /// <summary>Set while an approve or delete of this event is on its way to MINDA.</summary>
        public DateTime? ActionAtTime { get; set; }

        public HoldingPenUploadStatus UploadStatus { get; set; }

        public bool AnimalWasEdited { get; set; }

        /// <summary>
        /// Defaults to "[]" so a new row reads back as an empty list rather than null.
        /// </summary>
        public string SerialisedWarnings { get; set; } = "[]";

        public string SerialisedErrors { get; set; } = "[]";

        public string SerialisedHistoricalManagementNumbers { get; set; }

        [Ignore]
        public SourceLookupDTO Source
        {
            // Null only when both columns are null; if one is set, the lookup is built with the
            // other half null.
            get => SourceId == null && Submitter == null ? null : new SourceLookupDTO(SourceId, Submitter);
            set
            {
                // Setting null clears both columns.
                SourceId = value?.Id;
                Submitter = value?.Submitter;
            }
        }

        [Ignore]
        public SourceLookupDTO LastEdited
        {
            // Built the same way as Source: a lookup is returned whenever either of the two
            // columns is set.
            get => LastEditedId == null && LastEditedSubmitter == null ? null : new SourceLookupDTO(LastEditedId, LastEditedSubmitter);
            set
            {
                LastEditedId = value?.Id;
                LastEditedSubmitter = value?.Submitter;
            }
        }

        [Ignore]
        public List<string> Warnings
        {
            // Each read deserializes afresh, so changes made to the returned list are not stored
            // until the list is assigned back.
            get => JsonConvert.DeserializeObject<List<string>>(SerialisedWarnings ?? "[]");
            // Null is stored as "[]", so Warnings never reads back as null; Errors follows the
            // same rule.
            set => SerialisedWarnings = JsonConvert.SerializeObject(value ?? new List<string>());
        }

        [Ignore]
        public List<string> Errors
        {
            get => JsonConvert.DeserializeObject<List<string>>(SerialisedErrors ?? "[]");
            set => SerialisedErrors = JsonConvert.SerializeObject(value ?? new List<string>());
        }

        [Ignore]
        public List<HistoricalManagementNumbersDTO> HistoricalManagementNumbers
        {
            // Unlike Warnings and Errors, null stays null here, so "no history" can be told apart
            // from an empty list.
            get => SerialisedHistoricalManagementNumbers == null ? null : JsonConvert.DeserializeObject<List<HistoricalManagementNumbersDTO>>(SerialisedHistoricalManagementNumbers);
            set => SerialisedHistoricalManagementNumbers = value == null ? null : JsonConvert.SerializeObject(value);
        }
    }
}
