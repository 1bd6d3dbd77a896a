/*
 * Adds a flag to the email view saying whether the text is a bug report.
 */
namespace Com.SellaTo.Pmvp.Ui.Views
{
  public interface IReportBugView : IEmailSendingView
  {
    bool IsBugReport { get; set; }
  }
}
