/*
 * Wraps a planned dose for a list of health actions, turning its times and counts into date,
 * summary and overdue text. HealthActionGroupModel collects the actions that share one date.
 */
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HealthActionModel
	{
		private PlannedDose _dose;

		/// <summary>
		/// Overdue doses are listed under today, and the rest under the local calendar date of
		/// their planned time.
		/// </summary>
		public DateTime EventDate => _dose.IsOverdue ? DateTime.Today : _dose.PlannedTime.ToLocalTime().Date;
		public string EventDateDisplay => EventDate.GetDateTheWayEliLikesIt();

		public HealthActionModel(PlannedDose dose)
		{
			_dose = dose;
		}

		public string AnimalDisplay => "Animal " + _dose.AnimalDisplay;
		public string TimeDisplay => _dose.PlannedTimeDisplay;
		public bool IsOverdue => _dose.IsOverdue;
		/// <summary>
		/// Given doses show "Awaiting completion". Otherwise the text is like "Dose 2 of 3 due",
		/// with "due" only when the planned date is today or earlier.
		/// </summary>
		public string ActionSummary => _dose.AdministeredTime.HasValue ? "Awaiting completion" : $"Dose {_dose.DoseNumber} of {_dose.PlannedDoseCount} {(_dose.PlannedTime.Date <= DateTime.Today ? "due" : string.Empty)}";
		public string OverdueSummary
		{
			get
			{
				// Only ungiven overdue doses get text. On the planned day it counts whole hours,
				// so 08:00 planned and 11:30 now gives "3 hours overdue". On later days it counts
				// calendar days.
				if (!_dose.AdministeredTime.HasValue && _dose.IsOverdue)
				{
					if (_dose.PlannedTime.Date == DateTime.Today)
					{
						var overdueHours = (DateTime.Now - _dose.PlannedTime).Hours;
						return $"{overdueHours} hour{(overdueHours == 1 ? string.Empty : "s")} overdue";
					}
					else
					{
						var overdueDays = (DateTime.Today - _dose.PlannedTime.Date).Days;
						return $"{overdueDays} day{(overdueDays == 1 ? string.Empty : "s")} overdue";
					}
				}
				return string.Empty;
			}
		}
		public string TreatmentDisplay => _dose.TreatmentDescription;
		public Guid HealthPlanId => _dose.HealthRecordId;
		public bool ShowHeader { get; set; }
	}

	public class HealthActionGroupModel
	{
		public DateTime EventDate { get; set; }
		public string EventDateDisplay => EventDate.GetDateTheWayEliLikesIt();

		public List<HealthActionModel> Actions { get; set; }

		public HealthActionGroupModel()
		{
			Actions = new List<HealthActionModel>();
		}
	}
}
