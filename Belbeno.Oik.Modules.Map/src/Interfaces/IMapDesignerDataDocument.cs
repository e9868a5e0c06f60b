/*
 * Data document of the map designer: it gets its owning designer through SetOwner, has a settable
 * add-entity command, and refreshes its list on request.
 */
using System.Windows.Input;
using AppBaseNs.Interfaces;
using AppBaseNs.Resources;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.DataServices;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Editors;

namespace Belbeno.Oik.Modules.Map.Interfaces;

internal interface IMapDesignerDataDocument: IDocument
{
     void SetOwner(IMapDesignerInternal owner);
     ICommand AddEntityCommand { get; set; }
     void RefreshList();
}
