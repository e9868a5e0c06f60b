/*
 * View-model node for one conducting equipment at the top of the tree, holding auxiliary equipment
 * and telemetry status children. Status children are kept at most one per role in a lazily created
 * dictionary alongside Nodes. Every add or remove re-runs ProceedLinkMode with the owner's
 * effective link role, so the link command and link image flags keep matching the current
 * children.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Belbeno.Oik.Modules.Cim.Data;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    internal class ConductingEquipmentNode : Node<ConductingEquipmentData>
    {
        /// <summary>
        /// Created on the first added status node; while it is null, ProceedLinkMode treats every
        /// role as free.
        /// </summary>
        Dictionary<ConductingEquipmentTmStatusRole, TmStatusNode> _tmStatusNodesByRole;

        bool _isLinkCommandVisible;
        public bool IsLinkCommandVisible
        {
            get => _isLinkCommandVisible;
            set
            {
                // Returns early on an unchanged value so SetPropertyValue runs only on a real
                // change; the other flag setters do the same.
                if (_isLinkCommandVisible == value)
                {
                    return;
                }

                this.SetPropertyValue(ref _isLinkCommandVisible, value, nameof(IsLinkCommandVisible));
            }
        }

        bool _isLinkCommandEnabled;
        public bool IsLinkCommandEnabled
        {
            get => _isLinkCommandEnabled;
            set
            {
                if (_isLinkCommandEnabled == value)
                {
                    return;
                }

                this.SetPropertyValue(ref _isLinkCommandEnabled, value, nameof(IsLinkCommandEnabled));
            }
        }

        bool _isLinkImageVisible;
        public bool IsLinkImageVisible
        {
            get => _isLinkImageVisible;
            set
            {
                if (_isLinkImageVisible == value)
                {
                    return;
                }

                this.SetPropertyValue(ref _isLinkImageVisible, value, nameof(IsLinkImageVisible));
            }
        }

        public ICommand AddTmStatusCommand { get; }

        public ConductingEquipmentNode(T2Model tree, ConductingEquipmentData data)
            : base(tree, parentNode: null, data)
        {
            // Shares the tree's single add-status command instance rather than creating one per
            // node.
            this.AddTmStatusCommand = tree.ItemAddTmStatusCommand;
        }

        public void AddAuxiliaryEquipmentNode(AuxiliaryEquipmentNode node)
        {
            this.Nodes.Add(node);
        }

        public void AddTmStatusNode(TmStatusNode node, CimBrowserViewModel context)
        {
            _tmStatusNodesByRole ??= new Dictionary<ConductingEquipmentTmStatusRole, TmStatusNode>();

            // A role that already has a node is ignored, so the first node for a role wins and
            // later ones are never added to Nodes.
            if (_tmStatusNodesByRole.ContainsKey(node.Data.TmRole))
            {
                return;
            }

            _tmStatusNodesByRole.Add(node.Data.TmRole, node);
            this.Nodes.Add(node);
            this.ProceedLinkMode(context.EffectiveLinkRole);
        }


        public void RemoveTmStatusNode(TmStatusNode node, CimBrowserViewModel context)
        {
            if (_tmStatusNodesByRole == null)
            {
                return;
            }

            // Looks up by role, not by the passed instance, so the node stored for that role is
            // the one removed from Nodes.
            if (!_tmStatusNodesByRole.TryGetValue(node.Data.TmRole, out var existingNode))
            {
                return;
            }

            _tmStatusNodesByRole.Remove(node.Data.TmRole);
            this.Nodes.Remove(existingNode);
            this.ProceedLinkMode(context.EffectiveLinkRole);
        }

        public void ProceedLinkMode(ConductingEquipmentTmStatusRole linkRole)
        {
            if (linkRole == ConductingEquipmentTmStatusRole.Unknown)
            {
                this.IsLinkCommandVisible = false;
                this.IsLinkCommandEnabled = false;
                this.IsLinkImageVisible = false;
                return;
            }

            this.IsLinkCommandVisible = true;
            // Example: if a status node for linkRole already exists, the command is shown but
            // disabled and the link image is shown; with no such entry, or no dictionary yet, the
            // command is enabled and the image hidden.
            this.IsLinkCommandEnabled = _tmStatusNodesByRole == null || !_tmStatusNodesByRole.ContainsKey(linkRole);
            this.IsLinkImageVisible = !IsLinkCommandEnabled;
        }
    }
}
