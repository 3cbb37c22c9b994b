/*
 * Option editor offering three fixed choices; Reader always creates it with readOnly set to true.
 */
using Optimum.Library;

namespace daltanix.Wrk.SrvArtStatus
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
