using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace DORVIREN.MINDAMobile.Core.Domain
{
    /// <summary>A dose of a health plan, planned for a time and given (administered) or not yet.</summary>
    public class PlannedDose
    {
        [PrimaryKey]
        public Guid Id { get; set; }

        [ForeignKey(typeof(HealthRecord))]
        public Guid HealthRecordId { get; set; }

        /// <summary>
        /// Joined through HealthRecordId; SQLiteNetExtensions fills it only when children are
        /// loaded.
        /// </summary>
        [OneToOne]
        public HealthRecord HealthRecord { get; set; }

        [Indexed]
        public string AnimalGroupBPNumber { get; set; }

        [Indexed]
        public int AnimalKey { get; set; }

        public string AnimalDisplay { get; set; }

        public DateTime PlannedTime { get; set; }

        public DateTime? AdministeredTime { get; set; }

        public int DoseNumber { get; set; }

        public int PlannedDoseCount { get; set; }

        public string TreatmentDescription { get; set; }

        /// <summary>Given on the device and not yet confirmed by MINDA.</summary>
        public bool HasPendingChanges { get; set; }

        /// <summary>
        /// Ignore keeps these computed values out of the table.
        /// </summary>
        [Ignore]
        public bool IsOverdue => !AdministeredTime.HasValue && PlannedTime < DateTime.Now;

        [Ignore]
        public string PlannedTimeDisplay => PlannedTime.ToLocalTime().ToString("h:mm tt").ToLower();
    }
}
