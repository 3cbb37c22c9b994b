/*
 * dtTrackingNo text box; passes true where Editor passes false.
 */
using Optimum.Library;

namespace zentevan.Trd.TrackingNo
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtTrackingNo", true) { }
	}
}
