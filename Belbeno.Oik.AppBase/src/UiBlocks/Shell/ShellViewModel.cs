/*
 * Provides the main window's view model: on creation it builds the page menu, its button and the
 * plus button, and it decides whether the window may close. Outside shutdown, closing runs a
 * Caliburn coroutine of four results in order: busy-job check, optional exit confirmation, then
 * tab and window checks. A cancelled result stops the chain and reports false. Only when all four
 * pass are user data saved and documents closed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Tin.Core;
using AppBaseNs.Interfaces;
using AppBaseNs.InfrastructureNs;
using AppBaseNs.TmServices;
using AppBaseNs.UiBlocks.WindowMenuNs;

namespace AppBaseNs.UiBlocks.Shell
{
	/// <summary>
	/// ViewModel для окна Shell
	/// </summary>
	[Export(typeof(IShell))]
	[ViewType(typeof(ShellView))]
	internal class ShellViewModel : AppBaseNs.ShellServices.Shell
	{
		/// <summary>The plus button: opens and closes the widget list of the current page.</summary>
		public AppBaseNs.ShellServices.PlusButton PlusButton { get; private set; }

		/// <summary>
		/// The main window's page menu with its button (as an extra window has), and the plus button.
		/// </summary>
		protected override void OnCreated()
		{
			// One menu instance is both the quick-menu content and the button's menu, so both show
			// the same menu.
			var windowMenu = new MainWindowMenuViewModel(this);
			QuickMenuContent = windowMenu;
			QuickMenuButton = new WindowMenuButtonViewModel(windowMenu);
			PlusButton = new AppBaseNs.ShellServices.PlusButton(Infr, this);
		}

		public override void CanClose(Action<bool> callback)
		{
			// During shutdown every check is skipped and the callback agrees at once.
			if (Infr.InShutdown)
			{
				callback(true);
			}
			else
			{
				// The callback gets true only if no result in the chain cancelled; null passes no
				// execution context.
				Coroutine.BeginExecute(
					this.CanClose().GetEnumerator(),
					null,
					(s, e) => callback(!e.WasCancelled));
			}
		}

		private IEnumerable<IResult> CanClose()
		{
			yield return new OpenProcessesResult();
			yield return new MessageBoxResult();
			yield return GetCanCloseResultOfTabs();
			yield return GetCanCloseResultOfWins();
			// Reached only after every result completed uncancelled, because a cancellation stops
			// the enumerator from advancing.
			InfrInternal.SaveUserDataAndCloseDocuments();
		}

		private class OpenProcessesResult : IResult
		{
			public void Execute(CoroutineExecutionContext context)
			{
				// Cancels when the infrastructure reports closing unsafe; showBusyJobs: true asks
				// it to show the busy jobs.
				Completed?.Invoke(this, new ResultCompletionEventArgs {
					WasCancelled = !Infrastructure.Instance.IsSafeToCloseApplication(showBusyJobs: true)
				});
			}

			public event EventHandler<ResultCompletionEventArgs> Completed;
		}

		private class MessageBoxResult : IResult
		{
			public void Execute(CoroutineExecutionContext context)
			{
				// Starts as Yes, so with ConfirmExit off closing proceeds without any dialog.
				System.Windows.MessageBoxResult result = System.Windows.MessageBoxResult.Yes;
				var iNfr = Infrastructure.Instance;
				SqlConnectionState serverServiceState = iNfr.ServerService.SqlConnectionState;

				if (iNfr.LocalSettings.ConfirmExit)
				{
					// A normal SQL connection gets the plain prompt; otherwise the prompt warns
					// that data will not be saved and appends the connection state's text.
					if (serverServiceState == SqlConnectionState.Normal)
					{
						if (!iNfr.WindowModalService.Confirm(new ConfirmDialogOptions {
							Title = "Выход из приложения",
							Content = "Подтвердите выход из приложения",
							OkButtonContent = "Выйти из приложения"}))
						{
							result = System.Windows.MessageBoxResult.No;
						}
					}
					else
					{
						if (!iNfr.WindowModalService.Confirm(new ConfirmDialogOptions {
							Title = "Выход из приложения",
							Content = "Подтвердите выход из приложения без сохранения данных" +  Environment.NewLine + serverServiceState.ToText(),
							OkButtonContent = "Выйти из приложения"}))
						{
							result = System.Windows.MessageBoxResult.No;
						}
					}
				}
				
				// Refusing either dialog sets No, which cancels the coroutine and keeps the window
				// open.
				Completed?.Invoke(this, new ResultCompletionEventArgs { WasCancelled = result != System.Windows.MessageBoxResult.Yes });
			}

			public event EventHandler<ResultCompletionEventArgs> Completed;
		}
	}
}
