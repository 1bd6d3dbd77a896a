/*
 * Adapts an About page and its view model to the IAboutView interface the presenter uses. Page
 * events reach the presenter through the Fire methods, which invoke the facade's own event
 * delegates. Property writes go through InvokeSet and set HasBeenLoaded along with the value. They
 * are skipped whenever DoNotAccessViewModel returns true, which is checked both before queueing
 * the write and again inside it. The constructor without a page builds the view model but wires
 * nothing.
 */
using System;
using System.Windows;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewFacades {
  public class AboutViewFacade : AbstractViewFacade<AboutPage, AboutPageViewModel>, IAboutView {
    public event Action DoLaunchAppRateLink {
      add { myDoLaunchAppRateLink += value; }
      remove { myDoLaunchAppRateLink -= value; }
    }
    public event Action DoOpenSendFeedbackView {
      add { myDoOpenSendFeedbackView += value; }
      remove { myDoOpenSendFeedbackView -= value; }
    }
    public event Action DoLaunchAppWebsiteLink {
      add { myDoLaunchAppWebsiteLink += value; }
      remove { myDoLaunchAppWebsiteLink -= value; }
    }

    public VersionInfo VersionInfo {
      get { return myViewModel.VersionInfo; }
      set {
        if ( DoNotAccessViewModel() ) return;

        InvokeSet( val => {
                     // Checked again when the callback runs, in case the state changed after the
                     // outer check.
                     if ( DoNotAccessViewModel() ) return;
                     myViewModel.HasBeenLoaded = true;
                     myViewModel.VersionInfo = val;
                   }, value );
      }
    }

    public String HelpContent {
      get { return myViewModel.HelpContent; }
      set {
        if ( DoNotAccessViewModel() ) return;

        InvokeSet( val => {
                     if ( DoNotAccessViewModel() ) return;
                     myViewModel.HasBeenLoaded = true;
                     myViewModel.HelpContent = val;
                   }, value );
      }
    }

    /// <summary>
    /// The empty delegates let the Fire methods invoke them without a null check when no presenter
    /// has subscribed.
    /// </summary>
    private Action myDoLaunchAppRateLink = () => { };
    private Action myDoOpenSendFeedbackView = () => { };
    private Action myDoLaunchAppWebsiteLink = () => { };

    public AboutViewFacade() {
      Init( false );
    }

    public AboutViewFacade( AboutPage page ) {
      myPage = page;
      Init( true );
    }

    /// <summary>
    /// Each facade gets its own fresh view model; wireUp is false only when there is no page to
    /// attach to.
    /// </summary>
    private void Init( Boolean wireUp ) {
      myViewModel = new AboutPageViewModel();
      myViewModel.IsAssociatedWithViewFacadeAndPage = true;
      myViewModel.HasBeenLoaded = false;

      if ( wireUp ) WireUpPage();
    }

    /// <summary>
    /// Detaches the three handlers WireUpPage attaches, then the base wiring, reversing
    /// WireUpPage's order; a null page means nothing was wired.
    /// </summary>
    protected override void UnWirePage() {
      if ( myPage == null ) return;

      myPage.DoLaunchAppRateLink -= FireDoLaunchAppRateLink;
      myPage.DoOpenSendFeedbackView -= FireDoOpenSendFeedbackView;
      myPage.DoLaunchAppWebsiteLink -= FireDoLaunchAppWebsiteLink;

      base.UnWirePage();
    }

    protected override void WireUpPage() {
      if ( myPage == null ) return;

      base.WireUpPage();

      myPage.DoLaunchAppRateLink += FireDoLaunchAppRateLink;
      myPage.DoOpenSendFeedbackView += FireDoOpenSendFeedbackView;
      myPage.DoLaunchAppWebsiteLink += FireDoLaunchAppWebsiteLink;
    }

    protected void FireDoLaunchAppRateLink() { myDoLaunchAppRateLink(); }

    protected void FireDoOpenSendFeedbackView() { myDoOpenSendFeedbackView(); }

    protected void FireDoLaunchAppWebsiteLink() { myDoLaunchAppWebsiteLink(); }
  }
}
