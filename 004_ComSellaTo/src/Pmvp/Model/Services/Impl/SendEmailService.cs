/*
 * Opens the phone's email compose screen prefilled with recipient, subject and body, and returns
 * false if building or showing it throws.
 */
using System;
using Microsoft.Phone.Tasks;

namespace Com.SellaTo.Pmvp.Model.Services.Impl
{
    public class SendEmailService : ISendEmailService, IDisposable
    {
        #region ISendEmailService Members

        public bool Send(string to, string subject, string body)
        {
            try
            {
                EmailComposeTask task = new EmailComposeTask();
                task.To = to;
                task.Subject = subject;
                task.Body = body;
                task.Show();

                // True means only that the compose screen was shown; the user still decides
                // whether to send.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
