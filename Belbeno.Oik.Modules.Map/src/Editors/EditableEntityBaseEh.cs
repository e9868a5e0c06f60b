/*
 * Common editing model for map entities that have a title, extra content, a linked document and
 * tooltip tags. Configure loads state silently: either defaults through PrepareNewData, or values
 * copied from SourceEntity by the WriteEditableDataVirtual override chain, where each level calls
 * its base first. CreateResult reverses this: a subclass creates an empty entity, the
 * ProceedResultBegin overrides copy fields base-first, and ProceedResultEnd finishes it. The add
 * and edit tag commands open an address popup and apply the result only when the user confirms.
 */
using System;
using System.Windows.Input;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Map.Editors
{
    abstract class EditableEntityBaseEh : EditableEntityBase
    {
        #region Поля

        private string _title;
        private string _extraContent;

        #endregion

        #region Свойства

        public MapEntity SourceEntity { get; }

        public DocCallDescriptor ShowDocDescriptor { get; } = new DocCallDescriptor();

        public BindableCollection<EditableTag> TooltipTags { get; } = [];

        public ICommand AddTagCommand { get; private set; }
        public ICommand RemoveTagCommand { get; private set; }
        public ICommand EditTagCommand { get; private set; }

        public string Title
        {
            get { return _title; }
            set { this.SetPropertyValue(ref _title, value); }
        }

        public string ExtraContent
        {
            get { return _extraContent; }
            set { this.SetPropertyValue(ref _extraContent, value); }
        }

        #endregion

        #region Конструкторы

        protected EditableEntityBaseEh(IMapDesignerInternal hostServices, MapEntity sourceEntity)
            : base(hostServices)
        {
            ArgumentNullException.ThrowIfNull(sourceEntity);
            SourceEntity = sourceEntity;
            // A new tag starts with no slot and takes the address chosen in the popup. A cancelled
            // popup adds nothing.
            AddTagCommand = new RelayCommand(async (p) =>
            {
                var popup = new EditableTma(TmaType.AnaRealValue)
                {
                    Parent = this,
                    DialogPlace = DialogPlace.PopupMouseAbsolute
                };

                if (!await popup.EditAsync())
                {
                    return;
                }

                var tag = CreateEditableTag(null);
                tag.TmAddr = popup.GetData();
                TooltipTags.Add(tag);
            });

            RemoveTagCommand = RelayCommand.Create<EditableTag>(editableTag =>
            {
                TooltipTags.Remove(editableTag);
            });


            // Preloads the tag's current address so the popup edits it, and on cancel the tag
            // keeps its old value.
            EditTagCommand = RelayCommand.Create<EditableTag>(async editableTag =>
            {
                var popup = new EditableTma(TmaType.AnaRealValue)
                {
                    Parent = this,
                    DialogPlace = DialogPlace.PopupMouseAbsolute
                };

                popup.UnsafeSetData(editableTag.TmAddr);

                if (!await popup.EditAsync())
                {
                    return;
                }

                editableTag.TmAddr = popup.GetData();
            });
        }

        #endregion

        #region Методы

        /// <summary>
        /// Notifications are off while loading so filling fields raises no change events, and the
        /// finally block turns them back on even if loading throws. The new-data path returns
        /// early, so source values are not loaded over the defaults.
        /// </summary>
        public override void Configure(CreationContext creationContext)
        {
            IsNotifying = false;

            try
            {
                PreConfigure();

                if (creationContext.PrepareNewData)
                {
                    PrepareNewData(creationContext);
                    return;
                }

                if (SourceEntity != null)
                {
                    WriteEditableDataVirtual(SourceEntity);
                }
            }
            finally
            {
                IsNotifying = true;
            }
        }

        protected virtual void PreConfigure()
        {
        }

        protected virtual void PrepareNewData(CreationContext creationContext)
        {
        }

        protected virtual void WriteEditableDataVirtual(MapEntity sample)
        {
            WriteEditableDataSpecific(sample);
        }

        /// <summary>
        /// The main tag, if any, goes first in TooltipTags, followed by tooltip slots of General
        /// purpose only. Slots with any other purpose are dropped from the list.
        /// </summary>
        private void WriteEditableDataSpecific(MapEntity sample)
        {
            Title = sample.Title;
            ExtraContent = sample.ExtraContent;
            ShowDocDescriptor.FactoryId = sample.ShowDocDescriptor?.FactoryId;
            ShowDocDescriptor.DocId = sample.ShowDocDescriptor?.DocId;
            TooltipTags.Clear();

            if (sample.MainTagSlot != null)
                TooltipTags.Add(CreateEditableTag(sample.MainTagSlot));

            if (sample.TooltipTagSlots != null)
            {
                foreach (var ttSlot in sample.TooltipTagSlots)
                {
                    if (ttSlot.TagPurpose == TagPurpose.General)
                        TooltipTags.Add(CreateEditableTag(ttSlot));
                }
            }
        }

        /// <summary>
        /// Every tag gets the shared remove and edit commands, so its own buttons act on this list.
        /// </summary>
        private EditableTag CreateEditableTag(TagSlot tagSlot)
        {
            var tag = new EditableTag(HostServices, tagSlot) { RemoveCommand = RemoveTagCommand, EditCommand = EditTagCommand };
            tag.Configure();
            return tag;
        }

        /// <summary>
        /// Order matters: all fields are filled before ProceedResultEnd completes the entity.
        /// </summary>
        public override MapEntity CreateResult()
        {
            var result = CreateResultCore();
            ProceedResultBegin(result);
            ProceedResultEnd(result);
            return result;
        }

        /// <summary>
        /// Carries over the source's id and existence flag. The document link is kept only when
        /// FactoryId is set and is cleared otherwise. The first tag that yields a slot becomes
        /// MainView and the rest become General, matching the load order. For example, tags A (no
        /// slot), B and C give B as main and C as general.
        /// </summary>
        protected virtual void ProceedResultBegin(MapEntity entity)
        {
            entity.SetId(SourceEntity.Id).SetExistsValue(SourceEntity.IsExists);
            entity.Title = Title;
            entity.ExtraContent = ExtraContent;

            if (!VarKey.IsNull(ShowDocDescriptor.FactoryId))
            {
                var showDocDescriptor = entity.EnsureShowDocDescriptor();
                showDocDescriptor.FactoryId = ShowDocDescriptor.FactoryId;
                showDocDescriptor.DocId = ShowDocDescriptor.DocId;
            }

            else
            {
                entity.ShowDocDescriptor = null;
            }

            var isMainView = TagPurpose.MainView;

            foreach (var editableTag in TooltipTags)
            {
                var tagSlot = editableTag.CreateResult(isMainView);

                if (tagSlot != null)
                {
                    entity.AddTagSlot(tagSlot);
                    isMainView = TagPurpose.General;
                }
            }
        }

        protected virtual void ProceedResultEnd(MapEntity entity)
        {
            entity.CompletePhase1AfterEdit();
        }

        abstract protected MapEntity CreateResultCore();

        #endregion
    }
}
