/*
 * Backs the treatment-details step of a health event. It loads the dose count, amount and unit,
 * the frequency, the first-dose date, the doses already given and the milk and meat withholding
 * periods, either from the batch event or from a chosen recent treatment. It exposes them as text
 * properties with range checks, and CanNext gates progress on those checks. AdministerGivableDoses
 * builds the event's treatment with planned dose times, or keeps an existing one, and marks up to
 * DosesGivenAmount givable doses as administered. UpdateEvent then copies the fields and that
 * treatment onto every event in the batch. During unsent or holding-pen edits, the events captured
 * at load decide whether the treatment must be rebuilt.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Utilities.HoldingPenDataTranslator;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HealthTreatmentDetailsViewModel : AnimalEventStepBaseViewModel<HealthEvent>
	{
		/// <summary>
		/// Event as it stood before this edit, converted from the session's holding-pen event or
		/// taken from the unsent event. Its treatment replaces the rebuilt one when
		/// IsTreatmentMatching finds the schedules equal.
		/// </summary>
		protected HealthEvent _originalEvent;
		/// <summary>
		/// Copy of the batch event taken at load, before any user change, and compared field by
		/// field in IsTreatmentDirty. It stays null outside edit mode, which makes
		/// ShouldEditedTreatmentBeRecalculated return false.
		/// </summary>
		protected HealthEvent _uneditedEvent;
		/// <summary>
		/// Two-step flag for holding-pen edits: the first UpdateEvent call only sets it, and the
		/// second applies the data and clears it.
		/// </summary>
		public bool HasPlannedTreatmentsBeenReviewed;

		public virtual List<HealthEvent> Events
		{
			// Every health event in the current batch; UpdateEvent writes the same treatment data
			// onto each of them.
			get { return _session.CurrentEventBatch.GetEventsAsType<HealthEvent>(); }
		}

		/// <summary>
		/// Treatment description, used only in the DosageSummary text.
		/// </summary>
		private string _treatment;

		public string Title
		{
			get
			{
				return "Treatment details";
			}
		}

		public string DosesGivenEmptyState = "Select";
		public RecentTreatmentViewModel RecentTreatment { get; set; }

		public bool IsEdit
		{
			// True for both unsent and holding-pen edits; it switches on the keep-or-rebuild logic
			// in AdministerGivableDoses.
			get { return _session.IsEditingUnsent || IsEditingHoldingPen; }
		}

		public int? NumberOfDoses;
		public List<DosageUnits> Units = EnumUtil.ToList<DosageUnits>();
		private List<Interval> _intervals = EnumUtil.ToList<Interval>();

		private decimal? _doseAmount;
		public int? DosesGivenAmount;
		private int? _frequency;

		private int? _milkWithholdingPeriod;
		private int? _meatWithholdingPeriod;

        /// <summary>
        /// Local now truncated to the minute, so 14:37:52 becomes 14:37:00.
        /// </summary>
        private DateTime _nowWithoutSeconds
        {
            get
            {
                var now = DateTime.Now;
                return now.Date.AddHours(now.Hour).AddMinutes(now.Minute);
            }
        }

		public List<Interval> Intervals
		{
			// Pickers get every Interval except Custom.
			get { return _intervals.Where(x => x != Interval.Custom).ToList(); }
		}

        public HealthTreatmentDetailsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
		{
		}

		/// <summary>
		/// A selected recent treatment takes priority over the values stored on the event.
		/// </summary>
		public void ReloadData()
		{
			if (RecentTreatment != null)
			{
				LoadDataFromRecent();
			}
			else
			{
				LoadDataFromEvent();
			}
		}

		/// <summary>
		/// Missing values default to 1 dose, the TUBE unit and now without seconds. Doses given is
		/// the count of planned doses already marked administered.
		/// </summary>
		public void LoadDataFromEvent()
		{
			_treatment = _dataContext.TreatmentTypes.GetDescription(BatchEventWithData.Data.TreatmentCode);
			NumberOfDoses = BatchEventWithData.Data.NumberOfDoses ?? 1;
			_doseAmount = BatchEventWithData.Data.DoseAmount;
			DoseUnit = BatchEventWithData.Data.DoseUnitOfMeasure ?? DosageUnits.TUBE;
			_frequency = BatchEventWithData.Data.Frequency;
			FrequencyUnit = BatchEventWithData.Data.FrequencyInterval;
			FirstDoseDate = BatchEventWithData.Data.ScheduledFirstDoseDate ?? _nowWithoutSeconds;
			FirstDoseGiven = BatchEventWithData.Data.FirstDoseGiven;
			DosesGivenAmount = BatchEventWithData.GetAdministeredPlannedDoses().Count;
			// The stored boolean maps to an interval: true gives Day and false gives Hour.
			MilkWithholdingInterval = (BatchEventWithData.Data.MilkWithholdingInDays) ? Interval.Day : Interval.Hour;
			_milkWithholdingPeriod = BatchEventWithData.Data.MilkWithholdingPeriod;
			_meatWithholdingPeriod = BatchEventWithData.Data.MeatWithholdingPeriod;

			// Baselines are captured only in edit modes, so outside them _originalEvent and
			// _uneditedEvent stay null.
			if (IsEditingHoldingPen)
			{
				_originalEvent = EditHoldingPenEventHelper.
					ToAnimalEvent<HealthEvent>(_session.CurrentEditHoldingPenEvent, _session.HoldingPenReferenceData);
				_originalEvent.UpdateData();
				_uneditedEvent = HealthEvent.CopyFrom(BatchEventWithData, false, false);
			}
			else if (_session.IsEditingUnsent)
			{
				_originalEvent = (HealthEvent)_session.CurrentUnsentEvent;
				_uneditedEvent = HealthEvent.CopyFrom(BatchEventWithData, false, false);
			}
		}

		/// <summary>
		/// From a recent treatment, the first dose is always now and nothing is marked given.
		/// Frequency unit defaults to Day, and a missing milk-in-days flag counts as hours.
		/// </summary>
		public void LoadDataFromRecent()
		{
			_treatment = RecentTreatment.TreatmentDescription;
			NumberOfDoses = RecentTreatment.NumberOfDoses ?? 1;
			_doseAmount = RecentTreatment.DoseAmount;
			DoseUnit = RecentTreatment.DoseUnit ?? DosageUnits.TUBE;
			_frequency = RecentTreatment.Frequency;
			FrequencyUnit = RecentTreatment.FrequencyInterval ?? Interval.Day;
			FirstDoseDate = _nowWithoutSeconds;
			{
				FirstDoseGiven = null;
				DosesGivenAmount = null;
				MilkWithholdingInterval = (RecentTreatment.MilkWithholdingInDays ?? false) ? Interval.Day : Interval.Hour;
				_milkWithholdingPeriod = RecentTreatment.MilkWithholdingPeriod;
				_meatWithholdingPeriod = RecentTreatment.MeatWithholdingPeriod;
			}
		}

		public bool NumberOfDosesShouldHighlight
		{
			// Each highlight flag is true only when a recent treatment is selected and supplied
			// that particular value, so the view can mark prefilled fields.
			get { return RecentTreatment?.NumberOfDoses != null; }
		}

		public bool DoseAmountShouldHighlight
		{
			get { return RecentTreatment?.DoseAmount != null; }
		}

		public bool DoseUnitShouldHighlight
		{
			get { return RecentTreatment?.DoseUnit != null; }
		}

		public bool FrequencyShouldHighlight
		{
			get { return RecentTreatment?.Frequency != null; }
		}

		public bool FrequencyUnitShouldHighlight
		{
			get { return RecentTreatment?.FrequencyInterval != null; }
		}

		public bool MilkWithholdingIntervalShouldHighlight
		{
			get { return RecentTreatment?.MilkWithholdingInDays != null; }
		}

		public bool MilkWithholdingPeriodShouldHighlight
		{
			get { return RecentTreatment?.MilkWithholdingPeriod != null; }
		}

		public bool MeatWithholdingPeriodShouldHighlight
		{
			get { return RecentTreatment?.MeatWithholdingPeriod != null; }
		}

		#region Treatment

		public string NumberOfDosesDisplay
		{
			get { return NumberOfDoses.ToString(); }
		}

		public string DoseAmount
		{
			// A null amount shows as an empty string.
			get { return _doseAmount.ToString(); }
			set
			{
				// Unparsable text such as "" or "abc" clears the amount to null rather than
				// keeping the old value, which makes DosageAmountSatisifed false.
				if (!decimal.TryParse(value, out decimal tempDoseAmount))
				{
					_doseAmount = null;
				}
				else
				{
					_doseAmount = tempDoseAmount;
				}
			}
		}

		public DosageUnits DoseUnit { get; set; }

		public string DosageSummary
		{
			get
			{
				if (NumberOfDoses != null && _doseAmount != null)
				{
					// Worked example: 3 doses of 2.5 tubes gives "Total: 7.5 tubes" plus the
					// treatment. A total of exactly 1 drops the plural "s".
					var value = Math.Round((decimal)NumberOfDoses * _doseAmount.Value, 2);
					return $"Total: {value} {DoseUnit.ToString().ToLower()}{(value == 1 ? string.Empty : "s")} {_treatment}";
				}
				return $"Total: ";
			}
		}

		public string DosesGivenAmountDisplay
		{
			// DosesGivenArray starts with an empty entry, so index DosesGivenAmount + 1 picks the
			// matching label. For 2 given, index 3 holds "2 doses". DosesGivenAmount must be
			// non-null.
			get { return DosesGivenArray()[DosesGivenAmount.Value + 1]; }
		}

		public bool IsFrequencyInHours
		{
			get { return FrequencyUnit == Interval.Hour; }
		}

		public DateTime MinimumFirstDoseDate
		{
			// Earliest first-dose date allowed: midnight 240 days before today.
			get { return DateTime.Today.AddDays(-240); }
		}

		public DateTime FirstDoseDate { get; set; }

		public string FirstDoseDateDisplay
		{
			// Shown in local time through the shared date formatter.
			get { return FirstDoseDate.ToLocalTime().GetDateTheWayEliLikesIt(true); }
		}

		public bool? FirstDoseGiven { get; set; }

		public Interval FrequencyUnit { get; set; }

		public string Frequency
		{
			get { return _frequency.ToString(); }
			set
			{
				if (!int.TryParse(value, out int tempFrequency))
				{
					_frequency = null;
				}
				else
				{
					_frequency = tempFrequency;
				}
			}
		}

		public bool CanGiveFirstDose()
		{
			// Compares dates only, so any time today counts as givable.
			return FirstDoseDate.Date <= DateTime.Today;
		}

		public bool IsMultipleDoses()
		{
			// Multiple means more than one dose at a positive frequency; a null count or frequency
			// means a single dose.
			if (NumberOfDoses != null && _frequency != null && NumberOfDoses > 1 && _frequency > 0)
			{
				return true;
			}
			return false;
		}

		public bool CanGiveMultipleDoses()
		{
			if (CanGiveFirstDose() && IsMultipleDoses())
			{
				// The second dose falls one frequency after the first. With hours, only its date
				// matters: a first dose at 22:00 yesterday every 6 hours gives 04:00 today, so the
				// result is true.
				if (IsFrequencyInHours && FirstDoseDate.AddHours((int) _frequency).Date <= DateTime.Today)
				{
					return true;
				}
				else if (FirstDoseDate.Date.AddDays((int) _frequency) <= DateTime.Today)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		public bool CanGiveAllDoses()
		{
			if (CanGiveFirstDose() && IsMultipleDoses())
			{
				// The last dose falls (NumberOfDoses - 1) × frequency after the first. For 3 doses
				// every 2 days starting 10 days ago, the last is 6 days ago, so the result is
				// true.
				if (IsFrequencyInHours && 
					FirstDoseDate.AddHours((int) (NumberOfDoses - 1) * (int) _frequency).Date 
					<= DateTime.Today)
				{
					return true;
				}
				else if (FirstDoseDate.Date.AddDays((int) (NumberOfDoses-1) * (int) _frequency) 
					<= DateTime.Today)
				{
					return true;
				}
				return false;
			}
			return false;
		}

		/// <summary>
		/// Takes one of three paths. A holding-pen edit that changes only the product, amount or
		/// unit keeps the existing planned doses and updates the dose. A new entry, or an edit
		/// needing recalculation, gets a fresh plan. Any other edit leaves Event's treatment as it
		/// is.
		/// </summary>
		public void AdministerGivableDoses()
		{
			var doseUnit = DoseUnit.ToString();
			if (IsEditingHoldingPen)
			{
				// Holding-pen data stores the unit as the enum's numeric value; elsewhere it
				// stores the enum name.
				doseUnit = ((int)DoseUnit).ToString();
			}
			if (HasOnlyHoldingPenDoseAmountOrProductChanged())
			{
				// Reuses the batch event's treatment object, so its planned doses and administered
				// state carry over.
				Event.Data.Treatment = BatchEventWithData.Data.Treatment;
				Event.Data.Treatment.ProductCode = Event.Data.TreatmentCode;
				// A missing Dose is created, or set to null when the amount was cleared; an
				// existing Dose is changed in place.
				if (Event.Data.Treatment.Dose == null || _doseAmount == null)
				{
					Event.Data.Treatment.Dose = _doseAmount == null ? null : new DoseTypeDTO
					{
						AmountPerDose = _doseAmount.Value,
						DoseUnitOfMeasure = doseUnit
					};
				}
				else
				{
					Event.Data.Treatment.Dose.AmountPerDose = _doseAmount.Value;
					Event.Data.Treatment.Dose.DoseUnitOfMeasure = doseUnit;
				}
				Event.UpdateData();
			}
			else if (!IsEdit || ShouldEditedTreatmentBeRecalculated())
			{
				// Without a treatment code nothing is built, and Event's treatment stays as it
				// was.
				if (!String.IsNullOrEmpty(Event.Data.TreatmentCode))
				{
					var treat = new EnrolledTreatmentDTO()
					{
						ProductCode = Event.Data.TreatmentCode,
						Dose = _doseAmount == null ? null : new DoseTypeDTO
						{
							AmountPerDose = _doseAmount.Value,
							DoseUnitOfMeasure = doseUnit
						}
					};
					treat.PlannedDoses = new List<HealthPlanEventPlannedDoseDTO>();
					// One planned dose per scheduled time, stored in UTC with a new id each.
					var plannedDoseDates = GetPlannedDoseTimes();

					foreach (var dose in plannedDoseDates)
					{
						treat.PlannedDoses.Add(new HealthPlanEventPlannedDoseDTO()
						{
							DateTime = dose.ToUniversalTime(),
							PlannedDoseId = Guid.NewGuid()
						});
					}

					// Doses are marked only when the first-dose question was answered and at least
					// one dose is recorded as given.
					if (FirstDoseGiven != null && DosesGivenAmount != null && DosesGivenAmount > 0)
					{
						var givableDoses = GetPlannedDosesThatAreAbleToBeGiven();
						var counter = 0;
						foreach (var givenDose in givableDoses)
						{
							// Match is by exact instant: both lists hold UTC times built from the
							// same first date and frequency. The counter stops once
							// DosesGivenAmount doses are marked, taken in the order the givable
							// times are returned.
							var dose = treat.PlannedDoses.Where(x => x.DateTime.Value == givenDose).FirstOrDefault();
							if (dose != null && counter < DosesGivenAmount)
							{
								// Holding-pen doses store both the administered and planned time
								// in local time. Other events keep the UTC planned time and record
								// the administered time in UTC.
								if (IsEditingHoldingPen)
								{
									dose.DateAdministered = givenDose.ToLocalTime();
									dose.DateTime = givenDose.ToLocalTime();
								}
								else
								{
									dose.DateAdministered = givenDose.ToUniversalTime();
								}
								dose.Source = "Mobile";
								counter++;
							}
						}
					}

					// When the original holding-pen treatment has the same schedule, it is kept
					// with its ids and administered state. Its dose unit is first rewritten into
					// the form this mode stores.
					if (IsTreatmentMatching(_originalEvent, treat))
					{
						if (_originalEvent.Data.Treatment.Dose != null && _originalEvent.Data.DoseUnitOfMeasure != null)
						{
							_originalEvent.Data.Treatment.Dose.DoseUnitOfMeasure = !IsEditingHoldingPen ? 
								_originalEvent.Data.DoseUnitOfMeasure.ToString() : 
								((int)_originalEvent.Data.DoseUnitOfMeasure).ToString();
						}
						Event.Data.Treatment = _originalEvent.Data.Treatment;
					}
					else
					{
						Event.Data.Treatment = treat;
					}
					Event.UpdateData();
				}
			}
		}

		/// <summary>
		/// True when the schedule needs no rebuild and the doses-given count is unchanged, yet the
		/// product code, amount or unit differs from the batch event. The unit counts as unchanged
		/// if it matches either the name or the numeric form.
		/// </summary>
		private bool HasOnlyHoldingPenDoseAmountOrProductChanged()
		{
			if (ShouldEditedTreatmentBeRecalculated() == false &&
				IsDosesGivenChanged(BatchEventWithData) == false &&
				BatchEventWithData != null && BatchEventWithData.Data.Treatment != null &&
				(BatchEventWithData.Data.Treatment.ProductCode != Event.Data.TreatmentCode ||
				BatchEventWithData.Data.Treatment.Dose?.AmountPerDose != _doseAmount.Value ||
				(BatchEventWithData.Data.Treatment.Dose?.DoseUnitOfMeasure != DoseUnit.ToString() &&
				BatchEventWithData.Data.Treatment.Dose?.DoseUnitOfMeasure != ((int)DoseUnit).ToString())))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// An event with no treatment or no planned doses reports no change, so a missing plan
		/// never counts as edited.
		/// </summary>
		private bool IsDosesGivenChanged(HealthEvent healthEvent)
		{
			if (healthEvent != null && 
				healthEvent.Data.Treatment != null &&
				healthEvent.Data.Treatment.PlannedDoses != null)
			{
				return healthEvent.GetAdministeredPlannedDoses().Count() != DosesGivenAmount;
			}
			return false;
		}

		/// <summary>
		/// In holding-pen mode, a rebuild follows only from schedule changes. For unsent edits, it
		/// is skipped only if the schedule, doses given, product, amount, unit name and both
		/// withholding texts all equal the batch event.
		/// </summary>
		private bool ShouldEditedTreatmentBeRecalculated()
		{
			if (IsEdit && _uneditedEvent != null)
			{
				if (IsEditingHoldingPen)
				{
					return IsTreatmentDirty();
				}
				else if (!IsTreatmentDirty() &&
					!IsDosesGivenChanged(BatchEventWithData) &&
					BatchEventWithData.Data.Treatment != null &&
					BatchEventWithData.Data.Treatment.ProductCode == Event.Data.TreatmentCode &&
					BatchEventWithData.Data.Treatment.Dose?.AmountPerDose == _doseAmount.Value &&
					BatchEventWithData.Data.Treatment.Dose?.DoseUnitOfMeasure == DoseUnit.ToString() &&
					BatchEventWithData.Data.MeatWithholdingDisplay == MeatWithholdingPeriod &&
					BatchEventWithData.Data.MilkWithholdingDisplay == MilkWithholdingPeriod)
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first-dose comparison is exact, so keeping the day but moving the time by a minute
		/// counts as dirty.
		/// </summary>
		private bool IsTreatmentDirty()
		{
			if (_uneditedEvent.Data.NumberOfDoses == NumberOfDoses &&
				_uneditedEvent.Data.FrequencyInterval == FrequencyUnit &&
				_uneditedEvent.Data.Frequency == _frequency &&
				_uneditedEvent.Data.ScheduledFirstDoseDate == FirstDoseDate &&
				_uneditedEvent.Data.FirstDoseGiven == FirstDoseGiven &&
				!IsDosesGivenChanged(_uneditedEvent))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only holding-pen edits with the same product can match. They also need the same number
		/// of planned doses, the same earliest planned time, the same count, frequency and unit,
		/// and the same number administered.
		/// </summary>
		private bool IsTreatmentMatching(HealthEvent original, EnrolledTreatmentDTO newTreatment)
		{
			if (IsEditingHoldingPen && original != null && original.Data.Treatment != null &&
				newTreatment != null &&
				newTreatment.ProductCode == original.Data.Treatment.ProductCode)
			{
				HealthRecordTranslator.GetPlannedDoseFrequencyAndInterval(original.Data.Treatment.PlannedDoses);
				HealthRecordTranslator.GetPlannedDoseFrequencyAndInterval(newTreatment.PlannedDoses);
				if (newTreatment.PlannedDoses.Count == original.Data.Treatment.PlannedDoses.Count &&
					newTreatment.PlannedDoses.OrderBy(x => x.DateTime).First().DateTime == 
					original.Data.Treatment.PlannedDoses.OrderBy(x => x.DateTime).First().DateTime &&
					original.Data.NumberOfDoses == NumberOfDoses &&
					original.Data.FrequencyInterval == FrequencyUnit &&
					original.Data.Frequency == _frequency &&
					original.GetAdministeredPlannedDoses().Count() == DosesGivenAmount)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Holding-pen edits work out givable times from the current fields, since the edited plan
		/// is not stored yet. Other edits ask the event.
		/// </summary>
		private List<DateTime> GetPlannedDosesThatAreAbleToBeGiven()
        {
            if (IsEditingHoldingPen)
            {
                return GetUnsavedPlannedDosesThatAreAbleToBeGiven();
            }
			return Event.GetPlannedDosesThatAreAbleToBeGiven();
        }

		public List<DateTime> GetUnsavedPlannedDosesThatAreAbleToBeGiven()
		{
			// Nothing is givable until the first dose is confirmed; null or false yields an empty
			// list.
			if (FirstDoseGiven != null && FirstDoseGiven == true)
			{
				return GetPlannedDateTimesThatCanBeGiven();
			}
			return new List<DateTime>();
		}

		/// <summary>
		/// Rebuilds each dose time the way GetPlannedDoseTimes does and keeps those dated today or
		/// earlier, in UTC. For 4 doses every 12 hours from 08:00 yesterday, all four are kept,
		/// including 20:00 today. A null count gives an empty list.
		/// </summary>
		private List<DateTime> GetPlannedDateTimesThatCanBeGiven()
		{
			var plannedDoses = new List<DateTime>();
			for (var i = 0; i < NumberOfDoses; i++)
			{
				var date = FirstDoseDate;
				if (_frequency != null)
				{
					var time = FrequencyUnit == Interval.Hour ? 1 : 24;
					date = date.AddHours(i * (int)_frequency * time);
				}
				if (date.Date <= DateTime.Today)
				{
					plannedDoses.Add(date.ToUniversalTime());
				}
			}
			return plannedDoses;
		}

		public int GetNumberOfPlannedDosesThatAreAbleToBeGiven()
		{
			return GetPlannedDateTimesThatCanBeGiven().Count;
		}

		public bool IsDateValid()
		{
			// Hour schedules compare the full time against midnight 240 days ago; day schedules
			// compare dates only. Any other FrequencyUnit is never valid.
			return (FrequencyUnit == Interval.Hour && FirstDoseDate >= MinimumFirstDoseDate) ||
				(FrequencyUnit == Interval.Day && FirstDoseDate.Date >= MinimumFirstDoseDate.Date);
		}

		#endregion

		#region WithholdingStage

		public string MilkWithholdingPeriod
		{
			get { return _milkWithholdingPeriod.ToString(); }
			set
			{
				if (!int.TryParse(value, out int tempMilkWithholdingPeriod))
				{
					_milkWithholdingPeriod = null;
				}
				else
				{
					_milkWithholdingPeriod = tempMilkWithholdingPeriod;
				}
				// Zero or negative values are cleared, so "0" ends up null just like empty text.
				_milkWithholdingPeriod = _milkWithholdingPeriod > 0 ? _milkWithholdingPeriod : null;
			}
		}

		public string MeatWithholdingPeriod
		{
			get { return _meatWithholdingPeriod.ToString(); }
			set
			{
				if (!int.TryParse(value, out int tempMeatWithholdingPeriod))
				{
					_meatWithholdingPeriod = null;
				}
				else
				{
					_meatWithholdingPeriod = tempMeatWithholdingPeriod;
				}
				_meatWithholdingPeriod = _meatWithholdingPeriod > 0 ? _meatWithholdingPeriod : null;
			}
		}

		public bool MilkWithholdingInDays
		{
			get { return MilkWithholdingInterval == Interval.Day; }
		}

		public Interval MilkWithholdingInterval { get; set; }

		public string MilkWithholdingIntervalDisplay
		{
			get { return EnumUtil.Description(MilkWithholdingInterval); }
		}

		#endregion

		/// <summary>
		/// If the count or frequency is null, the only entry is the first-dose time. For 3 doses
		/// every 2 days from day 1 at 09:00, the times are days 1, 3 and 5 at 09:00, in local time,
		/// unlike the UTC givable list.
		/// </summary>
		private List<DateTime> GetPlannedDoseTimes()
		{
			var doses = new List<DateTime>();

			if (NumberOfDoses != null && _frequency != null)
			{
				for (var i = 0; i < NumberOfDoses; i++)
				{
					var time = IsFrequencyInHours ? 1 : 24;
					doses.Add(FirstDoseDate.AddHours(i * (int) _frequency*time));
				}
			}
			else
			{
				doses.Add(FirstDoseDate);
			}
			return doses;
		}

		/// <summary>
		/// Return to vat is the last planned dose plus the milk period, with days counted as 24
		/// hours. A last dose on day 5 at 09:00 with 3 days gives day 8 at 09:00. A null period
		/// gives null.
		/// </summary>
		private DateTime? CalculateReturnToVatDate(int? milkWithholdingPeriod, bool milkWithholdingInDays)
		{
			var lastDoseTime = GetPlannedDoseTimes().LastOrDefault();
			if (milkWithholdingPeriod == null)
			{
				return null;
			}

			var interval = milkWithholdingInDays ? 24 : 1;
			if (lastDoseTime == null)
			{
				return null;
			}
			return (lastDoseTime.AddHours((milkWithholdingPeriod.Value*interval)));
		}

		public string ReturnToVatSummary
		{
			get 
			{
				var returnToVatDate = CalculateReturnToVatDate(_milkWithholdingPeriod, MilkWithholdingInDays);
				if (returnToVatDate == null)
				{
					// A single space rather than an empty string when no milk period is set.
					return " ";
				}
				return $"Return to vat: {returnToVatDate.Value.GetDateTheWayEliLikesIt()} {returnToVatDate.Value.ToString("h:mm tt")}";
			} 
		}

		public string[] DosesGivenArray()
		{
			try
			{
				// Entries are "" and then "0 doses" up to "N doses", where N is the number of
				// givable doses. With 2 givable: "", "0 doses", "1 dose", "2 doses".
				return new[] { String.Empty }.Concat(Enumerable.Range(0, GetNumberOfPlannedDosesThatAreAbleToBeGiven() + 1)
					.Select(x => $"{x} {GetDosesText(x)}")
					.ToArray())
					.ToArray();
			}
			catch(Exception ex)
			{
				// Any failure is logged and a single empty entry is returned instead.
				LogHelper.Error(nameof(HealthTreatmentDetailsViewModel), $"Error creating doses given array: {ex.Message}");
				return new[] { "" };
			}
		}

		private static string GetDosesText(int x)
		{
			return x == 1 ? "dose" : "doses";
		}

		#region ToggleNext
		public bool DosageAmountSatisifed
		{
			// Amount must be above 0 and at most 9999.99.
			get { return ValidInRange(_doseAmount, 0m, 9999.99m, false); }
		}

		public bool NumberDosesSatisfied
		{
			// Between 1 and 20 doses inclusive.
			get { return ValidInRange(NumberOfDoses, 0, 20, false, true); }
		}

		public bool ScheduleValid
		{
			// Frequency from 1 to 999 inclusive.
			get { return ValidInRange(_frequency, 0, 999, false, true); }
		}

		public bool MilkWithholdingValid
		{
			get 
			{
				if (_milkWithholdingPeriod != null)
				{
					// Allows 0 to 416 days or 0 to 9999 hours. An unset period always passes, and
					// the setter already turns 0 into null.
					return ValidInRange(_milkWithholdingPeriod, 0, MilkWithholdingInDays ? 416 : 9999, true);
				}
				return true;
			}
		}

		public bool MeatWithholdingValid
		{
			// When set, the meat period may be 0 to 999.
			get { return _meatWithholdingPeriod == null || ValidInRange(_meatWithholdingPeriod, 0, 999, true); }
		}

		public bool CanNext
		{
			// A single dose skips the frequency check, so a blank frequency is accepted.
			get { return NumberDosesSatisfied && DosageAmountSatisifed &&
					(NumberOfDoses == 1 || ScheduleValid) &&
					MilkWithholdingValid && MeatWithholdingValid; }
		}

		public string DosageAmountValidationResult
		{
			get
			{
				if (!DosageAmountSatisifed)
				{
					return "Amount must be more than zero and less than 10,000";
				}
				return null;
			}
		}

		public string ScheduleValidationResult
		{
			get
			{
				if (NumberOfDoses != 1 && !ScheduleValid)
				{
					return "Frequency must be more than zero and less than 1,000";
				}
				return null;
			}
		}

		/// <summary>
		/// Null always fails. By default min is excluded and max included, so (0, 0, 20) is false
		/// and (20, 0, 20) is true.
		/// </summary>
		private static bool ValidInRange(int? value, int min, int max, bool minInclusive = false, bool maxInclusive = true)
		{
			if (value == null)
			{
				return false;
			}
			bool min_satisfied = minInclusive ? value.Value >= min : value.Value > min;
			bool max_satisfied = maxInclusive ? value.Value <= max : value.Value < max;
			return min_satisfied && max_satisfied;
		}

		private static bool ValidInRange(decimal? value, decimal min, decimal max, bool minInclusive = false, bool maxInclusive = true)
		{
			if (value == null)
			{
				return false;
			}
			bool min_satisfied = minInclusive ? value.Value >= min : value.Value > min;
			bool max_satisfied = maxInclusive ? value.Value <= max : value.Value < max;
			return min_satisfied && max_satisfied;
		}
		#endregion

		/// <summary>
		/// Outside holding-pen edits, data is applied at once. In holding-pen edits, the first call
		/// only records the review and the second applies it. Clearing RecentTreatment makes a
		/// later ReloadData read from the event.
		/// </summary>
		public virtual void UpdateEvent()
		{
			if (!IsEditingHoldingPen || 
					(IsEditingHoldingPen && HasPlannedTreatmentsBeenReviewed == true))
			{
				UpdateDataForEvent(Event);
				Events.ForEach(UpdateDataForEvent);
				RecentTreatment = null;
				HasPlannedTreatmentsBeenReviewed = false;
			}
			else
			{
				HasPlannedTreatmentsBeenReviewed = true;
			}
		}

		protected virtual void UpdateDataForEvent(HealthEvent healthEvent)
		{
			healthEvent.Data.NumberOfDoses = NumberOfDoses;
			healthEvent.Data.DoseAmount = _doseAmount;
			healthEvent.Data.DoseUnitOfMeasure = DoseUnit;
			healthEvent.Data.FrequencyInterval = FrequencyUnit;
			healthEvent.Data.Frequency = _frequency;
			healthEvent.Data.ScheduledFirstDoseDate = FirstDoseDate;
			healthEvent.Data.FirstDoseGiven = FirstDoseGiven;
			// The event date is reset when unset or later than the first dose: to the first dose's
			// day if that is not in the future, otherwise to today.
			if (healthEvent.EventDate == default(DateTime) ||
				healthEvent.EventDate > FirstDoseDate.ToUniversalTime())
			{
				healthEvent.EventDate = FirstDoseDate <= DateTime.Today ? FirstDoseDate.Date : DateTime.Today;
			}
			// Shares Event's treatment with each event, so AdministerGivableDoses must run first
			// for the batch to carry the new plan.
			healthEvent.Data.Treatment = Event.Data.Treatment;
			healthEvent.Data.MilkWithholdingPeriod = _milkWithholdingPeriod;
			healthEvent.Data.MeatWithholdingPeriod = _meatWithholdingPeriod;
			healthEvent.Data.MilkWithholdingInDays = MilkWithholdingInDays;
			// Holding-pen edits keep the stored separation flag; otherwise an event counts as
			// separated exactly when a milk withholding period is set.
			healthEvent.Data.IsSeparated = _session.CurrentEditHoldingPenEvent != null ?
				healthEvent.Data.IsSeparated : _milkWithholdingPeriod != null;
		}

		/// <summary>
		/// Dialog asking about the first dose, titled with its date in local time.
		/// </summary>
		public DialogContent GiveFirstDoseDialog
		{
			get
			{
				return new DialogContent()
				{
					Title = $"First dose: {FirstDoseDate.ToLocalTime().GetDateTheWayEliLikesIt()}",
					Message = "Have you given the first dose?",
					PositiveButtonText = "Yes",
					NegativeButtonText = "No"
				};
			}
		}

		public DialogContent GiveAllFirstDosesDialog
		{
			get
			{
				return new DialogContent()
				{
					Title = "Doses given",
					Message = "Have you given all doses?",
					PositiveButtonText = "Yes",
					NegativeButtonText = "No"
				};
			}
		}

		public DialogContent GiveSomeFirstDosesDialog
		{
			get
			{
				return new DialogContent()
				{
					Title = "Doses given",
					Message = "Have all earlier doses been given?",
					PositiveButtonText = "Yes",
					NegativeButtonText = "No"
				};
			}
		}
	}
}
