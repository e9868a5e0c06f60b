/*
 * Base classes for second-tree nodes: each node stores its tree, parent, data, expansion state and
 * a bindable child collection, and the generic subclass re-exposes Data as the concrete data type
 * by casting. Nodes get sequence numbers from a static counter, and GetNodePath joins them from
 * root to node into a path string.
 */
using System.Collections.Generic;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Cim.Data;
using Belbeno.Oik.Utils;
using Tin.Core;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    internal abstract class Node : ModelBase
    {
        private static int _cnt;

        public int Num { get; }
        public string NumString => this.Num.ToString();

        protected Node(T2Model tree, Node parentNode, NodeData data)
        {
            // The static counter is shared by every Node instance and never reset, so numbers keep
            // rising across tree reloads.
            this.Num = _cnt++;
            this.Tree = tree;
            this.ParentNode = parentNode;
            this.Data = data;
        }

        public Node ParentNode { get; }
        protected T2Model Tree { get; }
        public NodeData Data { get; }


        bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                {
                    return;
                }

                this.SetPropertyValue(ref _isExpanded, value, nameof(IsExpanded));
            }
        }

        public IObservableCollection<Node> Nodes { get; } = new BindableCollection<Node>();

        public string GetNodePath()
        {
            if (this.ParentNode is null)
            {
                return NumString;
            }

            List<string> list = new List<string> { NumString };

            // Walks up to the root, inserting each ancestor at the front; e.g. root 3, child 7,
            // grandchild 12 gives "3\7\12".
            for (var parent = this.ParentNode; parent != null; parent = parent.ParentNode)
            {
                list.Insert(0, parent.NumString);
            }

            return string.Join("\\", list);
        }
    }

    internal abstract class Node<TData> : Node
        where TData : NodeData
    {
        public new TData Data => (TData)base.Data;

        protected Node(T2Model tree, Node parentNode, TData data)
            : base(tree, parentNode, data)
        {
        }
    }
}
