/*
 * Wraps a NavItem in an AuthorizeView, so the link renders only for users that AuthorizeView
 * authorizes for the given roles. No NotAuthorized content is supplied, so other users see
 * nothing.
 */
using Belbeno.Oik.Webadmin.Interfaces;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using System.Collections.Generic;
using System.Linq;

namespace Belbeno.Oik.Webadmin.Components
{
	public class AuthorizedNavItem : ComponentBase
	{
		[Parameter]
		[EditorRequired]
		public string Href { get; set; } = string.Empty;

		[Parameter]
		[EditorRequired]
		public string Title { get; set; } = string.Empty;

		[Parameter]
		[EditorRequired]
		public IBelbenoSvgIcon Icon { get; set; }

		[Parameter]
		public IEnumerable<string> Roles { get; set; } = Enumerable.Empty<string>();

		/// <summary>
		/// AuthorizeView takes roles as one comma-separated string; for example, Roles
		/// {"Admin","Auditor"} becomes "Admin, Auditor".
		/// </summary>
		private string RolesString => string.Join(", ", Roles);

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<AuthorizeView>(0);
			builder.AddAttribute(1, "Roles", RolesString);
			builder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)((context) => (builder2) =>
			{
				// Sequence numbers restart at 0 here because the child fragment has its own frame
				// scope.
				builder2.OpenComponent<NavItem>(0);
				builder2.AddAttribute(1, "Href", Href);
				builder2.AddAttribute(2, "Title", Title);
				builder2.AddAttribute(3, "Icon", Icon);
				builder2.CloseComponent();
			}));
			builder.CloseComponent();
		}
	}
}
