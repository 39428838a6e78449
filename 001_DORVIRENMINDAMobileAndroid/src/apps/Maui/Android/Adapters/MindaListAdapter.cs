/*
 * Keeps the rows as an array taken from a caller-supplied selector: SetData runs the selector,
 * stores the result in Cache and notifies the list. Indexing and Count read only that snapshot
 * until SetData runs again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DORVIREN.MINDAMobile.Android.Activities;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    public abstract class MindaListAdapter<T> : MindaBaseAdapter<T>
    {
        private Func<IEnumerable<T>> _dataSelector;
        protected T[] Cache { get; private set; }
        public override T this[int position] => Cache[position];
        public override int Count => Cache.Length;

        protected MindaListAdapter(Activity activity, Func<IEnumerable<T>> dataSelector) : base(activity)
        {
            _dataSelector = dataSelector;
            SetData();
        }

        public sealed override void SetData()
        {
            // A null selector or a null result gives an empty array, so Count is 0 rather than
            // throwing.
            Cache = _dataSelector?.Invoke()?.ToArray() ?? new T[0];
            NotifyDataSetChanged();
        }
    }
}
