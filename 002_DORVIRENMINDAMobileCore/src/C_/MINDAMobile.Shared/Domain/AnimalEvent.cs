/*
 * Defines the event records stored in SQLite, with helpers that format enum descriptions and sort
 * event statuses into groups. AnimalEvent holds the columns every event shares and compares by Id
 * only. AnimalEventBase<T> keeps a typed payload that it reads lazily from the JSON in DataRaw and
 * writes back through UpdateData, and it can snapshot, compare and revert that JSON. Edits made
 * through Data reach DataRaw only after UpdateData runs. AssociatedCow links one animal to an
 * event through EventID and keeps copies of the animal's identifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{

    public static class AnimalEventExtensions
    {

        /// <summary>
        /// Lower-cases the first character unless the first word is all capital letters, so
        /// "Pregnancy test" becomes "pregnancy test" while "BCS score" is returned unchanged.
        /// </summary>
        public static string DescriptionMiddleOfSentenceCase(this Enum input)
        {
            var description = input.Description();

            // Check if it starts with an acronym (uppercase letters only).
            var words = description.Split(' ');
            // The pattern also matches an empty first word, so an empty description, or one that
            // starts with a space, is returned as it is before Substring could be reached.
            if (words.Length > 0 && Regex.IsMatch(words[0], "^([A-Z]*)$", RegexOptions.Compiled))
            {
                // Keep first acronym.
                return description;
            }

            // Only reached when the first word holds a character other than A–Z, so the
            // description has at least one character here.
            return description.Substring(0, 1).ToLower() + description.Substring(1);
        }

        public static bool IsEditable(this EventStatus status)
        {
            return (status == EventStatus.EditingUnsent || status == EventStatus.ReadyForUpload);
        }

        public static bool IsUnsent(this EventStatus status)
        {
            // Unsent covers both editable states and also Uploading, so an event that is uploading
            // is unsent but not editable.
            return IsEditable(status) || status == EventStatus.Uploading;
        }
    }

    public class AnimalEvent
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [Indexed]
        public DateTime CreatedDate { get; set; }

        [Indexed]
        public DateTime EventDate { get; set; }

        public DateTime? UploadedDate { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        public EventStatus Status { get; set; }

        [Indexed]
        public int EventTypeId { get; set; }
        /// <summary>
        /// A typed view over EventTypeId; it is marked Ignore, so only the integer is stored.
        /// </summary>
        [Ignore]
        public EventType EventType { get => (EventType)EventTypeId; set => EventTypeId = (int)value; }

        // Do not set this.
        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete)]
        public List<AssociatedCow> AssociatedAnimals { get; set; }

        //only needs to be in CalvingEvent really though PreCalvingEvent and PostCalvingEvent inherit
        [MaxLength(500)]
        public string Notes { get; set; }

        /// <summary>
        /// Holds the JSON of the typed payload in AnimalEventBase; it is rewritten each time
        /// UpdateData runs there.
        /// </summary>
        public string DataRaw { get; set; }

        [Ignore]
        public bool IsClone { get; set; }

        [Indexed]
        public DateTime? LastModifiedTime { get; set; }

        public AnimalEvent()
        {

        }

        public virtual string GetAnimalWarnings(Animal animal)
        {
            return string.Empty;
        }

        /// <summary>
        /// Identity rests on Id alone, so two instances with the same Id are equal even when their
        /// other fields or subclasses differ; GetHashCode agrees with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var animalEvent = obj as AnimalEvent;
            return animalEvent != null && Id == animalEvent.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        /// <summary>
        /// Does nothing here; AnimalEventBase overrides it to serialize its payload into DataRaw.
        /// </summary>
        public virtual void UpdateData() { }
    }

    /// <summary>
    /// Shared logic for MPC &amp; MPPC.
    /// </summary>
    public class AnimalEventBase<T> : AnimalEvent where T : class
    {
        /// <summary>
        /// Cache of the deserialized payload; it stays null until Data is first read.
        /// </summary>
        private T _data;
        /// <summary>
        /// JSON snapshot used by the backup methods; null means no snapshot exists.
        /// </summary>
        private string _previousData;

        #region Backup & Restore

        public bool HasSavedData => _previousData != null;

        #endregion

        public T Data
        {
            // The first read deserializes DataRaw and caches the result. Later changes to DataRaw
            // are not picked up while the cache is set.
            get
            {
                // Cache newly created data.
                if (_data == null)
                {
                    // If DataRaw is invalid or deserializes to null, for example the text "null",
                    // the payload falls back to a new T built with its parameterless constructor.
                    try
                    {
                        // Try load data from raw.

                        _data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(DataRaw);

                        // Handle cases where JSON does not error or return an null object, but is still not what we need.
                        if (_data == null)
                        {
                            _data = Activator.CreateInstance<T>();
                        }
                    }
                    catch (System.Exception)
                    {
                        // Otherwise, just instantiate it.
                        _data = Activator.CreateInstance<T>();
                    }
                }
                return _data;
            }
        }

        public override void UpdateData()
        {
            // If Data was never read, nothing can have changed, so DataRaw is left as it is.
            if (_data == null) { return; }
            DataRaw = Newtonsoft.Json.JsonConvert.SerializeObject(_data);
        }

        #region Backup & Restore

        public void SavePreviousData()
        {
            // Serializing first means the snapshot includes edits made through Data that have not
            // been written to DataRaw yet.
            UpdateData(); // Ensures the DataRaw is correct.
            _previousData = DataRaw; // Make a backup of the raw data.
        }

        public bool DoesDataMatchSaved()
        {
            UpdateData(); // Ensures the DataRaw is correct.
            // Compares serialized JSON strings, so it returns false when no snapshot exists and
            // DataRaw is not null.
            return DataRaw == _previousData;
        }

        public void RevertToSavedData()
        {
            // With no snapshot, the error is logged and the current data is left as it is.
            if (_previousData == null)
            {
                var error = new System.Exception("Tried to revert to saved data, but there was none. EventType: " + EventType.Description());
                LogHelper.Error("AnimalEvent", error);
                return;
            }

            // Reset to last save state.
            _data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(_previousData);
            if (_data == null)
            {
                _data = Activator.CreateInstance<T>();
            }
            // Brings DataRaw back in line with the restored payload. The snapshot is kept, so
            // reverting can repeat until ClearSavedData runs.
            UpdateData(); // Ensures the DataRaw is correct.
        }

        public void ClearSavedData()
        {
            _previousData = null;
        }

        #endregion

    }

    public class AssociatedCow
    {
        public AssociatedCow()
        {
        }

        /// <summary>
        /// Copies every column, including Id and EventID, so the copy stands for the same row
        /// unless its Id is changed.
        /// </summary>
        public AssociatedCow(AssociatedCow original)
        {
            Id = original.Id;
            EventID = original.EventID;
            AnimalKey = original.AnimalKey;
            AnimalDisplayID = original.AnimalDisplayID;
            Scope = original.Scope;
            Warnings = original.Warnings;
            Status = original.Status;

            AnimalManagementNumber = original.AnimalManagementNumber;
            AnimalBirthId = original.AnimalBirthId;
            AnimalAhbId = original.AnimalAhbId;
            AnimalEid = original.AnimalEid;
        }

        /// <summary>
        /// Id and EventID keep their default values; the caller sets them when linking the cow to
        /// an event.
        /// </summary>
        public AssociatedCow(Animal animal)
        {
            AnimalKey = animal.AnimalKey;
            AnimalDisplayID = animal.PrimaryIdentifier;
            Scope = animal.PrimaryScope;

            AnimalManagementNumber = (animal.ManagementNumber)?.ToString();
            AnimalBirthId = animal.BirthId;
            AnimalAhbId = animal.AhbId;
            AnimalEid = animal.EId;
        }

        public AssociatedCow(AnimalWithIds animal)
        {
            AnimalKey = animal.AnimalKey;
            AnimalDisplayID = animal.PrimaryIdentifier ?? animal.SecondaryIdentifier;
            // Scope follows the first identifier present. With no PrimaryIdentifier and a BirthId,
            // Scope is BirthId, and the display value comes from SecondaryIdentifier. If every
            // identifier is null, Scope keeps its default.
            if (animal.PrimaryIdentifier != null)
            {
                Scope = LookupScope.Tag;
            }
            else if (animal.BirthId != null)
            {
                Scope = LookupScope.BirthId;
            }
            else if (animal.AhbId != null)
            {
                Scope = LookupScope.AhbId;
            }
            else if (animal.EId != null)
            {
                Scope = LookupScope.Eid;
            }

            // The management number is taken from PrimaryIdentifier here, not from a separate
            // field.
            AnimalManagementNumber = animal.PrimaryIdentifier?.ToString();
            AnimalBirthId = animal.BirthId;
            AnimalAhbId = animal.AhbId;
            AnimalEid = animal.EId;
        }

        [PrimaryKey]
        public Guid Id { get; set; }

        [ForeignKey(typeof(AnimalEvent))]
        public Guid EventID { get; set; }

        [ForeignKey(typeof(Animal))]
        public int AnimalKey { get; set; }

        public string AnimalDisplayID { get; set; }
        public LookupScope Scope { get; set; }

        // Warnings associated with animal (does not include event warnings).
        public string Warnings { get; set; }

        public EventStatus Status { get; set; }

        // These MUST be stored because if the user isn't able to edit an event, the cow will need to show its identifiers
        public string AnimalManagementNumber { get; set; }
        public string AnimalBirthId { get; set; }
        public string AnimalAhbId { get; set; }
        public string AnimalEid { get; set; }

        [Ignore]
        public string AnimalIdentifiers
        {
            get
            {
                // Example: management number "12", empty BirthId and AhbId "A7" give "12, A7".
                // When both values are empty, the result falls back to Eid, then to
                // AnimalDisplayID, then to an empty string.
                string AnimalBirthOrAHBId = string.IsNullOrEmpty(AnimalBirthId) ? AnimalAhbId : AnimalBirthId;
                var identifiersArray = (new[] { AnimalManagementNumber, AnimalBirthOrAHBId }).Where(x => !string.IsNullOrEmpty(x));
                return identifiersArray.Any()
                    ? string.Join(", ", identifiersArray)
                    : AnimalEid ?? AnimalDisplayID ?? string.Empty;
            }
        }
    }
}
