/*
 * Builds the display and actions for one health plan and its planned doses, read from the data
 * context. Initialise stores the plan id and loads the record, so it must run before the display
 * properties or actions are used, because they all read the loaded record. Each dose is wrapped in
 * a PlannedDoseModel that shares the same record instance, so dose numbering and display can be
 * worked out from the whole plan. AddAnotherDose saves an add-dose event, its linked animal, the
 * flagged plan and a new dose that is already given, in that order. CompleteHealthPlan hands the
 * plan to the data context once the user confirms.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;
using DORVIREN.MINDASuite.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class HealthPlanDetailsViewModel
    {
        private DataContext _dataContext;

        private HealthRecord _healthPlan;
        private Guid _healthPlanId;

        public HealthPlanDetailsViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public void Initialise(Guid healthPlanId)
        {
            this._healthPlanId = healthPlanId;
            this.LoadPlannedDoses();
        }

        /// <summary>
        /// Rereads the record from the data context on every call, so a caller can refresh the dose
        /// list after AddAnotherDose or CompleteHealthPlan; it replaces both the cached record and
        /// PlannedDoses.
        /// </summary>
        public void LoadPlannedDoses()
        {
            _healthPlan = _dataContext.HealthRecords.Get(_healthPlanId);

            this.PlannedDoses = _healthPlan.PlannedDoses.Select(x =>
            {
                return new PlannedDoseModel(x, _healthPlan);
            }).ToList();
        }

        public List<PlannedDoseModel> PlannedDoses { get; set; }

        public PlannedDoseModel SelectedDose { get; set; }

        public string Title
        {
            get
            {
                return "Health plan";
            }
        }

        public string AnimalDisplay
        {
            get
            {
                return this._healthPlan.AnimalDisplay;
            }
        }
        public string DiagnosisDisplay
        {
            get
            {
                return this._healthPlan.DiagnosisDescription;
            }
        }


        public string TreatmentDisplay
        {
            get
            {
                return this._healthPlan.TreatmentDisplay;
            }
        }

        /// <summary>
        /// Only the exact text "LF, RF, LR, RR" becomes "All quarters"; the same four in another
        /// order, such as "RF, LF, LR, RR", is returned unchanged.
        /// </summary>
        public string QuartersDisplay
        {
            get
            {
                var val = this._healthPlan.QuartersAffected;

                if (string.IsNullOrEmpty(val))
                {
                    return "No quarters";
                }
                else if (val == "LF, RF, LR, RR")
                {
                    return "All quarters";
                }

                return val;
            }
        }

        public string RTVDisplay
        {
            get
            {
                return this._healthPlan.ReturnToVatDisplay;
            }
        }

        /// <summary>
        /// Adding is allowed only when every loaded dose has an administered time; All returns true
        /// for an empty list, so a plan with no doses also allows it.
        /// </summary>
        public bool CanAddDoses
        {
            get
            {
                return this.PlannedDoses.All(d => d.Given);
            }
        }

        public string DosageDisplay
        {
            get
            {
                DosageUnits units;
                // If the stored unit text parses as a DosageUnits member, that member's
                // description is shown after the amount; otherwise the raw stored text is shown.
                if (Enum.TryParse(_healthPlan.DoseUnitOfMeasure, out units))
                {
                    return $"{_healthPlan.DoseAmount} {units.Description()}";
                }
                return $"{_healthPlan.DoseAmount} {_healthPlan.DoseUnitOfMeasure}";
            }
        }

        public void CompleteHealthPlan()
        {
            _dataContext.HealthRecords.CompleteHealthPlan(_healthPlan);
        }

        public DialogContent CompleteConfirmationDialog
        {
            get
            {
                return new DialogContent
                {
                    Title = "Complete health event",
                    Message = "Are you sure want to complete this plan? Remaining doses will not be given.",
                    PositiveButtonText = "Complete",
                    NegativeButtonText = "Cancel"
                };
            }
        }
        /// <summary>
        /// Creates a dose that is recorded as given at once, rather than scheduled for later.
        /// </summary>
        public void AddAnotherDose()
        {
            TroubleshootingSupportService.Instance.RecordEvent(EventCategory.Health, "Add another dose");

            AddDoseEvent eventObject = new AddDoseEvent()
            {
                Id = System.Guid.NewGuid(),
                EventType = EventType.AddDose,
                AnimalGroupBPNumber = _healthPlan.AnimalGroupBPNumber,
                CreatedDate = DateTime.Now,
                EventDate = DateTime.Now,
                AssociatedAnimals = new List<AssociatedCow>()
            };


            //Data
            eventObject.Data.HealthPlanId = _healthPlan.Id;

            
            // The same timestamp is later copied onto the new PlannedDose, so the event and the
            // dose show the same administered time.
            eventObject.Data.AdministeredTime = DateTime.Now;


            // All Data fields are set before UpdateData and CompleteEvent run.
            eventObject.UpdateData();


            _dataContext.AnimalEvents.CompleteEvent(eventObject);

            //Associated
            AssociatedCow associatedCow = new AssociatedCow()
            {
                Id = System.Guid.NewGuid(),
                EventID = eventObject.Id,
                AnimalKey = this._healthPlan.AnimalKey,
                AnimalDisplayID = this._healthPlan.AnimalDisplay,
            };

            // The cow is linked after the event has been completed and is also stored on its own
            // through AddAssociatedCow.
            eventObject.AssociatedAnimals.Add(associatedCow);

            _dataContext.AnimalEvents.AddAssociatedCow(associatedCow);

            //Health plan
            this._healthPlan.HasPendingChanges = true;
            // HasPendingChanges is set before Update so that the stored plan carries the flag.
            _dataContext.HealthRecords.Update(this._healthPlan);

            //PlannedDose
            PlannedDose newDose = new PlannedDose()
            {
                Id = System.Guid.NewGuid(),
                AnimalGroupBPNumber = _healthPlan.AnimalGroupBPNumber,
                DoseNumber = _healthPlan.PlannedDoses.Count + 1,
                PlannedTime = DateTime.Now,
                AdministeredTime = eventObject.Data.AdministeredTime,
                HealthRecordId = this._healthPlan.Id,
                HasPendingChanges = true,
                AnimalDisplay = this._healthPlan.AnimalDisplay,
                TreatmentDescription = this._healthPlan.TreatmentDescription,
            };

            // The dose number counts on from the record's current list, so a plan with 3 doses
            // gets dose 4; the view model's PlannedDoses list is not rebuilt here, and
            // LoadPlannedDoses must be called to see the new dose.
            _dataContext.HealthRecords.AddPlannedDose(newDose);
        }

    }

    /// <summary>
    /// Wraps one planned dose with its parent record, so that it can show status and ordering that
    /// depend on the other doses in the plan.
    /// </summary>
    public class PlannedDoseModel
    {
        private PlannedDose _plannedDose;
        private HealthRecord _healthRecord;

        public PlannedDoseModel(PlannedDose plannedDose, HealthRecord healthRecord)
        {
            this._plannedDose = plannedDose;
            this._healthRecord = healthRecord;
        }


        public Guid PlannedDoseID
        {
            get
            {
                return _plannedDose.Id;
            }
        }

        /// <summary>
        /// A given dose shows its administered date and time; a pending dose shows its planned
        /// date, with the time left out when the record uses a daily schedule.
        /// </summary>
        public string DateDisplay
        {
            get
            {
                string formatted;

                if (_plannedDose.AdministeredTime.HasValue)
                {
                    formatted = _plannedDose.AdministeredTime.Value.ToLocalTime().GetDateTheWayEliLikesIt(includeTime: true);
                }
                else
                {
                    formatted = _plannedDose.PlannedTime.ToLocalTime().GetDateTheWayEliLikesIt(includeTime: !_healthRecord.IsDailySchedule);
                }


                //Make sure to start with a lowercase because it could be part of a sentence
                if (!char.IsLower(formatted[0]))
                {
                    char[] stringArray = formatted.ToCharArray();
                    stringArray[0] = char.ToLower(stringArray[0]);
                    formatted = new string(stringArray);
                }

                return formatted;
            }
        }
        public bool Given
        {
            get
            {
                return _plannedDose.AdministeredTime.HasValue;
            }
        }

        public string StatusDisplay
        {
            get
            {
                if (this.Given == false)
                {
                    return "Due";
                }

                return "Given";
            }
        }

        /// <summary>
        /// A dose is next due when it is not yet given and is either dose 1 or the dose right after
        /// a given one; for example dose 3 is next due when dose 2 is given and dose 3 is not.
        /// </summary>
        public bool IsNextDueDose
        {
            get
            {
                if (_plannedDose.AdministeredTime.HasValue)
                {
                    return false;
                }

                if (_plannedDose.DoseNumber == 1)
                {
                    return true;
                }

                // Single needs exactly one dose numbered one lower in the same record, and throws
                // if there is none or more than one.
                var previousDose = this._healthRecord.PlannedDoses.Single(x => x.DoseNumber == _plannedDose.DoseNumber - 1);
                if (previousDose.AdministeredTime.HasValue)
                {
                    return true;
                }

                return false;
            }
        }
    }
}
