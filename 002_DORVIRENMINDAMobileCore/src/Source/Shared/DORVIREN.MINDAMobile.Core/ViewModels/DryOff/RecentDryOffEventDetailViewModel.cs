/*
 * Builds the read-only detail summary for the dry-off batch held in the application session.
 * Initialise must run before SummaryRows is read. It rebuilds the rows on each call, taking the
 * date, reason and treatment values from the first event only. Treatment-specific rows appear only
 * when a treatment code is set. The quarters row summarises across every event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class RecentDryOffEventDetailViewModel
    {
        private DataContext _dataContext;

        /// <summary>
        /// Resolved from the container on each access, so a change to CurrentEventBatch is picked
        /// up on the next read.
        /// </summary>
        private ApplicationSession _session => IoC.Get<ApplicationSession>();

        public RecentDryOffEventDetailViewModel(DataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public string EventDateDisplay => FirstEvent.EventDate.ToLocalTime().Date.GetDateTheWayEliLikesIt();

        /// <summary>
        /// An empty list when no batch is current; Initialise relies on this to stop early.
        /// </summary>
        public List<DryOffEvent> Events => _session.CurrentEventBatch == null ? new List<DryOffEvent>() : _session.CurrentEventBatch.GetEventsAsType<DryOffEvent>();

        /// <summary>
        /// One entry per event, holding only that event's first animal; an event with no animals
        /// gives a null entry.
        /// </summary>
        public List<AssociatedCow> Cows => Events.Select(x => x.AssociatedAnimals.FirstOrDefault()).ToList();

        /// <summary>
        /// Null when the batch has no events or its first event is not a DryOffEvent.
        /// </summary>
        public DryOffEvent FirstEvent => _session.CurrentEventBatch.Events.FirstOrDefault() as DryOffEvent;

        /// <summary>
        /// Every treatment row describes the first event's treatment only.
        /// </summary>
        private HealthEventData _treatmentData => FirstEvent.Treatment.Data;

        public void Initialise()
        {
            // Reset here so repeated calls do not duplicate rows; with no events the list stays
            // empty.
            SummaryRows = new List<DryOffEventSummaryRowModel>();

            if (!Events.Any())
            {
                return;
            }

            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = "Date",
                Detail = FirstEvent.EventDate.ToLocalTime().GetDateTheWayEliLikesIt(),
                Identifier = DryOffEventSummaryIdentifier.Date
            });

            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = (Events.Count == 1 ? "Animal" : "Animals"),
                Detail = AnimalDisplay,
                Identifier = DryOffEventSummaryIdentifier.Animals,
            });

            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = "Quarters",
                Detail = QuartersDisplay,
                Identifier = DryOffEventSummaryIdentifier.Quarters,
                Editable = false
            });

            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = "Reason",
                Detail = ReasonDisplay,
                Identifier = DryOffEventSummaryIdentifier.Reason
            });

            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = "Treatment",
                Detail = TreatmentDisplay,
                Identifier = DryOffEventSummaryIdentifier.Treatment
            });

            // Dosage, schedule, first dose and withholding rows need a treatment code, matching
            // the "No treatment" text TreatmentDisplay shows otherwise.
            if (!string.IsNullOrEmpty(_treatmentData.TreatmentCode))
            {
                SummaryRows.Add(new DryOffEventSummaryRowModel
                {
                    Label = "Dosage",
                    Detail = DosageDisplay,
                    Identifier = DryOffEventSummaryIdentifier.Dosage
                });

                // Shown only for more than one dose; a null dose count compares as false and is
                // skipped.
                if (_treatmentData.NumberOfDoses > 1)
                {
                    SummaryRows.Add(new DryOffEventSummaryRowModel
                    {
                        Label = "Schedule",
                        Detail = IntervalDisplay,
                        Identifier = DryOffEventSummaryIdentifier.Schedule
                    });
                }

                SummaryRows.Add(new DryOffEventSummaryRowModel
                {
                    Label = "First dose",
                    Detail = FirstDoseDisplay,
                    Identifier = DryOffEventSummaryIdentifier.FirstDose
                });

                SummaryRows.Add(new DryOffEventSummaryRowModel
                {
                    Label = "Withholding",
                    Detail = MilkWithholdingDisplay,
                    Identifier = DryOffEventSummaryIdentifier.MilkWithholding
                });

                // The empty label lets meat withholding read as a second line under the
                // Withholding row.
                SummaryRows.Add(new DryOffEventSummaryRowModel
                {
                    Label = "",
                    Detail = MeatWithholdingDisplay,
                    Identifier = DryOffEventSummaryIdentifier.MeatWithholding
                });
            }

            // Added whether or not a treatment exists, wrapping to at most two lines.
            SummaryRows.Add(new DryOffEventSummaryRowModel
            {
                Label = "Given by",
                Detail = GivenByDisplay,
                Identifier = DryOffEventSummaryIdentifier.GivenBy,
                MaxLines = 2
            });
        }

        public List<DryOffEventSummaryRowModel> SummaryRows { get; set; }

        public string Title => "Details";

        public string AnimalDisplay
        {
            get
            {
                // Counts all batch events, not only dry-off ones. For example, three events give
                // "3 animals", while one event shows its first animal's display ID.
                if (_session.CurrentEventBatch.Events.Count == 1)
                {
                    return string.Format("{0}", FirstEvent.AssociatedAnimals[0].AnimalDisplayID);
                }
                else
                {
                    return string.Format("{0} animals", _session.CurrentEventBatch.Events.Count);
                }
            }
        }

        /// <summary>
        /// A null reason falls back to the fixed "No reason selected" text.
        /// </summary>
        public string ReasonDisplay => FirstEvent.Data.Reason?.Description() ?? "No reason selected";

        public string TreatmentDisplay => string.IsNullOrEmpty(_treatmentData.TreatmentCode) ? "No treatment" : _treatmentData.TreatmentDescription;

        public string DosageDisplay
        {
            get
            {
                // Empty unless both the amount and the unit are present.
                if (!_treatmentData.DoseAmount.HasValue || !_treatmentData.DoseUnitOfMeasure.HasValue)
                {
                    return string.Empty;
                }

                return _treatmentData.DoseDisplay;
            }
        }

        public string NumberDosesDisplay => _treatmentData.NumberOfDoses.Value.ToString();

        public string IntervalDisplay => !_treatmentData.Frequency.HasValue ? string.Empty : _treatmentData.FrequencyDisplay;

        /// <summary>
        /// Empty when no first dose is scheduled; otherwise the date is shown in local time.
        /// </summary>
        public string FirstDoseDisplay => !_treatmentData.ScheduledFirstDoseDate.HasValue ? string.Empty : _treatmentData.ScheduledFirstDoseDate.Value.ToLocalTime().GetDateTheWayEliLikesIt(true);

        public string MilkWithholdingDisplay
        {
            get
            {
                if (!_treatmentData.MilkWithholdingPeriod.HasValue)
                {
                    return string.Empty;
                }

                // The unit depends on the days flag: a period of 72 with the flag false gives
                // "Milk - 72 hour(s)".
                return $"Milk - {_treatmentData.MilkWithholdingPeriod} {(_treatmentData.MilkWithholdingInDays ? "day(s)" : "hour(s)")}";
            }
        }

        public string MeatWithholdingDisplay
        {
            get
            {
                if (!_treatmentData.MeatWithholdingPeriod.HasValue)
                {
                    return string.Empty;
                }

                // Meat is always in days: a period of 10 gives "Meat - 10 day(s)".
                return $"Meat - {_treatmentData.MeatWithholdingPeriod} day(s)";
            }
        }

        private string GivenByText => _treatmentData.GivenBy;

        /// <summary>
        /// Turns a null GivenBy into an empty string.
        /// </summary>
        public string GivenByDisplay => string.IsNullOrEmpty(GivenByText) ? "" : GivenByText;

        public string QuartersDisplay
        {
            get
            {
                // A single event lists its affected quarters in the order LF, RF, LB, RB; the rear
                // flags display as LB and RB. For example, LF plus RR gives "LF, RB", and no flags
                // give "None".
                if (Events.Count == 1)
                {
                    var data = Events.First().Data;
                    var strings = new[]
                    {
                        data.IsLFAffected ? "LF" : string.Empty,
                        data.IsRFAffected ? "RF" : string.Empty,
                        data.IsLRAffected ? "LB" : string.Empty,
                        data.IsRRAffected ? "RB" : string.Empty
                    }.Where(s => !string.IsNullOrWhiteSpace(s));
                    var quarters = string.Join(", ", strings);
                    return !string.IsNullOrWhiteSpace(quarters) ? quarters : "None";
                }

                // With several events, "All" needs every event to have all four quarters and
                // "None" needs every event to have none. Any other mix gives "Various", even when
                // all events share the same partial set.
                if (Events.All(x => x.Data.IsLFAffected && x.Data.IsRFAffected && x.Data.IsLRAffected && x.Data.IsRRAffected))
                {
                    return "All";
                }

                if (Events.All(x => !x.Data.IsLFAffected && !x.Data.IsRFAffected && !x.Data.IsLRAffected && !x.Data.IsRRAffected))
                {
                    return "None";
                }

                return "Various";
            }
        }
    }
}
