/*
 * Supplies a grouped list of removal reasons: the base class gets its sections from the given
 * selector, and each item is labelled with its sentence-case description.
 */
using Android.App;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public class RemovalReasonsAdapter : GroupedListAdapter<RemovalReason>
    {
        public RemovalReasonsAdapter(Activity context, System.Func<System.Collections.Generic.IEnumerable<Core.ViewModels.SectionModel>> sectionSelector) : base(context, sectionSelector)
        {
        }

        protected override string GetItemLabel(object item)
        {
            // If an item is not a RemovalReason, the as-cast gives null and reading the property
            // throws NullReferenceException.
            return (item as RemovalReason).DescriptionSentenceCase;
        }
    }
}
