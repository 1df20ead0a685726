using System;
using System.Collections.Generic;

namespace GalriTia.Model
{
    /// <summary>
    /// The layers the hosted-data service holds for an organization.
    /// </summary>
    public interface IHostedDataService
    {
        /// <summary>
        /// The callback gets the layers, or null on failure, with the error code and the message
        /// for the user.
        /// </summary>
        void GetLayers(string key, string customerId, Action<ICollection<JallenexLayer>, string, string> callback);
    }
}
