/*
 * Feedback email presenter that fills the base email flow with values from a
 * SendFeedbackPresenterConfig. The prompt names the product. Validation rejects missing or blank
 * text with an error message, and the body is built from the config's format string and the user
 * text.
 */
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  /// <summary>
  /// User can use this to send email, to communicate with the app provider.
  /// </summary>
  public class SendFeedbackPresenter : AbstractEmailSendingPresenter<ISendFeedbackView> {
    public SendFeedbackPresenter() : this( AppServiceLocator.Instance.GetImpl<SendFeedbackPresenterConfig>(), AppServiceLocator.Instance.GetImpl<ISendFeedbackView>() ) { }

    public SendFeedbackPresenter( ISendFeedbackView view ) : this( AppServiceLocator.Instance.GetImpl<SendFeedbackPresenterConfig>(), view ) { }

    /// <summary>
    /// By this point the base constructor has run, including any reload of saved text on resume.
    /// </summary>
    public SendFeedbackPresenter( SendFeedbackPresenterConfig config, ISendFeedbackView view )
      : base( view ) {
      config.ThrowIfNull( "config" );

      m_Config = config;
    }

    /// <summary>
    /// Requires m_Config.VersionInfo to be non-null whenever the view is updated.
    /// </summary>
    protected override string Prompt { get { return "How can {0} be improved?".FormatWith( m_Config.VersionInfo.ProductName ); } }

    protected override bool Validate() {
      if ( !base.Validate() ) return false;

      // OnDoSendEmail refreshed m_UserText from the view just before calling Validate.
      if ( m_UserText.IsNullOrEmptyOrBlank() ) {
        View.DisplayMessage( "Please enter your feedback.", "Error" );
        return false;
      }

      return true;
    }

    protected override string EmailDestination { get { return m_Config.FeedbackEmailAddress; } }

    protected override string EmailSubject { get { return m_Config.FeedbackEmailSubject; } }

    /// <summary>
    /// The user's text is passed to FormatWith on the configured body format.
    /// </summary>
    protected override string EmailBody { get { return m_Config.FeedbackEmailBodyFormat.FormatWith( m_UserText ); } }

    protected override string SaveFilename { get { return SAVE_FILE; } }

    private const string SAVE_FILE = "SendFeedback.txt";

    private readonly SendFeedbackPresenterConfig m_Config;
  }
}
