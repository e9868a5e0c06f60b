/*
 * Names the four sides of the shell where a pane can be placed.
 */
namespace AppBaseNs.ShellServices
{
    public enum PaneLocation
    {
        Left,
        Right,
        Top,
        Bottom
    }
}
