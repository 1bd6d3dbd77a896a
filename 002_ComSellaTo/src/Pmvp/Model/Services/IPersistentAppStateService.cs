/*
 * String-keyed dictionary of state values, plus a Save method to persist them.
 */
using System.Collections.Generic;

namespace Com.SellaTo.Pmvp.Model.Services
{
    public interface IPersistentAppStateService : IDictionary<string, object>
    {
        void Save();
    }
}
