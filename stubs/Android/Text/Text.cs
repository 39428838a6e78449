// Stand-in of the Android host: Android.Text (text change events, Html.FromHtml as plain text,
// input filters applied when an EditText's text is set).
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
    public interface ISpanned : ICharSequence
    {
    }

    public interface IEditable : ISpanned
    {
    }

    /// <summary>Text without styling (spans are not kept).</summary>
    public class SpannedString : Java.Lang.Object, IEditable
    {
        private readonly string _text;

        public SpannedString(string text)
        {
            _text = text ?? string.Empty;
        }

        public char CharAt(int index) => _text[index];

        public int Length() => _text.Length;

        public override string ToString() => _text;
    }

    public static class Html
    {
        /// <summary>The text of the HTML: line breaks kept, tags dropped, entities decoded.</summary>
        public static ISpanned FromHtml(string source)
        {
            // Only br tags become line breaks, and newlines already in the source are kept.
            // Android's Html.fromHtml also breaks lines at p and div tags and turns source
            // whitespace, newlines included, into single spaces.
            var text = Regex.Replace(source ?? string.Empty, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return new SpannedString(System.Net.WebUtility.HtmlDecode(text));
        }
    }

    [Flags]
    public enum InputTypes
    {
        ClassNumber = 2,
        TextFlagMultiLine = 0x20000
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start,
            End
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        {
            Text = text;
            Start = start;
            BeforeCount = beforeCount;
            AfterCount = afterCount;
        }

        public IEnumerable<char> Text { get; }

        public int Start { get; }

        public int BeforeCount { get; }

        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable)
        {
            Editable = editable;
        }

        public IEditable Editable { get; }
    }

    public interface IInputFilter
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        private readonly int _max;

        public InputFilterLengthFilter(int max)
        {
            _max = max;
        }

        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var keep = _max - (dest.Length() - (dend - dstart));
            if (keep >= end - start)
            {
                return null;
            }
            return new Java.Lang.String(keep <= 0 ? string.Empty : source.ToString().Substring(start, keep));
        }
    }

    public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
    {
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            var text = source.ToString().Substring(start, end - start);
            return text == text.ToUpperInvariant() ? null : new Java.Lang.String(text.ToUpperInvariant());
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public interface IKeyListener
    {
    }

    /// <summary>Links in the text would open on tap; the stand-in only records the choice.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class TextKeyListener : Java.Lang.Object, IKeyListener
    {
    }
}
