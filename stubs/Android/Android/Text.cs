// Stand-in for Mono.Android's Android.Text: input types, text change events and input filters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextFlagMultiLine = 0x20000, TextVariationPassword = 0x80,
        NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000
    }

    public interface IEditable : Java.Lang.ICharSequence, IEnumerable<char> { }

    /// <summary>The text of an edit box as its AfterTextChanged listeners see it.</summary>
    internal sealed class Editable : Java.Lang.Object, IEditable
    {
        readonly Func<string> text;
        public Editable(Func<string> text) { this.text = text; }
        public int Length() => text().Length;
        public override string ToString() => text();
        public IEnumerator<char> GetEnumerator() => text().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int beforeCount, int afterCount)
        { Text = text; Start = start; BeforeCount = beforeCount; AfterCount = afterCount; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public partial class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) { Editable = editable; }
        public IEditable Editable { get; }
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public partial class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text) { this.text = text ?? ""; }
        public int Length() => text.Length;
        public override string ToString() => text;
    }

    public interface IInputFilter
    {
        /// <summary>What to put in place of source[start..end) at dest[dstart..dend), or null to take it as it is.</summary>
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0) return new Java.Lang.String("");
            if (keep >= end - start) return null;
            // Unlike Android's LengthFilter, which steps back one char rather than split a
            // surrogate pair (giving empty text if that leaves nothing), this stub cuts at exactly
            // keep chars and drops any spans.
            return new Java.Lang.String(source.ToString().Substring(start, keep));
        }
    }
}

namespace Android.Text.Style
{
    public abstract partial class CharacterStyle : Java.Lang.Object { }
}
