/*
 * Builds send intents that hand files to the phone's mail app, and deletes those files once they
 * are no longer needed. CreateEmailIntent and CreateEmailIntentWithMultipleAttachments both start
 * from CreateIntent and turn each file path into a content URI through UriFor. The
 * single-attachment path keeps the attachment path in _databaseAttachmentPath so that a later
 * RemoveExternalDatabaseAttachment can delete it. The multi-attachment path keeps nothing, so the
 * caller passes the paths back to RemoveMultipleExternalAttachments. SetOverrideZipDirectory has
 * to run before DatabaseZipDirectoryOverride returns anything other than null.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.Content;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDAMobile.Core.Utilities;

namespace DORVIREN.MINDAMobile.Android.Utilities
{
    /// <summary>
    /// Sends emails with files attached (the database backup, herd audit CSVs) through the phone's mail app. The
    /// files are written to the app's folder on external storage and shared through the app's file provider.
    /// </summary>
    public class AndroidEmailHelper : EmailHelper
    {
        private string _zipDirectoryOverride;
        /// <summary>
        /// Set by CreateEmailIntent and cleared by RemoveExternalDatabaseAttachment, so the removal
        /// has to come after the intent is built.
        /// </summary>
        private string _databaseAttachmentPath;

        public override string DatabaseZipDirectoryOverride => _zipDirectoryOverride;

        public void SetOverrideZipDirectory(Activity activity)
        {
            // GetExternalFilesDir can return null when external storage is unavailable; the ?.
            // then leaves the override null.
            _zipDirectoryOverride = activity.GetExternalFilesDir(null)?.AbsolutePath;
        }

        public Intent CreateEmailIntent(Activity activity, EmailDraftWithAttachment draft)
        {
            _databaseAttachmentPath = draft.AttachmentPath;

            var intent = CreateIntent(Intent.ActionSend, draft.Subject, draft.Body);
            intent.PutExtra(Intent.ExtraEmail, draft.Recipients);
            intent.PutExtra(Intent.ExtraStream, UriFor(activity, draft.AttachmentPath));

            return intent;
        }

        public Intent CreateEmailIntentWithMultipleAttachments(Activity activity, HtmlEmailWithAttachmentsDraft draft)
        {
            var intent = CreateIntent(Intent.ActionSendMultiple, draft.Subject, draft.Body);
            intent.PutExtra(Intent.ExtraHtmlText, draft.HtmlBody);
            // Only the dictionary's values (file paths) are attached. Each URI is cast to
            // IParcelable because the array-list extra takes parcelables.
            intent.PutParcelableArrayListExtra(Intent.ExtraStream,
                draft.FileAttachments.Values.Select(path => (IParcelable)UriFor(activity, path)).ToList());

            return intent;
        }

        /// <summary>Deletes the database backup once the mail app no longer needs it.</summary>
        public void RemoveExternalDatabaseAttachment()
        {
            DeleteFile(_databaseAttachmentPath);
            // Clearing the path makes a second call a no-op, because DeleteFile skips null paths.
            _databaseAttachmentPath = null;
        }

        public void RemoveMultipleExternalAttachments(List<string> paths)
        {
            paths.ForEach(DeleteFile);
        }

        private static void DeleteFile(string path)
        {
            // Null, empty or already missing paths are skipped silently, so removing the same
            // files twice does not throw.
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static Intent CreateIntent(string action, string subject, string body)
        {
            var intent = new Intent(action);
            // The rfc822 type asks Android for apps that handle email messages.
            intent.SetType("message/rfc822");
            intent.PutExtra(Intent.ExtraSubject, subject);
            intent.PutExtra(Intent.ExtraText, body);
            // Lets the receiving mail app read the content URIs attached as streams.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            return intent;
        }

        private static global::Android.Net.Uri UriFor(Context context, string path)
        {
            // FileProvider only resolves files under paths configured for this authority (package
            // name plus ".fileprovider"); any other path makes GetUriForFile throw.
            return FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(path));
        }
    }
}
