/*
 * Runs the app's shared start-up with the registrations a phone adds on top, then checks the
 * SQLite file it fills and the view models it registers. PhoneBootstrapper supplies the phone-side
 * services and its own database; each test builds one and calls Run, which fills the static
 * TinyIoCContainer.Current that the assertions then resolve from. The second test finds the
 * registered view models by reading SharedBootstrapper.cs as text, so it depends on locating the
 * solution folder above the test output folder.
 */
using System.Reflection;
using DORVIREN.MINDAMobile.Core;
using DORVIREN.MINDAMobile.Core.Components;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Infrastructure;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Services;
using DORVIREN.MINDASuite.Core.Utilities;
using TinyIoC;
using Xunit;

namespace MINDAMobile.Tests
{
    /// <summary>The app's start: SharedBootstrapper.Run with the parts a phone registers, on a temp SQLite file.</summary>
    [Collection("App")]
    public class BootstrapperTests
    {
        /// <summary>Registers what AndroidBootstrapper adds for the phone, over the shared registrations.</summary>
        private sealed class PhoneBootstrapper : SharedBootstrapper
        {
            /// <summary>
            /// Each PhoneBootstrapper instance gets a new temp subdirectory, so no two instances
            /// share a database file.
            /// </summary>
            public TestApp.Database Database { get; } = new TestApp.Database(Path.Combine(Directory.CreateTempSubdirectory("minda-boot-").FullName, "database.db"));

            /// <summary>
            /// Android is returned so any shared code that checks the OS type sees a phone.
            /// </summary>
            public override AppOsType GetAppOsType()
            {
                return AppOsType.Android;
            }

            protected override void RegisterTypes()
            {
                // The shared registrations go first, and the phone services below are registered
                // after them.
                base.RegisterTypes();

                TinyIoCContainer.Current.Register<ISettingsService>(new TestApp.Settings());
                TinyIoCContainer.Current.Register<ILogService>(new TestApp.Log());
                TinyIoCContainer.Current.Register<IConnectivityComponent>(new TestApp.Online());
                // The same Database instance the first test later opens a connection on, so its
                // assertions read the file that Run filled.
                TinyIoCContainer.Current.Register<IDatabaseDefinition>(Database);
                TinyIoCContainer.Current.Register<ThreadHelper>(new TestApp.BackgroundThreads());
                TinyIoCContainer.Current.Register(new OAuth2Client("minda-mobile", "minda-mobile-secret"));
                TinyIoCContainer.Current.Register<CustomDialogBase, Dialog>();
            }
        }

        /// <summary>The phone's dialog (Android's CustomDialog), which the holding-pen view model drives.</summary>
        private sealed class Dialog : CustomDialogBase
        {
            /// <summary>
            /// Reports never showing, and Show, Dismiss and UpdateDialog do nothing, so view models
            /// that drive a dialog can run with no screen.
            /// </summary>
            public override bool IsShowing => false;

            public override void Show()
            {
            }

            public override void Dismiss()
            {
            }

            public override void UpdateDialog()
            {
            }
        }

        [Fact]
        public void RunCreatesTheDatabaseAndLoadsTheShippedReferenceData()
        {
            var bootstrapper = new PhoneBootstrapper();

            bootstrapper.Run();

            var context = TinyIoCContainer.Current.Resolve<DataContext>();
            Assert.NotEmpty(context.DiagnosisTypes.GetAll());
            Assert.NotEmpty(context.TreatmentTypes.GetAll());

            using var connection = bootstrapper.Database.CreateDatabaseConnection();
            // Exactly two production-type entries come from the shipped reference data, while the
            // events table is empty because nothing has been recorded.
            Assert.Equal(2, connection.Table<MindaEnum>().Count(x => x.Type == MindaEnumType.ProductionType));
            Assert.Equal(0, connection.Table<AnimalEvent>().Count());

            // A second start keeps what is there: the reference data is not loaded twice.
            var diagnosisTypes = context.DiagnosisTypes.GetAll().Count;
            new PhoneBootstrapper().Run();
            Assert.Equal(diagnosisTypes, TinyIoCContainer.Current.Resolve<DataContext>().DiagnosisTypes.GetAll().Count);
        }

        [Fact]
        public void EveryTypeTheBootstrapperRegistersResolves()
        {
            new PhoneBootstrapper().Run();

            // Screens open on a chosen herd, some within an event batch.
            var session = TinyIoCContainer.Current.Resolve<ApplicationSession>();
            // The session is filled before any view model is resolved below.
            session.CurrentHerd = new Herd { AnimalGroupBPNumber = "3104512" };
            session.CurrentEventBatch = new EventBatch { Events = new List<AnimalEvent> { new PregnancyDiagnosisEvent() } };

            // Keeps concrete classes whose names end in ViewModel and that have a public
            // constructor, and then only those whose name appears in the bootstrapper's source as
            // "Register<Name>()". For example, a class FooViewModel is tested only if that exact
            // text appears, so a view model registered in another form is not picked up.
            var registered = typeof(SharedBootstrapper).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.Name.EndsWith("ViewModel") && t.GetConstructors().Length > 0)
                .Where(t => SharedBootstrapperSource.Contains($"Register<{t.Name}>()"))
                .ToList();

            // Without this floor, an empty match list would let the loop below pass with nothing
            // checked.
            Assert.True(registered.Count > 150, $"only {registered.Count} registered view models found");

            var failures = new List<string>();
            // Picks the parameterless generic Resolve<T>; MakeGenericMethod supplies T per type
            // because the types are known only at run time.
            var resolve = typeof(TinyIoCContainer).GetMethod(nameof(TinyIoCContainer.Resolve), Type.EmptyTypes);

            foreach (var type in registered)
            {
                try
                {
                    // Invoke wraps any exception thrown inside Resolve in
                    // TargetInvocationException, which is caught so every failing type is
                    // collected rather than stopping at the first.
                    Assert.NotNull(resolve.MakeGenericMethod(type).Invoke(TinyIoCContainer.Current, null));
                }
                catch (TargetInvocationException ex)
                {
                    // GetBaseException unwraps to the innermost exception, so the message names
                    // the underlying error rather than the wrapper.
                    failures.Add($"{type.Name}: {ex.GetBaseException().GetType().Name}: {ex.GetBaseException().Message}");
                }
            }

            Assert.True(failures.Count == 0, string.Join("\n", failures));
        }

        /// <summary>
        /// Single throws unless exactly one file of that name exists under the root.
        /// </summary>
        private static string SharedBootstrapperSource => File.ReadAllText(Directory.GetFiles(RepositoryRoot, "SharedBootstrapper.cs", SearchOption.AllDirectories).Single());

        private static string RepositoryRoot
        {
            get
            {
                // Walks up from the test output folder until it reaches the folder holding
                // MINDAMobile.sln.
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(folder.FullName, "MINDAMobile.sln")))
                {
                    folder = folder.Parent;
                }

                return Path.Combine(folder.FullName, "002_DORVIRENMINDAMobileCore");
            }
        }
    }
}
