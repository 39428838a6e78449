/*
 * SQLite-mapped note attached to an animal, keyed by a Guid and indexed on group BP number and
 * animal key so notes can be found per group or per animal. A parameterless constructor is
 * present, which sqlite-net needs to build rows it reads. A copy constructor duplicates an
 * existing note.
 */
using System;
using AutoMapper;
using Newtonsoft.Json;
using SQLite;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    public class AnimalNote
    {
		public AnimalNote()
		{
			
		}

        [PrimaryKey]
		public Guid Id { get; set; }
        [Indexed]
		public string AnimalGroupBpNumber { get; set; }
        [Indexed]
		public int AnimalKey { get; set; }
        /// <summary>
        /// No foreign-key attribute is declared, so nothing here ties CategoryId to an
        /// AnimalNoteCategory row.
        /// </summary>
        public int CategoryId { get; set; }
		public string Note { get; set; }
        public string CreatedByUserId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string LastModifiedByUserId { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public DateTime? UploadedDate { get; set; }
		public AnimalNoteStatus Status { get; set; }
		public bool Deleted { get; set; }
		public bool IsUnread { get; set; }

		/// <summary>
		/// Copies all thirteen properties one by one, so a new property must be added here too or
		/// copies carry its default value.
		/// </summary>
		public AnimalNote(AnimalNote note)
		{
			Id = note.Id;
			AnimalGroupBpNumber = note.AnimalGroupBpNumber;
			AnimalKey = note.AnimalKey;
			CategoryId = note.CategoryId;
			Note = note.Note;
			CreatedByUserId = note.CreatedByUserId;
			CreatedDate = note.CreatedDate;
			LastModifiedByUserId = note.LastModifiedByUserId;
			LastModifiedDate = note.LastModifiedDate;
			Status = note.Status;
			UploadedDate = note.UploadedDate;
			Deleted = note.Deleted;
			IsUnread = note.IsUnread;
		}
    }
}
