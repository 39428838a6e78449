/*
 * Builds the reproduction tab for one animal as a list of titled sections of display rows. Once
 * Animal is set, LoadData rebuilds Data: when ShowCurrentSection holds, it adds the Current,
 * Expected calf details and Matings and heat sections, then it always appends Calvings. Row values
 * come from the display properties, which fall back to EMPTY_VALUE when a date or record is
 * absent. Some rows also carry sync flags read from the data context's last sync status for the
 * relevant group number. Derived values such as LatestMating are recomputed on every read, so
 * nothing is cached between calls.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.ObjectiveC;
using System.Collections.Generic;
using DORVIREN.MINDASuite.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;

using DORVIREN.MINDAMobile.Core.Services;


namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class ReproductionViewModel : IAnimalTabViewModel
	{
		private DataContext _queryService;
		/// <summary>
		/// Placeholder shown wherever a value is missing or cannot be derived.
		/// </summary>
		public const string EMPTY_VALUE = "-";
		private const string PILL_ET = "ET";
		private const string PILL_SGL = "SGL";
		private const string PILL_CONTRACT = "CONTRACT";
		private const string PILL_SEXED_SEMEN = "SEXED";

		/// <summary>
		/// Semen product code that adds the sexed pill; it is compared with case-sensitive string
		/// equality.
		/// </summary>
		private const string SEXED_SEMEN_CODE = "SXD";
		
		public const string ET_RECIPIENT_VALUE = "ET recipient";

		/// <summary>
		/// Resolved from the IoC container on every access rather than held in a field.
		/// </summary>
		private ApplicationSession _session
		{
			get { return DORVIREN.MINDASuite.Core.Infrastructure.IoC.Get <ApplicationSession>(); }
		}

		public readonly string NoDataMessage = "This animal has no recorded calvings";

		public ReproductionViewModel (DataContext queryService)
		{
			_queryService = queryService;

			Data = new List<DataSectionModel> ();
		}

		/// <summary>
		/// Prefers the current herd's group number and falls back to the animal's; null when both
		/// are missing.
		/// </summary>
		protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

		/// <summary>
		/// Sync flags passed to expected-calf rows as the third constructor argument: BW, sire and
		/// sire name use the first, PW and sire breed the second.
		/// </summary>
		public bool HasSyncedExpectedCalfInfo => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.ExpectedCalfInfo);
		public bool HasSyncedMoreExpectedCalfInfo => _queryService.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.MoreExpectedCalfInfo);
		

		public Animal Animal { get; set; }
		public List<DataSectionModel> Data { get; set; }

		/// <summary>
		/// Seasons start on 6 January: 10 March 2024 gives 6 January 2024, while 3 January 2024
		/// falls before it and gives 6 January 2023. Only the date part of the input is compared.
		/// </summary>
		private DateTime GetSeasonStartDate (DateTime date)
		{
			var startDate = new DateTime (date.Year, 1, 6);
			if (date.Date < startDate) {
				startDate = new DateTime (date.Year - 1, 1, 6);
			}
			return startDate;
		}

		private string PDDisplay => !string.IsNullOrEmpty (Animal.PregnancyDiagnosisStatus) ? Animal.PregnancyDiagnosisStatus : EMPTY_VALUE;

		/// <summary>
		/// Each expected-calf display returns EMPTY_VALUE unless ShowExpectedCalving holds, which
		/// also guards the .Value access on the due date.
		/// </summary>
		private string ExpectedCalvingDisplay => ShowExpectedCalving
			? Animal.ExpectedCalvingDate.Value.ToLocalTime ().GetDateTheWayEliLikesIt (false)
			: EMPTY_VALUE;

		private string ExpectedCalvingDiffDisplay => ShowExpectedCalving
			? Animal.ExpectedCalvingDate.Value.ToLocalTime ().GetDifferenceString ()
			: EMPTY_VALUE;

		private string ExpectedCalfBwDisplay => ShowExpectedCalving
			? Animal.ExpectedCalfBW
			: EMPTY_VALUE;

		private string ExpectedCalfPwDisplay => ShowExpectedCalving
			? Animal.ExpectedCalfPW
			: EMPTY_VALUE;

		/// <summary>
		/// Shows the bull code when there is one, otherwise the official id, which may itself be
		/// null.
		/// </summary>
		private string ExpectedCalfSireDisplay => ShowExpectedCalving
			? Animal.ExpectedCalfSireBullCode?.ToString() ?? Animal.ExpectedCalfSireOfficialId
			: EMPTY_VALUE;
		
		private string ExpectedCalfSireBreedDisplay => ShowExpectedCalving
			? Animal.ExpectedCalfSireBreedMakeup
			: EMPTY_VALUE;

		/// <summary>
		/// Checked independently of ShowExpectedCalving, so with a sire name but no due date the
		/// name and breed rows show EMPTY_VALUE.
		/// </summary>
		private bool ShouldShowExpectedCalfSireName => !string.IsNullOrWhiteSpace(Animal.ExpectedCalfSireName);

		private string ExpectedCalfSireNameDisplay => ShowExpectedCalving
			? Animal.ExpectedCalfSireName
			: EMPTY_VALUE;

		/// <summary>
		/// Requires Animal to be set; replaces Data with a fresh list on each call, so rows never
		/// accumulate across reloads.
		/// </summary>
		public void LoadData ()
		{
			Data = new List<DataSectionModel> ();

			if (ShowCurrentSection) {
				var isET = Animal.ExpectedCalfEmbryoTransfer.GetValueOrDefault();
				var isShortGestation = Animal.ExpectedCalfShortGestationLength.GetValueOrDefault();
				var isContract = Animal.ExpectedCalfContractType != null;

				// Each flag contributes one pill, in the order ET, SGL, CONTRACT, SEXED, and the
				// list becomes the expected calf section's pills.
				var pills = new List<string> ();
				if (isET) { pills.Add (PILL_ET); }
				if (isShortGestation) { pills.Add (PILL_SGL); }
				if (isContract) { pills.Add (PILL_CONTRACT); }
				if (Animal.ExpectedCalfSemenProductCode == SEXED_SEMEN_CODE) { pills.Add (PILL_SEXED_SEMEN); }

				var current = new DataSectionModel () { Header = "Current" };
				current.Rows.Add (new LabelledDataRowModel () { Label = PDTitle, Value = PDDisplay });				
				current.Rows.Add (new LabelledDataRowModel () { Label = ContractTitle, Value = ContractDetails });
				current.Rows.Add (new LabelledDataRowModel () { Label = EmbryoTransferTitle, Value = isET ? ET_RECIPIENT_VALUE : EMPTY_VALUE});

				var expectedCalf = new DataSectionModel ()
				{
					Header = "Expected calf details",
					Pills = pills
				};
				expectedCalf.Rows.Add(new LabelledDataRowModel() { Label = ExpectedCalvingTitle, Value = ExpectedCalvingDisplay });
				// The relative due-date row is added only when a due date exists, since otherwise
				// there is nothing to measure from.
				if (ShowExpectedCalving)
				{
					expectedCalf.Rows.Add(new LabelledDataRowModel() { Label = string.Empty, Value = ExpectedCalvingDiffDisplay }) ;
				}
				expectedCalf.Rows.Add(new LabelledDataRowModel(ExpectedCalfBwTitle, ExpectedCalfBwDisplay, HasSyncedExpectedCalfInfo));
				expectedCalf.Rows.Add(new LabelledDataRowModel(ExpectedCalfPwTitle, ExpectedCalfPwDisplay, HasSyncedMoreExpectedCalfInfo));
				expectedCalf.Rows.Add(new LabelledDataRowModel(ExpectedCalfSireTitle, ExpectedCalfSireDisplay, HasSyncedExpectedCalfInfo));
				if (ShouldShowExpectedCalfSireName)
				{
					expectedCalf.Rows.Add(new LabelledDataRowModel(ExpectedCalfSireNameTitle, ExpectedCalfSireNameDisplay, HasSyncedExpectedCalfInfo));
					expectedCalf.Rows.Add(new LabelledDataRowModel(ExpectedCalfSireBreedTitle, ExpectedCalfSireBreedDisplay, HasSyncedMoreExpectedCalfInfo));
				}

				var matingsHeatsSection = new DataSectionModel () { Header = "Matings and heat" };
				matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = LastMatingTitle, Value = LastMatingDate });
				// Difference and bull-name rows follow the last-mating row only when a dated
				// mating exists; the bull name row is skipped when the name is empty.
				if (LatestMatingExists) {
					matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = string.Empty, Value = LastMatingDifferenceString });
					if (!string.IsNullOrEmpty (LatestMating.BullName)) {
						matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = string.Empty, Value = LatestMating.BullName });
					}
				}
				matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = LastHeatTitle, Value = LastHeat });
				// LatestHeatLaterThanToday is true when the last heat's local date is before
				// today, so a heat dated today or later gets no difference row. The difference
				// uses LastHeatDate only, even when LastHeat fell back to a mating's pre-mating
				// heat date.
				if (LatestHeatExists && LatestHeatLaterThanToday) 
				{
					matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = string.Empty, Value = LastHeatDifferenceString });
				}

				// Dated matings, newest first, minus the latest one, which is already shown above.
				var priorMatings = Animal.Matings.Where (x => x.MatingDate.HasValue).OrderByDescending (m => m.MatingDate).Skip (1);
				var previousMating = LatestMating;
				// Walks back through the matings, pairing each with the next newer one. An
				// interval row goes before a mating only when it falls on or after the season
				// start of the newer mating. With a newer mating on 10 Feb 2024 the season starts
				// 6 Jan 2024, so a mating on 20 Jan 2024 gets an interval row and one on 1 Dec
				// 2023 does not.
				if (previousMating != null) {
					foreach (var mating in priorMatings) {
						if (previousMating.MatingDate != null && mating.MatingDate.Value >= GetSeasonStartDate (previousMating.MatingDate.Value)) {
							var returnInterval = string.Format ("{0} return interval",
								mating.MatingDate.Value.ToLocalTime ().GetDifferenceString (previousMating.MatingDate.Value.ToLocalTime (), string.Empty, string.Empty, false));
							matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Value = returnInterval, Deemphasised = true });
						}

						// The filter above leaves only dated matings, so these null checks resolve
						// to the formatted date and the bull name.
						matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = PreviousMatingTitle, Value = mating.MatingDate == null ? EMPTY_VALUE : mating.MatingDate.Value.ToLocalTime ().GetDateTheWayEliLikesIt (false) });
						matingsHeatsSection.Rows.Add (new LabelledDataRowModel () { Label = string.Empty, Value = mating.MatingDate == null ? EMPTY_VALUE : mating.BullName });
						previousMating = mating;
					}
				}

				// Sections are added in display order after all their rows are built.
				Data.Add (current);
				Data.Add (expectedCalf);
				Data.Add (matingsHeatsSection);
			}

			// previous calvings
			var calvingsSection = new DataSectionModel () { Header = "Calvings" };
			// With no calvings, the section holds a single row carrying NoDataMessage.
			if (Animal.Calvings.Count > 0)
			{

				var firstCalving = true;
				// Calvings are listed newest first, with a separator row between consecutive
				// calvings and none before the first.
				foreach (var calving in Animal.Calvings.OrderByDescending(o => o.CalvingDate)) {
					if (!firstCalving)
						calvingsSection.Rows.Add(new SeparatorDataRowModel());

					firstCalving = false;

					calvingsSection.Rows.Add(new LabelledDataRowModel() { Label = "Date", Value = calving.CalvingDate.ToLocalTime().GetDateTheWayEliLikesIt(false) });
					calvingsSection.Rows.Add(new LabelledDataRowModel() { Label = CalfTitle, Value = calving.CalfSex.Description() + ", " + calving.CalfFate.Description() });
					// The birth id row links to the calf's animal key, looked up by the mother's
					// group number and the birth id. Without a birth id it shows placeholder text
					// and no key.
					calvingsSection.Rows.Add(new LabelledAnimalDataRowModel()
					{
						Label = string.Empty,
						Value = string.IsNullOrEmpty(calving.BirthId) ? "No birth ID" : calving.BirthId,
						AnimalKey = string.IsNullOrEmpty(calving.BirthId) ? (int?)null : _queryService.Animals.GetAnimalKey(Animal.AnimalGroupBPNumber, calving.BirthId)
						
					});

					if (calving.BirthingCodes.Any())
						calvingsSection.Rows.Add(new LabelledDataRowModel() { Label = string.Empty, Value = string.Join(", ", calving.BirthingCodes.Select(code => code.Description())) });

					if (!string.IsNullOrEmpty(calving.Notes))
						calvingsSection.Rows.Add(new LabelledDataRowModel() { Label = string.Empty, Value = calving.Notes });
					
					// Assistance level is added for every calving, unlike the optional codes and
					// notes rows above it.
					calvingsSection.Rows.Add(new LabelledDataRowModel() { Label = string.Empty, Value = calving.AssistanceLevel.Description() });				
				}
			}	
			else {
				calvingsSection.Rows.Add(new DataRowModel() { Value = NoDataMessage });
			}

			// The calvings section is appended even when the current sections are skipped.
			Data.Add(calvingsSection);
		}

		/// <summary>
		/// Builds season text plus a scheme label from the latest contract mating. It returns
		/// EMPTY_VALUE when there is no contract mating, when a status is set and the type is not
		/// Standard, or when the type is null or unmatched. As a result, Shed and EmbryoTransfer
		/// labels appear only when the status is null.
		/// </summary>
		public string ContractDetails
		{
			get
			{
				if (Animal.LatestContractMating == null)
				{
					return EMPTY_VALUE;
				}

				string seasonText;
				ContractMatingType? schemeType;
				if (Animal.LatestContractMating != null && Animal.LatestContractMating.Status != null
					&& Animal.LatestContractMating.ContractMatingType != ContractMatingType.Standard)
				{
					return EMPTY_VALUE;
				}

				seasonText = Animal.LatestContractMating.Season.ToString();
				schemeType = Animal.LatestContractMating.ContractMatingType;
				if (schemeType != null)
				{
					switch (schemeType)
					{
						case ContractMatingType.Standard:
							return seasonText + " DORVIREN contract";
						case ContractMatingType.Shed:
							return seasonText + " DORVIREN interest";
						case ContractMatingType.EmbryoTransfer:
							return seasonText + " Embryo transfer";
					
					}
				}
				
				return EMPTY_VALUE;
				

			}
		}

		/// <summary>
		/// Latest mating that has a date; undated matings are excluded, so this is null when no
		/// mating has a date.
		/// </summary>
		private Mating LatestMating => Animal.Matings.OrderByDescending (o => o.MatingDate ?? DateTime.MinValue).Where (o => o.MatingDate != null).FirstOrDefault ();
		public Calving LatestCalving => Animal.Calvings.OrderByDescending (o => o.CalvingDate).FirstOrDefault ();

		/// <summary>
		/// True only when there is a dated mating and at least one calving, and the newest calving
		/// date is before the latest mating date.
		/// </summary>
		public bool HasMatedSinceLastCalving => LatestMating != null && Animal.Calvings.Any () ? Animal.Calvings.Max (c => c.CalvingDate) < LatestMating.MatingDate : false;
		private bool ShowCurrentSection => true;
		public string CurrentTitle => "Current";
		public string ExpectedCalvingTitle => "Due date";
		public string ExpectedCalfBwTitle => "BW";
		public string ExpectedCalfPwTitle => "PW";
		public string ExpectedCalfSireTitle => "Sire";
		public string ExpectedCalfSireNameTitle => "Sire name";
		public string ExpectedCalfSireBreedTitle => "Sire breed";
		public string PDTitle => "PD";
		public string ContractTitle => "Contract";
		public string EmbryoTransferTitle => "ET status";
		public string LastMatingTitle => "Last mating";
		public string LastHeatTitle => "Last heat";
		public string PreviousMatingTitle => "Prev. mating";
		public string PreviousCalvingTitle => "Prev. calving";
		public string CalfTitle => "Calf";	
		/// <summary>
		/// True only when a due date exists and is later than DateTime.MinValue.
		/// </summary>
		public bool ShowExpectedCalving => (Animal.ExpectedCalvingDate ?? DateTime.MinValue) > DateTime.MinValue ? true : false;

		

		/// <summary>
		/// Formats the latest calving as the day and short month, followed by the relative
		/// difference in parentheses; empty string when there are no calvings.
		/// </summary>
		public string LastCalving => LatestCalving == null ? string.Empty : string.Format ("{0} ({1})", LatestCalving.CalvingDate.ToLocalTime ().ToString ("dd MMM"), LatestCalving.CalvingDate.ToLocalTime ().GetDifferenceString ());
		public bool LatestMatingExists => LatestMating != null ? LatestMating.MatingDate != null : false;
		public string LastMatingDifferenceString => LatestMating == null || LatestMating.MatingDate == null ? EMPTY_VALUE : LatestMating.MatingDate.Value.ToLocalTime ().GetDifferenceString ();
		public string LastMatingDate => LatestMating == null || LatestMating.MatingDate == null ? EMPTY_VALUE : LatestMating.MatingDate.Value.ToLocalTime ().GetDateTheWayEliLikesIt (false);
		/// <summary>
		/// Prefers the animal's LastHeatDate; otherwise uses the latest pre-mating heat date among
		/// matings, or EMPTY_VALUE when no mating has one.
		/// </summary>
		public string LastHeat
		{
			get
			{
				if (Animal.LastHeatDate != null)
				{
					return Animal.LastHeatDate.Value.Date.ToLocalTime ().GetDateTheWayEliLikesIt (false);
				}

				// Nulls sort last in descending order, and the FirstOrDefault predicate skips them
				// anyway.
				var latestHeatMating = Animal.Matings.OrderByDescending (x => x.PreMatingHeatDate).FirstOrDefault (x => x.PreMatingHeatDate.HasValue);
				return latestHeatMating == null ? EMPTY_VALUE : latestHeatMating.PreMatingHeatDate.Value.ToLocalTime ().GetDateTheWayEliLikesIt (false);
			}
		}
		/// <summary>
		/// Both sides are whole local dates, so the day difference is exact; a negative value means
		/// the heat fell before today.
		/// </summary>
		private bool LatestHeatLaterThanToday => LatestHeatExists ? (int)(Animal.LastHeatDate.Value.ToLocalTime ().Date - DateTime.Today.Date).TotalDays < 0 : false;
		public bool LatestHeatExists => Animal.LastHeatDate != null ? Animal.LastHeatDate != null : false;
		public string LastHeatDifferenceString => !LatestHeatExists ? EMPTY_VALUE : Animal.LastHeatDate.Value.ToLocalTime ().GetDifferenceString ();
	}
}
