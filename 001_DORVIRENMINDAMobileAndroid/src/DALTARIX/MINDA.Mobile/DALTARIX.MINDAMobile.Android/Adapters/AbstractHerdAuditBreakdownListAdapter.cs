/*
 * Base class for list adapters over herd audit animal rows. It exposes named Lookup and Edit
 * commands for subclasses to raise from row widgets and uses each row's position as its id.
 * Subclasses must map a row view back to its position.
 */
namespace DORVIREN.MINDAMobile.Android.Adapters;

using global::Android.App;
using global::Android.Views;
using DORVIREN.MINDAMobile.Core.ViewModels;

public abstract class AbstractHerdAuditBreakdownListAdapter : MindaListAdapter<HerdAuditAnimalModel>
{
    public AbstractHerdAuditBreakdownListAdapter(Activity context, Func<IEnumerable<HerdAuditAnimalModel>> herdAuditAnimalModels)
        : base(context, herdAuditAnimalModels)
    {
    }

    public ICommand LookupCommand = new MindaBaseAdapter<HerdAuditAnimalModel>.Command("Lookup");
    public ICommand EditCommand = new MindaBaseAdapter<HerdAuditAnimalModel>.Command("Edit");

    public override long GetItemId(int position)
    {
        return position;
    }

    public abstract int GetPositionForView(View view);
}
