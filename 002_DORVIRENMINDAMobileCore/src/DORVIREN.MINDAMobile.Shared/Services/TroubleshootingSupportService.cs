/*
 * Sends user identification, exceptions, screen views and events to every injected analytics
 * provider, catching each provider's failure so the others still receive the call. It also builds
 * a support email draft whose attachment is a password-protected zip of the local database file.
 * Dependencies are injected once, and the provider list is copied into an array in the
 * constructor. The zip is created inside the data context's database lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using DORVIREN.MINDAMobile.Core.Domain;

using DORVIREN.MINDASuite.Core.Infrastructure;
using DORVIREN.MINDASuite.Core.Utilities;

using DORVIREN.MINDAMobile.Core.Utilities;
using DORVIREN.MINDAMobile.Core.Infrastructure;

using ICSharpCode.SharpZipLib.Zip;

namespace DORVIREN.MINDAMobile.Core.Services
{
	public class TroubleshootingSupportService : ITroubleshootingSupportService
	{
		private readonly DataContext _dataContext;
		private readonly IAnalyticsProvider[] _analyticsProviders;
		private readonly ApplicationSettings _settings;
		private readonly IUserAgentService _userAgentStringService;
		private readonly string _databasePath;

		public static ITroubleshootingSupportService Instance
		{
			get
			{
				return IoC.Get<ITroubleshootingSupportService>();
			}
		}

		public TroubleshootingSupportService(DataContext dataContext, IEnumerable<IAnalyticsProvider> analyticsProviders, ApplicationSettings settings, IDatabaseDefinition databaseDefinition, IUserAgentService userAgentStringService)
		{
			_dataContext = dataContext;
			// Copying the providers into an array lets every call loop over the same fixed set
			// without enumerating the injected sequence again.
			_analyticsProviders = analyticsProviders.ToArray();
			_settings = settings;
			_userAgentStringService = userAgentStringService;
			_databasePath = databaseDefinition.DatabasePath;
		}

		public void IdentifyUser()
		{
			foreach (var provider in _analyticsProviders)
			{
				try
				{
					provider.IdentifyUser();
				}
				catch (Exception ex)
				{
					LogHelper.Error(provider.Name, ex);
				}
			}
		}

		public Exception RecordException(Exception exception)
		{
			// The passed exception itself is tagged with the API URL under the "Environment" key
			// before any provider sees it, and that same instance is returned.
			exception.Data["Environment"] = MobileAppConstants.MINDA_API_URL;

			foreach (var provider in _analyticsProviders)
			{
				try
				{
					provider.RecordException(exception);
				}
				catch (Exception)
				{
					// do NOT LOG TO analytics here!
				}
			}
			return exception;
		}

		public void RecordScreenView(string section, string screenTitle, object screen)
		{
			// The name comes from the screen type's description attribute, then the given title,
			// then the type name. For example, section "Herd", title "Cows" and no attribute give
			// "Herd - Cows".
			string screenName = ScreenNameFromAttribute(screen) ?? screenTitle ?? screen.GetType().Name;
			if (!string.IsNullOrWhiteSpace(section))
				screenName = $"{section} - {screenName}";

			LogHelper.Info("MindaAnalytics", $"Screen View: {screenName}");

			foreach (var provider in _analyticsProviders)
			{
				try
				{
					provider.RecordScreenView(screen, screenName);
				}
				catch (Exception ex)
				{
					LogHelper.Error(provider.Name, ex);
				}
			}
		}

		protected string ScreenNameFromAttribute(object screen)
		{
			if (screen == null) return null;

			// With inherit set to false, only attributes declared directly on the runtime type
			// count, and the first description found wins.
			var attributes = screen.GetType().GetCustomAttributes(typeof(ScreenDescriptionAttribute), false);
			return attributes.Cast<ScreenDescriptionAttribute>().Select(a => a.Description).FirstOrDefault();
		}

		public void RecordEvent(EventCategory category, string action, string label = null, long? value = null, Dictionary<string, string> extraData = null)
		{
			// Label "Save" and value 3 log as "Event: <category> - <action> - Save (3)". Providers
			// still get the raw label and value.
			string l = label != null ? " - " + label : string.Empty;
			string v = value != null ? $" ({value})" : string.Empty;
			LogHelper.Info("MindaAnalytics", $"Event: {category.Description()} - {action}{l}{v}");

			foreach (var provider in _analyticsProviders)
			{
				try
				{
					provider.RecordUserEvent(category.Description(), action, label, value, extraData);
				}
				catch (Exception ex)
				{
					LogHelper.Error(provider.Name, ex);
				}
			}
		}

		public EmailDraftWithAttachment PrepareDatabaseBackupEmail()
		{
			var message = new EmailDraftWithAttachment();

			message.Recipients = new[] { "support-analysts@support-desk.example" };
			message.Body = $"Here is a database uploaded by a MINDA App user for support purposes:\r\n" +
								$"Time: {DateTime.Now.ToString()}\r\n" +
								$"Username: {_settings.Username}\r\n" +
								$"Current herd: {_settings.SelectedHerdBPNumber}\r\n" +
								$"Current farm: {_settings.SelectedFarmID}\r\n" +
								$"Device info: {_userAgentStringService.UserAgentString()}\r\n" +
								$"\r\nSee attached";
			message.Subject = "MINDA App Database - " + _settings.Username;
			// The zip path is returned even when zipping fails, so the file may be missing.
			message.AttachmentPath = ZipDatabase();
			message.AttachmentName = "database.zip";

			return message;
		}

		private string ZipDatabase()
		{
			string dbFolder = Path.GetDirectoryName(_databasePath)!;
			string dbFile = Path.GetFileName(_databasePath)!;
			// This regex filter escapes dots so they match literally, e.g. "minda.db" becomes
			// "/minda\.db".
			string dbFileFilter = "/" + dbFile.Replace(".", @"\.");
			var emailHelper = IoC.Get<EmailHelper>();
			string zipPath = Path.Combine(emailHelper.DatabaseZipDirectoryOverride ?? dbFolder, "database.zip");

			// An existing archive is deleted first so an old zip is never sent again.
			if (File.Exists(zipPath)) { File.Delete(zipPath); }
			var zip = new FastZip();
			zip.Password = "<ZIP_PASSWORD>";

			try
			{
				// Recursion is off, so only the database folder's top level is searched, and the
				// filter keeps just the database file.
				_dataContext.RunWithDatabaseLock(() =>
					zip.CreateZip(zipPath, dbFolder, false, dbFileFilter)
				);
			}
			catch (ZipException ex)
			{
				// Only zip errors are logged and swallowed here. Any other exception reaches the
				// caller.
				LogHelper.Error("TroubleshootingSupportService", "Error zipping database", ex);
			}

			return zipPath;
		}
	}
}
