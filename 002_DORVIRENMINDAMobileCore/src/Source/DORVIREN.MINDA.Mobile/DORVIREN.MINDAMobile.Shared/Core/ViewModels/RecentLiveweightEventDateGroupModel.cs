/*
 * One day's row on the home screen: the stored and the recovered events for that date, either of
 * which may be null, with the date shown in local time.
 */
using System;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class RecentLiveweightEventDateGroupModel
	{
		public DateTime Date { get; set; }
		public string EventDateDisplay {
			get {
				return Date.ToLocalTime().GetDateTheWayEliLikesIt();
			}
		}
		public RecentLiveweightBatchModel Liveweights { get; set; }
		public RecoveredLiveweightBatchModel LiveweightsRecovered { get; set; }
	}
}
