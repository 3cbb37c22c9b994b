/*
 * Base contract for a field editor fragment. It covers the value operations (store, restore,
 * clear, validate), descriptive flags, SQL and report representations, and three change
 * notifications. Entry listens to EnabledChanged to recolor its label and show or hide its
 * buttons.
 */
using System;
using System.Drawing;
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.Fragment.App;

namespace Optimum.Library
{
    internal abstract class EditorFragment : Fragment
    {
        #region events
        /// <summary>
        /// Public delegate fields rather than events, so outside code can also assign or invoke
        /// them; raisers null-check them first, as DateTimeBox does.
        /// </summary>
        public EventHandler EnabledChanged;
        public EventHandler ValueChanged;
        /// <summary>
        /// In DateTimeBox, ValueModified is raised only by user edits on focus loss, while
        /// ValueChanged is also raised by programmatic sets.
        /// </summary>
        public EventHandler ValueModified;
        #endregion

        #region methods
        public abstract void StoreValue();
        public abstract void RestoreValue();
        public abstract void ClearValue();
        public abstract void ValidateValue();
        #endregion

        #region properties
        public abstract string Label { get; }
        public abstract bool ReadOnly { get; }
        public abstract bool Compact { get; }
        public abstract bool Enabled { get; set; }
        public abstract bool Optional { get; set; }

        public abstract Color? BackColor { get; set; }

        public abstract bool HasValue { get; }

        public abstract string SqlValue { get; }

        public abstract string OptionalSqlValue { get; }

        public abstract string ReportParameterValue { get; }
        #endregion

        #region methods
        /// <summary>
        /// Checks in strict priority and the first match wins: explicit color, compact layout,
        /// disabled, read-only, optional. A required field then gets the default color once filled
        /// and the required color while empty. For example, an enabled, editable, non-optional
        /// editor without a value gets BoxBackgroundRequired.
        /// </summary>
        protected static Color GetDefaultBackColor(Color? backColor, bool compact, bool enabled, bool readOnly, bool optional, bool hasValue)
        {
            if (backColor.HasValue)
                return backColor.Value;
            else if (compact)
                return Colors.PageBackgroundCompact; // Kvůli Details
            else if (!enabled)
                return Colors.BoxBackgroundDefault;
            else if (readOnly)
                return Colors.BoxBackgroundReadOnly;
            else if (optional)
                return Colors.BoxBackgroundOptional;
            else if (hasValue)
                return Colors.BoxBackgroundDefault;
            else
                return Colors.BoxBackgroundRequired;
        }
        #endregion
    }
}
