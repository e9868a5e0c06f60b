/*
 * Inner screen that exposes IZScreenData for ZView to bind; Data is set by whoever creates it.
 */
using AppBaseNs.UiServices;
using Belbeno.Oik.Modules.Map.Model;


namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class ZScreen : InnerScreen
    {
        public IZScreenData Data { get; set; }


        public ZScreen()
        {
            OverrideViewType(typeof(ZView));
        }
    }
}
