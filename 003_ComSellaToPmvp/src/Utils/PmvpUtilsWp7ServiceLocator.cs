/*
 * Registers this library's services, views and page navigation with the app's locator and
 * navigation helper. Views resolve to facades, and both the bug-report and feedback view
 * interfaces map to the same facade class. Each navigation mapping wraps the arriving page in a
 * facade and passes it to a new presenter, which is not kept in any variable. For the feedback
 * page, the facade's IsBugReport chooses which presenter is built.
 */
using System.Windows.Threading;
using Com.SellaTo.Pmvp.Model.Services;
using Com.SellaTo.Pmvp.Ui.Presenters;
using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Ui.Views.Impl.Pages;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewFacades;
using Com.SellaTo.Utils;
using Com.SellaTo.Utils.Mobile;
using Microsoft.Phone.Controls;

namespace Com.SellaTo.Pmvp.Utils {
  public static class PmvpUtilsWp7ServiceLocator {
    public static void AddServices( IServiceLocator locator ) {
      // The trial service is kept; each presenter disposes its view, so the view mappings below
      // build a new one every time.
      locator.AddMapping( typeof( ITrialModeService ), typeof( Model.Services.Impl.TrialModeService ), true );

      locator.AddMapping( typeof( IAboutView ), typeof( AboutViewFacade ), false );
      locator.AddMapping( typeof( IReportBugView ), typeof( SendFeedbackViewFacade ), false );
      locator.AddMapping( typeof( ISendFeedbackView ), typeof( SendFeedbackViewFacade ), false );
    }

    public static void AddNavigationHelperMappings( NavigationHelper helper ) {
      // The callback receives the page untyped and casts it, so a page of another type throws
      // InvalidCastException.
      helper.AddMapping( new NavigationHelperMapping( typeof( AboutPage ), 
                                                      "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/AboutPage.xaml", 
                                                      page => { new AboutPresenter( new AboutViewFacade( (AboutPage) page ) ); } ) );

      helper.AddMapping( new NavigationHelperMapping( typeof( SendFeedbackPage ), 
                                                      "/PmvpUtilsWp7;component/Ui/Views/Impl/Pages/SendFeedbackPage.xaml", 
                                                      page => {
                                                         var view = new SendFeedbackViewFacade( (SendFeedbackPage) page );

                                                         // Both presenter choices receive the same facade
                                                         // instance.
                                                         if ( view.IsBugReport ) new ReportBugPresenter( view );
                                                         else new SendFeedbackPresenter( view );
                                                       } ) );
    }  
  }
}
