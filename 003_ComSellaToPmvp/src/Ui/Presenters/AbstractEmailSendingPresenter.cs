/*
 * Base presenter for screens where the user types text that is then emailed. Subclasses supply the
 * prompt, address, subject and body. This class keeps the typed text in m_UserText, copies it to
 * and from the view, and on send validates it and calls the email service through ExecuteAsync.
 * The text survives suspension: Suspending reads it from the view and stores it in the transient
 * state service, construction after a resume reloads it, and closing the screen removes it.
 */
using System;
using System.ComponentModel;
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Utils;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  public abstract class AbstractEmailSendingPresenter<TView> : AbstractGenericPresenter<TView> where TView : class, IEmailSendingView {
    protected abstract String Prompt { get; }
    protected abstract String EmailDestination { get; }
    protected abstract String EmailSubject { get; }
    protected abstract String EmailBody { get; }
    protected abstract String SaveFilename { get; }

    protected AbstractEmailSendingPresenter( TView view ) : base( view ) {
      m_AppFile = AppServiceLocator.Instance.GetImpl<IAppFile>();

      SetAppHelper( AppServiceLocator.Instance.GetImpl<IAppHelper>() );
    }

    public IAppHelper AppHelper { get; private set; }

    /// <summary>
    /// Allowed once per instance; a second call throws. Both hooks are virtual and run from the
    /// base constructor, so an override runs before the subclass constructor body has set its
    /// fields.
    /// </summary>
    private void SetAppHelper( IAppHelper appHelper ) {
      appHelper.ThrowIfNull( "appHelper" );

      if ( AppHelper != null ) throw new ArgumentException( "Already registered an app" );
      AppHelper = appHelper;

      SubscribeToAppHelperEvents();

      OnAppHelperRegistered();
    }

    /// <summary>
    /// Detaches from the app-wide helper so it no longer calls this presenter after disposal.
    /// </summary>
    protected override void OnDispose() {
      AppHelper.Suspending -= AppSuspending;

      base.OnDispose();
    }

    protected virtual void SubscribeToAppHelperEvents() {
      AppHelper.Suspending += AppSuspending;      
    }

    protected virtual void OnAppHelperRegistered() {
      // Only a resumed launch restores saved text; a fresh launch leaves m_UserText null.
      if ( AppHelper.LaunchStatus == AppLaunchStatus.IsResume ) AppResuming();
    }

    private void AppSuspending() {
      // Reads the view first, so the saved value matches what is on screen at suspension.
      UpdateFromView();

      SaveTransientState();
    }

    private void AppResuming() {
      LoadTransientState();
    }

    private void SaveTransientState() {
      var state = AppServiceLocator.Instance.GetImpl<ITransientAppStateService>();

      state[USER_TEXT] = m_UserText;
    }    

    private void LoadTransientState() {
      var state = AppServiceLocator.Instance.GetImpl<ITransientAppStateService>();

      // The as cast leaves m_UserText null if the stored value isn't a string.
      if ( state.ContainsKey( USER_TEXT ) ) m_UserText = state[USER_TEXT] as String;
    }

    private void ClearTransientState() {
      var state = AppServiceLocator.Instance.GetImpl<ITransientAppStateService>();

      if ( state.ContainsKey( USER_TEXT ) ) {
        state[USER_TEXT] = null;
        state.Remove( USER_TEXT );
      }
    }

    /// <summary>
    /// The default accepts everything; subclasses override it to block the send.
    /// </summary>
    protected virtual Boolean Validate() {
      return true;
    }

    protected override void SubscribeToViewEvents() {
      base.SubscribeToViewEvents();

      View.DoSendEmail += OnDoSendEmail;
    }

    protected override void UnsubscribeFromViewEvents() {
      base.UnsubscribeFromViewEvents();

      View.DoSendEmail -= OnDoSendEmail;
    }

    protected override void UpdateToView() {
      View.Prompt = Prompt;

      View.UserText = m_UserText;

      base.UpdateToView();
    }

    protected override void UpdateFromView() {
      m_UserText = View.UserText;

      base.UpdateFromView();
    }

    public override void Show() {
      base.Show();

      View.FocusOnUserTextControl();
    }

    /// <summary>
    /// Discards the saved text so a later resume doesn't bring back input from a closed screen.
    /// </summary>
    protected override void OnDoClose( Object sender, CancelEventArgs e ) {
      ClearTransientState();

      base.OnDoClose( sender, e );
    }

    /// <summary>
    /// Reads the view first so Validate sees the current text. If validation fails, the controls
    /// stay enabled and nothing is sent.
    /// </summary>
    protected virtual void OnDoSendEmail() {
      UpdateFromView();

      if ( !Validate() ) return;

      View.EnableAllControls( false );
      ExecuteAsync( () => { 
        AppServiceLocator.Instance.GetImpl<ISendEmailService>().Send( EmailDestination, EmailSubject, EmailBody );
        OnEmailSent();
        View.EnableAllControls( true );
      } );
    }

    /// <summary>
    /// Runs on the worker thread once the email has been handed to the phone, and not when
    /// Validate refused it or the send threw.
    /// </summary>
    protected virtual void OnEmailSent() {
    }

    /// <summary>
    /// Null until the view is read or saved text is reloaded on resume.
    /// </summary>
    protected String m_UserText;
    private readonly IAppFile m_AppFile;

    /// <summary>
    /// The constant is the same for every subclass, so all email screens share one transient-state
    /// slot.
    /// </summary>
    private const string USER_TEXT = "AbstractEmailSendingPresenter.USER_TEXT";
  }
}
