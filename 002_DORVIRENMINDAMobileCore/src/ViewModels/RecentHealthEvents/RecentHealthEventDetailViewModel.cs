/*
 * Builds the detail screen for the health event batch held in the application session, turning its
 * first health event into an ordered list of labelled summary rows. Initialise must run before
 * SummaryRows is read. It leaves the list empty when there is no batch or no health event.
 * Otherwise it adds rows whose presence depends on the event count, whether the event is
 * diagnosis-only and its number of doses. Each row's text comes from a display property that reads
 * the first event's data, so the rows describe that one event even when the batch covers several
 * animals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentHealthEventDetailViewModel
    {

        private DataContext _dataContext;
        /// <summary>
        /// Resolved from the container on every access, so each property reads the session's
        /// current batch at that moment rather than one captured at construction.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public RecentHealthEventDetailViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        /// <summary>
        /// Drops the time of day after converting to local time, before formatting.
        /// </summary>
        public string EventDateDisplay => FirstEvent.EventDate.ToLocalTime().Date.GetDateTheWayEliLikesIt();

        public List<HealthEvent> Events
        {
            get
            {
                // Returning an empty list here for a missing batch is what lets Initialise stop
                // before anything reads FirstEvent.
                if (_session.CurrentEventBatch == null)
                {
                    return new List<HealthEvent>();
                }
                return _session.CurrentEventBatch.GetEventsAsType<HealthEvent>();
            }
        }

        public List<AssociatedCow> Cows
        {
            get
            {
                // Takes only the first associated animal of each health event, giving one cow per
                // event.
                return Events.Select(x => x.AssociatedAnimals.FirstOrDefault()).ToList();
            }
        }

        /// <summary>
        /// Casts the batch's untyped first event, so it is null when that event is not a health
        /// event; it reads CurrentEventBatch directly, so a current batch must exist.
        /// </summary>
        public HealthEvent FirstEvent => _session.CurrentEventBatch.Events.FirstOrDefault() as HealthEvent;

        public void Initialise()
        {
            // Reset on every call so a repeat Initialise rebuilds the rows instead of appending to
            // the old ones.
            SummaryRows = new List<HealthEventSummaryRowModel>();

            if (!Events.Any())
            {
                return;
            }

            // date
            SummaryRows.Add(new HealthEventSummaryRowModel()
            {
                Label = "Date",
                Detail = FirstEvent.EventDate.ToLocalTime().GetDateTheWayEliLikesIt(),
                Identifier = HealthEventSummaryIdentifier.Date
            });

            #region animals

            // The label follows the health event count, while AnimalDisplay counts every event in
            // the batch.
            SummaryRows.Add(new HealthEventSummaryRowModel()
            {
                Label = Events.Count == 1 ? "Animal" : "Animals",
                Detail = AnimalDisplay,
                Identifier = HealthEventSummaryIdentifier.Animals
            });

            // Quarters appear only for a single-event batch, as their text comes from the first
            // event alone.
            if (_session.CurrentEventBatch.Events.Count == 1)
            {
                SummaryRows.Add(new HealthEventSummaryRowModel
                {
                    Label = "Quarters",
                    Detail = QuartersDisplay,
                    Identifier = HealthEventSummaryIdentifier.Quarters,
                    Editable = false
                });
            }

            #endregion

            #region diagnosis

            SummaryRows.Add(new HealthEventSummaryRowModel()
            {
                Label = "Diagnosis",
                Detail = DiagnosisDisplay,
                Identifier = HealthEventSummaryIdentifier.Diagnosis
            });

            #endregion

            #region treatment

            SummaryRows.Add(new HealthEventSummaryRowModel()
            {
                Label = "Treatment",
                Detail = TreatmentDisplay,
                Identifier = HealthEventSummaryIdentifier.Treatment
            });

            // Diagnosis-only events skip every dosing and withholding row, going straight from
            // Treatment to Given by.
            if (!FirstEvent.IsDiagnosisOnly)
            {
                SummaryRows.Add(new HealthEventSummaryRowModel()
                {
                    Label = "Dosage",
                    Detail = DosageDisplay,
                    Identifier = HealthEventSummaryIdentifier.Dosage
                });

                // Shown only for more than one dose; a null dose count also fails this test, so
                // the row is skipped.
                if (FirstEvent.Data.NumberOfDoses > 1)
                {
                    SummaryRows.Add(new HealthEventSummaryRowModel()
                    {
                        Label = "Schedule",
                        Detail = IntervalDisplay,
                        Identifier = HealthEventSummaryIdentifier.Schedule
                    });
                }

                SummaryRows.Add(new HealthEventSummaryRowModel()
                {
                    Label = "First dose",
                    Detail = FirstDoseDisplay,
                    Identifier = HealthEventSummaryIdentifier.FirstDose
                });

                SummaryRows.Add(new HealthEventSummaryRowModel()
                {
                    Label = "Doses given",
                    Detail = DosesGivenDisplay,
                    Identifier = HealthEventSummaryIdentifier.FirstDosesAdministered
                });

                SummaryRows.Add(new HealthEventSummaryRowModel()
                {
                    Label = "Withholding",
                    Detail = MilkWithholdingDisplay,
                    Identifier = HealthEventSummaryIdentifier.MilkWithholding
                });

                // The empty label leaves this meat line sitting under the Withholding row's label.
                SummaryRows.Add(new HealthEventSummaryRowModel()
                {
                    Label = "",
                    Detail = MeatWithholdingDisplay,
                    Identifier = HealthEventSummaryIdentifier.MeatWithholding
                });
            }

            // Two lines let a longer name wrap.
            SummaryRows.Add(new HealthEventSummaryRowModel()
            {
                Label = "Given by",
                Detail = GivenByDisplay,
                Identifier = HealthEventSummaryIdentifier.GivenBy,
                MaxLines = 2
            });

            #endregion
        }

        public List<HealthEventSummaryRowModel> SummaryRows { get; set; }

        #region Row 0

        public string Title => "Details";

        #endregion

        #region Row 1

        public string AnimalDisplay
        {
            get
            {
                // One event gives its first animal's display ID alone; more give the count, e.g.
                // "5 animals".
                if (_session.CurrentEventBatch.Events.Count == 1)
                {
                    return $"{FirstEvent.AssociatedAnimals[0].AnimalDisplayID}";
                }
                else
                {
                    return $"{_session.CurrentEventBatch.Events.Count} animals";
                }
            }
        }

        #endregion

        #region Row 2

        /// <summary>
        /// Chosen by the code, not the description: a null or empty diagnosis code gives "No
        /// diagnosis" even if a description is set.
        /// </summary>
        public string DiagnosisDisplay => string.IsNullOrEmpty(FirstEvent.Data.DiagnosisCode) ? "No diagnosis" : FirstEvent.Data.DiagnosisDescription;

        #endregion

        #region Row 3

        /// <summary>
        /// Likewise a null or empty treatment code gives "No treatment" whatever the description
        /// holds.
        /// </summary>
        public string TreatmentDisplay => string.IsNullOrEmpty(FirstEvent.Data.TreatmentCode) ? "No treatment" : FirstEvent.Data.TreatmentDescription;

        #endregion

        #region Row 4

        public string DosageDisplay {
            get
            {
                // Both the amount and its unit must be present before the event's dose text is
                // used; otherwise the row is blank.
                if (FirstEvent.Data.DoseAmount != null && FirstEvent.Data.DoseUnitOfMeasure != null)
                {
                    return FirstEvent.Data.DoseDisplay;
                }
                else
                {
                    return string.Empty; 
                }
            }
        }

        #endregion

        #region Row 5

        /// <summary>
        /// Reads the dose count's value directly, so it needs a non-null count.
        /// </summary>
        public string NumberDosesDisplay => FirstEvent.Data.NumberOfDoses.Value.ToString();

        #endregion

        #region Row 6

        public string IntervalDisplay
        {
            get
            {
                if (FirstEvent.Data.Frequency != null)
                {
                    return FirstEvent.Data.FrequencyDisplay;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Row 7

        public string FirstDoseDisplay
        {
            get
            {
                 // Converted to local time before formatting; a missing date leaves the row blank.
                 if (FirstEvent.Data.ScheduledFirstDoseDate != null)
	            {
                    return FirstEvent.Data.ScheduledFirstDoseDate.Value.ToLocalTime().GetDateTheWayEliLikesIt(true);
	            }
                else
                {
                    return string.Empty; 
                }   
            }
        }

        #endregion

        #region Row 10

        public string MilkWithholdingDisplay {
            get
            {
                if (FirstEvent.Data.MilkWithholdingPeriod != null)
                {
                    // The unit follows MilkWithholdingInDays: a period of 4 gives "Milk - 4
                    // day(s)" when true and "Milk - 4 hour(s)" when false.
                    return $"Milk - {FirstEvent.Data.MilkWithholdingPeriod.ToString()} {(FirstEvent.Data.MilkWithholdingInDays ? "day(s)" : "hour(s)")}";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Row 11

        public string MeatWithholdingDisplay
        {
            get
            {
                if (FirstEvent.Data.MeatWithholdingPeriod != null)
                {
                    // Meat withholding is always worded in days, e.g. 7 gives "Meat - 7 day(s)".
                    return $"Meat - {FirstEvent.Data.MeatWithholdingPeriod.ToString()} day(s)";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        #endregion

        #region Row 12

        private string GivenByText
        {
            get
            {
                return FirstEvent.Data.GivenBy;
            }
        }

        #endregion

        #region Row 13

        /// <summary>
        /// A null giver becomes an empty string, so the row never receives null.
        /// </summary>
        public string GivenByDisplay => !string.IsNullOrEmpty(GivenByText) ? GivenByText : "";

        #endregion

        #region Row extra

        public string QuartersDisplay
        {
            get
            {
                // One entry per affected quarter in the order LF, RF, LB, RB, blanks dropped and
                // the rest comma-joined; left front and right rear affected give "LF, RB".
                var quarters = string.Join(", ", new[] {
                    FirstEvent.Data.IsLFAffected ? "LF" : string.Empty,
                    FirstEvent.Data.IsRFAffected ? "RF" : string.Empty,
                    FirstEvent.Data.IsLRAffected ? "LB" : string.Empty,
                    FirstEvent.Data.IsRRAffected ? "RB" : string.Empty
                }.Where(s => !string.IsNullOrWhiteSpace(s)));

                // With no quarter flagged the join is empty and "None" is returned.
                if (!string.IsNullOrWhiteSpace(quarters))
                {
                    return quarters;
                }

                return "None";
            }
        }

        public string DosesGivenDisplay
        {
            get
            {
                // Administered planned doses against the total, e.g. 2 of 3 planned gives "2 of
                // 3"; a null total leaves nothing after "of ".
                if (FirstEvent.Data.ScheduledFirstDoseDate != null)
                {
                    return FirstEvent.GetAdministeredPlannedDoses().Count.ToString() + " of " +
                           FirstEvent.Data.NumberOfDoses.ToString();
                }
                else
                {
                    // Without a scheduled first dose date no count is shown: an error is logged
                    // under the HealthEventSummaryViewModel tag and the row is blank.
                    var exception = new Exception("Scheduled first dose date was null");

                    LogHelper.Error("HealthEventSummaryViewModel", exception);

                    return string.Empty;
                }
            }
        }

        #endregion
    }
}
