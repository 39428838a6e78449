/*
 * Extension helpers that reduce animal events and event statuses to a single result. Status choice
 * relies on the ordered EventStatusesByActionability list: the earliest listed status found in the
 * input is the most actionable and the latest is the least actionable. When no input status is in
 * that list, including empty input, an error is logged and Uploaded is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    [PublicAPI]
    public static class EventUtils
    {
        public static List<T> GetApplicableEvents<T>(this IEnumerable<T> allEvents) where T : AnimalEvent
        {
            // Events with no associated animals all share the null key group. Example: two events
            // for animal 5 created at 9:00 and 10:00 keep only the 10:00 one.
            return allEvents.GroupBy(x => x.AssociatedAnimals.FirstOrDefault()?.AnimalKey).Select(x => x.OrderBy(e => e.CreatedDate).Last()).ToList();
        }

        /// <summary>
        ///     Includes special case for displaying "Uploading" status
        /// </summary>
        public static EventStatus GetStatusForLandingPage(this IEnumerable<EventStatus> statuses)
        {
            // Uploading is third in the ordering, so without this check EditingUnsent or
            // ReadyForUpload would win over it.
            if (statuses.Any(x => x == EventStatus.Uploading))
            {
                return EventStatus.Uploading;
            }

            return GetMostActionableStatus(statuses);
        }

        /// <summary>
        /// Note: will log error and return <see cref="EventStatus.Uploaded"/> if there are &lt; 1 statuses.
        /// </summary>
        public static EventStatus GetMostActionableStatus(this IEnumerable<EventStatus> statuses)
        {
            var distinctStatuses = statuses.Distinct();

            // The list is nullable so FirstOrDefault yields null on no match. Example: {Uploaded,
            // ReadyForUpload} gives ReadyForUpload.
            var default_ = EventStatusesByActionability.FirstOrDefault(x => distinctStatuses.Contains(x.Value));

            if (!default_.HasValue)
            {
                var ex = new ArgumentOutOfRangeException(nameof(statuses), $"Got {nameof(EventStatus)} of {statuses.FirstOrDefault()} which we didn't expect");
                LogHelper.Error(nameof(EventUtils), ex);

                return EventStatus.Uploaded;
            }
            return default_.Value;
        }

        public static EventStatus GetLeastActionableStatus(this IEnumerable<EventStatus> statuses)
        {
            var distinctStatuses = statuses.Distinct();

            // Same search on the reversed list. Example: {Uploaded, ReadyForUpload} gives
            // Uploaded.
            var default_ = EventStatusesByActionability.AsEnumerable().Reverse().FirstOrDefault(x => distinctStatuses.Contains(x.Value));

            if (!default_.HasValue)
            {
                var ex = new ArgumentOutOfRangeException(nameof(statuses), $"Got {nameof(EventStatus)} of {statuses.FirstOrDefault()} which we didn't expect");
                LogHelper.Error(nameof(EventUtils), ex);

                return EventStatus.Uploaded;
            }
            return default_.Value;
        }

        /// <summary>
        /// Order is the ranking, with index 0 the most actionable.
        /// </summary>
        private static readonly List<EventStatus?> EventStatusesByActionability =
        [
            EventStatus.EditingUnsent,
            EventStatus.ReadyForUpload,
            EventStatus.Uploading,
            EventStatus.Uploaded,
            EventStatus.Pending
        ];
    }
}
