using _Microsoft.Android.Resource.Designer;

namespace Optimum.Library
{
	public class Resource : ResourceConstant
	{
	}
}
