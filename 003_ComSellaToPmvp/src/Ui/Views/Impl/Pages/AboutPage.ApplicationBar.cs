/*
 * Overrides the application bar setup with an empty body, so the About page adds no bar items; the
 * page constructor calls this method.
 */
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Com.SellaTo.Pmvp.Ui.Views;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  public sealed partial class AboutPage
  {
    #region Methods

    protected override void SetApplicationBarItems()
    {
    }

    #endregion Methods
  }
}
