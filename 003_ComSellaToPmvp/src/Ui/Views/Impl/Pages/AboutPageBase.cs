/*
 * Non-generic page base that fixes PageBase to the About view model.
 */
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils.Mobile;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages {
  public class AboutPageBase : PageBase< AboutPageViewModel > { }
}
