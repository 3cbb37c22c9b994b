/*
 * Text box for the dtPstCode type that takes only a label.
 */
using Optimum.Library;

namespace Optimum.Org.PstCode
{
	class Reader: DbTextBox
	{
		public Reader(string label)
			: base(label, "dtPstCode")
		{
		}
	}
}
