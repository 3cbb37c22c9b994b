/*
 * Read-only DbTextBox showing an employee code, created with key "dtEmpCode".
 */
using Optimum.Library;

namespace Optimum.Org.EmpCode
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtEmpCode", true) { }
	}
}
