/*
 * Button that targets a popup item by its string id.
 */
namespace AppBaseNs.Interfaces
{
    public interface IOpenPopupItemButton : IButton 
    {
        string TargetPopupItemId { get; set; }
    }
}
