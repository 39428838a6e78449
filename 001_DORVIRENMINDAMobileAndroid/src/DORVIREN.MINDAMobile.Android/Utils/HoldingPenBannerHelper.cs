/*
 * Shows or hides a holding pen banner from a HoldingPenBannerInfo: type None hides it, and any
 * other type shows the message on the colour ColourFor picks.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    /// <summary>Shows the holding pen's status banner: its message on the colour of its kind, or nothing.</summary>
    public static class HoldingPenBannerHelper
    {
        public static void Update(Context context, TextView banner, HoldingPenBannerInfo info)
        {
            if (info.Type == HoldingPenBannerType.None)
            {
                // Gone rather than Invisible, so the hidden banner takes up no layout space.
                banner.Visibility = ViewStates.Gone;
                return;
            }

            banner.Visibility = ViewStates.Visible;
            banner.Text = info.Message;
            // GetColor turns the colour resource id from ColourFor into the colour value the
            // background needs.
            banner.SetBackgroundColor(context.Resources.GetColor(ColourFor(info.Type)));
        }

        private static int ColourFor(HoldingPenBannerType type)
        {
            switch (type)
            {
                case HoldingPenBannerType.Error:
                    return Resource.Color.error;
                case HoldingPenBannerType.Warning:
                    return Resource.Color.banner_connecting;
                // Any type other than Error and Warning gets info_blue; None never reaches this
                // point because Update returns first.
                default:
                    return Resource.Color.info_blue;
            }
        }
    }
}
