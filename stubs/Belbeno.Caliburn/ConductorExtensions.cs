// Stand-in for the synchronous IConductor.CloseItem of the maker's Caliburn build (in
// Belbeno.Caliburn), handed on to Caliburn.Micro.Core's CloseItemAsync.
namespace Caliburn.Micro
{
    public static class ConductorCloseExtensions
    {
        public static void CloseItem(this IConductor conductor, object item)
        {
            _ = conductor.CloseItemAsync(item);
        }
    }
}
