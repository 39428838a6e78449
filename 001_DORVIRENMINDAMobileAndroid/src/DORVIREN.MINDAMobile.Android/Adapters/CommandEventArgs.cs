using System;

namespace DORVIREN.MINDAMobile.Android.Adapters
{
    /// <summary>A command a list row raised (a button in the row), with the row's item.</summary>
    public class CommandEventArgs<T> : EventArgs
    {
        public ICommand Command { get; set; }

        public T Item { get; set; }
    }

    /// <summary>A row command that carries extra data with the item.</summary>
    public class CommandEventArgs<T, U> : CommandEventArgs<T>
    {
        public U ExtraData { get; set; }
    }
}
