/*
 * Maps between an activity class and its EventScreen in both directions, using reflection over the
 * NavigationScreen attribute in this assembly.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    /// <summary>Maps the event flow's screens to the activities that show them, by their [NavigationScreen] attribute.</summary>
    public static class ActivityNavigationHelper
    {
        public static EventScreen? GetEventScreen(Activity activity, bool errorIfNotFound = true)
        {
            var attribute = activity.GetType().GetCustomAttribute<NavigationScreenAttribute>();

            // A missing attribute is logged, not thrown; the caller gets null either way, and
            // passing false skips the log for activities that have no screen.
            if (attribute == null && errorIfNotFound)
            {
                LogHelper.Error(nameof(ActivityNavigationHelper), new Exception($"{activity.GetType().Name} has no navigation screen"));
            }

            return attribute?.Screen;
        }

        public static Type GetActivityTypeForEventScreen(EventScreen screen)
        {
            // Scans every type in the assembly on each call and skips abstract types and
            // non-activities. If two activities carry the same screen, the first one GetTypes
            // returns wins; if none does, the result is null.
            return typeof(ActivityNavigationHelper).Assembly.GetTypes()
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract
                    && t.GetCustomAttribute<NavigationScreenAttribute>()?.Screen == screen);
        }
    }
}
