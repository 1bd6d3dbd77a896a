namespace Com.SellaTo.Pmvp.Ui.Views
{
  /// <summary>
  /// The plain feedback form: an email-sending view that adds nothing.
  /// </summary>
  public interface ISendFeedbackView : IEmailSendingView
  {
  }
}
