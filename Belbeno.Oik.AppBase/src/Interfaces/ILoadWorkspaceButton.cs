/*
 * Button that targets a workspace holder and the Guid of the workspace to load.
 */
namespace AppBaseNs.Interfaces
{
    public interface ILoadWorkspaceButton : IButton 
    {
        IWorkspaceHolder TargetWorkspaceHolder { get; set; }

        System.Guid TargetWorkspaceId { get; set; }
    }
}
