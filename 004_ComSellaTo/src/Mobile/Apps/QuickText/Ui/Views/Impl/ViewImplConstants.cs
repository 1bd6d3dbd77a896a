/*
 * Declares FOCUS_DELAY_MS, a single public constant set to 300.
 */
namespace Com.SellaTo.Mobile.Apps.QuickText.Ui.Views.Impl
{
    public static class ViewImplConstants
    {
        public const int FOCUS_DELAY_MS = 300;
    }
}
