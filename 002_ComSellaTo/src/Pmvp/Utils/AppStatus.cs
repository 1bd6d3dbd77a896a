/*
 * Application lifecycle states, each phase in an in-progress and a completed form.
 */
namespace Com.SellaTo.Pmvp.Utils
{
    public enum AppStatus
    {
        Launching,Launched, Suspending,Suspended, Resuming,Resumed, Closing,Closed  
    }
}
