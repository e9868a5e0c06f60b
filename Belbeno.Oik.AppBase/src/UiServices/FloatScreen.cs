/*
 * A floating panel that shows one content object at a time at a position given by four canvas
 * offsets, with one edge used per axis and the other set to NaN. Show replaces the current
 * content, activates it, raises VisibleChangedEvent and plays the view's "Show" animation. Close
 * deactivates the content, clears it, raises the event with false and plays "Hide".
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using AppBaseNs.Interfaces;
using Caliburn.Micro;
using Belbeno.Oik.Utils.Services;
using Tin.Core.Commands;
using Telerik.Windows.Controls.Animation;


namespace AppBaseNs.UiServices
{
	public class FloatScreen : InnerScreen
	{
		private bool _isDesignMode;


		public object Content { get; private set; }
		
		public bool Visible { get; private set; }

		public double CanvasLeft { get => _canvasLeft; set => base.SetPropertyValue(ref _canvasLeft, value); }

		public double CanvasRight { get => _canvasRight; set => base.SetPropertyValue(ref _canvasRight, value); }

		public double CanvasTop { get => _canvasTop; set => base.SetPropertyValue(ref _canvasTop, value); }

		public double CanvasBottom { get => _canvasBottom; set => base.SetPropertyValue(ref _canvasBottom, value); }

		public bool IsDesignMode { get => _isDesignMode; set => base.SetPropertyValue(ref _isDesignMode, value); }

        public bool IsAutoSide { get; set; } = true;

		public bool AllowDragOutOfView { get; set; }

		public ICommand CloseCommand { get; }

		public EventHandlerCollection<bool> VisibleChangedEvent { get; } = new();

		private IFloatScreenView View => base.View as IFloatScreenView;

		public bool UsesCloseButton { get; set; } = true;

		/// <summary>
		/// By default the panel sits 5 from the right and top edges, with left and bottom set to
		/// NaN.
		/// </summary>
		private double _canvasLeft = double.NaN;

		private double _canvasRight = 5;

		private double _canvasTop = 5;

		private double _canvasBottom = double.NaN;


		public FloatScreen()
		{
			OverrideViewType(typeof(FloatScreenView));

			CloseCommand = new RelayCommand(_ =>
			{
				Close();
			});
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);
			View?.OnModelLoaded(this);
		}

		private void ActivateContent()
		{
			if (Content is IActivate content)
				content.Activate();
		}

		private void DeactivateContent(bool close)
		{
			if (Content is IDeactivate content)
				content.Deactivate(close);
		}

		public void Show(object content, Corner corner, double offsetX, double offsetY,
			bool usesCloseButton = true)
		{
			// Closing first clears Content, so the Show call below is never skipped, even for the
			// same content.
			Close();
			SetLocation(corner, offsetX, offsetY);
			UsesCloseButton = usesCloseButton;
			Show(content);
		}

		public void Show(object content)
		{
			// Showing the same content is a no-op. Null only closes what is shown.
			if (Content == content)
				return;
			if (Content != null)
				Close();

			if (content == null)
				return;

			Visible = true;
			Content = content;
			// Refresh notifies the bindings of Content and Visible before activation and the event
			// run.
			this.Refresh();
			ActivateContent();
			VisibleChangedEvent.RaiseOnCurrentThread(true);

			PlayShowAnimation();
		}

		public void Close()
		{
			if (Content == null)
				return;

			// The content is deactivated without being closed, so it can be shown again later.
			DeactivateContent(close: false);
			Content = null;
			Visible = false;
			VisibleChangedEvent.RaiseOnCurrentThread(false);
			
			// The final Refresh runs only when the hide animation completes. With no view
			// attached, the animation call returns without running the callback.
			PlayCloseAnimation(Refresh2);
		}

        private void Refresh2()
        {
	        this.Refresh();
        }

        /// <summary>
        /// The fields are written directly and a single Refresh notifies all four properties.
        /// </summary>
        public void SetLocation(double left, double top, double right, double bottom)
		{
			_canvasLeft = left;
			_canvasTop = top;
			_canvasRight = right;
			_canvasBottom = bottom;
			this.Refresh();
		}

		public void SetLocation(Corner corner, double offsetX, double offsetY)
		{
			// offsetX goes to Left or Right and offsetY to Top or Bottom, depending on the corner,
			// and the unused sides become NaN.
			switch (corner)
			{
				case Corner.TopLeft:
					_canvasLeft = offsetX;
					_canvasTop = offsetY;
					_canvasRight = double.NaN;
					_canvasBottom = double.NaN;
					break;

				case Corner.TopRight:
					_canvasLeft = double.NaN;
					_canvasTop = offsetY;
					_canvasRight = offsetX;
					_canvasBottom = double.NaN;
					break;

				case Corner.BottomLeft:
					_canvasLeft = offsetX;
					_canvasTop = double.NaN;
					_canvasRight = double.NaN;
					_canvasBottom = offsetY;
					break;

				case Corner.BottomRight:
					_canvasLeft = double.NaN;
					_canvasTop = double.NaN;
					_canvasRight = offsetX;
					_canvasBottom = offsetY;
					break;
			}
			this.Refresh();
		}

		private void PlayShowAnimation()
		{
			var owner = View;
			if (owner == null)
				return;

			// Any running Show or Hide animation is stopped first so the two never overlap.
			StopAllAnimations();
			AnimationManager.Play(owner.DialogElement, "Show");
		}

		private void PlayCloseAnimation(Action completeCallback)
		{
			var owner = View;
			if (owner == null)
				return;

			StopAllAnimations();
			AnimationManager.Play(owner.DialogElement, "Hide", completeCallback);
		}
		
		private void StopAllAnimations()
		{
			var owner = View;
			if (owner == null)
				return;
			AnimationManager.StopIfRunning(owner.DialogElement, "Show");
			AnimationManager.StopIfRunning(owner.DialogElement, "Hide");
		}
	}
}
