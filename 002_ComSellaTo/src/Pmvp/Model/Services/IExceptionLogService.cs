/*
 * Contract for logging exceptions into a log that can be checked for, read as text and deleted.
 */
using System;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface IExceptionLogService
    {
        bool HasExceptionLog { get; }
        string GetExceptionLog();
        void LogException(Exception ex);
        void DeleteExceptionLog();
    }
}
