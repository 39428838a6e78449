/*
 * Diagnostics contract: identify the user, record exceptions, screen views and EventCategory
 * events, and prepare a database backup email draft; RecordEvent's label, value and extraData
 * default to null.
 */
using System;
using System.Collections.Generic;

namespace DORVIREN.MINDAMobile.Core.Services
{
    public interface ITroubleshootingSupportService
    {
        void IdentifyUser();
        Exception RecordException(Exception exception);
        void RecordScreenView(string section, string screenName, object screen);
        void RecordEvent(EventCategory category, string action, string label = null, long? value = null, Dictionary<string, string> extraData = null);

        EmailDraftWithAttachment PrepareDatabaseBackupEmail();
    }
}
