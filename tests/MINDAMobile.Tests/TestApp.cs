/*
 * Builds the app's service graph in a TinyIoC container over a fresh SQLite file in a temp folder
 * and creates every entity table, so tests can resolve real services with `Get` and drive them.
 * Phone-only parts are replaced by small fakes: an in-memory settings store, a connectivity source
 * that is always on Wifi, a log that discards everything, and a thread helper that counts
 * background work. Tests start work through resolved services, then call `WaitForBackgroundWork`
 * to block until that work and its async continuations finish, and to see any exceptions it threw.
 */
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using TinyIoC;

namespace MINDAMobile.Tests
{
    /// <summary>
    /// The app's services registered as SharedBootstrapper registers them, over a SQLite file in a temp folder,
    /// with the parts a phone gives (settings store, database file, threads, connectivity, log).
    /// </summary>
    public sealed class TestApp
    {
        /// <summary>
        /// Each `TestApp` owns its own container, so separate instances do not share registrations
        /// or singletons.
        /// </summary>
        private readonly TinyIoCContainer _container = new TinyIoCContainer();
        /// <summary>
        /// Kept as a field as well as registered as `ThreadHelper`, so `WaitForBackgroundWork` can
        /// reach the counting context behind the work the services queue.
        /// </summary>
        private readonly BackgroundThreads _threads = new BackgroundThreads();

        public TestApp()
        {
            // A new uniquely named folder per instance gives each `TestApp` an empty database
            // file.
            var folder = Directory.CreateTempSubdirectory("minda-").FullName;
            var database = new Database(Path.Combine(folder, "minda.db3"));
            // The container is made the global one before anything is registered, so code that
            // resolves through `IoC` gets these registrations.
            IoC.SetContainer(_container);

            _container.Register<ILogService>(new Log());
            _container.Register<ISettingsService>(new Settings());
            _container.Register<IDatabaseDefinition>(database);
            _container.Register<ThreadHelper>(_threads);
            _container.Register<IConnectivityComponent>(new Online());
            _container.Register(new OAuth2Client("minda-mobile", "minda-mobile-secret"));

            _container.Register<AutoMapperManager>().AsSingleton();
            _container.Register<ApplicationSettings>().AsSingleton();
            _container.Register<IMindaMobileAPIService, MindaMobileAPIService>();
            _container.Register<DownloadService>().AsSingleton();
            _container.Register<HoldingPenDownloadService>().AsSingleton();
            _container.Register<UploadService>().AsSingleton();
            _container.Register<DataContext>().AsSingleton();
            // Registered as an instance, so every resolve returns this same session object.
            _container.Register(new ApplicationSession());
            // The TinyIoC stand-in resolves no IEnumerable<T> argument: no analytics providers here.
            _container.Register<ITroubleshootingSupportService>((c, _) => new TroubleshootingSupportService(c.Resolve<DataContext>(),
                Array.Empty<IAnalyticsProvider>(), c.Resolve<ApplicationSettings>(), database, c.Resolve<IUserAgentService>()));
            _container.Register<NotificationDownloadService>().AsSingleton();
            _container.Register<AnimalNotesDownloadService>().AsSingleton();
            _container.Register<ConnectivityService>().AsSingleton();
            _container.Register<IUserAgentService, UserAgentService>().AsSingleton();

            // The connection is only needed to create the schema and is disposed when the
            // constructor returns.
            using var connection = database.CreateDatabaseConnection();
            foreach (var table in Tables)
            {
                // sqlite-net's `CreateTable` creates the table for the mapped type if it is
                // missing.
                connection.CreateTable(table);
            }
        }

        /// <summary>
        /// Resolves from this instance's container, so singletons come back as the same object on
        /// every call.
        /// </summary>
        public T Get<T>() where T : class => _container.Resolve<T>();

        /// <summary>Waits for the work the app sent to background threads; fails on what failed there.</summary>
        public void WaitForBackgroundWork() => _threads.WaitForIdle();

        // The tables SharedBootstrapper.CreateDatabase makes.
        private static readonly Type[] Tables =
        {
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
            typeof(HerdAuditMembership), typeof(NaitOnlyEvent), typeof(NaitOnlyAssociatedEid), typeof(NaitOnlyEventLink), typeof(User),
            typeof(RecentActivity), typeof(RecentActivityData),
        };

        internal sealed class Database : IDatabaseDefinition
        {
            /// <summary>
            /// The path is fixed at construction and every connection opens the same file.
            /// </summary>
            public Database(string path) => DatabasePath = path;

            public string DatabasePath { get; }

            // Opened as the phone opens it (AndroidDatabaseDefinition).
            public SQLiteConnection CreateDatabaseConnection() => new SQLiteConnection(new SQLiteConnectionString(DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false, null, null, null, null, "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffzz"));
        }

        /// <summary>
        /// Stores values in memory, so settings last only as long as this `TestApp`.
        /// </summary>
        internal sealed class Settings : ISettingsService
        {
            private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

            /// <summary>
            /// A missing name returns `defaultValue`. A stored value is cast to `T`, so it must be
            /// read back with the getter matching the setter that stored it. For example, after
            /// `SetInt("n", 3)`, `GetInt("n", 0)` gives 3.
            /// </summary>
            private T Get<T>(string name, T defaultValue)
            {
                // The lock is needed because services may read and write settings from thread-pool
                // threads while a test runs.
                lock (_values)
                    return _values.TryGetValue(name, out var value) ? (T)value : defaultValue;
            }

            private void Set(string name, object value)
            {
                lock (_values)
                    _values[name] = value;
            }

            public bool GetBoolean(string settingName, bool defaultValue) => Get(settingName, defaultValue);
            public void SetBoolean(string settingName, bool value) => Set(settingName, value);
            public string GetString(string settingName, string defaultValue) => Get(settingName, defaultValue);
            public void SetString(string settingName, string value) => Set(settingName, value);
            public int GetInt(string settingName, int defaultValue) => Get(settingName, defaultValue);
            public void SetInt(string settingName, int value) => Set(settingName, value);
            public DateTime GetDateTime(string settingName, DateTime defaultValue) => Get(settingName, defaultValue);
            public void SetDateTime(string settingName, DateTime value) => Set(settingName, value);
            public TimeSpan GetTimeSpan(string settingName, TimeSpan defaultValue) => Get(settingName, defaultValue);
            public void SetTimeSpan(string settingName, TimeSpan value) => Set(settingName, value);
        }

        /// <summary>
        /// `ConnectionStatusChanged` is never raised, so services always see a Wifi connection.
        /// </summary>
        internal sealed class Online : IConnectivityComponent
        {
            public ConnectionType ConnectionType => ConnectionType.Wifi;

            public event EventHandler<ConnectionStatusChangeEventArgs> ConnectionStatusChanged;

            public void Initialise()
            {
            }
        }

        /// <summary>
        /// Both overloads drop their input, so logging has no effect in tests.
        /// </summary>
        internal sealed class Log : ILogService
        {
            public void Write(LogPriority level, string area, string format, params string[] args)
            {
            }

            public void Write(LogPriority level, string area, string str)
            {
            }
        }

        /// <summary>
        /// Runs background work on the thread pool under a synchronization context that counts it, async
        /// continuations included, so a test can wait until all of it is done.
        /// </summary>
        internal sealed class BackgroundThreads : ThreadHelper
        {
            private readonly Counter _counter = new Counter();

            /// <summary>
            /// "UI thread" work runs inline on the calling thread, and it is not counted by
            /// `WaitForIdle`.
            /// </summary>
            protected override void RunOnUiThreadImplementation(Action action) => action();

            /// <summary>
            /// Every background action goes through the counter, so it is tracked from the moment
            /// it is queued.
            /// </summary>
            protected override void RunOnBackgroundThreadImplementation(Action action) => _counter.Post(_ => action(), null);

            public void WaitForIdle() => _counter.WaitForIdle();

            private sealed class Counter : SynchronizationContext
            {
                /// <summary>
                /// The list also serves as the lock and monitor for `_pending`, so the count and
                /// the failures change together.
                /// </summary>
                private readonly List<Exception> _failures = new List<Exception>();
                private int _pending;

                public override void Post(SendOrPostCallback d, object state)
                {
                    // The count is raised before queuing. Without this, `WaitForIdle` could see
                    // zero and return before the work starts.
                    OperationStarted();
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        // With this context current, awaits inside the work post their
                        // continuations back through `Post`, where they are counted too. Async
                        // void methods started here also call `OperationStarted` and
                        // `OperationCompleted` on it.
                        SetSynchronizationContext(this);
                        try
                        {
                            d(state);
                        }
                        catch (Exception ex)
                        {
                            // Exceptions are collected instead of escaping, because an unhandled
                            // exception on a thread-pool thread ends the process.
                            lock (_failures)
                                _failures.Add(ex);
                        }
                        finally
                        {
                            // The context is cleared so the pool thread does not carry it into
                            // unrelated work.
                            SetSynchronizationContext(null);
                            // This runs in `finally`, so a failed action still lowers the count.
                            OperationCompleted();
                        }
                    });
                }

                public override void OperationStarted()
                {
                    lock (_failures)
                        _pending++;
                }

                public override void OperationCompleted()
                {
                    lock (_failures)
                    {
                        _pending--;
                        // Wakes every waiter so each one re-checks `_pending`.
                        Monitor.PulseAll(_failures);
                    }
                }

                public void WaitForIdle()
                {
                    lock (_failures)
                    {
                        // The loop re-checks after each pulse, since a pulse only means one
                        // operation ended. For example, with 2 pending, the first completion
                        // leaves 1 and the waiter sleeps again.
                        while (_pending > 0)
                        {
                            // The 60-second limit applies to each wait between completions, not to
                            // the whole call.
                            if (!Monitor.Wait(_failures, TimeSpan.FromSeconds(60)))
                                throw new TimeoutException("Background work did not finish");
                        }

                        // Failures are never removed, so every later `WaitForIdle` throws them
                        // again.
                        if (_failures.Count > 0)
                            throw new AggregateException(_failures);
                    }
                }
            }
        }
    }
}
