/*
 * Button that targets a singleton tab by its string id.
 */
namespace AppBaseNs.Interfaces
{
    public interface IOpenSingletonTabButton : IButton
    {
        string TargetSingletonId { get; set; }
    }
}
