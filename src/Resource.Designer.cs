namespace Sayim;

public partial class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
{
	public Resource()
	{
	}
}
