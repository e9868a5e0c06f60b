/*
 * Provides a single-tile button widget that lists the CIM schemes from the database service as
 * context-menu entries and opens the chosen one in a new shell tab. On initialization it starts an
 * asynchronous load without waiting for it. The load fills the menu with one command per scheme,
 * sorted by name, and each command opens its scheme by id.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Belbeno.Oik.Modules.GeneralWidgets.Interfaces;
using System.Windows.Input;
using Tin.Core.Commands;
using ContextMenuNs = AppBaseNs.UiBlocks.ContextMenuNs;
using Telerik.Windows.Controls;
using System.Linq;
using AppBaseNs.Interfaces;
using AppBaseNs.DataServices;
using AppBaseNs.Ui.Widgets;

namespace Belbeno.Oik.Modules.GeneralWidgets.Widgets.OpenDocument.OpenDocument
{
    [Widget(FactoryId = FactoryIds.OpenCimSchemeWidget, DocumentType = typeof(IOpenCimSchemeWidget),
        FactoryName = "CIM-схемы (тест)", Glyph = '\xE900', GroupId = 15)]
    [ViewType(typeof(OpenCimSchemeWidgetView))]
    [Export(typeof(IOpenCimSchemeWidget)), PartCreationPolicy(CreationPolicy.NonShared)]
    public sealed class OpenCimSchemeWidgetViewModel : ButtonBase, IOpenCimSchemeWidget
    {
        private readonly IInfrastructure _infr;
        private readonly IShell _shell;

        public override TileType TileType
        {
            get => TileType.Single;
        }

        public override Cursor Cursor => Cursors.Hand;
        
        /// <summary>
        /// This is a getter-only property, so the view always binds to the same collection
        /// instance. Each load refills that instance rather than replacing it.
        /// </summary>
        public IObservableCollection<ContextMenuNs.ItemBase> DocumentsContextMenu { get; } = new BindableCollection<ContextMenuNs.ItemBase>();


        [ImportingConstructor]
        public OpenCimSchemeWidgetViewModel(IInfrastructure infr, IShell shell)
        {
            _infr = infr;
            _shell = shell;

            Width = 40;
            Height = 40;
        }

        #region Implementation of WidgetBase

        /// <summary>
        /// Adds nothing in this step of building the editor model.
        /// </summary>
        protected override void PrepareGroupsStepOfTheme(WidgetEditorModelBuildingContext context)
        {
        }

        protected override void OnInitialize()
        {
            // The task is discarded, so initialization finishes before the schemes arrive, and any
            // exception from the load is not observed here.
            _ = Load();
        }

        private async Task Load()
        {
            var l = await _infr.DbService.GetCimSchemes();
            // Clearing happens after the await, so a repeated load replaces the entries instead of
            // appending duplicates.
            DocumentsContextMenu.Clear();
            DocumentsContextMenu.AddRange(l.OrderBy(dto => dto.name).Select(dto =>
            {
                // The lambda captures this dto, so each item's command opens its own scheme id and
                // not the id of the last scheme.
                var mi = new ContextMenuNs.CommandItem
                {
                    DisplayName = dto.name,
                    Command = new RelayCommand(_ => OpenInNewTab(dto.id))
                };

                return mi;
            }));
        }
        #endregion

        private void OpenInNewTab(Guid docId)
        {
            _shell.OpenDocumentInNewTab(docId, DocumentType.CimScheme, null, false);
        }
    }
}
