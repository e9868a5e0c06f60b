/*
 * Keeps the widgets over a canvas document as WidgetProxy items and maps points between document
 * and screen with the owner's scale and offset. Turning design mode on snapshots each widget's
 * corner, offsets, link type and anchor. Drops in design mode add or move widgets. Exit with save
 * commits each place against the canvas size; exit without save removes the dropped-in widgets and
 * restores the snapshot. Both exits end by re-placing all items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AppBaseNs.Interfaces;
using Tin.Core;

namespace AppBaseNs.UiServices
{
	/// <summary>The canvas document a widgets screen lies over: its scale, its offset on screen and its canvas size.</summary>
	public interface IWidgetsScreenOwner
	{
		double DocumentScale { get; }
		Point DocumentOffset { get; }
		double CanvasWidth { get; }
		double CanvasHeight { get; }
	}

	/// <summary>
	/// The widgets laid over a canvas document. Widgets linked to a document point follow the
	/// document's pan and zoom. In design mode widgets are moved and dropped in; leaving it with save
	/// keeps the new places, without save puts back the places held when design mode began.
	/// </summary>
	public partial class WidgetsScreen : ModelBase, IWidgetsScreen
	{
		private bool _isDesignMode;
		/// <summary>
		/// Null outside design mode; each entry holds what TakeDesignSnapshot read for one widget,
		/// enough to put it back.
		/// </summary>
		private List<(WidgetProxy item, Corner corner, double x, double y, WidgetLinkType linkType, double anchorX, double anchorY)> _designSnapshot;

		public IWidgetsScreenOwner Owner { get; }

		public ObservableCollection<WidgetProxy> Items { get; } = new();

		public WidgetsScreen(IWidgetsScreenOwner owner)
		{
			Owner = owner;
		}

		public bool IsDesignMode
		{
			get => _isDesignMode;
			set
			{
				// Setting true while already in design mode returns here, so the first snapshot is
				// not overwritten.
				if (value == _isDesignMode) return;
				// Taken before the flag flips, so it holds the places from before any design-mode
				// move.
				if (value) TakeDesignSnapshot();
				SetPropertyValue(ref _isDesignMode, value);
			}
		}

		public void ExitDesignModeWithSave()
		{
			foreach (var item in Items)
				item.UpdateAfterDesign(Owner.CanvasWidth, Owner.CanvasHeight);
			_designSnapshot = null;
			IsDesignMode = false;
			UpdateAppearance();
		}

		public void ExitDesignModeWithoutSave()
		{
			if (_designSnapshot != null)
			{
				// Widgets missing from the snapshot were dropped in during design mode; ToList
				// copies them first, since removing from Items while enumerating it would throw.
				var kept = _designSnapshot.Select(s => s.item).ToHashSet();
				foreach (var added in Items.Where(it => !kept.Contains(it)).ToList())
					Items.Remove(added);
				foreach (var s in _designSnapshot)
				{
					s.item.Document.LinkType = s.linkType;
					s.item.Document.SetCanvasOffset(s.corner, s.x, s.y);
					s.item.AnchorDocumentX = s.anchorX;
					s.item.AnchorDocumentY = s.anchorY;
				}
				_designSnapshot = null;
			}
			IsDesignMode = false;
			UpdateAppearance();
		}

		private void TakeDesignSnapshot()
		{
			_designSnapshot = Items.Select(it =>
			{
				it.Document.GetCanvasOffset(out var corner, out var x, out var y);
				return (it, corner, x, y, it.Document.LinkType, it.AnchorDocumentX, it.AnchorDocumentY);
			}).ToList();
		}

		/// <summary>Re-places every widget after the document was panned or zoomed.</summary>
		public void UpdateAppearance()
		{
			foreach (var item in Items)
				item.UpdateAppearance();
		}

		public Point ToScreenCoords(Point documentPoint)
		{
			var scale = Owner.DocumentScale;
			var offset = Owner.DocumentOffset;
			// E.g. scale 2 and offset (10, 5) turn document point (3, 4) into (16, 13).
			return new Point(documentPoint.X * scale + offset.X, documentPoint.Y * scale + offset.Y);
		}

		public Point CalculateDocumentPointForWidgetCenter(IOverlayDocument document)
		{
			var center = document.GetCanvasPointOfWidgetCenter(Owner.CanvasWidth, Owner.CanvasHeight);
			var scale = Owner.DocumentScale;
			var offset = Owner.DocumentOffset;
			// Inverse of ToScreenCoords: with scale 2 and offset (10, 5), a centre at (16, 13)
			// maps back to (3, 4).
			return new Point((center.X - offset.X) / scale, (center.Y - offset.Y) / scale);
		}

		public void OnItemLinkTypeChanged(WidgetProxy item)
		{
			item.UpdateAppearance();
		}

		#region IWidgetsReceiver: widgets dropped on the document in design mode

		public void OnDragEnter(object sender, DragEventArgs e) => SetDragEffects(e);

		public void OnDragOver(object sender, DragEventArgs e) => SetDragEffects(e);

		public void OnDragLeave(object sender, DragEventArgs e) { }

		public void OnDrop(object sender, DragEventArgs e)
		{
			var document = GetDraggedWidget(e);
			if (document == null) return;

			// A widget already on the screen is only moved; a new document gets its own proxy.
			var item = Items.FirstOrDefault(it => it.Document == document);
			if (item == null)
			{
				item = new WidgetProxy(this, document);
				Items.Add(item);
			}

			var point = e.GetPosition(sender as IInputElement);
			// Centred on the drop point, then pulled inside the canvas; only then is the anchor
			// recomputed, so the widget follows pan and zoom from its final place.
			document.SetCanvasOffsetAsTopLeftByCenter(point.X, point.Y);
			document.CoerceCanvasOffsetAsTopLeft(Owner.CanvasWidth, Owner.CanvasHeight);
			item.UpdateAnchorDocumenPoint();
			e.Effects = DragDropEffects.Move;
			e.Handled = true;
		}

		private void SetDragEffects(DragEventArgs e)
		{
			e.Effects = GetDraggedWidget(e) != null ? DragDropEffects.Move : DragDropEffects.None;
			e.Handled = true;
		}

		private IOverlayDocument GetDraggedWidget(DragEventArgs e)
		{
			// Outside design mode no drag is recognised, so every drop is refused.
			if (!IsDesignMode) return null;
			return e.Data.GetDataPresent(typeof(IOverlayDocument))
				? e.Data.GetData(typeof(IOverlayDocument)) as IOverlayDocument
				: e.Data.GetFormats().Select(f => e.Data.GetData(f)).OfType<IOverlayDocument>().FirstOrDefault();
		}

		#endregion
	}
}
