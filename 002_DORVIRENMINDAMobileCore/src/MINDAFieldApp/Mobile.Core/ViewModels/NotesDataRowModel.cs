/*
 * Row holding one note for display: its id, modified-date text, category label, and flags for
 * sent-to-server, deleted, herd record permission and unread; it has no behaviour of its own.
 */
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using System;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class NotesDataRowModel : DataRowModel
    {
        public Guid Id { get; set; }
        public string LastModifiedDate { get; set; }
        public string Note { get; set; }
        public string CategoryLabel { get; set; }
        public bool SentToServer { get; set; }
        public bool Deleted { get; set; }
        public bool HasHerdRecordPermission { get; set; }
        public bool IsUnread { get; set; }

        public NotesDataRowModel()
        {
        }
    }
}
