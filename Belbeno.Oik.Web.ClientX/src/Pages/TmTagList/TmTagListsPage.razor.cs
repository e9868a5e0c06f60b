/*
 * Routed page listing the tag lists, binding an optional guid route segment to SelectedListId. On
 * initialization it sets the page title and icon, then fetches the lists once.
 */
using Belbeno.Oik.Web.ClientX.Components;
using Belbeno.Oik.Web.ClientX.Models;
using Belbeno.Oik.Web.ClientX.Models.Tm;
using Belbeno.Oik.Web.ClientX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

namespace Belbeno.Oik.Web.ClientX.Pages.TmTagList;

[Authorize]
[Route( "/tm-tag-list/{selectedListId:guid?}" )]
public partial class TmTagListsPage : OikPage
{
    [Parameter]
    public Guid? SelectedListId { get; set; }

    [Inject]
    private Interfaces.IOikHttpApi Api { get; set; }

    private List<Models.Tm.TmTagList>? _lists;

    protected override async Task OnInitializedAsync( )
    {
        SetTitleAndIcon( Resources.Localization.L.Nav_TmTagLists, PageIcon.TmTagList );

        try
        {
            // On failure _lists stays null and only an error toast is shown.
            _lists = await Api.GetTmTagLists( );
        }
        catch( Exception )
        {
            ShowToastError( Resources.Localization.L.Query_Error );
        }
    }
}
