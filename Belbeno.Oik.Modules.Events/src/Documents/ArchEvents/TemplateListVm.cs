/*
 * Lists saved event-filter templates for an ArchEventsFilterVm owner and loads them from DbService
 * lazily: Invalidate marks the list stale, and Activate reloads it only then. Each Template row
 * takes its commands from this view model, but locked rows get only Apply. Reordering sets a dirty
 * flag, and Flush writes the new order back. Flush runs before an overwrite and on release. Locked
 * templates sort first and cannot be moved, removed or overwritten.
 */
namespace Belbeno.Oik.Modules.Events.Documents.ArchEvents {
    using System;
    using System.Collections.Specialized;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Tin.Core.Commands;
    using Caliburn.Micro;
    using AutoMapper;
    using Belbeno.Oik.Utils;
    using AppBaseNs.DataServices;
    using AppBaseNs.DataPresentation;
    using AppBaseNs.Interfaces;
    using AppBaseNs.UiServices;
    using Belbeno.Oik.Tm.Interfaces;
    using System.Linq;

    //---

    [ViewType(typeof(TemplateListView))]
    public class TemplateListVm: InnerScreenLight {

        //--- Overrides

        protected override void ReleaseManagedResources() {
            // Pending order changes are written before release; otherwise the reordering would be
            // lost.
            Flush();
            base.ReleaseManagedResources();
        }

        //--- Public

        public TemplateListVm(ArchEventsFilterVm owner, IInfrastructure infr): base(infr) {
            _owner = owner;
            OverrideViewType(typeof(TemplateListView));
            // Only Add and Move mark the order dirty; Remove and Reset leave the flag as it is.
            this._templates.CollectionChanged += (s, e) => {
                switch (e.Action) {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                        _hasChangesOfOrder = true;
                        break;
                }
            };
            // Apply has no lock check, so locked templates can be applied too; a null parameter is
            // ignored.
            this.TemplateApplyCommand = new RelayCommand(
                (p) => {
                    var template = (Template) p;
                    if (template == null) return;
                    this._owner.ApplyTemplate(template);
                },
                (p) => true
            );
            this.TemplateRemoveCommand = new RelayCommand(
                (p) => {
                    var template = (Template) p;
                    if (template.IsLocked) return;
                    var ret = this.Infr.WindowModalService.Confirm(
                        new ConfirmDialogOptions { 
                            Title = "Удаление шаблона",
                            Content = $"Подтвердите удаление шаблона \"{template.Name}\"",
                            OkButtonContent = "Удалить шаблон" }
                        );
                    if (!ret) return;
                    // The database item is deleted first, then the in-memory entry. That Remove
                    // does not set the dirty flag.
                    this.Infr.DbService.RemoveNamedItem(template.Id);
                    this._templates.Remove(template);
                },
                (p) => p != null && !((Template) p).IsLocked
            );
            this.TemplateUpdateCommand = new RelayCommand(
                (p) => {
                    var template = (Template) p;
                    if (template.IsLocked) return;
                    var ret = this.Infr.WindowModalService.Confirm(
                        new ConfirmDialogOptions { 
                            Title = "Перезапись шаблона",
                            Content = $"Подтвердите перезапись шаблона \"{template.Name}\". Восстановить старые значения будет невозможно",
                            OkButtonContent = "Перезаписать шаблон" }
                        );
                    if (!ret) return;
                    // Flush must come before the reload. PopulateItems rereads the order from the
                    // database and clears the flag, so unsaved moves would be discarded.
                    Flush();
                    this._owner.UpdateTemplate(template.Id);
                    PopulateItems();
                },
                (p) => p != null && !((Template) p).IsLocked
            );
            this.TemplateUpCommand = new RelayCommand(
                (p) => {
                    var template = (Template) p;
                    if (template.IsLocked) return;
                    var curIx = _templates.IndexOf(template);
                    // CanMoveUp keeps curIx at 1 or more with an unlocked neighbour, so the move
                    // stays among unlocked templates. The Move event also sets the flag.
                    _templates.Move(curIx, curIx - 1);
                    _hasChangesOfOrder = true;
                },
                (p) => p != null && ((Template) p).CanMoveUp()
            );
            this.TemplateDownCommand = new RelayCommand(
                (p) => {
                    var template = (Template) p;
                    if (template.IsLocked) return;
                    var curIx = _templates.IndexOf(template);
                    // CanMoveDown keeps curIx below the last index, so curIx + 1 is valid.
                    _templates.Move(curIx, curIx + 1);
                    _hasChangesOfOrder = true;
                },
                (p) => p != null && ((Template) p).CanMoveDown()
            );
        }

        public BindableCollection<Template> Templates => _templates;
        public ICommand TemplateApplyCommand { get; }
        public ICommand TemplateRemoveCommand { get; }
        public ICommand TemplateUpdateCommand { get; }
        public ICommand TemplateUpCommand { get; }
        public ICommand TemplateDownCommand { get; }

        public void Initialize() {
        }

        public void Activate() {
            // _invalid starts true, so the first activation always loads.
            if (!_invalid) return;
            PopulateItems();
        }

        public void Invalidate() {
            _invalid = true;
        }

        public void Flush() {
            if (!_hasChangesOfOrder) return;
            SaveChangesOfOrder();
            _hasChangesOfOrder = false;
        }

        //--- Private

        private void PopulateItems() {
            _invalid = false;
            var dtos = Infr.DbService.ReadEventsFilterTemplates((short) DbTypesEnum.EventsFilter);
            var items = new List<Template>();
            // A null result leaves the list empty.
            if (dtos == null) {
            } else {
                dtos.ForEach(
                    (dto) => items.Add(new Template(this, dto))
                );
            }
            // Locked templates come first: it2.IsLocked.CompareTo(it1.IsLocked) is negative when
            // only it1 is locked. Ties are ordered by ascending OrderIx. For locked A (OrderIx
            // 900) and unlocked B (510), A still comes before B.
            items.Sort(
                (it1, it2) => {
                    var retv = it2.IsLocked.CompareTo(it1.IsLocked);
                    if (retv == 0) {
                        retv = it1.OrderIx.CompareTo(it2.OrderIx);
                    }
                    return retv;
                }
            );
            // Notifications are off during Clear and AddRange so the UI gets one Refresh instead
            // of per-item events; finally restores them even if loading throws.
            this._templates.IsNotifying = false;
            try {
                this._templates.Clear();
                this._templates.AddRange(items);
            }
            finally {
                this._templates.IsNotifying = true;
                this._templates.Refresh();
                // The freshly loaded order matches the database, so nothing is pending.
                this._hasChangesOfOrder = false;
            }
        }

        private void SaveChangesOfOrder() {
            _hasChangesOfOrder = false;
            // Unlocked templates are renumbered from 510 in steps of 10. With three unlocked
            // templates they get 510, 520 and 530. Locked templates keep their OrderIx and are not
            // written. Each unlocked template costs one UpdateNamedItem call.
            var orderIx = 500;
            _templates
                .Where(it => !it.IsLocked)
                .ForEach(it => {
                    orderIx += 10;
                    it.OrderIx = orderIx;
                    Infr.DbService.UpdateNamedItem(it.Id, it.Name, it.OrderIx);
                });
        }

        private readonly BindableCollection<Template> _templates = new BindableCollection<Template>();
        private ArchEventsFilterVm _owner;
        private bool _invalid = true;
        private bool _hasChangesOfOrder;
    }

    /// <summary>
    /// One template row. AutoMapper copies the DTO fields onto the instance, and the owner's
    /// commands are attached.
    /// </summary>
    public class Template: DbNamedItem {

        //--- Public

        public Template(TemplateListVm owner, DbNamedItemDto dto) {
            _owner = owner;
            owner.Infr.Mapper.Map<DbNamedItemDto, DbNamedItem>(dto, this);
            this.ApplyCommand = _owner.TemplateApplyCommand;
            // Locked templates leave Remove, Update, Up and Down null, so those actions have no
            // command.
            if (!this.IsLocked) {
                this.RemoveCommand = _owner.TemplateRemoveCommand;
                this.UpdateCommand = _owner.TemplateUpdateCommand;
                this.UpCommand = _owner.TemplateUpCommand;
                this.DownCommand = _owner.TemplateDownCommand;
            }
        }

        public ICommand ApplyCommand { get; }
        public ICommand RemoveCommand { get; }
        public ICommand UpdateCommand { get; }
        public ICommand UpCommand { get; }
        public ICommand DownCommand { get; }

        public bool CanMoveUp() {
            // The first item cannot move up, and neither can an item below a locked one. In [L,
            // U1, U2], U1 gets false because L is locked, while U2 gets true.
            if (this.IsLocked) return false;
            var ix = _owner.Templates.IndexOf(this);
            if (ix < 1) return false;
            return _owner.Templates[ix - 1].IsLocked == this.IsLocked;
        }

        public bool CanMoveDown() {
            if (this.IsLocked) return false;
            var ix = _owner.Templates.IndexOf(this);
            // The last item cannot move down. Otherwise the next item must share this item's
            // unlocked state.
            if (ix == _owner.Templates.Count - 1) return false;
            return _owner.Templates[ix + 1].IsLocked == this.IsLocked;
        }

        public TmEventFilter ToFilter() {
            // The filter is rebuilt from the stored Json1 and XmlContent fields.
            return DbService.DtoToEventFilter(this.Json1, this.XmlContent);
        }

        //--- Private

        private readonly TemplateListVm _owner;
    }

}
