/*
 * Disposable contract that sends one message text to several recipients, returning a bool.
 */
using System;
using System.Collections.Generic;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface ISendMessageService : IDisposable
    {
        bool Send(IEnumerable<string> recipients, string msg);
    }
}
