/*
 * Keeps the list of event filter templates for the archive filter document, loading them from the
 * database when Activate finds the list invalid. Commands apply, overwrite, remove or reorder
 * templates. Remove and overwrite ask for confirmation, write to the database and publish a
 * message. Reordering changes only the in-memory order and sets a flag, and Flush, also run when
 * managed resources are released, writes new order indexes for the unlocked templates. Locked
 * templates are sorted first and cannot be moved, removed or overwritten.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.UiServices;
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Events.Documents.EventsArchive
{
    public class TemplateListViewModel : InnerScreenLight
    {
        private readonly BindableCollection<Template> _templates = new BindableCollection<Template>();
        private readonly IInfrastructure _infr;

        private EventsArchiveFilterDocumentViewModel _owner;
        /// <summary>
        /// Starts true so the first Activate loads the list; Invalidate sets it again to force a
        /// reload.
        /// </summary>
        private bool _invalid = true;
        private bool _hasChangesOfOrder;

        public TemplateListViewModel(EventsArchiveFilterDocumentViewModel owner, IInfrastructure infr) : base(infr)
        {
            _infr = infr;
            _owner = owner;

            // Add and Move mark the order as changed, but Remove does not, so a deletion alone
            // triggers no renumbering on Flush. PopulateItems clears the flag again after its
            // reload.
            _templates.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add: case NotifyCollectionChangedAction.Move:
                        _hasChangesOfOrder = true;
                        break;
                }
            };

            TemplateApplyCommand = new RelayCommand(delegate(object p)
                {
                    // A null parameter is ignored; the can-execute predicate always returns true.
                    var template = (Template) p;
                    if (template == null)
                    {
                        return;
                    }
                    _owner.ApplyTemplate(template);
                },
                delegate { return true; }
            );

            TemplateRemoveCommand = new RelayCommand(delegate(object p)
                {
                    var template = (Template) p;
                    // Repeats the can-execute lock check so a direct call cannot delete a locked
                    // template.
                    if (template.IsLocked)
                    {
                        return;
                    }
                    if (!Infr.WindowModalService.Confirm(new ConfirmDialogOptions
                    {
                        Title = "Удаление шаблона",
                        Content = "Подтвердите удаление шаблона \"" + template.Name + "\"",
                        OkButtonContent = "Удалить шаблон"
                    }))
                    {
                        return;
                    }
                    // The item leaves the list only after the database call returns, so an
                    // exception there keeps it visible.
                    Infr.DbService.RemoveNamedItem(template.Id);
                    // The publish is not awaited, so the list update runs without waiting for it.
                    PublishTemplateRemoved(template);
                    _templates.Remove(template);
                },
                delegate(object p) { return p != null && !((Template) p).IsLocked; }
            );

            TemplateUpdateCommand = new RelayCommand(delegate(object p)
                {
                    var template = (Template) p;
                    if (template.IsLocked)
                    {
                        return;
                    }
                    if (!Infr.WindowModalService.Confirm(new ConfirmDialogOptions
                    {
                        Title = "Перезапись шаблона",
                        Content = "Подтвердите перезапись шаблона \"" + template.Name +
                                  "\". Восстановить старые значения будет невозможно",
                        OkButtonContent = "Перезаписать шаблон"
                    }))
                    {
                        return;
                    }
                    // The owner stores its current filter into this template. Flush must run
                    // before PopulateItems, which clears the order flag and would otherwise drop
                    // an unsaved reorder. The reload then shows the stored data.
                    _owner.UpdateTemplate(template.Id);
                    PublishTemplateEdited(template);
                    Flush();
                    PopulateItems();
                },
                delegate(object p) { return p != null && !((Template) p).IsLocked; }
            );

            TemplateUpCommand = new RelayCommand(delegate(object p)
                {
                    var template = (Template) p;
                    if (template.IsLocked)
                    {
                        return;
                    }
                    // CanMoveUp has checked that the item at index - 1 exists and is unlocked.
                    var index = _templates.IndexOf(template);
                    _templates.Move(index, index - 1);
                    _hasChangesOfOrder = true;
                },
                delegate(object p) { return p != null && ((Template) p).CanMoveUp(); }
            );

            TemplateDownCommand = new RelayCommand(delegate(object p)
                {
                    var template = (Template) p;
                    if (template.IsLocked)
                    {
                        return;
                    }
                    // CanMoveDown has checked that the item at index + 1 exists and is unlocked.
                    var index = _templates.IndexOf(template);
                    _templates.Move(index, index + 1);
                    _hasChangesOfOrder = true;
                },
                delegate(object p) { return p != null && ((Template) p).CanMoveDown(); }
            );
        }

        public BindableCollection<Template> Templates => _templates;

        public ICommand TemplateApplyCommand { get; }
        public ICommand TemplateRemoveCommand { get; }
        public ICommand TemplateUpdateCommand { get; }
        public ICommand TemplateUpCommand { get; }
        public ICommand TemplateDownCommand { get; }

        public void Initialize()
        {
            // do nothing - tab is not closable always
        }

        public void Activate()
        {
            // Reloads only when invalid; otherwise the current list and any unsaved order are
            // kept.
            if (!_invalid)
            {
                return;
            }
            PopulateItems();
        }

        public void Invalidate()
        {
            _invalid = true;
        }

        public void Flush()
        {
            if (!_hasChangesOfOrder)
            {
                return;
            }
            SaveChangesOfOrder();
            _hasChangesOfOrder = false;
        }

        private void PopulateItems()
        {
            // Cleared first, so the list counts as valid even if the read below throws.
            _invalid = false;

            var readTemplates = Infr.DbService.ReadEventsFilterTemplates(4);
            var items = new List<Template>();
            readTemplates?.ForEach(dto => items.Add(new Template(this, dto)));
            // Locked templates come first through the reversed comparison, then OrderIx ascending.
            // For example, unlocked 520, locked 10 and unlocked 510 sort to locked 10, unlocked
            // 510, unlocked 520.
            items.Sort(delegate(Template it1, Template it2)
                {
                    var result = it2.IsLocked.CompareTo(it1.IsLocked);
                    if (result == 0)
                    {
                        result = it1.OrderIx.CompareTo(it2.OrderIx);
                    }
                    return result;
                }
            );
            _templates.IsNotifying = false;
            try
            {
                // Important! DataGrid doesn't work normally with INotifyCollectionChanged.Reset()
                // AddRange(...) just adds Reset(). For change each item separately you need
                // to disable the IsNotifying property. Performance optimization.
                _templates.Clear();
                _templates.AddRange(items);
            }
            finally
            {
                _templates.IsNotifying = true;
                // A reload is not a user reorder, so the order flag is reset after the Refresh
                // notification.
                _templates.Refresh();
                _hasChangesOfOrder = false;
            }
        }

        /// <summary>
        /// Returns void, so the caller goes on without waiting for the publish to finish.
        /// </summary>
        private async void PublishTemplateEdited(Template template)
        {
            await _infr.MqService.PublishEventsArchiveTemplateEdited(template.Id, template.Name);
        }

        private async void PublishTemplateRemoved(Template template)
        {
            await _infr.MqService.PublishEventsArchiveTemplateRemoved(template.Id, template.Name);
        }

        private void SaveChangesOfOrder()
        {
            _hasChangesOfOrder = false;
            // Unlocked templates are numbered 510, 520, 530 and so on in list order, each written
            // to the database at once. Locked templates keep their OrderIx.
            var orderIx = 500;
            _templates.Where(it => !it.IsLocked).ForEach(delegate(Template it)
                {
                    orderIx += 10;
                    it.OrderIx = orderIx;
                    Infr.DbService.UpdateNamedItem(it.Id, it.Name, it.OrderIx);
                }
            );
        }

        protected override void ReleaseManagedResources()
        {
            // A pending reorder is written before the base class releases its resources.
            Flush();
            base.ReleaseManagedResources();
        }
    }
}
