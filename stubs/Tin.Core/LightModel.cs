// Stand-in for Tin.Core's LightModel: the light bindable model (widget settings, catalogue
// objects) with the same OnPropertyChanged and SetPropertyValue forms as ModelBase.
namespace Tin.Core
{
    public class LightModel : ModelBase
    {
    }
}
