/*
 * Inner screen that exposes an editable atom collection and an add command for AtomsView; both are
 * set by whoever creates the screen.
 */
using System.Windows.Input;
using AppBaseNs.UiServices;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Map.Editors.SubScreens
{
    internal class AtomsScreen : InnerScreen
    {
        public BindableCollection<EditableAtom> Atoms { get; set; }
        public ICommand AddCommand { get; set; }


        public AtomsScreen()
        {
            OverrideViewType(typeof(AtomsView));
        }
    }
}
