/*
 * Holds one animal for a view screen and shares it with six section view models. GetAnimal loads
 * the animal through the data context, throws if none comes back, then assigns it to every section
 * model, so it must run before those models are used. The title, sex and tab checks read the
 * loaded animal and tolerate a null one. The add-event check combines the current section with the
 * session herd's permission.
 */
using System;
using System.Runtime.InteropServices.ObjectiveC;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;

using DORVIREN.MINDAMobile.Core.Services;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class ViewAnimalViewModel
	{
		private DataContext _queryService;
		private readonly string TAG = string.Format ("{0} {1}", MobileAppConstants.TAG, "ViewAnimalViewModel");
		public string NextButtonText = "Add event";
		private ApplicationSettings _settings;

		/// <summary>
		/// Resolved from the IoC container on every read instead of being stored, so it reflects
		/// whatever session is registered at that moment.
		/// </summary>
		private ApplicationSession _session
		{
			get { return DORVIREN.MINDASuite.Core.Infrastructure.IoC.Get <ApplicationSession>(); }
		}

		public ViewAnimalViewModel (DataContext queryService, ApplicationSettings settings, EssentialsViewModel essentialsViewModel, ProductionViewModel productionViewModel, ReproductionViewModel reproductionViewModel, HealthViewModel healthViewModel, ConditionViewModel conditionViewModel,  AnimalNotesViewModel animalNotesViewModel)
		{
			_queryService = queryService;
			_settings = settings;
			EssentialsViewModel = essentialsViewModel;
			ProductionViewModel = productionViewModel;
			ReproductionViewModel = reproductionViewModel;
			HealthViewModel = healthViewModel;
			ConditionViewModel = conditionViewModel;
			AnimalNotesViewModel = animalNotesViewModel;

		}

		public Animal Animal { get; set; }

		public EssentialsViewModel EssentialsViewModel { get; private set; }

		public ProductionViewModel ProductionViewModel { get; private set; }

		public ReproductionViewModel ReproductionViewModel { get; private set; }

		public HealthViewModel HealthViewModel { get; private set; }

		public ConditionViewModel ConditionViewModel { get; private set; }

		public AnimalNotesViewModel AnimalNotesViewModel { get; private set; }

		/// <summary>
		/// Prefers the session's current herd group number, falls back to the animal's own, and is
		/// null when both are missing.
		/// </summary>
		protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

		public bool HasSyncedA2Status => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.A2Status);

		public string Title
		{
			get
			{
				if (Animal == null)
				{
					return string.Empty;
				}
				// A male with management number 42 gives "Bull 42"; without a management number
				// the secondary identifier is used instead.
				return string.Format("{0} {1}", AnimalIsMale ? "Bull" : "Cow", Animal.ManagementNumber?.ToString() ?? Animal.SecondaryIdentifier);
			}
		}

		public void GetAnimal(int animalKey)
		{
			using (new LoggingStopwatch(string.Format("{0} {1}", TAG, "Get Animal"))) {

				using (new LoggingStopwatch(string.Format("{0} {1}", TAG, "Get Animal - Database Query"))) {
					// Keys of zero or below skip the query and leave Animal null, which the check
					// below turns into an exception.
					Animal = animalKey > 0 ? _queryService.Animals.Get(animalKey, true, true) : null;
				}
				if (Animal == null)
				{
					throw new Exception("Got to lookup screen with an animal key that retrieved no animal");
				}

				EssentialsViewModel.Animal = Animal;
				ProductionViewModel.Animal = Animal;
				ReproductionViewModel.Animal = Animal;
				HealthViewModel.Animal = Animal;
				ConditionViewModel.Animal = Animal;
				AnimalNotesViewModel.Animal = Animal;
			}
		}

		public bool IsTabEnabled (Tab tab)
		{
			// Reproduction and Production are disabled only for a loaded male animal; every other
			// case stays enabled.
			return !((tab == Tab.Reproduction || tab == Tab.Production) && AnimalIsMale);
		}

		public bool AnimalIsMale
		{
			get { return Animal == null ? false : Animal.Sex == Sex.Male; }
		}

		public bool IfDisplayAddEventButton ()
		{
			// A missing current herd yields false, as does a RecordPermission that is not true.
			return _settings.CurrentSection == MindaSection.Lookup && _session.CurrentHerd?.RecordPermission == true;
		}

	}
}
