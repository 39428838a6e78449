using AndroidX.RecyclerView.Widget;

namespace DORVIREN.MINDAMobile.Android.Views
{
    /// <summary>
    /// The calving list's layout manager: items flow left to right in lines (one item a line until the limit is
    /// removed). Keeps the first shown item to go back to after the data changes.
    /// </summary>
    public class FlowLayoutManager : RecyclerView.LayoutManager
    {
        private int? _maxItemsPerLine = 1;
        private int _savedPosition;

        public int? MaxItemsPerLine => _maxItemsPerLine;

        public int FirstShownPosition { get; private set; }

        /// <summary>Lines take as many items as fit.</summary>
        public void RemoveItemPerLineLimit()
        {
            _maxItemsPerLine = null;
        }

        public void SaveCurrentScrollPosition()
        {
            _savedPosition = ChildCount > 0 ? GetPosition(GetChildAt(0)) : FirstShownPosition;
        }

        public void ScrollToLastPosition()
        {
            FirstShownPosition = _savedPosition;
        }
    }
}
