/*
 * Tells a fresh application launch apart from a resume.
 */
namespace Com.SellaTo.Pmvp.Utils
{
    public enum AppLaunchStatus
    {
        IsFresh, IsResume
    }
}
