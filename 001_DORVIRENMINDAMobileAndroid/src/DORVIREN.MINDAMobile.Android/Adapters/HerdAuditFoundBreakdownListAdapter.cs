/*
 * Renders the audit animals that were found, each row showing identifiers and a one-line note
 * summary. Tapping the note area raises LookupCommand, and tapping the rest of the row raises
 * EditCommand. Both commands come from AbstractHerdAuditBreakdownListAdapter and receive the
 * animal found through the tapped view's Tag.
 */
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using DORVIREN.MINDAMobile.Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class HerdAuditFoundBreakdownListAdapter : AbstractHerdAuditBreakdownListAdapter
    {
        public HerdAuditFoundBreakdownListAdapter(Activity context,
            Func<IEnumerable<HerdAuditAnimalModel>> herdAuditAnimalModels)
            : base(context, herdAuditAnimalModels)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = Cache[position];
            var view = convertView;
            if (view == null)
            {
                // Inflating with the parent and attachToRoot false applies the parent's layout
                // params without adding the view, which the list view does itself.
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HerdAuditFoundListRow, parent, false);
                view.FindViewById<TextView>(Resource.Id.IconText).Text = "🔍";
                view.FindViewById(Resource.Id.NotesLayout).Click += (s, e) => InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
                view.FindViewById(Resource.Id.ClickableArea).Click += (s, e) => InvokeCommand(s, EditCommand, this[(int)((View)s).Tag]);
            }

            view.FindViewById<TextView>(Resource.Id.HerdAuditListRowTitle).Text = item.AnimalIdentifiers;
            // Rows with a note get the mid-gray colour, and rows without one get the normal text
            // colour.
            var textColor = string.IsNullOrEmpty(item.HerdAuditNote)
                ? Activity.Resources.GetColor(Resource.Color.textcolor)
                : Activity.Resources.GetColor(Resource.Color.midgray);
            var noteText = view.FindViewById<TextView>(Resource.Id.NoteText);

            if (!string.IsNullOrEmpty(item.HerdAuditNote))
            {
                // Trims the note and collapses each run of line breaks into a separator so it fits
                // one line: "Lame\r\nleft hind" becomes "Note: Lame; left hind".
                var cleanNote = Regex.Replace(item.HerdAuditNote.Trim(), @"(\n|\r)+", "; ");
                noteText.Text = "Note: " + cleanNote;
            }
            else
            {
                noteText.Text = "No note for this animal";
            }
            noteText.SetTextColor(textColor);
            view.FindViewById(Resource.Id.NotesLayout).Tag = position;
            view.FindViewById(Resource.Id.ClickableArea).Tag = position;
            return view;
        }

        /// <summary>
        /// Reads the position from the notes area's Tag, so it works only for views already bound
        /// by GetView above.
        /// </summary>
        public override int GetPositionForView(View view)
        {
            return (int)view.FindViewById(Resource.Id.NotesLayout).Tag;
        }
    }
}
