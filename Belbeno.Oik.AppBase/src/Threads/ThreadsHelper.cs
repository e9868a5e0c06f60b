/*
 * Starts an action on a new background thread, which doesn't keep the process alive.
 */
using System;
using System.Threading;

namespace AppBaseNs.Threads;

public static class ThreadsHelper
{
	public static void StartBackgroundThread(Action action)
	{
		new Thread(new ThreadStart(action)) { IsBackground = true }.Start();
	}
}
