/*
 * Decides which data-entry screen follows the current one while an animal event is recorded. Each
 * flow entry pairs a screen with two predicates over the session's current event. GetNextScreen
 * reads the session and settings from the IoC container and builds the ordered list for the event
 * type, which exists only for calving. It then finds the current screen and walks forward to the
 * first screen whose data is required and, when skipping is allowed, not yet entered. A null
 * result means either that no screen follows or that a lookup failed; failures are logged unless
 * errorIfNotFound is false.
 */
using System;
using System.Collections.Generic;
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Model;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

namespace DORVIREN.MINDAMobile.Core.Utilities
{
    [AttributeUsage(AttributeTargets.Class)]
    public class NavigationScreenAttribute : Attribute
    {
        public readonly EventScreen Screen;

        public NavigationScreenAttribute(EventScreen screen)
        {
            Screen = screen;
        }
    }
    
    public struct ScreenFlowDefinition<T> where T : AnimalEvent
    {
        public EventScreen Screen;
        public Func<AnimalEvent, bool> HasData;
        public Func<AnimalEvent, bool> DataIsRequired;

        public ScreenFlowDefinition(EventScreen screen, Func<T, bool> hasData, Func<T, bool> dataIsRequired)
        {
            Screen = screen;
            // The event is cast with as, so an event of another type reaches the predicate as
            // null. A missing predicate counts as no data entered.
            HasData = ev => hasData?.Invoke(ev as T) == true;
            // This default is the opposite of HasData: a missing predicate makes the screen
            // required, so only an explicit false skips it.
            DataIsRequired = ev => dataIsRequired?.Invoke(ev as T) != false;
        }
    }
    
    public static class CustomNavigationHelper
    {
        public static EventScreen? GetNextScreen(EventScreen currentScreen, bool canSkipIfDataEntered, bool errorIfNotFound = true)
        {
            var session = IoC.Get<ApplicationSession>();
            var settings = IoC.Get<ApplicationSettings>();

            var screenOrderList = new List<ScreenFlowDefinition<CalvingEvent>>();
   
            if (session.CurrentEventType == EventType.Calving)
            {
                screenOrderList = GetCalvingScreens(session, settings);
            }
            else
            {
                if (!errorIfNotFound) return null;
                var error = new Exception($"Trying to get next screen, but no screen order defined for event type {session.CurrentEventType}");
                LogHelper.Error(nameof(CustomNavigationHelper), error);
                return null;
            }
            
            if (screenOrderList.Count == 0)
            {
                if (!errorIfNotFound) return null;
                var error = new Exception($"Trying to get next screen, but no screens defined for event type {session.CurrentEventType}");
                LogHelper.Error(nameof(CustomNavigationHelper), error);
                return null;
            }
            
            // FindIndex returns the first match. CalvingCalfSex appears twice in the calving list,
            // so leaving either of its entries resumes the walk from index 1.
            var currentScreenIndex = screenOrderList.FindIndex(x => x.Screen == currentScreen);
            
            if (currentScreenIndex == -1)
            {
                if (!errorIfNotFound) return null;
                // Doesn't exist in this list, might be an error
                var error = new Exception("Trying to get next screen, but couldn't find the " + currentScreen.Description()  + " screen in the screen flow definition");
                LogHelper.Error(nameof(CustomNavigationHelper), error);
                return null;
            }

            if (currentScreenIndex == screenOrderList.Count - 1)
            {
                // Everything has been completed, no more event screens to go to
                return null;
            }

            // Example: on CalvingCalfSex for a calf without a temp tag, with sex set and fate
            // unset, index 2 (CalvingCalfFate) is required. With canSkipIfDataEntered false, that
            // screen is returned.
            for (var c = currentScreenIndex + 1; c < screenOrderList.Count; c++)
            {
                if (screenOrderList[c].DataIsRequired(session.CurrentEvent))
                {
                    // When skipping is allowed, a required screen whose data is already present is
                    // passed over. Otherwise it is returned.
                    if (!canSkipIfDataEntered || !screenOrderList[c].HasData(session.CurrentEvent))
                    {
                        return screenOrderList[c].Screen;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Entries are visited in list order. The predicates read session and settings when they
        /// are evaluated, not when the list is built. Screens whose required predicate always
        /// returns false are never reached by forward navigation. CalvingSummary has null for both
        /// predicates, so it is always required and ends any walk that gets that far.
        /// </summary>
        private static List<ScreenFlowDefinition<CalvingEvent>> GetCalvingScreens(ApplicationSession session, ApplicationSettings settings)
        {
            return new List<ScreenFlowDefinition<CalvingEvent>>
            {
                new (EventScreen.CalvingResolveTempTag, null, ev => false),
                new (EventScreen.CalvingCalfSex, ev => ev.Data.CalfSex.HasValue, null),
                new (EventScreen.CalvingCalfFate, ev => ev.Data.CalfFate.HasValue, ev => !ev.IsTempTag && ev.Data.CalfSex.HasValue),
                new (EventScreen.CalvingCalfSex, ev => ev.Data.CalfSex.HasValue, ev => !ev.IsTempTag && ev.Data.CalfFate.HasValue && !ev.Data.CalfSex.HasValue),
                new (EventScreen.CalvingTempTagId, ev => ev.Data.TemporaryTagIdAlphanumeric != null, ev => ev.IsTempTag),
                new (EventScreen.CalvingTempTagColour, ev => ev.Data.TemporaryTagColour.HasValue, ev => ev.IsTempTag && settings.UseTemporaryTagColours),
                new (EventScreen.CalvingCalfBirthId, ev => ev.Data.BirthId != null, ev => !ev.IsTempTag && ev.Data.CalfFate == CalfFate.Reared),
                new (EventScreen.CalvingProductionType, ev => ev.Data.ProductionType != null, ev => !ev.IsTempTag && session.NaitEnrolled && ev.Data.CalfFate == CalfFate.Reared),
                new (EventScreen.CalvingLocation, ev => ev.Data.NaitCurrentLocationNumber.HasValue, ev => !ev.IsTempTag && session.NaitEnrolled && ev.Data.CalfFate == CalfFate.Reared),
                new (EventScreen.CalvingAssistance, ev => ev.Data.AssistanceLevel.HasValue, ev => settings.RecordCalvingAssistance || !ev.IsTempTag && ev.Data.CalfFate == CalfFate.Reared),
                new (EventScreen.CalvingNotes, null, ev => false),
                new (EventScreen.CalvingComments, null, ev => false),
                new (EventScreen.CalvingDate, null, ev => false),
                new (EventScreen.CalvingAnimal, null, ev => false),
                new (EventScreen.CalvingSummary, null, null),
            };
        }
    }
}
