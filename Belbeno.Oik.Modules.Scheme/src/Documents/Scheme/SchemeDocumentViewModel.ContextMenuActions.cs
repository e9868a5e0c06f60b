/*
 * Builds the scheme document's right-click menus and handles the commands their items fire. The
 * AddContextMenu* builders append CommandItem, SeparatorItem or CheckableItem entries to
 * ContextMenu or ExtraContextMenu, chosen by an Element's topology state, bindings and placards.
 * Each item carries an ICommand and sometimes a parameter, either a BindingNameValue or a raw
 * binding value. When an item is chosen, the matching *ContextMenu handler usually closes the
 * canvas tooltip, reads LastSelectedElement, awaits a placard, telemetry or shell call and then
 * clears LastSelectedElement. The IDocument properties at the end raise change notifications only
 * when a value really changes.
 */
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using AppBaseNs.UiBlocks.ContextMenuNs;
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Modules.Scheme.Services;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
	public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument, ISchemeSvgCimDocument
	{
        #region Команды и методы для контекстного меню

        /// <summary>
        /// Adds nothing unless the element has an initialised Tob. Otherwise it adds a separator,
        /// then at most one trace item chosen by TopologyState, then the adjacent-section item. For
        /// example, a Ground state yields separator, ground trace, adjacent section, while any
        /// other state yields separator and adjacent section only.
        /// </summary>
        private void AddContextMenuTopology(Element element)
		{
			// The property pattern is true both for a null Tob and for one whose IsInit is false,
			// so neither case gets a separator.
			if (element.Tob is not { IsInit: true })
				return;

			AddContextMenuSeparator();

			switch (element.Tob.TopologyState)
			{
				case TmTopologyState.Voltage:
					AddContextMenuItem("Найти маршрут до источника напряжения", RequestTopologyVoltageTraceCommand, true, 'v');
					break;
				case TmTopologyState.Ground:
					AddContextMenuItem("Найти маршрут до источника заземления", RequestTopologyGroundTraceCommand, true, 'v');
					break;
			}

			// This item is added for every initialised Tob whatever its state, so the topology
			// block always has at least one command.
			AddContextMenuItem("Выделить смежный участок сети", RequestTopologyAdjacentSectionCommand, true, 'v');
		}

        /// <summary>
        /// Adds items for each binding in the element's order, and some binding types add several
        /// items. Types not handled by the switch add nothing. The two fixed items at the end are
        /// added even when Bindings is empty.
        /// </summary>
        private void AddContextMenuBindings(Element element)
        {
            foreach (var binding in element.Bindings)
            {
                switch (binding.BindingType)
                {
                    case TobBindingType.TmTagList:
                        // The whole binding is wrapped in BindingNameValue because
                        // OpenTmTagListContextMenu reads its Value as a Guid. The Process, Script
                        // and map cases instead pass the raw binding.Value, which their handlers
                        // turn into a string.
                        AddContextMenuItemTelerikIconWithParameter(binding.Name, OpenTmTagListCommand, new BindingNameValue(binding), true, '\uE302');
                        break;
                    case TobBindingType.SchemeOverview:
                        AddContextMenuItemWithParameter("Схема ОБР", OpenDocumentInOverviewCommand, new BindingNameValue(binding), true, 'g');
                        break;
					// Both overview binding types go to the same command with the same parameter
					// shape, and only the label differs.
					case TobBindingType.SchemeOverviewWithPsrRef:
                        AddContextMenuItemWithParameter("Схема ПЗ ОБР", OpenDocumentInOverviewCommand, new BindingNameValue(binding), true, 'g');
                        break;
                    // One SchemeOrCard binding produces four items that share the binding but use
                    // different open commands. Each handler parses binding.Name for the page and
                    // element, and uses binding.Value to find the document.
                    case TobBindingType.SchemeOrCard:
                        AddContextMenuItemWithParameter(binding.Name + " - в текущей вкладке", OpenDocumentInThisTabCommand, new BindingNameValue(binding), true, 'g');
                        AddContextMenuItemWithParameter(binding.Name + " - в новой вкладке", OpenDocumentInNewTabCommand, new BindingNameValue(binding), true, 'g');
                        AddContextMenuItemWithParameter(binding.Name + " - в уникальной вкладке", OpenDocumentWithGlobalDocIdCommand, new BindingNameValue(binding), true, 'h');
                        AddContextMenuItemWithParameter(binding.Name + " - во всплывающем окне", OpenDocumentInOverviewCommand, new BindingNameValue(binding), true, 'Z');
                        break;
                    case TobBindingType.Process:
                        AddContextMenuItemWithParameter(binding.Name, StartProcessCommand, binding.Value, true, 'V');
                        break;
					case TobBindingType.Script:
						// This is the only binding item whose enabled state is computed per
						// binding: IsScriptFunctionEnabled is asked about the script value. Every
						// other binding item is always enabled.
						AddContextMenuItemTelerikIconWithParameter(binding.Name, InvokeScriptCommand, binding.Value, this.IsScriptFunctionEnabled(binding.Value), '\uE691');
						break;
                    case TobBindingType.MapPlacemark:
                        AddContextMenuItemTelerikIconWithParameter(binding.Name, OpenMapPlacemarkCommand, binding.Value, true, '\uE702');
                        break;
                    case TobBindingType.VideoViewer:
                        AddContextMenuItemWithParameter(binding.Name, OpenVideoCommand, new BindingNameValue(binding), true, 'Z');
                        break;
                }
            }

            // The command stays attached but the item is disabled when CanUserEditScheme is false.
            AddContextMenuItem("Изменить технические данные", EditTechBindingsCommand, CanUserEditScheme, 'K');
            AddContextMenuItem("Дополнительно", OpenBindingsCommand, true, 'C');
        }

        /// <summary>
        /// Exactly one item of the add/remove pair appears, and HasGroundPlacard picks which one.
        /// </summary>
        private void AddContextMenuGroundPlacardItems(Element element)
        {
            if (element.HasGroundPlacard)
            {
                AddContextMenuItem("Снять переносное заземление", RemoveGroundPlacardCommand, true, 'U');
            }
            else
            {
                AddContextMenuItem("Установить переносное заземление", AddGroundPlacardCommand, true, 'T');
            }
        }
        /// <summary>
        /// Same pattern as the ground pair, driven by HasGapPlacard.
        /// </summary>
        private void AddContextMenuGapPlacardItems(Element element)
        {
            if (element.HasGapPlacard)
            {
                AddContextMenuItem("Снять расшиновку", RemoveGapPlacardCommand, true, 'U');
            }
            else
            {
                AddContextMenuItem("Установить расшиновку", AddGapPlacardCommand, true, 'T');
            }
        }
        
        //Плакаты

        private async void AddPlacardContextMenu(object a)
        {
            // With no selected element nothing is added. Otherwise LastSelectedElement is cleared
            // only after the placard service call completes.
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            await _schemePlacardsService.AddPlacard(LastSelectedElement.TobOrPseudo, LastSelectedElement);
            LastSelectedElement = null;
        }
        
        /// <summary>
        /// Validation comes first. If ValidateGroundPlacardForElement returns false, the selection
        /// is cleared and no ground is added.
        /// </summary>
        private async void AddGroundPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            if (!await _schemePlacardsService.ValidateGroundPlacardForElement(LastSelectedElement))
            {
                LastSelectedElement = null;
                return;
            }
            
            // A permitted element reuses the position and scale of its permitted-ground placard
            // for the new ground. Any other element gets a plain AddGround for its TobOrPseudo.
            if (LastSelectedElement.IsGroundPermitted)
            {
                await _schemePlacardsService.AddPermittedGround(LastSelectedElement.TobOrPseudo, LastSelectedElement.PermittedGround.Placard.Position, LastSelectedElement.PermittedGround.Placard.Scale);
            }
            else
            {
                await _schemePlacardsService.AddGround(LastSelectedElement.TobOrPseudo);
            }
            
            LastSelectedElement = null;
        }
        
        /// <summary>
        /// Removes the first placard whose type is ground. If none is found, an error toast is
        /// shown and the method returns with LastSelectedElement still set.
        /// </summary>
        private async void RemoveGroundPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // FirstOrDefault means that when an element holds several ground placards, each call
            // removes just one of them.
            var plac = LastSelectedElement.Placards.FirstOrDefault(pl => pl.Placard.Type.IsGround);
            if (plac == null)
            {
                ShowToastError("Ошибка, плакат переносного заземления не найден");
                return;
            }
            // The placard is deleted in the context of the element's TobOrPseudo, the same object
            // used when ground placards are added.
            await _schemePlacardsService.DeletePlacard(plac.Placard, LastSelectedElement.TobOrPseudo);
            LastSelectedElement = null;
        }
        
        private async void AddGapPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Unlike the ground path, adding a gap has no validation step before the service call.
            await _schemePlacardsService.AddGap(LastSelectedElement.TobOrPseudo);
            LastSelectedElement = null;
        }
        
        private async void RemoveGapPlacardContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Mirrors the ground removal, selecting by Type.IsGap. When no gap placard is found,
            // the selection is left set as well.
            var plac = LastSelectedElement.Placards.FirstOrDefault(pl => pl.Placard.Type.IsGap);
            if (plac == null)
            {
                ShowToastError("Ошибка, плакат расшиновки не найден");
                return;
            }
            await _schemePlacardsService.DeletePlacard(plac.Placard, LastSelectedElement.TobOrPseudo);
            LastSelectedElement = null;
        }

        //Методы для контекстного меню

        private async void TelecontrolContextMenu(object a)
        {
            // The telecontrol, teleregulation and breaker handlers neither check nor clear
            // LastSelectedElement; they only close the tooltip and await their open method.
            CloseCanvasToolTip();
            
            await OpenTmStatus();
        }
        
        private async void TeleregulationContextMenu(object a)
        {
            CloseCanvasToolTip();
            
            await OpenTmAnalog();
        }
        
        private async void SwitchStatusManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Manual switching is the only status operation here that receives the element's Tob
            // along with MainTmStatus.
            await _schemeTmService.SwitchStatusManually(LastSelectedElement.MainTmStatus, LastSelectedElement.Tob);
            LastSelectedElement = null;
        }

        private async void SetStatusBackdateManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Backdated status entry works from MainTmStatus alone.
            await _schemeTmService.SetStatusBackdateManually(LastSelectedElement.MainTmStatus);
            LastSelectedElement = null;
        }
        
        private async void AckStatusContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Acknowledgement also works from MainTmStatus alone.
            await _schemeTmService.AckStatus(LastSelectedElement.MainTmStatus);
            LastSelectedElement = null;
        }

        private async void InputBreakerSwitchContextMenu(object a)
        {
            CloseCanvasToolTip();
            
            await InputBreakerSwitch();
        }

        /// <summary>
        /// The three analog handlers share one shape. Each passes MainTmAnalog to a different
        /// telemetry service method and clears the selection afterwards.
        /// </summary>
        private async void SetAnalogManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            await _schemeTmService.SetAnalogManually(LastSelectedElement.MainTmAnalog);
            LastSelectedElement = null;
        }
        
        private async void SetAnalogBackdateManuallyContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Backdated analog entry is passed MainTmAnalog only.
            await _schemeTmService.SetAnalogBackdateManually(LastSelectedElement.MainTmAnalog);
            LastSelectedElement = null;
        }

        private async void UpdateAnalogTechPropertiesContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // Technical parameters are updated for MainTmAnalog; the selection is cleared once the
            // call completes.
            await _schemeTmService.UpdateAnalogTechParameters(LastSelectedElement.MainTmAnalog);
            LastSelectedElement = null;
        }

        private async void OpenAlarmsContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null)
                return;

            // The address and its type are copied into locals before the await, so the filter
            // callback keeps using them after LastSelectedElement is set to null.
            var addr = LastSelectedElement.MainTmAddr;
            var type = addr.Type;

            // OpenAlarmPages calls the callback with each page. Only pages whose Tag is non-null
            // and whose Tag.TmType equals the address type get Filter set to this address; all
            // other pages are left as they are.
            await _shell.OpenAlarmPages(p =>
            {
                if (p.Tag != null && p.Tag.TmType == type)
                    p.Filter = addr;
            });
            LastSelectedElement = null;
        }

        private void CopyNameToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            // The null-conditional read means a missing element and a missing or empty name both
            // lead to the "no name" toast. The check also keeps null or empty text out of
            // Clipboard.SetText.
            var name = LastSelectedElement?.DisplayName;
            
            if (!String.IsNullOrEmpty(name))
            {
                Clipboard.SetText(name);
                ShowToast($"Наименование \"{name}\" скопировано в буфер обмена");
			}
            else
            {
                ShowToast("У выбранного элемента нет наименования");
            }
            LastSelectedElement = null;
        }

        private void CopyTmAddrToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            var addr = LastSelectedElement?.MainTmAddr;
            
            if (addr != null)
			{
                // The address is placed on the clipboard as a data object built by AppDataFormats,
                // not through SetText. When MainTmAddr is null nothing is copied and no toast
                // appears, but the selection is still cleared.
                Clipboard.SetDataObject(AppDataFormats.CreateDataObject(addr));

                ShowToast($"Адрес {addr} скопирован в буфер обмена");
            }
            LastSelectedElement = null;
        }

        private async void AddToQuickListContextMenu(object a)
        {
            CloseCanvasToolTip();

                // Without a selected element or main address, nothing is added;
                // LastSelectedElement is cleared either way.
                var addr = LastSelectedElement?.MainTmAddr;

                if (addr != null)
                {
                    await _shell.AddToQuickTmTagList(addr);
                }

            LastSelectedElement = null;
        }

        private void CopyTobToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            var tob = LastSelectedElement?.Tob;
            if (tob != null)
            {
                // The model address is copied as plain text from ToAddrString.
                // AddParentBindingFromClipboardContextMenu reads clipboard text back through
                // Tob.TryParse.
                Clipboard.SetText(tob.ToAddrString());

                ShowToast("Адрес модели " + tob.ToAddrString() + " скопирован в буфер обмена");
            }

            LastSelectedElement = null;
        }

        private void CopyCimGuidToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            var tob = LastSelectedElement?.Tob;
            if (tob != null)
            {
                // CimGuid.ToString() uses the default Guid format, and the toast leaves the value
                // out.
                Clipboard.SetText(tob.CimGuid.ToString());

                ShowToast("Идентификатор модели скопирован в буфер обмена");
            }

            LastSelectedElement = null;
        }

        private void CopyScriptPropertyToClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Copies a script template filled with the element's Id and two empty quoted
            // arguments. For example, Id 42 gives setElementProperty(42, '', '');.
            Clipboard.SetText($"setElementProperty({LastSelectedElement.Id}, '', '');");

            ShowToast("Текст установки свойства скопирован в буфер обмена");

            LastSelectedElement = null;
        }

        private async void OpenPlacardsContextMenu(object a)
        {
            CloseCanvasToolTip();
            // Opens the placards view with no selection check, and the selection is left
            // unchanged.
            await OpenPlacards();
        }

        public async void OpenBindingsContextMenu(object a)
        {
            CloseCanvasToolTip();
            
            // Public, like the other binding-based handlers, and leaves LastSelectedElement
            // unchanged after OpenBindings completes.
            await OpenBindings();
        }

        public void OpenBindingsEditorContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Synchronous: it only shows the side-screen bindings editor, with no selection check
            // or reset.
            ShowSideScreenBindingsEditor();
        }

        private async void EditTechBindingsContextMenu(object a)
        {
            CloseCanvasToolTip();

            // The selection is cleared only after the technical bindings editor has been awaited.
            await OpenTechBindingsEditor();

            LastSelectedElement = null;
        }

        public void OpenTmTagListContextMenu(object tmTagListBinding)
        {
            CloseCanvasToolTip();

            // Parameters that are not a BindingNameValue are ignored silently. A BindingNameValue
            // whose Value is not a Guid, for example "abc", triggers an error toast instead of a
            // toggle.
            if (tmTagListBinding is BindingNameValue binding)
            {
                if (Guid.TryParse(binding.Value, out var tmTagListId))
                {
                    ToggleTmTagList(tmTagListId);
                }
                else
                {
                    ShowToastError("Некорректный идентификатор пользовательского списка");
                }
            }
            LastSelectedElement = null;
        }

        /// <summary>
        /// This handler and the three below have the same shape and differ only in the open method
        /// they await. A non-BindingNameValue parameter opens nothing but still clears the
        /// selection.
        /// </summary>
        public async void OpenDocumentInThisTabContextMenu(object documentBinding)
		{
            CloseCanvasToolTip();

            if (documentBinding is BindingNameValue binding)
			{
                // The page and the element come from the binding name, and the document itself is found
                // by the binding value.
                var (documentName, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);

				await OpenDocumentInThisTab(binding.Value, pageId, elementName);
			}
            LastSelectedElement = null;
        }

		public async void OpenDocumentInNewTabContextMenu(object documentBinding)
		{
            CloseCanvasToolTip();

			if (documentBinding is BindingNameValue binding)
			{
                var (documentName, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);

				// Same parsing as the current-tab variant, but the document opens in a new tab.
				await OpenDocumentInNewTab(binding.Value, pageId, elementName);
			}
            LastSelectedElement = null;
        }

        public async void OpenDocumentInOverviewContextMenu(object documentBinding)
		{
            CloseCanvasToolTip();

			if (documentBinding is BindingNameValue binding)
			{
                var (documentName, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);

				// Opens the document in the overview pop-up, the target shared by both overview
				// binding types and the pop-up SchemeOrCard item.
				await OpenDocumentInOverview(binding.Value, pageId, elementName);
			}
            LastSelectedElement = null;
        }

        public async void OpenDocumentWithGlobalDocIdContextMenu(object documentBinding)
		{
            CloseCanvasToolTip();

            if (documentBinding is BindingNameValue binding)
			{
                var (documentName, pageId, elementName) = BindingUtil.ParseDocumentBinding(binding.Name);

				// Opens through the global document id path with the same page and element
				// arguments.
				await OpenDocumentWithGlobalDocId(binding.Value, pageId, elementName);
			}
            LastSelectedElement = null;
        }

        public void StartProcessContextMenu(object processInfo)
        {
            CloseCanvasToolTip();

            // The parameter is the raw binding.Value set by AddContextMenuBindings, converted back
            // with ToString.
            StartProcess(processInfo.ToString());
            LastSelectedElement = null;
        }

		public void InvokeScriptContextMenu(object functionInfo)
		{
            CloseCanvasToolTip();

			// The script function string comes straight from the Script binding's Value.
			InvokeScriptFunction(functionInfo.ToString());
			LastSelectedElement = null;
		}

        private async void OpenVideoContextMenu(object videoBinding)
        {
            CloseCanvasToolTip();

            if (videoBinding is BindingNameValue binding)
            {
                // The video opener receives both the binding name and its value.
                await OpenVideo(binding.Name, binding.Value);
            }
            LastSelectedElement = null;
        }

        private void OpenMapPlacemarkContextMenu(object mapPlacemarkId)
        {
            CloseCanvasToolTip();

            // The placemark id is the raw MapPlacemark binding value, passed on as a string.
            OpenMapPlacemark(mapPlacemarkId.ToString());
            LastSelectedElement = null;
        }

        private async void PermitGroundContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Needs a real Tob, not a pseudo one, because the permit call takes Tob. The selection
            // is not cleared afterwards.
            if (LastSelectedElement?.Tob == null)
                return;

            await _schemePlacardsService.PermitPortableGround(LastSelectedElement.Tob);

            // Permitted grounds are reloaded after the change, so permitted-ground state and the
            // placement used by AddGroundPlacardContextMenu reflect it.
            await UpdatePermittedGrounds();
        }
        
        private async void ForbidGroundContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement?.Tob == null)
                return;

            // Same flow as permitting, followed by the same reload.
            await _schemePlacardsService.ForbidPortableGround(LastSelectedElement.Tob);

            await UpdatePermittedGrounds();
		}
        
        private async void AddParentBindingFromClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Needs both a selected element and clipboard text that Tob.TryParse accepts;
            // otherwise it returns silently.
            if (LastSelectedElement == null || !Tob.TryParse(Clipboard.GetText(), out var parentTob))
                return;

            // Binds a pseudo Tob created from the element, not element.Tob.
            await AddOrUpdateParentBinding(LastSelectedElement.CreatePseudoTob(), parentTob);
        }

        private async void AddMainTmBindingFromClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Clipboard text must parse as a TmAddr. The main binding is added or replaced, while
            // the extra-binding handler below only adds.
            if (LastSelectedElement == null || !TmAddr.TryParse(Clipboard.GetText(), out var addr))
                return;

            await AddOrUpdateMainTmBinding(LastSelectedElement.CreatePseudoTob(), addr);
        }

        private async void AddExtraTmBindingFromClipboardContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement == null || !TmAddr.TryParse(Clipboard.GetText(), out var addr))
                return;

            // Uses the same guards and pseudo Tob as the main-binding handler, but calls
            // AddExtraTmBinding.
            await AddExtraTmBinding(LastSelectedElement.CreatePseudoTob(), addr);
        }

        private async void RequestTopologyVoltageTraceContextMenu(object a)
        {
            CloseCanvasToolTip();

            // Uses the same Tob guard as AddContextMenuTopology. The three trace handlers differ
            // only in the TmTopologyTraceType they pass.
            if (LastSelectedElement?.Tob == null)
                return;

            await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.Voltage);
        }
        
        private async void RequestTopologyGroundTraceContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement?.Tob == null)
                return;

            // Requests a trace of type Ground for the selected element.
            await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.Ground);
        }
        
        private async void RequestTopologyAdjacentSectionContextMenu(object a)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement?.Tob == null)
                return;

            // Requests a trace of type AdjacentSection for the selected element.
            await RequestTopologyTrace(LastSelectedElement, TmTopologyTraceType.AdjacentSection);
        }

        private void OpenChartContextMenu(object a)
        {
            // These three shell openers skip CloseCanvasToolTip and may pass a null address when
            // there is no selection or no main address.
            _shell.OpenChartInNewTab(LastSelectedElement?.MainTmAddr);

            LastSelectedElement = null;
        }

        private void OpenEventsArchiveContextMenu(object a)
        {
            // Passes the main address, possibly null, to the events archive opener.
            _shell.OpenEventsArchiveInNewTab(LastSelectedElement?.MainTmAddr);

            LastSelectedElement = null;
        }
        
        private async void OpenReportContextMenu(object a)
        {
            // The only awaited call of the three; the selection is cleared once it completes.
            await _shell.OpenReportInNewTab(LastSelectedElement?.MainTmAddr);

            LastSelectedElement = null;
        }

        private void ClearContextMenu()
        {
            // Empties the menu and forgets the selected element together.
            ContextMenu.Clear();
            LastSelectedElement = null;
        }

        private void AddContextMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = default)
        {
            // This helper and its parameter variant set BelbenoGlyph, while the Telerik variants
            // set Glyph instead; the icon font depends on which helper is used.
            ContextMenu.Add(new CommandItem { DisplayName = name, Command = command, IsEnabled = isEnabled, BelbenoGlyph = glyph });
        }

        private void AddContextMenuItemTelerikIcon(string name, ICommand command, bool isEnabled, char glyph)
        {
            // Sets Glyph, not BelbenoGlyph, and has no parameter defaults.
            ContextMenu.Add(new CommandItem { DisplayName = name, Command = command, IsEnabled = isEnabled, Glyph = glyph });
        }

        private void AddContextMenuItemWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = default)
        {
            // Same as AddContextMenuItem plus a CommandParameter, which reaches the handler as its
            // object argument.
            ContextMenu.Add(new CommandItem { DisplayName = name, Command = command, CommandParameter = commandParameter, IsEnabled = isEnabled, BelbenoGlyph = glyph });
        }

        private void AddContextMenuItemTelerikIconWithParameter(string name, ICommand command, object commandParameter, bool isEnabled = true, char glyph = default)
        {
            // Combines Glyph with a CommandParameter; the bindings menu uses it for tag lists,
            // scripts and map placemarks.
            ContextMenu.Add(new CommandItem { DisplayName = name, Command = command, CommandParameter = commandParameter, IsEnabled = isEnabled, Glyph = glyph });
        }

        private void AddContextMenuSeparator()
        {
            // Separators carry no command and no text.
            ContextMenu.Add(new SeparatorItem { });
        }

        //Дополнительное контекстное меню

        private void AddExtraContextMenuItem(string name, ICommand command, bool isEnabled = true, char glyph = default)
        {
            // ExtraContextMenu is a separate collection that receives items of the same kinds as
            // ContextMenu.
            ExtraContextMenu.Add(new CommandItem { DisplayName = name, Command = command, IsEnabled = isEnabled, BelbenoGlyph = glyph });
        }

        private void AddExtraContextMenuSeparator()
        {
            ExtraContextMenu.Add(new SeparatorItem { });
        }

        /// <summary>
        /// Toggle items always start unchecked. CoerceInputHook passes the requested state to the
        /// callback and then returns it unchanged, so each click is accepted as requested after the
        /// callback has run.
        /// </summary>
        private void AddExtraContextMenuToggleItem(string name, Action<bool> callback)
        {
            ExtraContextMenu.Add(new CheckableItem(isChecked: false)
            {
                DisplayName = name,
                CoerceInputHook = (isChecked) =>
                {
                    callback(isChecked);
                    return isChecked;
                },
            });
        }

		#endregion Команды и методы для контекстного меню

		/// <summary>
		/// Polling restarts each time the document is activated again.
		/// </summary>
		public override PollingStartApproach PollingStartApproach => PollingStartApproach.RestartAfterDocumentActivation;

		/// <summary>
		/// SchemeContext is the type reported for this document's serializable context.
		/// </summary>
		public override Type SerializableContextType => typeof(SchemeContext);


		#region IDocument

		/// <summary>
		/// The private setter returns early when the value is unchanged. Otherwise it raises
		/// DocumentFriendlyName as well as SchemeId, so anything bound to the friendly name
		/// re-reads it whenever the id changes.
		/// </summary>
		public int SchemeId
		{
			get => _schemeId;
			private set
			{
				if (_schemeId == value)
					return;

				_schemeId = value;
				NotifyOfPropertyChange("DocumentFriendlyName");
				NotifyOfPropertyChange(() => SchemeId);
			}
		}

		public Guid DocumentId
		{
			// Guid equality decides the change check, so assigning an equal id raises nothing.
			get => _documentId;
			private set
			{
				if (_documentId == value)
					return;

				_documentId = value;
				NotifyOfPropertyChange(() => DocumentId);
			}
		}

		public string DocumentName
		{
			get => _documentName;
			private set
			{
				// Ordinal comparison means a change in letter case counts as a change, and null
				// replaced by null raises nothing.
				if (String.Equals(_documentName, value, StringComparison.Ordinal))
					return;

				_documentName = value;
				NotifyOfPropertyChange(() => DocumentName);
			}
		}

		public int? DocGroupId
		{
			get => _docGroupId;
			private set
			{
				// Nullable comparison: null to null is treated as no change, while null to 5 or 5
				// to null notifies.
				if (_docGroupId == value)
					return;

				_docGroupId = value;
				NotifyOfPropertyChange(() => DocGroupId);
			}
		}

		public int PageId
		{
			// Assigning the current page id raises no PageId notification.
			get => _pageId;
			private set
			{
				if (_pageId == value)
					return;

				_pageId = value;
				NotifyOfPropertyChange(() => PageId);
			}
        }

        #endregion IDocument
    }
}
