using System;
using System.Windows;
using Microsoft.Phone.Controls;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  /// <summary>
  /// The part that the phone's build generates from AboutPage.xaml.
  /// </summary>
  public sealed partial class AboutPage : AboutPageBase
  {
    internal WebBrowser g_WebBrowser;

    private bool _contentLoaded;

    public void InitializeComponent()
    {
      if ( _contentLoaded ) return;
      _contentLoaded = true;

      Application.LoadComponent( this, new Uri( "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/AboutPage.xaml", UriKind.Relative ) );
      g_WebBrowser = ( WebBrowser ) FindName( "g_WebBrowser" );
    }
  }
}
