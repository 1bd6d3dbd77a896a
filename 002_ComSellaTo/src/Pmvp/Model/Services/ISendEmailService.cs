/*
 * Disposable contract that sends one email from recipient, subject and body, returning a bool.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface ISendEmailService : IDisposable
    {
        bool Send(string to, string subject, string body);
    }
}
