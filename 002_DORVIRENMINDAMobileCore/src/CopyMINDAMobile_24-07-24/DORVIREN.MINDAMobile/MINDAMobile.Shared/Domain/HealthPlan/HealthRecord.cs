/*
 * Holds one animal's diagnosis, treatment and withholding record as a SQLite row whose planned
 * doses are deleted along with it. Properties marked Ignore are computed on every read and not
 * stored; they build display strings from the stored fields, converting dates to local time before
 * formatting.
 */
using DORVIREN.MINDASuite.Core.Utilities;

using SQLite;

using SQLiteNetExtensions.Attributes;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DORVIREN.MINDAMobile.Core.Domain
{
	public class HealthRecord
	{
		[PrimaryKey]
		public Guid Id { get; set; }

		[Indexed]
		public string AnimalGroupBPNumber { get; set; }

		[ForeignKey(typeof(Model.Animal))]
		public int AnimalKey { get; set; }
		public string AnimalDisplay { get; set; }
		public DateTime CreatedDate { get; set; }

		[Indexed]
		public string DiagnosisCode { get; set; }
		public string DiagnosisDescription { get; set; }

		/// <summary>
		/// Falls back to the code only when the description is null or empty, so a whitespace
		/// description is still shown.
		/// </summary>
		[Ignore]
		public string DiagnosisDisplay => string.IsNullOrEmpty(DiagnosisDescription) ? DiagnosisCode : DiagnosisDescription;

		public string TreatmentCode { get; set; }
		public string TreatmentDescription { get; set; }

		[Ignore]
		public string TreatmentDisplay => string.IsNullOrEmpty(TreatmentDescription) ? TreatmentCode : TreatmentDescription;

		public int AppliedDoseCount { get; set; }
		public int PlannedDoseCount { get; set; }
		public DateTime? LastTreatmentDate { get; set; }
		public string LastTreatmentTimeOfDay { get; set; }
		public decimal? DoseAmount { get; set; }
		public string DoseUnitOfMeasure { get; set; }

		[OneToMany(CascadeOperations = CascadeOperation.CascadeDelete)]
		public List<PlannedDose> PlannedDoses { get; set; }

		public bool IsLFAffected { get; set; }
		public bool IsRFAffected { get; set; }
		public bool IsLRAffected { get; set; }
		public bool IsRRAffected { get; set; }
		public int? MilkWithholdingDuration { get; set; }
		public string MilkWithholdingUnitOfDuration { get; set; }
		public int? MeatWithholdingDays { get; set; }
		/// <summary>
		/// An explicit return date wins; otherwise, for example, 7 withholding days after a last
		/// treatment on the 1st give the 8th, and without either value the result is null.
		/// </summary>
		[Ignore]
		public DateTime? MeatWithholdingDate => MeatWithholdingReturnDate ?? ((MeatWithholdingDays.HasValue && LastTreatmentDate.HasValue) ? LastTreatmentDate.Value.AddDays(MeatWithholdingDays.Value) : (DateTime?)null);
		public DateTime? ReturnToVatDate { get; set; }
		public string ReturnToVatDateTimeOfDay { get; set; }
		public DateTime? SeparatedDate { get; set; }
		public bool IsCompleted { get; set; }
		public DateTime? CompletedDate { get; set; }
		public bool IsPendingApproval { get; set; }
		public bool HasPendingChanges { get; set; }
		public bool IsHealthPlan { get; set; }
		public bool IsDailySchedule { get; set; }

		/// <summary>
		/// Unaffected quarters yield blanks that are filtered out before joining, so LF and RR
		/// affected gives "LF, RR" and none gives an empty string.
		/// </summary>
		[Ignore]
		public string QuartersAffected => string.Join(", ", (new[] { IsLFAffected ? "LF" : string.Empty, IsRFAffected ? "RF" : string.Empty, IsLRAffected ? "LR" : string.Empty, IsRRAffected ? "RR" : string.Empty }).Where(s => !string.IsNullOrWhiteSpace(s)));

		/// <summary>
		/// Example: 2 applied of 3 planned and not completed gives "Dose 2 of 3 In progress"; once
		/// completed the suffix is dropped.
		/// </summary>
		[Ignore]
		public string HealthPlanProgress => $"Dose {AppliedDoseCount} of {PlannedDoseCount}{(!IsCompleted ? " In progress" : string.Empty)}";

		/// <summary>
		/// A null amount formats as empty text, leaving a leading space before the unit.
		/// </summary>
		[Ignore]
		public string DoseSummary => $"{DoseAmount} {DoseUnitOfMeasure}";

		[Ignore]
		public string ReturnToVatDisplay
		{
			get
			{
				if (!ReturnToVatDate.HasValue)
				{
					return string.Empty;
				}

				// The "tt" format yields the current culture's AM/PM designator, upper-cased
				// below.
				string timeOfDay = ReturnToVatDate.Value.ToLocalTime().ToString("tt");

				return $"{ReturnToVatDate.Value.ToLocalTime().GetDateTheWayEliLikesIt()} {timeOfDay.ToUpper()}";
			}
		}

		[Ignore]
		public string MilkWithholdingDisplay
		{
			get
			{
				if (!MilkWithholdingDuration.HasValue || string.IsNullOrEmpty(MilkWithholdingUnitOfDuration))
				{
					return string.Empty;
				}

				// Adds an s unless the duration is exactly 1: 3 with unit Day gives "Milk - 3
				// days".
				return $"Milk - {MilkWithholdingDuration.Value} {MilkWithholdingUnitOfDuration.ToLower()}{(MilkWithholdingDuration == 1 ? string.Empty : "s")}";
			}
		}

		[Ignore]
		public string MeatWithholdingDisplay
		{
			get
			{
				// The day count is shown only when days are set but neither a return date nor a
				// last treatment date is.
				if (MeatWithholdingDate.HasValue)
				{
					return $"Meat - {MeatWithholdingDate.Value.ToLocalTime().GetDateTheWayEliLikesIt()}";
				}
				else if (MeatWithholdingDays.HasValue)
				{
					return $"Meat - {MeatWithholdingDays.Value} day{(MeatWithholdingDays == 1 ? string.Empty : "s")}";
				}
				else
				{
					return string.Empty;
				}
			}
		}
		/// <summary>
		/// When set, overrides the date computed from the withholding days in MeatWithholdingDate.
		/// </summary>
		public DateTime? MeatWithholdingReturnDate { get; set; }
	}
}
