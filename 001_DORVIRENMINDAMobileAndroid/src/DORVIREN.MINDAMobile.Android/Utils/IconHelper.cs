/*
 * Picks the drawable resource id for a group's set type or a checklist's type, with the overload
 * chosen by the argument's enum type.
 */
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    /// <summary>The icons shown beside groups (by the kind of set they are) and checklists (by their type).</summary>
    public static class IconHelper
    {
        public static int GetImageResource(SetType type)
        {
            switch (type)
            {
                case SetType.PickYourOwn:
                    return Resource.Drawable.set_pick_your_own;
                case SetType.RulesBased:
                    return Resource.Drawable.set_rules_based;
                case SetType.Configurable:
                    return Resource.Drawable.set_configurable;
                case SetType.NAIT:
                    return Resource.Drawable.set_nait;
                case SetType.SplitMaster:
                    return Resource.Drawable.set_split_master;
                // Any SetType value not listed above gets the permanent set icon, so the method
                // always returns a drawable.
                default:
                    return Resource.Drawable.set_permanent;
            }
        }

        public static int GetImageResource(ChecklistType type)
        {
            switch (type)
            {
                case ChecklistType.Job:
                    return Resource.Drawable.checklist_job;
                case ChecklistType.ClearForSale:
                    return Resource.Drawable.checklist_clear_for_sale;
                // Every checklist type other than Job and ClearForSale shows the animal checklist
                // icon.
                default:
                    return Resource.Drawable.checklist_animal;
            }
        }
    }
}
