/*
 * Node types of the third tree, which alternates equipment and terminal levels: a root or ordinary
 * equipment node holds terminal nodes, and each terminal node holds connected equipment, duplicate
 * references or auxiliary equipment. Typed ParentNode properties cast the base parent to the type
 * each constructor requires. Command properties reuse the tree's shared command instances.
 */
using System.Windows.Input;
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3
{
    internal class RootNode : ConductingEquipmentNodeBase
    {
        /// <summary>
        /// Only the root overrides IsRoot to true; it is built with no parent.
        /// </summary>
        public override bool IsRoot => true;

        public RootNode(T3Model tree, ConductingEquipment data)
            : base(tree, parentNode: null, data)
        {
        }
    }

    internal class ConductingEquipmentNode : ConductingEquipmentNodeBase
    {
        public new TerminalNode ParentNode => (TerminalNode)base.ParentNode;
        public Terminal InTerminal { get; }
        public ICommand MakeAsRootCommand { get; }

        public ConductingEquipmentNode(T3Model tree, TerminalNode parentNode, ConductingEquipment data, Terminal inTerminal)
            : base(tree, parentNode, data)
        {
            this.InTerminal = inTerminal;
            this.MakeAsRootCommand = tree.ItemMakeAsRootCommand;
        }
    }

    /// <summary>
    /// Refers to another equipment node, DublicateOf, reusing its Data and forwarding container,
    /// voltage level and bay to it, while GoToNodeCommand comes from the tree.
    /// </summary>
    internal class ConductingEquipmentDublicateNode : Node<ConductingEquipment>
    {
        public new TerminalNode ParentNode => (TerminalNode)base.ParentNode;
        public Terminal InTerminal { get; }
        public ConductingEquipmentNodeBase DublicateOf { get; }

        public override EquipmentContainerBase TopContainer => DublicateOf?.TopContainer;
        public override VoltageLevel VoltageLevel => DublicateOf?.VoltageLevel;
        public override Bay Bay => DublicateOf?.Bay;

        public ICommand GoToNodeCommand { get; }

        public ConductingEquipmentDublicateNode(T3Model tree, TerminalNode parentNode, ConductingEquipmentNodeBase dublicateOf, Terminal inTerminal)
            : base(tree, parentNode, dublicateOf.Data)
        {
            this.DublicateOf = dublicateOf;
            this.InTerminal = inTerminal;
            this.GoToNodeCommand = tree.ItemGoToNodeCommand;
        }
    }

    internal class TerminalNode : Node<Terminal>
    {
        /// <summary>
        /// The constructor takes a ConductingEquipmentNodeBase parent, so this cast holds for both
        /// root and ordinary equipment parents.
        /// </summary>
        public new ConductingEquipmentNodeBase ParentNode => (ConductingEquipmentNodeBase)base.ParentNode;

        public TerminalNode(T3Model tree, ConductingEquipmentNodeBase parentNode, Terminal data)
            : base(tree, parentNode, data)
        {
        }

        public void AddAuxiliaryEquipmentNode(AuxiliaryEquipmentNode node)
        {
            this.Nodes.Add(node);
        }
    }

    internal class AuxiliaryEquipmentNode : Node<AuxiliaryEquipment>
    {
        public new TerminalNode ParentNode => (TerminalNode)base.ParentNode;

        public AuxiliaryEquipmentNode(T3Model tree, TerminalNode parentNode, AuxiliaryEquipment data)
            : base(tree, parentNode, data)
        {
        }
    }
}
