/*
 * Dialog model that collects a template's name, active flag and binding kind and returns them as
 * an OperjTemplate in Result. The source template picks one of three modes. No source means a new
 * template, a source with editProperties means editing that template's properties, and a source
 * alone means duplicating it with " (копия)" added to the name. Save builds Result and closes with
 * true, while Cancel closes with false without setting Result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;

namespace Belbeno.Oik.Modules.Documents.Documents.OperjEditor
{
    /// <summary>
    /// NonShared creation gives each import its own editor instance, so values entered in one
    /// dialog do not carry over into the next.
    /// </summary>
    [Export(typeof(IOperjTemplateEditor))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class OperjTemplateEditorViewModel : Document, IOperjTemplateEditor
    {
        private readonly OperjTemplate? _sourceTemplate;
        private readonly bool _editProperties;
        private string _templateName = string.Empty;
        private bool _isActive = true;
        private OperjTemplate? _result;
        private OperjBindingKind _bindingKind;

        public OperjTemplateEditorViewModel()
            : this(null, false)
        {
        }

        public OperjTemplateEditorViewModel(OperjTemplate? sourceTemplate = null, bool editProperties = false)
        {
            _sourceTemplate = sourceTemplate;
            // Edit mode needs a source template, so the flag given with a null source still gives
            // the new-template mode.
            _editProperties = editProperties && sourceTemplate != null;

            if (sourceTemplate == null)
            {
                IsDuplicate = false;
                DisplayName = "Новый шаблон";
            }
            else if (_editProperties)
            {
                IsDuplicate = false;
                TemplateName = sourceTemplate.Name;
                IsActive = sourceTemplate.IsActive;
                BindingKind = sourceTemplate.BindingKind;
                DisplayName = "Свойства шаблона";
            }
            else
            {
                IsDuplicate = true;
                TemplateName = sourceTemplate.Name + " (копия)";
                IsActive = sourceTemplate.IsActive;
                BindingKind = sourceTemplate.BindingKind;
                DisplayName = "Дублирование шаблона";
            }
        }

        public OperjTemplate? Result
        {
            get => _result;
            private set
            {
                if (Equals(_result, value))
                    return;
                _result = value;
                OnPropertyChanged(nameof(Result));
            }
        }

        public bool IsDuplicate { get; }

        public string TemplateName
        {
            get => _templateName;
            set
            {
                if (string.Equals(_templateName, value, StringComparison.Ordinal))
                    return;
                _templateName = value;
                // CanSave depends on TemplateName, so its change is raised here to refresh the
                // guard of the Save action.
                OnPropertyChanged(nameof(CanSave));
                OnPropertyChanged(nameof(TemplateName));
            }
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive == value)
                    return;
                _isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public OperjBindingKind BindingKind
        {
            get => _bindingKind;
            set
            {
                if (_bindingKind == value)
                    return;
                _bindingKind = value;
                OnPropertyChanged(nameof(BindingKind));
            }
        }

        public IEnumerable<OperjBindingKind> BindingKinds
            => Enum.GetValues<OperjBindingKind>();

        public string PrimaryButtonText => _editProperties ? "Сохранить" : "Создать";

        public bool CanSave => !string.IsNullOrWhiteSpace(TemplateName);

        public void Save()
        {
            if (!CanSave)
                return;

            Result = new OperjTemplate
            {
                Id = _editProperties ? _sourceTemplate!.Id : Guid.NewGuid(),
                Name = TemplateName.Trim(),
                IsActive = IsActive,
                BindingKind = BindingKind,
                TemplateText = _sourceTemplate?.TemplateText ?? string.Empty
            };

            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }
    }
}
