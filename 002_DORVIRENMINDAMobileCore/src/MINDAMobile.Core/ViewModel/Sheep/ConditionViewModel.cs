/*
 * Builds the liveweight and body condition score tab for one animal. Once the herd has synced that
 * feature, LoadData merges the animal's weights and scores into one row per date, newest first,
 * with "-" where either value is missing. Otherwise the section holds a single prompt to sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	/// <summary>
	/// One merged date's values; either may be null when only the other was recorded that day.
	/// </summary>
	public class ConditionRow {
		public Decimal? Weight { get; set; }
		public Decimal? ConditionScore { get; set; }

		public ConditionRow(Decimal? weight, Decimal? conditionScore) {
			Weight = weight;
			ConditionScore = conditionScore;
		}
	}

	public class ConditionViewModel : IAnimalTabViewModel
	{
		private const string EMPTY_VALUE = "-";

		protected readonly DataContext _dataContext;

		protected ApplicationSession _session => IoC.Get<ApplicationSession>();

		protected string RelevantAnimalGroupBpNumber => _session.CurrentHerd?.AnimalGroupBPNumber ?? Animal?.AnimalGroupBPNumber;

		public bool HasSyncedLiveweightBcsInfo => _dataContext.LastSyncStatus.HasSyncedFeature(RelevantAnimalGroupBpNumber, SyncFeature.LiveweightBcs);

		public readonly string NoDataMessage = "This animal has had no Liveweight or BCS recorded since the start of last season.";

		public ConditionViewModel(DataContext context) {
			_dataContext = context;
			Data = new List<DataSectionModel>();
		}
		public Animal Animal { get; set; }

		public List<DataSectionModel> Data { get; set; }

		public bool ShouldShowNoDataMessage { get; private set; }

		public void LoadData() {
			Data = new List<DataSectionModel>();

			var weightsAndScoresSection = new DataSectionModel { Header = "Liveweight/BCS" };
			Data.Add(weightsAndScoresSection);

			if (HasSyncedLiveweightBcsInfo)
			{
				weightsAndScoresSection.Rows.Add(new TwoColumnHeaderRowModel {
					LeftColumnLabel = "Weight",
					RightColumnLabel = "BCS"
				});

				// Grouping by date and keeping the last entry of each group leaves one value per
				// date, so ToDictionary below meets no duplicate keys; since sorting by the same
				// date keeps input order, two weights of 400 and 410 on one day keep whichever
				// comes later in Liveweights.
				var weights = Animal.Liveweights.GroupBy(x => (x.Date)).Select(x => x.OrderBy(e => (e.Date)).Last()).ToList();
				var scores = Animal.BodyConditionScores.GroupBy(x => (x.Date)).Select(x => x.OrderBy(e => (e.Date)).Last()).ToList();

				// Weight rows come first; a score on a date that already has a weight fills that
				// row, and any other score adds a score-only row.
				var weightsAndScores = weights.ToDictionary(x => x.Date, x => new ConditionRow(x.Weight, null));
				foreach (var score in scores)
				{
					if (weightsAndScores.ContainsKey(score.Date))
						weightsAndScores[score.Date].ConditionScore = score.ConditionScore;
					else
						weightsAndScores.Add(score.Date, new ConditionRow(null, score.ConditionScore));
				}

				ShouldShowNoDataMessage = !weightsAndScores.Any();
				foreach(var date in weightsAndScores.OrderByDescending(x => x.Key)) {
					var dateString = date.Key.GetDateTheWayEliLikesIt(false);
					// A weight of 412.37 shows as "412.4 kg" and a score of 3.5 as "3.5"; missing
					// values show as "-".
					var weightString = date.Value.Weight.HasValue ? $"{date.Value.Weight:N1} kg" : EMPTY_VALUE;
					var scoreString = date.Value.ConditionScore?.ToString("N1") ?? EMPTY_VALUE;
					weightsAndScoresSection.Rows.Add(new TwoColumnDataRowModel {
						Label = dateString,
						Value = weightString,
						Value2 = scoreString
					});
				}
			}
			else
			{
				// Without a synced LiveweightBcs feature the table is replaced by a prompt row,
				// and ShouldShowNoDataMessage is not updated.
				weightsAndScoresSection.Rows.Add(new DataRowModel {
					Value = "Please sync app",
					HighlightText = "Please sync app"
				});
			}
		}
	}
}
