// Code-behinds use these without a using of their own, as the razor side of a component has them.
global using Microsoft.AspNetCore.Authorization;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Web;
global using Localization = Belbeno.Oik.Web.ClientX.Resources.Localization;
