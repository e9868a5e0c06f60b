/*
 * Dialog view model for a tree of checkable nodes. Each added node is attached under RootNode and
 * also appended to the bindable TopNodes list. RootNode is not itself in TopNodes, and SelectAll
 * and UnselectAll act only by setting RootNode's IsChecked.
 */
using AppBaseNs.Interfaces;
using System.ComponentModel.Composition;
using AppBaseNs.DataPresentation;

namespace AppBaseNs.Ui.Dialogs;

[Export(typeof (CheckNodeTreeViewModel))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class CheckNodeTreeViewModel : DialogBase
{
	public override DialogOptions GetDialogOptions() => new (DialogHeaderType.NormalHeader, false)
	{
		CloseWhenEnter = true, 
	};

	public Caliburn.Micro.BindableCollection<CheckNode> TopNodes { get; } = [];

	public CheckNode RootNode { get; } = new CheckNode(null);

	public CheckNodeTreeViewModel()
	{ }

	public CheckNode? AddTopNode(CheckNode node)
	{
		// A null node is ignored and null is returned, leaving both RootNode and TopNodes
		// unchanged.
		if (node == null) return null;
		RootNode.AddSubNode(node);
		TopNodes.Add(node);
		return node;
	}

	public void AddTopNodes(IEnumerable<CheckNode> nodes)
	{
		// A null sequence is ignored. Otherwise the same sequence is handed to RootNode and to
		// TopNodes in turn.
		if (nodes == null) return;
		RootNode.AddSubNodes(nodes);
		TopNodes.AddRange(nodes);
	}

	public void SelectAll()
	{
		RootNode.IsChecked = true;
	}

	public void UnselectAll()
	{
		RootNode.IsChecked = false;
	}
}
