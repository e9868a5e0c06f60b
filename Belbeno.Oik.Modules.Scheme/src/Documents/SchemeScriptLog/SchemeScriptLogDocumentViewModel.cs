/*
 * View model for a script log viewer, exported through MEF as a new instance for each request. The
 * owning scheme document is passed in through SetOwner after construction and exposed as a
 * change-notifying property for the view to bind to. Clearing the log is handed to that owner, so
 * SetOwner must run before ClearLog.
 */
using System.ComponentModel.Composition;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;

namespace Belbeno.Oik.Modules.Scheme.Documents.SchemeScriptLog;

[RegularDocumentAttribute(FactoryId = FactoryIds.SchemeScriptLog, DocumentType = typeof(ISchemeScriptLogDocument), FactoryName = "Редактор скрипта дорасчета схемы")]
[Export(typeof(ISchemeScriptLogDocument))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public sealed class SchemeScriptLogDocumentViewModel : Document, ISchemeScriptLogDocument
{
    private ISchemeSvgCimDocument? _ownerScheme;

    public ISchemeSvgCimDocument? OwnerScheme
    {
        get => _ownerScheme;
        private set
        {
            // Skipping an equal value means PropertyChanged is not raised when the same owner is
            // set again.
            if (Equals(_ownerScheme, value))
                return;
            _ownerScheme = value;
            OnPropertyChanged();
        }
    }

    public SchemeScriptLogDocumentViewModel()
    {
        DisplayName = "Просмотр журнала скрипта дорасчета";
    }


    public void SetOwner(ISchemeSvgCimDocument owner)
    {
        OwnerScheme = owner;
    }

    public void ClearLog()
    {
        OwnerScheme!.ClearScriptLog();
    }
}
