/*
 * Replaces an EditText's content by clearing it and then appending the new text. Null or empty
 * input leaves the field empty.
 */
using Android.Widget;

namespace DORVIREN.MINDASuite.Core.Android.Utilities
{
    public static class EditTextExtensions
    {
        public static void SetText(this EditText editText, string text)
        {
            editText.Text = "";
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            editText.Append(text);
        }
    }
}
