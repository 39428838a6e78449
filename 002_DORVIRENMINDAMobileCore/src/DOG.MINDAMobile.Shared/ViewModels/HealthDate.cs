/*
 * Moves the scheduled first dose of every health event in the session's batch, and of the current
 * event, to a new event date. Each event's planned doses are rebuilt and doses already given are
 * marked again. DateIsValid and FirstDoseDateBeforeEventDateDialog let a caller check the chosen
 * date against the first dose date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.WebService.DTO;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	// base class with common stuff
	public class HealthDateViewModel
	{
		/// <summary>
		/// Resolved from the container on each access.
		/// </summary>
		protected ApplicationSession _session => IoC.Get<ApplicationSession>();
		protected bool _isEditingHoldingPen => _session.CurrentEditHoldingPenEvent != null;
		protected virtual List<HealthEvent> Events => _session.CurrentEventBatch.GetEventsAsType<HealthEvent>();

		public DateTime GetNewFirstDoseDate(DateTime eventDate)
		{
			// Keeps the time of day of the first event's scheduled first dose, which must be set
			// or .Value throws. For example, 09:30 adds 9.5 hours to the UTC form of the event
			// date before it is converted back to local.
			var firstDoseTimeOfDay = Events.First().Data.ScheduledFirstDoseDate?.TimeOfDay;
			return eventDate.ToUniversalTime().AddHours(firstDoseTimeOfDay.Value.TotalHours).ToLocalTime();
		}
		public void MoveFirstDoseDateToEventDate(DateTime eventDate)
		{
			foreach (var e in Events)
			{
				UpdateEventFirstDoseDateAndPlannedDoses(eventDate, e);
			}

			if (_session.CurrentEvent is HealthEvent healthEvent)
			{
				UpdateEventFirstDoseDateAndPlannedDoses(eventDate, healthEvent);
				}
		}

		private void UpdateEventFirstDoseDateAndPlannedDoses(DateTime eventDate, HealthEvent healthEvent)
		{
			healthEvent.Data.ScheduledFirstDoseDate = GetNewFirstDoseDate(eventDate);
			// Already-given doses are counted before the treatment is cleared, so the rebuilt plan
			// can mark that many as given again.
			var numberOfOriginalPlannedDoses = healthEvent.Data.Treatment.PlannedDoses.Where(x => x.DateAdministered != null).Count();
			healthEvent.Data.Treatment = null;
			AdministerGivableDoses(healthEvent, numberOfOriginalPlannedDoses);
		}

		public void AdministerGivableDoses(HealthEvent healthEvent, int numberOfOriginalPlannedDoses)
		{
			// Without a treatment code the event keeps the null treatment set by the caller.
			if (!string.IsNullOrEmpty(healthEvent.Data.TreatmentCode))
			{
				var treatment = new EnrolledTreatmentDTO()
				{
					ProductCode = healthEvent.Data.TreatmentCode,
					Dose = healthEvent.Data.DoseAmount == null? null : new DoseTypeDTO
					{
						AmountPerDose = (decimal)healthEvent.Data.DoseAmount,
						DoseUnitOfMeasure = healthEvent.Data.DoseUnitOfMeasure.ToString()
					},
					PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>()
				};

				foreach (var d in healthEvent.GetPlannedDoseTimes())
				{
					treatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO()
					{
						DateTime = d.ToUniversalTime(),
						PlannedDoseId = Guid.NewGuid()
					});
				}

			if (healthEvent.Data.FirstDoseGiven.HasValue)
			{
				// Marks at most as many doses as were given before, matched by exact time. With 2
				// given before and 3 givable, only the first 2 matches are marked.
				if (healthEvent.Data.FirstDoseGiven.Value && numberOfOriginalPlannedDoses > 0)
				{
						var givenDoses = healthEvent.GetPlannedDosesThatAreAbleToBeGiven();
						var givenDosesCount = 0;
						foreach (var givenDose in givenDoses)
						{
							var plannedDose = treatment.PlannedDoses.Where(x => x.DateTime == givenDose).FirstOrDefault();
							if (plannedDose != null && givenDosesCount < numberOfOriginalPlannedDoses)
							{
										plannedDose.DateAdministered = givenDose.ToUniversalTime();
										plannedDose.Source = "Mobile";
										givenDosesCount++;
									}

								}
							}
						}

				healthEvent.Data.Treatment = treatment;
				healthEvent.UpdateData();
			}
		}
		public bool DateIsValid(DateTime date)
		{
			var firstDose = Events.First().Data.ScheduledFirstDoseDate ?? date;
			// True when the first dose is on or after the date. With no scheduled first dose, the
			// date is compared with itself and passes.
			return firstDose.CompareTo(date)>=0;
		}
		/// <summary>
		/// The caller fills the {0} in the message.
		/// </summary>
		public virtual DialogContent FirstDoseDateBeforeEventDateDialog => new DialogContent
		{
			Title = "Invalid dates",
			Message = "The diagnosis date cannot be after the first dose date. Do you want to change the first dose date to {0}?",
			PositiveButtonText = "Change first dose date",
			NegativeButtonText = "Cancel"
		};

	}
}
