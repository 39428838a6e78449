/*
 * Two breakdown lists for a herd audit share the found-row layout and set it up differently when a
 * row is inflated. The not-in-audit list shows a magnifier icon, hides the note and raises the
 * base LookupCommand when the notes area is tapped. The not-found list hides the icon, shows the
 * trimmed note or a placeholder, and raises EditCommand from the clickable area. Each stores the
 * row's position in the tag of the view that takes taps, and GetPositionForView reads it back from
 * that same view.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Core.ViewModels;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>The herd's animals a herd audit did not scan: each can be looked up (LookupCommand).</summary>
    public class HerdAuditNotInAuditBreakdownListAdapter : AbstractHerdAuditBreakdownListAdapter
    {
        public HerdAuditNotInAuditBreakdownListAdapter(Activity context, Func<IEnumerable<HerdAuditAnimalModel>> herdAuditAnimalModels)
            : base(context, herdAuditAnimalModels)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HerdAuditFoundListRow, parent, false);
                view.FindViewById<TextView>(Resource.Id.IconText).Text = "🔍";
                // The handler is attached once per inflated row, so it finds the item from the
                // tapped view's tag when the tap happens instead of capturing the position.
                view.FindViewById(Resource.Id.NotesLayout).Click += (s, e) => InvokeCommand(s, LookupCommand, this[(int)((View)s).Tag]);
                // Hidden only at inflate, and this adapter never shows it again, so recycled rows
                // stay hidden.
                view.FindViewById(Resource.Id.NoteText).Visibility = ViewStates.Gone;
            }

            view.FindViewById<TextView>(Resource.Id.HerdAuditListRowTitle).Text = Cache[position].AnimalIdentifiers;
            view.FindViewById(Resource.Id.NotesLayout).Tag = position;

            return view;
        }

        public override int GetPositionForView(View view) => (int)view.FindViewById(Resource.Id.NotesLayout).Tag;
    }

    /// <summary>The IDs a herd audit scanned that are not in the herd, with their notes: each can be edited (EditCommand).</summary>
    public class HerdAuditNotFoundBreakdownListAdapter : AbstractHerdAuditBreakdownListAdapter
    {
        public HerdAuditNotFoundBreakdownListAdapter(Activity context, Func<IEnumerable<HerdAuditAnimalModel>> herdAuditAnimalModels)
            : base(context, herdAuditAnimalModels)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = convertView;
            if (view == null)
            {
                view = Activity.LayoutInflater.Inflate(Resource.Layout.HerdAuditFoundListRow, parent, false);
                view.FindViewById(Resource.Id.IconText).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.ClickableArea).Click += (s, e) => InvokeCommand(s, EditCommand, this[(int)((View)s).Tag]);
            }

            var animal = Cache[position];
            view.FindViewById<TextView>(Resource.Id.HerdAuditListRowTitle).Text = animal.AnimalIdentifiers;
            // A null, empty or whitespace-only note shows the placeholder; otherwise a note of "
            // lame  " reads "Note: lame".
            view.FindViewById<TextView>(Resource.Id.NoteText).Text = string.IsNullOrWhiteSpace(animal.HerdAuditNote)
                ? "No note for this animal"
                : "Note: " + animal.HerdAuditNote.Trim();
            view.FindViewById(Resource.Id.ClickableArea).Tag = position;

            return view;
        }

        /// <summary>
        /// Reads the tag from the same view that GetView tags on every bind.
        /// </summary>
        public override int GetPositionForView(View view) => (int)view.FindViewById(Resource.Id.ClickableArea).Tag;
    }
}
