/*
 * Application lifecycle contract: five parameterless events, an initialized flag, and Init, which
 * takes an asynchronous-load flag.
 */
using System;

namespace Com.SellaTo.Pmvp.Model
{
    public interface IApp
    {
        event Action Launching;
        event Action Initialized;
        event Action Suspending;
        event Action Resuming;
        event Action Closing;

        bool IsInitialized { get; }

        void Init(bool loadAsync);
    }
}
