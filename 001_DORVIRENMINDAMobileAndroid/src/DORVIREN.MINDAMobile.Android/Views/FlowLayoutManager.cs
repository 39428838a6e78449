using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;

namespace DORVIREN.MINDAMobile.Android.Views
{
    /// <summary>
    /// Lays a recycler view's items out left to right, starting a new line when an item does not fit (or when the
    /// line holds its most items), and scrolls the lines vertically. Keeps a scroll position to go back to after the
    /// data changes.
    /// </summary>
    public class FlowLayoutManager : RecyclerView.LayoutManager
    {
        private readonly List<int> _itemTops = new List<int>();
        private int? _maxItemsPerLine = 1;
        private int _scrollOffset;
        private int _contentHeight;
        private int _savedScrollOffset;

        /// <summary>Lines take as many items as fit.</summary>
        public void RemoveItemPerLineLimit()
        {
            _maxItemsPerLine = null;
        }

        public void SaveCurrentScrollPosition()
        {
            _savedScrollOffset = _scrollOffset;
        }

        public void ScrollToLastPosition()
        {
            _scrollOffset = _savedScrollOffset;
            RequestLayout();
        }

        public override RecyclerView.LayoutParams GenerateDefaultLayoutParams()
        {
            return new RecyclerView.LayoutParams(RecyclerView.LayoutParams.WrapContent, RecyclerView.LayoutParams.WrapContent);
        }

        public override bool CanScrollVertically() => true;

        public override void OnLayoutChildren(RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            DetachAndScrapAttachedViews(recycler);
            _itemTops.Clear();

            var right = Width - PaddingRight;
            var x = PaddingLeft;
            var y = PaddingTop;
            var lineHeight = 0;
            var itemsOnLine = 0;

            for (var position = 0; position < ItemCount; position++)
            {
                var view = recycler.GetViewForPosition(position);
                AddView(view);
                MeasureChildWithMargins(view, 0, 0);

                var width = GetDecoratedMeasuredWidth(view);
                var height = GetDecoratedMeasuredHeight(view);

                if (itemsOnLine > 0 && (x + width > right || itemsOnLine == _maxItemsPerLine))
                {
                    x = PaddingLeft;
                    y += lineHeight;
                    lineHeight = 0;
                    itemsOnLine = 0;
                }

                _itemTops.Add(y);
                LayoutDecorated(view, x, y - _scrollOffset, x + width, y + height - _scrollOffset);

                x += width;
                lineHeight = Math.Max(lineHeight, height);
                itemsOnLine++;
            }

            _contentHeight = y + lineHeight + PaddingBottom;
            _scrollOffset = Math.Max(0, Math.Min(_scrollOffset, MaxScrollOffset));
        }

        public override int ScrollVerticallyBy(int dy, RecyclerView.Recycler recycler, RecyclerView.State state)
        {
            var scrolled = Math.Max(-_scrollOffset, Math.Min(dy, MaxScrollOffset - _scrollOffset));
            _scrollOffset += scrolled;
            OffsetChildrenVertical(-scrolled);
            return scrolled;
        }

        public override void ScrollToPosition(int position)
        {
            if (position >= 0 && position < _itemTops.Count)
            {
                _scrollOffset = Math.Min(_itemTops[position], MaxScrollOffset);
                RequestLayout();
            }
        }

        private int MaxScrollOffset => Math.Max(0, _contentHeight - Height);
    }
}
