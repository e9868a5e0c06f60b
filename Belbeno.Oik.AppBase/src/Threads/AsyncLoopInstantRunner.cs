using System;
using AppBaseNs.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using Belbeno.Oik.Utils;

namespace AppBaseNs.Threads
{
	/// <summary>
	/// Per-run state; a new instance is created on every start, so loops compare instances to
	/// detect being replaced.
	/// </summary>
	public class LoopContext
	{
		public int Id { get; }
		public CancellationToken StoppingToken { get; }

		public LoopContext(int id, CancellationToken stoppingToken)
		{
			Id = id;
			StoppingToken = stoppingToken;
		}

		public virtual void OnDispose() { }
	}

	/// <summary>Базовый класс асинхронного исполнителя циклического процесса.</summary>
	/// <remarks><para>Данный класс позволяет управлять асинхронным циклическим процессом.</para>
	/// <para>Основными методами, которые определяют запуск, остановку и тело цикла являются методы
	/// <see cref="StartAsync()"/>, <see cref="StopAsync()"/>, <see cref="RunLoopAsync"/>.</para>
	/// <para>При ошибках в теле цикла, в котором вылетит необработанное исключение, цикл не будет остановлен, 
	/// но будет запущен в следующем состоянии, что является эквивалентом <see cref="BackgroundService"/>.
	/// реализуется переопределением <see cref="ProceedException(Exception, LoopContext)"/></para>
	/// </remarks>
	public abstract class AsyncLoopInstantRunner : IDisposable
	{
		/// <summary>
		/// Not interlocked, so loop ids are unique only if runners are started from one thread.
		/// </summary>
		private static int _nextLooptId = 0;
		private readonly ExecutionContextType _executionContextType;
		private readonly object _currentLoopContexSynchronizer = new object();
		private readonly object _customDataSynchronizer = new object();

		#region СВОЙСТВА

		public IInfrastructure Infr { get; }
		public RunnerStatus RunnerStatus { get; private set; }

		/// <summary>Штатная пауза (в миллисекундах) в действии циклического процесса</summary>
		protected int SleepAfterJobInMilliseconds { get; set; }

		#endregion

		#region КОНСТРУКТОР

		protected AsyncLoopInstantRunner(IInfrastructure infr, ExecutionContextType executionContextType,
			int sleepAfterJobInMilliseconds)
		{
			Infr = infr;
			SleepAfterJobInMilliseconds = sleepAfterJobInMilliseconds;
			_executionContextType = executionContextType;

		}
		#endregion

		#region Методы жизненного цикла процесса

		/// <summary>Запускает асинхронное выполнение цикличекого процесса.</summary>
		/// <remarks><para>Если выполнение уже началось, возвращается задача с исключением <see cref="BelbenoException"/>
		/// </para></remarks>
		public virtual Task StartAsync()
		{
			return StartAsync(CancellationToken.None);
		}

		public virtual Task StartAsync(CancellationToken cancellationToken)
		{
			// Only a fully reset runner may start; a second start returns a faulted task instead
			// of throwing.
			if (RunnerStatus != RunnerStatus.None)
				return Task.FromException(new BelbenoException());

			RunnerStatus = RunnerStatus.Starting;

			_stoppingCts = new CancellationTokenSource();
			var loopContext = CreateLoopContex(_nextLooptId++, _stoppingCts.Token);
			lock (_currentLoopContexSynchronizer)
				_currentLoopContext = loopContext;
			_executingTask = StartAsyncCore(loopContext);

			// A loop that finishes synchronously, e.g. one whose first check already sees a stop,
			// releases its resources at once so the runner can be started again.
			if (_executingTask.IsCompleted)
			{
				ResetToInitial();
				return Task.CompletedTask;
			}

			RunnerStatus = RunnerStatus.Started;
			return Task.CompletedTask;
		}

		protected virtual LoopContext CreateLoopContex(int id, CancellationToken stoppingToken)
		{
			return new LoopContext(id, stoppingToken);
		}

		protected virtual Task StartAsyncCore(LoopContext loopContext)
		{
			// For other context types the loop runs on the caller's context until its first await.
			if (_executionContextType == ExecutionContextType.ThreadPool)
			{
				return Task.Run(async () =>
				{
					await RunLoopAsync(loopContext);
				}, loopContext.StoppingToken);
			}
			else
			{
				return RunLoopAsync(loopContext);
			}
		}

		/// <summary>Останов выполнения цикличекого процесса.</summary>
		/// <remarks><para>Если выполнение уже остановлено или не запускалось, метод ничего не делает</para></remarks>
		public virtual async Task StopAsync()
		{
			await StopAsync(CancellationToken.None);
		}

		public virtual async Task StopAsync(CancellationToken cancellationToken)
		{
			if (RunnerStatus == RunnerStatus.None)
				return;

			if (_executingTask == null)
				return;

			if (_stoppingCts == null)
				return;

			try
			{
				_stoppingCts.Cancel();
			}
			finally
			{
				// Task.Delay(-1) never finishes by itself, so this waits for the loop unless the
				// caller's token is cancelled; on that cancellation the reset below is skipped
				// while the loop is still running.
				await Task.WhenAny(_executingTask, Task.Delay(-1, cancellationToken));
				if (_executingTask == null || _executingTask.IsCompleted)
					ResetToInitial();
			}
		}

		private void ResetToInitial()
		{
			ReleaseManagedResources();
			RunnerStatus = RunnerStatus.None;
		}

		#endregion

		#region Тело рабочего цикла и его элементы

		protected virtual async Task RunLoopAsync(LoopContext loopContext)
		{
			await RunLoopAsyncCore(loopContext);
		}

		private async Task RunLoopAsyncCore(LoopContext loopContext)
		{
			await OnLoopBegin(loopContext);

			try
			{
				// Это тело процесса. Действия по порядку:
				// 1) выполняем
				// 2) проверяем ошибки
				// 3) спим
				// 4) проверяем ошибки
				// 5) в любом случае спим
				while (!IsNeedStop(loopContext))
				{
					try
					{
						await DoJobAsync(loopContext);
						// Checking before sleeping keeps a stop requested during the job from
						// costing one more pause.
						if (IsNeedStop(loopContext))
							return;
						await SleepAfterJobAsync(loopContext);
					}
					catch (Exception ex)
					{
						// An exception thrown here, or a cancellation during the sleep below,
						// leaves the loop and runs OnLoopEnd.
						ProceedException(ex, loopContext);

						// исключения игнорируем, спим и работаем дальше
						await SleepAfterJobAsync(loopContext);
					}
				}
			}
			finally
			{
				await OnLoopEnd(loopContext);
			}
		}

		protected virtual Task OnLoopBegin(LoopContext loopContext)
		{
			return Task.CompletedTask;
		}

		protected virtual Task OnLoopEnd(LoopContext loopContext)
		{
			return Task.CompletedTask;
		}

		protected virtual Task DoJobAsync(LoopContext loopContext)
		{
			return Task.CompletedTask;
		}

		protected virtual async Task SleepAfterJobAsync(LoopContext loopContext)
		{
			// Cancellation throws TaskCanceledException, which the loop catch passes to
			// ProceedException before the next sleep throws again and ends the loop.
			await Task.Delay(SleepAfterJobInMilliseconds, loopContext.StoppingToken);
		}

		/// <summary>Метод для реакции на ошибки в теле цикла</summary>
		/// <remarks><para>По умолчанию ничего не делает - резюмируем, так как BackgroundService)</para></remarks>
		protected virtual void ProceedException(Exception exception, LoopContext loopContext)
		{
		}

		#endregion

		#region Методы проверки состояний

		protected bool IsNeedStop(LoopContext loopContext)
		{
			return IsNeedStop<object>(loopContext);
		}

		/// <summary>
		/// A loop whose context is no longer current must stop; this covers a stop followed by a
		/// new start before the old loop noticed cancellation.
		/// </summary>
		protected bool IsNeedStop<TContext>(LoopContext loopContext, Action<TContext> synchronizedAction = null,
			TContext data = default)
		{
			if (loopContext.StoppingToken.IsCancellationRequested)
				return true;

			lock (_currentLoopContexSynchronizer)
			{
				if (!ReferenceEquals(_currentLoopContext, loopContext))
					return true;
				// Runs under both locks, so the action sees the context still current and cannot
				// interleave with a context change.
				if (synchronizedAction != null)
					ExecuteSynchronizedAction(synchronizedAction, data);
			}

			return false;
		}

		protected void ExecuteSynchronizedAction<TContext>(Action<TContext> action, TContext data = default)
		{
			if (action == null)
				return;

			lock (_customDataSynchronizer)
				action(data);
		}

		protected void ExecuteSynchronizedAction(Action action)
		{
			if (action == null)
				return;

			lock (_customDataSynchronizer)
				action();
		}

		protected LoopContext GetCurrentLoopContex()
		{
			lock (_currentLoopContexSynchronizer)
			{
				return _currentLoopContext;
			}
		}

		#endregion

		#region Реализация IDisposeble

		private CancellationTokenSource _stoppingCts;
		private Task _executingTask;
		private LoopContext _currentLoopContext;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~AsyncLoopInstantRunner()
		{
			Dispose(false);
		}

		/// <summary>
		/// Managed resources are released only from Dispose, never from the finalizer, because
		/// other objects may already be finalized.
		/// </summary>
		private void Dispose(bool disposing)
		{
			ReleaseUnmanagedResources();

			if (disposing)
			{
				try
				{
					ReleaseManagedResources();
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

		protected virtual void ReleaseUnmanagedResources()
		{
		}

		protected virtual void ReleaseManagedResources()
		{
			// Disposing the running task throws InvalidOperationException if it is not complete;
			// only ObjectDisposedException is caught in Dispose.
			_stoppingCts?.Cancel();
			_stoppingCts?.Dispose();
			if (_executingTask != null && _executingTask.IsCompleted)
				_executingTask.Dispose();
			_currentLoopContext?.OnDispose();
			_stoppingCts = null;
			_executingTask = null;
			// Cleared without the context lock, so a running loop's IsNeedStop then sees a
			// different context and stops.
			_currentLoopContext = null;
		}

		#endregion
	}
}
