using AutoMapper;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Domain.QueryPerformanceModels;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.ViewModels;
using DORVIREN.MINDAMobile.Core.WebService.DTO;
using DORVIREN.MINDASuite.Core.Utilities;
using SQLite;
using SQLiteNetExtensions.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.ConstrainedExecution;

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
	/// <summary>
	/// Implements animal queries for the Animal table
	/// </summary>
	public class AnimalsQueryService : QueryServiceBase<Animal>
	{
		const int BATCH_SIZE = 250;
		const int MAX_RECENT_ANIMALS = 25;
		const int RECENT_MATING_DATE_INTERVAL = -17;

		readonly string TAG = $"{MobileAppConstants.TAG} {nameof(AnimalsQueryService)}";

		/// <summary>
		/// Empty default constructor
		/// </summary>
		public AnimalsQueryService() : base(null, new object())
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="connection">An instance of a SQLiteNetConnection used to access the database</param>
		/// <param name="contextLock">An object used to serialise access to the database - ensuring that reads and writes are thread safe.</param>
		public AnimalsQueryService(SQLiteConnection connection, object contextLock) : base(connection, contextLock)
		{
			AnimalQueryLock = new object();
		}

		public object AnimalQueryLock;

		/// <summary>
		/// Returns whether the herd has any animals in the database
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group (Herd) BP Number.</param>
		/// <returns>Boolean if anyy animals where returned from the database.</returns>
		public virtual bool AnimalsExistForHerd(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var count = _connection.ExecuteScalar<int>(
					$@"select count(*) from {nameof(Animal)} where {nameof(Animal.AnimalGroupBPNumber)}=?", animalGroupBPNumber);
				return count > 0;
			}
		}

		/// <summary>
		/// Checks if an animal exists in the given herd
		/// </summary>
		/// <param name="animalKey">The animal's key</param>
		/// <param name="animalGroupBPNumber">The herd's BP Number</param>
		/// <returns>Animal exists in herd</returns>
		public virtual bool AnimalExistsInHerd(int animalKey, string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animal = _connection.Find<Animal>(animalKey);
				return animal == null ? false : animal.AnimalGroupBPNumber == animalGroupBPNumber;
			}
		}

		/// <summary>
		/// Finds an existing duplicate calving event when creating or editing a calving event
		/// </summary>
		/// <param name="currentEvent">The current event</param>
		/// <param name="animalKey">The animal's key</param>
		/// <param name="daysTillNextCalve">The review date range where you cannot have calved</param>
		public virtual Calving FindDuplicateCalving(AnimalEvent currentEvent, int animalKey, int daysTillNextCalve)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var latestDate = currentEvent.EventDate.AddDays(-daysTillNextCalve);
				var calving = _connection.Table<Calving>()
					.Where(x => x.AnimalKey == animalKey && x.CalvingDate >= latestDate)
					.OrderByDescending(x => x.CalvingDate)
					.FirstOrDefault();
				return calving;
			}
		}

		public virtual List<int> FilterAnimalsInHerd(IEnumerable<int> animalKeys, string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var herdAnimalKeys = _connection
					.Query<AnimalWithOnlyAnimalKey>($@"
						SELECT {nameof(Animal.AnimalKey)}
						FROM {nameof(Animal)}
						WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					", animalGroupBPNumber)
					.Select(x => x.AnimalKey);

				return animalKeys.Intersect(herdAnimalKeys).ToList();
			}
		}

		public virtual List<int> FilterDryOffAnimalsOnDevice(IEnumerable<int> animalKeys, IEnumerable<Guid> eventIdsToExclude)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var dryOffAnimals = new List<int>();
				foreach (var batch in animalKeys.Batch(500))
				{
					var animalKeyLookup = _connection.Table<AssociatedCow>()
						.Where(x => batch.Contains(x.AnimalKey))
						.Select(x => new { x.EventID, x. AnimalKey} )
						.Where(x => !eventIdsToExclude.Contains (x.EventID))
						.ToLookup(x => x.EventID, x => x.AnimalKey);

					foreach (var eventIdBatch in animalKeyLookup.Select(x => x.Key).ToList().Batch(500))
					{
						var dryOffEvents = _connection.Table<AnimalEvent>()
							.Where(x => x.EventTypeId == 15 && eventIdBatch.Contains(x.Id))
							.Select(x => x.Id)
							.ToList();
						dryOffAnimals.AddRange(dryOffEvents.SelectMany(x => animalKeyLookup[x]));
					}
				}
				return dryOffAnimals;
			}
		}

		public virtual List<int> FilterNotInMilk(IEnumerable<int> animalKeys)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>(animalKeys);
				foreach (var batch in animalKeys.Batch(500))
				{
					var unmatingKeys = _connection.Table<Calving>()
						.Where(c => batch.Contains(c.AnimalKey))
						.GroupBy(x => x.AnimalKey)
						.Select(x => x.Key)
						.ToList();
					foreach (var key in unmatingKeys)
					{
						results.Remove(key);
					}
				}
				return results;
			}
		}

		/// <summary>
		/// Filters a given set of animal keys by whether they have a dry off date
		/// </summary>
		/// <param name="animalKeys">The set of animals to filter</param>
		/// <returns>The animals in question</returns>
		[Obsolete]
		public virtual List<int> FilterIsDry(IEnumerable<int> animalKeys)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				foreach (var batch in animalKeys.Batch(500))
				{
					results.AddRange(
						_connection.Table<Animal>()
							.Where(x => batch.Contains(x.AnimalKey) && x.DryOffDate != null)
							.Select(x => x.AnimalKey)
							.ToList()
					);
				}
				return results;
			}
		}

		/// <summary>
		/// Filters a given set of animal keys by whether they are in the herd's dry cows group
		/// </summary>
		/// <param name="animalKeys">The set of animals to filter</param>
		/// <returns>The animals in question</returns>
		public virtual List<int> FilterIsDryFromGroups(IEnumerable<int> animalKeys, string animalGroupBpNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				var dryCowId = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBpNumber && x.Name == "Dry Cows").Select(x => x.Id).FirstOrDefault();
				var dryAnimalKeys = _connection.Table<GroupMembership>().Where(x => x.AnimalGroupBPNumber == animalGroupBpNumber &&  x.GroupId == dryCowId).Select(x => x.AnimalKey).ToList();
				foreach (var batch in animalKeys.Batch(500))
				{
					results.AddRange(
						dryAnimalKeys.Where(x => batch.Contains(x)).Select(x => x).ToList()
					);
				}
				return results;
			}
		}

		/// <summary>
		/// Filters a given set of animal keys by whether they are classified as mature bulls
		/// </summary>
		/// <param name="animalKeys">The set of animals to filter</param>
		/// <returns>The animals in question</returns>
		public virtual List<int> FilterMaleAnimals(IEnumerable<int> animalKeys)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				foreach (var batch in animalKeys.Batch(500))
				{
					results.AddRange(
						_connection.Table<Animal>()
							.Where(x => batch.Contains(x.AnimalKey) && x.Sex == Sex.Male)
							.Select(x => x.AnimalKey)
							.ToList()
					);
				}
				return results;
			}
		}

		public virtual List<int> FilterMatedAnimalsOnMinda(IEnumerable<int> animalKeys)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				var earliestDate = DateTime.Today.AddDays(RECENT_MATING_DATE_INTERVAL);
				foreach (var batch in animalKeys.Batch(500))
				{
					results.AddRange(
						_connection.Table<Mating>()
							.Where(x => batch.Contains(x.AnimalKey) && x.MatingDate >= earliestDate)
							.Select(x => x.AnimalKey)
							.ToList()
					);
				}
				return results;
			}
		}

		public virtual List<int> FilterMatedAnimalsOnDevice(IEnumerable<int> animalKeys, Guid? eventIdToExclude = null)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				var compareDate = DateTime.Today.AddDays(RECENT_MATING_DATE_INTERVAL);
				foreach (var batch in animalKeys.Batch(500))
				{
					var animalKeyLookup = _connection.Table<AssociatedCow>()
						.Where(x => batch.Contains(x.AnimalKey))
						.Where(x => eventIdToExclude == null || x.EventID != eventIdToExclude)
						.ToLookup(x => x.EventID, x => x.AnimalKey);

					foreach (var eventIdBatch in animalKeyLookup.Select(x => x.Key).ToList().Batch(500))
					{
						var matedEvents = _connection.Table<AnimalEvent>()
							.Where(x => (x.EventTypeId == 0 || x.EventTypeId == 1) &&
								x.EventDate >= compareDate &&
								eventIdBatch.Contains(x.Id))
							.Select(x => x.Id)
							.ToList();
						results.AddRange(matedEvents.SelectMany(x => animalKeyLookup[x]));
					}
				}
				return results;
			}
		}

		public virtual List<int> GetAnimalKeysForAnimalsInHerd(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection
					.Query<AnimalWithOnlyAnimalKey>($@"
						SELECT {nameof(Animal.AnimalKey)}
						FROM {nameof(Animal)}
						WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					", animalGroupBPNumber)
					.Select(x => x.AnimalKey)
					.ToList();
			}
		}

		public virtual List<int> FilterRemovalAnimalsOnDevice(IEnumerable<int> animalKeys, Guid? eventIdToExclude = null)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				foreach (var batch in animalKeys.Batch(500))
				{
					var animalKeyLookup = _connection.Table<AssociatedCow>()
						.Where(x => batch.Contains(x.AnimalKey))
						.Where(x => eventIdToExclude == null || x.EventID != eventIdToExclude)
						.ToLookup(x => x.EventID, x => x.AnimalKey);

					foreach (var eventIdBatch in animalKeyLookup.Select(x => x.Key).ToList().Batch(500))
					{
						var matedEvents = _connection.Table<AnimalEvent>()
							.Where(x => x.EventTypeId == 9 &&
								eventIdBatch.Contains(x.Id))
							.Select(x => x.Id)
							.ToList();
						results.AddRange(matedEvents.SelectMany(x => animalKeyLookup[x]));
					}
				}
				return results;
			}
		}

		public virtual List<int> FilterNaitMovementAnimalsOnDevice(IEnumerable<int> animalKeys, Guid? eventIdToExclude = null)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var results = new List<int>();
				foreach (var batch in animalKeys.Batch(500))
				{
					var animalKeyLookup = _connection.Table<AssociatedCow>()
						.Where(x => batch.Contains(x.AnimalKey))
						.Where(x => eventIdToExclude == null || x.EventID != eventIdToExclude)
						.ToLookup(x => x.EventID, x => x.AnimalKey);

					foreach (var eventIdBatch in animalKeyLookup.Select(x => x.Key).ToList().Batch(500))
					{
						var matedEvents = _connection.Table<AnimalEvent>()
							.Where(x => x.EventTypeId == 13 &&
								eventIdBatch.Contains(x.Id))
							.Select(x => x.Id)
							.ToList();
						results.AddRange(matedEvents.SelectMany(x => animalKeyLookup[x]));
					}
				}
				return results;
			}
		}

		public virtual Dictionary<int, ContractMatingType?> FilterContractAnimals(IEnumerable<int> animalKeys)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var output = new Dictionary<int, ContractMatingType?>();
				var season = DomainHelper.Season(DateTime.Now);
				foreach (var batch in animalKeys.Batch(500))
				{
					var batchResults = _connection.Table<Contract>()
					   .Where(x => batch.Contains(x.AnimalKey) && x.ContractType != null && x.Season == season && x.Status == null)
					   .Select(x => new { x.AnimalKey, x.ContractMatingType })
					   .ToList();
					foreach (var result in batchResults)
					{
						if (!output.ContainsKey(result.AnimalKey))
						{
							output.Add(result.AnimalKey, result.ContractMatingType);
						}
					}
				}
				return output;
			}
		}

		public List<int> GetAllTags(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Query<ManagementNumberOnly>(
						$"SELECT DISTINCT {nameof(Animal.ManagementNumber)} FROM {nameof(Animal)} WHERE {nameof(Animal.AnimalGroupBPNumber)} = ? AND {nameof(Animal.ManagementNumber)} NOT NULL",
						animalGroupBPNumber
				).Select(x => x.ManagementNumber).ToList();
			}
		}

		/// <summary>
		/// Find the ids of an animal via the animal key
		/// </summary>
		/// <param name="animalKey">The animal key of the animal</param>
		/// <returns>The animal with its ids, or null if it is not in the herd</returns>
		public AnimalWithIds GetAnimalWithIdsByAnimalKey(int animalKey, string animalGroupBpNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animal = _connection.Table<Animal>().Where(x => x.AnimalKey == animalKey && x.AnimalGroupBPNumber == animalGroupBpNumber).FirstOrDefault();
				if (animal == null)
				{
					return null;
				}
				return new AnimalWithIds { AnimalKey = animalKey, AhbId = animal.AhbId, EId = animal.EId, BirthId = animal.BirthId, PrimaryIdentifier = animal.PrimaryIdentifier};
			}
		}

		/// <summary>
		/// Updates all the animals in the database.
		/// </summary>
		/// <param name="animals">The animals to import into the database.</param>
		/// <param name="animalGroupBPNumber">The herd BPNumber of the animal.</param>
		public void UpdateAllAnimals(IEnumerable<Animal> animals, string animalGroupBPNumber)
		{
			lock (AnimalQueryLock)
			{
				//Some preChecks to see if we should/might have to do our wipe
				var animalsInTransactAgainst = animals.Select(a2 => a2.AnimalKey).ToArray();
				List<int> animalKeysInDb;

				using (new QueryServiceLocker(_lock, ToString()))
				{
					animalKeysInDb = _connection.Query<AnimalWithOnlyAnimalKey>($"select {nameof(Animal.AnimalKey)} from {nameof(Animal)} where {nameof(Animal.AnimalGroupBPNumber)} = ?", animalGroupBPNumber).Select(x => x.AnimalKey).ToList();
				}

				using (new LoggingStopwatch($"{TAG} Deleting animals"))
				{
					try
					{
						var animalKeysToDelete = animalKeysInDb.ButNot(animalsInTransactAgainst);
						var sqlAnimalKeys = String.Join(",", animalKeysToDelete);

						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{

								LogHelper.Verbose(TAG, "Delete Animals");
								_connection.Execute(
									$"delete from {nameof(Animal)} where {nameof(Animal.AnimalKey)} in ({sqlAnimalKeys})");
								_connection.Execute(
									$"delete from {nameof(RecentAnimal)} where {nameof(RecentAnimal.AnimalKey)} in ({sqlAnimalKeys})");
								_connection.Execute(
									$"delete from {nameof(Calving)} where {nameof(Calving.AnimalKey)} in ({sqlAnimalKeys})");
								_connection.Execute(
									$"delete from {nameof(Mating)} where {nameof(Mating.AnimalKey)} in ({sqlAnimalKeys})");
								_connection.Execute(
									$"delete from {nameof(HealthRecord)} where {nameof(HealthRecord.AnimalKey)} in ({sqlAnimalKeys})");
								_connection.Execute(
									$"delete from {nameof(PlannedDose)} where {nameof(PlannedDose.AnimalKey)} in ({sqlAnimalKeys})");
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateAllAnimals";
						ex.Data["ActionTried"] = "Delete";
						ex.Data["animalGroupBPNumber"] = animalGroupBPNumber;
						ex.Data["Count"] = animalsInTransactAgainst.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}

				using (new LoggingStopwatch($"{TAG} Inserting/Updating Animals"))
				{
					foreach (var batch in animals.Batch(BATCH_SIZE))
					{
						using (new LoggingStopwatch($"{TAG} Inserting/Updating Animals Batch"))
						{
							try
							{
								using (new QueryServiceLocker(_lock, ToString()))
								{
									_connection.RunInTransaction(() =>
									{
										_connection.InsertOrReplaceAll(batch);
									});
								}
							}
							catch (Exception ex)
							{
								ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateAllAnimals";
								ex.Data["ActionTried"] = "InsertOrReplace";
								ex.Data["animalGroupBPNumber"] = animalGroupBPNumber;
								ex.Data["Count"] = animalsInTransactAgainst.Count().ToString();
								LogHelper.Error("AnimalsQueryService", ex);
								throw;
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Gets all the approved calvings for the herd.
		/// </summary>
		/// <param name="animalGroupBPNumber">The herd BPNumber of the calving records.</param>
		/// <param name="start">The start date.</param>
		/// <param name="end">The end date.</param>
		public virtual List<UpcomingCalvingDateAnimal> GetApprovedCalvings(string animalGroupBPNumber, DateTime start, DateTime end)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.Table<Animal>()
					.Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.ExpectedCalvingDate == null)
					.ToList();

				return animals
					.Select(x => x.AnimalKey)
					.Batch(500)
					.SelectMany(batch => _connection.Table<Calving>()
						.Where(x => batch.Contains(x.AnimalKey) && x.CalvingDate >= start && x.CalvingDate <= end)
						.Select(x => new { x.CalvingDate, x.AnimalKey })
						.ToList()
						.Select(x => new UpcomingCalvingDateAnimal(x.CalvingDate, animals.Find(a => a.AnimalKey == x.AnimalKey))))
					.ToList();
			}
		}

		/// <summary>
		/// Returns whether the herd has any animals that match the EID
		/// </summary>
		/// <param name="eid">The EID to try to match.</param>
		/// <param name="animalGroupBPNumber">The Animal Group (Herd) BP Number.</param>
		/// <returns>Boolean if any animals where returned from the database.</returns>
		public bool AnyAnimalsInHerdMatchEid(string eid, string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var eidStrippedSpace = eid.Insert(eid.Length - 12, " ");

				string query = $@"
					SELECT COUNT(*) FROM {nameof(Animal)}
					WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					AND {nameof(Animal.EId)} = ?
					LIMIT 1
				";

				return _connection.ExecuteScalar<int>(query, animalGroupBPNumber, eidStrippedSpace) > 0;
			}
		}

		/// <summary>
		/// Returns whether the herd has any animals that match the search string
		/// </summary>
		/// <param name="filterText">The search string to try to match.</param>
		/// <param name="animalGroupBPNumber">The Animal Group (Herd) BP Number.</param>
		/// <returns>Boolean if any animals where returned from the database.</returns>
		public bool AnyAnimalsInHerdMatchSearch(string filterText, string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				string queryTags = $@"
					SELECT COUNT(*) FROM {nameof(Animal)}
					WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					AND {nameof(Animal.ManagementNumber)} LIKE ?
					LIMIT 1
				";

				string queryBirthId = $@"
					SELECT COUNT(*) FROM {nameof(Animal)}
					WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					AND REPLACE({nameof(Animal.BirthId)},'-','') LIKE ?
					LIMIT 1
				";

				string queryAhbId = $@"
					SELECT COUNT(*) FROM {nameof(Animal)}
					WHERE {nameof(Animal.AnimalGroupBPNumber)} = ?
					AND REPLACE({nameof(Animal.AhbId)},'-','') LIKE ?
					LIMIT 1
				";

				return
					_connection.ExecuteScalar<int>(queryTags, animalGroupBPNumber, filterText + "%") > 0 ||
					_connection.ExecuteScalar<int>(queryBirthId, animalGroupBPNumber, "%" + filterText + "%") > 0 ||
					_connection.ExecuteScalar<int>(queryAhbId, animalGroupBPNumber, "%" + filterText + "%") > 0;
			}
		}

		#region Update Methods

		/// <summary>
		/// Updates matings in the database.
		/// </summary>
		/// <param name="matings">The matings to import into the database.</param>
		public virtual void UpdateMatings(List<Mating> matings)
		{
			foreach (var batch in matings.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch("MatingsQueryService Inserting/Update Matings Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									_connection.Execute($"delete from {nameof(Mating)} where {nameof(Mating.AnimalKey)}=?", item.Key);
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateMatings";
						ex.Data["ActionTried"] = "DeleteThenInsert";
						ex.Data["Count"] = matings.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Updates Heats in the database.
		/// </summary>
		/// <param name="heats">The heats to import into the database.</param>
		public virtual void UpdateHeats(List<Heat> heats)
		{
			foreach (var batch in heats.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{nameof(AnimalsQueryService)} Inserting/Update Heats Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									_connection.Execute($"delete from {nameof(Heat)} where {nameof(Heat.AnimalKey)}=?", item.Key);
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateHeats";
						ex.Data["ActionTried"] = "DeleteThenInsert";
						ex.Data["Count"] = heats.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}
		/// <summary>
		/// Gets the calving schedule for a herd
		/// </summary>
		/// <param name="bpNumber">The bp number</param>
		public virtual List<CalvingScheduleAnimal > GetCalvingSchedule(string bpNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var sixMonth = DateTime.Now.AddMonths(-6);
				var query = $@"
WITH calvedIndicators AS (
-- get animals with expected calving dates
	select a.animalkey,
		a.expectedcalvingdate [date],
		cast(0 as bit) as CalvedIndicator,
		cast(0 as bit) as PendingIndicator,
		a.ManagementNumber,
		a.BirthId,
		a.AhbId,
		a.EId,
        a.IsDueDateBasedOnAgedPregnancyDiagnosis
	from Animal a
	where a.AnimalGroupBPNumber = ? and a.expectedcalvingdate is not null and (
		a.ManagementNumber is not null or
		a.BirthId is not null or
		a.AhbId is not null or
		a.EId is not null
	)

-- get animals with calvings in Minda Live
	union
	select a.animalkey,
		c.calvingdate [date],
		cast(1 as bit) as CalvedIndicator,
		cast(0 as bit) as PendingIndicator,
		a.ManagementNumber,
		a.BirthId,
		a.AhbId,
		a.EId,
		a.IsDueDateBasedOnAgedPregnancyDiagnosis
	from Animal a
	inner join Calving c on c.animalkey = a.animalkey
	where a.AnimalGroupBPNumber = ? and c.calvingdate > ? and (
		a.ManagementNumber is not null or
		a.BirthId is not null or
		a.AhbId is not null or
		a.EId is not null
	)

-- get animals with calvings on the app
	union
	select a.animalkey,
		ae.eventdate [date],
		cast(1 as bit) as CalvedIndicator,
		cast(1 as bit) as PendingIndicator,
		a.ManagementNumber,
		a.BirthId,
		a.AhbId,
		a.EId,
		a.IsDueDateBasedOnAgedPregnancyDiagnosis
	from Animal a
	inner join AssociatedCow ac on ac.animalkey = a.animalkey
	inner join AnimalEvent ae on ae.id = ac.eventid and ae.eventtypeid = 4
	where a.AnimalGroupBPNumber = ? and (
		a.ManagementNumber is not null or
		a.BirthId is not null or
		a.AhbId is not null or
		a.EId is not null
	)
), latestDates AS (
-- get most finalised calving for each animal (between calvings on app and calvings in Minda Live, i.e. live calving trumps app calving)
	SELECT d1.*
	FROM calvedIndicators d1
	LEFT JOIN calvedIndicators d2 ON (d1.animalkey = d2.animalkey AND d2.PendingIndicator < d1.PendingIndicator AND d2.CalvedIndicator = 1)
	WHERE d2.animalkey IS NULL and d1.CalvedIndicator = 1
-- get latest expected calving date (this should not change anything, as there should only ever be 1 per animal)
	union
	SELECT d1.*
	FROM calvedIndicators d1
	LEFT JOIN calvedIndicators d2 ON (d1.animalkey = d2.animalkey AND d2.date > d1.date and d2.CalvedIndicator = 0)
	WHERE d2.animalkey IS NULL and d1.CalvedIndicator = 0
)
-- get animals with calvings, and animals with expected calving dates without an app-only calving
SELECT d1.animalkey as AnimalKey,
	d1.date as [Date],
	d1.CalvedIndicator,
	d1.ManagementNumber,
	d1.BirthId,
	d1.AhbId,
	d1.EId,
    d1.IsDueDateBasedOnAgedPregnancyDiagnosis
FROM latestDates d1
LEFT JOIN latestDates d2 ON (d1.animalkey = d2.animalkey AND d1.PendingIndicator != d2.PendingIndicator AND d1.CalvedIndicator < d2.CalvedIndicator)
WHERE d2.animalkey IS NULL
";
				return _connection.Query<CalvingScheduleAnimal>(query, bpNumber, bpNumber, sixMonth, bpNumber);
			}
		}


		/// <summary>
		/// Updates calvings in the database.
		/// </summary>
		/// <param name="calvings">The calvings to import into the database.</param>
		public void UpdateCalvings(IEnumerable<Calving> calvings)
		{

			foreach (var batch in calvings.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{TAG} Inserting/Update Calvings Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									_connection.Execute($"delete from {nameof(Calving)} where {nameof(Calving.AnimalKey)}=?",
										item.Key);
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateCalvings";
						ex.Data["ActionTried"] = "DeleteThenInsert";
						ex.Data["Count"] = calvings.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Updates contracts in the database.
		/// </summary>
		/// <param name="animals">The animal to import into the database.</param>
		/// <remarks>Animals without contracts will have their contracts deleted.</remarks>
		public void UpdateContracts(IEnumerable<AnimalDTO> animals)
		{
			var contracts = animals.Where(x => x.ContractMatings != null).SelectMany(animal =>
				animal.ContractMatings.Select(contract => new Contract
				{
					AnimalKey = animal.AnimalKey,
					Season = contract.Season,
					ContractType = contract.ContractType,
					Status = contract.CalfStatus,
				}));
			DeleteContracts(animals.Select(x => x.AnimalKey));
			UpdateContracts(contracts);
		}

		public void DeleteContracts(IEnumerable<int> animalKeys)
		{
			foreach (var batch in animalKeys.Batch(500))
			{
				using (new LoggingStopwatch($"{TAG} Deleting Contracts Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var key in batch)
								{
									_connection.Execute($"delete from {nameof(Contract)} where {nameof(Contract.AnimalKey)}=?", key);
								}

							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.DeleteContracts";
						ex.Data["ActionTried"] = "Delete";
						ex.Data["Count"] = batch.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Updates contracts in the database.
		/// </summary>
		/// <param name="contracts">The contracts to import into the database.</param>
		public void UpdateContracts(IEnumerable<Contract> contracts)
		{

			foreach (var batch in contracts.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{TAG} Inserting/Updating Contracts Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateContracts";
						ex.Data["ActionTried"] = "DeleteThenInsert";
						ex.Data["Count"] = contracts.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Updates custom attribtues in the database.
		/// </summary>
		/// <param name="attributes">The custom attributes to import into the database.</param>
		public void UpdateCustomAttributes(IEnumerable<CustomAttribute> attributes)
		{
			foreach (var batch in attributes.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{TAG} Inserting/Updating Custom Attributes Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									_connection.Execute($"delete from {nameof(CustomAttribute)} where {nameof(CustomAttribute.AnimalKey)}=?",
										item.Key);
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.UpdateCustomAttributes";
						ex.Data["ActionTried"] = "DeleteThenInsert";
						ex.Data["Count"] = attributes.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Deletes all liveweights in the database.
		/// </summary>
		public void DeleteLiveweights(string animalGroupBpNumber)
		{
			using (new LoggingStopwatch($"{TAG} Deleting Liveweights"))
			{
				try
				{
					using (new QueryServiceLocker(_lock, ToString()))
					{
						_connection.RunInTransaction(() =>
						{
							_connection.Execute($"delete from {nameof(Liveweight)} where {nameof(Liveweight.AnimalGroupBpNumber)}=?", animalGroupBpNumber);
						});
					}
				}
				catch (Exception ex)
				{
					ex.Data["TransactionMethod"] = "AnimalsQueryService.DeleteLiveweights";
					ex.Data["ActionTried"] = "Delete";
					LogHelper.Error("AnimalsQueryService", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Insters the liveweights in the database.
		/// </summary>
		/// <param name="liveweights">The liveweights.</param>
		public void InsertLiveweights(IEnumerable<Liveweight> liveweights)
		{
			foreach (var batch in liveweights.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{TAG} Inserting Liveweight Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.InsertLiveweights";
						ex.Data["ActionTried"] = "Insert";
						ex.Data["Count"] = liveweights.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Deletes all body condition scores in the database.
		/// </summary>
		public void DeleteBodyConditionScores(string animalGroupBpNumber)
		{
			using (new LoggingStopwatch($"{TAG} Deleting BodyConditionScores"))
			{
				try
				{
					using (new QueryServiceLocker(_lock, ToString()))
					{
						_connection.RunInTransaction(() =>
						{
							_connection.Execute($"delete from {nameof(BodyConditionScore)} where {nameof(BodyConditionScore.AnimalGroupBpNumber)}=?", animalGroupBpNumber);
						});
					}
				}
				catch (Exception ex)
				{
					ex.Data["TransactionMethod"] = "AnimalsQueryService.DeleteBodyConditionScores";
					ex.Data["ActionTried"] = "Delete";
					LogHelper.Error("AnimalsQueryService", ex);
					throw;
				}
			}
		}

		/// <summary>
		/// Inserts the body condition scores in the database.
		/// </summary>
		/// <param name="bodyConditionScores">The body condition scores.</param>
		public void InsertBodyConditionScores(IEnumerable<BodyConditionScore> bodyConditionScores)
		{
			foreach (var batch in bodyConditionScores.GroupBy(x => x.AnimalKey).Batch(15))
			{
				using (new LoggingStopwatch($"{TAG} Inserting BodyConditionScore Batch"))
				{
					try
					{
						using (new QueryServiceLocker(_lock, ToString()))
						{
							_connection.RunInTransaction(() =>
							{
								foreach (var item in batch)
								{
									foreach (var toInsert in item)
									{
										_connection.Insert(toInsert);
									}
								}
							});
						}
					}
					catch (Exception ex)
					{
						ex.Data["TransactionMethod"] = "AnimalsQueryService.InsertBodyConditionScores";
						ex.Data["ActionTried"] = "Insert";
						ex.Data["Count"] = bodyConditionScores.Count().ToString();
						LogHelper.Error("AnimalsQueryService", ex);
						throw;
					}
				}
			}
		}
		#endregion

		#region Select Methods

		/// <summary>
		/// Returns the animal with the specified management number.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="managementNumber">The management number of the animal.</param>
		/// <param name="recursive">Whether or not to load all nested children, recursively. False by default  to improve performance.</param>
		/// <returns>The animal with the specified management number.</returns>
		public virtual List<Animal> GetByTag(string animalGroupBPNumber, int managementNumber, bool recursive)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.GetAllWithChildren<Animal>(x => x.ManagementNumber == managementNumber && x.AnimalGroupBPNumber == animalGroupBPNumber, recursive);
				return animals == null ? null : animals.Select(animal =>
				{
					var eventIds = _connection.Table<AssociatedCow>().Where(c => c.AnimalKey == animal.AnimalKey).Select(a => a.EventID).ToList();
					animal.Events = _connection.GetAllWithChildren<AnimalEvent>(x => eventIds.Contains(x.Id), false).OrderByDescending(x => x.EventDate).ToList();
					animal.Contracts = _connection.Table<Contract>().Where(x => x.AnimalKey == animal.AnimalKey).OrderByDescending(x => x.Season).ToList();
					return animal;
				}).ToList();
			}
		}

		/// <summary>
		/// Returns the animal with the specified birth id.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="birthId">The birth id of the animal.</param>
		/// <param name="recursive">Whether or not to load all nested children, recursively. False by default  to improve performance.</param>
		/// <returns>The animal with the specified birth id.</returns>
		public virtual List<Animal> GetByBirthId(string animalGroupBPNumber, string birthId, bool recursive)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.GetAllWithChildren<Animal>(x => x.BirthId == birthId && x.AnimalGroupBPNumber == animalGroupBPNumber, recursive);
				return animals == null ? null : animals.Select(animal =>
				{
					var eventIds = _connection.Table<AssociatedCow>().Where(c => c.AnimalKey == animal.AnimalKey).Select(a => a.EventID).ToList();
					animal.Events = _connection.GetAllWithChildren<AnimalEvent>(x => eventIds.Contains(x.Id), false).OrderByDescending(x => x.EventDate).ToList();
					animal.Contracts = _connection.Table<Contract>().Where(x => x.AnimalKey == animal.AnimalKey).OrderByDescending(x => x.Season).ToList();
					return animal;
				}).ToList();
			}
		}

		/// <summary>
		/// Returns the animal with the specified enhanced id.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="eid">The EID of the animal.</param>
		/// <param name="recursive">Whether or not to load all nested children, recursively. False by default  to improve performance.</param>
		/// <returns>The animal with the specified EID.</returns>
		public virtual List<Animal> GetByEId(string animalGroupBPNumber, string eid, bool recursive)
		{
			string search = eid != null ? eid.Replace(" ", "") : "";

			if (search.Length > 12)
				search = search.Insert(search.Length - 12, " ");

			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.GetAllWithChildren<Animal>(x => x.EId != null && x.EId.EndsWith(search) && x.AnimalGroupBPNumber == animalGroupBPNumber, recursive);
				return animals == null ? null : animals.Select(animal =>
				{
					var eventIds = _connection.Table<AssociatedCow>().Where(c => c.AnimalKey == animal.AnimalKey).Select(a => a.EventID).ToList();
					animal.Events = _connection.GetAllWithChildren<AnimalEvent>(x => eventIds.Contains(x.Id), false).OrderByDescending(x => x.EventDate).ToList();
					animal.Contracts = _connection.Table<Contract>().Where(x => x.AnimalKey == animal.AnimalKey).OrderByDescending(x => x.Season).ToList();
					return animal;
				}).ToList();
			}
		}

		/// <summary>
		/// Returns the animal with the primary id using the eid.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="eid">The EID of the animal.</param>
		/// <returns>The animal with the specified EID.</returns>
		public virtual List<AnimalWithPrimaryIdentifier> GetPrimaryIdByEid(string animalGroupBPNumber, string eid)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.Table<Animal>().Where(x => x.EId == eid && x.AnimalGroupBPNumber == animalGroupBPNumber)
					.Select(x => new AnimalWithPrimaryIdentifier(x.AnimalKey, x.PrimaryIdentifier)).ToList();
				return animals;
			}
		}

		/// <summary>
		/// Returns the animal with the specified ahb number.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="ahbId">The AHB ID of the animal.</param>
		/// <param name="recursive">Whether or not to load all nested children, recursively. False by default  to improve performance.</param>
		/// <returns>The animal with the specified AHB ID.</returns>
		public virtual List<Animal> GetByAhbId(string animalGroupBPNumber, string ahbId, bool recursive)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var animals = _connection.GetAllWithChildren<Animal>(x => x.AhbId == ahbId && x.AnimalGroupBPNumber == animalGroupBPNumber, recursive);
				return animals == null ? null : animals.Select(animal =>
				{
					var eventIds = _connection.Table<AssociatedCow>().Where(c => c.AnimalKey == animal.AnimalKey).Select(a => a.EventID).ToList();
					animal.Events = _connection.GetAllWithChildren<AnimalEvent>(x => eventIds.Contains(x.Id), false).OrderByDescending(x => x.EventDate).ToList();
					animal.Contracts = _connection.Table<Contract>().Where(x => x.AnimalKey == animal.AnimalKey).OrderByDescending(x => x.Season).ToList();
					return animal;
				}).ToList();
			}
		}

		/// <summary>
		/// Returns the bulls for the herd.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <returns>The bulls in the herd.</returns>
		public virtual List<Animal> GetBullsForHerd(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Table<Animal>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Sex == Sex.Male).ToList();
			}
		}

		public bool AnimalExistWithTag(string bpNumber, int tag)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Find<Animal>(x => x.AnimalGroupBPNumber == bpNumber && x.ManagementNumber == tag) != null;
			}
		}

		public bool AnimalExistWithBirthID(string birthId)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Find<Animal>(x => x.BirthId == birthId) != null;
			}
		}

		/// <summary>
		/// Get the animal by its animal key.
		/// </summary>
		/// <param name="animalKey">The animal key.</param>
		/// <param name="getChildren">Boolean to indicate if the animal's child should be retrieved.</param>
		/// <param name="getEvents">Boolean to indicate if the animal's events should be retrieved.</param>
		public virtual Animal Get(int animalKey, bool getChildren = true, bool getEvents = false)
		{
			Animal result = null;
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					_connection.RunInTransaction(() =>
					{
						if (getChildren)
						{
							result = _connection.GetAllWithChildren<Animal>(x => x.AnimalKey == animalKey, false).FirstOrDefault();
							if (result != null)
							{
								result.HealthRecords = _connection.GetAllWithChildren<HealthRecord>(x => x.AnimalKey == animalKey, false).ToList();
							}
						}
						else
						{
							result = _connection.Find<Animal>(animalKey);
						}
						if (getEvents)
						{
							result.Events = _connection.GetAllWithChildren<AnimalEvent>().Where(x => x.AssociatedAnimals.Any(y => y.AnimalKey == result.AnimalKey)).OrderByDescending(x => x.EventDate).ToList();
						}

					});
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.Get";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKey"] = animalKey.ToString();
				ex.Data["getChildren"] = getChildren.ToString();
				ex.Data["getEvents"] = getEvents.ToString();
				LogHelper.Error("AnimalsQueryService", ex);
				throw;
			}
			return result;
		}

		/// <summary>
		/// Gets the animals with the specified animal keys with the tag attached.
		/// </summary>
		/// <param name="animalKeys">The animal keys of the animals to be retrieved.</param>
		/// <returns>A list of animals.</returns>
		public virtual List<AnimalWithPrimaryIdentifier> GetWithTag(IEnumerable<int> animalKeys)
		{
			var sqlAnimalKeys = animalKeys.Distinct();
			List<AnimalWithPrimaryIdentifier> animals = new List<AnimalWithPrimaryIdentifier>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					foreach (var set in sqlAnimalKeys.Batch(500))
					{
						animals.AddRange(_connection
							.Query<AnimalWithPrimaryIdentifier>($@"
							SELECT AnimalKey, ManagementNumber as PrimaryIdentifier
							FROM Animal
							WHERE AnimalKey in ({String.Join(",", set)})
						"));
					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.GetWithTag";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKeysCount"] = sqlAnimalKeys.Count().ToString();
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animals with the specified animal keys with the no chidlren.
		/// </summary>
		/// <param name="animalKeys">The animal keys of the animals to be retrieved.</param>
		/// <returns>A list of animals.</returns>
		public virtual List<AnimalWithIds> GetWithIds(IEnumerable<int> animalKeys)
		{
			List<AnimalWithIds> animals = new List<AnimalWithIds>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					foreach (var set in animalKeys.Batch(500))
					{
						animals.AddRange(_connection
							.Query<AnimalWithIds>($@"
							SELECT AnimalKey, ManagementNumber as PrimaryIdentifier, BirthId, EId, AhbId
							FROM Animal
							WHERE AnimalKey in ({String.Join(",", set)})
						"));
					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.GetWithIds";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKeysCount"] = animalKeys.Count().ToString();
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animals with the specified animal keys.
		/// </summary>
		/// <param name="animalKeys">The animal keys of the animals to be retrieved.</param>
		/// <returns>A list of animals.</returns>
		public virtual List<Animal> GetByAnimalKeys(IEnumerable<int> animalKeys)
		{
			List<Animal> animals = new List<Animal>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					foreach (var set in animalKeys.Batch(500))
					{
						var result = _connection.GetAllWithChildren<Animal>(x => set.Contains(x.AnimalKey), false);
						if (result != null)
						{
							animals.AddRange(result);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.GetWithIds";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKeysCount"] = animalKeys.Count().ToString();
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animals with the specified animal keys with heat events included.
		/// </summary>
		/// <param name="animalKeys">The animal keys of the animals to be retrieved.</param>
		/// <returns>A list of animals.</returns>
		public virtual List<Animal> GetByAnimalKeysWithHeatEvents(IEnumerable<int> animalKeys)
		{
			List<Animal> animals = new List<Animal>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					foreach (var set in animalKeys.Batch(500))
					{
						var result = _connection.GetAllWithChildren<Animal>(x => set.Contains(x.AnimalKey), false);
						if (result != null)
						{
							foreach (var animal in result)
							{
								animal.Events = _connection.GetAllWithChildren<AnimalEvent>().Where(
									x => x.EventTypeId == (int)EventType.Heat &&
									x.AssociatedAnimals.Any(y => y.AnimalKey == animal.AnimalKey))
									.OrderByDescending(x => x.EventDate).ToList();
							}
							animals.AddRange(result);
						}

					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.GetWithIds";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKeysCount"] = animalKeys.Count().ToString();
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animals for a herd with no chidlren.
		/// </summary>
		/// <returns>A list of animals.</returns>
		public virtual List<AnimalWithIds> GetWithIdsForHerd(string animalGroupBPNumber)
		{
			List<AnimalWithIds> animals = new List<AnimalWithIds>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					animals.AddRange(_connection
						.Query<AnimalWithIds>($@"
						SELECT AnimalKey, ManagementNumber as PrimaryIdentifier, BirthId, EId, AhbId
						FROM Animal
						WHERE AnimalGroupBPNumber =?
					", animalGroupBPNumber));
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.GetWithIdsForHerd";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalGroupBPNumber"] = animalGroupBPNumber;
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animals with the specified animal keys.
		/// </summary>
		/// <param name="animalKeys">The animal keys of the animals to be retrieved.</param>
		/// <returns>A list of animals.</returns>
		public virtual List<Animal> Get(IEnumerable<int> animalKeys)
		{
			List<Animal> animals = new List<Animal>();
			try
			{
				using (new QueryServiceLocker(_lock, ToString()))
				{
					foreach (var set in animalKeys.Distinct().Batch(500))
					{
						var tableQuery = _connection.Table<Animal>().Where(x => set.Contains(x.AnimalKey));
						animals.AddRange(tableQuery);
					}
				}
			}
			catch (Exception ex)
			{
				ex.Data["TransactionMethod"] = "AnimalsQueryService.Get";
				ex.Data["ActionTried"] = "Get";
				ex.Data["animalKeysCount"] = animalKeys.Count().ToString();
				LogHelper.Error("AnimalsQueryService", ex);
			}
			return animals;
		}

		/// <summary>
		/// Gets the animal's calvings.
		/// </summary>
		/// <param name="animalKey">The animal key.</param>
		/// <returns>A list of calvings</returns>
		public IEnumerable<Calving> GetCalvings(int animalKey)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var calvings = _connection.Table<Calving>().Where(c => c.AnimalKey == animalKey).ToList();
				return calvings.OrderByDescending(c => c.CalvingDate);
			}
		}

		/// <summary>
		/// Gets the animal's matings.
		/// </summary>
		/// <param name="animalKey">The animal key.</param>
		/// <returns>A list of matings.</returns>
		public IEnumerable<Mating> GetMatings(int animalKey)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var matings = _connection.Table<Mating>().Where(m => m.AnimalKey == animalKey).ToList();
				return matings.OrderByDescending(m => m.OrderingDate);
			}
		}
		
		/// <summary>
		/// Gets the animal's contracts.
		/// </summary>
		/// <param name="animalKey">The animal key.</param>
		/// <returns>A list of contracts.</returns>
		public IEnumerable<Contract> GetContracts(int animalKey)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var contracts = _connection.Table<Contract>().Where(t => t.AnimalKey == animalKey).ToList();
				return contracts.OrderByDescending(c => c.Season);
			}
		}

		/// <summary>
		/// Gets the animal's custom attributes.
		/// </summary>
		/// <param name="animalKey">The animal key.</param>
		/// <returns>A list of custom attributes.</returns>
		public IEnumerable<CustomAttribute> GetCustomAttributes(int animalKey)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Table<CustomAttribute>().Where(t => t.AnimalKey == animalKey).OrderBy(c => c.Id).ToList();
			}
		}

		/// <summary>
		/// Gets an animal key via the management number of the animal.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="cowNumber">The management number of the animal to get an animal key for.</param>
		/// <returns>The animal key</returns>
		public virtual int? GetAnimalKey(string animalGroupBPNumber, int cowNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var result = _connection.ExecuteScalar<int>(
                    $"select {nameof(Animal.AnimalKey)} from Animal where {nameof(Animal.ManagementNumber)}=? and {nameof(Animal.AnimalGroupBPNumber)}=?", cowNumber, animalGroupBPNumber);
				return result <= 0 ? (int?)null : result;
			}
		}

		/// <summary>
		/// Gets an animal key via the birth id of the animal.
		/// </summary>
		/// <param name="animalGroupBPNumber">The Animal Group BP Number.</param>
		/// <param name="birthId">The birth id of the animal to get an animal key for.</param>
		/// <returns>The animal key</returns>
		public virtual int? GetAnimalKey(string animalGroupBPNumber, string birthId)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var result = _connection.ExecuteScalar<int>(
					$"select {nameof(Animal.AnimalKey)} from Animal where {nameof(Animal.BirthId)}=? and {nameof(Animal.AnimalGroupBPNumber)}=?", birthId, animalGroupBPNumber);
				return result <= 0 ? (int?)null : result;
			}
		}

		/// <summary>
		/// Gets all the recent animals up to the max recent animal count but does not group them into PCR agreegation.
		/// </summary>
		/// <returns>A list of recent animals.</returns>
		IEnumerable<RecentAnimal> GetAllRecentAnimals(string bpNumber)
		{

			List<RecentAnimal> animals;
			using (new QueryServiceLocker(_lock, ToString()))
			{
				animals = _connection.Table<RecentAnimal>().Where(x => x.AnimalGroupBPNumber == bpNumber || x.AnimalGroupBPNumber == null || x.AnimalGroupBPNumber == "").ToList();
			}
			var invalidRecords = new List<RecentAnimal>();
			var weirdRecords = new List<RecentAnimal>();
			foreach (var animal in animals)
			{
				try
				{
					animal.Animal = Get(animal.AnimalKey, false, false);
					//Should only see animals too this records from the old version of the app whereby we always
					//record increment the time stamp and never removed reference to animals that have not had
					//a chance to get their Animal group ID yet. 
					if (animal.AnimalGroupBPNumber == null && animal.Animal.AnimalGroupBPNumber != bpNumber)
					{
						weirdRecords.Add(animal);
					}
				}
				catch
				{
					LogHelper.Verbose(TAG, "Failed to get animal for recent animals list {0}", animal.AnimalKey);
					invalidRecords.Add(animal);
				}
			}
			foreach (var animal in invalidRecords)
			{
				animals.Remove(animal);
			}

			foreach(var animal in weirdRecords)
			{
				animals.Remove(animal);
			}
			return animals.OrderByDescending(a => a.Timestamp);
		}

		/// <summary>
		/// Gets all the recent animals up to the max recent animal count.
		/// </summary>
		/// <returns>A list of recent animals.</returns>
		public IEnumerable<RecentAnimal> GetRecentAnimals(string bpNumber)
		{
			// No agg required in Mobile
			// The RecentAnimal table is always updated to the most recently edited/created (based on timestamp)
			var animals = GetAllRecentAnimals(bpNumber);
			return animals.Take(MAX_RECENT_ANIMALS).ToList();
		}

		/// <summary>
		/// Adds the specified animal's key to the recent animal list.
		/// </summary>
		/// <param name="animalKey">The animal key to add.</param>
		/// <returns>Successfully added</returns>
		public virtual bool AddToRecentAnimals(int animalKey)
		{
			try
			{
				var animal = Get(animalKey, false, false);
				AddToRecentAnimals(animal);
				return true;
			}
			catch (Exception ex)
			{
				LogHelper.Error(nameof(AnimalsQueryService), "Failed adding to animal to recent lookups", ex);
				return false;
			}
		}

		/// <summary>
		/// Adds the specified animal to the recent animal list.
		/// </summary>
		/// <param name="animal">The animal to add.</param>
		public void AddToRecentAnimals(Animal animal)
		{
			AddToRecentAnimals(new RecentAnimal()
			{
				AnimalKey = animal.AnimalKey,
				Timestamp = DateTime.Now,
				AnimalGroupBPNumber = animal.AnimalGroupBPNumber
			});
		}

		/// <summary>
		/// Adds the specified animal to the recent animal list.
		/// </summary>
		/// <param name="animal">The animal to add.</param>
		public void AddToRecentAnimals(RecentAnimal animal)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				_connection.InsertOrReplace(animal);
				var toDelete = GetAllRecentAnimals(animal.AnimalGroupBPNumber).Skip(MAX_RECENT_ANIMALS).Select(x=>x.AnimalKey).ToList();
				_connection.DeleteAllIds<RecentAnimal>(toDelete.Cast<object>());
			}
		}

		public List<Animal> GetHighSccAnimals(string animalGroupBpNumber, int percent, int maxCount)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var herdCount = _connection.Table<Animal>().Count(a => a.AnimalGroupBPNumber == animalGroupBpNumber);
				maxCount = Math.Min(maxCount, herdCount * percent / 100);
				var latestHerdTestDate = _connection.Find<Herd>(animalGroupBpNumber).LatestHerdTestDate;

				if (latestHerdTestDate == null)
				{
					return new List<Animal>();
				}

				var earliestHerdTestDateToShow = latestHerdTestDate.Value.AddDays(-7);

				return _connection.Table<Animal>()
					.Where(a => a.AnimalGroupBPNumber == animalGroupBpNumber)
					.Where(a => a.LatestIsForCurrentHerd && a.LatestHerdTestDate >= earliestHerdTestDateToShow && a.LatestSomaticCellCount != null && a.LatestSomaticCellCount >= a.SccThreshold
								|| a.PreviousIsForCurrentHerd && a.PreviousHerdTestDate >= earliestHerdTestDateToShow && a.PreviousSomaticCellCount != null && a.PreviousSomaticCellCount >= a.SccThreshold)
					.ToList()
					.OrderByDescending(a => a.LatestIsForCurrentHerd && a.LatestHerdTestDate >= earliestHerdTestDateToShow && a.LatestSomaticCellCount >= a.SccThreshold ? a.LatestSomaticCellCount : a.PreviousSomaticCellCount)
					.Take(maxCount)
					.ToList();
			}
		}
		public List<MilkWitholdingAnimal> GetMilkWitholdingAnimals(string animalGroupBpNumber)
		{
			var lastMonth = DateTime.Now.AddDays(-30);
			var dryAnimals = new List<int>();
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var dryCowId = _connection.Table<Group>().Where(x => x.AnimalGroupBPNumber == animalGroupBpNumber && x.Name == "Dry Cows").Select(x => x.Id).FirstOrDefault();
				dryAnimals = _connection.Table<GroupMembership>().Where(x => x.AnimalGroupBPNumber == animalGroupBpNumber && x.GroupId == dryCowId).Select(x => x.AnimalKey).ToList();
				var milkWitholders = _connection.Query<MilkWitholdingAnimal>($@"
WITH MilkWithholders (AnimalKey, ReturnToVatDate, ReturnToVatDateTimeOfDay) AS
(
	SELECT HR.AnimalKey, max(HR.ReturnToVatDate), HR.ReturnToVatDateTimeOfDay
	FROM HealthRecord as HR
	WHERE HR.AnimalGroupBpNumber = ?
	AND HR.ReturnToVatDate is not NULL
	AND HR.IsPendingApproval = false
	GROUP BY HR.AnimalKey
) 
SELECT
	m.ReturnToVatDate as {nameof(MilkWitholdingAnimal.ReturnToVatDate)},
	m.ReturnToVatDateTimeOfDay as {nameof(MilkWitholdingAnimal.ReturnToVatDateTimeOfDay)},
	animals.AnimalKey as {nameof(MilkWitholdingAnimal.AnimalKey)},
	animals.BirthId as {nameof(MilkWitholdingAnimal.BirthId)},
	animals.Eid as {nameof(MilkWitholdingAnimal.EId)},
	animals.Ahbid as {nameof(MilkWitholdingAnimal.AhbId)},
	animals.ManagementNumber as {nameof(MilkWitholdingAnimal.ManagementNumber)}
FROM MilkWithholders as m
JOIN 
(
	Select DISTINCT(c.AnimalKey) FROM Calving as c
) as calved on calved.AnimalKey = m.AnimalKey
JOIN 
(
	SELECT
	a.AnimalKey,
	a.BirthId,
	a.Eid,
	a.Ahbid,
	a.ManagementNumber from Animal as a
	WHERE a.Sex = 0
	AND a.AnimalGroupBpNumber = ?
) as animals on animals.AnimalKey = calved.AnimalKey
", animalGroupBpNumber, animalGroupBpNumber);
				foreach(var x in milkWitholders)
				{
					x.IsDry = dryAnimals.Contains(x.AnimalKey);
				}
				return milkWitholders.Where(x => x.ReturnToVatDate >= lastMonth).ToList();
			}
		}
		public List<MeatWithholdingAnimal> GetMeatWithholdingAnimals(string animalGroupBPNumber)
		{
			var lastMonth = DateTime.Now.AddDays(-30);
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection
				.Query<MeatWithholdingAnimal>($@"
WITH MeatWithholders (AnimalKey, MeatWithholdingReturnDate) AS
(
	SELECT HR.AnimalKey, max(HR.MeatWithholdingReturnDate)
	FROM HealthRecord as HR
	WHERE HR.MeatWithholdingReturnDate is not NULL
	AND HR.AnimalGroupBPNumber = ?
	AND HR.IsPendingApproval = false
	GROUP BY HR.AnimalKey
) 
SELECT
	m.MeatWithholdingReturnDate as {nameof(MeatWithholdingAnimal.MeatWithholdingReturnDate)},
	animals.AnimalKey as {nameof(MeatWithholdingAnimal.AnimalKey)},
	animals.BirthId as {nameof(MeatWithholdingAnimal.BirthId)},
	animals.Eid as {nameof(MeatWithholdingAnimal.EId)},
	animals.Ahbid as {nameof(MeatWithholdingAnimal.AhbId)},
	animals.ManagementNumber as {nameof(MeatWithholdingAnimal.ManagementNumber)}
FROM MeatWithholders as m
JOIN 
(
	SELECT
	a.AnimalKey,
	a.BirthId,
	a.Eid,
	a.Ahbid,
	a.ManagementNumber from Animal as a
	WHERE a.AnimalGroupBpNumber = ? 
) as animals on animals.AnimalKey = m.AnimalKey
", animalGroupBPNumber, animalGroupBPNumber)
				.Where(x => x.MeatWithholdingReturnDate >= lastMonth)
				.GroupBy(x => x.AnimalKey)
				.Select(g => g.OrderByDescending(x => x.MeatWithholdingReturnDate).FirstOrDefault()).ToList();
			}
		}
		#endregion
	}
}
