/*
 * Shows every placard position as a toggle button in a three-column grid and highlights the one
 * equal to PlacardPosition. A click only reports the clicked position through OnPositionSelected.
 * The parent must store it and pass it back for the highlight to move.
 */
using Belbeno.Oik.Web.ClientX.Models.Placards;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Components;

[Authorize]
public class SchemePlacardsPositionSelector : ComponentBase
{
    [Parameter, EditorRequired] public TmPlacardPosition PlacardPosition { get; set; }
    [Parameter, EditorRequired] public EventCallback<TmPlacardPosition> OnPositionSelected { get; set; }
    /// <summary>
    /// Filled once and never changed afterwards. The order CreateCollection returns sets the
    /// layout, filled row by row: the fourth entry starts the second row.
    /// </summary>
    private readonly List<SchemePlacardPosition> _positionsPresentations = new();
    
    protected override void OnInitialized()
    {
        // OnInitialized runs once per instance, so parameter updates do not add the entries a
        // second time.
        _positionsPresentations.AddRange(SchemePlacardPosition.CreateCollection());
    }
    
    private async Task OnPositionSelect(TmPlacardPosition newPosition)
    {
        await OnPositionSelected.InvokeAsync(newPosition);
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.AddMarkupContent(0, "<style>\r\n  .font-initial {\r\n    font-family: initial;\r\n  }  \r\n</style>\r\n\r\n");
        __builder.OpenElement(1, "div");
        __builder.AddAttribute(2, "class", "grid grid-cols-3");
        
        // Each iteration reuses sequence numbers 3 to 9 and no @key is given, so Blazor matches
        // the buttons by their position in the list.
        foreach (var positionPresentation in _positionsPresentations)
        {
            __builder.OpenElement(3, "div");
            __builder.OpenComponent<ButtonToggle>(4);
            __builder.AddComponentParameter(5, "IsSelected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(
                positionPresentation.Position == PlacardPosition
            ));
            __builder.AddComponentParameter(6, "class", "font-initial w-full");
            // foreach gives each iteration its own variable, so each lambda reports its own
            // button's position and not the last one in the list.
            __builder.AddComponentParameter(7, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                OnPositionSelect(positionPresentation.Position)
            ));
            __builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(9,
                    positionPresentation.Name
                );
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }
}
