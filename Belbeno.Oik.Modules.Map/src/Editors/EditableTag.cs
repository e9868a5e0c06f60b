/*
 * Edit model for one tooltip tag: a caption plus a telemetry address, with the TmTag resolved for
 * that address. Configure copies a source TagSlot in with notifications off. The TmAddr setter
 * keeps TmTag in step with each new address and asks the host services for its data. CreateResult
 * builds a new TagSlot from the edited values, and the TmTag kept here is reused as long as its
 * own address still equals the edited one.
 */
using System;
using System.Windows;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Modules.Map.Documents.Common;
using Belbeno.Oik.Modules.Map.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Serilog;
using Tin.Core;

namespace Belbeno.Oik.Modules.Map.Editors
{
    internal class EditableTag : ModelBase
    {
        private TmaStruct _tmaStru;
        private readonly IMapDesignerInternal _hostServices;

        public TagSlot SourceTag { get; }

        public ICommand RemoveCommand { get; set; }
        public ICommand EditCommand { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Заголовок")]
        public string Caption { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Телепараметр")]
        public TmaStruct TmAddr
        {
            get => _tmaStru;
            set
            {
                // Assigning an equal address does nothing, so no tag is rebuilt and no change is
                // raised.
                if (_tmaStru.Equals(value)) return;

                _tmaStru = value;
                PrepareTmTag();
                NotifyOfPropertyChange("TmAddr");
                // TmTagName is derived from TmTag, which PrepareTmTag may have replaced, so it is
                // notified as well.
                NotifyOfPropertyChange(() => TmTagName);
            }
        }
        
        public TmTag? TmTag { get; private set; }
        [System.ComponentModel.DataAnnotations.Display(Name = "Наименование телепараметра")]
        public string? TmTagName => TmTag?.Name;


        public EditableTag(IMapDesignerInternal hostServices, TagSlot sourceTag)
        {
            _hostServices = hostServices;
            SourceTag = sourceTag;
        }

        public override string ToString()
        {
            return $"{Caption} {TmAddr}";
        }

        public void Configure()
        {
            // Notifications are off while copying, and the finally block turns them back on even
            // if copying throws.
            IsNotifying = false;
            try
            {
                if (SourceTag != null)
                    WriteEditableData(SourceTag);
            }
            finally
            {
                IsNotifying = true;
            }
        }
        private void WriteEditableData(TagSlot sample)
        {
            Caption = sample.Caption;
            TmaStruct tma = TmaStruct.FromTmAddr(sample.TmAddr);
            // Writes the field, not TmAddr, so the setter's equality check and notifications are
            // skipped; PrepareTmTag is called explicitly below instead.
            _tmaStru = tma;
            // The sample's tag is taken before PrepareTmTag runs, so it is kept when its address
            // matches the copied one.
            TmTag = sample.TmTag;

            PrepareTmTag();
        }

        private void PrepareTmTag()
        {
            // An invalid address leaves no tag and skips the host call.
            if (!_tmaStru.IsValid())
            {
                TmTag = null;
                return;
            }
            // A tag whose address differs from the edited one is dropped and then recreated below
            // for the new address.
            if (TmTag != null && !_tmaStru.Equals(TmaStruct.FromTmAddr(TmTag.TmAddr)))
            {
                TmTag = null;
            }
            if (TmTag == null)
            {
                TmTag = TmTag.Create(_tmaStru.ToTmAddr());
            }
            _hostServices.EnsureDataForTmTagAsync(TmTag);
        }

        public TagSlot CreateResult(TagPurpose tagPurpose)
        {
            var tma = TmAddr;
            TmAddr tmAddr = tma.ToTmAddr();
            var s = new TagSlot()
            {
                TagPurpose = tagPurpose,
                Caption = Caption,
                TmAddr = tmAddr
            };
            // Tag resolution falls back in order: the slot's own validation, then the tag held
            // here, then the source slot's tag. The slot is returned in every case, even when none
            // of these succeeds.
            if (s.ValidateTmTag())
            {
                return s;
            }
            if (s.TryApplyTmTag(TmTag))
            {
                return s;
            }
            if (SourceTag != null)
            {
                s.TryApplyTmTag(SourceTag.TmTag); // обновим имеющийся
            }
            return s;
        }
    }
}
