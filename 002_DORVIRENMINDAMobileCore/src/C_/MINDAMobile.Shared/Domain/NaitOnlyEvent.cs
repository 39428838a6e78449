/*
 * Mirrors the animal event model for events that involve only EIDs. NaitOnlyEvent holds the shared
 * columns and its EID rows. NaitOnlyEventBase<T> keeps the type-specific fields as a T, parsed
 * lazily from DataRaw and serialised back by UpdateData. The backup methods keep a copy of DataRaw
 * so an edit can be compared with it or reverted. UpdateData has to run before the row is saved,
 * or edits made through Data are not stored.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using Newtonsoft.Json;
using SQLite;
using SQLiteNetExtensions.Attributes;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class NaitOnlyEvent
    {
        public NaitOnlyEvent()
        {
        }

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

        /// <summary>
        /// On a ghost copy this holds the Id of the event it was copied from; see
        /// CopyGhostEventFrom.
        /// </summary>
        public Guid? UnsentEditId { get; set; }

        [Indexed]
        public int EventTypeId { get; set; }
        [Ignore]
        public NaitOnlyType EventType { get => (NaitOnlyType)EventTypeId; set => EventTypeId = (int)value; }

        /// <summary>
        /// EID rows are removed together with the event through the cascade delete.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeDelete)]
        public List<NaitOnlyAssociatedEid> AssociatedEids { get; set; }

        public string DataRaw { get; set; }

        [Ignore]
        public bool IsClone { get; set; }

        [Indexed]
        public DateTime? LastModifiedTime { get; set; }

        /// <summary>
        /// Equality and the hash use only Id.
        /// </summary>
        public override bool Equals(object obj)
        {
            var naitOnlyEvent = obj as NaitOnlyEvent;
            return naitOnlyEvent != null && Id == naitOnlyEvent.Id;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public virtual void UpdateData() { }
    }

    public class NaitOnlyEventBase<T> : NaitOnlyEvent where T : class
    {
        private T _data;
        private string _previousData;

        #region Backup & Restore

        public bool HasSavedData => _previousData != null;

        #endregion

        /// <summary>
        /// First access parses DataRaw and falls back to a new T if parsing fails or returns null.
        /// The result is cached until RevertToSavedData replaces it.
        /// </summary>
        public T Data
        {
            get
            {
                // Cache newly created data.
                if (_data == null)
                {
                    try
                    {
                        // Try load data from raw.
                        _data = JsonConvert.DeserializeObject<T>(DataRaw);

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

        /// <summary>
        /// Writes nothing if Data has never been read.
        /// </summary>
        public override void UpdateData()
        {
            if (_data == null) { return; }
            DataRaw = JsonConvert.SerializeObject(_data);
        }

        #region Backup & Restore

        /// <summary>
        /// Flushes Data first so the saved copy includes edits still held only in Data.
        /// </summary>
        public void SavePreviousData()
        {
            UpdateData(); // Ensures the DataRaw is correct.
            _previousData = DataRaw; // Make a backup of the raw data.
        }

        public bool DoesDataMatchSaved()
        {
            UpdateData(); // Ensures the DataRaw is correct.
            return DataRaw == _previousData;
        }

        /// <summary>
        /// With no saved copy it logs an error and changes nothing. Otherwise it rebuilds Data from
        /// the saved copy and brings DataRaw back in line with it.
        /// </summary>
        public void RevertToSavedData()
        {
            if (_previousData == null)
            {
                var error = new System.Exception("Tried to revert to saved data, but there was none. EventType: " + EventType.Description());
                LogHelper.Error(nameof(NaitOnlyEvent), error);
                return;
            }

            // Reset to last save state.
            _data = JsonConvert.DeserializeObject<T>(_previousData);
            if (_data == null)
            {
                _data = Activator.CreateInstance<T>();
            }
            UpdateData(); // Ensures the DataRaw is correct.
        }

        public void ClearSavedData()
        {
            _previousData = null;
        }

        #endregion

    }
}
