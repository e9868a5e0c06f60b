/*
 * Describes where a document opens. The private constructor and private init setters leave the
 * four factories as the only way to build it, and each sets only what its location needs: ThisTab
 * carries the holder, Overview the modal service, and NewTab and UniqueTab neither.
 */
using AppBaseNs.Interfaces;

namespace AppBaseNs.DataPresentation;

public class DocumentOpenOptions
{
    public DocumentOpenLocation Location { get; private init; }
    
    public IWorkspaceHolder? TabHolder { get; private init; }
    
    public IModalService? ModalService { get; private init; }
    
    private DocumentOpenOptions() { }

    public static DocumentOpenOptions NewTab() 
        => new() { Location = DocumentOpenLocation.NewTab };
    
    public static DocumentOpenOptions ThisTab(IWorkspaceHolder holder) => new()
    {
        Location = DocumentOpenLocation.ThisTab,
        TabHolder = holder
    };
    
    public static DocumentOpenOptions UniqueTab() 
        => new() { Location = DocumentOpenLocation.UniqueTab };
    
    public static DocumentOpenOptions Overview(IModalService modalService) => new()
    {
        Location = DocumentOpenLocation.Overview,
        ModalService = modalService
    };
}
