/*
 * Labelled read-only control for city identities; all behaviour comes from IdReaderNoDetails.
 */
using Optimum.Library;

namespace Optimum.Org.CityId
{
	/// <summary>
	/// NOT an editor.
	/// Non-editable control containing identities from table Cities.
	/// 
	/// The control has a label.
	/// </summary>
	internal class Reader : IdReaderNoDetails
	{
		public Reader(string label) : base(label) { }
	}
}
