/*
 * Contract exposing application lifecycle events, an unhandled-exception event whose handlers can
 * mark it handled, the launch kind, the current status and a forced exit.
 */
using System;
using Com.SellaTo.Pmvp.Utils;

namespace Com.SellaTo.Pmvp.Utils
{
    public interface IAppHelper
    {
        event Action<object, HandledEventArgs<Exception>> UnhandledException;
        event Action Launching;
        event Action Suspending;
        event Action Resuming;
        event Action Closing;

        AppLaunchStatus LaunchStatus { get; }

        AppStatus Status { get; }

        void ForceExit();
    }
}
