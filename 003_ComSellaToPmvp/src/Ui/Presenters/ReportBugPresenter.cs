/*
 * Drives the bug report screen on top of the shared email-sending presenter. When shown, it asks
 * whether to report the error from the previous run; on no, it deletes the stored exception log
 * and closes the view. On yes, the base flow runs: RefreshData loads the log text, Validate
 * requires the user's own text, and the email is built from the config plus both texts. The log is
 * deleted either after the email is sent or when the user refuses.
 */
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters
{
  public class ReportBugPresenter : AbstractEmailSendingPresenter< IReportBugView >
  {
    #region Constructors

    /// <summary>
    /// Resolves the log service, config and view from the app service locator; the second
    /// constructor resolves only the first two.
    /// </summary>
    public ReportBugPresenter()
      : this( AppServiceLocator.Instance.GetImpl< IExceptionLogService >(), AppServiceLocator.Instance.GetImpl< ReportBugPresenterConfig >(), AppServiceLocator.Instance.GetImpl< IReportBugView >() ) { }

    public ReportBugPresenter( IReportBugView view )
      : this( AppServiceLocator.Instance.GetImpl< IExceptionLogService >(), AppServiceLocator.Instance.GetImpl< ReportBugPresenterConfig >(), view ) { }

    public ReportBugPresenter( IExceptionLogService service, ReportBugPresenterConfig config, IReportBugView view ) : base( view )
    {
      service.ThrowIfNull( "service" );
      config.ThrowIfNull( "m_Config" );
      m_ExceptionLogService = service;
      m_Config = config;
    }

    #endregion Constructors

    #region Methods

    protected override void RefreshData()
    {
      if ( m_ExceptionLogService.HasExceptionLog )
      {
        // If there is no log, the bug text keeps its prior value, which is null on first use.
        m_BugText = m_ExceptionLogService.GetExceptionLog();
      }
    }

    public override void Show()
    {
      // Marks the view as a bug report before asking; the send-feedback facade stores this flag in
      // page state when sending.
      View.IsBugReport = true;

      if ( View.DisplayYesNoChoice( "Looks like an error occurred the last time you ran this app!  Would you like to report the error?", "Sorry!" ) )
      {
        base.Show();
      }
      else
      {
        m_ExceptionLogService.DeleteExceptionLog();
        View.Close();
      }
    }

    protected override bool Validate()
    {
      if ( !base.Validate() )
      {
        return false;
      }

      // Only reached once the base checks have passed.
      if ( m_UserText.IsNullOrEmptyOrBlank() )
      {
        View.DisplayMessage( "Please enter some details about the crash/error.", "Error" );
        return false;
      }

      return true;
    }

    #endregion Methods

    #region Properties

    protected override string Prompt
    {
      get { return "What were you doing when the application crashed or errored?"; }
    }

    protected override string EmailDestination
    {
      get { return m_Config.FeedbackEmailAddress; }
    }

    protected override string EmailSubject
    {
      get { return m_Config.FeedbackEmailSubject; }
    }

    protected override string EmailBody
    {
      // Fills the configured format with the user's text as the first argument and the log text as
      // the second, which is null if no log was found.
      get { return m_Config.FeedbackEmailBodyFormat.FormatWith( m_UserText, m_BugText ); }
    }

    protected override string SaveFilename
    {
      get { return SAVE_FILE; }
    }

    #endregion Properties

    #region Fields

    private const string SAVE_FILE = "ReportBug.txt";
    private readonly IExceptionLogService m_ExceptionLogService;
    private readonly ReportBugPresenterConfig m_Config;
    private string m_BugText;

    #endregion Fields

    protected override void OnEmailSent()
    {
      // The log is deleted only once the email holding it has been sent.
      m_ExceptionLogService.DeleteExceptionLog();
    }
  }
}
