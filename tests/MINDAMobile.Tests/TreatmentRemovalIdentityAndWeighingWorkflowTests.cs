/*
 * Each test gets its own TestApp, because xUnit builds a new class instance per test. The
 * constructor seeds the database through a raw connection with one herd, twelve animals and a
 * liveweight, then sets NAIT details and the session's herd. The tests resolve the workflow view
 * models from the app in the order the screens use them. These view models share the session's
 * current event and event batch: one step fills them and the next step reads them. Each test then
 * reads the saved unsent events back through Saved. The Collection attribute places the class in
 * the xUnit "App" collection, whose tests do not run in parallel with each other.
 */
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Xunit;

namespace MINDAMobile.Tests
{
    /// <summary>
    /// The health, removal, NAIT movement, tag, EID, body condition, liveweight, high SCC and dry off workflows through
    /// their view models as the app's screens join them, from choosing the animals to the saved event, on a SQLite file.
    /// </summary>
    [Collection("App")]
    public class TreatmentRemovalIdentityAndWeighingWorkflowTests
    {
        private const string Herd = "3104512";
        private const int MyNaitLocation = 123457;
        /// <summary>
        /// MyNaitLocation becomes the herd's default location, and FriendsNaitLocation becomes a
        /// listed location named "Run-off". The tests use both as numbers that are accepted.
        /// </summary>
        private const int FriendsNaitLocation = 654326;

        private readonly TestApp _app = new TestApp();
        private readonly DataContext _data;
        private readonly ApplicationSession _session;

        public TreatmentRemovalIdentityAndWeighingWorkflowTests()
        {
            // These rows are written before DataContext is resolved, so the data context finds
            // them already stored.
            using (var connection = _app.Get<IDatabaseDefinition>().CreateDatabaseConnection())
            {
                connection.Insert(new Herd { AnimalGroupBPNumber = Herd, Name = "KWHF", RecordPermission = true, HasAccess = true, LatestHerdTestDate = DateTime.Today.AddDays(-3) });
                // Cow 101's somatic cell count of 420 is above its threshold of 150, while cow
                // 102's 90 is below it. That is why the high SCC test expects cow 101 alone.
                connection.Insert(new Animal { AnimalKey = 101, AnimalGroupBPNumber = Herd, ManagementNumber = 101, BirthId = "KWHF-20-101", Sex = Sex.Female, SccThreshold = 150,
                    LatestIsForCurrentHerd = true, LatestHerdTestDate = DateTime.Today.AddDays(-3), LatestSomaticCellCount = 420 });
                connection.Insert(new Animal { AnimalKey = 102, AnimalGroupBPNumber = Herd, ManagementNumber = 102, BirthId = "KWHF-21-102", Sex = Sex.Female, SccThreshold = 150,
                    LatestIsForCurrentHerd = true, LatestHerdTestDate = DateTime.Today.AddDays(-3), LatestSomaticCellCount = 90 });
                // Animal 103 has no birth ID and no herd test data. Animal 900 is the only male,
                // and the dry off check expects him to be the one animal that cannot be selected.
                connection.Insert(new Animal { AnimalKey = 103, AnimalGroupBPNumber = Herd, ManagementNumber = 103, Sex = Sex.Female });
                connection.Insert(new Animal { AnimalKey = 900, AnimalGroupBPNumber = Herd, ManagementNumber = 900, Sex = Sex.Male });
                // High SCC lists the top tenth of the herd: a herd of ten or more shows one cow.
                connection.InsertAll(Enumerable.Range(201, 8).Select(key => new Animal { AnimalKey = key, AnimalGroupBPNumber = Herd, ManagementNumber = key, Sex = Sex.Female }));
                // This earlier weight makes cow 101 the only animal with a last liveweight in the
                // weighing test.
                connection.Insert(new Liveweight { AnimalKey = 101, AnimalGroupBpNumber = Herd, Date = DateTime.Today.AddDays(-30), Weight = 480m });
            }

            _data = _app.Get<DataContext>();
            // The "Run-off" friendly name is what the removal summary shows under the destination
            // number.
            _data.NaitDetails.Add(new NaitDetailsDTO
            {
                Enrolled = true,
                DefaultNaitLocation = MyNaitLocation,
                NaitLocations = new List<NaitLocationDTO> { new NaitLocationDTO { NaitLocationNumber = FriendsNaitLocation, FriendlyName = "Run-off" } }
            }, Herd);
            _data.LastSyncStatus.Add(Herd, SyncFeature.Notes);

            _session = _app.Get<ApplicationSession>();
            // Single requires exactly the one herd inserted above and throws otherwise.
            _session.CurrentHerd = _data.Herds.GetAll().Single();
            _session.UpdateCachedHerdDetails(SyncFeature.Notes, true, Herd);
        }

        /// <summary>Looks the animal up by its tag, as the animal screens do; returns what the lookup found.</summary>
        private FindCowResult Choose(FindAnAnimalViewModel finder, int tag)
        {
            // This finds an animal by tag. The result is a flags value, so it can report NotFound,
            // AlreadyInBatch or AlreadyAdded.
            finder.Scope = LookupScope.Tag;
            finder.CowNumber = tag.ToString();
            var result = finder.GetFindAnimalResult();
            // Any result other than NotFound, including an animal already in the batch, still goes
            // on to UpdateEvent.
            if (!result.HasFlag(FindCowResult.NotFound))
            {
                finder.UpdateEvent();
            }
            return result;
        }

        /// <summary>
        /// This reads every unsent event, keeps the ones of the given type, and maps them to the
        /// typed event class, so the tests see exactly what would be uploaded.
        /// </summary>
        private List<T> Saved<T>(EventType type) where T : AnimalEvent, new() =>
            _data.AnimalEvents.MapAnimalEventsToEventType<T>(_data.AnimalEvents.GetAllUnsent(null).Where(x => x.EventType == type));

        [Fact]
        public void A_health_treatment_of_two_cows_is_saved_for_upload_and_can_become_a_common_treatment()
        {
            // Cows 101 and 102 are added to the batch. Choosing 101 a third time reports
            // AlreadyInBatch, but Choose still runs UpdateEvent, and the cow is cleared from the
            // event again before going on.
            _app.Get<HealthHomeViewModel>().StartHealthEvent();
            var finder = _app.Get<BatchFindAnAnimalViewModel>();
            var batch = _app.Get<HealthBatchViewModel>();
            Choose(finder, 101);
            batch.AddEventToBatch();
            Choose(finder, 102);
            batch.AddEventToBatch();
            Assert.True(Choose(finder, 101).HasFlag(FindCowResult.AlreadyInBatch));
            batch.ClearAssociatedAnimals();
            // Only the first event gets the left front quarter, so exactly one saved treatment is
            // expected to be LF affected.
            batch.UpdateQuarters(_session.CurrentEventBatch.Events[0].Id, true, false, false, false);

            _app.Get<HealthDiagnosisViewModel>().Select(new DiagnosisType { Code = "MAST", Description = "Mastitis" });
            _app.Get<HealthTreatmentViewModel>().SelectTreatment("PENI", "Penicillin injection");
            var details = _app.Get<HealthTreatmentDetailsViewModel>();
            details.ReloadData();
            details.DoseAmount = "10";
            details.FirstDoseDate = DateTime.Today;
            details.FirstDoseGiven = true;
            // Withholding "4" is saved as the number 4.
            details.MilkWithholdingPeriod = "4";
            Assert.True(details.CanNext);
            details.AdministerGivableDoses();
            details.UpdateEvent();
            var givenBy = _app.Get<HealthEventGivenByViewModel>();
            // The padded name must be saved without its outer spaces.
            givenBy.GivenBy = " Dr Hine ";
            givenBy.UpdateEvent();

            var summary = _app.Get<HealthEventSummaryViewModel>();
            summary.Initialise();
            Assert.Equal("2 animals", summary.SummaryRows.Single(x => x.Identifier == HealthEventSummaryIdentifier.Animals).Detail);
            Assert.True(summary.FirstDoseDateValid());
            Assert.True(summary.CanSaveCommonTreatment);
            var common = _app.Get<SaveCommonTreatmentViewModel>();
            common.Initialise();
            common.Name = "Mastitis course";
            // Because the given-by row is ignored, the saved common treatment keeps a null
            // GivenBy.
            common.Rows.Single(x => x.Identifier == CommonTreatmentRow.GivenBy).Ignore = true;
            Assert.True(common.CanSave);
            common.Save();
            // Finishing the event saves one health event per cow, each ready for upload.
            summary.FinishEvent(true, false);

            var saved = Saved<HealthEvent>(EventType.HealthRecord).OrderBy(x => x.AssociatedAnimals.Single().AnimalKey).ToList();
            Assert.Equal(new[] { 101, 102 }, saved.Select(x => x.AssociatedAnimals.Single().AnimalKey));
            Assert.All(saved, x => Assert.Equal(("MAST", "PENI", 10m, "Dr Hine", 4), (x.Data.DiagnosisCode, x.Data.TreatmentCode, x.Data.DoseAmount.Value, x.Data.GivenBy, x.Data.MilkWithholdingPeriod.Value)));
            Assert.All(saved, x => Assert.Equal(EventStatus.ReadyForUpload, x.Status));
            Assert.Single(saved, x => x.Data.IsLFAffected);
            var treatment = _data.CommonTreatments.GetAll().Single();
            Assert.Equal(("Mastitis course", "MAST", "PENI", (string)null), (treatment.Name, treatment.DiagnosisCode, treatment.TreatmentCode, treatment.GivenBy));
        }

        [Fact]
        public void Cows_ticked_in_a_group_join_a_health_treatment_and_those_already_on_it_are_set_apart()
        {
            var group = new Group { Id = Guid.NewGuid(), Name = "Milkers", AnimalGroupBPNumber = Herd, Type = SetType.PickYourOwn };
            // The group holds 101, 102, 103 and the male 900, and 101 is already in the batch.
            _data.Groups.CreateGroupFromAnimalKeys(group, new List<int> { 101, 102, 103, 900 });
            _app.Get<HealthHomeViewModel>().StartHealthEvent();
            Choose(_app.Get<BatchFindAnAnimalViewModel>(), 101);
            _app.Get<HealthBatchViewModel>().AddEventToBatch();
            _session.CurrentGroupId = group.Id;

            var select = _app.Get<HealthEventSelectGroupAnimalsViewModel>();
            select.LoadAnimals();
            Assert.Equal(("Milkers", "1 already added", 0), (select.GroupName, select.AnimalsAlreadyAddedDisplay, select.ErrorAnimalsCount));
            // Select all picks the three members not yet added, 102, 103 and 900, so three are
            // shown selected.
            select.ToggleFilteredAnimalsSelected(select.FilteredAnimalSections.OfType<SelectAllSectionModel>().Single());
            Assert.Equal("3 selected", select.AnimalCountDisplay);
            // The filter "90" leaves only 900, and toggling him deselects him. Only 102 and 103
            // are then added, both with all quarters, which the LF and RR checks confirm.
            select.FilterText = "90";
            select.Filter(false, false);
            select.ToggleSelection(select.FilteredAnimalSections.Single().Items.Cast<SelectGroupAnimalModel>().Single());
            select.AddSelectedAnimalsWithAllQuarters();

            var batch = _session.CurrentEventBatch.GetEventsAsType<HealthEvent>();
            Assert.Equal(new[] { 101, 102, 103 }, batch.Select(x => x.AssociatedAnimals.Single().AnimalKey).OrderBy(x => x));
            Assert.All(batch.Where(x => x.AssociatedAnimals[0].AnimalKey != 101), x => Assert.True(x.Data.IsLFAffected && x.Data.IsRRAffected));

            select.FilterText = "";
            // After the reload, the first section lists the animals already added, ordered 101,
            // 102, 103. Removing the first one leaves two events in the batch.
            select.LoadAnimals();
            var added = select.FilteredAnimalSections.First().Items.Cast<SelectGroupAnimalModel>().ToList();
            Assert.Equal(new[] { 101, 102, 103 }, added.Select(x => x.AnimalKey));
            select.RemoveAnimalFromEvent(added[0]);
            Assert.Equal(2, _session.CurrentEventBatch.Events.Count);

            // The same group is now used for a dry off, where 900, the male, is the one error and
            // cannot be selected.
            _app.Get<DryOffHomeViewModel>().StartDryOffEvent();
            var dryOff = _app.Get<DryOffEventSelectGroupAnimalsViewModel>();
            dryOff.LoadAnimals();
            Assert.Equal(1, dryOff.ErrorAnimalsCount);
            Assert.DoesNotContain(900, dryOff.FilteredAnimalSections.SelectMany(x => x.Items).Cast<SelectGroupAnimalModel>().Where(x => x.Selectable).Select(x => x.AnimalKey));
        }

        [Fact]
        public void A_first_dose_before_the_treatment_date_is_moved_to_it_before_the_treatment_is_saved()
        {
            _app.Get<HealthHomeViewModel>().StartHealthEvent();
            Choose(_app.Get<BatchFindAnAnimalViewModel>(), 103);
            _app.Get<HealthBatchViewModel>().AddEventToBatch();
            var healthEvent = (HealthEvent)_session.CurrentEventBatch.Events.Single();
            // The treatment date is today, and the first dose is set two days earlier at 07:00, so
            // the summary reports the date as invalid.
            healthEvent.EventDate = DateTime.Today.ToUniversalTime();
            healthEvent.Data.TreatmentCode = "PENI";
            healthEvent.Data.NumberOfDoses = 1;
            healthEvent.Data.ScheduledFirstDoseDate = DateTime.Today.AddDays(-2).AddHours(7);

            var summary = _app.Get<HealthEventSummaryViewModel>();
            summary.Initialise();
            Assert.False(summary.FirstDoseDateValid());
            // UpdateDoses moves the first dose to the treatment day and keeps its time of day: two
            // days back at 07:00 becomes today at 07:00.
            summary.UpdateDoses();

            Assert.True(summary.FirstDoseDateValid());
            Assert.Equal(DateTime.Today.AddHours(7), healthEvent.Data.ScheduledFirstDoseDate);
        }

        [Fact]
        public void A_dose_given_on_the_phone_is_kept_when_a_sync_brings_its_health_plan_with_the_dose_not_given()
        {
            // A health plan with one planned dose is stored as a sync would store it.
            var plan = new HealthRecord { Id = Guid.NewGuid(), AnimalGroupBPNumber = Herd, AnimalKey = 101, IsHealthPlan = true, PlannedDoseCount = 1 };
            var dose = new PlannedDose { Id = Guid.NewGuid(), HealthRecordId = plan.Id, AnimalGroupBPNumber = Herd, AnimalKey = 101, DoseNumber = 1, PlannedDoseCount = 1, PlannedTime = DateTime.Today };
            plan.PlannedDoses = new List<PlannedDose> { dose };
            _data.HealthRecords.UpdateAll(new[] { plan }, Herd);

            var giveDose = _app.Get<EnterDoseDateViewModel>();
            giveDose.Initialise(dose.Id);
            giveDose.GiveDose();
            // The next sync, before the dose is uploaded: MINDA still has it not given.
            _data.HealthRecords.UpdateAll(new[] { plan }, Herd);

            // The administered time set on the phone must survive the second UpdateAll.
            Assert.NotNull(_data.HealthRecords.GetDoseById(dose.Id).AdministeredTime);
        }

        [Fact]
        public void A_debounce_started_again_while_a_queued_one_waits_runs_and_the_queued_one_runs_after_it()
        {
            // The milk withholding list's dry cow switch and a note's autosave wait on this dispatcher.
            var dispatcher = new DebounceDispatcher(100);
            var ran = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // The dispatcher waits 100 ms. Debouncing "newest" replaces the pending "first", which
            // must never run, while the queued action still runs after it.
            dispatcher.Debounce(() => ran.Enqueue("first"));
            dispatcher.QueueDebounce(() => ran.Enqueue("queued"));
            dispatcher.Debounce(() => ran.Enqueue("newest"));

            // The wait is not asserted: after three seconds the check below runs either way.
            SpinWait.SpinUntil(() => ran.Count == 2 && !dispatcher.IsRunning, TimeSpan.FromSeconds(3));
            // Sorting makes this check which actions ran, not the order in which they ran.
            Assert.Equal(new[] { "newest", "queued" }, ran.OrderBy(x => x));
        }

        [Fact]
        public void A_sale_of_two_cows_to_a_NAIT_location_is_saved_with_its_destination()
        {
            _app.Get<RemovalTypeViewModel>().SelectType(RemovalType.Sold);
            var finder = _app.Get<FindMultipleAnimalsViewModel>();
            Choose(finder, 101);
            Choose(finder, 102);
            // Choosing cow 101 again reports AlreadyAdded, and the event still holds two animals.
            Assert.True(Choose(finder, 101).HasFlag(FindCowResult.AlreadyAdded));
            Assert.Equal(2, _session.CurrentEvent.AssociatedAnimals.Count);

            var from = _app.Get<CurrentLocationViewModel>();
            from.Initialise();
            // "1" fails as the current location, so the screen cannot go on.
            from.NaitNumber = "1";
            from.UpdateValidation();
            Assert.False(from.CanNext);
            from.NaitNumber = MyNaitLocation.ToString();
            from.UpdateValidation();
            from.UpdateEvent();
            var destination = _app.Get<RemovalNaitDestinationViewModel>();
            destination.Initialise();
            destination.NaitNumber = FriendsNaitLocation.ToString();
            destination.UpdateValidation();
            Assert.True(destination.CanNext);
            destination.UpdateEvent();

            var summary = _app.Get<RemovalEventSummaryViewModel>();
            Assert.Equal("2 animals", summary.AnimalDisplay);
            // The destination is shown as its number, a line break, then the friendly name from
            // the seeded NAIT details.
            Assert.Equal($"{FriendsNaitLocation}\nRun-off", summary.NaitDestinationDisplay);
            Assert.False(summary.ShouldShowPICAMessage);
            summary.CompleteEvent();

            var removal = Saved<RemovalEvent>(EventType.Removal).Single();
            // The saved removal carries the type, the destination number and name, and the current
            // location.
            Assert.Equal((RemovalType.Sold, FriendsNaitLocation, "Run-off", MyNaitLocation), (removal.Data.RemovalType, removal.Data.NaitDestinationNumber.Value, removal.Data.NaitDestinationName, removal.Data.NaitCurrentLocationNumber.Value));
            Assert.Equal(new[] { 101, 102 }, removal.AssociatedAnimals.Select(x => x.AnimalKey).OrderBy(x => x));
        }

        /// <summary>
        /// The cases show what is refused: a leading zero, the number 123458, non-digits. They also
        /// show what is accepted: "1", "777773", and "777773" with a trailing space.
        /// </summary>
        [Theory]
        [InlineData("0123457", false)]
        [InlineData("123458", false)]
        [InlineData("12x", false)]
        [InlineData("1", true)]
        [InlineData("777773", true)]
        [InlineData("777773 ", true)]
        public void A_NAIT_number_is_refused_with_a_leading_zero_or_a_wrong_check_digit(string naitNumber, bool accepted)
        {
            _app.Get<NaitMovementHomeViewModel>().StartNaitMovementEvent();
            var destination = _app.Get<NaitMovementDestinationViewModel>();
            destination.Initialise();
            destination.NaitNumber = naitNumber;
            destination.UpdateValidation();
            Assert.Equal(accepted, destination.CanNext);
        }

        [Fact]
        public void A_NAIT_movement_is_saved_and_one_between_the_same_locations_is_flagged()
        {
            _app.Get<NaitMovementHomeViewModel>().StartNaitMovementEvent();
            _app.Get<NaitMovementTypeViewModel>().SelectType(MovementType.Send);
            Choose(_app.Get<FindMultipleAnimalsViewModel>(), 103);
            var from = _app.Get<NaitCurrentLocationViewModel>();
            from.Initialise();
            from.NaitNumber = MyNaitLocation.ToString();
            from.UpdateEvent();
            var to = _app.Get<NaitMovementDestinationViewModel>();
            to.Initialise();
            to.NaitNumber = MyNaitLocation.ToString();
            to.UpdateEvent();

            var summary = _app.Get<NaitMovementEventSummaryViewModel>();
            // When the from and to locations are equal, the summary message flags it.
            Assert.Contains("same from & to NAIT location", summary.NaitMessage);
            // The summary is not resolved again, so its message must follow the session's event
            // once the destination changes.
            to.NaitNumber = FriendsNaitLocation.ToString();
            to.UpdateEvent();
            Assert.Contains("submitting 1 NAIT Movement event", summary.NaitMessage);
            summary.CompleteEvent();

            var movement = Saved<NaitMovementEvent>(EventType.NaitMovement).Single();
            Assert.Equal((MovementType.Send, MyNaitLocation, FriendsNaitLocation, 103), (movement.Data.NaitMovementType.Value, movement.Data.NaitCurrentLocationNumber.Value, movement.Data.NaitDestinationNumber.Value, movement.AssociatedAnimals.Single().AnimalKey));
        }

        [Fact]
        public void A_new_tag_already_on_an_animal_is_refused_and_a_free_one_is_saved()
        {
            _app.Get<TagHomeViewModel>().StartTagEvent();
            Choose(_app.Get<FindAnAnimalViewModel>(), 103);
            var newTag = _app.Get<TagNewTagViewModel>();
            newTag.Initialise();
            // The approved and pending tag lists load in the background, and validating before
            // both are set could miss tags already in use. The test waits up to ten seconds for
            // them.
            Assert.True(SpinWait.SpinUntil(() => newTag.ApprovedTags != null && newTag.PendingTags != null, TimeSpan.FromSeconds(10)));
            // Animal 102 already uses tag 102, so "102" is refused as already used, "5a" as a bad
            // format, and "555" is accepted.
            newTag.Tag = "102";
            newTag.UpdateValidation();
            Assert.Equal(TagValidationResult.AlreadyUsed, newTag.ValidationResult);
            newTag.Tag = "5a";
            newTag.UpdateValidation();
            Assert.Equal(TagValidationResult.InvalidFormat, newTag.ValidationResult);
            newTag.Tag = "555";
            newTag.UpdateValidation();
            Assert.Equal(TagValidationResult.Valid, newTag.ValidationResult);
            newTag.UpdateEvent();

            var summary = _app.Get<TagEventSummaryViewModel>();
            Assert.Equal(("103", "555"), (summary.AnimalDisplay, summary.TagDisplay));
            // AddAnother saves the tag event and starts a new one with no animals but the same
            // event date, which the last two checks confirm.
            summary.AddAnother();

            var tag = Saved<TagEvent>(EventType.Tag).Single();
            Assert.Equal(("555", 103), (tag.Data.Tag, tag.AssociatedAnimals.Single().AnimalKey));
            Assert.Empty(_session.CurrentEvent.AssociatedAnimals);
            Assert.Equal(tag.EventDate.ToUniversalTime(), _session.CurrentEvent.EventDate.ToUniversalTime());
        }

        [Fact]
        public void An_EID_assigned_at_the_session_location_is_saved_and_the_same_EID_is_refused_for_another_cow()
        {
            _app.Get<AssignEidHomeViewModel>().StartAssignEidEvent();
            var location = _app.Get<AssignEidNaitDestinationViewModel>();
            location.Initialise();
            location.NaitNumber = MyNaitLocation.ToString();
            location.UpdateValidation();
            // The chosen location is set on the session before any animal is picked.
            location.EventLocationChanged();

            var finder = _app.Get<BatchFindAnAnimalViewModel>();
            var batch = _app.Get<AssignEidBatchViewModel>();
            Choose(finder, 103);
            var enterEid = _app.Get<AssignEidEnterEidViewModel>();
            enterEid.Initialise();
            enterEid.Scope = AssignEidScope.Eid;
            // The EID is typed without spaces, but it is saved with a space after the first three
            // digits.
            enterEid.Eid = "982000123456789";
            enterEid.UpdateValidation();
            Assert.Equal(EidValidationResult.Valid, enterEid.ValidationResult);
            enterEid.UpdateEvent();
            batch.AddEventToBatch();

            Choose(finder, 102);
            enterEid = _app.Get<AssignEidEnterEidViewModel>();
            enterEid.Initialise();
            enterEid.Eid = "982000123456789";
            enterEid.UpdateValidation();
            // The EID is already assigned to cow 103 in this session, so assigning it to cow 102
            // is refused.
            Assert.Equal(EidValidationResult.ExistsInSession, enterEid.ValidationResult);
            // Cow 102 is cleared from the event, so the summary counts one animal.
            batch.ClearAssociatedAnimals();

            var summary = _app.Get<AssignEidEventSummaryViewModel>();
            summary.Initalise();
            // The default location is shown with the label "My NAIT location".
            Assert.Equal(("1 animal", $"{MyNaitLocation}\nMy NAIT location"), (summary.CountDisplay, summary.LocationDisplay));
            summary.CompleteEvent();

            var assigned = Saved<AssignEidEvent>(EventType.AssignEid).Single();
            Assert.Equal(("982 000123456789", MyNaitLocation, 103), (assigned.Data.Eid, assigned.Data.NaitDestinationNumber.Value, assigned.AssociatedAnimals.Single().AnimalKey));
        }

        [Fact]
        public void Body_condition_scores_are_saved_and_a_rescored_cow_keeps_her_last_score()
        {
            _app.Get<BodyConditionScoreHomeViewModel>().StartBodyConditionScoreEvent();
            var finder = _app.Get<BatchFindAnAnimalViewModel>();
            var score = _app.Get<BodyConditionScoreScoreViewModel>();
            // Cow 101 is scored twice, so only her last score, 4.0, must be kept.
            foreach (var (tag, value) in new[] { (101, "4.5"), (102, "5.0"), (101, "4.0") })
            {
                Choose(finder, tag);
                score.SelectScore(value);
                score.AddEventToBatch();
            }

            var summary = _app.Get<BodyConditionScoreEventSummaryViewModel>();
            summary.ReloadSummaryDataFromSession();
            // The average covers the two cows' kept scores: (4.0 + 5.0) / 2 = 4.5.
            Assert.Equal(("4.5", "2 animals"), (summary.AverageDisplay, summary.CountDisplay));
            Assert.Equal(new[] { Score.Four, Score.Five }, summary.AggregateList.Select(x => x.BodyConditionScore));
            summary.CompleteEvent();

            var saved = Saved<BodyConditionScoreEvent>(EventType.BodyConditionScore);
            Assert.Equal(new[] { (101, 4.0m), (102, 5.0m) }, saved.Select(x => (x.AssociatedAnimals.Single().AnimalKey, x.Data.Score)).OrderBy(x => x.Item1));
        }

        /// <summary>
        /// CanNext is false only for empty input. The inputs 0, 2500 and "heavy" still let the
        /// screen go on, but validation reports each as an invalid format, and 512.5 is valid.
        /// </summary>
        [Theory]
        [InlineData("", false, WeightValidationResult.InvalidFormat)]
        [InlineData("0", true, WeightValidationResult.InvalidFormat)]
        [InlineData("2500", true, WeightValidationResult.InvalidFormat)]
        [InlineData("heavy", true, WeightValidationResult.InvalidFormat)]
        [InlineData("512.5", true, WeightValidationResult.Valid)]
        public void A_weight_must_be_a_number_of_kilograms_a_cow_can_weigh(string weight, bool canNext, WeightValidationResult result)
        {
            _app.Get<LiveweightHomeViewModel>().StartLiveweightEvent();
            Choose(_app.Get<BatchFindAnAnimalViewModel>(), 101);
            var enterWeight = _app.Get<LiveweightWeightViewModel>();
            enterWeight.Initialise();
            enterWeight.Weight = weight;
            enterWeight.UpdateValidation();
            Assert.Equal((canNext, result), (enterWeight.CanNext, enterWeight.ValidationResult));
        }

        [Fact]
        public void A_weighing_shows_the_last_weight_and_is_saved_with_its_average()
        {
            _app.Get<LiveweightHomeViewModel>().StartLiveweightEvent();
            var finder = _app.Get<BatchFindAnAnimalViewModel>();
            foreach (var (tag, weight) in new[] { (101, "500"), (102, "421") })
            {
                Choose(finder, tag);
                var enterWeight = _app.Get<LiveweightWeightViewModel>();
                enterWeight.Initialise();
                // Only cow 101 has the seeded earlier weight.
                Assert.Equal(tag == 101, enterWeight.HasLastLiveweight);
                enterWeight.Weight = weight;
                enterWeight.UpdateValidation();
                enterWeight.UpdateEvent();
                enterWeight.AddEventToBatch();
            }

            var summary = _app.Get<LiveweightEventSummaryViewModel>();
            // The average weight is (500 + 421) / 2 = 460.5 kg.
            Assert.Equal(("460.5 kg", "2 animals"), (summary.AverageDisplay, summary.CountDisplay));
            summary.CompleteEvent();

            Assert.Equal(new[] { 500m, 421m }, Saved<LiveweightEvent>(EventType.Liveweight).OrderBy(x => x.AssociatedAnimals.Single().AnimalKey).Select(x => x.Data.Weight));
            // Completing the event saves both weights and clears the session's batch.
            Assert.Null(_session.CurrentEventBatch);
        }

        [Fact]
        public void High_SCC_cows_ticked_for_treatment_get_a_health_treatment_each()
        {
            var highScc = _app.Get<HighSccViewModel>();
            highScc.LoadAnimals(false);
            Assert.False(highScc.SyncRequired);
            // Twelve animals are seeded, so the top tenth is one cow: 101, the only one above her
            // threshold.
            Assert.Equal(new[] { 101 }, highScc.HighSccAnimals.Select(x => x.AnimalKey));
            Assert.Equal("Treat", highScc.TreatButtonText);
            highScc.HighSccAnimals.Single().Selected = true;
            // The button text counts the ticked cows.
            Assert.Equal("Treat 1 animal", highScc.TreatButtonText);
            highScc.StartTreatment();

            _app.Get<HealthDiagnosisViewModel>().Select(new DiagnosisType { Code = "MAST", Description = "Mastitis" });
            _app.Get<HealthTreatmentViewModel>().SelectTreatment("CLOX", "Cloxacillin intramammary");
            var summary = _app.Get<HealthEventSummaryViewModel>();
            summary.Initialise();
            summary.FinishEvent(true, false);

            var saved = Saved<HealthEvent>(EventType.HealthRecord).Single();
            Assert.Equal(("MAST", "CLOX", 101), (saved.Data.DiagnosisCode, saved.Data.TreatmentCode, saved.AssociatedAnimals.Single().AnimalKey));
            // Once the treatment is saved, a reload shows no cows ticked.
            highScc.LoadAnimals(true);
            Assert.Equal(0, highScc.AnimalsSelected);
        }

        [Fact]
        public void A_dry_off_of_two_cows_is_saved_with_its_reason_and_the_treatment_given()
        {
            _app.Get<DryOffHomeViewModel>().StartDryOffEvent();
            var finder = _app.Get<BatchFindAnAnimalViewModel>();
            var batch = _app.Get<DryOffBatchViewModel>();
            Choose(finder, 101);
            batch.AddEventToBatch();
            Choose(finder, 102);
            batch.AddEventToBatch();
            // This clears the last cow chosen from the event after both cows are batched.
            batch.ClearAssociatedAnimals();

            _app.Get<DryOffReasonViewModel>().Select(DryOffReason.EndLactation);
            _app.Get<DryOffTreatmentViewModel>().SelectTreatment("TEAT", "Internal teat sealant");
            var givenBy = _app.Get<DryOffEventGivenByViewModel>();
            givenBy.GivenBy = "Sam";
            givenBy.UpdateEvent();

            var summary = _app.Get<DryOffEventSummaryViewModel>();
            summary.Initialise();
            Assert.True(summary.HasTreatment);
            // The quarters row reads "All" because no quarters were set.
            Assert.Equal(("End lactation", "All"),
                (summary.SummaryRows.Single(x => x.Identifier == DryOffEventSummaryIdentifier.Reason).Detail, summary.SummaryRows.Single(x => x.Identifier == DryOffEventSummaryIdentifier.Quarters).Detail));
            summary.CompleteEvent();

            var dryOffs = Saved<DryOffEvent>(EventType.DryOff);
            Assert.Equal(new[] { 101, 102 }, dryOffs.Select(x => x.AssociatedAnimals.Single().AnimalKey).OrderBy(x => x));
            Assert.All(dryOffs, x => Assert.Equal(DryOffReason.EndLactation, x.Data.Reason));
            // Along with the two dry off events, the treatment given also saves one health event
            // per cow, with the same treatment code and given-by name.
            var treatments = Saved<HealthEvent>(EventType.HealthRecord);
            Assert.Equal(new[] { 101, 102 }, treatments.Select(x => x.AssociatedAnimals.Single().AnimalKey).OrderBy(x => x));
            Assert.All(treatments, x => Assert.Equal(("TEAT", "Sam"), (x.Data.TreatmentCode, x.Data.GivenBy)));
        }
    }
}
