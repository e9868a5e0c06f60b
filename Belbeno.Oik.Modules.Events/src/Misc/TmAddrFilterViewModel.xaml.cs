/*
 * Holds the address criteria entered in TmAddrFilterView (address type, channel, RTU, point) and
 * turns them into a single filter descriptor in the grid's composite filter collection. Setup
 * supplies that collection, and CreateView builds one cached view bound to this model. OnApply
 * adds the descriptor or moves it to the end, and OnDisable removes it; both then set
 * View.IsActive. The descriptor is created once and reused, so Contains and Remove find the same
 * instance. Its predicate reads the current field values each time it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using AppBaseNs.Interfaces;
using Belbeno.Oik.Tm.Interfaces;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Tin.Core;

namespace Belbeno.Oik.Modules.Events.Misc
{
	/// <summary>
	/// Модель представления элемента управления с возможностью задавать фильтрацию документа журнала событий телесигнализации по адресу ТУ-ТС.
	/// </summary>
	public class TmAddrFilterViewModel : ModelBase
	{
		private CompositeFilterDescriptorCollection _targetCollection;
		private TmAddrFilterView _view;

		/// <summary>
		/// Целевая коллекция, которая принимает дескриптор фильтра.
		/// </summary>
		protected CompositeFilterDescriptorCollection TargetCollection
		{
			get { return _targetCollection; }
			private set
			{
				if (Equals(_targetCollection, value)) return;
				_targetCollection = value;
				OnPropertyChanged(() => TargetCollection);
			}
		}

		/// <summary>
		/// Представление.
		/// </summary>
		protected TmAddrFilterView View
		{
			get { return _view; }
			private set
			{
				if (Equals(_view, value)) return;
				_view = value;
				OnPropertyChanged(() => View);
			}
		}

		private TmaType _tmaType;
		private ushort? _channel;
		private ushort? _rtu;
		private ushort? _point;
		/// <summary>
		/// Created lazily by EnsureFilterDescriptor and never replaced; the collection checks
		/// depend on this instance staying the same.
		/// </summary>
		private FilterDescriptorBase _filterDescriptor;

		/// <summary>
		/// Тип адреса.
		/// </summary>
		public TmaType TmaType
		{
			get { return _tmaType; }
			set
			{
				if (_tmaType == value) return;
				SetPropertyValue(ref _tmaType, value, () => TmaType);
				OnPropertyChanged(() => TmaType);
			}
		}

		/// <summary>
		/// Канал.
		/// </summary>
		public ushort? Channel
		{
			get { return _channel; }
			set
			{
				if (Equals(_channel, value)) return;
				SetPropertyValue(ref _channel, value, () => Channel);
				OnPropertyChanged(() => Channel);
			}
		}

		/// <summary>
		/// КП.
		/// </summary>
		public ushort? Rtu
		{
			get { return _rtu; }
			set
			{
				if (Equals(_rtu, value)) return;
				SetPropertyValue(ref _rtu, value, () => Rtu);
				OnPropertyChanged(() => Rtu);
			}
		}

		/// <summary>
		/// Номер.
		/// </summary>
		public ushort? Point
		{
			get { return _point; }
			set
			{
				if (Equals(_point, value)) return;
				SetPropertyValue(ref _point, value, () => Point);
				OnPropertyChanged(() => Point);
			}
		}

		/// <summary>
		/// Возможные типы адреса.
		/// </summary>
		public IEnumerable<EnumMemberViewModel> TmaTypes
		{
			get { return EnumDataSource.FromType<TmaType>(); }
		}

		/// <inheritdoc />
		public TmAddrFilterViewModel()
		{
		}

		/// <summary>
		/// Задаёт параметры инициализации.
		/// </summary>
		/// <param name="targetCollection">Целевая коллекция дескрипторов фильтров.</param>
		public void Setup(CompositeFilterDescriptorCollection targetCollection)
		{
			TargetCollection = targetCollection;
		}

		public IFilteringControl CreateFilteringControl()
		{
			return CreateView();
		}

		public TmAddrFilterView CreateView()
		{
			// Later calls return the cached view, so the grid and OnApply/OnDisable always work
			// with the same view.
			if (View != null) return View;
			var view = new TmAddrFilterView();
			view.SetModel(this);
			View = view;
			return View;
		}

		public void OnFilteringControlPrepare(Telerik.Windows.Controls.GridViewColumn column)
		{
		}

		private FilterDescriptorBase EnsureFilterDescriptor()
		{
			return _filterDescriptor ?? (_filterDescriptor = CreateFilterDescriptor());
		}

		protected virtual FilterDescriptorBase CreateFilterDescriptor()
		{
			// The expression captures this model rather than copies of the values, so edits to the
			// fields apply the next time the grid filters.
			var descriptor = new FilterDescriptor<object>
			{
				FilteringExpression = ev => IsConform(ev)
			};
			return descriptor;
		}

		protected virtual bool IsConform(object item)
		{
			// Raw events and both proxy kinds are unwrapped to their TmEvent; any other item type
			// is filtered out.
			switch (item)
			{
				case TmEvent tmEvent: return IsConform(tmEvent);
				case AppBaseNs.TmServices.TmEventProxy tmEventProxy: return IsConform(tmEventProxy.Event);
				case AppBaseNs.TmServices.TmUnionEventProxy tmUnionEventProxy: return IsConform(tmUnionEventProxy.TmEvent);
				default: return false;
			}
		}

		private bool IsConform(TmEvent ev)
		{
			if (ev == null) return false;
			// TmaType.None accepts any address type; otherwise the two enums are compared by their
			// integer values.
			if (_tmaType != TmaType.None && (int)_tmaType != (int)ev.TmAddrType) return false;
			// A null or zero RTU or point means any value, while a channel counts whenever it is
			// set, so channel 0 can still be filtered. Example: Channel=0, Rtu=null, Point=5 keeps
			// only events with channel 0 and point 5, with any RTU.
			var rtu = _rtu ?? 0;
			var point = _point ?? 0;
			if (_channel.HasValue || rtu > 0 || point > 0)
			{
				// The address is decoded only when at least one part has to be compared.
				TmAddr.DecodeTma(ev.TmAddrTma, out ushort ch, out ushort rt, out ushort pt);
				if (_channel.HasValue && _channel.Value != ch) return false;
				if (rtu > 0 && rtu != rt) return false;
				if (point > 0 && point != pt) return false;
			}

			return true;
		}

		protected virtual bool IsValidFilter()
		{
			// Accepts the same criteria IsConform checks; with none of them set the filter would
			// match everything, and OnApply then does nothing.
			return _tmaType != TmaType.None || _channel.HasValue || (_rtu ?? 0) > 0 || (_point ?? 0) > 0;
		}

		internal void OnApply()
		{
			if (!IsValidFilter()) return;
			var descriptor = EnsureFilterDescriptor();
			// The Remove/Add pair changes the collection, so the grid filters again with the
			// current values.
			if (!TargetCollection.Contains(descriptor))
				TargetCollection.Add(descriptor);
			else
			{
				//  Перемещает элемент в конец коллекции
				TargetCollection.Remove(descriptor);
				TargetCollection.Add(descriptor);
			}

			// Expects CreateView to have run already, since View is only assigned there.
			View.IsActive = true;
		}

		internal void OnDisable()
		{
			// Disable works whether or not a filter is valid; the entered values stay, so a later
			// Apply reuses them.
			var descriptor = EnsureFilterDescriptor();
			if (TargetCollection.Contains(descriptor))
				TargetCollection.Remove(descriptor);
			View.IsActive = false;
		}
	}
}
