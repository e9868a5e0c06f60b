/*
 * Renders a 28-pixel square icon for a document: the image file is chosen by the document type's
 * enum name, and the alt text and tooltip use that type's display name.
 */
using Belbeno.Oik.Web.ClientX.Models.Documents;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.Documents;

[Authorize]
public class DocumentCatalogIcon : ComponentBase
{
    [Parameter, EditorRequired]
    public DocumentEntity Document { get; set; }
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Sequence numbers are fixed literals so Blazor's diffing can match these frames between
        // renders.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "bg-header-bg w-[28px] h-[28px]");
        __builder.OpenElement(2, "img");
        // The enum member name becomes the file name, so a type Foo loads
        // assets/images/catalog/Foo.png; renaming a member needs a matching image.
        __builder.AddAttribute(3, "src", $"assets/images/catalog/{Document.DocType.ToString()}.png");
        __builder.AddAttribute(4, "alt", $"{Document.DocType.ToDisplayName()}");
        __builder.AddAttribute(5, "title", $"{Document.DocType.ToDisplayName()}");
        __builder.AddAttribute(6, "width", "28");
        __builder.AddAttribute(7, "height", "28");
        __builder.CloseElement();
        __builder.CloseElement();

    }
}
