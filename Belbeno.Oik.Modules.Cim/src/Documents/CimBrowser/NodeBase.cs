/*
 * Base classes for the browser's tree nodes. Each node gets a process-wide sequential number when
 * constructed, plus a parent link and a bindable child list. Its path is the chain of numbers from
 * the top node down.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Data;
using Tin.Core;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
	internal abstract class NodeBase : ModelBase
	{
		/// <summary>
		/// Shared by every node of every tree, so numbers stay unique across trees and are not
		/// reused within the process.
		/// </summary>
		private static int _cnt;

		protected static int GetNextNum() => _cnt++;

		public virtual EquipmentContainerBase TopContainer => null;

		public virtual VoltageLevel VoltageLevel => null;

		public virtual Bay Bay => null;
	}

	internal abstract class NodeBase<TTree, TNode> : NodeBase
		where TTree : class
		where TNode : NodeBase<TTree, TNode>
	{
		public TNode ParentNode { get; }
		protected TTree Tree { get; }

		public virtual bool IsRoot => false;

		public IObservableCollection<TNode> Nodes { get; } = new BindableCollection<TNode>();

		/// <summary>
		/// Walks up to the top node, putting each ancestor's number in front. For example, node 12
		/// under node 7 under top node 3 gives 3\7\12, and a top node returns its own number alone.
		/// </summary>
		public string GetNodePath()
		{
			if (ParentNode == null)
			{
				return NumString;
			}

			var list = new List<string> { NumString };
			for (var pn = ParentNode; pn != null; pn = pn.ParentNode)
			{
				list.Insert(0, pn.NumString);
			}

			return string.Join("\\", list);
		}

		protected NodeBase(TTree tree, TNode parentNode)
		{
			Num = GetNextNum();
			Tree = tree;
			ParentNode = parentNode;
		}

		public int Num { get; }

		public string NumString => Num.ToString();

		protected abstract string GetName();

		public string Name => GetName();

		#region IsLoadOnDemandEnabled

		private bool _isLoadOnDemandEnabled;

		public bool IsLoadOnDemandEnabled
		{
			get => _isLoadOnDemandEnabled;
			set
			{
				if (_isLoadOnDemandEnabled == value)
				{
					return;
				}

				SetPropertyValue(ref _isLoadOnDemandEnabled, value);
				OnPropertyChanged(nameof(IsLoadOnDemandEnabled));
			}
		}

		#endregion IsLoadOnDemandEnabled
	}
}
