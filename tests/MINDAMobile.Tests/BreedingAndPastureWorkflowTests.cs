/*
 * Each test gets a fresh SQLite file seeded with one herd, two female animals, one calving for the
 * first animal, and one farm with two paddocks, plus a container the constructor fills by hand.
 * Tests resolve view models one step at a time in the order the screens run. The steps share state
 * only through the single ApplicationSession and the database, so each step sees what earlier
 * steps put on the session. Assertions read the saved rows back through DataContext, and Dispose
 * removes the temp folder.
 */
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using SQLite;
using TinyIoC;
using Xunit;

namespace MINDAMobile.Tests;

/// <summary>
/// The calving, mating, heat, pregnancy diagnosis and pasture cover workflows through their view models,
/// resolved from the app's container the way SharedBootstrapper registers them, on a SQLite file of their own.
/// </summary>
// The app's container and IoC are static: tests that set them up run one at a time.
[Collection("App container")]
public class BreedingAndPastureWorkflowTests : IDisposable
{
    /// <summary>
    /// The herd number that every seeded animal and every event query uses.
    /// </summary>
    private const string HerdBp = "30012345";
    private const int DamKey = 1001;
    private const int FarmId = 7;

    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temp folder and database
    /// file.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("minda-breeding-").FullName;
    /// <summary>
    /// TinyIoC's Register replaces an existing registration of the same type, so the registrations
    /// below override those an earlier test left in this shared container.
    /// </summary>
    private readonly TinyIoCContainer _container = TinyIoCContainer.Current;
    private readonly ApplicationSession _session = new ApplicationSession();
    private readonly DataContext _data;

    public BreedingAndPastureWorkflowTests()
    {
        var database = new TestApp.Database(Path.Combine(_folder, "minda.db"));
        // Tables and seed rows are written on a connection that is closed before the container is
        // set up, so DataContext reads them from the file.
        using (var connection = database.CreateDatabaseConnection())
        {
            CreateTables(connection);
            // The only herd row, which the constructor's Single call depends on.
            connection.Insert(new Herd { AnimalGroupBPNumber = HerdBp, Name = "ABCD", RecordPermission = true, HasAccess = true });
            connection.Insert(new Animal { AnimalKey = DamKey, AnimalGroupBPNumber = HerdBp, ManagementNumber = 101, BirthId = "ABCD-20-101", Sex = Sex.Female });
            connection.Insert(new Animal { AnimalKey = 1002, AnimalGroupBPNumber = HerdBp, ManagementNumber = 102, BirthId = "ABCD-26-7", Sex = Sex.Female });
            connection.Insert(new Calving { AnimalKey = DamKey, CalvingDate = DateTime.Today.AddYears(-1) });
            connection.Insert(new Farm { ID = FarmId, Name = "Kowhai", OwnerName = "S Walker", HasAccess = true, RecordPermission = true });
            // Walk orders 1 and 2 make the pasture walk go from P1 to P2. Areas 2.5 and 3 make the
            // area sort put P2 before P1.
            connection.Insert(new Paddock { ID = 71, FarmId = FarmId, Name = "P1", WalkOrder = 1, Area = 2.5m, InRotation = true });
            connection.Insert(new Paddock { ID = 72, FarmId = FarmId, Name = "P2", WalkOrder = 2, Area = 3m, InRotation = true });
        }

        // Points the app's static IoC at this same container, so code that resolves through IoC
        // gets these registrations.
        IoC.SetContainer(_container);
        _container.Register<IDatabaseDefinition>(database);
        _container.Register<ISettingsService>(new TestApp.Settings());
        _container.Register<ILogService>(new TestApp.Log());
        // The phone registers its analytics providers; these tests record with none.
        _container.Register<IEnumerable<IAnalyticsProvider>>(Array.Empty<IAnalyticsProvider>());
        // As singletons, ApplicationSettings and DataContext are shared by every view model. A
        // SelectedFarmID set in a test is therefore seen by the view models resolved after it, and
        // _data reads the same store they write.
        _container.Register<ApplicationSettings>().AsSingleton();
        _container.Register<DataContext>().AsSingleton();
        // The factory returns this test's own session on every resolve, so tests can set
        // CurrentHerd and read CurrentEvent on it directly.
        _container.Register<ApplicationSession>((container, overloads) => _session);
        _container.Register<ITroubleshootingSupportService, TroubleshootingSupportService>();
        _container.Register<IUserAgentService, UserAgentService>().AsSingleton();
        _container.Register<FindAnAnimalViewModel>();
        _container.Register<FindMultipleAnimalsViewModel>();
        _container.Register<CalvingHomeViewModel>();
        _container.Register<CalfSexViewModel>();
        _container.Register<CalfFateViewModel>();
        _container.Register<CalfIdViewModel>();
        _container.Register<TempTagIdViewModel>();
        _container.Register<AssistanceViewModel>();
        _container.Register<CalvingSummaryViewModel>();
        _container.Register<ResolveTempTagsViewModel>();
        _container.Register<SelectMatingTaskViewModel>();
        _container.Register<SelectProductViewModel>();
        _container.Register<EnterBullCodeViewModel>();
        _container.Register<EnterSemenBatchViewModel>();
        _container.Register<MatingEventSummaryViewModel>();
        _container.Register<HeatHomeViewModel>();
        _container.Register<HeatFindAnimalsViewModel>();
        _container.Register<HeatEventSummaryViewModel>();
        _container.Register<PregnancyDiagnosisHomeViewModel>();
        _container.Register<BatchFindAnAnimalViewModel>();
        _container.Register<PregnancyDiagnosisDiagnosisViewModel>();
        _container.Register<PregnancyDiagnosisEventSummaryViewModel>();
        _container.Register<PastureHomeViewModel>();
        _container.Register<EnterPastureCoverViewModel>();

        _data = _container.Resolve<DataContext>();
        // Single throws unless exactly the seeded herd is present; every workflow needs a current
        // herd.
        _session.CurrentHerd = _data.Herds.GetAll().Single();
    }

    public void Dispose()
    {
        // Removes the folder recursively, database file included.
        Directory.Delete(_folder, true);
    }

    private T Get<T>() where T : class => _container.Resolve<T>();

    /// <summary>Looks the animal up by its tag, as the animal steps do, and adds it to the event under way.</summary>
    private void ChooseByTag<T>(T finder, string tag) where T : FindAnAnimalViewModel
    {
        // Setting the scope to Tag makes the lookup treat CowNumber as a tag.
        finder.Scope = LookupScope.Tag;
        finder.CowNumber = tag;
        var result = finder.GetFindAnimalResult();
        // Only the NotFound bit is checked; other flags in the result are allowed.
        Assert.False(result.HasFlag(FindCowResult.NotFound));
        // Adds the found animal to the event under way on the session.
        finder.UpdateEvent();
    }

    [Fact]
    public void A_temp_tagged_calf_is_held_until_resolved_then_saved_for_upload()
    {
        var home = Get<CalvingHomeViewModel>();
        home.StartCalvingEvent();
        ChooseByTag(Get<FindAnAnimalViewModel>(), "101");

        // Choosing a temp tag routes the flow from the calf-sex screen to the temp-tag screen, as
        // the next assertion checks.
        Get<CalfSexViewModel>().MarkAsTempTag();
        Assert.Equal(EventScreen.CalvingTempTagId, CustomNavigationHelper.GetNextScreen(EventScreen.CalvingCalfSex, false));
        var tempTag = Get<TempTagIdViewModel>();
        tempTag.Event.Data.TemporaryTagIdAlphanumeric = "T12";
        Assert.False(tempTag.IsDuplicateTempTag("T12"));
        Assert.Equal(EventScreen.CalvingSummary, CustomNavigationHelper.GetNextScreen(EventScreen.CalvingTempTagId, false));
        // Completing with a temp tag keeps the calving back. It counts in the temp-tags button
        // label and is left out of the recent calvings list.
        Get<CalvingSummaryViewModel>().CompleteCalving(false);

        home.LoadRecentCalvingEvents();
        Assert.Equal("Temp tags (1)", home.TempTagsButtonLabel);
        Assert.Empty(home.RecentCalvingEvents);

        var resolve = Get<ResolveTempTagsViewModel>();
        resolve.LoadTempTagCalvings();
        // One group with one calving; selecting it lets the following screens complete that same
        // event.
        resolve.SelectCalvingEvent(resolve.TempTagCalvings.Single().Calvings.Single().Event);
        Get<CalfSexViewModel>().MarkAsHeifer();
        Get<CalfFateViewModel>().MarkAsReared();
        Assert.Equal(EventScreen.CalvingCalfBirthId, CustomNavigationHelper.GetNextScreen(EventScreen.CalvingCalfFate, true));
        var calfId = Get<CalfIdViewModel>();
        calfId.Initialise();
        calfId.BirthIdPrefix = "ABCD";
        calfId.BirthIdYear = 26;
        // Prefix ABCD, year 26 and sequence 8 give the birth ID "ABCD-26-8" checked below. Animal
        // 1002 holds "ABCD-26-7", so 8 is free.
        calfId.BirthIdSequence = 8;
        Assert.True(calfId.IsBirthIDValid);
        Assert.False(calfId.IsDuplicateCalfID);
        calfId.Update();
        Get<AssistanceViewModel>().Update(AssistanceLevel.None);
        var summary = Get<CalvingSummaryViewModel>();
        summary.CompleteCalving(false);

        // Once the only temp-tagged calving is resolved, none remain. The event is saved
        // ReadyForUpload with the dam, the calf's details and its temp tag kept.
        Assert.False(summary.TempTagsRemaining);
        var saved = _data.AnimalEvents.GetAllCalvingEvents(HerdBp).Single();
        Assert.Equal(EventStatus.ReadyForUpload, saved.Status);
        Assert.Equal(DamKey, saved.AssociatedAnimals.Single().AnimalKey);
        Assert.Equal("ABCD-26-8", saved.Data.BirthId);
        Assert.Equal(CalfSex.Heifer, saved.Data.CalfSex);
        Assert.Equal("T12", saved.Data.TemporaryTagIdAlphanumeric);
    }

    [Fact]
    public void A_temp_tag_or_calf_ID_already_in_use_is_refused()
    {
        // Passing the dam's key starts the calving with that animal, without the find step.
        Get<CalvingHomeViewModel>().StartCalvingEvent(DamKey);
        Get<CalfSexViewModel>().MarkAsTempTag();
        Get<TempTagIdViewModel>().Event.Data.TemporaryTagIdAlphanumeric = "T12";
        Get<CalvingSummaryViewModel>().CompleteCalving(false);

        Get<CalvingHomeViewModel>().StartCalvingEvent(DamKey);
        var tempTag = Get<TempTagIdViewModel>();
        // The lower-case "t12" is reported as a duplicate of the saved "T12", and the dialog
        // message quotes the text as entered.
        Assert.True(tempTag.IsDuplicateTempTag("t12"));
        Assert.Contains("t12", tempTag.DuplicateTempTagDialog.Message);

        var calfId = Get<CalfIdViewModel>();
        calfId.BirthIdPrefix = "ABCD";
        calfId.BirthIdYear = 26;
        // "ABCD-26-7" is the seeded birth ID of animal 1002, so it is reported as a duplicate.
        calfId.BirthIdSequence = 7;
        Assert.True(calfId.IsDuplicateCalfID);
        // A prefix containing a digit, "AB1", does not make a valid birth ID.
        calfId.BirthIdPrefix = "AB1";
        Assert.False(calfId.IsBirthIDValid);
    }

    [Fact]
    public void An_AI_mating_is_saved_with_its_product_bull_and_batch()
    {
        // The DIY mating task is saved with event type DIYMating, as asserted below.
        Get<SelectMatingTaskViewModel>().SelectTask(MatingTask.RecordDIYMating);
        Get<SelectProductViewModel>().UpdateEvent(Product.DaughterProven);
        var bull = Get<EnterBullCodeViewModel>();
        bull.Initialise();
        // The six-digit code "123456" passes and is stored as the number 123456; the next test
        // shows "012345", with a leading zero, refused.
        bull.BullCode = "123456";
        Assert.True(bull.IsBullCodeValid());
        bull.UpdateEvent();
        var batch = Get<EnterSemenBatchViewModel>();
        batch.Initialise();
        // "XY123" passes, while "X12" is refused in the next test.
        batch.SemenBatchCode = "XY123";
        Assert.True(batch.IsBatchCodeValid);
        batch.UpdateEvent();
        var cows = Get<FindMultipleAnimalsViewModel>();
        ChooseByTag(cows, "101");
        // The entry box is cleared after the cow is chosen; Next is still allowed because the
        // chosen cow stays on the event.
        cows.CowNumber = "";
        Assert.True(cows.CanNext);

        var summary = Get<MatingEventSummaryViewModel>();
        Assert.Equal("101", summary.CowDisplay);
        Assert.Equal("XY123", summary.SemenBatchDisplay);
        summary.CompleteEvent();

        var saved = _data.AnimalEvents.GetAllMatingEvents(HerdBp).Single();
        Assert.Equal(EventType.DIYMating, saved.EventType);
        Assert.Equal(EventStatus.ReadyForUpload, saved.Status);
        Assert.Equal(Product.DaughterProven, saved.Data.Product);
        Assert.Equal(123456, saved.Data.BullCode);
        Assert.Equal(DamKey, saved.AssociatedAnimals.Single().AnimalKey);
        // Completing the event clears it from the session.
        Assert.Null(_session.CurrentEvent);
    }

    [Fact]
    public void A_bull_code_or_semen_batch_in_the_wrong_format_is_refused()
    {
        Get<SelectMatingTaskViewModel>().SelectTask(MatingTask.RecordDIYMating);
        Get<SelectProductViewModel>().UpdateEvent(Product.DaughterProven);

        var bull = Get<EnterBullCodeViewModel>();
        bull.BullCode = "012345";
        Assert.False(bull.IsBullCodeValid());

        var batch = Get<EnterSemenBatchViewModel>();
        batch.SemenBatchCode = "X12";
        Assert.False(batch.IsBatchCodeValid);
    }

    [Fact]
    public void A_heat_of_two_animals_is_saved_as_one_event()
    {
        Get<HeatHomeViewModel>().StartHeatEvent();
        var finder = Get<HeatFindAnimalsViewModel>();
        ChooseByTag(finder, "101");
        // Both animals go onto the single heat event under way, which the summary shows as "2
        // animals".
        ChooseByTag(finder, "102");

        var summary = Get<HeatEventSummaryViewModel>();
        Assert.Equal("2 animals", summary.AnimalDisplay);
        summary.CompleteEvent();

        var home = Get<HeatHomeViewModel>();
        home.LoadRecentEvents();
        Assert.Equal("2 unsent events", home.UnsentEventsMessage);
        var saved = _data.AnimalEvents.GetAllHeatEvents(HerdBp).Single();
        // Sorted by key, so the assertion does not depend on the order the associations are stored
        // in.
        Assert.Equal(new[] { DamKey, 1002 }, saved.AssociatedAnimals.Select(x => x.AnimalKey).OrderBy(x => x));
    }

    [Fact]
    public void A_pregnancy_diagnosis_is_saved_from_the_session_batch()
    {
        Get<PregnancyDiagnosisHomeViewModel>().StartPregnancyDiagnosisEvent();
        ChooseByTag(Get<BatchFindAnAnimalViewModel>(), "101");
        var diagnosis = Get<PregnancyDiagnosisDiagnosisViewModel>();
        diagnosis.Initialise();
        diagnosis.Diagnosis = PregnancyDiagnosis.Pregnant;
        diagnosis.AgeUnit = PregnancyDiagnosisInterval.Week;
        diagnosis.Age = "8";
        // Validation is run before CanNext is read, because CanNext reflects the last validation.
        diagnosis.UpdateValidation(true);
        Assert.True(diagnosis.CanNext);
        diagnosis.UpdateEvent();
        // Puts the diagnosed event onto the session's batch, which the summary then reloads from.
        diagnosis.AddEventToBatch();

        var summary = Get<PregnancyDiagnosisEventSummaryViewModel>();
        summary.ReloadSummaryDataFromSession();
        Assert.Equal("1", summary.CountDisplay);
        summary.CompleteEvent();

        var saved = _data.AnimalEvents.GetAllPregnancyDiagnosisEvents(HerdBp).Single();
        Assert.Equal(PregnancyDiagnosis.Pregnant, saved.Data.Diagnosis);
        // The age is stored as the entered number, 8, with the unit kept apart.
        Assert.Equal(8, saved.Data.Age);
        Assert.Equal(DamKey, saved.AssociatedAnimals.Single().AnimalKey);
    }

    [Fact]
    public void A_foetal_age_outside_the_diagnosable_range_is_refused()
    {
        Get<PregnancyDiagnosisHomeViewModel>().StartPregnancyDiagnosisEvent();
        ChooseByTag(Get<BatchFindAnAnimalViewModel>(), "101");
        var diagnosis = Get<PregnancyDiagnosisDiagnosisViewModel>();
        diagnosis.Initialise();
        diagnosis.Diagnosis = PregnancyDiagnosis.Pregnant;
        diagnosis.AgeUnit = PregnancyDiagnosisInterval.Day;
        // 400 days is outside the diagnosable range, so validation blocks Next and sets a message.
        diagnosis.Age = "400";
        diagnosis.UpdateValidation(true);

        Assert.False(diagnosis.CanNext);
        Assert.NotEmpty(diagnosis.ValidationMessage);
    }

    [Fact]
    public void A_pasture_cover_walk_saves_each_paddock_cover_for_upload()
    {
        // Set on the singleton settings so the walk and home view models use this farm.
        Get<ApplicationSettings>().SelectedFarmID = FarmId;
        var walk = Get<EnterPastureCoverViewModel>();
        walk.LoadPaddocks(DateTime.Today);
        // Starts at paddock 71, P1. Next stores its cover of 2450 and moves to P2, walk order 2,
        // whose cover SaveCurrentPasture stores.
        walk.SetCurrentPaddock(71);
        walk.PastureCover = "2450";
        walk.Next();
        Assert.Equal("P2", walk.Title);
        walk.PastureCover = "2600";
        walk.SaveCurrentPasture();

        Assert.Equal("2 unsent pasture covers", Get<PastureHomeViewModel>().GetBannerText());
        var covers = _data.PastureCovers.GetPastureCovers(FarmId, DateTime.Today);
        // Ordered by paddock ID, 71 then 72, to match the order the covers were entered.
        Assert.Equal(new decimal?[] { 2450, 2600 }, covers.OrderBy(x => x.PaddockId).Select(x => x.Cover));
    }

    [Fact]
    public void The_paddock_summary_sorted_by_area_lists_the_largest_paddock_first()
    {
        Get<ApplicationSettings>().SelectedFarmID = FarmId;
        _session.CurrentFarm = _data.Farms.Get(FarmId);
        var home = Get<PastureHomeViewModel>();
        // Sorting by area sets the descending flag, so P2 (area 3) comes before P1 (area 2.5).
        home.SortSummaryBy(ApplicationSettings.SortOrder.Area);
        Assert.True(home.SummarySortedByAreaDesc);
        home.LoadFarmWalk(DateTime.Today);

        Assert.Equal(new[] { "P2", "P1" }, home.Summary.Paddocks.Select(x => x.Name));
    }

    /// <summary>
    /// The file starts empty, so the tables are created before the seed rows are inserted.
    /// </summary>
    private static void CreateTables(SQLiteConnection connection)
    {
        connection.CreateTable<Herd>();
        connection.CreateTable<Animal>();
        connection.CreateTable<Mating>();
        connection.CreateTable<Heat>();
        connection.CreateTable<Calving>();
        connection.CreateTable<HealthRecord>();
        connection.CreateTable<RecentAnimal>();
        connection.CreateTable<SemenBatch>();
        connection.CreateTable<CowToMate>();
        connection.CreateTable<Contract>();
        connection.CreateTable<CustomAttribute>();
        connection.CreateTable<PastureCover>();
        connection.CreateTable<Farm>();
        connection.CreateTable<Paddock>();
        connection.CreateTable<Liveweight>();
        connection.CreateTable<BodyConditionScore>();
        connection.CreateTable<AnimalEvent>();
        connection.CreateTable<AssociatedCow>();
        connection.CreateTable<NaitDetails>();
        connection.CreateTable<NaitLocation>();
        connection.CreateTable<LastSyncStatus>();
        connection.CreateTable<SavedEventBatch>();
        connection.CreateTable<EventLink>();
        connection.CreateTable<WearableEvent>();
        connection.CreateTable<TemporaryTagDeletion>();
        connection.CreateTable<HoldingPenEvent>();
    }

}
