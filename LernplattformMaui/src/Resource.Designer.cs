using _Microsoft.Android.Resource.Designer;

namespace Lernplattform.Maui;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{

}
