/*
 * Swaps the current thread's SynchronizationContext for the scope of a using block and puts the
 * previous one back on Dispose.
 */
using System;
using System.Threading;

namespace AppBaseNs.Threads;

internal sealed class SynchronizationContextSwitcher : IDisposable
{
	readonly SynchronizationContext _oldContext;

	internal SynchronizationContextSwitcher(SynchronizationContext newContext)
	{
		_oldContext = SynchronizationContext.Current;
		SynchronizationContext.SetSynchronizationContext(newContext);
	}

	public void Dispose()
	{
		SynchronizationContext.SetSynchronizationContext(_oldContext);
	}

	public static void NoContext(Action action)
	{
		// Passing null means the action sees SynchronizationContext.Current as null while it runs
		// synchronously.
		using var _ = new SynchronizationContextSwitcher(null);
		action();
	}

	public static T NoContext<T>(Func<T> action)
	{
		using var _ = new SynchronizationContextSwitcher(null);
		return action();
	}
}
