/*
 * Reads and rewrites the notification tables of a local SQLite database: per-herd app tile counts,
 * wearable heat events, scheduled local notifications, and banner notifications. Most methods run
 * inside a QueryServiceLocker built on the shared lock object, and then query the shared
 * connection. Day-scoped queries use the half-open range from local midnight today to the next
 * midnight. The Refresh methods read the affected ids before deleting, and return them, because
 * afterwards those rows are gone. Banner queries look only at rows whose AnimalGroupBpNumber is
 * null.
 */
#region References
using System;
using System.Collections.Generic;
using System.Linq;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;
using Newtonsoft.Json;
using SQLite;
#endregion References

namespace DORVIREN.MINDAMobile.Core.Services.Query
{
	public class NotificationsQueryService : QueryServiceBase<Notification>
	{
		/// <summary>
		/// Gives the base a null connection and a new lock object, so this instance shares its lock
		/// with no other service.
		/// </summary>
		public NotificationsQueryService() : base(null, new object())
		{
		}
		/// <summary>
		/// Services given the same contextLock object also get the same lock for
		/// QueryServiceLocker.
		/// </summary>
		public NotificationsQueryService(SQLiteConnection context, object contextLock) : base(context, contextLock)
		{
		}

        public virtual int GetTodaysAppTileEventCount(string animalGroupBPNumber, int tile)
        {
			using (new QueryServiceLocker(_lock, ToString()))
			{
				// Tile 11 is counted from unseen heat WearableEvent rows on or after the default
				// wearable cut-off, not from AppTileNotification rows.
				if (tile == 11)
				{
					var unseenEventCutOff = DateTimeExtensions.GetDefaultWearableEventCutOff(DateTime.Now);
					return _connection.Table<WearableEvent>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == WearableEventType.Heat && x.Status == WearableEventStatus.Unseen && x.EventDate >= unseenEventCutOff).ToList().Count;
				}

				DateTimeOffset today = DateTime.Now.Date;
				DateTimeOffset tomorrow = today.AddDays(1).Date;
				var ids = _connection.Table<AppTileNotification>().Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber &&
																			  (int)x.Tile == tile &&
																			  x.ApplicableDate >= today &&
																			  x.ApplicableDate < tomorrow &&
																			  !x.ClickedToday).ToList();
				// The count is the sum of each matching row's Count, not the number of rows: two
				// unclicked rows with Count 3 and 2 give 5.
				return ids.Sum(x => x.Count);
			}
		}

		/// <summary>
		/// Same as GetTodaysAppTileEventCount without the tile filter, so every tile of the herd is
		/// summed, tile 11 included only through its AppTileNotification rows.
		/// </summary>
		public virtual int GetTodaysEventCountForHerd(string animalGroupBPNumber)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				DateTimeOffset today = DateTime.Now.Date;
				DateTimeOffset tomorrow = today.AddDays(1).Date;
				var notificationsForHerd = _connection.Table<AppTileNotification>().Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber &&
																					x.ApplicableDate >= today &&
																					x.ApplicableDate < tomorrow &&
																					!x.ClickedToday).ToList();
				return notificationsForHerd.Sum(x => x.Count);
			}
		}

		/// <summary>
		/// Sums today's unclicked counts across all herds and tiles.
		/// </summary>
		public virtual int GetTodaysEventCount()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				DateTimeOffset today = DateTime.Now.Date;
				DateTimeOffset tomorrow = today.AddDays(1).Date;
				var ids = _connection.Table<AppTileNotification>().Where(x => x.ApplicableDate >= today &&
																			  x.ApplicableDate < tomorrow &&
																			  !x.ClickedToday).ToList();
				return ids.Sum(x => x.Count);
			}
		}

		public virtual List<Guid> RefreshGlobalLocalNotifications(List<LocalNotification> localNotifications)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				// Read before the delete so the caller gets the ids of the global rows being
				// replaced; an empty or null input still deletes them all.
				var currentIds = _connection.Table<LocalNotification>().Where(x => x.IsGlobal).Select(x => x.Id).ToList();

				_connection.Table<LocalNotification>().Delete(x => x.IsGlobal);

				if (localNotifications != null && localNotifications.Any())
				{
					_connection.InsertAll(localNotifications);
				}

				return currentIds;
			}
		}

		public virtual BannerNotification GetHighestPriorityActiveBanner()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var now = DateTimeOffset.Now;
				// OrderBy is ascending, so the lowest Priority value wins; returns null when no
				// herd-less banner covers now, both bounds inclusive.
				return _connection.Table<BannerNotification>().Where(b => now >= b.StartDate && now <= b.EndDate && b.AnimalGroupBpNumber == null).OrderBy(b => b.Priority).FirstOrDefault();
			}
		}

		public virtual bool OutageInProgress()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var now = DateTimeOffset.Now;
				// The end bound is exclusive here, so at exactly EndDate this returns false while
				// GetHighestPriorityActiveBanner can still return that banner.
				return _connection.Table<BannerNotification>().Where(x => now >= x.StartDate && now < x.EndDate && x.AnimalGroupBpNumber == null).Any();
			}
		}

		public virtual void TodaysAppTileEventClicked(string animalGroupBPNumber, int tile)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var dateTodayName = DateTime.Now;
				
				if (tile == 11)
				{

					// No date filter here, so every unseen heat event of the herd is marked Seen,
					// including those older than the cut-off used for counting.
					var themRecords = _connection.Table<WearableEvent>().Where(x => x.AnimalGroupBPNumber == animalGroupBPNumber && x.Type == WearableEventType.Heat && x.Status == WearableEventStatus.Unseen).ToList();
					if (themRecords.Any())
					{
						themRecords.ForEach(x => x.Status = WearableEventStatus.Seen);
						_connection.InsertOrReplaceAll(themRecords);
					}
				}
				else
				{
					DateTimeOffset today = dateTodayName.Date;
					DateTimeOffset tomorrow = today.AddDays(1).Date;
					// Only the first matching row is marked clicked; any other row for the same
					// herd, tile and day keeps counting.
					var notificationsForHerd = _connection.Table<AppTileNotification>().Where(x => x.AnimalGroupBpNumber == animalGroupBPNumber &&
																						(int)x.Tile == tile &&
																						x.ApplicableDate >= today &&
																						x.ApplicableDate < tomorrow).FirstOrDefault();
					if (notificationsForHerd != null)
					{
						notificationsForHerd.ClickedToday = true;
						_connection.Update(notificationsForHerd);
					}
				}
			}
		}

		public virtual List<LocalNotification> GetNewGlobalLocalNotifications()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var offsetDateTime = DateTimeOffset.Now;
				// Keeps only rows whose ScheduledDate is not already past at the moment of the
				// call.
				return _connection.Table<LocalNotification>().Where(x => x.IsGlobal && x.ScheduledDate >= offsetDateTime).ToList();
			}
		}

		public virtual List<LocalNotification> GetHerdLocalNotificationsOfNotificationType(NotificationType notificationType, List<string> animalGroupBpNumbers)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				// Starts at local midnight, so notifications scheduled earlier today are still
				// returned.
				DateTimeOffset offsetDateTime = DateTime.Now.Date;
				var notifications = new List<LocalNotification>();
				// Herd numbers are sent in groups of 500, which bounds the size of each IN list;
				// results from all groups are appended in order.
				foreach (var batch in animalGroupBpNumbers.Batch(500))
				{
					notifications.AddRange(_connection.Table<LocalNotification>().Where(x => batch.Contains(x.AnimalGroupBpNumber) && x.NotificationType == notificationType && x.ScheduledDate >= offsetDateTime).ToList());
				}

				return notifications;
			}
		}

		public virtual List<LocalNotification> GetNewHerdLevelLocalNotifications(List<string> animalGroupBpNumbers)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
                DateTimeOffset offsetDateTime = DateTime.Now.Date;
                var notifications = new List<LocalNotification>();
                foreach (var batch in animalGroupBpNumbers.Batch(500))
                {
                    // Same batching and start-of-day bound as
                    // GetHerdLocalNotificationsOfNotificationType, but with no type filter.
                    notifications.AddRange(_connection.Table<LocalNotification>().Where(x => batch.Contains(x.AnimalGroupBpNumber) && x.ScheduledDate >= offsetDateTime).ToList());
                }

                return notifications;
            }
		}

		public virtual TimeSpan GetTimeSpanUntilNextBannerUpdate()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var now = DateTimeOffset.Now;
				// Banners not yet started take precedence: with one active banner ending at 10:10
				// and another starting at 10:30, a call at 10:00 returns 30 minutes, not 10.
				var notBeganBanners = _connection.Table<BannerNotification>().Where(x => now <= x.StartDate && x.AnimalGroupBpNumber == null).ToList();
				if (notBeganBanners != null && notBeganBanners.Any())
				{
					var minDate = notBeganBanners.Select(x => x.StartDate).Min();
					var minTimespan = minDate - now;
					return minTimespan;
				}
				else
				{
					// Reached only when nothing is still to start; returns the time to the
					// earliest end, e.g. 10:00 with ends at 11:00 and 13:00 gives 1 hour.
					var notEndedBanners = _connection.Table<BannerNotification>().Where(x => now <= x.EndDate && x.AnimalGroupBpNumber == null).ToList();
					if (notEndedBanners != null && notEndedBanners.Any())
					{
						var minDate = notEndedBanners.Select(x => x.EndDate).Min();
						var minTimespan = minDate - now;
						return minTimespan;
					}
					else
					{
						// Zero means no herd-less banner is pending or active.
						return TimeSpan.FromMilliseconds(0);
					}
				}
			}
		}

		public virtual List<Guid> RefreshCollatedHerdLocalNotificationOfNotificationType(NotificationType notificationType, string userID)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var currentIds = _connection.Table<LocalNotification>().Where(x => x.UserID == userID && x.NotificationType == notificationType).Select(x => x.Id).ToList();
				// Deletes only this user's rows of this type; nothing is inserted here,
				// AddCollatedNotification does that afterwards.
				_connection.Table<LocalNotification>().Delete(x => x.UserID == userID && x.NotificationType == notificationType);
				return currentIds;
			}
		}

		public virtual void AddCollatedNotification(List<LocalNotification> notifications)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				if (notifications != null && notifications.Any())
				{
					_connection.InsertAll(notifications);
				}
			}
		}

		public virtual List<Guid> GetCurrentGlobalLocalNotificationIds()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				return _connection.Table<LocalNotification>().Where(x => x.IsGlobal).Select(x => x.Id).ToList();
			}
		}

        public LocalNotification GetLocalNotificationById(Guid guid)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                // Returns null when no row has that id.
                return _connection.Table<LocalNotification>().FirstOrDefault(x => x.Id == guid);
            }
        }
        public List<Guid> RefreshHerdlevelLocalNotifications(List<LocalNotification> herdLevelLocalNotifications, string userID)
        {
            using (new QueryServiceLocker(_lock, ToString()))
            {
                var oldNotificationIds = _connection.Table<LocalNotification>().Where(x => x.UserID == userID).Select(x => x.Id).ToList();
                // The delete is wider than the id query: it also removes every row with a herd
                // number, whatever its UserID, so the returned ids cover only this user's rows.
                _connection.Table<LocalNotification>().Delete(x => x.AnimalGroupBpNumber != null || x.UserID == userID);

                if (herdLevelLocalNotifications != null && herdLevelLocalNotifications.Any())
                {
                    _connection.InsertAll(herdLevelLocalNotifications);
                }

                return oldNotificationIds;
            }
        }

        public virtual void UpdateBannerNotifications(List<BannerNotification> bannerNotifications)
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				// Herd-specific banners are kept; only herd-less ones are replaced by the new
				// list.
				_connection.Table<BannerNotification>().Delete(x => x.AnimalGroupBpNumber == null);

				if (bannerNotifications != null && bannerNotifications.Any())
				{
					_connection.InsertAll(bannerNotifications);
				}
			}
		}

		public virtual bool HasBannerNotifications()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var now = DateTimeOffset.Now;
				// Only StartDate is checked, so a banner whose EndDate has passed still counts
				// until UpdateBannerNotifications replaces it.
				return _connection.Table<BannerNotification>().Where(x => now >= x.StartDate && x.AnimalGroupBpNumber == null).Any();
			}
		}

		public virtual List<BannerNotification> GetCurrentBanners()
		{
			using (new QueryServiceLocker(_lock, ToString()))
			{
				var now = DateTimeOffset.Now;
				// Like HasBannerNotifications, expired banners stay in this list until they are
				// replaced.
				return _connection.Table<BannerNotification>().Where(x => now >= x.StartDate && x.AnimalGroupBpNumber == null).ToList();
			}
		}

		public virtual void ReplaceAppTiles(List<AppTileNotification> herdLevelAppTileNotifications)
		{
			DateTimeOffset today = DateTime.Now.Date;
			DateTimeOffset tomorrow = today.AddDays(1).Date;
			// Rows clicked today of any type except WearableHeat are kept so their click state
			// survives the refresh.
			var leaveTheseAlone = _connection.Table<AppTileNotification>().Where(x => x.NotificationType != NotificationType.WearableHeat && x.ClickedToday &&
																					  x.ApplicableDate >= today && tomorrow > x.ApplicableDate).ToList();
			if (leaveTheseAlone != null && leaveTheseAlone.Any())
			{
				// This condition is the exact negation of the one above, so it removes every row
				// that was not kept.
				_connection.Table<AppTileNotification>().Delete(x => x.NotificationType == NotificationType.WearableHeat || !x.ClickedToday ||
																	 (x.ClickedToday && (x.ApplicableDate < today || x.ApplicableDate >= tomorrow)));
			}
			else
			{
				_connection.DeleteAll<AppTileNotification>();
			}

			if (herdLevelAppTileNotifications != null && herdLevelAppTileNotifications.Any())
			{
				if (leaveTheseAlone == null || !leaveTheseAlone.Any())
				{
					_connection.InsertOrReplaceAll(herdLevelAppTileNotifications);
				}
				else
				{
					// Maps each notification type to the herds already clicked today; looking up a
					// missing type yields an empty sequence, so Contains is false.
					var clickedTypesToday = leaveTheseAlone.Select(x => new { x.AnimalGroupBpNumber, x.NotificationType }).ToLookup(x => x.NotificationType, x => x.AnimalGroupBpNumber);
					// Drops incoming rows for today whose type and herd were clicked today: with
					// A/X kept, today's A/X is skipped, while today's A/Y and tomorrow's A/X are
					// inserted.
					var notifications = herdLevelAppTileNotifications.Where(x => x.ApplicableDate < today || x.ApplicableDate >= tomorrow || (!clickedTypesToday[x.NotificationType].Contains(x.AnimalGroupBpNumber) && x.ApplicableDate >= today && x.ApplicableDate < tomorrow)).ToList();
					_connection.InsertOrReplaceAll(notifications);
				}
			}
		}
	}
}
