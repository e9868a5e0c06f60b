/*
 * Tree node for an auxiliary equipment item; its constructor accepts only a conducting-equipment
 * parent, so the typed ParentNode cast always succeeds.
 */
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    internal class AuxiliaryEquipmentNode : Node<AuxiliaryEquipmentData>
    {
        public new ConductingEquipmentNode ParentNode => (ConductingEquipmentNode)base.ParentNode;

        public AuxiliaryEquipmentNode(T2Model tree, ConductingEquipmentNode parentNode, AuxiliaryEquipmentData data)
            : base(tree, parentNode, data)
        {
        }
    }
}
