/*
 * Builds the topology tree for the third pane around one conducting equipment. SetRootNode clears
 * everything, loads the equipment with its links and adds terminal nodes ordered by sequence
 * number. Under each terminal go the other equipment on the same connectivity node, plus the
 * terminal's auxiliary equipment. _idNodeDict maps resource ids to the first node registered for
 * them; it drives selection by id and turns repeated equipment into duplicate nodes. New equipment
 * nodes expand once, on demand, through LoadOnDemand.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Cim.Data;
using Caliburn.Micro;
using Tin.Core;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree3
{
	internal class T3Model : ModelBase
	{
		private readonly CimBrowserViewModel _owner;
		private readonly IInfrastructure _infr;

		public T3Model(CimBrowserViewModel owner, IInfrastructure infr)
		{
			_owner = owner;
			_infr = infr;

			// Jumps to the node a duplicate refers to; only the selection changes, and the node is
			// not scrolled into view.
			ItemGoToNodeCommand = RelayCommand.Create<ConductingEquipmentDublicateNode>(
				item =>
				{
					SelectedNode = item.DublicateOf;
				}
			);

			// Rebuilds around the clicked equipment through the owner, so the first and second
			// trees also move to its container and the equipment.
			ItemMakeAsRootCommand = RelayCommand.Create<ConductingEquipmentNode>(
				async item =>
				{
					await _owner.CimDataContext.EnsureConductingEquipmentWithLinks(item.Data.Resource.Id);
					await _owner.Show(item.Data, asTopologyRoot: true);
				}
			);
		}

		#region RootNode

		private RootNode _rootNode;

		/// <summary>
		/// Setting this replaces the contents of TopNodes with the new root, or empties it for
		/// null.
		/// </summary>
		public RootNode RootNode
		{
			get => _rootNode;
			set
			{
				if (value == _rootNode)
				{
					return;
				}

				_rootNode = value;

				NotifyOfPropertyChange(nameof(RootNode));

				TopNodes.Clear();

				if (value != null)
				{
					TopNodes.Add(value);
				}
			}
		}

		#endregion RootNode

		#region SelectedNode

		private Node _selectedNode;

		public Node SelectedNode
		{
			get => _selectedNode;
			set
			{
				if (value == _selectedNode)
				{
					return;
				}

				_selectedNode = value;
				NotifyOfPropertyChange(nameof(SelectedNode));
			}
		}

		internal Task OnSelectionChanged()
		{
			return Task.CompletedTask;
		}

		#endregion SelectedNode

		public IObservableCollection<RootNode> TopNodes { get; } = new BindableCollection<RootNode>();

		/// <summary>
		/// The first node registered for a resource id wins; terminals and auxiliary equipment
		/// share this map with equipment nodes.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Guid, Node> _idNodeDict = new();

		public ICommand ItemGoToNodeCommand { get; }
		public ICommand ItemMakeAsRootCommand { get; }

		public Task Initialize()
		{
			return Task.CompletedTask;
		}

		private void RegisterNode(Node node)
		{
			if (_idNodeDict.ContainsKey(node.Data.Resource.Id))
			{
				return;
			}

			_idNodeDict.Add(node.Data.Resource.Id, node);
		}

		public void Clear()
		{
			TopNodes.Clear();
			_idNodeDict.Clear();
		}

		/// <summary>
		/// Returns false for an id not in the tree and leaves the selection unchanged; otherwise it
		/// selects the node and scrolls the view to it.
		/// </summary>
		public bool TrySelectNode(Guid resourceId)
		{
			if (!_idNodeDict.TryGetValue(resourceId, out var node))
			{
				return false;
			}

			SelectedNode = node;
			BringIntoView(node);

			return true;
		}

		private void BringIntoView(Node node)
		{
			var nodePath = node.GetNodePath();
			_owner.Tree3_BringPathIntoView(nodePath);
		}

		/// <summary>
		/// Clearing comes first, so a cancelled request or an unknown id leaves the tree empty. The
		/// root is registered before its children are built, so links back to it become duplicate
		/// nodes.
		/// </summary>
		public async Task SetRootNode(TaskContext taskContext, Guid conductingEquipmentId)
		{
			Clear();

			var conductingEquipment = await _owner.CimDataContext.EnsureConductingEquipmentWithLinks(
				conductingEquipmentId
			);

			if (taskContext.IsCanceled)
			{
				return;
			}

			if (conductingEquipment == null)
			{
				return;
			}

			var rootNode = new RootNode(this, conductingEquipment);
			RegisterNode(rootNode);

			BuildNodes(rootNode);

			RootNode = rootNode;
		}

		/// <summary>
		/// Builds only one level of equipment. Each neighbouring equipment not yet in the map gets
		/// a new node marked for load on demand, and one already present as an equipment node
		/// becomes a duplicate reference. For example, with root A and equipment B on A's terminal,
		/// expanding B lists A again, but A is registered, so a duplicate appears there.
		/// </summary>
		private void BuildNodes(ConductingEquipmentNodeBase parentNode)
		{
			if (parentNode == null)
			{
				return;
			}

			var conductingEquipment = parentNode.Data;

			if (conductingEquipment.Terminals == null)
			{
				return;
			}

			foreach (var terminal in conductingEquipment.Terminals.OrderBy(it => it.SequenceNumber))
			{
				var terminalNode = new TerminalNode(this, parentNode, terminal);
				RegisterNode(terminalNode);
				parentNode.AddTerminalNode(terminalNode);

				// Collects every other terminal on this connectivity node, leaving out the current
				// one.
				var anotherTerminals = terminal.ConnectivityNode?.Terminals?.Where(it => !it.Equals(terminal)).ToArray();

				if (anotherTerminals != null)
				{
					foreach (var anotherTerminal in anotherTerminals)
					{
						var anotherConductingEquipment = anotherTerminal.ConductingEquipment;

						ConductingEquipmentNodeBase anotherConductingEquipmentNode = null;

						// An id registered as a non-equipment node gives null here, so a new node
						// is created, but RegisterNode keeps the existing map entry.
						if (_idNodeDict.TryGetValue(anotherConductingEquipment.Resource.Id, out var anotherNode))
						{
							anotherConductingEquipmentNode =
								anotherNode as ConductingEquipmentNodeBase;
						}

						if (anotherConductingEquipmentNode != null)
						{
							var cde =
								new ConductingEquipmentDublicateNode(
									this,
									terminalNode,
									anotherConductingEquipmentNode,
									anotherTerminal
								);

							terminalNode.Nodes.Add(cde);
						}
						else
						{
							var cen = new ConductingEquipmentNode(
								this,
								terminalNode,
								anotherConductingEquipment,
								anotherTerminal
							);

							RegisterNode(cen);
							terminalNode.Nodes.Add(cen);

							cen.IsLoadOnDemandEnabled = true;
						}
					}
				}

				BuildNodesForAuxiliaryEquipments(terminalNode);
			}
		}

		private void BuildNodesForAuxiliaryEquipments(TerminalNode terminalNode)
		{
			var terminal = terminalNode.Data;

			if (terminal.AuxiliaryEquipments == null)
			{
				return;
			}

			foreach (var auxiliaryEquipment in terminal.AuxiliaryEquipments)
			{
				var node = new AuxiliaryEquipmentNode(this, terminalNode, auxiliaryEquipment);
				RegisterNode(node);
				terminalNode.AddAuxiliaryEquipmentNode(node);
			}
		}

		/// <summary>
		/// Runs once per node: the flag is cleared in finally, even when the node is not a
		/// ConductingEquipmentNode or loading throws. Links are requested before BuildNodes reads
		/// the node's terminals.
		/// </summary>
		public async Task LoadOnDemand(Node node)
		{
			if (!node.IsLoadOnDemandEnabled)
			{
				return;
			}

			try
			{
				if (node is not ConductingEquipmentNode ceNode)
				{
					return;
				}

				var conductingEquipment = ceNode.Data;

				var conductingEquipmentWithLinks =
					await _owner.CimDataContext.EnsureConductingEquipmentWithLinks(
						ceNode.Data.Resource.Id
					);

				BuildNodes(ceNode);
			}
			finally
			{
				node.IsLoadOnDemandEnabled = false;
			}
		}
	}
}
