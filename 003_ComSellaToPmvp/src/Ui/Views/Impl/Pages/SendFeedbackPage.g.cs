using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Shell;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  /// <summary>
  /// The part that the phone's build generates from SendFeedbackPage.xaml.
  /// </summary>
  public sealed partial class SendFeedbackPage : SendFeedbackPageBase
  {
    internal TextBox field_UserText;
    internal ApplicationBarIconButton g_btn_SendEmail;

    private bool _contentLoaded;

    public void InitializeComponent()
    {
      if ( _contentLoaded ) return;
      _contentLoaded = true;

      Application.LoadComponent( this, new Uri( "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/SendFeedbackPage.xaml", UriKind.Relative ) );
      field_UserText = ( TextBox ) FindName( "field_UserText" );
      g_btn_SendEmail = ( ApplicationBarIconButton ) FindName( "g_btn_SendEmail" );
    }
  }
}
