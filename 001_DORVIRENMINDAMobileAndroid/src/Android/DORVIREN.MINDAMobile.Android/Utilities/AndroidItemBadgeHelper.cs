using Android.Views;
using DORVIREN.MINDAMobile.Core.Services;

namespace DORVIREN.MINDAMobile.Android.Utilities
{
    /// <summary>Shows the notification badges on the screen's views.</summary>
    public class AndroidItemBadgeHelper
    {
        private readonly SharedItemBadgeService _badgeService;

        public AndroidItemBadgeHelper(SharedItemBadgeService badgeService)
        {
            _badgeService = badgeService;
        }

        /// <summary>The menu button's badge shows while a herd in the menu has notifications today.</summary>
        public void UpdateMenuBadge(View badge)
        {
            badge.Visibility = _badgeService.ShouldShowHamburgerBadge() ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
