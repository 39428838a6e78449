/*
 * Wraps any list item with a tap callback, an optional delete callback and an item kind. The item
 * is stored untyped in the base class, so lists of different GenericListModel<T> can share one
 * base type, and the generic subclass exposes it typed again through Item.
 */
namespace DORVIREN.MINDAMobile.Core.ViewModels
{
    public class GenericListModelBase
    {
        public GenericListModelBase(object i, Action onClick, GenericListItemType t)
        {
            ItemObject = i;
            OnClick = onClick;
            Type = t;
        }

        /// <summary>
        /// Without this overload OnDeleteClick stays null, so code that invokes it must allow for
        /// that.
        /// </summary>
        public GenericListModelBase(object i, Action onClick, Action onDeleteClick, GenericListItemType t)
        {
            ItemObject = i;
            OnClick = onClick;
            OnDeleteClick = onDeleteClick;
            Type = t;
        }

        protected object ItemObject { get; set; }
        public Action OnClick { get; set; }
        public Action OnDeleteClick { get; set; }
        public GenericListItemType Type { get; set; }
    }

    public class GenericListModel<T> : GenericListModelBase
    {
        public GenericListModel(T i, Action onClick, GenericListItemType t)
            : base(i, onClick, t)
        {
        }
        public GenericListModel(T i, Action onClick, Action onDeleteClick, GenericListItemType t)
            : base(i, onClick, onDeleteClick, t)
        {
        }

        public T Item
        {
            get { return (T)ItemObject; }
            set { ItemObject = value; }
        }
    }
}
