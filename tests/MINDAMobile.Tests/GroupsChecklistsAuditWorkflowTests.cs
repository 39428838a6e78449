/*
 * Drives the groups, checklist, herd audit and NAIT-only screens' view models over a seeded
 * database: one herd with cows 101 and 103, which have EIDs, and cow 102, which has none. The
 * constructor registers the services and view models in TinyIoC's static container. One
 * ApplicationSession instance is shared, so a screen's current herd, checklist, group or audit
 * reaches the next view model resolved. The tests therefore resolve the view models in the order
 * the app navigates, and wait wherever a view model saves on the thread pool before they read the
 * database.
 */
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using AvailableEidDTO = DORVIREN.MINDAMobile.Core.WebService.DTO.AvailableEidDTO;
using MindaEnumDTO = DORVIREN.MINDAMobile.Core.WebService.DTO.MindaEnumDTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using SQLite;
using TinyIoC;
using Xunit;

namespace MINDAMobile.Tests;

/// <summary>
/// Groups, checklists, herd audits and NAIT-only registration through their view models, resolved from the app's
/// container the way SharedBootstrapper registers them, on a SQLite file of their own. The container is the app's one
/// static container, so these share a collection with the other workflow tests and never run alongside them.
/// </summary>
[Collection("App container")]
public class GroupsChecklistsAuditWorkflowTests : IDisposable
{
    private const string HerdBp = "30012345";
    private const string UserId = "1001";
    // EIDs are kept with a space before their last 12 digits; the wand reads them without.
    private const string Eid101 = "982 000000000101";
    private const string Eid103 = "982 000000000103";
    /// <summary>
    /// These are the kept EIDs with the space removed. ScannedUnknown matches no cow and nothing in
    /// the tag bucket.
    /// </summary>
    private const string Scanned101 = "982000000000101";
    private const string Scanned103 = "982000000000103";
    private const string ScannedUnknown = "982000000009999";
    /// <summary>
    /// No animal has this EID. Only the NAIT-only test adds it, as an available EID in the tag
    /// bucket.
    /// </summary>
    private const string BucketEid = "982 000000000201";
    private const string ScannedBucket = "982000000000201";

    /// <summary>
    /// CreateTempSubdirectory adds a random suffix to the prefix, so each test gets its own folder
    /// and database.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory("minda-groups-").FullName;
    /// <summary>
    /// This is the process-wide container. Each test's constructor registers the same types again,
    /// over what the previous test left there.
    /// </summary>
    private readonly TinyIoCContainer _container = TinyIoCContainer.Current;
    private readonly ApplicationSession _session = new ApplicationSession();
    private readonly DataContext _data;

    public GroupsChecklistsAuditWorkflowTests()
    {
        var database = new TestApp.Database(Path.Combine(_folder, "minda.db"));
        using (var connection = database.CreateDatabaseConnection())
        {
            CreateTables(connection);
            connection.Insert(new Herd { AnimalGroupBPNumber = HerdBp, Name = "ABCD", RecordPermission = true, HasAccess = true });
            // Cow 102 has no EID, so only its tag can find it. That lets the audits leave it
            // unscanned.
            connection.Insert(new Animal { AnimalKey = 101, AnimalGroupBPNumber = HerdBp, ManagementNumber = 101, BirthId = "ABCD-20-101", EId = Eid101, Sex = Sex.Female });
            connection.Insert(new Animal { AnimalKey = 102, AnimalGroupBPNumber = HerdBp, ManagementNumber = 102, BirthId = "ABCD-21-102", Sex = Sex.Female });
            connection.Insert(new Animal { AnimalKey = 103, AnimalGroupBPNumber = HerdBp, ManagementNumber = 103, BirthId = "ABCD-22-103", EId = Eid103, Sex = Sex.Female });
            // The NAIT location test later expects 12345 to be refused and this default, 12348, to
            // be accepted.
            connection.Insert(new NaitDetails { AnimalGroupBPNumber = HerdBp, Enrolled = true, DefaultNaitLocation = 12348 });
            connection.Insert(new MindaEnum(new MindaEnumDTO { Value = 1, Description = "Dairy" }, MindaEnumType.ProductionType));
        }

        IoC.SetContainer(_container);
        _container.Register<IDatabaseDefinition>(database);
        _container.Register<ISettingsService>(new TestApp.Settings());
        _container.Register<ILogService>(new TestApp.Log());
        // The phone registers its analytics providers; these tests record with none.
        _container.Register<IEnumerable<IAnalyticsProvider>>(Array.Empty<IAnalyticsProvider>());
        _container.Register<ITroubleshootingSupportService, TroubleshootingSupportService>();
        _container.Register<IUserAgentService, UserAgentService>().AsSingleton();
        _container.Register<ApplicationSettings>().AsSingleton();
        // As a singleton, _data and every view model share the same DataContext.
        _container.Register<DataContext>().AsSingleton();
        _container.Register<ApplicationSession>((container, overloads) => _session);
        _container.Register<GroupsHomeViewModel>();
        _container.Register<ManageGroupAnimalsViewModel>();
        _container.Register<ManageGroupsViewModel>();
        _container.Register<GroupNameViewModel>();
        _container.Register<ChecklistAnimalsCreateGroupsViewModel>();
        _container.Register<ChecklistsHomeViewModel>();
        _container.Register<ChecklistNameViewModel>();
        _container.Register<CreateChecklistAnimalsViewModel>();
        _container.Register<UseChecklistAnimalsViewModel>();
        _container.Register<ViewCompletedChecklistViewModel>();
        _container.Register<HerdAuditHomeViewModel>();
        _container.Register<HerdAuditNameViewModel>();
        _container.Register<HerdAuditSelectGroupViewModel>();
        _container.Register<HerdAuditAnimalsViewModel>();
        _container.Register<HerdAuditIDFoundViewModel>();
        _container.Register<HerdAuditIDNotFoundViewModel>();
        _container.Register<HerdAuditNotInGroupViewModel>();
        _container.Register<HerdAuditSummaryViewModel>();
        _container.Register<NaitOnlyHomeViewModel>();
        _container.Register<NaitOnlyRegisterViewModel>();
        _container.Register<NaitOnlyRegisterAnimalsViewModel>();
        _container.Register<NaitOnlyBirthDateViewModel>();
        _container.Register<NaitOnlyProductionTypeViewModel>();
        _container.Register<NaitOnlyLocationViewModel>();
        _container.Register<NaitOnlySummaryViewModel>();

        // The user ID is set before any view model is resolved.
        _container.Resolve<ApplicationSettings>().UserID = UserId;
        _data = _container.Resolve<DataContext>();
        // The one seeded herd is made the current herd, which the view models read from the
        // session.
        _session.CurrentHerd = _data.Herds.GetAll().Single();
    }

    public void Dispose()
    {
        Directory.Delete(_folder, true);
    }

    private T Get<T>() where T : class => _container.Resolve<T>();

    /// <summary>Waits for what a view model left to the thread pool (its saves, its filtering).</summary>
    private static void WaitFor(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(10);
        while (!done())
        {
            Assert.True(DateTime.Now < until, "timed out waiting for the view model's background work");
            Thread.Sleep(20);
        }
    }

    /// <summary>Looks the animal up by its tag, as the animal screens do.</summary>
    private static FindCowResult FindByTag(FindAnAnimalViewModel finder, string tag)
    {
        // The scope is set before the number, so the number is looked up as a tag.
        finder.Scope = LookupScope.Tag;
        finder.CowNumber = tag;
        return finder.GetFindAnimalResult();
    }

    /// <summary>Finds the animal by its tag and adds it, as the animal screens do when the lookup raises no error.</summary>
    private static void AddByTag(FindAnAnimalViewModel finder, Action<Animal> add, string tag)
    {
        var result = FindByTag(finder, tag);
        // FindCowResult is tested bit by bit with HasFlag. On failure the message shows the whole
        // result.
        Assert.False(result.HasFlag(FindCowResult.NotFound) || result.HasFlag(FindCowResult.AlreadyAdded), result.ToString());
        add(finder.Animal);
    }

    private Group AddGroup(string name, params int[] animalKeys)
    {
        // Uploaded status keeps the group out of the unsent count. The group is stored straight
        // through the data context, without going through any screen.
        var group = new Group { Id = Guid.NewGuid(), Name = name, Status = GroupStatus.Uploaded, Type = SetType.PickYourOwn, AnimalGroupBPNumber = HerdBp };
        _data.Groups.CreateGroupFromAnimalKeys(group, animalKeys.ToList());
        return group;
    }

    [Fact]
    public void A_group_is_named_and_filled_with_animals_then_left_for_upload()
    {
        var name = Get<GroupNameViewModel>();
        name.GroupName = "Heifers";
        Assert.Equal(GroupNameViewModel.GroupNameResult.Valid, name.CheckName());
        name.CreateGroup();

        var animals = Get<ManageGroupAnimalsViewModel>();
        animals.LoadAnimals();
        Assert.Equal("Animals", animals.Title);
        AddByTag(animals, animals.Add, "101");
        AddByTag(animals, animals.Add, "102");
        // A second lookup of 101 reports AlreadyAdded instead of adding the cow twice.
        Assert.True(FindByTag(animals, "101").HasFlag(FindCowResult.AlreadyAdded));
        Assert.Equal("Animal count: 2", animals.AnimalCountDisplay);
        animals.FinishGroup();

        var home = Get<GroupsHomeViewModel>();
        home.LoadGroups();
        // The new group is listed under "Favourite groups" and waits as ReadyForUpload, counted as
        // one unsent group.
        var group = Assert.Single(home.FilteredGroupsModels.Single(x => x.Header == "Favourite groups").Items);
        Assert.Equal("Heifers", group.Name);
        Assert.Equal(GroupStatus.ReadyForUpload, group.Status);
        Assert.Equal("1 unsent group", home.UnsentGroupsMessage);
        Assert.Equal(new[] { 101, 102 }, _data.Groups.GetAnimals(group.Id, HerdBp).OrderBy(x => x));
        Assert.Null(_session.CurrentGroupId);

        var manage = Get<ManageGroupsViewModel>();
        manage.LoadGroups();
        // Clearing Interested and saving moves the group to "Other groups" when the home screen
        // reloads.
        manage.FilteredGroups.Single().Interested = false;
        manage.SaveInterestedGroups();
        home.LoadGroups();
        Assert.Empty(home.FilteredGroupsModels.Single(x => x.Header == "Favourite groups").Items);
        Assert.Equal("Heifers", home.FilteredGroupsModels.Single(x => x.Header == "Other groups").Items.Single().Name);
    }

    [Fact]
    public void A_group_name_needs_three_characters_and_one_the_herd_does_not_have()
    {
        AddGroup("Heifers", 101);
        var name = Get<GroupNameViewModel>();

        // Two characters are too short. "Heifers" already exists from AddGroup, which leads to the
        // "Already exists" dialog.
        name.GroupName = "He";
        Assert.Equal(GroupNameViewModel.GroupNameResult.InsufficientLength, name.CheckName());
        name.GroupName = "Heifers";
        Assert.Equal(GroupNameViewModel.GroupNameResult.AlreadyExists, name.CheckName());
        Assert.Equal("Already exists", name.GetDialogForResult(name.CheckName()).Title);
        name.GroupName = "Springers";
        Assert.Equal(GroupNameViewModel.GroupNameResult.Valid, name.CheckName());
    }

    [Fact]
    public void A_checklist_is_made_used_by_scanning_completed_and_turned_into_groups()
    {
        var name = Get<ChecklistNameViewModel>();
        name.LoadChecklist();
        name.ChecklistName = "Pre-mating";
        Assert.Equal(ChecklistNameViewModel.ChecklistNameResult.Valid, name.CheckName());
        // This makes the new checklist the session's current checklist, which the animals screen
        // then adds to.
        name.CreateOrUpdateChecklist();

        var create = Get<CreateChecklistAnimalsViewModel>();
        create.LoadAnimals();
        AddByTag(create, create.Add, "101");
        AddByTag(create, create.Add, "102");
        var checklistId = _session.CurrentChecklist.Id;
        // Animals are added to the checklist on the thread pool, so the test waits until both
        // memberships are stored.
        WaitFor(() => _data.Checklists.GetAnimalMembership(checklistId, HerdBp, true).Count == 2);
        Assert.True(create.ShouldSaveChecklist);
        create.FinishChecklist();
        // Finishing clears the session's checklist. The checklist then waits as ReadyForUpload
        // with two animals, none of them checked.
        Assert.Null(_session.CurrentChecklist);

        var home = Get<ChecklistsHomeViewModel>();
        home.LoadChecklists();
        var listed = Assert.Single(home.FilteredChecklistsModels.Single(x => x.Header == "In progress").Items);
        Assert.Equal((2, 0), (listed.AnimalCount, listed.CheckedCount));
        Assert.Equal(ChecklistStatus.ReadyForUpload, listed.Status);
        Assert.Equal("1 unsent checklist", home.UnsentChecklistsMessage);
        // Viewing a listed checklist makes it current again for the screen that uses it.
        home.ViewChecklist(listed);

        var use = Get<UseChecklistAnimalsViewModel>();
        use.LoadAnimals();
        WaitFor(() => use.Animals.Count == 2);
        // 101 is in the checklist and not yet checked. Toggling its scan result checks it.
        Assert.Equal(ScanResult.Unchecked, use.ScanToEid(Scanned101));
        use.ToggleEidSelection(use.SearchScannedEid(Scanned101));
        // Cow 103 belongs to the herd but not to this checklist. The unknown EID matches no cow in
        // the herd.
        Assert.Equal(ScanResult.NotInChecklist, use.ScanToEid(Scanned103));
        Assert.Equal(ScanResult.NotInHerd, use.ScanToEid(ScannedUnknown));
        Assert.Equal("Animals checked: 1 / 2", use.AnimalCountDisplay);
        Assert.False(use.AllAnimalsChecked);
        Assert.True(use.CanDiscardChanges());
        // The check is saved in the background. CreateGroups reads the stored memberships, so the
        // test waits until the check is stored.
        WaitFor(() => _data.Checklists.GetAnimalMembership(checklistId, HerdBp, true).Count(x => x.Checked) == 1);

        // The test expects two groups named after the checklist, one for the checked animals and
        // one for the unchecked.
        Get<ChecklistAnimalsCreateGroupsViewModel>().CreateGroups();
        Assert.Equal(new[] { "Pre-mating checked", "Pre-mating unchecked" }, _data.Groups.GetAllForHerd(HerdBp).Select(x => x.Name).OrderBy(x => x));

        // Checking the last animal makes all checked. The test waits for that to be stored before
        // it marks the checklist completed.
        use.ToggleSelection(use.Animals.Single(x => !x.Checked));
        Assert.True(use.AllAnimalsChecked);
        WaitFor(() => _data.Checklists.GetAnimalMembership(checklistId, HerdBp, true).All(x => x.Checked));
        use.MarkCompleted(true);

        home.LoadChecklists();
        var completed = Assert.Single(home.FilteredChecklistsModels.Single(x => x.Header == "Completed").Items);
        Assert.Equal((2, 2), (completed.AnimalCount, completed.CheckedCount));
        // The completed checklist opens read-only, with "Reopen" as its done text.
        home.ViewChecklist(completed);
        var view = Get<ViewCompletedChecklistViewModel>();
        view.LoadAnimals();
        WaitFor(() => view.Animals.Count == 2);
        Assert.True(view.ChecklistCompleted);
        Assert.Equal("Reopen", view.DoneText);
    }

    [Fact]
    public void A_checklist_needs_a_name_the_herd_does_not_have_and_an_empty_one_has_nothing_to_check()
    {
        var name = Get<ChecklistNameViewModel>();
        name.LoadChecklist();
        // With no name entered, the screen cannot move on and the check reports
        // InsufficientLength.
        Assert.False(name.CanNext);
        Assert.Equal(ChecklistNameViewModel.ChecklistNameResult.InsufficientLength, name.CheckName());
        name.ChecklistName = "Drench";
        name.CreateOrUpdateChecklist();
        // The checklist is finished with no animals added.
        Get<CreateChecklistAnimalsViewModel>().FinishChecklist();

        // A fresh view model, with no LoadChecklist call, still finds the name "Drench" taken by
        // the saved checklist.
        var again = Get<ChecklistNameViewModel>();
        again.ChecklistName = "Drench";
        Assert.Equal(ChecklistNameViewModel.ChecklistNameResult.AlreadyExists, again.CheckName());

        var home = Get<ChecklistsHomeViewModel>();
        home.LoadChecklists();
        home.ViewChecklist(home.FilteredChecklistsModels.Single(x => x.Header == "In progress").Items.Single());
        var use = Get<UseChecklistAnimalsViewModel>();
        use.LoadAnimals();
        // HasLoadedAnimals tells a load that found nothing apart from one still running, so the
        // test can check the empty-list message.
        WaitFor(() => use.HasLoadedAnimals);
        Assert.False(use.HasAnimals);
        Assert.False(use.AllAnimalsChecked);
        Assert.Equal("No animals in this checklist", use.NoAnimalsMessage);
    }

    [Fact]
    public void A_herd_audit_of_a_group_sorts_what_is_scanned_into_found_not_in_group_and_not_found()
    {
        var group = AddGroup("Heifers", 101, 102);
        var name = Get<HerdAuditNameViewModel>();
        name.HerdAuditNameDisplay = "Spring";
        Assert.Equal(HerdAuditNameViewModel.HerdAuditNameResult.Valid, name.CheckName());
        // The audit becomes the session's current audit, and selecting Heifers (101 and 102) makes
        // that group the audit's group.
        name.CreateOrUpdateHerdAudit();
        Get<HerdAuditSelectGroupViewModel>().SelectGroup(_data.Groups.GetAllForHerd(HerdBp).Single(x => x.Id == group.Id));

        var animals = Get<HerdAuditAnimalsViewModel>();
        animals.ReloadDataCacheFromSession(HerdBp);
        animals.LoadAnimals();
        Assert.Equal("Heifers", animals.HerdAuditGroupName);

        Assert.Equal(FindCowResult.None, FindByTag(animals, "101"));
        Assert.True(animals.IsAnimalInGroup());
        // SetCurrentAnimal hands the looked-up animal to the session, so the screen resolved next
        // can match it and save it.
        animals.SetCurrentAnimal();
        var found = Get<HerdAuditIDFoundViewModel>();
        found.Initialise();
        found.HerdAuditMatchAnimal();

        // Cow 103 is found in the herd but is not in Heifers, so it is saved as not in the group.
        Assert.Equal(FindCowResult.None, FindByTag(animals, "103"));
        Assert.False(animals.IsAnimalInGroup());
        animals.SetCurrentAnimal();
        var notInGroup = Get<HerdAuditNotInGroupViewModel>();
        notInGroup.Initialise();
        notInGroup.SaveNotInGroup();

        animals.Scope = LookupScope.Eid;
        // The unknown EID finds no animal and is saved as not found. The same scan repeated then
        // reports DuplicateEvent.
        animals.Eid = ScannedUnknown;
        Assert.Equal(FindCowResult.NotFound, animals.GetFindAnimalResult());
        animals.SetCurrentAnimal();
        var notFound = Get<HerdAuditIDNotFoundViewModel>();
        notFound.Initialise();
        notFound.SaveNotFound();
        Assert.Equal(FindCowResult.DuplicateEvent, animals.GetFindAnimalResult());

        var audit = _session.CurrentHerdAudit;
        // The three saves run in the background, so the test waits until all three memberships are
        // stored.
        WaitFor(() => _data.HerdAudits.GetHerdAuditWithMemberships(audit.Id, HerdBp, true).Animals.Count == 3);
        var summary = Get<HerdAuditSummaryViewModel>();
        summary.ReloadSummaryDataFromSession();
        var counts = summary.HerdAuditBreakdown.ToDictionary(x => x.State, x => x.AnimalCount);
        Assert.Equal(1, counts[HerdAuditAnimalState.Matched]);
        Assert.Equal(1, counts[HerdAuditAnimalState.NotInGroup]);
        Assert.Equal(1, counts[HerdAuditAnimalState.NotFound]);
        // NotInAudit is cow 102: in the group but never scanned.
        Assert.Equal(1, counts[HerdAuditAnimalState.NotInAudit]);
        summary.SetBreakdownItemState(HerdAuditAnimalState.NotFound);
        // SetBreakdownItemState stores the chosen state, so a newly resolved breakdown screen
        // lists only the one not-found entry.
        var notFoundBreakdown = Get<HerdAuditBreakdownViewModel>();
        notFoundBreakdown.ReloadSummaryDataFromSession();
        Assert.Single(notFoundBreakdown.HerdAuditBreakdown);
        summary.FinishAudit();
        // Finishing saves in the background. The test waits for ReadyForUpload, and afterwards the
        // session has no current audit.
        WaitFor(() => _data.HerdAudits.GetHerdAuditWithMemberships(audit.Id, HerdBp, true).Status == HerdAuditStatus.ReadyForUpload);

        var home = Get<HerdAuditHomeViewModel>();
        home.LoadHerdAudits();
        Assert.Equal("Spring", Assert.Single(home.FilteredHerdAudits).Name);
        Assert.False(home.ShowGroupDeletedDialog(home.FilteredHerdAudits.Single()));

        var again = Get<HerdAuditNameViewModel>();
        Assert.Null(_session.CurrentHerdAudit);
        again.HerdAuditNameDisplay = "Spring";
        Assert.Equal(HerdAuditNameViewModel.HerdAuditNameResult.AlreadyExists, again.CheckName());
        // A name of one space counts as too short.
        again.HerdAuditNameDisplay = " ";
        Assert.Equal(HerdAuditNameViewModel.HerdAuditNameResult.InsufficientLength, again.CheckName());
    }

    [Fact]
    public void A_herd_audit_of_a_group_renamed_and_set_to_the_whole_herd_has_no_group_left()
    {
        var group = AddGroup("Heifers", 101, 102);
        var name = Get<HerdAuditNameViewModel>();
        name.HerdAuditNameDisplay = "Spring";
        name.CreateOrUpdateHerdAudit();
        Get<HerdAuditSelectGroupViewModel>().SelectGroup(_data.Groups.GetAllForHerd(HerdBp).Single(x => x.Id == group.Id));

        // Back on the name screen: a new name, then "Whole herd", as the screen's whole herd button does.
        var rename = Get<HerdAuditNameViewModel>();
        // This loads the current audit from the session, the one with Heifers selected.
        rename.LoadHerdAudit();
        rename.HerdAuditNameDisplay = "Autumn";
        Assert.Equal(HerdAuditNameViewModel.HerdAuditNameResult.Valid, rename.CheckName());
        // Clearing the cached group and then saving with true turns the audit into a whole herd
        // audit. The test expects no group id and the group name "Whole herd".
        rename.ClearSelectedGroupCache();
        rename.CreateOrUpdateHerdAudit(true);

        Assert.Equal(("Autumn", null, "Whole herd"), (_session.CurrentHerdAudit.Name, _session.CurrentHerdAudit.SelectedGroupId, _session.CurrentHerdAudit.GroupName));
    }

    [Fact]
    public void An_animal_removed_from_a_herd_audit_is_listed_again_as_not_in_the_audit()
    {
        var name = Get<HerdAuditNameViewModel>();
        name.HerdAuditNameDisplay = "Spring";
        // True creates a whole herd audit with no group, so there is no group selection step.
        name.CreateOrUpdateHerdAudit(true);
        var animals = Get<HerdAuditAnimalsViewModel>();
        animals.ReloadDataCacheFromSession(HerdBp);
        animals.LoadAnimals();
        Assert.Equal(FindCowResult.None, FindByTag(animals, "101"));
        animals.SetCurrentAnimal();
        var found = Get<HerdAuditIDFoundViewModel>();
        found.Initialise();
        found.HerdAuditMatchAnimal();
        var audit = _session.CurrentHerdAudit;
        WaitFor(() => _data.HerdAudits.GetHerdAuditWithMemberships(audit.Id, HerdBp, true).Animals.Count == 1);

        // Removing the animal deletes its membership in the background. The test waits until the
        // audit has no animals left.
        animals.RemoveAnimal(animals.Animals.Single());
        WaitFor(() => _data.HerdAudits.GetHerdAuditWithMemberships(audit.Id, HerdBp, true).Animals.Count == 0);

        var summary = Get<HerdAuditSummaryViewModel>();
        summary.ReloadSummaryDataFromSession();
        summary.SetBreakdownItemState(HerdAuditAnimalState.NotInAudit);
        var notInAudit = Get<HerdAuditBreakdownViewModel>();
        notInAudit.ReloadSummaryDataFromSession();
        // With nothing left in the audit, all three cows are listed as not in the audit, cow 101
        // among them.
        Assert.Equal(new int?[] { 101, 102, 103 }, notInAudit.HerdAuditBreakdown.Select(x => x.AnimalKey).OrderBy(x => x));
    }

    [Fact]
    public void A_nait_only_registration_takes_eids_from_the_tag_bucket_and_is_saved_for_upload()
    {
        // The EID goes into HerdBp's tag bucket with a birth id. No animal has this EID.
        _data.AvailableEids.Add(new List<AvailableEidDTO> { new AvailableEidDTO { ElectronicId = BucketEid, BirthId = "ABCD-26-201" } }, HerdBp);

        // Choosing Register makes the following screens build a register event.
        Get<NaitOnlyHomeViewModel>().SelectType(NaitOnlyType.Register);
        var register = Get<NaitOnlyRegisterViewModel>();
        register.StartRegisterEvent();

        var animals = Get<NaitOnlyRegisterAnimalsViewModel>();
        animals.Initialise();
        Assert.False(animals.CanNext);
        // An EID outside the bucket is refused, and 101 is refused because a cow already has it.
        // Only the bucket EID can be ticked, which enables Next.
        Assert.Equal(NaitOnlyScanResult.NotInTagBucket, animals.ScanToEid(ScannedUnknown));
        Assert.Equal(NaitOnlyScanResult.AlreadyAssigned, animals.ScanToEid(Scanned101));
        Assert.Equal(NaitOnlyScanResult.Unchecked, animals.ScanToEid(ScannedBucket));
        animals.ToggleEidSelection(animals.SearchScannedEid(ScannedBucket), false);
        Assert.True(animals.CanNext);
        // Each screen's UpdateEvent writes its value onto the event being built, and the summary's
        // CompleteEvent saves that event.
        animals.UpdateEvent();

        var birthDate = Get<NaitOnlyBirthDateViewModel>();
        birthDate.Initialise();
        birthDate.NaitOnlyDate = DateTime.Today.AddDays(-3);
        birthDate.UpdateEvent();

        var production = Get<NaitOnlyProductionTypeViewModel>();
        production.Initialise();
        production.SelectProductionType(production.OptionsList.Single(x => x.Description == "Dairy"));

        var location = Get<NaitOnlyLocationViewModel>();
        location.Initialise();
        location.NaitNumber = "12345";
        // The location number is validated only when UpdateValidation runs, so changing NaitNumber
        // alone does not update CanNext.
        location.UpdateValidation();
        Assert.False(location.CanNext);
        location.NaitNumber = "12348";
        location.UpdateValidation();
        Assert.True(location.CanNext);
        location.UpdateEvent();

        Get<NaitOnlySummaryViewModel>().CompleteEvent();

        var saved = Assert.Single(_data.NaitOnly.GetAllEventsOfType<NaitOnlyRegisterEvent>(HerdBp, NaitOnlyType.Register));
        Assert.Equal(EventStatus.ReadyForUpload, saved.Status);
        Assert.Equal(BucketEid, Assert.Single(saved.AssociatedEids, x => x.Selected).EID);
        Assert.Equal("Dairy", saved.Data.ProductionType.Description);
        Assert.Equal(12348, saved.Data.NaitLocationNumber);
        // The saved birth date is converted to local time before it is compared with the date
        // entered.
        Assert.Equal(DateTime.Today.AddDays(-3), saved.Data.BirthDate?.ToLocalTime());

        register.LoadRecentEvents();
        // The completed registration is counted as one unsent event.
        Assert.Equal("1 unsent event", register.UnsentEventsText);

        register.StartRegisterEvent();
        var next = Get<NaitOnlyRegisterAnimalsViewModel>();
        next.Initialise();
        // Once saved, the same bucket EID is refused for a new registration as AlreadyRegistered.
        Assert.Equal(NaitOnlyScanResult.AlreadyRegistered, next.ScanToEid(ScannedBucket));
    }

    /// <summary>
    /// Creates fewer tables than DataLayerTests does, with one CreateTable call per type.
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
        connection.CreateTable<Liveweight>();
        connection.CreateTable<BodyConditionScore>();
        connection.CreateTable<AnimalEvent>();
        connection.CreateTable<AssociatedCow>();
        connection.CreateTable<LastSyncStatus>();
        connection.CreateTable<Group>();
        connection.CreateTable<GroupMembership>();
        connection.CreateTable<GroupInterest>();
        connection.CreateTable<Checklist>();
        connection.CreateTable<ChecklistMembership>();
        connection.CreateTable<HerdAudit>();
        connection.CreateTable<HerdAuditMembership>();
        connection.CreateTable<NaitDetails>();
        connection.CreateTable<NaitLocation>();
        connection.CreateTable<NaitOnlyAnimal>();
        connection.CreateTable<NaitOnlyEvent>();
        connection.CreateTable<NaitOnlyAssociatedEid>();
        connection.CreateTable<NaitOnlyEventLink>();
        connection.CreateTable<UnassignedEid>();
        connection.CreateTable<MindaEnum>();
        connection.CreateTable<HoldingPenEvent>();
    }

}

/// <summary>
/// The workflow tests swap the app's one static container (IoC): their collection runs on its own, after the others,
/// so no other test's container is swapped in while a view model resolves the session.
/// </summary>
[CollectionDefinition("App container", DisableParallelization = true)]
public class AppContainerCollection
{
}
