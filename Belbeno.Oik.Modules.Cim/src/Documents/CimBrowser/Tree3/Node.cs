/*
 * Third-tree node types: each node wraps a CIM object and takes its name from it, and a typed
 * subclass exposes that object by its concrete type. Equipment nodes report the equipment's
 * voltage level, bay and top container, and hold terminal nodes as children.
 */
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3
{
	internal abstract class Node : NodeBase<T3Model, Node>
	{
		public CimObjectBase Data { get; }

		protected Node(
			T3Model tree,
			Node parentNode,
			CimObjectBase data
		)
			: base(tree, parentNode)
		{
			Data = data;
		}

		protected override string GetName()
		{
			return Data.Name;
		}
	}

	internal abstract class Node<TData> : Node
		where TData : CimObjectBase
	{
		/// <summary>
		/// The cast holds because the constructor accepts only TData.
		/// </summary>
		public new TData Data => (TData)base.Data;

		protected Node(
			T3Model tree,
			Node parentNode,
			TData data
		)
			: base(tree, parentNode, data)
		{

		}
	}

	internal abstract class ConductingEquipmentNodeBase : Node<ConductingEquipment>
	{
		public override VoltageLevel VoltageLevel => Data.VoltageLevel;

		public override Bay Bay => Data.Bay;

		public override EquipmentContainerBase TopContainer => Data.TopContainer;

		protected ConductingEquipmentNodeBase(
			T3Model tree,
			Node parentNode,
			ConductingEquipment data
		)
			: base(tree, parentNode, data)

		{

		}

		public void AddTerminalNode(TerminalNode node)
		{
			Nodes.Add(node);
		}
	}
}
