/*
 * Option editor with a fixed list of three choices; the Reader subclass always passes readOnly as
 * true.
 */
using Optimum.Library;

namespace daltanix.Trd.Status
{
    class Editor : OptionEditor
    {
        public Editor(string label, bool readOnly) : base(label, readOnly, Options) { }
        static new public string[] Options = new string[]
        {
            "Mokama", "Nemokama", "Nežinoma"
        };
    }

    class Reader : Editor
    {
        public Reader(string label) : base(label, true) { }
    }
}
