using System.Collections.Generic;

namespace Com.SellaTo.Pmvp.Model.Services
{
    /// <summary>
    /// Key-value state kept while the app is suspended; it has no Save.
    /// </summary>
    public interface ITransientAppStateService : IDictionary<string, object>
    {
    }
}
