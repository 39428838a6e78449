// Stand-in of the Android host: text and button widgets. Setting Text raises TextChanged and
// AfterTextChanged (after the input filters), PerformClick on a compound button toggles it.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android text widgets for tests. Assigning Text runs each input filter in turn and
    /// stores the result. It then moves both selection ends to the new length and raises
    /// TextChanged and AfterTextChanged. Compound buttons flip their state on PerformClick and
    /// report each change to a parent RadioGroup, if there is one, which then unchecks its other
    /// radio buttons.
    /// </summary>
    public class TextView : View
    {
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public enum BufferType
        {
            Normal,
            Spannable,
            Editable
        }

        /// <summary>The text; setting it (as typing does) raises TextChanged and AfterTextChanged.</summary>
        public string Text
        {
            get => _text;
            set => SetText(value);
        }

        public string Hint { get; set; }

        public ICharSequence HintFormatted
        {
            get => Hint == null ? null : new Java.Lang.String(Hint);
            set => Hint = value?.ToString();
        }

        public Color TextColor { get; private set; } = Color.Black;

        public Color HintTextColor { get; private set; } = Color.Gray;

        public InputTypes InputType { get; set; }

        public ImeAction ImeOptions { get; set; }

        public TextUtils.TruncateAt Ellipsize { get; set; }

        public GravityFlags Gravity { get; set; }

        public int SelectionStart { get; private set; }

        public int SelectionEnd { get; private set; }

        public Android.Text.Method.IMovementMethod MovementMethod { get; set; }

        /// <summary>Null when the text is not editable by typing.</summary>
        public Android.Text.Method.IKeyListener KeyListener { get; set; } = new Android.Text.Method.TextKeyListener();

        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];

        internal IInputFilter[] Filters { get; private set; } = new IInputFilter[0];

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetText(ICharSequence text, BufferType type) => SetText(text?.ToString());

        public void SetText(string text, BufferType type) => SetText(text);

        public int Length() => _text.Length;

        public void Append(string text) => SetText(_text + text);

        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>
        /// Only the list's default color is kept in this stub, whereas Android keeps the whole
        /// state list and picks a color for each view state.
        /// </summary>
        public void SetTextColor(ColorStateList colors) => TextColor = colors.DefaultColor;

        public void SetHintTextColor(Color color) => HintTextColor = color;

        public void SetFilters(IInputFilter[] filters) => Filters = filters ?? new IInputFilter[0];

        public void SetRawInputType(InputTypes type) => InputType = type;

        /// <summary>
        /// This and the next four setters do nothing in this stub, whereas Android changes the line
        /// count, the selection on focus or the cursor display.
        /// </summary>
        public void SetSingleLine(bool singleLine)
        {
        }

        public void SetMaxLines(int maxLines)
        {
        }

        public void SetLines(int lines)
        {
        }

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
        }

        public void SetCursorVisible(bool visible)
        {
        }

        public void SetCompoundDrawables(Drawable left, Drawable top, Drawable right, Drawable bottom)
        {
            CompoundDrawables = new[] { left, top, right, bottom };
        }

        public void SetSelection(int index) => SetSelection(index, index);

        public void SetSelection(int start, int stop)
        {
            if (start < 0 || stop > _text.Length)
            {
                // This stub throws the .NET IndexOutOfRangeException, whereas Android throws
                // Java's IndexOutOfBoundsException.
                throw new IndexOutOfRangeException($"setSelection({start}, {stop}) is out of bounds of {_text.Length}");
            }
            SelectionStart = start;
            SelectionEnd = stop;
        }

        /// <summary>The keyboard's action key (Done, Next...): raises EditorAction; true when handled.</summary>
        public bool OnEditorAction(ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        private void SetText(string value)
        {
            value ??= string.Empty;
            foreach (var filter in Filters)
            {
                var filtered = filter.FilterFormatted(new Java.Lang.String(value), 0, value.Length, new SpannedString(string.Empty), 0, 0);
                if (filtered != null)
                {
                    value = filtered.ToString();
                }
            }
            var old = _text;
            _text = value;
            SelectionStart = SelectionEnd = value.Length;
            TextChanged?.Invoke(this, new TextChangedEventArgs(value, 0, old.Length, value.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new SpannedString(value)));
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }

            public ImeAction ActionId { get; }

            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Background = new Drawable();
        }

        public Button(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Background = new Drawable();
        }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context) : base(context)
        {
        }

        public CheckedTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Checked { get; set; }
    }

    public abstract class CompoundButton : Button
    {
        private bool _checked;

        protected CompoundButton(Context context) : base(context)
        {
        }

        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>Checked state; a change raises CheckedChange.</summary>
        public virtual bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value)
                {
                    return;
                }
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this);
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle() => Checked = !Checked;

        /// <summary>A tap: toggles the button, then raises Click.</summary>
        public override bool PerformClick()
        {
            Toggle();
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }

        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Switch(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context)
        {
        }

        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>A radio button is only checked by a tap, never unchecked.</summary>
        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }
    }

    public class RadioGroup : LinearLayout
    {
        private bool _switching;

        public RadioGroup(Context context) : base(context)
        {
        }

        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public int CheckedRadioButtonId { get; private set; } = NoId;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public void Check(int id)
        {
            if (id == NoId)
            {
                ClearCheck();
                return;
            }
            if (FindViewById(id) is CompoundButton button)
            {
                button.Checked = true;
            }
        }

        public void ClearCheck()
        {
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton button)
                {
                    button.Checked = false;
                }
            }
            SetCheckedId(NoId);
        }

        internal void ChildChecked(CompoundButton button)
        {
            if (_switching)
            {
                return;
            }
            if (!button.Checked)
            {
                if (button.Id == CheckedRadioButtonId)
                {
                    SetCheckedId(NoId);
                }
                return;
            }
            _switching = true;
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i) is RadioButton other && other != button)
                {
                    other.Checked = false;
                }
            }
            _switching = false;
            SetCheckedId(button.Id);
        }

        private void SetCheckedId(int id)
        {
            if (CheckedRadioButtonId == id)
            {
                return;
            }
            CheckedRadioButtonId = id;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, id));
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(RadioGroup group, int checkedId)
            {
                Group = group;
                CheckedId = checkedId;
            }

            public RadioGroup Group { get; }

            public int CheckedId { get; }
        }
    }
}
