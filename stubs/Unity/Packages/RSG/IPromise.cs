// Stand-in for the RSG promise interfaces (RSG.Promise package): only the Then/Catch shapes the game uses.
using System;

namespace RSG
{
    /// <summary>A promise without a value.</summary>
    public interface IPromise
    {
        /// <summary>Runs onRejected if the promise rejects; the returned promise resolves after it (or rejects if it throws).</summary>
        IPromise Catch(Action<Exception> onRejected);
    }

    /// <summary>A promise of a value.</summary>
    public interface IPromise<PromisedT>
    {
        /// <summary>Runs onResolved with the value; the returned promise rejects if the handler throws or this promise rejects.</summary>
        IPromise Then(Action<PromisedT> onResolved);

        /// <summary>Runs onRejected if the promise rejects; the returned promise resolves after it (or rejects if it throws).</summary>
        IPromise Catch(Action<Exception> onRejected);
    }
}
