/*
 * Contract for one analytics backend: a Name, user identification, screen views, user events with
 * an optional numeric value and extra key-value data, and exceptions.
 */
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public interface IAnalyticsProvider
    {
        string Name { get; }
        void IdentifyUser();
        void RecordScreenView(object currentScreen, string screenName);
        void RecordUserEvent(string category, string action, string label, long? value, Dictionary<string, string> extraData);

        void RecordException(Exception exception);
    }
}
