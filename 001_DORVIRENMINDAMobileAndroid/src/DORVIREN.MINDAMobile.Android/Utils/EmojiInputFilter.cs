using System.Globalization;
using Android.Text;
using Java.Lang;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    /// <summary>Refuses typed or pasted text that holds emoji (names are sent to MINDA, which does not take them).</summary>
    public class EmojiInputFilter : Java.Lang.Object, IInputFilter
    {
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            for (var i = start; i < end; i++)
            {
                var category = char.GetUnicodeCategory(source.CharAt(i));
                if (category == UnicodeCategory.Surrogate || category == UnicodeCategory.OtherSymbol)
                {
                    return new Java.Lang.String(string.Empty);
                }
            }

            return null;
        }
    }
}
