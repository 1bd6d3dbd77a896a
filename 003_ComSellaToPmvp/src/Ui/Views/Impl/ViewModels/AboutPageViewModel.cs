/*
 * Bindable state for the About page: version info, help text and display strings derived from the
 * version info. Setting VersionInfo raises change notices for every property computed from it, so
 * bound text refreshes together. With no version info, AppName is empty, so the rate and feedback
 * texts still render, just with a blank name.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels {
  public class AboutPageViewModel : AbstractViewModel {
    /// <summary>
    /// Any new property derived from VersionInfo must be added to this list, or its bindings won't
    /// refresh.
    /// </summary>
    public VersionInfo VersionInfo {
      get { return myVersionInfo; }
      set {
        myVersionInfo = value;

        RaisePropertyChanged( () => VersionInfo );
        RaisePropertyChanged( () => AppName );
        RaisePropertyChanged( () => AppVersionString );
        RaisePropertyChanged( () => VersionInfoDate );
        RaisePropertyChanged( () => RateAppText );
        RaisePropertyChanged( () => RateAppButtonText );
        RaisePropertyChanged( () => SendFeedbackText );
      }
    }

    public String AppName {
      get {
        if ( VersionInfo == null ) return String.Empty;
        return VersionInfo.ProductName;
      }
    }

    public String VersionInfoDate {
      get {
        // With no version info the date shows as empty text.
        if ( myVersionInfo != null ) return myVersionInfo.VersionDate.ToShortDateString();
        return String.Empty;
      }      
    }
  
    public String AppVersionString {
      get { return myVersionInfo.ToStringOr( "N/A" ); }
    }

    public String HelpContent {
      get { return myHelpContent; }
      set {
        myHelpContent = value;
        RaisePropertyChanged( () => HelpContent );
      }
    }
    
    public String RateAppText {
      get { return "If you've found {0} to be useful, please take a moment to rate it!   I appreciate your reviews.".FormatWith( AppName ); }
    }
    
    public String RateAppButtonText {
      get { return "Rate {0}".FormatWith( AppName ); }
    }
    
    public String SendFeedbackText {
      get { return "Please let me know how {0} can be improved!.".FormatWith( AppName ); }
    }

    private VersionInfo myVersionInfo;
    private String myHelpContent;
  }
}
