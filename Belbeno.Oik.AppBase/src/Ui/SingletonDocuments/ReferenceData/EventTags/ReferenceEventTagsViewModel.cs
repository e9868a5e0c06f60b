/*
 * Lists event tags in their stored order and lets the user add, rename and delete tags through the
 * owner's modal service. Each change is written through the data context and then published on the
 * message service, after which the list is rebuilt. Adding items to the collection or moving them
 * within it sets a flag, and the new order is saved when the section is deactivated. The owner
 * must be set through SetOwner before any command runs, because prompts and error toasts go
 * through it.
 */
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.TmServices;
using Caliburn.Micro;

namespace AppBaseNs.Ui.SingletonDocuments.ReferenceData.EventTags
{
    [Export(typeof(IReferenceEventTags))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class ReferenceEventTagsViewModel
        : Document
        , IReferenceEventTags
    {
        private readonly IInfrastructure _infr;
        private IReferenceDataDocument _owner;
        /// <summary>
        /// Set while ReloadTags fills the collection, so that its own Clear and AddRange calls are
        /// not counted as a user reorder.
        /// </summary>
        private bool _isReloading;
        private bool _isOrderChanged;

        public string Title
        {
            get { return "Теги событий"; }
        }

        public BindableCollection<TmEventTag> EventTags { get; } = new BindableCollection<TmEventTag>();

        [ImportingConstructor]
        public ReferenceEventTagsViewModel(IInfrastructure infr)
        {
            _infr = infr;
            DisplayName = "Теги событий";
            EventTags.CollectionChanged += EventTagsCollectionChanged;
        }

        public IReferenceSection SetOwner(IReferenceDataDocument owner)
        {
            _owner = owner;
            return this;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            ReloadTags();
        }

        protected override void OnDeactivate(bool close)
        {
            SaveIfOrderChanged();
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Also clears the pending-order flag, so an order change that has not yet been saved is
        /// not written on the next deactivation.
        /// </summary>
        private void ReloadTags()
        {
            _isReloading = true;
            EventTags.Clear();
            EventTags.AddRange(_infr.DataContext.EventTags.Values.OrderBy(tag => tag.OrderIx));
            _isReloading = false;
            _isOrderChanged = false;
        }

        public async void AddTag()
        {
            var name = string.Empty;
            // The prompt returns its text through the callback. A false result means the user
            // cancelled, and then nothing is created.
            if (!await _owner.GetRelevantModalService().TryPromptAsync(result => name = result, "Введите наименование тега событий", "Добавить тег"))
                return;

            var tag = new TmEventTag
            {
                Id = System.Guid.NewGuid(),
                Name = name
            };

            try
            {
                await _infr.DataContext.AddEventTag(tag);
                await _infr.MqService.PublishEventTagAdded(tag.Id, tag.Name);
                ReloadTags();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        public async void UpdateTag(TmEventTag tag)
        {
            var newName = string.Empty;
            if (!await _owner.GetRelevantModalService().TryPromptAsync(result => newName = result, "Введите новое наименование тега событий", "Изменить тег", tag.Name))
                return;

            // An unchanged name skips both the update and the publish.
            if (newName == tag.Name)
                return;

            try
            {
                // The old name is read before UpdateEventTagName runs, so the published event
                // carries the name from before the edit whatever that call does to the tag.
                var oldName = tag.Name;
                await _infr.DataContext.UpdateEventTagName(tag, newName);
                await _infr.MqService.PublishEventTagEdited(tag.Id, newName, oldName);
                ReloadTags();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        public async void DeleteTag(TmEventTag tag)
        {
            if (!await _owner.GetRelevantModalService().ConfirmAsync($"Подтвердите удаление тега \"{tag.Name}\"", "Удалить тег"))
                return;

            try
            {
                await _infr.DataContext.DeleteEventTag(tag);
                await _infr.MqService.PublishEventTagRemoved(tag.Id, tag.Name);
                ReloadTags();
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }

        private void EventTagsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isReloading)
                return;

            // Only Add and Move mark the order as changed, and Remove and Reset are ignored.
            // Outside a reload, an Add therefore also counts as a reorder.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Move:
                    _isOrderChanged = true;
                    break;
            }
        }

        private void SaveIfOrderChanged()
        {
            if (_isOrderChanged)
            {
                SaveOrderChanges();
                _isOrderChanged = false;
            }
        }

        /// <summary>
        /// Sends copies of the tags numbered from 1 in their current collection order. For example,
        /// tags [B, A, C] get OrderIx 1, 2 and 3 in that order.
        /// </summary>
        private void SaveOrderChanges()
        {
            var orderIx = 1;
            try
            {
                _infr.DataContext.ReorderEventTags(EventTags.Select(tag => new TmEventTag { Id = tag.Id, Name = tag.Name, OrderIx = orderIx++ }).ToList());
            }
            catch (System.Exception ex)
            {
                _owner.ShowToastError(ex.Message);
            }
        }
    }
}
