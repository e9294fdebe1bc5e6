// Stand-in for the RSG promise implementation (RSG.Promise package): settle once, handlers run at settlement
// or at once when attached later; a rejection that reaches no handler is logged as an exception.
using System;
using System.Collections.Generic;

namespace RSG
{
    /// <summary>State and handler list shared by Promise and Promise&lt;T&gt;.</summary>
    public abstract class PromiseBase
    {
        private enum State { Pending, Resolved, Rejected }

        private State state = State.Pending;
        private readonly List<Action> handlers = new List<Action>();

        protected Exception RejectionException { get; private set; }
        protected bool IsRejected => state == State.Rejected;

        protected void Settle(Exception rejection)
        {
            if (state != State.Pending) return;
            state = rejection == null ? State.Resolved : State.Rejected;
            RejectionException = rejection;

            if (rejection != null && handlers.Count == 0)
            {
                // No Then/Catch on this link of the chain: RSG would raise its unhandled-exception event.
                UnityEngine.Debug.LogException(rejection);
            }
            foreach (Action handler in handlers.ToArray()) handler();
            handlers.Clear();
        }

        /// <summary>Runs the handler when the promise settles, or at once if it already has.</summary>
        protected void OnSettled(Action handler)
        {
            if (state == State.Pending) handlers.Add(handler);
            else handler();
        }

        public IPromise Catch(Action<Exception> onRejected)
        {
            var next = new Promise();
            OnSettled(() =>
            {
                if (!IsRejected)
                {
                    next.Resolve();
                    return;
                }
                try
                {
                    onRejected(RejectionException);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                    return;
                }
                next.Resolve();
            });
            return next;
        }
    }

    /// <summary>A promise without a value.</summary>
    public class Promise : PromiseBase, IPromise
    {
        public void Resolve() => Settle(null);

        public void Reject(Exception ex) => Settle(ex);
    }

    /// <summary>A promise of a value.</summary>
    public class Promise<PromisedT> : PromiseBase, IPromise<PromisedT>
    {
        private PromisedT value;

        public void Resolve(PromisedT value)
        {
            this.value = value;
            Settle(null);
        }

        public void Reject(Exception ex) => Settle(ex);

        public IPromise Then(Action<PromisedT> onResolved)
        {
            var next = new Promise();
            OnSettled(() =>
            {
                if (IsRejected)
                {
                    next.Reject(RejectionException);
                    return;
                }
                try
                {
                    onResolved(value);
                }
                catch (Exception ex)
                {
                    next.Reject(ex);
                    return;
                }
                next.Resolve();
            });
            return next;
        }
    }
}
