/*
 * Loads a scheme document into this view model and handles breaker actions from the element
 * context menu. Loading checks the drawing library and the document id, fetches the document
 * record, builds a Scene from its JSON content, then runs bindings, telemetry, customizations and
 * live data in a fixed order before storing the scene in _scene, attaching change handlers and
 * filling the page list. Edit mode skips live telemetry and subscribes only to TobChanged. The
 * breaker handlers act on LastSelectedElement and clear it once their action finishes.
 */
using Caliburn.Micro;
using Belbeno.Oik.Modules.Scheme.Interfaces;
using Belbeno.Oik.Modules.Scheme.Model;
using Svg;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using AppBaseNs.DataPresentation;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Scheme.SchemeModel;
using Belbeno.Oik.Tm.Interfaces;
using Belbeno.Oik.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using WpfPoint = System.Windows.Point;
using System.IO;

namespace Belbeno.Oik.Modules.Scheme.Documents.Scheme
{
    public sealed partial class SchemeDocumentViewModel : Document, ISchemeDocument
    {
        private async Task HandleCanChangeDocIdAsync(VarKey newId, object documentContext)
        {
            switch (GraphicsUtil.GetApiStatus())
            {
                case GraphicsUtil.ApiStatus.DllNotFound:
                    throw new Exception("Не загружена библиотека отрисовки схемы");
                case GraphicsUtil.ApiStatus.EntryPointNotFound:
                    throw new Exception("Некорректная библиотека отрисовки схемы");
                case GraphicsUtil.ApiStatus.BadImageFormat:
                    throw new Exception("Некорректная разрядность библиотеки отрисовки схемы");
            }

            // A null newId makes the comparison false, so a missing id throws here as well as a
            // non-Guid one.
            if (!(newId?.Type == VarKeyType.Guid))
                throw new Exception("Некорректный идентификатор документа");
            DocumentId = newId.GuidValue;
            var doc = await DocumentHelper.Create(DocumentType.Scheme).GetDto<DocumentSchemeDto>(DocumentId);
            SchemeId = doc.SchemeId;
            DocGroupId = doc.GroupId;

            // Without a SchemeContext every page and highlight field is reset, so no highlight
            // target from an earlier context stays set.
            if (documentContext is SchemeContext schemeContext)
            {
                PageId = schemeContext.PageId ?? 0;
                IsEditMode = schemeContext.IsEditMode;
                _tmAddrToHighlight = schemeContext.TmAddrToHighlight;
                _elementToHighlight = schemeContext.ElementToHighlight ?? 0;
                _elementNameToHighlight = schemeContext.ElementNameToHighlight;
            }
            else
            {
                PageId = 0;
                IsEditMode = false;
                _tmAddrToHighlight = null;
                _elementToHighlight = 0;
                _elementNameToHighlight = string.Empty;
            }

            var pageList = new List<string>();
            Scene scene;
            try
            {
                // Scene fills pageList through the ref parameter; that list later becomes Pages.
                scene = new Scene(SchemeId, doc.JsonContent, PageId, ref pageList, SchemeSettings, Logger);
            }
            catch (SchemeParserException ex)
            {
                // Only parser errors are logged and rewrapped with their message; any other
                // exception from Scene propagates unchanged.
                Logger.Error(ex, "Ошибка загрузки схемы");
                throw new Exception("Ошибка загрузки схемы: " + ex.Message);
            }

            // боковые экраны
            InitializeSideScreens();

            await ReloadWidgets();

            await InitializeScript(scene);

            PrepareSchemeExtraInfo(doc.ExtraInfo);

            scene.IsInModel = await _infr.DbService.IsSchemeInCimModel(SchemeId);

            scene.InitTobs();

            scene.IsEditMode = IsEditMode;

            BusyContent = "Загружается номенклатура данных...";

            // Deferral applies only in view mode; when it is on, UpdateTelemetryInfo is skipped
            // here and started at the very end, after the busy state is cleared.
            var deferTelemetryInfoUpdate =
                _deferTelemetryInfoUpdate &&
                !IsEditMode;

            await LoadBindings(scene);
            if (!deferTelemetryInfoUpdate)
                await UpdateTelemetryInfo(scene);

            UpdateModelInfo(scene);

            await UpdateSchemeCustomizations(scene);

            // Runs after the customizations have been loaded into the scene.
            scene.UpdateElementsWithCustomizations();

            BusyContent = "Загружаются текущие данные...";

            // In edit mode only permitted grounds are loaded; in view mode telemetry sets are
            // created first, then telemetry, topology and placards load concurrently before Tobs
            // and script updates are applied.
            if (IsEditMode)
            {
                await UpdatePermittedGrounds(scene);
            }
            else
            {
                await CreateTelemetrySets(scene);

                await Task.WhenAll(
                    UpdateTelemetry(scene),
                    UpdateModelTopology(scene),
                    UpdatePlacards(scene));

                scene.UpdateElementsWithTobs();

                scene.InvokeScriptUpdate();
            }

            scene.UpdateElementsWithTmAnalogsAndAccums();

            UpdateNavigatorSizeBasedOnScene(scene);

            // An override replaces an interval only when it is positive; zero or negative keeps
            // the current value.
            if (scene.OverridenUpdateInterval > 0)
                MainUpdateInterval = scene.OverridenUpdateInterval;
            if (scene.OverridenTickInterval > 0)
                ScriptTickInterval = scene.OverridenTickInterval;

            // The scene is published only after every loading step has succeeded; a throw above
            // leaves _scene unchanged.
            _scene = scene;

            ResetViewCoordsAtStartup();

            ContentLoadedEvent.RaiseOnUIThread();

            if (IsEditMode)
            {
                _scene.TobChanged.AddHandler(SceneTobChanged);
            }
            else
            {
                _scene.TmStatusChanged.AddHandler(SceneTmStatusChanged);
                _scene.TmAnalogChanged.AddHandler(SceneTmAnalogChanged);
                _scene.TmAccumChanged.AddHandler(SceneTmAccumChanged);
                _scene.TobChanged.AddHandler(SceneTobChanged);
            }

            // Falls back to the scene title when the document record has no name.
            DocumentName = doc.Name ?? _scene.Title;
            DisplayName = DocumentName;
            if (IsEditMode)
                DisplayName = DisplayName + " — редактирование";

            Pages.Clear();
            // Each page gets its list index, and the page whose index equals PageId is marked
            // current; for example PageId 0 selects the first page.
            pageList.ForEach((name, idx) => Pages.Add(new SchemePage(idx, name, idx == PageId)));

            PrepareBindingsModesButtons();

            BuildExtraContextMenu();

            CanUserEditScheme = await CanEditScheme();

            NotifyOfPropertyChange(() => IsEditMode);
            NotifyOfPropertyChange(() => Pages);
            NotifyOfPropertyChange(() => IsPagesTabVisible);
            NotifyOfPropertyChange(() => IsScriptEditorAvailable);
            NotifyOfPropertyChange(() => IsScriptLogViewerAvailable);
            NotifyOfPropertyChange(() => HasTelemetry);
            NotifyOfPropertyChange(() => IsAckEnabled);

            IsBusy = false;
            IsContainerVisible = true;

            if (deferTelemetryInfoUpdate)
                StartDeferredTelemetryInfoUpdate(scene);
        }

        /// <summary>
        /// Records a breaker switching event as a fraction of the breaker's nominal interrupting
        /// current.
        /// </summary>
        private async Task InputBreakerSwitch()
        {
            if (AreMouseActionsDisabled)
                return;
            if (LastSelectedElement == null)
                return;

            // The nominal current comes from the telemetry-parameter binding with this exact name.
            var nominalCurrentText = LastSelectedElement?.Bindings.FirstOrDefault(b =>
                b.BindingType == TobBindingType.TelemetryParam && b.Name == "Iо ном, кА")?.Value;
            var nominalCurrent = 0f;
            if (!StringUtil.TryParseFloat(nominalCurrentText, ref nominalCurrent))
            {
                await PrepareModalService().AlertAsync(
                    "Операция невозможна, не задан номинальный ток отключения выключателя");
                return;
            }

            // This guard keeps the division below from dividing by zero.
            if (nominalCurrent == 0)
            {
                await PrepareModalService().AlertAsync(
                    "Операция невозможна, номинальный ток отключения выключателя указан нулевым");
                return;
            }

            var switchingCurrent = float.MinValue;
            if (await PrepareModalService().TryPromptFloatAsync(
                    val => { switchingCurrent = val; },
                    "Введите ток переключения (в кА)",
                    "Ввести информацию о переключении",
                    nominalCurrent, 2))
            {
                // The stored value is a ratio, not kiloamperes: 12.5 kA entered for a 25 kA
                // breaker is stored as 0.5.
                await _infr.DbService.AddBreakerSwitch(
                    LastSelectedElement.TobOrPseudo,
                    switchingCurrent / nominalCurrent);
                ShowToast("Информация о переключении добавлена");
                // Clearing the selection happens only after a confirmed prompt; a cancelled prompt
                // keeps the element selected.
                LastSelectedElement = null;
            }
        }

        /// <summary>
        /// Opens the alarms of the selected element's main analog, passing UpdateTelemetryInfo as
        /// the callback, then clears the selection.
        /// </summary>
        private async void ResetAcknowledgedBreaker_Click(object sender, EventArgs e)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement != null)
            {
                await _tmAnalogService.OpenAlarms(LastSelectedElement.MainTmAnalog, UpdateTelemetryInfo);
                LastSelectedElement = null;
            }
        }

        /// <summary>
        /// Opens the technical parameters of the selected element's main analog with
        /// UpdateTelemetryInfo as the callback, then clears the selection.
        /// </summary>
        private async void AnalogTechParamsBreaker_Click(object sender, EventArgs e)
        {
            CloseCanvasToolTip();

            if (LastSelectedElement != null)
            {
                await _tmAnalogService.UpdateAnalogTechParameters(LastSelectedElement.MainTmAnalog, UpdateTelemetryInfo);
                LastSelectedElement = null;
            }
        }
    }
}
