using System.Threading.Tasks;
using System.Windows;
using Tin.Core;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using Caliburn.Micro;

namespace AppBaseNs.UiBlocks.ShellSplit
{
	/// <summary>
	/// Менеджер отображения центральной части Shell
	/// </summary>
	internal class SplitManager : ModelBase
	{
		/// <summary>
		/// конструктор
		/// </summary>
		/// <param name="owner">Родительская Shell</param>
		public SplitManager(ShellServices.Shell owner)
		{
			_owner = owner;
		}

		/// <summary>
		/// Ссылка на родительскую Shell
		/// </summary>
		private readonly ShellServices.Shell _owner;

		/// <summary>
		/// Текущее содержимое
		/// </summary>
		public IWorkspaceHolderInternal WorkspaceHolder { get; private set; }

		public bool InUse { get { return WorkspaceHolder != null; } }

		public double Width
		{
			get { return SplitWidth.Value; }
			set { SplitWidth = new GridLength(value); }
		}

		public double Height
		{
			get { return SplitHeight.Value; }
			set { SplitHeight = new GridLength(value); }
		}

		public double BandWidth
		{
			// The band runs along the chosen side: for Top and Bottom it is the split height,
			// otherwise the width.
			get { return Side == Sides.Top || Side == Sides.Bottom ? Height : Width; }
			set
			{
				// NaN means no width was given, as in the default of Show, and keeps the current
				// size.
				if (double.IsNaN(value))
					return;
				if (Side == Sides.Top || Side == Sides.Bottom)
					SplitHeight = new GridLength(value);
				else
					SplitWidth = new GridLength(value);
			}
		}

		public Sides Side { get; set; } = Sides.Left;

		public GridLength SplitWidth { get; set; } = new GridLength(300);

		public GridLength SplitHeight { get; set; } = new GridLength(300);

		public void Close() // вызывается извне
		{
			CloseCore(true);
		}

		/// <summary>
		/// Закрывает содержимое сплита
		/// </summary>
		public void CloseCore(bool close)
		{
			if (WorkspaceHolder == null)
				return;
			// While a gentle removal is running the holder is detached without CanClose or
			// Deactivate.
			if (!WorkspaceHolder.InGentleRemovingFromParent)
			{
				if (close)
				{
					// With close the holder is deactivated and detached only after it agrees; a
					// refusal keeps it in the split.
					var closingHolder = WorkspaceHolder;
					var agreed = false;
					closingHolder.CanClose(canClose => {
						if (!canClose)
							return;
						agreed = true;
						closingHolder.Deactivate(true);
					});
					if (!agreed)
						return;
				}
				else
				{
					WorkspaceHolder.Deactivate(false);
				}
			}
			// The owner is notified before the reference is cleared so it still receives the
			// holder.
			_owner.OnWorkspaceHolderRemoved(WorkspaceHolder, WorkspaceOwnerType.ShellSplit);
			WorkspaceHolder.OwnerType = WorkspaceOwnerType.None;
			WorkspaceHolder = null;

			_owner.RedrawSplitLayout();
		}

		/// <summary>
		/// Закрывает переданное содержимое
		/// </summary>
		/// <param name="item">Содержимое, подлежащее закрытию</param>
		private bool TryCloseItem(IWorkspaceHolder item)
		{
			if (!(item is IGuardClose guard))
				return false;

			guard.CanClose(canClose =>
			{
				if (!canClose)
					return;
				item.Deactivate(true);
			});
			return true;
		}

		/// <summary>
		/// Выводит на экран переданный документ
		/// </summary>
		/// <param name="holder"></param>
		/// <param name="preferences"></param>
		public void ShowCore(IWorkspaceHolderInternal holder, WorkspacePreferences preferences = null)
		{
			if (holder == null) return;
			preferences ??= WorkspacePreferences.TailTab;
			try
			{
				// Showing the current holder again does nothing; another holder replaces it only
				// when AllowReplaceSplit is set and the current one agrees to close.
				if (WorkspaceHolder != null)
				{
					if (ReferenceEquals(holder, WorkspaceHolder))
						return;
					if (!preferences.AllowReplaceSplit)
						return;
					CloseCore(true);
					if (WorkspaceHolder != null)
						return;
				}

				if (preferences.Side != Sides.None)
					Side = preferences.Side;
				// Only a band over 55 is taken from preferences, so NaN or small values keep the
				// current size.
				if (preferences.BandWidth > 55)
					BandWidth = preferences.BandWidth;
				WorkspaceHolder = holder;
				WorkspaceHolder.OwnerType = WorkspaceOwnerType.ShellSplit;
				WorkspaceHolder.Activate();
			}
			finally
			{
				// Runs even on early return or exception: a band under 55 is raised to 60 and the
				// layout redrawn.
				if (BandWidth < 55)
					BandWidth = 60;
				_owner.RedrawSplitLayout();
			}
		}

		/// <inheritdoc/>
		public void Show(IWorkspaceHolderInternal holder, Sides side, double bandWidth = double.NaN)
		{
			// Show never replaces an existing split; with another holder already shown the call
			// does nothing.
			var preferences = new WorkspacePreferences {
					AllowReplaceSplit = false,
					Side = side,
					BandWidth = bandWidth};
			ShowCore(holder, preferences);
		}

		/// <summary>
		/// Повернуть по часовй стрелке
		/// </summary>
		public void Rotate()
		{
			// Clockwise: Left, Top, Right, Bottom, Left; any other side is left as is.
			switch (Side)
			{
				case Sides.Left:
					Side = Sides.Top;
					break;
				case Sides.Top:
					Side = Sides.Right;
					break;
				case Sides.Right:
					Side = Sides.Bottom;
					break;
				case Sides.Bottom:
					Side = Sides.Left;
					break;
			}

			_owner.RedrawSplitLayout();
		}

		/// <summary>
		/// Перевернуть противоположную сторону
		/// </summary>
		public void Flip()
		{
			switch (Side)
			{
				case Sides.Left:
					Side = Sides.Right;
					break;
				case Sides.Top:
					Side = Sides.Bottom;
					break;
				case Sides.Right:
					Side = Sides.Left;
					break;
				case Sides.Bottom:
					Side = Sides.Top;
					break;
			}

			_owner.RedrawSplitLayout();
		}

		/// <summary>
		/// Удаляет элемент щадяще (без сохранения).
		/// </summary>
		/// <param name="holder">Элемент для удаления.</param>
		/// <returns>True - если утсройство справилось.</returns>
		public Task<bool> GentleRemoveItemFromParent(IWorkspaceHolder holder)
		{
			var iHolder = (IWorkspaceHolderInternal)holder;
			// Only the holder currently in the split can be removed here; otherwise the result is
			// false.
			if (!ReferenceEquals(iHolder, this.WorkspaceHolder))
				return Task.FromResult(false);
			// The flag makes CloseCore skip CanClose and Deactivate; it is reset in finally even
			// if closing throws.
			iHolder.InGentleRemovingFromParent = true;
			try
			{
				CloseCore(false);
			}
			finally
			{
				iHolder.InGentleRemovingFromParent = false;
			}
			return Task.FromResult(true);
		}
	}
}
