/*
 * Model behind the second tree: it lists the conducting equipment of one container with their
 * auxiliary equipment and linked telemetry statuses, and keeps an id-to-node map for selection
 * lookup. LoadDirectEquipments rebuilds the tree from three queries on one connection, and
 * TopNodes receives the finished top nodes only at the end. Selection changes are forwarded to the
 * owner's third tree, and the two item commands add or remove a status link both in the tree and
 * in the cim_equipment_tm table. ProceedLinkMode pushes the owner's link role into every top node
 * and its status children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Dapper;
using Belbeno.Oik.Modules.Cim.Data;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using Tin.Core;
using Tin.Core.Commands;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;

namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser.Tree2
{
    internal class T2Model : ModelBase
    {
        private readonly CimBrowserViewModel _owner;
        private readonly IInfrastructure _infr;
        private readonly IOikDataApi _api;

        private Node _selectedNode;
        public Node SelectedNode
        {
            get => _selectedNode;
            set
            {
                // Skips unchanged values so no change notification is raised; OnSelectionChanged
                // is not triggered by this setter.
                if (value == _selectedNode)
                {
                    return;
                }

                _selectedNode = value;
                NotifyOfPropertyChange(nameof(SelectedNode));
            }
        }

        internal async Task OnSelectionChanged()
        {
            // Passes the selected equipment's id and the id of its conducting equipment; for a
            // status node both are the parent's id. A null or other selection clears the third
            // tree.
            switch (_selectedNode)
            {
                case ConductingEquipmentNode conductingEquipmentNode:
                    await _owner.Tree3_Show(conductingEquipmentNode.Data.Id, conductingEquipmentNode.Data.Id);
                    break;
                case AuxiliaryEquipmentNode auxiliaryEquipmentNode:
                    await _owner.Tree3_Show(auxiliaryEquipmentNode.Data.Id, auxiliaryEquipmentNode.ParentNode.Data.Id);
                    break;
                case TmStatusNode tmStatusNode:
                    await _owner.Tree3_Show(tmStatusNode.ParentNode.Data.Id, tmStatusNode.ParentNode.Data.Id);
                    break;
                default:
                    _owner.T3Model.Clear();
                    break;
            }
        }

        public ICommand ItemAddTmStatusCommand { get; }
        public ICommand ItemRemoveTmStatusCommand { get; }
        public IObservableCollection<ConductingEquipmentNode> TopNodes { get; } = new BindableCollection<ConductingEquipmentNode>();

        /// <summary>
        /// Maps ids to conducting and auxiliary equipment nodes only; status nodes are never
        /// registered, so TrySelectNode cannot find them.
        /// </summary>
        private readonly Dictionary<Guid, Node> _idNodeDict = new();

        public T2Model(CimBrowserViewModel owner, IInfrastructure infr, IOikDataApi api)
        {
            this._owner = owner;
            this._infr = infr;
            this._api = api;

            // Needs both a known link role and a current status from the owner; otherwise the
            // command does nothing and writes nothing.
            this.ItemAddTmStatusCommand = RelayCommand.Create<ConductingEquipmentNode>(async conductingEquipmentNode =>
                {
                    var linkRole = _owner.CurrentLinkRole;

                    if (linkRole == ConductingEquipmentTmStatusRole.Unknown)
                    {
                        return;
                    }

                    var tmStatus = _owner.CurrentTmStatus;

                    if (tmStatus == null)
                    {
                        return;
                    }

                    var data = new TmStatusData(conductingEquipment: conductingEquipmentNode.Data, tmRole: linkRole, tmStatus: tmStatus);
                    var node = new TmStatusNode(tree: this, parentNode: conductingEquipmentNode, data: data, context: _owner);

                    // The tree is changed and the node expanded before the insert is awaited, so
                    // the new link shows without waiting for the database.
                    conductingEquipmentNode.AddTmStatusNode(node, context: _owner);
                    conductingEquipmentNode.IsExpanded = true;

                    var dto = new EquipmentTmStatusDto
                    {
                        EquipmentId = conductingEquipmentNode.Data.Id,
                        TmRole = (int)linkRole,
                        Tma = (int)tmStatus.TmAddr.ToInteger()
                    };

                    using (var connection = _infr.CreateOikSqlConnection())
                    {
                        await connection.OpenAsync();
                        await connection.DbConnection.ExecuteAsync("INSERT INTO cim_equipment_tm(equipment_id, tm_role, tma) VALUES(@EquipmentId, @TmRole, @Tma)", dto);
                    }
                }
                );

            this.ItemRemoveTmStatusCommand = RelayCommand.Create<TmStatusNode>(async tmStatusNode =>
                {
                    // The parent removes its child by role, and the delete matches the same
                    // equipment id and role, keeping tree and table in step.
                    tmStatusNode.ParentNode.RemoveTmStatusNode(tmStatusNode, context: _owner);

                    var dto = new EquipmentTmStatusDto
                    {
                        EquipmentId = tmStatusNode.ParentNode.Data.Id,
                        TmRole = (int)tmStatusNode.Data.TmRole,
                    };

                    using (var connection = _infr.CreateOikSqlConnection())
                    {
                        await connection.OpenAsync();
                        await connection.DbConnection.ExecuteAsync("DELETE FROM cim_equipment_tm WHERE equipment_id=@EquipmentId AND tm_role=@TmRole", dto);
                    }
                }
            );
        }

        public Task Initialize() => Task.CompletedTask;

        /// <summary>
        /// The first node registered for an id is kept; later ones with the same id are ignored.
        /// </summary>
        private void RegisterNode(Node node)
        {
            if (_idNodeDict.ContainsKey(node.Data.Id))
            {
                return;
            }

            _idNodeDict.Add(node.Data.Id, node);
        }

        public void Clear()
        {
            this.TopNodes.Clear();
            this._idNodeDict.Clear();
        }

        public async Task LoadDirectEquipments(TaskContext taskContext, EquipmentContainerBase container)
        {
            // Clearing first means a null container, or a canceled load, leaves TopNodes empty.
            this.Clear();

            if (container == null)
            {
                return;
            }

            // Top nodes collect in a local list and reach TopNodes only after all queries finish,
            // so the bound tree never shows a half-built set.
            List<ConductingEquipmentNode> topNodes = new List<ConductingEquipmentNode>();

            using (var connection = _infr.CreateOikSqlConnection())
            {
                await connection.OpenAsync();

                string conductingEquipmentSql = "select * from cim_equipment where container_id=@Id "
                                  + $"and category={(int)CimClassCategoryId.ConductingEquipment}";
                // container.Resource supplies the @Id parameter for all three queries.
                IEnumerable<EquipmentBaseDto> items = await connection.DbConnection.QueryAsync<EquipmentBaseDto>(sql: conductingEquipmentSql, param: container.Resource).ConfigureAwait(InitialModule.DataConfigureAwait);

                // Cancellation is checked after each query; returning here skips every later step,
                // including filling TopNodes and applying link mode.
                if (taskContext.IsCanceled)
                {
                    return;
                }

                foreach (var equipmentDto in items)
                {
                    // Equipment whose class is unknown to the owner's CIM data context is left
                    // out, and so are its auxiliary equipment and statuses, since they find no
                    // parent in the map.
                    if (_owner.CimDataContext.FindCimClass(equipmentDto.ClassId) is {} classInfo)
                    {
                        var data = new ConductingEquipmentData(dto: equipmentDto) { ClassInfo = classInfo };
                        var node = new ConductingEquipmentNode(tree: this, data: data);
                        topNodes.Add(node);
                    }
                }

                // Registration must happen before the later loops, which find parents only through
                // the id map.
                foreach (var topNode in topNodes)
                {
                    this.RegisterNode(topNode);
                }

                // Rows pair each conducting equipment id and terminal sequence number with the
                // auxiliary equipment columns, reached through the equipment's terminal array and
                // each terminal's auxiliary equipment array.
                string auxiliaryEquipmentSql = "select distinct t1.id as ConductingEquipmentId, "
                                  + "t2.sequence_number as TerminalSequenceNumber, t3.* "
                                  + "from cim_equipment t1 "
                                  + "join cim_terminal t2 on t2.id = ANY(t1.terminals) "
                                  + "join cim_equipment t3 on t3.id = ANY(t2.aux_equipments) "
                                  + "where t1.container_id = @Id "
                                  + $"and t1.category={(int)CimClassCategoryId.ConductingEquipment}";
                IEnumerable<AuxiliaryEquipmentDto> auxiliaryEquipments = await connection.DbConnection.QueryAsync<AuxiliaryEquipmentDto>(sql: auxiliaryEquipmentSql, param: container.Resource).ConfigureAwait(InitialModule.DataConfigureAwait);

                if (taskContext.IsCanceled)
                {
                    return;
                }

                foreach (var auxiliaryEquipment in auxiliaryEquipments)
                {
                    if (_owner.CimDataContext.FindCimClass(auxiliaryEquipment.ClassId) is {} classInfo)
                    {
                        // ConductingEquipmentId comes from the query alias, not from the auxiliary
                        // row, and ties the child to its top node.
                        if (_idNodeDict.TryGetValue(auxiliaryEquipment.ConductingEquipmentId, out var parent))
                        {
                            if (parent is ConductingEquipmentNode conductingEquipmentNode)
                            {
                                var data = new AuxiliaryEquipmentData(dto: auxiliaryEquipment) { ClassInfo = classInfo, ConductingEquipment = conductingEquipmentNode.Data };
                                var node = new AuxiliaryEquipmentNode(tree: this, parentNode: conductingEquipmentNode, data: data);
                                conductingEquipmentNode.AddAuxiliaryEquipmentNode(node);
                                this.RegisterNode(node);
                            }
                        }
                    }
                }

                string tmStatusesSql = "select t2.* from cim_equipment t1 inner join cim_equipment_tm t2 on t2.equipment_id = t1.id where t1.container_id = @Id "
                                             + $"and t1.category={(int)CimClassCategoryId.ConductingEquipment}";
                IEnumerable<EquipmentTmStatusDto> equipmentTmStatuses = await connection.DbConnection.QueryAsync<EquipmentTmStatusDto>(sql: tmStatusesSql, param: container.Resource).ConfigureAwait(InitialModule.DataConfigureAwait);

                if (taskContext.IsCanceled)
                {
                    return;
                }

                // Status objects are gathered so their properties can be filled by one batched API
                // call instead of one per status.
                var updatingTags = new List<TmStatus>();

                foreach (var equipmentTmStatusDto in equipmentTmStatuses)
                {
                    if (this._idNodeDict.TryGetValue(equipmentTmStatusDto.EquipmentId, out var parent))
                    {
                        if (parent is ConductingEquipmentNode conductingEquipmentNode)
                        {
                            var data = new TmStatusData(dto: equipmentTmStatusDto, conductingEquipment: conductingEquipmentNode.Data);
                            updatingTags.Add(data.TmStatus);
                            var node = new TmStatusNode(tree: this, parentNode: conductingEquipmentNode, data: data, context: this._owner);
                            // AddTmStatusNode also drops a second row with the same role for one
                            // equipment.
                            conductingEquipmentNode.AddTmStatusNode(node, context: this._owner);
                        }
                    }
                }

                if (updatingTags.Count > 0)
                {
                    await this._api.UpdateTagsPropertiesAndClassData(updatingTags, PreferApi.Auto);
                }
            }

            this.TopNodes.AddRange(topNodes);

            // Asks the owner to re-apply link mode now that the new nodes exist.
            _owner.ProceedLinkMode(true);
        }

        /// <summary>
        /// Returns false for ids not in the map, such as status nodes or items from another
        /// container; otherwise selects the node and asks the owner to scroll to it by its path.
        /// </summary>
        public bool TrySelectNode(Guid resourceId)
        {
            if (!this._idNodeDict.TryGetValue(resourceId, out var node))
            {
                return false;
            }

            this.SelectedNode = node;
            this.BringIntoView(node);

            return true;
        }

        private void BringIntoView(Node node)
        {
            string path = node.GetNodePath();
            _owner.Tree2_BringPathIntoView(path);
        }

        /// <summary>
        /// Status children get a visible remove command only while a known link role is active.
        /// </summary>
        internal void ProceedLinkMode(ConductingEquipmentTmStatusRole linkRole)
        {
            foreach (var conductingEquipmentNode in this.TopNodes)
            {
                conductingEquipmentNode.ProceedLinkMode(linkRole);

                foreach (var tmStatusNode in conductingEquipmentNode.Nodes.OfType<TmStatusNode>())
                {
                    tmStatusNode.IsRemoveCommandVisible = linkRole != ConductingEquipmentTmStatusRole.Unknown;
                }
            }
        }
    }
}
