using _Microsoft.Android.Resource.Designer;

namespace Optimum
{
	public class Resource : ResourceConstant
	{
	}
}
