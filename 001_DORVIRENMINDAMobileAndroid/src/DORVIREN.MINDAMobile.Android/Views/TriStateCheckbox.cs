using Android.Content;
using Android.Util;
using Android.Widget;

namespace DORVIREN.MINDAMobile.Android.Views
{
    /// <summary>
    /// A check box that can also show "some" (a select-all box when only some items are checked). A tap toggles it
    /// as a check box does; the screen then sets the state it wants.
    /// </summary>
    public class TriStateCheckbox : CheckBox
    {
        public enum State
        {
            Unchecked,
            Checked,
            Indeterminate
        }

        private State _state;

        public TriStateCheckbox(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public State CheckboxState
        {
            get => _state;
            set
            {
                _state = value;
                Checked = value == State.Checked;
            }
        }
    }
}
