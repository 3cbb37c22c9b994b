using _Microsoft.Android.Resource.Designer;

namespace Optimum.Mbl
{
	public class Resource : ResourceConstant
	{
	}
}
