// Stand-in of the Android host: Android.App.Dialog and AlertDialog. A shown dialog is listed in
// Android.Host.Popups; the device host presses its buttons (GetButton(...).PerformClick()) or items.
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private Window _window;
        private IDialogInterfaceOnDismissListener _dismissListener;
        private IDialogInterfaceOnShowListener _showListener;

        public Dialog(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public bool IsShowing { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public string Title { get; private set; }

        public Window Window => _window ??= new Window();

        public event EventHandler DismissEvent;

        public void SetCancelable(bool cancelable) => Cancelable = cancelable;

        /// <summary>
        /// The argument is ignored. On Android this call decides whether a tap outside the dialog
        /// cancels it.
        /// </summary>
        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void SetTitle(string title) => Title = title;

        public void SetContentView(int layoutResId) => SetContentView(new LayoutInflater(Context).Inflate(layoutResId, null));

        public void SetContentView(View view) => Window.Content = view;

        public View FindViewById(int id) => Window.Content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => _dismissListener = listener;

        public void SetOnShowListener(IDialogInterfaceOnShowListener listener) => _showListener = listener;

        public void Show()
        {
            if (IsShowing)
            {
                return;
            }
            IsShowing = true;
            Popups.Add(this);
            UiThread.Post(() => _showListener?.OnShow(this));
        }

        public void Dismiss()
        {
            if (!IsShowing)
            {
                return;
            }
            Detach();
            UiThread.Post(() =>
            {
                DismissEvent?.Invoke(this, EventArgs.Empty);
                _dismissListener?.OnDismiss(this);
            });
        }

        /// <summary>The back key or a tap outside: closes a cancelable dialog.</summary>
        public void Cancel() => Dismiss();

        internal void Detach()
        {
            IsShowing = false;
            Popups.Remove(this);
        }
    }

    public class AlertDialog : Dialog
    {
        private readonly Dictionary<DialogButtonType, Button> _buttons = new Dictionary<DialogButtonType, Button>();
        private EventHandler<DialogClickEventArgs> _itemClick;

        internal AlertDialog(Context context) : base(context)
        {
        }

        public string Message { get; private set; }

        /// <summary>The list items set with Builder.SetItems, in order.</summary>
        public string[] Items { get; private set; }

        internal void SetMessage(string message) => Message = message;

        /// <summary>The button for DialogButtonType.Positive/Negative/Neutral (as int), or null.</summary>
        public Button GetButton(int whichButton) => _buttons.TryGetValue((DialogButtonType)whichButton, out var button) ? button : null;

        /// <summary>
        /// The button is made at once, so GetButton finds it even before Show. On Android, an
        /// AlertDialog's buttons exist only once the dialog has been shown, and GetButton gives
        /// null before that.
        /// </summary>
        internal void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            var which = (DialogButtonType)whichButton;
            var button = new Button(Context) { Text = text };
            button.Click += (s, e) =>
            {
                handler?.Invoke(this, new DialogClickEventArgs(whichButton));
                Dismiss();
            };
            _buttons[which] = button;
        }

        /// <summary>Taps list item <paramref name="which"/> (what a phone does when the user picks it).</summary>
        public void ClickItem(int which)
        {
            _itemClick?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }

        public class Builder
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context)
            {
                _dialog = new AlertDialog(context);
            }

            public Builder SetTitle(string title)
            {
                _dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.SetMessage(message);
                return this;
            }

            public Builder SetView(View view)
            {
                _dialog.SetContentView(view);
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.SetCancelable(cancelable);
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Positive, text, handler);
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Negative, text, handler);
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.SetButton((int)DialogButtonType.Neutral, text, handler);
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.Items = items;
                _dialog._itemClick = handler;
                return this;
            }

            public Builder SetOnDismissListener(IDialogInterfaceOnDismissListener listener)
            {
                _dialog.SetOnDismissListener(listener);
                return this;
            }

            /// <summary>
            /// Each call returns the same dialog instance. Android's Builder.Create makes a new
            /// AlertDialog every time.
            /// </summary>
            public AlertDialog Create() => _dialog;

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }
}

namespace Android.Content
{
    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public interface IDialogInterfaceOnDismissListener
    {
        void OnDismiss(IDialogInterface dialog);
    }

    public interface IDialogInterfaceOnShowListener
    {
        void OnShow(IDialogInterface dialog);
    }
}
