/*
 * Runs a document's repeating background work through a private nested helper derived from
 * AsyncPollHelper. The helper is built once in the constructor, then started and stopped as the
 * base Document activates and deactivates polling. Each poll calls the abstract MainIteration.
 * Derived classes tune timing, execution context, exception handling and one-time behaviour by
 * overriding the virtual properties.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using AppBaseNs.Interfaces;
using AppBaseNs.Threads;

namespace AppBaseNs.ShellServices;

public abstract class DocumentEh : Document {
    private readonly PollHelper _pollHelper;

    /// <summary>
    /// The helper calls this once per poll cycle, and only after it has checked that this executor
    /// need not stop; long work can call IsPollingNeedStop between steps.
    /// </summary>
    protected abstract Task MainIteration(object executorIdentity, CancellationToken stopToken);

    public override PollingStartApproach PollingStartApproach => PollingStartApproach.Simple;

    protected virtual string Label => GetType().Name;

    protected virtual int UpdateInterval => 1000;

    protected virtual ExecutionContextType PollingContextType => ExecutionContextType.CurrentThread;

    protected virtual ExceptionPolicy PollingExceptionPolicy => ExceptionPolicy.SuppressExceptions;

    protected virtual bool PollingUsesConnection => true;

    protected virtual bool PollingIsOneTime => false;

    protected virtual int PollingMaxAttemptForOneTime => 1;

    protected virtual bool PollingWaitStart => false;

    protected virtual bool PollingWaitStop => false;

    #region Construction

    /// <summary>
    /// Label, PollingContextType, PollingIsOneTime and UpdateInterval are read here while the base
    /// part is still being built, so their overrides run before the derived constructor body and
    /// must not rely on fields it sets; later changes to them have no effect.
    /// </summary>
    protected DocumentEh() {
        _pollHelper = new PollHelper(this);
    }

    #endregion

    #region Polling Task control and dispose

    /// <summary>
    /// Beg runs before the helper is activated and End after it, so derived classes can prepare
    /// state that the first iteration needs.
    /// </summary>
    protected override void OnPollingActivated(bool isFirst) {
        OnPollingActivatedBeg(isFirst);
        _pollHelper.Activate(PollingWaitStart, PollingExceptionPolicy);
        OnPollingActivatedEnd(isFirst);
    }

    protected virtual void OnPollingActivatedBeg(bool isFirst) {
    }

    protected virtual void OnPollingActivatedEnd(bool isFirst) {
    }

    /// <summary>
    /// isLast is passed on to the helper so it can tell the final deactivation apart; Beg runs
    /// before the helper is deactivated and End after it.
    /// </summary>
    protected override void OnPollingDeactivated(bool isLast) {
        OnPollingDeactivatedBeg(isLast);
        _pollHelper.Deactivate(isLast, PollingWaitStop);
        OnPollingDeactivatedEnd(isLast);
    }

    protected virtual void OnPollingDeactivatedBeg(bool isLast) {
    }

    protected virtual void OnPollingDeactivatedEnd(bool isLast) {
    }

    #endregion

    #region Helpers

    protected bool IsPollingNeedStop(object executorIdentity, CancellationToken stopToken) {
        return _pollHelper.IsExecutorNeedStop(executorIdentity, stopToken);
    }

    #endregion

    private class PollHelper : AsyncPollHelper<DocumentEh> {
        /// <summary>
        /// Unlike the constructor arguments, these two are read from the owner on every access, so
        /// their overrides can change over time.
        /// </summary>
        protected override bool UsesConnection => Owner.PollingUsesConnection;

        protected override int MaxAttemptForOneTime => Owner.PollingMaxAttemptForOneTime;

        public PollHelper(DocumentEh owner)
            : base(owner.Label, owner, owner.Infrastructure, owner.PollingContextType, owner.PollingIsOneTime, owner.UpdateInterval) {
        }

        #region Override

        /// <summary>
        /// The stop check comes first, so a cycle that starts after a stop was requested returns
        /// without calling into the owner.
        /// </summary>
        protected override async Task MainIteration(object executorIdentity, CancellationToken stopToken) {
            if (IsExecutorNeedStop(executorIdentity, stopToken)) {
                return;
            }
            await Owner.MainIteration(executorIdentity, stopToken);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Re-declared with new so that the base check becomes public and the enclosing class's
        /// IsPollingNeedStop can reach it.
        /// </summary>
        public new bool IsExecutorNeedStop(object executorIdentity, CancellationToken stopToken) {
            return base.IsExecutorNeedStop(executorIdentity, stopToken);
        }

        #endregion
    }
}
