namespace Belbeno.Oik.Modules.Map.Editors
{
    internal partial class LocationScreenView
    {
    }
}
