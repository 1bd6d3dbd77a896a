/*
 * Binds the send-feedback page and its view model to the feedback, bug report and email views used
 * by presenters. The page's State dictionary carries two flags across navigation: when the page
 * raises DoSendEmail, the facade records that send was pressed and whether this is a bug report,
 * then raises its own DoSendEmail. A facade built for a page restores the bug report flag from
 * State. When the page loads again with the send flag set, the facade thanks the user and closes.
 * Writes to Prompt and UserText go through InvokeSet and mark the view model as loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Mobile.Apps.QuickText.Ui.Views.Impl;
using Com.SellaTo.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewFacades
{
  public class SendFeedbackViewFacade : AbstractViewFacade< SendFeedbackPage, SendFeedbackPageViewModel >,
    ISendFeedbackView, IReportBugView, IEmailSendingView
  {
    #region Events

    public event Action DoSendEmail = delegate { };

    #endregion Events

    #region Methods

    public SendFeedbackViewFacade()
    {
      // No page exists yet, so nothing is wired.
      Init( wireUp: false );
    }

    public SendFeedbackViewFacade( SendFeedbackPage page )
    {
      myPage = page;
      Init( wireUp: true );

      // Runs after Init, which resets IsBugReport to false; the key is removed so the restored
      // value is applied only once.
      if ( myPage.State.ContainsKey( IS_BUG_REPORT ) )
      {
        IsBugReport = ( bool ) myPage.State[IS_BUG_REPORT];
        myPage.State.Remove( IS_BUG_REPORT );
      }
    }

    private void Init( bool wireUp = true )
    {
      IsBugReport = false;
      myViewModel = new SendFeedbackPageViewModel();
      myViewModel.IsAssociatedWithViewFacadeAndPage = true;
      myViewModel.HasBeenLoaded = false;

      if ( wireUp )
      {
        WireUpPage();
      }
    }

    protected override void UnWirePage()
    {
      if ( myPage == null )
      {
        return;
      }

      myPage.DoSendEmail -= FireDoSendEmail;

      base.UnWirePage();
    }

    protected override void WireUpPage()
    {
      if ( myPage == null )
      {
        return;
      }

      base.WireUpPage();
      myPage.DoSendEmail += FireDoSendEmail;
    }

    protected void FireDoSendEmail()
    {
      // Both flags are already in State before any handler of DoSendEmail runs.
      myPage.State[DO_SEND_MESSAGE_PRESSED] = true;
      myPage.State[IS_BUG_REPORT] = IsBugReport;
      DoSendEmail();
    }

    protected override void FireLoadedAndCheckFireReload()
    {
      base.FireLoadedAndCheckFireReload();

      // A true flag means the user pressed send before leaving; it is reset to false so the thanks
      // message and close happen only once per send. The close is raised as the Back key raises it,
      // so the sent text is dropped.
      if ( myPage.State.ContainsKey( DO_SEND_MESSAGE_PRESSED ) )
      {
        bool doSendMessage = ( bool ) myPage.State[DO_SEND_MESSAGE_PRESSED];
        myPage.State[DO_SEND_MESSAGE_PRESSED] = false;

        if ( doSendMessage )
        {
          DisplayMessage( "Your feedback is appreciated!", "Thanks" );
          FireDoClose( myPage, new CancelEventArgs() );
          Close();
        }
      }
    }
    public void FocusOnUserTextControl()
    {
      if ( IsDisposedOrDisposing() )
      {
        return;
      }

      // Focus is deferred until the page is shown, then delayed further by FOCUS_DELAY_MS.
      WaitForShownThenBeginInvokeAsync( () =>
      {
        myPage.FocusOnUserTextControl();
      }, ViewImplConstants.FOCUS_DELAY_MS );
    }

    #endregion Methods

    #region Properties

    public bool IsBugReport { get; set; }

    public string Prompt
    {
      get
      {
        return myViewModel.Prompt;
      }
      set
      {
        if ( DoNotAccessViewModel() )
        {
          return;
        }

        // The check is repeated inside the delegate, so the write is dropped if the view model
        // became off limits by the time the delegate runs.
        this.InvokeSet( delegate( string val )
        {
          if ( DoNotAccessViewModel() )
          {
            return;
          }

          // Any write to Prompt or UserText counts as the view model having been loaded.
          myViewModel.HasBeenLoaded = true;
          myViewModel.Prompt = val;
        }, value );
      }
    }

    public string UserText
    {
      get
      {
        return myViewModel.UserText;
      }
      set
      {
        if ( DoNotAccessViewModel() )
        {
          return;
        }

        this.InvokeSet( delegate( string val )
        {
          if ( DoNotAccessViewModel() )
          {
            return;
          }

          myViewModel.HasBeenLoaded = true;
          myViewModel.UserText = val;
        }, value );
      }
    }

    #endregion Properties

    #region Fields

    /// <summary>
    /// Keys are prefixed with the class name so they stay apart from other entries in the page
    /// State.
    /// </summary>
    private const string DO_SEND_MESSAGE_PRESSED = "SendFeedbackViewFacade.DO_SEND_MESSAGE_PRESSED";
    private const string IS_BUG_REPORT = "SendFeedbackViewFacade.IS_BUG_REPORT";

    #endregion Fields
  }
}
