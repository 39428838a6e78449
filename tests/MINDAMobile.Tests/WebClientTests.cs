/*
 * Each test builds a fresh TestApp, resolves view models and services from it, drives them as a
 * screen would, then checks ApplicationSettings and the DataContext tables. Sign-in and herd
 * selection leave work running in the background, so tests call WaitForBackgroundWork before
 * reading results. Herd selection is also awaited through HomeViewModel's AnimalsLoadComplete
 * event. The class fixture shares one MindaApiServer among these tests, and the "App" collection
 * keeps them from running in parallel with other tests in that collection.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using Xunit;

namespace MINDAMobile.Tests
{
    /// <summary>Sign in, herd download and event upload through the app's web client, against the MINDA API replacement.</summary>
    [Collection("App")]
    public class WebClientTests : IClassFixture<MindaApiServer>
    {
        /// <summary>
        /// Herd number that sam.walker gets as the selected herd after sign-in, reused for the
        /// upload test.
        /// </summary>
        private const string KowhaiFlats = "3104512";

        [Fact]
        public async Task SignInTakesASeededUserAndRefusesAWrongPassword()
        {
            var app = new TestApp();
            var signIn = app.Get<SignInViewModel>();
            var settings = app.Get<ApplicationSettings>();

            // The first password is wrong, and the refusal must leave AccessToken null, so a
            // failed attempt stores no token.
            signIn.Username = "sam.walker";
            signIn.Password = "Kowhai2025";
            Assert.Equal(SignInResult.InvalidCredentials, await signIn.SignIn());
            Assert.Null(settings.AccessToken);

            signIn.Password = "Kowhai2026";
            Assert.Equal(SignInResult.Success, await signIn.SignIn());
            // Lets work started by sign-in finish so the settings and herd checks below read
            // settled values.
            app.WaitForBackgroundWork();

            Assert.Equal("Sam Walker", settings.UserDisplayName);
            Assert.Equal(KowhaiFlats, settings.SelectedHerdBPNumber);
            Assert.Equal(501, settings.SelectedFarmID);
            // This user should see exactly one accessible herd.
            Assert.Equal(new[] { KowhaiFlats }, app.Get<DataContext>().Herds.GetAllAccessible().Select(h => h.AnimalGroupBPNumber));
        }

        [Fact]
        public async Task TheChosenHerdDownloadsIntoTheDatabase()
        {
            var app = await SignedInAsync("aroha.ngata", "Totara2026");
            var dataContext = app.Get<DataContext>();

            Assert.True(await ChooseHerdAsync(app, "3208871"));

            Assert.Equal("3208871", app.Get<ApplicationSettings>().SelectedHerdBPNumber);
            // Keys are sorted so the comparison does not depend on the order the table returns
            // them.
            Assert.Equal(new[] { 700201, 700202, 700203, 700204 }, dataContext.Animals.GetAnimalKeysForAnimalsInHerd("3208871").OrderBy(k => k));
            // A herd that was not chosen has no animals stored.
            Assert.Empty(dataContext.Animals.GetAnimalKeysForAnimalsInHerd(KowhaiFlats));
            var rata = dataContext.Animals.Get(700202);
            Assert.Equal("Rata", rata.Name);
            Assert.Equal(202, rata.ManagementNumber);
        }

        [Fact]
        public async Task ARecordedEventUploadsAndComesBackInTheHoldingPen()
        {
            var app = await SignedInAsync("sam.walker", "Kowhai2026");
            var dataContext = app.Get<DataContext>();
            Assert.True(await ChooseHerdAsync(app, KowhaiFlats));

            // The cow gets its own Id, which the holding-pen check below matches on.
            var daisy = new AssociatedCow(dataContext.Animals.Get(700101)) { Id = Guid.NewGuid(), Status = EventStatus.ReadyForUpload };
            var summary = app.Get<HeatEventSummaryViewModel>();
            summary.Event = new HeatEvent
            {
                Id = Guid.NewGuid(),
                EventType = EventType.Heat,
                AnimalGroupBPNumber = KowhaiFlats,
                EventDate = DateTime.Today,
                CreatedDate = DateTime.Now,
                AssociatedAnimals = new List<AssociatedCow> { daisy },
            };
            // Completing the event should queue it among the unsent events that the upload picks
            // up.
            summary.CompleteEvent();

            var upload = app.Get<UploadService>();
            upload.IsManualSync = true;
            await upload.JustDoItAsync();
            // After a manual sync, no event should remain unsent.
            Assert.Empty(dataContext.AnimalEvents.GetAllUnsent(null));

            Assert.True(await app.Get<HoldingPenDownloadService>().DownloadHoldingPenAsync(KowhaiFlats));
            var held = Assert.Single(dataContext.HoldingPen.GetAllForHerd(KowhaiFlats), e => e.Id == daisy.Id);
            Assert.Equal(HoldingPenEventType.Heat, held.EventType);
            Assert.Equal(700101, held.AnimalKey);
            // held.Date is converted to local time before taking the date, so it compares with
            // DateTime.Today in the same zone.
            Assert.Equal(DateTime.Today, held.Date.LocalDateTime.Date);
        }

        /// <summary>Chooses a herd on the home screen, which downloads it when it has no animals yet.</summary>
        private static async Task<bool> ChooseHerdAsync(TestApp app, string animalGroupBPNumber)
        {
            // The completion source turns the one-off event into an awaitable task, and
            // TrySetResult ignores any later raises.
            var loaded = new TaskCompletionSource<AnimalsLoadedEventArgs>();
            var home = app.Get<HomeViewModel>();
            home.AnimalsLoadComplete += (s, e) => loaded.TrySetResult(e);
            home.SelectHerd(animalGroupBPNumber);
            // The one-minute limit makes a missing event fail the test with a timeout instead of
            // hanging.
            var result = await loaded.Task.WaitAsync(TimeSpan.FromMinutes(1));
            app.WaitForBackgroundWork();
            // Returns false when loading failed or when the completion reported a different herd.
            return result.AnimalsLoaded && result.AnimalGroupBpNumber == animalGroupBPNumber;
        }

        private static async Task<TestApp> SignedInAsync(string username, string password)
        {
            var app = new TestApp();
            var signIn = app.Get<SignInViewModel>();
            signIn.Username = username;
            signIn.Password = password;
            // Asserting success here makes a failed sign-in fail the calling test at once.
            Assert.Equal(SignInResult.Success, await signIn.SignIn());
            app.WaitForBackgroundWork();
            return app;
        }
    }
}
