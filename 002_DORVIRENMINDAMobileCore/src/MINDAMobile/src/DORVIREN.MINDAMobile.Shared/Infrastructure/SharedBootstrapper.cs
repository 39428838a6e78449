/*
 * Starts the shared mobile app in a fixed order: it sets up the TinyIoC container, creates or
 * migrates the SQLite schema, seeds reference data, and then patches stored events and sync
 * status. Run drives the sequence and relies on each step's output. Registration must come first,
 * because later steps resolve DataContext, ApplicationSettings and IDatabaseDefinition from the
 * container. The static _sessionSingleton is the shared state: the container hands it out for
 * ApplicationSession, and RestoreSession may replace it with a session saved in the database.
 * Platform subclasses supply GetAppOsType, which selects the embedded resource folder and whether
 * a saved session is restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.ViewModels.Health;
using DORVIREN.MINDAMobile.Core.ViewModels.Lookup;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.WebService;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SQLite;
using TinyIoC;
using static DORVIREN.MINDAMobile.Core.Utilities.ReferenceDataHelper;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDASuite.Core.WebService;
using ICSharpCode.SharpZipLib.Zip;
using DORVIREN.MINDAMobile.Core;

namespace DORVIREN.MINDAMobile.Core.Infrastructure
{
    /// <summary>
    /// Base for the platform bootstraps. A subclass supplies the OS type and may override any step
    /// of Run, but an override should keep the order that Run depends on.
    /// </summary>
    public abstract class SharedBootstrapper
    {
        /// <summary>
        /// Drives two choices here: DeserializeEmbeddedJsonFile reads from the "iOS" resource
        /// folder only for iOS and from "Android" for any other value, and PrePopulateData restores
        /// a saved session only when this returns Android.
        /// </summary>
        public abstract AppOsType GetAppOsType();

        /// <summary>
        /// The order matters. Types are registered before anything is resolved, tables exist before
        /// DataContext queries them, and the HerdChanged handler is attached last so it binds to
        /// the session that PrePopulateData may have restored.
        /// </summary>
        public virtual void Run()
        {
            RegisterTypes();

            CreateDatabase();

            PrePopulateData();

            // DataContext is resolved only after CreateDatabase, so the tables it reads already
            // exist with their current columns.
            var context = IoC.Get<DataContext>();

            context.AnimalEvents.MigrateLastModifiedTime();
            context.EventBatches.MigrateLastModifiedTime();

            // Runs at every start but changes data only once. An event whose numeric tag has moved
            // to the alphanumeric field has TemporaryTagId null, so the filter on the next line
            // skips it after that.
            foreach (var herd in context.Herds.GetAll())
            {
                // Only pending calving events that still carry a numeric temporary tag are picked.
                // Events already sent or with no numeric tag are left as they are.
                var calvingEvents = context.AnimalEvents.GetAllCalvingEvents(herd.AnimalGroupBPNumber).Where(x => x.Status == EventStatus.Pending && x.Data.TemporaryTagId.HasValue).ToList();
          
                calvingEvents.ForEach(x =>
                {
                    // Example: TemporaryTagId 42 becomes TemporaryTagIdAlphanumeric "42" and the
                    // numeric field is cleared. UpdateData is called after both edits, so it sees
                    // the changed Data.
                    x.Data.TemporaryTagIdAlphanumeric = x.Data.TemporaryTagId.ToString();
                    x.Data.TemporaryTagId = null;
                    x.UpdateData();
                });

                // One batch write per herd. A herd with no matching events passes an empty list.
                context.AnimalEvents.UpdateAll(calvingEvents);
            }

            // Subscribes on the session instance resolved at this moment. If _sessionSingleton is
            // replaced later, that new instance will not carry this handler.
            IoC.Get<ApplicationSession>().HerdChanged += h => TroubleshootingSupportService.Instance.IdentifyUser();
        }

        /// <summary>
        /// Seeds lookup tables, brings older installs' sync-status rows up to date, and on Android
        /// restores the persisted session. It depends on the DataContext registered in
        /// RegisterTypes and the tables made by CreateDatabase.
        /// </summary>
        protected virtual void PrePopulateData()
        {
            var context = IoC.Get<DataContext>();
            var settings = IoC.Get<ApplicationSettings>();

            // Seeding happens only when the table is completely empty. Any existing row, even one,
            // stops the bundled JSON from being loaded, so these files never refresh data that is
            // already stored.
            if (context.DiagnosisTypes.GetAll().Count == 0)
            {
                // The JSON comes from an embedded resource in the platform assembly. See
                // DeserializeEmbeddedJsonFile for how the resource name is built.
                var diagnosisTypes = DeserializeEmbeddedJsonFile<ConditionTypesResponse>("diagnosis-types.json").ConditionTypes;
                context.DiagnosisTypes.Add(diagnosisTypes);
            }

            if (context.TreatmentTypes.GetAll().Count == 0)
            {
                var treatmentTypstring = DeserializeEmbeddedJsonFile<ProductTypesResponse>("treatment-types.json").ProductTypes;
                context.TreatmentTypes.Add(treatmentTypstring);
            }

            // Updating the Last Sync Status table for backwards compatibility
            foreach (var herd in context.Herds.GetAll())
            {
                // Applies only to herds with no Removal entry in LastSyncStatus. Each such herd
                // gets one status row added here.
                if (!context.LastSyncStatus.HasSyncedFeature(herd.AnimalGroupBPNumber, SyncFeature.Removal))
                {
                    var syncFeature = context.NaitDetails.GetForHerd(herd.AnimalGroupBPNumber) == null ? SyncFeature.PreRemoval : SyncFeature.PreRemoval;
                    context.LastSyncStatus.Add(herd.AnimalGroupBPNumber, syncFeature);

                    // A user left in the Removal section for the selected herd is moved to Lookup.
                    // The match needs both the section and the herd BP number, so other herds
                    // leave the current section unchanged.
                    if (settings.CurrentSection == MindaSection.Removal && herd.AnimalGroupBPNumber == settings.SelectedHerdBPNumber)
                    {
                        settings.CurrentSection = MindaSection.Lookup;
                    }
                }                
            }

            // Restoring session from database, and it will then get saved against new app for updated code

            if (GetAppOsType() == AppOsType.Android)
            {
                // Get may return null when nothing was saved. In that case the session stays the
                // default instance created with the static field.
                var session = context.SavedSession.Get();

                if (session != null)
                {
                    // PreviousSection is set before RestoreSession, so it is already in place when
                    // the restored session becomes the one the container hands out.
                    settings.PreviousSection = MindaSection.Lookup;
                    RestoreSession(session);
                }
            }
        }

        /// <summary>
        /// Builds the resource name as "DORVIREN.MINDAMobile.&lt;iOS|Android&gt;.&lt;filename&gt;".
        /// For example, on iOS "diagnosis-types.json" resolves to
        /// "DORVIREN.MINDAMobile.iOS.diagnosis-types.json". GetType() returns the concrete
        /// subclass, so the file must be embedded in the assembly that declares the platform
        /// bootstrapper, not in this shared one.
        /// </summary>
        protected virtual T DeserializeEmbeddedJsonFile<T>(string filename)
        {
            var stream = this.GetType().Assembly.GetManifestResourceStream($"DORVIREN.MINDAMobile.{(GetAppOsType() == AppOsType.iOS ? "iOS" : "Android")}.{filename}");
            var json = "";

            // The reader is disposed, which also disposes the resource stream, before
            // deserialization starts. The whole file is held as one string.
            using (var sr = new StreamReader(stream))
            {
                json = sr.ReadToEnd();
            }

            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Replaces the static session with the one stored as JSON. Because the ApplicationSession
        /// registration in RegisterTypes reads _sessionSingleton on each resolve, every resolve
        /// after this returns the restored instance.
        /// </summary>
        private void RestoreSession(SavedSession session)
        {
            // ***** IMPORTANT: if updating the ApplicationSession class, BE SURE THAT IT IS BACKWARDS COMPATIABLE with the database.

            var json = session?.Raw;

            // A null session or an empty Raw string skips the restore and keeps the current
            // session.
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    // The custom converters handle the event types held in the session, and the
                    // contract resolver controls which members are read. Deserializing the stored
                    // JSON with plain default settings could give a different object.
                    var serializerSettings = new JsonSerializerSettings
                    {
                        Converters = new JsonConverter[] { new JsonEventConverter(), new JsonNaitOnlyEventConverter() },
                        ContractResolver = SessionContractResolver.Instance
                    };

                    // If DeserializeObject throws, this assignment never happens and the earlier
                    // session stays. If a later step throws, the new session has already replaced
                    // it.
                    _sessionSingleton = JsonConvert.DeserializeObject<ApplicationSession>(json, serializerSettings);

                    // Herd data is loaded only when the restored session names a herd with a
                    // non-empty BP number. Otherwise the session is kept without loading anything.
                    if (_sessionSingleton.CurrentHerd != null && !string.IsNullOrEmpty(_sessionSingleton.CurrentHerd.AnimalGroupBPNumber))
                    {
                        Load(_sessionSingleton.CurrentHerd.AnimalGroupBPNumber, true);
                    }
                }
                catch (Exception ex)
                {
                    // Restore failures are logged and swallowed, so a corrupt saved session does
                    // not stop start-up.
                    LogHelper.Error("SharedBootstrapper", "Failed to deserialize session", ex);
                }
            }
        }

        /// <summary>
        /// Points the IoC wrapper at TinyIoC's global container and registers services and view
        /// models. This has to finish before CreateDatabase and PrePopulateData resolve anything.
        /// </summary>
        protected virtual void RegisterTypes()
        {
            IoC.SetContainer(TinyIoCContainer.Current);

            // Logs each failed resolve with the type and property. It logs the exception's
            // inner-inner exception, and only that, which is null when the nesting is shallower.
            TinyIoCContainer.Current.SetResolutionFailureCallback((ex, type, property) => {
                String error = $"IoC failed to resolve - Type: {type}, Property: {property}";

                LogHelper.Error(error, ex.InnerException?.InnerException);
                
            });

            TinyIoCContainer.Current.Register<AutoMapperManager>().AsSingleton();
            TinyIoCContainer.Current.Register<ApplicationSettings>().AsSingleton();
            TinyIoCContainer.Current.Register<OAuth2Client>().AsSingleton();
            // One HttpClient instance is registered, so every resolve returns that same client.
            // Its handler transparently decompresses GZip and Deflate responses.
            TinyIoCContainer.Current.Register<HttpClient>(new HttpClient(new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate
            }));
            TinyIoCContainer.Current.Register<IMindaMobileAPIService, MindaMobileAPIService>();
            TinyIoCContainer.Current.Register<DownloadService>().AsSingleton();
            TinyIoCContainer.Current.Register<HoldingPenDownloadService>().AsSingleton();
            TinyIoCContainer.Current.Register<UploadService>().AsSingleton();
            TinyIoCContainer.Current.Register<DataContext>().AsSingleton();
            // Uses a factory rather than an instance, so each resolve reads the static field at
            // that moment. This is what lets RestoreSession swap the session after registration.
            TinyIoCContainer.Current.Register<ApplicationSession>((container, overloads) => _sessionSingleton);
            TinyIoCContainer.Current.Register<ITroubleshootingSupportService, TroubleshootingSupportService>();
            TinyIoCContainer.Current.Register<NotificationDownloadService>().AsSingleton();
            TinyIoCContainer.Current.Register<AnimalNotesDownloadService>().AsSingleton();
            TinyIoCContainer.Current.Register<ConnectivityService>().AsSingleton();
            TinyIoCContainer.Current.Register<SharedItemBadgeService>().AsSingleton();
            TinyIoCContainer.Current.Register<IUserAgentService, UserAgentService>().AsSingleton();

            // View models below are registered with no lifetime call, so they get TinyIoC's
            // default lifetime, unlike the services above marked AsSingleton.
            TinyIoCContainer.Current.Register<HomeViewModel>();
            TinyIoCContainer.Current.Register<SideMenuViewModel>();
            TinyIoCContainer.Current.Register<SignInViewModel>();
            TinyIoCContainer.Current.Register<SettingsViewModel>();
            TinyIoCContainer.Current.Register<NotificationSettingsViewModel>();
            TinyIoCContainer.Current.Register<NotificationSettingsDetailViewModel>();
            TinyIoCContainer.Current.Register<GenericModalWithImageViewModel>();
            TinyIoCContainer.Current.Register<WandBLEModalViewModel>();
            TinyIoCContainer.Current.Register<SyncButtonViewModel>();
            TinyIoCContainer.Current.Register<SyncDetailViewModel>();
            TinyIoCContainer.Current.Register<HighSccViewModel>();
            TinyIoCContainer.Current.Register<DiscardEventViewModel>();
            TinyIoCContainer.Current.Register<LookupHomeViewModel>();
            TinyIoCContainer.Current.Register<ViewAnimalViewModel>();
            TinyIoCContainer.Current.Register<EssentialsViewModel>();
            TinyIoCContainer.Current.Register<ProductionViewModel>();
            TinyIoCContainer.Current.Register<ReproductionViewModel>();
            TinyIoCContainer.Current.Register<HealthViewModel>();
            TinyIoCContainer.Current.Register<ConditionViewModel>();
            TinyIoCContainer.Current.Register<AnimalNotesViewModel>();
            TinyIoCContainer.Current.Register<AddNoteViewModel>();
            TinyIoCContainer.Current.Register<AddEventViewModel>();
            TinyIoCContainer.Current.Register<EnterEventDateViewModel>();
            TinyIoCContainer.Current.Register<FindAnAnimalViewModel>();
            TinyIoCContainer.Current.Register<FindMultipleAnimalsViewModel>();
            TinyIoCContainer.Current.Register<CalvingHomeViewModel>();
            TinyIoCContainer.Current.Register<CalvingHomeViewModel>();
            TinyIoCContainer.Current.Register<AssistanceViewModel>();
            TinyIoCContainer.Current.Register<CalfFateViewModel>();
            TinyIoCContainer.Current.Register<CalfIdViewModel>();
            TinyIoCContainer.Current.Register<CalfSexViewModel>();
            TinyIoCContainer.Current.Register<CalvingDateViewModel>();
            TinyIoCContainer.Current.Register<CalvingStepViewModel>();
            TinyIoCContainer.Current.Register<CalvingSummaryViewModel>();
            TinyIoCContainer.Current.Register<CommentsViewModel>();
            TinyIoCContainer.Current.Register<NotesViewModel>();
            TinyIoCContainer.Current.Register<RecentCalvingDateGroupModel>();
            TinyIoCContainer.Current.Register<RecentCalvingModel>();
            TinyIoCContainer.Current.Register<ResolveTempTagsViewModel>();
            TinyIoCContainer.Current.Register<TempTagColourViewModel>();
            TinyIoCContainer.Current.Register<TempTagIdViewModel>();
            TinyIoCContainer.Current.Register<CalvingCurrentLocationViewModel>();
            TinyIoCContainer.Current.Register<CalvingProductionTypeViewModel>();
            TinyIoCContainer.Current.Register<MatingEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<EnterBullBirthIDViewModel>();
            TinyIoCContainer.Current.Register<EnterBullCodeViewModel>();
            TinyIoCContainer.Current.Register<EnterSemenBatchViewModel>();
            TinyIoCContainer.Current.Register<ManageCowsToMateViewModel>();
            TinyIoCContainer.Current.Register<MatingHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentMatingEventBatchViewModel>();
            TinyIoCContainer.Current.Register<RecentMatingEventDateGroupModel>();
            TinyIoCContainer.Current.Register<SelectCowsToMateViewModel>();
            TinyIoCContainer.Current.Register<SelectMatingTaskViewModel>();
            TinyIoCContainer.Current.Register<SelectProductViewModel>();
            TinyIoCContainer.Current.Register<HealthHomeViewModel>();
            TinyIoCContainer.Current.Register<HealthDiagnosisViewModel>();
            TinyIoCContainer.Current.Register<HealthTreatmentViewModel>();
            TinyIoCContainer.Current.Register<HealthEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<HealthDosageViewModel>();
            TinyIoCContainer.Current.Register<HealthQuartersViewModel>();
            TinyIoCContainer.Current.Register<HealthSeparationViewModel>();
            TinyIoCContainer.Current.Register<HealthWithholdingViewModel>();
            TinyIoCContainer.Current.Register<HealthTreatmentDetailsViewModel>();
            TinyIoCContainer.Current.Register<HealthDosageScheduleViewModel>();
            TinyIoCContainer.Current.Register<HealthPlanDetailsViewModel>();
            TinyIoCContainer.Current.Register<EnterDoseDateViewModel>();
            TinyIoCContainer.Current.Register<RecentHealthEventDetailViewModel>();
            TinyIoCContainer.Current.Register<SaveCommonTreatmentViewModel>();
            TinyIoCContainer.Current.Register<HealthBatchViewModel>();
            TinyIoCContainer.Current.Register<HealthDateViewModel>();
            TinyIoCContainer.Current.Register<MeatWitholdingTabViewModel>();
            TinyIoCContainer.Current.Register<MilkWithholdingTabViewModel>();
            TinyIoCContainer.Current.Register<HealthEventGivenByViewModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentPregnancyDiagnosisDateGroupModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisDiagnosisViewModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisAssessorViewModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisBatchViewModel>();
            TinyIoCContainer.Current.Register<PregnancyDiagnosisBreakdownViewModel>();
            TinyIoCContainer.Current.Register<RemovalEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<RemovalHomeViewModel>();
            TinyIoCContainer.Current.Register<RemovalTypeViewModel>();
            TinyIoCContainer.Current.Register<RecentRemovalDateGroupModel>();
            TinyIoCContainer.Current.Register<RemovalReasonViewModel>();
            TinyIoCContainer.Current.Register<ExpandRecentRemovalEventViewModel>();
            TinyIoCContainer.Current.Register<RemovalNaitDestinationViewModel>();
            TinyIoCContainer.Current.Register<RemovalBuyerDetailsViewModel>();
            TinyIoCContainer.Current.Register<DiedDisposalMethodViewModel>();
            TinyIoCContainer.Current.Register<CurrentLocationViewModel>();
            TinyIoCContainer.Current.Register<RemovalDiedTypeViewModel>();
            TinyIoCContainer.Current.Register<TagHomeViewModel>();
            TinyIoCContainer.Current.Register<TagEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<TagHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentTagDateGroupModel>();
            TinyIoCContainer.Current.Register<TagNewTagViewModel>();
            TinyIoCContainer.Current.Register<TagRecentEventsViewModel>();
            TinyIoCContainer.Current.Register<TagChangeTagRangeViewModel>();
            TinyIoCContainer.Current.Register<PastureHomeViewModel>();
            TinyIoCContainer.Current.Register<EnterPastureCoverViewModel>();
            TinyIoCContainer.Current.Register<HeatHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentHeatEventDateGroupModel>();
            TinyIoCContainer.Current.Register<HeatEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<ExpandRecentHeatEventViewModel>();
            TinyIoCContainer.Current.Register<HeatFindAnimalsViewModel>();
            TinyIoCContainer.Current.Register<BodyConditionScoreHomeViewModel>();
            TinyIoCContainer.Current.Register<BodyConditionScoreScoreViewModel>();
            TinyIoCContainer.Current.Register<BodyConditionScoreEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<RecentBodyConditionScoreEventDateGroupModel>();
            TinyIoCContainer.Current.Register<BodyConditionScoreBatchViewModel>();
            TinyIoCContainer.Current.Register<BatchFindAnAnimalViewModel>();
            TinyIoCContainer.Current.Register<BodyConditionScoreBreakdownViewModel>();
            TinyIoCContainer.Current.Register<LiveweightHomeViewModel>();
            TinyIoCContainer.Current.Register<LiveweightEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<RecentLiveweightEventDateGroupModel>();
            TinyIoCContainer.Current.Register<LiveweightBatchViewModel>();
            TinyIoCContainer.Current.Register<LiveweightWeightViewModel>();
            TinyIoCContainer.Current.Register<NaitMovementHomeViewModel>();
            TinyIoCContainer.Current.Register<NaitMovementDestinationViewModel>();
            TinyIoCContainer.Current.Register<NaitMovementEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<ExpandRecentNaitMovementEventViewModel>();
            TinyIoCContainer.Current.Register<NaitCurrentLocationViewModel>();
            TinyIoCContainer.Current.Register<NaitMovementTypeViewModel>();
            TinyIoCContainer.Current.Register<AssignEidHomeViewModel>();
            TinyIoCContainer.Current.Register<AssignEidBatchViewModel>();
            TinyIoCContainer.Current.Register<AssignEidEnterEidViewModel>();
            TinyIoCContainer.Current.Register<AssignEidEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<ExpandAssignEidDateGroupViewModel>();
            TinyIoCContainer.Current.Register<AssignEidReplacementReasonViewModel>();
            TinyIoCContainer.Current.Register<AssignEidNaitDestinationViewModel>();
            TinyIoCContainer.Current.Register<DryOffHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentDryOffEventDetailViewModel>();
            TinyIoCContainer.Current.Register<DryOffReasonViewModel>();
            TinyIoCContainer.Current.Register<DryOffTreatmentViewModel>();
            TinyIoCContainer.Current.Register<DryOffTreatmentDetailsViewModel>();
            TinyIoCContainer.Current.Register<DryOffEventSummaryViewModel>();
            TinyIoCContainer.Current.Register<DryOffBatchViewModel>();
            TinyIoCContainer.Current.Register<DryOffDateViewModel>();
            TinyIoCContainer.Current.Register<DryOffEventGivenByViewModel>();
            TinyIoCContainer.Current.Register<GroupsHomeViewModel>();
            TinyIoCContainer.Current.Register<ManageGroupAnimalsViewModel>();
            TinyIoCContainer.Current.Register<ManageGroupsViewModel>();
            TinyIoCContainer.Current.Register<GroupNameViewModel>();
            TinyIoCContainer.Current.Register<HealthSelectGroupViewModel>();
            TinyIoCContainer.Current.Register<HealthEventSelectGroupAnimalsViewModel>();
            TinyIoCContainer.Current.Register<ChecklistAnimalsCreateGroupsViewModel>();
            TinyIoCContainer.Current.Register<ChecklistsHomeViewModel>();
            TinyIoCContainer.Current.Register<ChecklistNameViewModel>();
            TinyIoCContainer.Current.Register<CreateChecklistAnimalsViewModel>();
            TinyIoCContainer.Current.Register<ChecklistSelectGroupViewModel>();
            TinyIoCContainer.Current.Register<UseChecklistAnimalsViewModel>();
            TinyIoCContainer.Current.Register<ViewCompletedChecklistViewModel>();
            TinyIoCContainer.Current.Register<EditChecklistAnimalsViewModel>();
            TinyIoCContainer.Current.Register<ChecklistSyncResponseViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenHomeViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenEventDetailViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenSelectedEventsViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenBannerViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenDialogViewModel>();
            TinyIoCContainer.Current.Register<HoldingPenEditSingleAnimalViewModel>();
            TinyIoCContainer.Current.Register<RecentActivityHomeViewModel>();
            TinyIoCContainer.Current.Register<RecentActivityEventDataViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditHomeViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditNameViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditAnimalsViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditSummaryViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditIDFoundViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditIDNotFoundViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditNotInGroupViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditBreakdownViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditSelectGroupViewModel>();
            TinyIoCContainer.Current.Register<HerdAuditIntroductionViewModel>();

            TinyIoCContainer.Current.Register<NaitOnlyHomeViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRegisterViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyIntroductionViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyBirthDateViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyProductionTypeViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRegisterAnimalsViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyLocationViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlySummaryViewModel>();
            TinyIoCContainer.Current.Register<RecentRegisterEventDetailsViewModel>();

            TinyIoCContainer.Current.Register<NaitOnlyDiedDisposalMethodViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalAnimalViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalDateViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalDiedTypeViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalSummaryViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalTypeViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyRemovalViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyDestinationLocationViewModel>();
            TinyIoCContainer.Current.Register<RecentRemovalEventDetailsViewModel>();

            TinyIoCContainer.Current.Register<NaitOnlyFeederCalfViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyFeederCalfAnimalsViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyFeederCalfSaleDateViewModel>();
            TinyIoCContainer.Current.Register<NaitOnlyFeederCalfSummaryViewModel>();
            TinyIoCContainer.Current.Register<RecentFeederCalfEventDetailsViewModel>();
        }

        /// <summary>
        /// Creates every table and migrates some, seeds fixed enum rows, and rebuilds the group and
        /// checklist tables when their schema matches the conditions below. CreateTable in
        /// sqlite-net creates a missing table and adds missing columns to an existing one, so
        /// calling it at every start is how new columns reach older installs.
        /// </summary>
        protected virtual void CreateDatabase()
        {
            // The stopwatch scope covers the whole method, including the catch block, and is
            // labelled with TAG.
            using (new LoggingStopwatch($"{TAG} - CreateDatabase"))
            {
                LogHelper.Info(TAG, "Creating database.");
                
                try
                {
                    // The connection is resolved from TinyIoC directly rather than through the
                    // registered services, and is disposed once all schema work ends.
                    using (var connection = TinyIoCContainer.Current.Resolve<IDatabaseDefinition>().CreateDatabaseConnection())
                    {

                        connection.CreateTable<Herd>();
                        connection.CreateTable<Animal>();
                        connection.CreateTable<Mating>();
                        connection.CreateTable<Heat>();
                        connection.CreateTable<Calving>();
                        connection.CreateTable<HealthRecord>();
                        connection.CreateTable<RecentAnimal>();
                        connection.CreateTable<SemenBatch>();
                        connection.CreateTable<Bull>();
                        connection.CreateTable<CowToMate>();
                        connection.CreateTable<Contract>();
                        connection.CreateTable<CustomAttribute>();
                        connection.CreateTable<PastureCover>();
                        connection.CreateTable<Farm>();
                        connection.CreateTable<Paddock>();
                        connection.CreateTable<FarmWalkPaddock>();
                        connection.CreateTable<DiagnosisType>();
                        connection.CreateTable<DiagnosisTypeCategory>();
                        connection.CreateTable<TreatmentType>();
                        connection.CreateTable<TreatmentTypeCategory>();
                        connection.CreateTable<PlannedDose>();
                        connection.CreateTable<CommonTreatment>();
                        connection.CreateTable<Liveweight>();
                        connection.CreateTable<BodyConditionScore>();
                        connection.CreateTable<AnimalEvent>();
                        connection.CreateTable<AssociatedCow>();
                        connection.CreateTable<RemovalReason>();
                        connection.CreateTable<NaitDetails>();
                        connection.CreateTable<NaitLocation>();
                        connection.CreateTable<NaitOnlyAnimal>();

                        connection.CreateTable<MindaEnum>();

                        // Deprecated UnassignedEid use
                        connection.CreateTable<UnassignedEid>();
                            
                        connection.CreateTable<LastSyncStatus>();
                        connection.CreateTable<SavedEventBatch>();
                        connection.CreateTable<EventLink>();
                        connection.CreateTable<WearableEvent>();

                        // Each enum type is seeded only when it has no rows at all. Adding a new
                        // member to one of these lists later will not reach databases that already
                        // hold that type.
                        if (!connection.Table<MindaEnum>().Any(x => x.Type == MindaEnumType.AnimalDisposalMethod))
                        {
                            // RelatedEnumFilterValues links each disposal method to breeding
                            // statuses. For example, HomeKill is listed only under Slaughtered,
                            // while DisposedAtFarm and AnimalRendering appear under both statuses.
                            var enums = new List<MindaEnumDTO>
                            {
                                new MindaEnumDTO { Value = (int) AnimalDisposalMethod.HomeKill, Description = "HomeKill", RelatedEnumFilterValues = new []{ (int)AnimalBreedingStatus.Slaughtered} },
                                new MindaEnumDTO { Value = (int) AnimalDisposalMethod.DisposedAtFarm, Description = "DisposedAtFarm", RelatedEnumFilterValues = new []{ (int)AnimalBreedingStatus.NonSlaughtered, (int)AnimalBreedingStatus.Slaughtered} },
                                new MindaEnumDTO { Value = (int) AnimalDisposalMethod.MeatProcessorForHuman, Description = "MeatProcessorForHuman", RelatedEnumFilterValues = new []{ (int)AnimalBreedingStatus.Slaughtered} },
                                new MindaEnumDTO { Value = (int) AnimalDisposalMethod.MeatProcessorForPet, Description = "MeatProcessorForPet", RelatedEnumFilterValues = new []{ (int)AnimalBreedingStatus.Slaughtered}},
                                new MindaEnumDTO { Value = (int) AnimalDisposalMethod.AnimalRendering, Description = "AnimalRendering", RelatedEnumFilterValues = new []{ (int)AnimalBreedingStatus.NonSlaughtered, (int)AnimalBreedingStatus.Slaughtered} }
                            };

                            // The second argument runs the insert in one transaction, so all five
                            // rows are written or none are.
                            connection.InsertAll(enums.Select(x => new MindaEnum(x, MindaEnumType.AnimalDisposalMethod)), true);
                        }

                        if (!connection.Table<MindaEnum>().Any(x => x.Type == MindaEnumType.EidReplacementReason))
                        {
                            var enums = new List<MindaEnumDTO>
                            {
                                new MindaEnumDTO { Value = (int) EidReplacementReason.TagLost, Description = "TagLost" },
                                new MindaEnumDTO { Value = (int) EidReplacementReason.TagDamaged, Description = "TagDamaged" },
                            };

                            connection.InsertAll(enums.Select(x => new MindaEnum(x, MindaEnumType.EidReplacementReason)), true);
                        }

                        if (!connection.Table<MindaEnum>().Any(x => x.Type == MindaEnumType.ProductionType))
                        {
                            var enums = new List<MindaEnumDTO>
                            {
                                new MindaEnumDTO { Value = (int) ProductionType.Dairy, Description = "Dairy" },
                                new MindaEnumDTO { Value = (int) ProductionType.Beef, Description = "Beef" },
                            };

                            connection.InsertAll(enums.Select(x => new MindaEnum(x, MindaEnumType.ProductionType)), true);
                        }

                        if (!connection.Table<MindaEnum>().Any(x => x.Type == MindaEnumType.DiedType))
                        {
                            var enums = new List<MindaEnumDTO>
                            {
                                new MindaEnumDTO { Value = (int) DiedType.NotSlaughtered, Description = "NotSlaughtered" },
                                new MindaEnumDTO { Value = (int) DiedType.Slaughtered, Description = "Slaughtered" },
                            };

                            connection.InsertAll(enums.Select(x => new MindaEnum(x, MindaEnumType.DiedType)), true);
                        }

                        // GetTableInfo returns the table's columns. For a database with no Group
                        // table the list is empty, so the drop branch below also runs on a fresh
                        // install.
                        var groupTableInfo = connection.GetTableInfo("Group");

                        // Check for the DatabaseId column in the Group table
                        if (!groupTableInfo.Where(x => x.Name == "DatabaseId").ToList().Any())
                        {
                            // All three group tables are dropped together and recreated further
                            // down with the current schema, so memberships and interests are never
                            // left pointing at rebuilt groups.
                            connection.DropTable<Group>();
                            connection.DropTable<GroupMembership>();
                            connection.DropTable<GroupInterest>();

                            // Herds whose sync reached Groups or later are set back to
                            // HerdTestPerformedInHerdMarker. This relies on SyncFeature values
                            // being ordered, so their recorded progress no longer reaches Groups
                            // after the tables are dropped.
                            var herdsAfterSync = connection.Table<LastSyncStatus>().Where(x => x.LastSyncedFeature >= SyncFeature.Groups).ToList();

                            foreach (var herd in herdsAfterSync)
                            {
                                herd.LastSyncedFeature = SyncFeature.HerdTestPerformedInHerdMarker;
                            }

                            // The rolled-back statuses are written in one transaction.
                            connection.UpdateAll(herdsAfterSync, true);
                        }

                        // The checklist test is the reverse of the group test: these tables are
                        // dropped only when a DatabaseId column is present, then recreated below.
                        var checklistTableInfo = connection.GetTableInfo("Checklist");

						// Check for the DatabaseId column in the Checklist tables
						if (checklistTableInfo.Where(x => x.Name == "DatabaseId").ToList().Any())
						{
							connection.DropTable<Checklist>();
							connection.DropTable<ChecklistMembership>();
						}

						// Group tables are created after the possible drop above. Moving these
						// lines earlier would keep the old schema.
						connection.CreateTable<Group>();
                        connection.CreateTable<GroupMembership>();
                        connection.CreateTable<GroupInterest>();

                        connection.CreateTable<LogMessage>();

                        connection.CreateTable<SavedSession>();

                        // These follow the checklist drop for the same reason as the group tables.
                        connection.CreateTable<Checklist>();
                        connection.CreateTable<ChecklistMembership>();
                        connection.CreateTable<TemporaryTagDeletion>();
                        connection.CreateTable<LocalNotification>();
                        connection.CreateTable<BannerNotification>();
                        connection.CreateTable<AppTileNotification>();
                        connection.CreateTable<HoldingPenEvent>();
                        connection.CreateTable<ReferenceHealthRecord>();
                        connection.CreateTable<AnimalNote>();
                        connection.CreateTable<AnimalNoteCategory>();
                        connection.CreateTable<HerdAudit>();
                        connection.CreateTable<HerdAuditMembership>();

                        connection.CreateTable<NaitOnlyEvent>();
                        connection.CreateTable<NaitOnlyAssociatedEid>();

                        connection.CreateTable<NaitOnlyEventLink>();

                        connection.CreateTable<User>();
                        connection.CreateTable<RecentActivity>();
                        connection.CreateTable<RecentActivityData>();
                    }
                }
                catch (Exception ex) 
                {
                    LogHelper.Error(TAG, ex);
                    // The error is logged and rethrown, so Run stops before PrePopulateData
                    // touches a schema that is only partly built.
                    throw;
                }  
            }
        }

        /// <summary>
        /// Label used for this class's log entries and for the CreateDatabase stopwatch.
        /// </summary>
        readonly string TAG = $"{MobileAppConstants.TAG} {"Bootstrap"}";

        /// <summary>
        /// Static, so it is shared by all bootstrapper instances. It starts as an empty session, so
        /// the ApplicationSession factory returns an object even when no saved session is restored.
        /// </summary>
        static ApplicationSession _sessionSingleton = new ApplicationSession();
    }
}
