/*
 * Adapts an IGuardClose check into a Caliburn.Micro coroutine step: Execute asks Guard whether
 * closing may go ahead and raises Completed with WasCancelled set when the answer is no. A
 * BelbenoCancelException also counts as cancellation, and any other exception is reported through
 * Error.
 */
using Caliburn.Micro;
using Belbeno.Oik.Utils;
using AppBaseNs.Interfaces;
using System;

namespace AppBaseNs.UiBlocks.Shell;
public class GuardCloseResult : IResult
{
    public IGuardClose Guard { get; set; }
    public event EventHandler<ResultCompletionEventArgs> Completed;

    public void Execute(CoroutineExecutionContext context)
    {
        // If Guard was never set, the resulting NullReferenceException is caught below and
        // reported as Error, not thrown.
        try
        {
            Guard.CanClose(canClose =>
            {
                Completed?.Invoke(this, new ResultCompletionEventArgs
                {
                    WasCancelled = !canClose
                });
            });
        }
        catch (BelbenoCancelException)
        {
            Completed?.Invoke(this, new ResultCompletionEventArgs
            {
                WasCancelled = true
            });
        }
        catch (Exception ex)
        {
            Completed?.Invoke(this, new ResultCompletionEventArgs
            {
                Error = ex
            });
        }
    }
}
