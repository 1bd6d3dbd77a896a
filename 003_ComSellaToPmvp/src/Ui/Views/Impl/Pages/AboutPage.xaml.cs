/*
 * Code-behind for the About page: its buttons raise the view's three actions, and the view model's
 * help content is shown as HTML in a web browser control. Any link followed inside that control is
 * cancelled and opened in the phone's browser instead. The help content is pushed into the control
 * from a pool thread that first waits for the control's Loaded event, then marshals the navigation
 * back to the UI thread.
 */
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Com.SellaTo.Utils;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Com.SellaTo.Pmvp.Ui.Views;
using System.ComponentModel;
using System.Threading;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  public sealed partial class AboutPage
  {
    #region Events

    /// <summary>
    /// Starting with empty handlers lets the click handlers raise these events even when nothing
    /// has subscribed.
    /// </summary>
    public event Action DoLaunchAppRateLink = delegate { };
    public event Action DoOpenSendFeedbackView = delegate { };
    public event Action DoLaunchAppWebsiteLink = delegate { };

    #endregion Events

    #region Constructors

    public AboutPage()
    {
      InitializeComponent();
      SetApplicationBarItems();
      UpdateWebBrowserAsync();
    }

    #endregion Constructors

    #region Methods

    protected override void OnViewModelPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      base.OnViewModelPropertyChanged( sender, e );

      if ( e.PropertyName == INPCHelper.GetPropertyName( () => ViewModel.HelpContent ) )
      {
        UpdateWebBrowserAsync();
      }
    }

    private void g_WebBrowser_Loaded( object sender, RoutedEventArgs e )
    {
      // Opens the gate for every waiting and future UpdateWebBrowserAsync call, because a manual
      // reset event stays set.
      m_WebBrowserMre.Set();
    }

    private void g_WebBrowser_Navigating( object sender, NavigatingEventArgs e )
    {
      e.Cancel = true;

      WebBrowserTask wbt = new WebBrowserTask { URL = e.Uri.ToString() };
      wbt.Show();
    }

    private void g_btn_LaunchAppRateLink_Click( object sender, RoutedEventArgs e )
    {
      DoLaunchAppRateLink();
    }

    private void g_btn_SendFeedback_Click( object sender, RoutedEventArgs e )
    {
      DoOpenSendFeedbackView();
    }

    private void g_btn_LaunchAppWebsiteLink_Click( object sender, RoutedEventArgs e )
    {
      DoLaunchAppWebsiteLink();
    }

    private void UpdateWebBrowserAsync()
    {
      ThreadPool.QueueUserWorkItem( obj =>
        {
          try
          {
            m_WebBrowserMre.WaitOne();
            Thread.Sleep( 250 );
            Dispatcher.BeginInvoke( () =>
              {
                try
                {
                  // HelpContent is read when the dispatched call runs, so a change made during the
                  // wait is picked up.
                  g_WebBrowser.NavigateToString( ViewModel.HelpContent );
                }
                catch ( ThreadAbortException )
                {
                }
              } );
          }
          catch ( ThreadAbortException )
          {
          }
        } );
    }

    #endregion Methods

    #region Fields

    private readonly ManualResetEvent m_WebBrowserMre = new ManualResetEvent( false );

    #endregion Fields
  }
}
