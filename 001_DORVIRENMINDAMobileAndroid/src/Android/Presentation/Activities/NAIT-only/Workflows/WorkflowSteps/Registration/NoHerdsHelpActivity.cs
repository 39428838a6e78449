/*
 * Shows a help page for users with no herds or farms. One button closes the screen, and another
 * opens MobileAppConstants.MINDA_WEB_URL in a browser. The body is HTML read from the
 * NoHerdsHelp.html asset.
 */
using System.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Uri = Android.Net.Uri;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android
{
	[Activity(Label = "No herds or farms", ConfigurationChanges = ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
	public class NoHerdsHelpActivity : MindaNoTitleBaseActivity
	{
		protected override bool AnalyticsNoSection => true;
		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.NoHerdsHelpView);

			FindViewById<Button>(Resource.Id.alert_no).Click += (sender, args) =>
			{
				Finish();
			};

			FindViewById<Button>(Resource.Id.btnVisitNaitWebsite).Click += (sender, args) =>
			{
				var browserIntent = new Intent(Intent.ActionView, Uri.Parse(MobileAppConstants.MINDA_WEB_URL));
				StartActivity(browserIntent);
			};

			FindViewById<TextView>(Resource.Id.titleTxt).Text = "No herds or farms";
			// Reads the whole asset into one string and renders it as HTML. The reader is disposed
			// when the block ends.
			using (var reader = new StreamReader(Assets.Open("NoHerdsHelp.html")))
			{
				var temp = FindViewById<TextView>(Resource.Id.textTxt);
				temp.SetText(Html.FromHtml(reader.ReadToEnd()), TextView.BufferType.Normal);
				// Without LinkMovementMethod, links in the rendered HTML would show but could not
				// be tapped.
				temp.MovementMethod = LinkMovementMethod.Instance;
			}
		}
	}
}
