// Stand-in for Mono.Android's Android.Text: input types, text change events, editables and input filters.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextFlagCapCharacters = 0x1000, TextFlagCapWords = 0x2000, TextFlagCapSentences = 0x4000, TextFlagAutoCorrect = 0x8000,
        TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000,
        TextVariationUri = 0x10, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, TextVariationVisiblePassword = 0x90,
        NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000, NumberVariationPassword = 0x10,
        DatetimeVariationDate = 0x10, DatetimeVariationTime = 0x20
    }

    public interface IEditable : Java.Lang.ICharSequence, IEnumerable<char>
    {
        IEditable Append(string text);
        IEditable Insert(int where, string text);
        IEditable Delete(int start, int end);
        IEditable Replace(int start, int end, string text);
        void Clear();
    }

    /// <summary>The text of an editable view: edits go back to the view, which raises its change events.</summary>
    public partial class Editable : Java.Lang.Object, IEditable
    {
        readonly Func<string> get;
        readonly Action<string> set;
        public Editable(Func<string> get, Action<string> set) { this.get = get; this.set = set; }
        public int Length() => get().Length;
        public override string ToString() => get();
        public IEditable Append(string text) { set(get() + text); return this; }
        public IEditable Insert(int where, string text) { set(get().Insert(where, text)); return this; }
        public IEditable Delete(int start, int end) { set(get().Remove(start, end - start)); return this; }
        public IEditable Replace(int start, int end, string text) { set(get().Remove(start, end - start).Insert(start, text)); return this; }
        public void Clear() => set("");
        public IEnumerator<char> GetEnumerator() => get().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface ITextWatcher
    {
        void BeforeTextChanged(Java.Lang.ICharSequence s, int start, int count, int after);
        void OnTextChanged(Java.Lang.ICharSequence s, int start, int before, int count);
        void AfterTextChanged(IEditable s);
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

    public interface IInputFilter
    {
        /// <summary>The text to put in place of source[start..end) at dest[dstart..dend), or null to keep it.</summary>
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public partial class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }
        public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0) return new Java.Lang.String("");
            if (keep >= end - start) return null;
            return new Java.Lang.String(source.ToString().Substring(start, keep));
        }
    }

    public partial class SpannedString : Java.Lang.Object, ISpanned
    {
        readonly string text;
        public SpannedString(string text) { this.text = text ?? ""; }
        public int Length() => text.Length;
        public override string ToString() => text;
    }
}

namespace Android.Text.Style
{
    public abstract partial class CharacterStyle : Java.Lang.Object { }
}
