/*
 * Ties the page base to SendFeedbackPageViewModel through a non-generic subclass with an empty
 * constructor.
 */
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  public class SendFeedbackPageBase : PageBase< SendFeedbackPageViewModel >
  {
    #region Constructors

    public SendFeedbackPageBase()
    {
    }

    #endregion Constructors
  }
}
