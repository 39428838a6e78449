/*
 * Records that a planned dose was given on a chosen date. Initialise must run first, because it
 * loads the dose that every other member reads, and it sets the date to now by default. GiveDose
 * stamps the dose with that date and raises the applied count on its health record. It then
 * completes a give-dose event for the animal. AwaitingCompletetion, CompleteConfirmationDialog and
 * CompleteHealthPlan let the caller close the plan afterwards.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class EnterDoseDateViewModel : EnterEventDateViewModel
	{
		public override string Title => "Administered date";

		PlannedDose _plannedDose;

		public EnterDoseDateViewModel(DataContext dataContext) : base(dataContext)
		{
		}

		public void Initialise(Guid doseId)
		{
			base.Initialise();
			Date = DateTime.Now;
			_plannedDose = _dataContext.HealthRecords.GetDoseById(doseId);
		}

		/// <summary>
		/// True once every planned dose on the record has been applied, for example 3 of 3 after
		/// the last GiveDose.
		/// </summary>
		public bool AwaitingCompletetion => _plannedDose.HealthRecord.PlannedDoseCount == _plannedDose.HealthRecord.AppliedDoseCount;

		public void GiveDose()
		{
			// Analytics
			string analyticsLabel;
			// The checks run in order, so an overdue dose is always labelled Overdue. A dose
			// planned later than now is Future, and anything else is Due.
			if (_plannedDose.IsOverdue)
			{
				analyticsLabel = "Overdue";
			}
			else if (_plannedDose.PlannedTime > DateTime.Now)
			{
				analyticsLabel = "Future";
			}
			else
			{
				analyticsLabel = "Due";
			}
			TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Give dose", analyticsLabel);

			// Update data model
			_plannedDose.AdministeredTime = Date.ToUniversalTime();
			_plannedDose.HasPendingChanges = true;
			_dataContext.HealthRecords.UpdatePlannedDose(_plannedDose);

			// AwaitingCompletetion compares this count with the planned count.
			_plannedDose.HealthRecord.AppliedDoseCount += 1;
			_plannedDose.HealthRecord.HasPendingChanges = true;
			_dataContext.HealthRecords.Update(_plannedDose.HealthRecord);

			var giveDoseEvent = new GiveDoseEvent
			{
				Id = Guid.NewGuid(),
				EventType = EventType.GiveDose,
				AnimalGroupBPNumber = _plannedDose.AnimalGroupBPNumber,
				EventDate = Date.ToUniversalTime(),
				AssociatedAnimals = new List<AssociatedCow>()
			};
			giveDoseEvent.Data.HealthPlanId = _plannedDose.HealthRecordId;
			giveDoseEvent.Data.PlannedDoseId = _plannedDose.Id;
			// For dose 2 of a 3-dose plan this reads "Dose 2 of 3 given".
			giveDoseEvent.Data.DoseSummary = $"Dose {_plannedDose.DoseNumber} of {_plannedDose.HealthRecord.PlannedDoseCount} given";
			giveDoseEvent.UpdateData();

			_dataContext.AnimalEvents.CompleteEvent(giveDoseEvent);

			// The animal link comes from the health record and is tied to the event by its id. It
			// is added both to the event's list and to the store.
			var associatedCow = new AssociatedCow()
			{
				Id = Guid.NewGuid(),
				EventID = giveDoseEvent.Id,
				AnimalKey = _plannedDose.HealthRecord.AnimalKey,
				AnimalDisplayID = _plannedDose.HealthRecord.AnimalDisplay
			};

			giveDoseEvent.AssociatedAnimals.Add(associatedCow);
			_dataContext.AnimalEvents.AddAssociatedCow(associatedCow);
		}

		public void CompleteHealthPlan()
		{
			_dataContext.HealthRecords.CompleteHealthPlan(_plannedDose.HealthRecord);
		}

		public DialogContent CompleteConfirmationDialog => new DialogContent
		{
			Title = $"Complete Health Event",
			Message = "Would you like to record this plan as complete?",
			PositiveButtonText = "Yes",
			NegativeButtonText = "No",
		};
	}
}
