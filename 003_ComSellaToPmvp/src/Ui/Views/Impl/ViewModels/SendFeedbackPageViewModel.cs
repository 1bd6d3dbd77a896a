/*
 * Bindable state for the feedback page: prompt, user text and whether sending is enabled. The send
 * flag is derived, so both UserText changes and AllControlsEnabled changes raise its notice.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels {
  public class SendFeedbackPageViewModel : AbstractViewModel {
    public String AppVersionString {
      // Looks up VersionInfo in the service locator on every read; nothing is cached.
      get { return AppServiceLocator.Instance.GetImpl<VersionInfo>().ToStringOr("N/A"); }
    }

    public String Prompt {
      get { return myPrompt; }
      set {
        myPrompt = value;
        RaisePropertyChanged( () => Prompt );
      }
    }

    public String UserText {
      get { return myUserText; }
      set {
        myUserText = value;
        RaisePropertyChanged( () => UserText );
        RaisePropertyChanged( () => DoSendEmailEnabled );
      }
    }

    public Boolean DoSendEmailEnabled {
      get { return AllControlsEnabled && !myUserText.IsNullOrEmptyOrBlank(); }
    }

    protected override void OnAllControlsEnabledChanged() {
      base.OnAllControlsEnabledChanged();

      RaisePropertyChanged( () => DoSendEmailEnabled );
    }

    private String myPrompt;
    private String myUserText;
  }
}
