/*
 * Drives the batch step of a health event. It lists the health events in the session's current
 * batch, edits their affected quarters, removes events or the whole batch, and supplies dialog
 * text. All state lives in the shared session's current batch and current event.
 * SetOriginalTreatment snapshots the first event's treatment so that ReapplyMissingTreatments can
 * later give it to events that have none.
 */
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HealthBatchViewModel : AnimalEventStepBaseViewModel<HealthEvent>
	{
		EnrolledTreatmentDTO _originalTreatment;
		/// <summary>
		/// Sorts by status, treating EditingUnsent as ReadyForUpload, then puts the newest first.
		/// </summary>
		public List<HealthEventViewModel> RecentEvents => _session.CurrentEventBatch.GetEventsAsType<HealthEvent>().OrderBy(x=> x.Status == EventStatus.EditingUnsent ? EventStatus.ReadyForUpload : x.Status).ThenByDescending(x => x.CreatedDate).Select(x => MakeViewModelForEvent(x)).ToList();

		/// <summary>
		/// Each event needs at least one associated animal, because the display id is taken from
		/// the first.
		/// </summary>
		public static HealthEventViewModel MakeViewModelForEvent(HealthEvent x)
		{
			return new HealthEventViewModel
			{
				AnimalDisplay = x.AssociatedAnimals.First().AnimalDisplayID,
				IsLFAffected = x.Data.IsLFAffected,
				IsRFAffected = x.Data.IsRFAffected,
				IsLRAffected = x.Data.IsLRAffected,
				IsRRAffected = x.Data.IsRRAffected,
				EventId = x.Id,
				Status = x.Status
			};
		}

		public HealthBatchViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
		{
			_settings = settings;
		}

		public Herd CurrentHerd => _session.CurrentHerd;

		public DialogContent QuartersDialogContent => new DialogContent
		{
			Title = "Quarters",
			PositiveButtonText = "Done",
			NegativeButtonText = "Cancel"
		};

		public void ClearAssociatedAnimals()
		{
			_session.CurrentEvent.AssociatedAnimals = new List<AssociatedCow>();
		}

		public void RemoveHealthEvent(Guid eventId)
		{
			_session.CurrentEventBatch.RemoveEvent(eventId, IsEditingHoldingPen);
		}

		public void UpdateQuarters(Guid eventId, bool lf, bool rf, bool lr, bool rr, bool isEditingHoldingPen = false)
		{
			// While a holding-pen event is being edited, the session's current event is updated
			// too and UpdateData is called on it.
			if (isEditingHoldingPen)
			{
				var animalEvent = _session.CurrentEvent as HealthEvent;
				animalEvent.Data.IsLFAffected = lf;
				animalEvent.Data.IsRFAffected = rf;
				animalEvent.Data.IsLRAffected = lr;
				animalEvent.Data.IsRRAffected = rr;
				animalEvent.UpdateData();
			}

			// The event id must be in the batch. Otherwise Find returns null and the assignments
			// below throw.
			var h = _session.CurrentEventBatch.GetEventsAsType<HealthEvent>().Find(e => e.Id == eventId);
			h.Data.IsLFAffected = lf;
			h.Data.IsRFAffected = rf;
			h.Data.IsLRAffected = lr;
			h.Data.IsRRAffected = rr;
		}

		public string GetQuartersAnalyticsLabel(Guid eventId)
		{
			if (!_session.CurrentEventBatchExists)
			{
				return null;
			}
			var h = _session.CurrentEventBatch.GetEventsAsType<HealthEvent>().Find(e => e.Id == eventId);
			if (h == null)
			{
				return null;
			}
			// Counts the true quarter flags. For example, LF and RR set gives 2 and "Some set".
			var numQuarters = new List<bool> { h.Data.IsLFAffected, h.Data.IsRFAffected, h.Data.IsLRAffected, h.Data.IsRRAffected }.Count(x => x);
			switch (numQuarters)
			{
				case 0:
					return "None set";
				case 1:
				case 2:
				case 3:
					return "Some set";
				case 4:
					return "All set";
				default:
					return "Error";
			}
		}

		public override void AddEventToBatch()
		{
			base.AddEventToBatch();
			HealthEvent.CopyFrom(BatchEventWithData);
		}

		public void RemoveAll()
		{
			// Clears the events in memory first, then saves so the stored batch is empty too.
			_session.CurrentEventBatch.Events.Clear();
			_session.CurrentEventBatch.SaveBatch(IsEditingHoldingPen);
		}

		public void RemoveSavedEventBatch()
		{
			// Soft-deletes by the session batch's id before dropping the session reference, since
			// the id is read from that reference.
			_dataContext.EventBatches.SoftDelete(_session.CurrentEventBatch.Id);
			_session.CurrentEventBatch = null;
		}

		public DialogContent RemoveAnimalsDialog => new DialogContent
		{
			Title = "Remove all animals",
			Message = "Are you sure you want to remove all the animals?",
			PositiveButtonText = "Remove",
			NegativeButtonText = "Cancel",
			Destructive = true
		};

		// This should be done when the user has finished selecting animals and moves to the next step, to ensure no
		// animals are added after this is done, if they or the vet didn't realise this would happen.
		// Also, if this hadn't been done on the previous screen, it'd need to be done here anyway, in case they
		// Back Navigated, then went forwards and skipped selecting animals.
		public void SetOriginalTreatment()
		{
			// Only the first event's treatment is copied. The cast throws if that event is not a
			// HealthEvent, and an empty batch leaves the snapshot as it was.
			var healthEvent = (HealthEvent)_session.CurrentEventBatch.Events.FirstOrDefault();

			if (healthEvent != null && healthEvent.Data.Treatment != null)
			{
				_originalTreatment = new EnrolledTreatmentDTO()
				{
					ProductCode = healthEvent.Data.TreatmentCode,
					Dose = healthEvent.Data.DoseAmount == null ? null : new DoseTypeDTO
					{
						AmountPerDose = (decimal)healthEvent.Data.DoseAmount,
						DoseUnitOfMeasure = healthEvent.Data.DoseUnitOfMeasure.ToString()
					},
					PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>()
				};

				foreach (HealthPlanEventPlannedDoseDTO dose in healthEvent.Data.Treatment.PlannedDoses)
				{
					// Each copied dose gets a new id, and it keeps its source only if it was
					// administered.
					_originalTreatment.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO
					{
						DateTime = dose.DateTime,
						PlannedDoseId = Guid.NewGuid(),
						DateAdministered = dose.DateAdministered == null ? (DateTime?)null : dose.DateAdministered,
						Source = dose.DateAdministered == null? (string)null: dose.Source
					});
				}
			}
		}

		public void ReapplyMissingTreatments()
		{
			if (_originalTreatment != null)
			{
				// Every event without a treatment receives the same snapshot instance, so a change
				// to that object shows in all of them. Nothing happens if no snapshot was taken.
				foreach (HealthEvent healthEvent in _session.CurrentEventBatch.Events)
				{
					if (healthEvent.Data.Treatment == null)
					{
						healthEvent.Data.Treatment = _originalTreatment;
					}
				}
			}
		}
	}
}
