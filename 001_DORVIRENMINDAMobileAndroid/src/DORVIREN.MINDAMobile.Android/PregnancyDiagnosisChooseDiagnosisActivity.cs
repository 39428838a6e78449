/*
 * Records a pregnancy diagnosis for the animal on the current event. The user either taps
 * Pregnant, Empty or Doubtful, or taps a previous mating row, which marks the animal pregnant and
 * fills in the foetal age from that mating. Initialise wires the age field, the age-unit spinner,
 * the optional foetal-count spinner and the mating grids to the view model. Its ValidationChanged
 * event then drives the error text and button states through UpdateUIFromValidation. Both
 * completion paths call UpdateEvent, then either update the holding-pen event or add the event to
 * the batch, and then Finish. DisableInteraction switches the buttons off while an action runs,
 * and EnableInteractionInternal turns them back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Adapters;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android
{
    [Activity(Label = "Diagnosis", WindowSoftInputMode = SoftInput.AdjustResize, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class PregnancyDiagnosisChooseDiagnosisActivity : WorkflowStepBaseActivity
    {
        /// <summary>
        /// Log tag made from the app-wide tag followed by this class name.
        /// </summary>
        private readonly string TAG = $"{MobileAppConstants.TAG} {nameof(PregnancyDiagnosisChooseDiagnosisActivity)}";

        public PregnancyDiagnosisDiagnosisViewModel ViewModel { get; set; }
        /// <summary>
        /// Read from the view model, so ViewModel must already be set whenever the title is
        /// requested.
        /// </summary>
        protected override string ScreenTitle => ViewModel.Title;

        /// <summary>
        /// Kept as fields so AgeUnit_ItemSelected can push a new unit into them and the item-click
        /// handlers can look up rows. Each stays null when its mating group is absent.
        /// </summary>
        private PreviousMatingsAdapter _prevArtificialMatingsAdapter;
        private PreviousMatingsAdapter _prevNaturalMatingsAdapter;
        private PreviousMatingsAdapter _prevRunWithBullsAdapter;

        public PregnancyDiagnosisChooseDiagnosisActivity() : base(Resource.Layout.ActivityPregnancyDiagnosisDiagnosis)
        {
        }

        protected override Tab ApsTab => Tab.Reproduction;

        protected override void Initialise()
        {
            ForceShowDiscard = true; // Always ask whether they want to discard
            // With no animal there is nothing to diagnose. The activity closes before any view
            // wiring, so none of the handlers below are attached and the button properties stay
            // null.
            if (!ViewModel.EventHasAnimal)
            {
                Finish();
                return;
            }

            ViewModel.Initialise();

            // Every validation change re-renders the error text and the enabled state of Next and
            // Pregnant.
            ViewModel.ValidationChanged += (s, e) =>
            {
                UpdateUIFromValidation();
            };

            FindViewById<TextView>(Resource.Id.pregnancydiagnosis_previousdiagnosis).Text = ViewModel.PreviousDiagnosisDisplay;
            // The handler is attached before the initial Text assignment. Setting the text
            // therefore runs Age_TextChanged, whose equality check skips the write when the view
            // model already holds that age.
            FindViewById<EditText>(Resource.Id.pregnancydiagnosis_age).TextChanged += Age_TextChanged;
            FindViewById<EditText>(Resource.Id.pregnancydiagnosis_age).Text = ViewModel.Age;

            PregnantButton = FindViewById<Button>(Resource.Id.pregnant_button);
            EmptyButton = FindViewById<Button>(Resource.Id.empty_button);
            DoubtfulButton = FindViewById<Button>(Resource.Id.doubtful_button);

            PregnantButton.Click += (s, e) => SelectDiagnosis(PregnancyDiagnosis.Pregnant);
            EmptyButton.Click += (s, e) => SelectDiagnosis(PregnancyDiagnosis.Empty);
            DoubtfulButton.Click += (s, e) => SelectDiagnosis(PregnancyDiagnosis.Doubtful);
            Next.Click += NextButton_Click;

            var ageUnits = FindViewById<Spinner>(Resource.Id.pregnancydiagnosis_ageunit);

            // Spinner positions follow the order of ViewModel.Intervals. AgeUnit_ItemSelected
            // casts a position straight to PregnancyDiagnosisInterval, so Intervals must list the
            // enum values in numeric order from zero.
            var ageUnitsAdapter = new ArrayAdapter<string>(this, 
                Resource.Layout.SpinnerItemTextView, 
                ViewModel.Intervals.Select(x => x.Description()).ToArray());
            ageUnits.Adapter = ageUnitsAdapter;
            ageUnits.ItemSelected += AgeUnit_ItemSelected;

            // Selects the stored unit by casting the enum to a position, which relies on the same
            // ordering.
            ageUnits.SetSelection((int)ViewModel.AgeUnit, true);

            if (Settings.RecordFoetalCount)
            {
                var foetalCounts = FindViewById<Spinner>(Resource.Id.pregnancydiagnosis_foetalcount);
                var foetalCountAdapter = new ArrayAdapter<string>(this,
                    Resource.Layout.SpinnerItemTextView,
                    ViewModel.FoetalCounts.Select(x => x.Description()).ToArray());
                foetalCounts.Adapter = foetalCountAdapter;
                foetalCounts.ItemSelected += FoetalCount_ItemSelected;

                // The label and the bottom constraint are shown only when foetal counts are
                // recorded.
                FindViewById(Resource.Id.pregnancydiagnosis_foetalcount_label).Visibility = ViewStates.Visible;
                FindViewById(Resource.Id.pregnancydiagnosis_foetalcount_bottomconstraint)
                    .Visibility = ViewStates.Visible; // Restore the bottom constraint

                if (IsEditingHoldingPenEvent)
                {
                    // Spinner positions are one below the enum value, so a stored count whose
                    // value is 2 selects position 1.
                    foetalCounts.SetSelection((int)ViewModel.FoetalCount - 1);
                }
                else
                {
                    // New events start on the first entry, and FoetalCount is set explicitly to
                    // One so the view model holds a count even if no ItemSelected event arrives.
                    foetalCounts.SetSelection(0, true);
                    ViewModel.FoetalCount = PregnancyDiagnosisFoetalCount.One;
                }
            }

            FindViewById<EditText>(Resource.Id.pregnancydiagnosis_age).EditorAction += (sender, e) =>
            {
                // The keyboard's Done or Next acts as the Next button only while validation allows
                // it. Otherwise the key press is ignored here.
                if (e.ActionId == ImeAction.Done || e.ActionId == ImeAction.Next)
                {
                    if (ViewModel.CanNext)
                    {
                        Next.PerformClick();
                    }
                }
            };

            LoadPrevMatings();
        }

        /// <summary>
        /// Re-reads the view model on every resume and pushes age and unit back into the views.
        /// Assigning the text goes through Age_TextChanged, which copies the value back only if it
        /// differs.
        /// </summary>
        protected override void OnResume()
        {
            ViewModel.Initialise();
            FindViewById<EditText>(Resource.Id.pregnancydiagnosis_age).Text = ViewModel.Age;
            FindViewById<Spinner>(Resource.Id.pregnancydiagnosis_ageunit).SetSelection((int)ViewModel.AgeUnit, true);
            // Recomputes validation with the same false flag used on first entry, and raises
            // ValidationChanged to refresh the buttons.
            ViewModel.UpdateValidation(false);
            base.OnResume();
        }

        /// <summary>
        /// Builds one section per mating group, ordered by its position in
        /// PreviousMatingGroupOrder, and uses the section count to decide the layout. Each known
        /// group then gets its own grid, and each missing group has its section hidden.
        /// </summary>
        private void LoadPrevMatings()
        {
            var matingGroups = ViewModel
                .PreviousMatingGroups
                .Select(g => new SectionModel()
                {
                    Header = g.Key,
                    Items = g.Value.Cast<object>().ToList() // Because of binary compatibility this must be list of object
                })
                .OrderBy(m => ViewModel.PreviousMatingGroupOrder.IndexOf(m.Header)) // Guaranteed to exist.
                .ToList();

            // With no previous matings, the previous-mating card is made visible and the diagnosis
            // button scroll view is removed.
            if (matingGroups.Count == 0)
            {
                FindViewById(Resource.Id.pregnancydiagnosis_previousmating_card).Visibility =
                    ViewStates.Visible;
                FindViewById(Resource.Id.pregnancydiagnosis_buttons_scrollview)
                    .Visibility = ViewStates.Gone;
                return;
            }

            // Groups are looked up by their literal display names, so these strings must match the
            // keys in PreviousMatingGroups exactly.
            if (ViewModel.PreviousMatingGroups.TryGetValue("Artificial insemination", out List<PreviousMatingRowModel> matings))
            {
                var artificialMatingsSection = FindViewById<GridView>(Resource.Id.pregnancydiagnosis_artificial_mating);

                artificialMatingsSection.Adapter =
                    _prevArtificialMatingsAdapter =
                        new PreviousMatingsAdapter(this, matings, ViewModel.AgeUnit, true);

                // Clicks on null or Disabled rows are ignored. A valid click goes to SelectMating,
                // which saves the event and closes the screen.
                artificialMatingsSection.ItemClick += (s, e) =>
                {
                    var m = _prevArtificialMatingsAdapter[e.Position];
                    if (m != null && !m.Disabled)
                    {
                        SelectMating(m);
                    }
                };
            }
            else
            {
                FindViewById(Resource.Id.pregnancydiagnosis_artificial_mating_section).Visibility = ViewStates.Gone;
            }

            if (ViewModel.PreviousMatingGroups.TryGetValue("Observed natural", out List<PreviousMatingRowModel> natMatings))
            {
                var naturalMatingsSection = FindViewById<GridView>(Resource.Id.pregnancydiagnosis_observednatural_mating);

                naturalMatingsSection.Adapter =
                    _prevNaturalMatingsAdapter =
                        new PreviousMatingsAdapter(this, natMatings, ViewModel.AgeUnit, true);
                naturalMatingsSection.ItemClick += (s, e) =>
                {
                    var m = _prevNaturalMatingsAdapter[e.Position];
                    if (m != null && !m.Disabled)
                    {
                        SelectMating(m);
                    }
                };
            }
            else
            {
                FindViewById(Resource.Id.pregnancydiagnosis_observednatural_section).Visibility = ViewStates.Gone;
            }

            if (ViewModel.PreviousMatingGroups.TryGetValue("Run with bull", out List<PreviousMatingRowModel> bullMatings))
            {
                var bullMatingsSection = FindViewById<GridView>(Resource.Id.pregnancydiagnosis_bullrun_mating);

                // The run-with-bull adapter is built with false as its last argument and gets no
                // click handler, so its rows cannot be chosen.
                bullMatingsSection.Adapter =
                    _prevRunWithBullsAdapter =
                        new PreviousMatingsAdapter(this, bullMatings, ViewModel.AgeUnit, false);
                bullMatingsSection.NumColumns = 2; // So it spans the whole width
            }
            else
            {
                FindViewById(Resource.Id.pregnancydiagnosis_bullrun_mating_section).Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Either finishes through NextButton_Click or stops with interaction re-enabled. If an age
        /// was entered and Empty or Doubtful is tapped, the tap is logged, the age is cleared and
        /// saving proceeds. If Pregnant is tapped with an age, validation is forced, and saving
        /// stops if it fails. With no age entered, the diagnosis is set and saved directly.
        /// </summary>
        private void SelectDiagnosis(PregnancyDiagnosis diagnosis)
        {
            DisableInteraction();

            if (ViewModel.AgeEntered)
            {
                // They've selected a pregnancy diagnosis, and there was an age. We want to record a warning.
                ITroubleshootingSupportService troubleshootingSupportService =
                    TroubleshootingSupportService.Instance;

                // Logs the herd, the first associated animal, the age, the unit and the chosen
                // diagnosis. First() depends on Initialise having confirmed that the event has an
                // animal.
                troubleshootingSupportService.RecordEvent(
                    EventCategory.PregnancyDiagnosis,
                    "Tapped diagnosis with age entered", 
                    extraData: new Dictionary<string, string>
                    {
                        { "Herd", Session.CurrentHerd.AnimalGroupBPNumber },
                        { "Animal", ViewModel.Event.AssociatedAnimals.First().AnimalDisplayID },
                        { "Age", ViewModel.Age },
                        { "AgeUnit", ViewModel.AgeUnit.Description() },
                        { "Diagnosis", diagnosis.Description() },
                    });

                if (diagnosis != PregnancyDiagnosis.Pregnant)
                {
                    ViewModel.ClearAge();
                }
                else
                {
                    // Trigger validation to draw attention to the age
                    ViewModel.UpdateValidation(true);
                    if (!ViewModel.CanNext)
                    {
                        EnableInteraction();
                        return; 
                    }
                }
            }

            ViewModel.Diagnosis = diagnosis;
            // NextButton_Click disables interaction again, revalidates, and only saves and
            // finishes when no validation message remains.
            NextButton_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks the animal pregnant and takes the age from the mating in the current unit. For
        /// example, with unit Day and StartDays 45 the age becomes "45". Unlike NextButton_Click,
        /// it saves without running validation first.
        /// </summary>
        public void SelectMating(PreviousMatingRowModel previousMating)
        {
            DisableInteraction();

            ViewModel.Diagnosis = PregnancyDiagnosis.Pregnant;
            if (ViewModel.AgeUnit == PregnancyDiagnosisInterval.Day)
            {
                ViewModel.Age = previousMating.StartDays.ToString();
            }
            else
            {
                ViewModel.Age = previousMating.StartWeeks.ToString();
            }

            // Writes the view-model values into the event before it is stored in the holding pen
            // or the batch.
            ViewModel.UpdateEvent();

            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
            }
            else
            {
                ViewModel.AddEventToBatch();
            }

            Finish();
        }

        /// <summary>
        /// Next needs CanNext. Pregnant needs ValidationMessage to equal string.Empty exactly, so a
        /// null message also leaves Pregnant disabled.
        /// </summary>
        private void UpdateUIFromValidation()
        {
            FindViewById<TextView>(Resource.Id.pregnancydiagnosis_error).Text = ViewModel.ValidationMessage;
            Next.Enabled = InteractionEnabled && ViewModel.CanNext;
            FindViewById(Resource.Id.pregnant_button).Enabled = InteractionEnabled && ViewModel.ValidationMessage == string.Empty;
        }

        private void Age_TextChanged(object sender, global::Android.Text.TextChangedEventArgs e)
        {
            string age = FindViewById<EditText>(Resource.Id.pregnancydiagnosis_age).Text;
            // Skips the write when the view model already has this text, for example when the text
            // was just set from ViewModel.Age.
            if (ViewModel.Age != age)
            {
                ViewModel.Age = age;
            }
        }

        private void AgeUnit_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Casts the spinner position directly to the enum, relying on Intervals being in enum
            // order.
            PregnancyDiagnosisInterval unit = (PregnancyDiagnosisInterval)e.Position;
            if (ViewModel.AgeUnit != unit)
            {
                ViewModel.AgeUnit = unit;
                // The mating adapters are told the new unit so their rows can follow it. The null
                // checks cover groups that had no grid.
                _prevArtificialMatingsAdapter?.SetAgeUnit(unit);
                _prevNaturalMatingsAdapter?.SetAgeUnit(unit);
                _prevRunWithBullsAdapter?.SetAgeUnit(unit);
            }
        }

        private void FoetalCount_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Maps through the FoetalCounts list rather than an enum cast, so position 0 is the
            // first listed count.
            ViewModel.FoetalCount = ViewModel.FoetalCounts[e.Position];
        }

        private void NextButton_Click(object sender, EventArgs e)
        {
            DisableInteraction();
            ViewModel.UpdateValidation(true);
            // Any non-empty message aborts the save and hands control back to the user.
            if (!string.IsNullOrEmpty(ViewModel.ValidationMessage))
            {
                EnableInteraction();
                return;
            }
            ViewModel.UpdateEvent();
            if (IsEditingHoldingPenEvent)
            {
                ViewModel.UpdateHoldingPenEvent();
            }
            else
            {
                ViewModel.AddEventToBatch();
            }

            Finish();
        }

        protected override void BackButton_Click(object sender, EventArgs e)
        {
            // Normally Back discards the event.
            // However when editing it needs to not do that
            if (IsEdit && !IsEditingHoldingPenEvent)
            {
                // The initializer reads EventDate and EventType from the existing event before the
                // assignment replaces it. The new event has a fresh Id, no animals and the
                // ReadyForUpload status.
                Session.CurrentEvent = new PregnancyDiagnosisEvent
                {
                    AnimalGroupBPNumber = Session.CurrentHerd.AnimalGroupBPNumber,
                    AssociatedAnimals = new List<AssociatedCow>(),
                    CreatedDate = DateTime.Now,
                    EventDate = Session.CurrentEvent.EventDate,
                    EventType = Session.CurrentEvent.EventType,
                    Id = Guid.NewGuid(),
                    Status = EventStatus.ReadyForUpload,
                };
            }

            base.BackButton_Click(sender, e);
        }

        /// <summary>
        /// Base enabling runs first. Validation then decides Next and Pregnant, while Empty and
        /// Doubtful are always re-enabled.
        /// </summary>
        protected override void EnableInteractionInternal()
        {
            base.EnableInteractionInternal(); 
            UpdateUIFromValidation();
            EmptyButton.Enabled = DoubtfulButton.Enabled = true;
        }

        protected override void DisableInteraction()
        {
            base.DisableInteraction();
            // All three diagnosis buttons are off while an action is in progress.
            PregnantButton.Enabled = EmptyButton.Enabled = DoubtfulButton.Enabled = false; 
        }

        /// <summary>
        /// Assigned in Initialise after the animal check, so they remain null if Initialise
        /// finished early.
        /// </summary>
        public Button PregnantButton { get; private set; }
        public Button EmptyButton { get; private set; }
        public Button DoubtfulButton { get; private set; }
    }
}
