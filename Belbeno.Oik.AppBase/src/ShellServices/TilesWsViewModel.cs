/*
 * The view model for the tiles workspace view gets all its behaviour from its TilesWs base class.
 */
namespace AppBaseNs.ShellServices
{
    public class TilesWsViewModel : TilesWs
    {
        public TilesWsViewModel()
        {
        }
    }
}
