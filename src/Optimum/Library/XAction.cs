/*
 * Describes one command for an action bar or menu: its text, icon, handler and placement. It
 * raises events so a host can redraw when the text or the icon changes. Text must stay non-empty,
 * ShowInActionBar is fixed at construction, and only subclasses can replace Action.
 */
namespace Optimum.Library
{
    using System;

    internal class XAction
    {
        int _iconId;
        string _text;

        public event EventHandler IconChanged;
        public event EventHandler TextChanged;

        public XAction(string text, int iconId, Action action)
            : this(text, iconId, action, false)
        {
        }

        /// <summary>
        /// Text must be non-empty and action non-null. Without showInActionBar, it defaults to
        /// false. ifNotAlwaysShow is accepted from callers that state it; showInActionBar alone
        /// places the item.
        /// </summary>
        public XAction(string text, int iconId, Action action, bool showInActionBar = false, bool ifNotAlwaysShow = false)
        {
            if (!text.HasValue())
                throw new ArgumentNullException("text");
            if (action == null)
                throw new ArgumentNullException("action");

            _text = text;
            _iconId = iconId;
            Action = action;
            ShowInActionBar = showInActionBar;
        }

        public string Text
        {
            get
            {
                return _text;
            }
            // Rejects empty text, then raises TextChanged on every assignment, even when the text
            // is the same.
            set
            {
                if (!value.HasValue())
                    throw new ArgumentNullException("Text");

                _text = value;
                TextChanged?.Invoke(this, new EventArgs());
            }
        }

        public int IconId
        {
            get
            {
                return _iconId;
            }
            set
            {
                // Raises IconChanged on each assignment without checking the id.
                _iconId = value;
                IconChanged?.Invoke(this, new EventArgs());
            }
        }

        public Action Action { get; protected set; }

        public bool ShowInActionBar { get; private set; }

        /// <summary>
        /// Not set by the constructors; the host fills it in.
        /// </summary>
        public int ItemId { get; set; }
    }
}
