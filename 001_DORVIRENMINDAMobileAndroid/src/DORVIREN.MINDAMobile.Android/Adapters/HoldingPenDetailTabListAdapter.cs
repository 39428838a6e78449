using System.Collections.Generic;
using Android.App;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The error or warning messages of a holding pen event, one a row.</summary>
    public class HoldingPenDetailTabListAdapter : TextListAdapter<string>
    {
        public HoldingPenDetailTabListAdapter(Activity activity, List<string> messages) : base(activity, messages)
        {
        }

        protected override string Title(string item) => item;

        protected override string Detail(string item) => null;
    }
}
