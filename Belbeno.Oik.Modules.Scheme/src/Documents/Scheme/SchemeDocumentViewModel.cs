/*
 * Builds the scheme document's context menus: the right-click menu for a canvas element and the
 * tool menu shown for the document. RegisterContextMenuCommands must run first, because every menu
 * item captures the command reference it is given when the item is built. CollectToolMenu hands
 * out ExtraContextMenu, which BuildExtraContextMenu clears and refills according to the overview
 * and edit-mode flags. A right-click goes through OpenCanvasContextMenu to
 * BuildContextMenuForElement, which clears ContextMenu and chooses one builder from edit mode and
 * the element's main telemetry kind. The builders add items in a fixed order, with separators, to
 * that shared list, and enable each item from user rights, scheme settings and element flags.
 */
using System;
using System.Collections.Generic;
using Belbeno.Oik.Tm.Interfaces;
using AppBaseNs.DataServices;
using AppBaseNs.DataPresentation;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using Tin.Core.Commands;
using SkiaSharp;
using static Belbeno.Oik.Modules.Scheme.SchemeModel.Scene;
using System.Windows.Controls;
using AppBaseNs.UiBlocks;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    using Belbeno.Oik.Modules.Scheme.SchemeModel;
    using static Belbeno.Oik.Modules.Scheme.SchemeModel.Scene;

    [Export(typeof(ISchemeDocument)), PartCreationPolicy(CreationPolicy.NonShared)]
    [RegularDocument(FactoryId = FactoryIds.Scheme, DocumentType = typeof(ISchemeDocument), FactoryName = "Схема", IconKey = "|TabScheme")]
    public sealed partial class SchemeDocumentViewModel: Document, ISchemeDocument, ISchemeSvgCimDocument
    {
        #region Fields

        #region Context menu commands
        /// <summary>
        /// Each command property raises PropertyChanged only when the reference actually changes,
        /// so reassigning the same command instance does not notify bindings.
        /// </summary>
        private ICommand RemoveGapPlacardCommand
        {
            get => _removeGapPlacardCommand;
            set
            {
                // object.Equals also covers null. Assigning null while the field is already null
                // returns here without notifying, and the first assignment of a new command, going
                // from null to non-null, does notify.
                if (object.Equals(_removeGapPlacardCommand, value))
                {
                    return;
                }
                _removeGapPlacardCommand = value;
                // The event name comes from nameof, so renaming the property keeps bindings and
                // the raised name in step. The setter is private, so only this class can trigger
                // the notification.
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RemoveGapPlacardCommand)));
            }
        }

        private ICommand AddGroundPlacardCommand
        {
            get => _addGroundPlacardCommand;
            set
            {
                if (object.Equals(_addGroundPlacardCommand, value))
                {
                    return;
                }
                _addGroundPlacardCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddGroundPlacardCommand)));
            }
        }

        private ICommand RemoveGroundPlacardCommand
        {
            get => _removeGroundPlacardCommand;
            set
            {
                if (object.Equals(_removeGroundPlacardCommand, value))
                {
                    return;
                }
                _removeGroundPlacardCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RemoveGroundPlacardCommand)));
            }
        }

        private ICommand AddParentBindingFromClipboardCommand
        {
            get => _addParentBindingFromClipboardCommand;
            set
            {
                if (object.Equals(_addParentBindingFromClipboardCommand, value))
                {
                    return;
                }
                _addParentBindingFromClipboardCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddParentBindingFromClipboardCommand)));
            }
        }

        private ICommand AddMainTmBindingFromClipboardCommand
        {
            get => _addMainTmBindingFromClipboardCommand;
            set
            {
                if (object.Equals(_addMainTmBindingFromClipboardCommand, value))
                {
                    return;
                }
                _addMainTmBindingFromClipboardCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddMainTmBindingFromClipboardCommand)));
            }
        }

        private ICommand AddExtraTmBindingFromClipboardCommand
        {
            get => _addExtraTmBindingFromClipboardCommand;
            set
            {
                if (object.Equals(_addExtraTmBindingFromClipboardCommand, value))
                {
                    return;
                }
                _addExtraTmBindingFromClipboardCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(AddExtraTmBindingFromClipboardCommand)));
            }
        }

        /// <summary>
        /// The three topology request commands below share this same compare-then-notify pattern.
        /// They are assigned together in RegisterContextMenuCommands and used by the topology menu
        /// items.
        /// </summary>
        private ICommand RequestTopologyVoltageTraceCommand
        {
            get => _requestTopologyVoltageTraceCommand;
            set
            {
                if (object.Equals(_requestTopologyVoltageTraceCommand, value))
                {
                    return;
                }
                _requestTopologyVoltageTraceCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RequestTopologyVoltageTraceCommand)));
            }
        }

        private ICommand RequestTopologyGroundTraceCommand
        {
            get => _requestTopologyGroundTraceCommand;
            set
            {
                if (object.Equals(_requestTopologyGroundTraceCommand, value))
                {
                    return;
                }
                _requestTopologyGroundTraceCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RequestTopologyGroundTraceCommand)));
            }
        }

        private ICommand RequestTopologyAdjacentSectionCommand
        {
            get => _requestTopologyAdjacentSectionCommand;
            set
            {
                if (object.Equals(_requestTopologyAdjacentSectionCommand, value))
                {
                    return;
                }
                _requestTopologyAdjacentSectionCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RequestTopologyAdjacentSectionCommand)));
            }
        }

        private ICommand OpenVideoCommand
        {
            get => _openVideoCommand;
            set
            {
                if (object.Equals(_openVideoCommand, value))
                {
                    return;
                }
                _openVideoCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenVideoCommand)));
            }
        }

        private ICommand OpenMapPlacemarkCommand
        {
            get => _openMapPlacemarkCommand;
            set
            {
                if (object.Equals(_openMapPlacemarkCommand, value))
                {
                    return;
                }
                _openMapPlacemarkCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenMapPlacemarkCommand)));
            }
        }

        private ICommand UpdateTelemetryInfoCommand
        {
            get => _updateTelemetryInfoCommand;
            set
            {
                if (object.Equals(_updateTelemetryInfoCommand, value))
                {
                    return;
                }
                _updateTelemetryInfoCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateTelemetryInfoCommand)));
            }
        }

        private ICommand OpenPngCustomCommand
        {
            get => _openPngCustomCommand;
            set
            {
                if (object.Equals(_openPngCustomCommand, value))
                {
                    return;
                }
                _openPngCustomCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(OpenPngCustomCommand)));
            }
        }

        /// <summary>
        /// The two save commands are bound to parameterless actions, so the element under the
        /// cursor plays no part when they run.
        /// </summary>
        private ICommand SaveSceneToFileCommand
        {
            get => _saveSceneToFileCommand;
            set
            {
                if (object.Equals(_saveSceneToFileCommand, value))
                {
                    return;
                }
                _saveSceneToFileCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SaveSceneToFileCommand)));
            }
        }

        private ICommand SaveSceneVisibleFragmentToFileCommand
        {
            get => _saveSceneVisibleFragmentToFileCommand;
            set
            {
                if (object.Equals(_saveSceneVisibleFragmentToFileCommand, value))
                {
                    return;
                }
                _saveSceneVisibleFragmentToFileCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SaveSceneVisibleFragmentToFileCommand)));
            }
        }

        private ICommand UpdateContentCommand
        {
            get => _updateContentCommand;
            set
            {
                if (object.Equals(_updateContentCommand, value))
                {
                    return;
                }
                _updateContentCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(UpdateContentCommand)));
            }
        }

        private ICommand ConvertDeprecatedModusBindingsCommand
        {
            get => _convertDeprecatedModusBindingsCommand;
            set
            {
                if (object.Equals(_convertDeprecatedModusBindingsCommand, value))
                {
                    return;
                }
                _convertDeprecatedModusBindingsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(ConvertDeprecatedModusBindingsCommand)));
            }
        }

        /// <summary>
        /// The save and delete commands for default coordinates are used only by the edit-mode tool
        /// menu.
        /// </summary>
        private ICommand SaveSchemeDefaultCoordsCommand
        {
            get => _saveSchemeDefaultCoordsCommand;
            set
            {
                if (object.Equals(_saveSchemeDefaultCoordsCommand, value))
                {
                    return;
                }
                _saveSchemeDefaultCoordsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SaveSchemeDefaultCoordsCommand)));
            }
        }

        private ICommand DeleteSchemeDefaultCoordsCommand
        {
            get => _deleteSchemeDefaultCoordsCommand;
            set
            {
                if (object.Equals(_deleteSchemeDefaultCoordsCommand, value))
                {
                    return;
                }
                _deleteSchemeDefaultCoordsCommand = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DeleteSchemeDefaultCoordsCommand)));
            }
        }
        #endregion Context menu commands

        #endregion Fields

        #region Init

        /// <summary>
        /// All context menu commands are created here. Properties read before this runs are still
        /// null, and menu items built from them would have no command.
        /// </summary>
        private void RegisterContextMenuCommands()
        {
            // Commands
            TelecontrolCommand = new RelayCommand(TelecontrolContextMenu);
            // Each method group here takes the command parameter, so the handler receives whatever
            // the menu item passes when it is invoked.
            TeleregulationCommand = new RelayCommand(TeleregulationContextMenu);
            SwitchStatusManuallyCommand = new RelayCommand(SwitchStatusManuallyContextMenu);
            SetStatusBackdateManuallyCommand = new RelayCommand(SetStatusBackdateManuallyContextMenu);
            AckStatusCommand = new RelayCommand(AckStatusContextMenu);
            InputBreakerSwitchCommand = new RelayCommand(InputBreakerSwitchContextMenu);
            SetAnalogManuallyCommand = new RelayCommand(SetAnalogManuallyContextMenu);
            SetAnalogBackdateManuallyCommand = new RelayCommand(SetAnalogBackdateManuallyContextMenu);
            UpdateAnalogTechPropertiesCommand = new RelayCommand(UpdateAnalogTechPropertiesContextMenu);
            OpenAlarmsCommand = new RelayCommand(OpenAlarmsContextMenu);
            OpenChartCommand = new RelayCommand(OpenChartContextMenu);
            OpenEventsArchiveCommand = new RelayCommand(OpenEventsArchiveContextMenu);
            OpenReportCommand = new RelayCommand(OpenReportContextMenu);
            CopyNameToClipboardCommand = new RelayCommand(CopyNameToClipboardContextMenu);
            CopyTmAddrToClipboardCommand = new RelayCommand(CopyTmAddrToClipboardContextMenu);
            AddToQuickListCommand = new RelayCommand(AddToQuickListContextMenu);
            CopyTobToClipboardCommand = new RelayCommand(CopyTobToClipboardContextMenu);
            CopyCimGuidToClipboardCommand = new RelayCommand(CopyCimGuidToClipboardContextMenu);
            CopyScriptPropertyToClipboardCommand = new RelayCommand(CopyScriptPropertyToClipboardContextMenu);
            OpenPlacardsCommand = new RelayCommand(OpenPlacardsContextMenu);
            OpenBindingsCommand = new RelayCommand(OpenBindingsContextMenu);
            OpenBindingsEditorCommand = new RelayCommand(OpenBindingsEditorContextMenu);
            EditTechBindingsCommand = new RelayCommand(EditTechBindingsContextMenu);
            OpenTmTagListCommand = new RelayCommand(OpenTmTagListContextMenu);
            OpenDocumentInThisTabCommand = new RelayCommand(OpenDocumentInThisTabContextMenu);
            OpenDocumentInNewTabCommand = new RelayCommand(OpenDocumentInNewTabContextMenu);
            OpenDocumentInOverviewCommand = new RelayCommand(OpenDocumentInOverviewContextMenu);
            OpenDocumentWithGlobalDocIdCommand = new RelayCommand(OpenDocumentWithGlobalDocIdContextMenu);
            StartProcessCommand = new RelayCommand(StartProcessContextMenu);
            InvokeScriptCommand = new RelayCommand(InvokeScriptContextMenu);
            OpenVideoCommand = new RelayCommand(OpenVideoContextMenu);
            OpenMapPlacemarkCommand = new RelayCommand(OpenMapPlacemarkContextMenu);
            PermitGroundCommand = new RelayCommand(PermitGroundContextMenu);
            ForbidGroundCommand = new RelayCommand(ForbidGroundContextMenu);
            AddPlacardCommand = new RelayCommand(AddPlacardContextMenu);
            AddGapPlacardCommand = new RelayCommand(AddGapPlacardContextMenu);
            // These assignments go through the private setters above, so each one raises
            // PropertyChanged the first time it replaces a null command.
            RemoveGapPlacardCommand = new RelayCommand(RemoveGapPlacardContextMenu);
            AddGroundPlacardCommand = new RelayCommand(AddGroundPlacardContextMenu);
            RemoveGroundPlacardCommand = new RelayCommand(RemoveGroundPlacardContextMenu);
            AddParentBindingFromClipboardCommand = new RelayCommand(AddParentBindingFromClipboardContextMenu);
            AddMainTmBindingFromClipboardCommand = new RelayCommand(AddMainTmBindingFromClipboardContextMenu);
            AddExtraTmBindingFromClipboardCommand = new RelayCommand(AddExtraTmBindingFromClipboardContextMenu);
            RequestTopologyVoltageTraceCommand = new RelayCommand(RequestTopologyVoltageTraceContextMenu);
            RequestTopologyGroundTraceCommand = new RelayCommand(RequestTopologyGroundTraceContextMenu);
            RequestTopologyAdjacentSectionCommand = new RelayCommand(RequestTopologyAdjacentSectionContextMenu);
            UpdateTelemetryInfoCommand = new RelayCommand(UpdateTelemetryInfoContextMenu);
            // These lambdas ignore the command parameter, because their actions do not depend on
            // the clicked element.
            OpenPngCustomCommand = new RelayCommand(_ => OpenScenePngFileCustomCommand());
            SaveSceneToFileCommand = new RelayCommand(_ => SaveSceneToFile());
            SaveSceneVisibleFragmentToFileCommand = new RelayCommand(_ => SaveSceneVisibleFragmentToFile());
            UpdateContentCommand = new RelayCommand(_ => UpdateContent());
            // The conversion uses a method group rather than a discarding lambda, because its
            // handler is async void and takes the object parameter that RelayCommand supplies.
            ConvertDeprecatedModusBindingsCommand = new RelayCommand(ConvertDeprecatedModusBindingsContextMenu);
            SaveSchemeDefaultCoordsCommand = new RelayCommand(_ => SaveSchemeDefaultCoords());
            DeleteSchemeDefaultCoordsCommand = new RelayCommand(_ => DeleteSchemeDefaultCoords());
        }

        #endregion init

        #region Context menu common

        /// <summary>
        /// Returns ExtraContextMenu as it is, without rebuilding it. BuildExtraContextMenu must
        /// have run since the last mode change for the items to match the current mode.
        /// </summary>
        public override IList<ItemBase> CollectToolMenu()
        {
            return ExtraContextMenu;
        }

        /// <summary>
        /// Rebuilds the tool menu from scratch on each call. The overview shows an empty menu, and
        /// edit mode gets its own set instead of the normal items.
        /// </summary>
        private void BuildExtraContextMenu()
        {
            // Clearing first lets this method run again after a mode change without appending the
            // same items twice.
            ExtraContextMenu.Clear();
            
            // In the overview the menu stays empty, because the return comes after the Clear.
            if (IsOverview)
            {
                return;
            }

            if (IsEditMode)
            {
                BuildExtraContextMenuWhenEditMode();
                return;
            }

            AddExtraContextMenuItem("Обновить номенклатуру ТС и ТИ", UpdateTelemetryInfoCommand, true, 'G');
            // Each toggle item passes its new checked state as the bool to the lambda, which
            // forwards it to the matching highlight or diagnostics switch.
            AddExtraContextMenuToggleItem(
                "Выделять К.А. с несоответствием норм. режиму",
                enabled => ToggleHighlightAbnormalStatuses(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выделять К.А. (кроме ЗН) с нормально откл. состоянием",
                enabled => ToggleHighlightNormalOffForNonGroundingStatuses(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выводить диагностику производительности",
                enabled => ToggleOutputDebugInformation(enabled)
            );
            AddExtraContextMenuSeparator();
            // The custom PNG item needs both a text and a title. If either one is empty, the item
            // is hidden rather than shown with a blank caption or no target.
            if (!string.IsNullOrEmpty(_openPngCustomCommandText) &&
                !string.IsNullOrEmpty(_openPngCustomCommandTitle))
            {
                AddExtraContextMenuItem(_openPngCustomCommandTitle, OpenPngCustomCommand, true, '\0');
            }
            // Both save items are always enabled, unlike the custom PNG item above, which depends
            // on configured text.
            AddExtraContextMenuItem("Сохранить схему в файл", SaveSceneToFileCommand, true, 'I');
            AddExtraContextMenuItem("Сохранить видимый фрагмент схемы в файл", SaveSceneVisibleFragmentToFileCommand,
                true, 'I');
            AddExtraContextMenuSeparator();
            AddExtraContextMenuItem("Редактировать схему в редакторе Модус", UpdateContentCommand, true, 'L');
        }

        /// <summary>
        /// The guard keeps edit-only toggles out of the menu if this method is called while not in
        /// edit mode. The normal caller already checks this.
        /// </summary>
        private void BuildExtraContextMenuWhenEditMode()
        {
            // When not in edit mode, this method adds nothing and does not clear the menu, so it
            // leaves whatever items are already there.
            if (!IsEditMode)
            {
                return;
            }
            AddExtraContextMenuToggleItem(
                "Выделять места установки переносных заземлений",
                enabled => ToggleHighlightPermittedGrounds(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выделять привязанные сигналы",
                enabled => ToggleHighlightMainStatusBinding(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выделять привязанные измерения",
                enabled => ToggleHighlightMainAnalogBinding(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выделять дополнительные привязки",
                enabled => ToggleHighlightExtraBinding(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Выделять привязанные объекты модели",
                enabled => ToggleHighlightParentBinding(enabled)
            );
            AddExtraContextMenuToggleItem(
                "Режим копирования адреса модели",
                enabled => ToggleQuickParentBindingMode(enabled)
            );
            AddExtraContextMenuSeparator();
            // This call uses the three-argument overload with no icon character, as do the other
            // items in the edit-mode tool menu.
            AddExtraContextMenuItem("Сохранить текущие координаты и масштаб схемы по умолчанию", SaveSchemeDefaultCoordsCommand, true);
            // Resetting is enabled only when saved extra info exists. When SchemeExtraInfo is null
            // there is nothing to delete.
            AddExtraContextMenuItem("Сбросить текущие координаты и масштаб схемы по умолчанию", DeleteSchemeDefaultCoordsCommand, SchemeExtraInfo != null);
            AddExtraContextMenuSeparator();
            // The conversion item is always enabled, because the conversion covers every page of
            // the scheme rather than the current selection.
            AddExtraContextMenuItem("Конвертировать \"ключ привязки\" Модус (для всех страниц схемы)", ConvertDeprecatedModusBindingsCommand, true);
        }

        /// <summary>
        /// This is an async void handler driven by the command, so exceptions from the awaited call
        /// are not returned to the caller.
        /// </summary>
        private async void UpdateTelemetryInfoContextMenu(object? a)
        {
            await UpdateTelemetryInfo();
        }

        private async void ConvertDeprecatedModusBindingsContextMenu(object? a)
        {
            // Like the telemetry handler, this discards the task result, and exceptions are not
            // returned to the command.
            await ConvertDeprecatedModusBindings();
        }

        /// <summary>
        /// Close context menu on canvas
        /// </summary>
        private void CloseCanvasContextMenu()
        {
            // Closing only clears ContextMenu's items. The next right-click rebuilds them from the
            // selected element.
            ClearContextMenu();
        }

        /// <summary>
        /// Open context menu on canvas
        /// </summary>
        private void OpenCanvasContextMenu()
        {
            // The tooltip is closed before the disabled-mouse check, so it disappears even when no
            // menu opens.
            CloseCanvasToolTip();

            // When mouse actions are disabled, ContextMenu is not rebuilt here, so it keeps
            // whatever items it held before.
            if (AreMouseActionsDisabled)
            {
                return;
            }

            // LastSelectedElement may be null. BuildContextMenuForElement then leaves ContextMenu
            // empty, and its false result is ignored here.
            BuildContextMenuForElement(LastSelectedElement);
        }

        /// <summary>
        /// Decides which context menu the element gets. ContextMenu is cleared first, so a null
        /// element leaves an empty menu and returns false. Edit mode takes precedence over every
        /// telemetry kind. After that the checks run in a fixed order: status, then analog, then
        /// accumulator. An element that has more than one main tag gets only the first matching
        /// menu. Any element that reaches this point without a tag still gets the simple menu and
        /// true.
        /// </summary>
        private bool BuildContextMenuForElement(Element? element)
        {
            // Clearing before the null check means a click on empty canvas never shows the
            // previous element's items.
            ContextMenu.Clear();

            if (element == null)
            {
                return false;
            }

            if (IsEditMode)
            {
                // In edit mode an element with a status, analog or accumulator tag still gets the
                // edit menu, and the telemetry checks below are skipped.
                BuildContextMenuForElementWhenEditMode(element);
                return true;
            }

            if (element.HasMainTmStatus)
            {
                BuildContextMenuForElementWithTmStatus(element);
                return true;
            }

            // An element that has both a status tag and an analog tag stops at the status branch
            // above and never reaches this one.
            if (element.HasMainTmAnalog)
            {
                BuildContextMenuForElementWithTmAnalog(element);
                return true;
            }

            if (element.HasMainTmAccum)
            {
                BuildContextMenuForElementWithTmAccum(element);
                return true;
            }

            BuildContextMenuForSimpleElement(element);
            return true;
        }

        /// <summary>
        /// Edit-mode menu. It is built from element flags and from the current clipboard text, so
        /// the offered items can change between two right-clicks on the same element.
        /// </summary>
        private void BuildContextMenuForElementWhenEditMode(Element element)
        {
            if (element.HasTob)
            {
                // Ground permission can always be toggled on an element that has no status tag.
                // Switch-like elements that carry a main status qualify only when the scheme
                // allows grounds and gaps on switches.
                if (!element.HasMainTmStatus || _scene.SchemeSettings.IsSchemeGroundAndGapAllowedForSwitches)
                {
                    // Only one of the two ground items is offered, chosen from the element's
                    // current permission, so the menu item acts as a toggle.
                    if (element.IsGroundPermitted)
                    {
                        AddContextMenuItem("Запретить установку переносного заземления",
                            ForbidGroundCommand, true, 'U');
                    }
                    else
                    {
                        AddContextMenuItem("Разрешить установку переносного заземления",
                            PermitGroundCommand, true, 'T');
                    }
                }
            }

            // Получить содержимое буфера обмена
            var clipboardText = Clipboard.GetText();

            // Если в буфере обмена ТМ-адрес сигнала или измерения
            if (TmAddr.TryParse(clipboardText, out var tmAddr))
            {
                // Only status and analog addresses can be pasted as bindings. Other parsed types,
                // such as accumulators, offer no paste item.
                if (tmAddr.Type == TmType.Status || tmAddr.Type == TmType.Analog)
                {
                    // For example, a parsed status address gives "сигнала" in both captions below,
                    // and an analog address gives "измерения".
                    var tmAddrType = tmAddr.Type == TmType.Status ? "сигнала" : "измерения";

                    // The main and extra binding items are added together, and both are enabled.
                    // The choice of target is left to the user.
                    AddContextMenuItem(
                        $"Вставить адрес {tmAddrType} из буфера обмена (основная привязка)",
                        AddMainTmBindingFromClipboardCommand, true);

                    AddContextMenuItem(
                        $"Вставить адрес {tmAddrType} из буфера обмена (дополнительная привязка)",
                        AddExtraTmBindingFromClipboardCommand, true);
                }
            }

            // Если в буфере обмена адрес модели
            if (Tob.TryParse(clipboardText, out _))
            {
                // This parse is independent of the TmAddr parse above. Text that both parsers
                // accept gets both kinds of paste items.
                AddContextMenuItem(
                    $"Вставить адрес модели из буфера обмена",
                    AddParentBindingFromClipboardCommand, true);
            }

            // An empty or null DisplayName offers no copy-name item, because there would be
            // nothing to copy.
            if (!string.IsNullOrEmpty(element.DisplayName))
            {
                AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, true, 'Q');
            }

            // HasMainTmTag is checked here instead of the three specific tag kinds, so any main
            // tag enables copying and quick-list items in edit mode.
            if (element.HasMainTmTag)
            {
                AddContextMenuItem("Копировать ТМ-адрес в буфер обмена", CopyTmAddrToClipboardCommand, true, 'Q');
                AddContextMenuItem("Добавить ТМ-адрес в быстрый список", AddToQuickListCommand, true, 'р');
            }

            if (element.HasTob)
            {
                AddContextMenuItem("Копировать адрес модели в буфер обмена", CopyTobToClipboardCommand, true, 'Q');
                AddContextMenuItem("Копировать идентификатор модели в буфер обмена", CopyCimGuidToClipboardCommand, true, 'Q');
            }

            // This item is always present in edit mode and shows the element Id, so any element
            // can be scripted even when it has no name or tags.
            AddContextMenuItemTelerikIcon($"ID {element.Id}. Копировать изменение свойства в буфер обмена",
                CopyScriptPropertyToClipboardCommand, true, '\ue691');

            AddContextMenuSeparator();
            // The bindings window item is always present in edit mode, after the separator,
            // whatever flags the element carries.
            AddContextMenuItem("Окно привязок", OpenBindingsEditorCommand, true, 'c');
            AddIec61850ContextMenuItems();
        }

        /// <summary>
        /// Menu for elements with a main status. MainTmStatus is dereferenced with "!", which
        /// relies on the HasMainTmStatus check done by the caller.
        /// </summary>
        private void BuildContextMenuForElementWithTmStatus(Element element)
        {
            // Telecontrol needs both a telecontrol-capable signal and the user's right for this
            // document group. Otherwise the item is shown disabled.
            AddContextMenuItem("Телеуправление", TelecontrolCommand,
                element.MainTmStatus!.HasTelecontrol && _userService.CanTelecontrol(this.DocGroupId), 'q');
            // Manual switching depends only on the user's right for this document group. It does
            // not require the signal to support telecontrol.
            AddContextMenuItem("Переключить вручную", SwitchStatusManuallyCommand,
                _userService.CanSwitchStatusManually(this.DocGroupId), 'r');
            // The backdated variant appears only when the scheme setting allows it, and it reuses
            // the manual-switch right for its enabled state.
            if (SchemeSettings.IsSetTmTagBackdateVisible)
            {
                AddContextMenuItem("Установить вручную с указанием даты", SetStatusBackdateManuallyCommand,
                    _userService.CanSwitchStatusManually(this.DocGroupId), 'r');
            }
            // Acknowledge is enabled only while the signal is unacknowledged and the user may
            // acknowledge.
            AddContextMenuItem("Квитировать", AckStatusCommand,
                element.MainTmStatus.IsUnacked && _userService.CanAck(), 'i');
            AddContextMenuSeparator();
            AddContextMenuPlacards(element);
            // Ground placards here need the scheme-wide switch flag first, and then either
            // per-element permission or the custom-elements flag. Gap placards need only the
            // switch flag.
            if (_scene.SchemeSettings.IsSchemeGroundAndGapAllowedForSwitches)
            {
                // Example: the switch flag is on, the element has no ground permission and the
                // custom-elements flag is off. isGroundPlacardAllowed is then false, and no ground
                // placard items are added.
                bool isGroundPlacardAllowed = element.IsGroundPermitted || _scene.SchemeSettings.IsSchemeGroundAllowedForCustomElements;

                if (isGroundPlacardAllowed)
                {
                    AddContextMenuGroundPlacardItems(element);
                }
            }
            // This is the same flag as above. Gap placards are added whenever it is set, even when
            // ground placards were not allowed.
            if (_scene.SchemeSettings.IsSchemeGroundAndGapAllowedForSwitches)
            {
                AddContextMenuGapPlacardItems(element);
            }
            AddContextMenuItem(
                "Архив событий",
                OpenEventsArchiveCommand, 
                true,
                'R'
            );
            AddContextMenuItem(
                "График",
                OpenChartCommand,
                true, 
                'P'
            );
            AddContextMenuItem("Отчет", OpenReportCommand, true, 's');

            // Topology items are added for status elements and simple elements. The analog and
            // accumulator menus do not add them.
            AddContextMenuTopology(element);

            AddContextMenuSeparator();
            AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, true, 'Q');
            AddContextMenuItem(
                "Копировать ТМ-адрес в буфер обмена",
                CopyTmAddrToClipboardCommand, 
                true,
                'Q'
            );
            AddContextMenuItem("Добавить ТМ-адрес в быстрый список", AddToQuickListCommand, true, 'р');

            AddContextMenuSeparator();

            // The breaker switch input item is controlled only by the scheme setting and is always
            // enabled when shown.
            if (SchemeSettings.IsInputBreakerSwitchVisible)
            {
                AddContextMenuItem("Ввести информацию о переключении",
                    InputBreakerSwitchCommand, true);
            }

            // Bindings are added last, so they always follow the final separator of the status
            // menu.
            AddContextMenuBindings(element);
        }
        /// <summary>
        /// Menu for analog elements. MainTmAnalog is dereferenced with "!", which relies on the
        /// caller's HasMainTmAnalog check.
        /// </summary>
        private void BuildContextMenuForElementWithTmAnalog(Element element)
        {
            // Regulation needs both an analog that supports teleregulation and the user's right
            // for this document group. Otherwise the item is shown disabled.
            AddContextMenuItem(
                "Регулирование",
                TeleregulationCommand,
                element.MainTmAnalog!.HasTeleregulation && _userService.CanTeleregulate(this.DocGroupId),
                'p'
            );
            AddContextMenuItem(
                "Изменить вручную",
                SetAnalogManuallyCommand,
                _userService.CanSetAnalogManually(this.DocGroupId),
                'L'
            );
            // As in the status menu, the backdated item depends on the scheme setting and reuses
            // the plain manual right.
            if (SchemeSettings.IsSetTmTagBackdateVisible)
            {
                AddContextMenuItem(
                    "Изменить вручную с указанием даты",
                    SetAnalogBackdateManuallyCommand,
                    _userService.CanSetAnalogManually(this.DocGroupId),
                    'L'
                );
            }
            AddContextMenuSeparator();
            // Technical parameters and setpoints are always enabled. Whatever restrictions apply
            // are left to the actions they open.
            AddContextMenuItem(
                "Технические параметры", 
                UpdateAnalogTechPropertiesCommand,
                true,
                'o'
            );
            AddContextMenuItem(
                "Уставки",
                OpenAlarmsCommand, 
                true,
                'd'
            );
            AddContextMenuItem(
                "Архив событий",
                OpenEventsArchiveCommand, 
                true,
                'R'
            );
            AddContextMenuItem(
                "График",
                OpenChartCommand, 
                true,
                'P'
            );
            AddContextMenuItem(
                "Отчет",
                OpenReportCommand, 
                true,
                's'
            );

            AddContextMenuSeparator();
            AddContextMenuItem(
                "Копировать наименование в буфер обмена",
                CopyNameToClipboardCommand, 
                true,
                'Q'
            );
            AddContextMenuItem(
                "Копировать ТМ-адрес в буфер обмена",
                CopyTmAddrToClipboardCommand, 
                true,
                'Q'
            );
            AddContextMenuItem(
                "Добавить ТМ-адрес в быстрый список",
                AddToQuickListCommand, 
                true,
                'р'
            );

            AddContextMenuSeparator();

            // As in the other telemetry menus, bindings close the menu after a separator.
            AddContextMenuBindings(element);
        }

        /// <summary>
        /// Accumulators have no control, archive or chart items. They get only copy, quick-list,
        /// report and bindings.
        /// </summary>
        private void BuildContextMenuForElementWithTmAccum(Element element)
        {
            // Copy items come first here, while the status and analog menus put control and
            // archive items first.
            AddContextMenuItem(
                "Копировать наименование в буфер обмена",
                CopyNameToClipboardCommand, 
                true,
                'Q'
            );
            AddContextMenuItem(
                "Копировать ТМ-адрес в буфер обмена",
                CopyTmAddrToClipboardCommand, 
                true,
                'Q'
            );
            AddContextMenuItem(
                "Добавить ТМ-адрес в быстрый список",
                AddToQuickListCommand, 
                true,
                'р'
            );            
            
            AddContextMenuSeparator();

            AddContextMenuItem(
                "Отчет",
                OpenReportCommand, 
                true,
                's'
            );

            AddContextMenuSeparator();

            // Bindings are the only item group that every non-edit menu ends with.
            AddContextMenuBindings(element);
        }

        /// <summary>
        /// Simple elements get gap placards unconditionally, unlike status elements, where the
        /// switch flag gates them. Ground placards still need permission or the custom-elements
        /// flag.
        /// </summary>
        private void BuildContextMenuForSimpleElement(Element element)
        {
            // The placards entry comes first, as in the status menu. Here no separator follows it.
            AddContextMenuPlacards(element);
            bool isGroundPlacardAllowed = element.IsGroundPermitted || _scene.SchemeSettings.IsSchemeGroundAllowedForCustomElements;

            if (isGroundPlacardAllowed)
            {
                AddContextMenuGroundPlacardItems(element);
            }
            // Unlike the status menu, no scheme flag gates gap placards here, so every simple
            // element gets them.
            AddContextMenuGapPlacardItems(element);
            // Topology items follow the placards, before the separator and the copy item.
            AddContextMenuTopology(element);

            AddContextMenuSeparator();
            // The name is copied only when it is non-empty. The status, analog and accumulator
            // menus show this item without checking.
            if (!string.IsNullOrEmpty(element.DisplayName))
            {
                AddContextMenuItem("Копировать наименование в буфер обмена", CopyNameToClipboardCommand, true, 'Q');
            }
            // Bindings are added even when the copy-name item was skipped, so the menu never ends
            // with a bare separator.
            AddContextMenuBindings(element);
        }

        private void AddContextMenuPlacards(Element element)
        {
            // The placards item is always enabled and takes nothing from the element. The command
            // receives the element context when it runs.
            AddContextMenuItem("Плакаты и значки", OpenPlacardsCommand, true, 'S');
        }

        #endregion Context menu common
    }
}
