/*
 * Marks an object that exposes a widgets screen.
 */
namespace AppBaseNs.Interfaces
{
    public interface IHaveWidgetsScreen
    {
        IWidgetsScreen WidgetsScreen { get; }
    }
}
