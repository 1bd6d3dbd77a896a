/*
 * Presents the About screen by pushing version info and help text from the config into the view
 * and by turning three view events into background actions. Help text is read from a manifest
 * resource in the config's assembly. Any failure while reading it becomes the exception's text in
 * the help area, so the read never throws. Each action handler disables the view's controls and
 * then hands its work to ExecuteAsync. The constructors without a config or view fetch the missing
 * parts from the service locator.
 */
using System;
using System.IO;
using System.Text;
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Presenters {
  public class AboutPresenter : AbstractGenericPresenter<IAboutView> {
    public AboutPresenterConfig Config { get; set; }

    public AboutPresenter() : this( AppServiceLocator.Instance.GetImpl<AboutPresenterConfig>(), AppServiceLocator.Instance.GetImpl<IAboutView>() ) { }

    public AboutPresenter( IAboutView view ) : this( AppServiceLocator.Instance.GetImpl<AboutPresenterConfig>(), view ) { }

    /// <summary>
    /// The base constructor receives the view before config is checked, so a null config is
    /// rejected only after base setup has run.
    /// </summary>
    public AboutPresenter( AboutPresenterConfig config, IAboutView view ) : base( view ) {
      config.ThrowIfNull( "config" );

      Config = config;
    }

    protected override void SubscribeToViewEvents() {
      base.SubscribeToViewEvents();

      View.DoLaunchAppRateLink += OnDoLaunchAppRateLink;
      View.DoOpenSendFeedbackView += OnDoOpenSendFeedbackView;
      View.DoLaunchAppWebsiteLink += OnDoLaunchAppWebsiteLink;
    }

    /// <summary>
    /// Must detach the same handlers SubscribeToViewEvents attaches, or the view keeps calling back
    /// into this presenter.
    /// </summary>
    protected override void UnsubscribeFromViewEvents() {
      base.UnsubscribeFromViewEvents();

      View.DoLaunchAppRateLink -= OnDoLaunchAppRateLink;
      View.DoOpenSendFeedbackView -= OnDoOpenSendFeedbackView;
      View.DoLaunchAppWebsiteLink -= OnDoLaunchAppWebsiteLink;
    }

    protected override void UpdateToView() {
      View.VersionInfo = Config.VersionInfo;
      // A null resource name gives empty help text; otherwise GetResourceStreamString supplies it
      // and never throws.
      View.HelpContent = Config.HelpContentResourceStreamName != null ? GetResourceStreamString( Config.HelpContentResourceStreamName ) : string.Empty;

      base.UpdateToView();
    }

    /// <summary>
    /// Disables the view's controls first, then queues the marketplace launch through ExecuteAsync.
    /// </summary>
    private void OnDoLaunchAppRateLink() {
      View.EnableAllControls( false );
      ExecuteAsync( () => {
                       AppServiceLocator.Instance.GetImpl<ILaunchMarketplaceAppDetailsService>().Launch();
                     } );
    }

    private void OnDoOpenSendFeedbackView() {
      View.EnableAllControls( false );
      ExecuteAsync( () => {
        new SendFeedbackPresenter().Show();
      } );
    }
    
    private void OnDoLaunchAppWebsiteLink() {
      View.EnableAllControls( false );
      ExecuteAsync( () => {
        AppServiceLocator.Instance.GetImpl<ILaunchLinkService>().LaunchLink( Config.AppWebsiteLink );
      } );
    }

    /// <summary>
    /// If the lookup throws, returns a UTF-8 stream of the exception text instead. A name with no
    /// matching resource makes GetManifestResourceStream return null rather than throw.
    /// </summary>
    private Stream GetResourceStream( String resourceStreamName ) {
      try {
        return Config.ResourceAssembly.GetManifestResourceStream( resourceStreamName );
      }
      catch ( Exception ex ) {
        return new MemoryStream( Encoding.UTF8.GetBytes( ex.ToString() ) );
      }
    }

    /// <summary>
    /// If GetResourceStream returned null, the StreamReader constructor throws and the catch
    /// returns that exception's text. A missing resource therefore shows up as an error message in
    /// the help area.
    /// </summary>
    private string GetResourceStreamString( String resourceStreamName ) {
      try {
        using ( var resourceStream = GetResourceStream( resourceStreamName ) ) {
          using ( var sr = new StreamReader( resourceStream ) ) {
            return sr.ReadToEnd();
          }
        }
      }
      catch ( Exception ex ) {
        return ex.ToString();
      }
    }    
  }
}
