/*
 * Maps a nullable bool onto a two-option picker, storing true as option index 0 and false as 1, in
 * an editable and a read-only form.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Bool
{
    #region Editors
    internal class Editor : Library.OptionEditor, IDisplayFormattable
    {
        public Editor(string label, bool readOnly = false) : base(label, readOnly, Options) { }

        /// <summary>
        /// Any stored index other than 0 reads back as false: setting false stores 1, and 1 is not
        /// 0, so it reads false; an empty selection reads null.
        /// </summary>
        public bool? Value
        {
            get
            {
                if (base.HasValue)
                {
                    return base.Value == 0;
                }
                else return null;
            }

            set
            {
                if (value.HasValue) base.Value = (value.Value ? 0 : 1);
                else base.Value = null;
            }
        }

        public override string SqlValue
        {
            get
            {
                // The SQL text comes from the nullable bool, not from the stored option index.
                return Value.ToSql();
            }
        }

        public string DisplayFormat
        {
            get { return R.fBoolean; }
        }

        /// <summary>
        /// Order matters: position 0 is the label for true and position 1 the label for false.
        /// </summary>
        public static string[] Options = { R.option0, R.option1 };
    }

    internal class Reader : Library.OptionReader
    {
        public Reader(string label) : base(label, Options) { }

        /// <summary>
        /// Same mapping as the editor's Value, applied over the read-only option base.
        /// </summary>
        public bool? Value
        {
            get
            {
                var value = base.Value;
                if (value.HasValue)
                {
                    return base.Value == 0;
                }
                else return null;
            }

            set
            {
                if (value.HasValue) base.Value = (value.Value ? 0 : 1);
                else base.Value = null;
            }
        }

        public static string[] Options = { R.option0, R.option1 };
    }
    #endregion
}
