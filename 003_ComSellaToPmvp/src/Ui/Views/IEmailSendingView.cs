/*
 * Defines what a view must offer to collect email text: a prompt, the user's text, a send event
 * and a way to focus the text control.
 */
using System;

namespace Com.SellaTo.Pmvp.Ui.Views
{
  public interface IEmailSendingView : IView
  {
    #region Events

    event Action DoSendEmail;

    #endregion Events

    #region Properties

    string Prompt { get; set; }
    string UserText { get; set; }
    #endregion Properties

    #region Methods

    void FocusOnUserTextControl();

    #endregion Methods
  }
}
