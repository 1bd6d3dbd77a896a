/*
 * Lists the three actions an About view raises to its presenter, plus the version info and help
 * content it displays.
 */
using System;
using Com.SellaTo.Utils;

namespace Com.SellaTo.Pmvp.Ui.Views
{
  public interface IAboutView : IView
  {
    event Action DoLaunchAppRateLink;
    event Action DoOpenSendFeedbackView;
    event Action DoLaunchAppWebsiteLink;

    VersionInfo VersionInfo { get; set; }
    string HelpContent { get; set; }
  }
}
