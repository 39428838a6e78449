/*
 * Supplies the fixed texts for the herd audit introduction screen and writes the user's show-again
 * choice to the session.
 */
using DORVIREN.MINDASuite.Core.Infrastructure;

namespace DORVIREN.MINDAMobile.Core.ViewModels
{
	public class HerdAuditIntroductionViewModel
	{
		ApplicationSession _session => IoC.Get<ApplicationSession>();

		public readonly string ScreenTitle = "Introduction";
		public string IntroductionMessage => "A Herd Audit can be created using Whole Herd or any other group you have created.\n\nOnce you have selected a group and started your Herd Audit(i.e.selected at least 1 animal), you cannot change the group. To change a group, create a new Herd Audit.";
		public string DoNotShowMessage => "Do not show again";

		public void SaveShowIntroductionScreenToSession(bool showScreen)
		{
			// Sets the session's ShouldShowHerdAuditIntroduction flag directly from the caller's
			// value.
			_session.ShouldShowHerdAuditIntroduction = showScreen;
		}
    }
}
