/*
 * Renders a document's name as a NavLink to the address that DocumentUtil.GetUri builds from the
 * document's type and id.
 */
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Belbeno.Oik.Web.ClientX.Util;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Documents;

[Authorize]
public class DocumentCatalogName : ComponentBase
{
    [Parameter, EditorRequired]
    public DocumentEntity Document { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(0);
        __builder.AddComponentParameter(1, "href", DocumentUtil.GetUri(Document.DocType, Document.Id));
        // The name goes into ChildContent, which NavLink renders inside its anchor; AddContent
        // with a string makes Blazor encode it as text, not markup.
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(3, Document.Name);
        }));
        __builder.CloseComponent();
    }
}
