/*
 * Runs the data context's repositories against a real SQLite database file, created afresh for
 * each test in a temp folder that Dispose deletes again. The constructor creates every table and
 * wraps the database definition in the one DataContext that all the tests query. The tests cover
 * herd and animal downloads, groups that meet uploaded copies, the status path of a recorded
 * event, saved event batches, temporary tag deletions, and the reference JSON the app ships. The
 * helpers at the end build cows, heat events and temporary tag calvings, all in HerdA.
 */
using DORVIREN.MINDAMobile.Android.Infrastructure;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using SQLite;
using SetType = DORVIREN.MINDAMobile.Core.Domain.SetType;
using Xunit;

namespace MINDAMobile.Tests
{
    /// <summary>The query services herd sync and event recording rest on, over a SQLite file in a temp folder.</summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// Every animal, event and group the tests create belongs to HerdA.
        /// </summary>
        private const string HerdA = "30001234";
        /// <summary>
        /// HerdB is only synced, then used to check that herd access and feature status are kept
        /// per herd.
        /// </summary>
        private const string HerdB = "30005678";

        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, and xUnit builds a new instance for
        /// each test. Each test therefore gets its own folder and database file, and no rows carry
        /// over between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "minda-data-" + Guid.NewGuid().ToString("N"));
        private readonly DataContext _context;

        public DataLayerTests()
        {
            Directory.CreateDirectory(_folder);
            var database = new TempDatabase(Path.Combine(_folder, "database.db"));
            // The using block closes this connection once the tables exist. The DataContext is
            // handed the database definition, not this connection.
            using (var connection = database.CreateDatabaseConnection())
            {
                // The tables SharedBootstrapper.CreateDatabase creates.
                connection.CreateTables(CreateFlags.None,
                    typeof(Herd), typeof(Animal), typeof(Mating), typeof(Heat), typeof(Calving), typeof(HealthRecord), typeof(RecentAnimal),
                    typeof(SemenBatch), typeof(Bull), typeof(CowToMate), typeof(Contract), typeof(CustomAttribute), typeof(PastureCover),
                    typeof(Farm), typeof(Paddock), typeof(FarmWalkPaddock), typeof(DiagnosisType), typeof(DiagnosisTypeCategory),
                    typeof(TreatmentType), typeof(TreatmentTypeCategory), typeof(PlannedDose), typeof(CommonTreatment), typeof(Liveweight),
                    typeof(BodyConditionScore), typeof(AnimalEvent), typeof(AssociatedCow), typeof(RemovalReason), typeof(NaitDetails),
                    typeof(NaitLocation), typeof(NaitOnlyAnimal), typeof(MindaEnum), typeof(UnassignedEid), typeof(LastSyncStatus),
                    typeof(SavedEventBatch), typeof(EventLink), typeof(WearableEvent), typeof(Group), typeof(GroupMembership),
                    typeof(GroupInterest), typeof(LogMessage), typeof(SavedSession), typeof(Checklist), typeof(ChecklistMembership),
                    typeof(TemporaryTagDeletion), typeof(LocalNotification), typeof(BannerNotification), typeof(AppTileNotification),
                    typeof(HoldingPenEvent), typeof(ReferenceHealthRecord), typeof(AnimalNote), typeof(AnimalNoteCategory), typeof(HerdAudit),
                    typeof(HerdAuditMembership), typeof(NaitOnlyEvent), typeof(NaitOnlyAssociatedEid), typeof(NaitOnlyEventLink),
                    typeof(User), typeof(RecentActivity), typeof(RecentActivityData));
            }
            _context = new DataContext(database);
        }

        public void Dispose()
        {
            // The delete is recursive, so the database file and anything else written into the
            // folder are removed with it.
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void HerdSyncSavesHerdsAnimalsAndGroupsAndKeepsGroupsNotYetUploaded()
        {
            // Syncing both herds and then only HerdA leaves two saved herds, but only HerdA keeps
            // access. SyncHerds clears access before it grants it again, so a herd missing from a
            // later download keeps its row and loses its access.
            SyncHerds(HerdA, HerdB);
            SyncHerds(HerdA);
            Assert.Equal(new[] { HerdA }, _context.Herds.GetAllAccessible().Select(x => x.AnimalGroupBPNumber));
            Assert.Equal(2, _context.Herds.GetAll().Count());

            // The download replaces HerdA's animals. Cow builds keys 1 and 2 with management
            // numbers 101 and 102.
            _context.Animals.UpdateAllAnimals(new[] { Cow(1, 101), Cow(2, 102) }, HerdA);
            // The mating belongs to animal key 1. Get with its default arguments is expected to
            // load it into Matings.
            _context.Animals.UpdateMatings(new List<Mating> { new Mating { AnimalKey = 1, MatingDate = DateTime.Today.AddDays(-3) } });
            Assert.Single(_context.Animals.Get(1).Matings);
            // The primary identifier is expected to be the management number as text: cow 2 was
            // built with 102.
            Assert.Equal("102", _context.Animals.GetWithIds(new[] { 2 }).Single().PrimaryIdentifier);

            // A later download no longer has cow 2.
            _context.Animals.UpdateAllAnimals(new[] { Cow(1, 101) }, HerdA);
            // Cow 2 is missing from the second download, so only key 1 remains in HerdA and a
            // plain lookup of key 2 returns null.
            Assert.Equal(new[] { 1 }, _context.Animals.GetAnimalKeysForAnimalsInHerd(HerdA));
            Assert.Null(_context.Animals.Get(2, getChildren: false));

            var unsentId = Guid.NewGuid();
            // This group is created locally with ReadyForUpload status. It is the unsent copy that
            // the uploaded copy below must not overwrite.
            _context.Groups.CreateGroupFromAnimalKeys(
                new Group { Id = unsentId, Name = "Lame", AnimalGroupBPNumber = HerdA, Type = SetType.PickYourOwn, Status = GroupStatus.ReadyForUpload },
                new List<int> { 1 });
            var heifers = new GroupWithAnimalKeys { Id = Guid.NewGuid(), Name = "Heifers", Type = SetType.Permanent, Status = GroupStatus.Uploaded, AnimalKeys = new List<int> { 1, 2 } };
            // This uploaded copy shares the local group's Id. The test expects the local unsent
            // group to keep its name "Lame" and its animal, and to stay interesting to the user.
            var olderLame = new GroupWithAnimalKeys { Id = unsentId, Name = "Lame (MINDA)", Type = SetType.PickYourOwn, Status = GroupStatus.Uploaded, AnimalKeys = new List<int>() };
            _context.Groups.ReplaceAllUploaded(new List<GroupWithAnimalKeys> { heifers, olderLame }, HerdA);

            var groups = _context.Groups.GetAllForHerd(HerdA).ToDictionary(x => x.Name);
            Assert.Equal(new[] { "Heifers", "Lame" }, groups.Keys.OrderBy(x => x));
            Assert.Equal(2, groups["Heifers"].AnimalCount);
            Assert.True(groups["Lame"].Interested);
            Assert.Equal(new[] { 1 }, Assert.Single(_context.Groups.GetAllUnsent()).AnimalKeys);

            // An empty upload removes Heifers, but the unsent Lame group survives because it has
            // not been uploaded yet.
            _context.Groups.ReplaceAllUploaded(new List<GroupWithAnimalKeys>(), HerdA);
            Assert.Equal("Lame", Assert.Single(_context.Groups.GetAllForHerd(HerdA)).Name);

            // The test records the Groups feature for HerdA only. It expects that to count as
            // having synced Removal too, but not RefactoredGroups, and HerdB has no feature
            // recorded at all.
            _context.LastSyncStatus.Update(HerdA, SyncFeature.Groups);
            Assert.True(_context.LastSyncStatus.HasSyncedFeature(HerdA, SyncFeature.Removal));
            Assert.False(_context.LastSyncStatus.HasSyncedFeature(HerdA, SyncFeature.RefactoredGroups));
            Assert.False(_context.LastSyncStatus.HasSyncedFeature(HerdB, SyncFeature.PreRemoval));
        }

        [Fact]
        public void RecordedEventIsUploadedOnceAndGoesBackToReadyWhenAnUploadStops()
        {
            _context.Animals.UpdateAllAnimals(new[] { Cow(1, 101) }, HerdA);
            var heat = Heat(1);
            // CompleteEvent stores the heat so that it appears among the unsent events, linked to
            // cow 1 and in the cow's own event list.
            _context.AnimalEvents.CompleteEvent(heat);

            // A null cut-off returns every unsent event. A cut-off a minute ago returns none,
            // because the heat was only just recorded.
            var unsent = _context.AnimalEvents.GetAllUnsent(null);
            Assert.IsType<HeatEvent>(Assert.Single(unsent));
            Assert.Equal(1, Assert.Single(unsent[0].AssociatedAnimals).AnimalKey);
            Assert.Equal(1, _context.AnimalEvents.GetUnsentEventCount(HerdA, EventType.Heat));
            Assert.Equal(heat.Id, Assert.Single(_context.Animals.Get(1, getEvents: true).Events).Id);
            // Just recorded: left for the user to change unless everything is uploaded.
            Assert.Empty(_context.AnimalEvents.GetAllUnsent(DateTime.Now.AddMinutes(-1)));

            unsent.ForEach(x => x.Status = EventStatus.Uploading);
            // Once saved as Uploading, the event is no longer offered as unsent, so it is not sent
            // twice.
            _context.AnimalEvents.UpdateAll(unsent);
            Assert.Empty(_context.AnimalEvents.GetAllUnsent(null));

            // ChangeUploadingToReady returns how many events it moved back, here 1, and the event
            // is unsent again.
            Assert.Equal(1, _context.AnimalEvents.ChangeUploadingToReady());
            var uploaded = Assert.Single(_context.AnimalEvents.GetAllUnsent(null));

            uploaded.Status = EventStatus.Uploaded;
            uploaded.UploadedDate = DateTime.Now.AddDays(-9);
            _context.AnimalEvents.Update(uploaded);
            Assert.Equal(0, _context.AnimalEvents.GetUnsentEventCount(HerdA, EventType.Heat));
            _context.AnimalEvents.DeleteSentEventsBeforeDate(DateTime.Now.AddDays(-8));
            Assert.Empty(_context.AnimalEvents.GetAllHeatEvents(HerdA));
        }

        [Fact]
        public void EventBeingEditedIsHeldBackUntilSavedCancelledOrTheAppRestarts()
        {
            var heat = Heat(1);
            _context.AnimalEvents.CompleteEvent(heat);

            // Beginning an edit stores EditingUnsent, which keeps the event out of the unsent
            // list. The unchanged in-memory event is not dirty.
            _context.AnimalEvents.BeginEditForEvents(new[] { heat });
            Assert.Equal(EventStatus.EditingUnsent, _context.AnimalEvents.GetEventById<HeatEvent>(heat.Id).Status);
            Assert.Empty(_context.AnimalEvents.GetAllUnsent(null));
            Assert.False(_context.AnimalEvents.IsUnsentEventDirty(heat));

            // Only the in-memory event changes. The stored copy still has one cow, which is why it
            // now counts as dirty and why cancelling brings back that one cow.
            heat.AssociatedAnimals.Add(new AssociatedCow { AnimalKey = 2 });
            Assert.True(_context.AnimalEvents.IsUnsentEventDirty(heat));
            _context.AnimalEvents.CancelUnsentEdit(heat);
            Assert.Single(Assert.Single(_context.AnimalEvents.GetAllUnsent(null)).AssociatedAnimals);

            _context.AnimalEvents.BeginEditForEvents(new[] { heat });
            // Saving the edit stores both cows and makes the event unsent again.
            _context.AnimalEvents.UpdateUnsentEvent(heat);
            Assert.Equal(new[] { 1, 2 }, Assert.Single(_context.AnimalEvents.GetAllUnsent(null)).AssociatedAnimals.Select(x => x.AnimalKey).OrderBy(x => x));

            _context.AnimalEvents.BeginEditForEvents(new[] { heat });
            // ChangeEditingToUploadable turns every event left in EditingUnsent back into
            // ReadyForUpload, as on an app restart.
            _context.AnimalEvents.ChangeEditingToUploadable();
            Assert.Equal(EventStatus.ReadyForUpload, _context.AnimalEvents.GetEventById<HeatEvent>(heat.Id).Status);
        }

        [Fact]
        public void EventBatchIsOfferedForRecoveryWithItsEventsUntilFinished()
        {
            var batch = new EventBatch();
            batch.Events.Add(Heat(1));
            // The batch is saved under a user name and a herd. It is found again by herd and by
            // the type of its events, and no other pairing returns it.
            _context.EventBatches.AddOrUpdate(batch, "farmer", HerdA);

            var recovered = Assert.Single(_context.EventBatches.GetBatchesByType(HerdA, EventType.Heat));
            // The recovered event comes back as the HeatEvent subtype, with its Id and its
            // associated cow intact.
            var heat = Assert.IsType<HeatEvent>(Assert.Single(recovered.Events));
            Assert.Equal(batch.Events[0].Id, heat.Id);
            Assert.Equal(1, Assert.Single(heat.AssociatedAnimals).AnimalKey);
            Assert.Empty(_context.EventBatches.GetBatchesByType(HerdA, EventType.Calving));
            Assert.Empty(_context.EventBatches.GetBatchesByType(HerdB, EventType.Heat));

            // A soft delete hides the batch from recovery, but Get by its Id still finds it.
            _context.EventBatches.SoftDelete(batch.Id);
            Assert.Empty(_context.EventBatches.GetBatchesByType(HerdA, EventType.Heat));
            Assert.NotNull(_context.EventBatches.Get(batch.Id));
        }

        [Fact]
        public void DeletingATemporaryTagMindaHasQueuesItsDeletionThere()
        {
            var uploaded = TemporaryTag("Y12");
            var neverUploaded = TemporaryTag("Y13");
            // Saving a temporary tag lists it among the herd's temporary tag calvings but not
            // among the unsent events.
            _context.AnimalEvents.SaveTemporaryTag(uploaded);
            _context.AnimalEvents.SaveTemporaryTag(neverUploaded);
            Assert.Equal(2, _context.AnimalEvents.GetTempTagCalvingEvents(HerdA).Count);
            Assert.Empty(_context.AnimalEvents.GetAllUnsent(null));

            // Only Y12 is marked as uploaded. Y13 stays local.
            _context.AnimalEvents.SetTempTagStatusUploaded(new List<CalvingEvent> { uploaded }, DateTime.Now);
            // Each event is read back from the database before it is deleted, so Delete sees the
            // stored status, including the uploaded mark.
            _context.AnimalEvents.Delete(_context.AnimalEvents.GetEventById<CalvingEvent>(uploaded.Id));
            _context.AnimalEvents.Delete(_context.AnimalEvents.GetEventById<CalvingEvent>(neverUploaded.Id));

            Assert.Empty(_context.AnimalEvents.GetTempTagCalvingEvents(HerdA));
            // Only the uploaded tag leaves a deletion queued. The never-uploaded one is simply
            // removed.
            Assert.Equal(uploaded.Id, Assert.Single(_context.AnimalEvents.GetTemporaryTagDeletions()).Id);
        }

        [Fact]
        public void ShippedDiagnosisAndTreatmentTypesLoadByCategory()
        {
            // The lists are read from JSON resources embedded in the Android assembly, the same
            // data the app loads on first run.
            var conditions = ReadShipped<ConditionTypesResponse>("diagnosis-types.json").ConditionTypes;
            var products = ReadShipped<ProductTypesResponse>("treatment-types.json").ProductTypes;
            _context.DiagnosisTypes.Add(conditions);
            _context.TreatmentTypes.Add(products);

            var diagnoses = _context.DiagnosisTypes.GetAll();
            var treatments = _context.TreatmentTypes.GetAll();
            // Summed over all categories, the loaded types equal the number read from the file, so
            // no type is dropped or duplicated.
            Assert.Equal(conditions.Count, diagnoses.Sum(x => x.DiagnosisTypes.Count));
            Assert.Equal(products.Count, treatments.Sum(x => x.TreatmentTypes.Count));
            // Each type must sit under the category whose Code equals its own CategoryCode.
            Assert.All(diagnoses, c => Assert.All(c.DiagnosisTypes, t => Assert.Equal(c.Code, t.CategoryCode)));
            Assert.All(treatments, c => Assert.All(c.TreatmentTypes, t => Assert.Equal(c.Code, t.CategoryCode)));
        }

        /// <summary>As the herds download does it: access is cleared, then given to the herds downloaded.</summary>
        private void SyncHerds(params string[] animalGroupBPNumbers)
        {
            // The whole sync runs as one transaction, so the access changes are saved together.
            _context.RunInTransaction(() =>
            {
                // Access is cleared for every herd first, so any herd not passed in here ends with
                // HasAccess false.
                _context.Herds.ClearHerdsAccess();
                var saved = _context.Herds.GetAll().ToList();
                foreach (var bpNumber in animalGroupBPNumbers)
                {
                    // Herds are matched on their BP number. An unknown number adds a new herd with
                    // access and record permission, and a known herd only regains access.
                    var herd = saved.FirstOrDefault(x => x.AnimalGroupBPNumber == bpNumber);
                    if (herd == null)
                    {
                        _context.Herds.Add(new Herd { AnimalGroupBPNumber = bpNumber, Name = "Herd " + bpNumber, HasAccess = true, RecordPermission = true });
                        continue;
                    }
                    herd.HasAccess = true;
                    _context.Herds.Update(herd);
                }
            });
        }

        /// <summary>
        /// Every cow is a female in HerdA born on the same day. The tag sets the management number
        /// and ends the birth id: tag 101 gives "ABCD-19-101".
        /// </summary>
        private static Animal Cow(int animalKey, int tag) => new Animal
        {
            AnimalKey = animalKey,
            AnimalGroupBPNumber = HerdA,
            ManagementNumber = tag,
            BirthId = "ABCD-19-" + tag,
            Sex = Sex.Female,
            DateOfBirth = new DateTime(2019, 8, 1)
        };

        /// <summary>
        /// Each call gets a fresh Id and is dated today, with exactly one associated cow.
        /// </summary>
        private static HeatEvent Heat(int animalKey) => new HeatEvent
        {
            Id = Guid.NewGuid(),
            AnimalGroupBPNumber = HerdA,
            EventType = EventType.Heat,
            EventDate = DateTime.Today,
            AssociatedAnimals = new List<AssociatedCow> { new AssociatedCow { AnimalKey = animalKey } }
        };

        /// <summary>
        /// The calving belongs to cow 1 in HerdA. The tag text is what tells these calvings apart.
        /// </summary>
        private static CalvingEvent TemporaryTag(string tag)
        {
            var calving = new CalvingEvent
            {
                Id = Guid.NewGuid(),
                AnimalGroupBPNumber = HerdA,
                EventDate = DateTime.Today,
                AssociatedAnimals = new List<AssociatedCow> { new AssociatedCow { AnimalKey = 1 } }
            };
            calving.Data.TemporaryTagIdAlphanumeric = tag;
            return calving;
        }

        /// <summary>A data file the app ships (read as SharedBootstrapper.PrePopulateData reads it).</summary>
        private static T ReadShipped<T>(string file)
        {
            // The resource name is the Android namespace followed by the file name, for example
            // "DORVIREN.MINDAMobile.Android.diagnosis-types.json". If no resource has that name,
            // GetManifestResourceStream returns null and the StreamReader constructor throws.
            using var stream = typeof(AndroidDatabaseDefinition).Assembly.GetManifestResourceStream("DORVIREN.MINDAMobile.Android." + file);
            using var reader = new StreamReader(stream);
            return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
        }

        /// <summary>The app's database (as AndroidDatabaseDefinition opens it) in a file of the test's own.</summary>
        private class TempDatabase : IDatabaseDefinition
        {
            public TempDatabase(string path) => DatabasePath = path;

            public string DatabasePath { get; }

            public SQLiteConnection CreateDatabaseConnection()
            {
                // False here turns off storing DateTimes as ticks, so sqlite-net writes them as
                // text in the format given last: date, time with seven fractional digits, and an
                // hour offset.
                return new SQLiteConnection(new SQLiteConnectionString(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false,
                    null, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffzz"));
            }
        }
    }
}
