/*
 * An Android input filter that rejects a whole typed or pasted chunk if any of its characters
 * fails the domain's special-character pattern.
 */
using System;
using Android.Text;
using Android.Runtime;
using Java.Lang;
using DORVIREN.MINDAMobile.Core.Domain;

namespace DORVIREN.MINDAMobile.Android.Utils
{
    public class SpecialCharacterFilter : Java.Lang.Object, IInputFilter
    {
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            for (int i = start; i < end; i++)
            {
                char character = source.CharAt(i);
                if (!DomainHelper.SpecialCharacterRegex.IsMatch(character.ToString()))
                {
                    // Returning an empty string drops the entire new text, not only the failing
                    // character, while returning null below keeps the input unchanged.
                    return new Java.Lang.String(string.Empty);
                }
            }
            return null;
        }
    }
}
