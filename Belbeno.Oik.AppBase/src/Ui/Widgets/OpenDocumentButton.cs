/*
 * Button that opens a target document through the shell: the factory id picks the kind of document
 * and the optional document id picks the instance. The main action opens it in a new tab and
 * follows the shell's singleton suppression. The alternate action opens it in the button's own
 * workspace with singleton suppression forced on. Targets come from root XML attributes, copied
 * settings, the editor screen, or OverrideCommandTargets, which also locks them in the editor. In
 * design mode, the context menu offers pasting an address from the clipboard; at run time, it
 * offers opening the link in the current tab or in a new one.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using AppBaseNs;
using AppBaseNs.Interfaces;
using AppBaseNs.IO;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Tin.Core;
using Tin.Core.Commands;

namespace AppBaseNs.Ui.Widgets;

[Widget(FactoryId = FactoryIds.OpenDocumentButton, DocumentType = typeof(IOpenDocumentButton), FactoryName = "", IsShowInLists = false)]
[Export(typeof(IOpenDocumentButton))]
[PartCreationPolicy(CreationPolicy.NonShared)]
public class OpenDocumentButton : ButtonBase, IOpenDocumentButton
{
    VarKey _targetDocFactoryId;
    VarKey _targetDocId;

    /// <summary>
    /// целевая рабочая область
    /// </summary>
    public IWorkspaceHolder TargetWorkspaceHolder { get; set; }

    public VarKey TargetDocFactoryId
    {
        get => _targetDocFactoryId;
        set
        {
            // Each assignment marks the widget modified, even when the value does not change.
            _targetDocFactoryId = value;
            IsModified = true;
        }
    }

    public VarKey TargetDocId
    {
        get => _targetDocId;
        set
        {
            _targetDocId = value;
            IsModified = true;
        }
    }

    /// <summary>
    ///   Цели команды переопределены программно. Запретить редактирование целей команды в UI
    /// </summary>
    public bool IsCommandTargetsReadOnly { get; set; }

    /// <summary>
    /// A hand cursor is shown only while a factory id is set.
    /// </summary>
    public override Cursor Cursor => TargetDocFactoryId == null ? null : Cursors.Hand;

    protected void OverrideCommandTargets(VarKey targetDocFactoryId, VarKey targetDocId = null)
    {
        // The targets are locked first and then set, each setter marking the widget modified; the
        // design refresh then lets the editor show both the new targets and the lock.
        IsCommandTargetsReadOnly = true;
        TargetDocFactoryId = targetDocFactoryId;
        TargetDocId = targetDocId;
        DesignRefreshEvent.RaiseOnCurrentThread();
    }

    protected override void CopySettingsFrom(LightDocument sample)
    {
        base.CopySettingsFrom(sample);
        // The sample must be an OpenDocumentButton, or the cast throws.
        var buttonSample = (OpenDocumentButton)sample;
        TargetDocFactoryId = buttonSample.TargetDocFactoryId;
        TargetDocId = buttonSample.TargetDocId;
        IsCommandTargetsReadOnly = buttonSample.IsCommandTargetsReadOnly;
    }

    protected override IWorkspaceHolder FindTargetWorkspaceHolder()
    {
        // An explicitly set holder wins over the search up Owner and Parent.
        return TargetWorkspaceHolder ?? base.FindTargetWorkspaceHolder();
    }

    protected override void ExecuteCoreMain(object parameter)
    {
        OpenTargetDocument(inCurTab: false, Infrastructure.Shell.IsSuppressSingleton());
    }

    protected override void ExecuteCoreAlt1(object parameter)
    {
        OpenTargetDocument(inCurTab: true, isSuppressSingleton: true);
    }

    protected override void FillDataByLoaderOnRootAttribute(XAttribute attribute)
    {
        switch (attribute.Name.LocalName)
        {
            case nameof(TargetDocFactoryId):
                TargetDocFactoryId = VarKey.Deserialize(attribute.Value);
                break;
            case nameof(TargetDocId):
                TargetDocId = VarKey.Deserialize(attribute.Value);
                break;
            default:
                base.FillDataByLoaderOnRootAttribute(attribute);
                break;
        }
    }

    protected override void PrepareGroupsStepOfClickAction(WidgetEditorModelBuildingContext context)
    {
        base.PrepareGroupsStepOfClickAction(context);

        // Adds one editor group holding the target screen; its part becomes read-only when the
        // targets were overridden in code.
        var group = new WidgetEditorModel.Group
        {
            DisplayName = "Ссылка на страницу"
        };

        var screen = new SettingsScreens.OpenDocTargetsScreen
        {
            TargetWidget = this
        };
        var part = new WidgetEditorModel.Part
        {
            Screen = screen,
            ReadOnly = IsCommandTargetsReadOnly
        };
        group.Parts.Add(part);
        context.Model.Groups.Add(group);
    }

    public virtual void OpenTargetDocument(bool inCurTab, bool isSuppressSingleton)
    {
        OpenTargetDocumentCore(inCurTab, isSuppressSingleton);
    }

    protected virtual void OpenTargetDocumentCore(bool inCurTab, bool isSuppressSingleton)
    {
        // Without a factory id there is nothing to open.
        if (VarKey.IsNull(TargetDocFactoryId)) return;
        var document = Infrastructure.Shell.ShowDocument(
            TargetDocFactoryId, 
            inCurTab ? FindTargetWorkspaceHolder() : null,
            TargetDocId, 
            PrepareTargetDocumentContext(),
            isSuppressSingleton: isSuppressSingleton);
        // If the shell returns no document, the OnTargetDocumentShow hook is not called.
        if (document == null) return;

        OnTargetDocumentShow(document);
    }

    protected virtual object PrepareTargetDocumentContext()
    {
        // A context is built only when the document id reads as an address through TryAsTma; any
        // other id gives null.
        if (TargetDocId == null || !TargetDocId.TryAsTma(out var tmaStruct)) return null;

        // The factory id's number picks the context type; both known cases wrap the same address
        // converted by ToTmAddr, and any other or null factory id gives null.
        switch (TargetDocFactoryId?.UInt32Value)
        {
            case 301U: // event log 
            {
                var doc = new EventsFilterDocumentContext();
                doc.Filter = TmEventFilterHelper.CreateDefaultFilterWithTmAddr(tmaStruct.ToTmAddr());
                return doc;
            }
            case 402U: // charts
            {
                var doc = new ChartContext();
                doc.TmAddrList = [tmaStruct.ToTmAddr()];
                return doc;
            }
            default:
                return null;
        } 
    }

    /// <summary>
    /// Empty hook, called with each document the shell returns.
    /// </summary>
    protected virtual void OnTargetDocumentShow(IDocument document)
    {
    }

    public override void CollectContextMenu(CollectorContext context)
    {
        base.CollectContextMenu(context);

        if (context.IsDesignMode)
        {
            // A paste item is offered only when the document id is used and its input method is
            // one of the three address kinds; any other method leaves Unknown and adds nothing.
            if (DocIdUsageFlags == DocIdUsageFlags.Use)
            {
                var paste_TmaType = TmaType.Unknown;
                switch (DocIdInputMethod)
                {
                    case KeyInputMethod.TmaStatus: paste_TmaType = TmaType.Status; break;
                    case KeyInputMethod.TmaAnalog: paste_TmaType = TmaType.Analog; break;
                    case KeyInputMethod.TmaAccum:  paste_TmaType = TmaType.Accum;  break;
                }

                if (paste_TmaType != TmaType.Unknown)
                {
                    context.EnsureWidgetItems().Add(new CommandItem
                    {
                        DisplayName = "Вставить адрес из буфера обмена",
                        Command = new RelayCommand(_ =>
                        {
                            // The clipboard is parsed again at click time, because its contents
                            // may differ from when the menu was built; text that does not parse is
                            // ignored.
                            if (!TmaStruct.TryParse(paste_TmaType, Clipboard.GetText(), out var tmaStruct))
                                return;
                            TryChangeDocIdAsync(new VarKey(tmaStruct));
                        }),
                        IsEnabled = Clipboard.ContainsText() && TmaStruct.ValidateText(paste_TmaType, Clipboard.GetText())
                    });
                }
            }
        }
        else
        {
            // At run time, a button without a factory id adds no open items, although the base
            // items have already been collected.
            if (VarKey.IsNull(TargetDocFactoryId)) return;

            context.EnsureWidgetItems().Add(new CommandItem
            {
                DisplayName = "Открыть ссылку в текущей вкладке",
                Command = new RelayCommand(p => OpenTargetDocument(inCurTab: true, isSuppressSingleton: false))
            });

            context.EnsureWidgetItems().Add(new CommandItem
            {
                DisplayName = "Открыть ссылку в новой вкладке",
                Command = new RelayCommand(p => OpenTargetDocument(inCurTab: false, isSuppressSingleton: false))
            });
        }
    }
}
