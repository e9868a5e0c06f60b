using System.Windows.Input;
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    /// <summary>
    /// A status signal linked to a conducting equipment under one role; its remove button shows
    /// only while a link role is chosen.
    /// </summary>
    internal class TmStatusNode : Node<TmStatusData>
    {
        public new ConductingEquipmentNode ParentNode => (ConductingEquipmentNode)base.ParentNode;

        bool _isRemoveCommandVisible;
        public bool IsRemoveCommandVisible
        {
            get => _isRemoveCommandVisible;
            set
            {
                if (_isRemoveCommandVisible == value)
                {
                    return;
                }

                this.SetPropertyValue(ref _isRemoveCommandVisible, value, nameof(IsRemoveCommandVisible));
            }
        }

        public ICommand RemoveTmStatusCommand { get; }

        public TmStatusNode(T2Model tree, ConductingEquipmentNode parentNode, TmStatusData data, CimBrowserViewModel context)
            : base(tree, parentNode, data)
        {
            this.RemoveTmStatusCommand = tree.ItemRemoveTmStatusCommand;
            this.IsRemoveCommandVisible = context.EffectiveLinkRole != ConductingEquipmentTmStatusRole.Unknown;
        }
    }
}
