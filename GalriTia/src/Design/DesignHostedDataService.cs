/*
 * Answers GetLayers with two fixed published layers, ignores the key and customer id, and runs the
 * callback at once on the caller's thread.
 */
using System;
using System.Collections.Generic;
using GalriTia.Model;

namespace GalriTia.Design
{
    /// <summary>
    /// Design-time hosted layers: two published layers.
    /// </summary>
    public class DesignHostedDataService : IHostedDataService
    {
        public void GetLayers(string key, string customerId, Action<ICollection<JallenexLayer>, string, string> callback)
        {
            var layers = new List<JallenexLayer>
            {
                new JallenexLayer { LayerName = "parcels", DisplayName = "Parcels", ClientDisplayName = "Parcels", Status = JallenexLayer.StatusPublished, LastPublished = new DateTime(2015, 6, 1) },
                new JallenexLayer { LayerName = "roads", DisplayName = "Roads", ClientDisplayName = "Roads", Status = JallenexLayer.StatusPublished, LastPublished = new DateTime(2015, 5, 12) }
            };
            // The two trailing strings are always passed empty.
            callback(layers, string.Empty, string.Empty);
        }
    }
}
