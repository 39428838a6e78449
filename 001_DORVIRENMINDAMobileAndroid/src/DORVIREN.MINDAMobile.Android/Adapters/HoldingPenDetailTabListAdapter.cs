using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The error or warning messages of a holding pen event, one a row.</summary>
    public class HoldingPenDetailTabListAdapter : BaseAdapter<string>
    {
        private readonly Activity _activity;
        private readonly List<string> _messages;

        public HoldingPenDetailTabListAdapter(Activity activity, List<string> messages)
        {
            _activity = activity;
            _messages = messages;
        }

        public override string this[int position] => _messages[position];

        public override int Count => _messages.Count;

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.simple_list_row, parent, false));
            view.Text = _messages[position];
            return view;
        }
    }
}
