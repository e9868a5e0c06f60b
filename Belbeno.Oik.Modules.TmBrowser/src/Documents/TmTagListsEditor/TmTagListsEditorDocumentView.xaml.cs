/*
 * Code-behind for a view with three tag grids that tries to keep selection in only one grid at a
 * time: selecting rows in one grid clears the other two. A drop onto any grid starts a short
 * window during which any new selection is cleared everywhere. The clearing is also queued on the
 * UI thread. GetSelectedTmTags reads from whichever grid still has a selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro; // для BeginOnUIThread
using Belbeno.Oik.Modules.TmBrowser.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;
using Telerik.Windows.DragDrop;

namespace Belbeno.Oik.Modules.TmBrowser.Documents.TmTagListsEditor
{
    public partial class TmTagListsEditorDocumentView : ITmTagListsEditorDocumentView
    {
        /// <summary>
        /// Length of the window after a drop during which new selections are cleared instead of
        /// kept.
        /// </summary>
        private static readonly TimeSpan SelectionMuteAfterDrop = TimeSpan.FromMilliseconds(200);

        private readonly RadGridView[] _grids;
        private DateTime _selectionMutedUntil = DateTime.MinValue;
        /// <summary>
        /// Set while grids are being cleared, so the SelectionChanged events raised by those clears
        /// are ignored instead of re-entering the handler.
        /// </summary>
        private Boolean _isSyncingSelection;

        public TmTagListsEditorDocumentView()
        {
            InitializeComponent();

            _grids = new[] { GridViewStatuses, GridViewAnalogs, GridViewAccums };

            foreach (var grid in _grids)
            {
                grid.SelectionChanged += OnGridSelectionChanged;
                DragDropManager.AddDropHandler(grid, OnGridDrop);
            }
        }

        public IReadOnlyCollection<TmTag> GetSelectedTmTags()
        {
            // Grid order decides ties: if several grids have selections, statuses win, then
            // analogs, then accums.
            var activeGrid = _grids.FirstOrDefault(grid => grid.SelectedItems.Count > 0);
            return activeGrid != null
                ? activeGrid.SelectedItems.Cast<TmTag>().ToList()
                : Array.Empty<TmTag>();
        }

        private void OnGridSelectionChanged(Object sender, SelectionChangeEventArgs e)
        {
            if (_isSyncingSelection) return;
            if (sender is not RadGridView sourceGrid) return;
            // Changes that only remove items, such as those caused by clearing, need no syncing.
            if (e.AddedItems.Count == 0) return;

            if (DateTime.UtcNow < _selectionMutedUntil)
            {
                ClearSelectionInAllGrids();
                return;
            }

            ClearSelectionInAllGrids(exceptGrid: sourceGrid);
        }

        private void OnGridDrop(Object? sender, DragEventArgs e)
        {
            _selectionMutedUntil = DateTime.UtcNow + SelectionMuteAfterDrop;

            // Queued rather than run now, so the clear happens after the current drop handling
            // returns.
            Execute.BeginOnUIThread(() => ClearSelectionInAllGrids());
        }

        private void ClearSelectionInAllGrids(RadGridView? exceptGrid = null)
        {
            _isSyncingSelection = true;
            try
            {
                foreach (var grid in _grids)
                {
                    if (grid == exceptGrid) continue;
                    grid.SelectedItems.Clear();
                }
            }
            finally
            {
                _isSyncingSelection = false;
            }
        }
    }
}
