/*
 * dtTrackingNo text box; passes false where Reader passes true.
 */
using Optimum.Library;

namespace zentevan.Trd.TrackingNo
{
	class Editor : DbTextBox
	{
		public Editor(string label) : base(label, "dtTrackingNo", false) { }
	}
}
