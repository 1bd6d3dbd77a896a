using Com.SellaTo.Pmvp.Ui.Views;
using Com.SellaTo.Pmvp.Ui.Views.Impl.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Tasks;
using Com.SellaTo.Utils;
using System.Windows.Input;

namespace Com.SellaTo.Pmvp.Ui.Views.Impl.Pages
{
  public sealed partial class SendFeedbackPage
  {
    #region Events

    public event Action DoSendEmail = delegate { };

    #endregion Events

    #region Constructors

    public SendFeedbackPage()
    {
      InitializeComponent();
      SetApplicationBarItems();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// TextChanged alone did not enable the send button until focus moved; pushing text on each key
    /// up runs validation right away.
    /// </summary>
    private void field_UserText_KeyUp( object sender, KeyEventArgs e )
    {
      // This is necessary to run the model validators to enable the Send Email button.  If this was not done, the send email button 
      // would not become enabled until the focus were changed (lost first or something to that effect).
      ViewModel.UserText = field_UserText.Text;
    }

    private void field_UserText_TextChanged( object sender, TextChangedEventArgs e )
    {
      ViewModel.UserText = field_UserText.Text;
    }

    private void g_btn_SendEmail_Click( object sender, EventArgs eventArgs )
    {
      DoSendEmail();
    }

    public void FocusOnUserTextControl()
    {
      field_UserText.Focus();
    }

    protected override void SetApplicationBarItems()
    {
      // The send button is taken by index, so it must stay first in the XAML application bar.
      g_btn_SendEmail = ( ApplicationBarIconButton ) ApplicationBar.Buttons[0];
    }

    protected override bool UpdateApplicationBarItemsWhen( string propertyName )
    {
      // Also refresh the bar when DoSendEmailEnabled changes, so the button follows validation.
      return base.UpdateApplicationBarItemsWhen( propertyName ) || propertyName == INPCHelper.GetPropertyName( () => ViewModel.DoSendEmailEnabled );
    }

    protected override void UpdateApplicationBarItems()
    {
      base.UpdateApplicationBarItems();
      g_btn_SendEmail.IsEnabled = ViewModel.DoSendEmailEnabled;
    }

    #endregion Methods
  }
}
