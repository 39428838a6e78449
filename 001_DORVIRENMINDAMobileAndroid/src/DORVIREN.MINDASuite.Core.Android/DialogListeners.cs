using System;
using Android.Content;

namespace DORVIREN.MINDASuite.Core.Android
{
    /// <summary>Runs an action when a dialog is shown.</summary>
    public class OnShowListener : Java.Lang.Object, IDialogInterfaceOnShowListener
    {
        private readonly Action _action;

        public OnShowListener(Action action)
        {
            _action = action;
        }

        public void OnShow(IDialogInterface dialog)
        {
            _action?.Invoke();
        }
    }

    /// <summary>Runs an action when a dialog goes away, by a button, the back key or a tap outside it.</summary>
    public class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
    {
        private readonly Action _action;

        public OnDismissListener(Action action)
        {
            _action = action;
        }

        public void OnDismiss(IDialogInterface dialog)
        {
            _action?.Invoke();
        }
    }
}
