/*
 * IDisposable class whose constructor and Dispose both do nothing.
 */
namespace Optimum.Library
{

	public class WaitCursor : System.IDisposable
	{
		public WaitCursor()
		{
		}

		public void Dispose()
		{
		}
	}

}
