/*
 * Builds event data for a layer-list reply, exposing the reply's layer collection only when
 * parsing succeeds.
 */
using GalriTia.Web.Messages;
using RestSharp;
using System.Collections.Generic;

namespace GalriTia.Web.EventArgs
{
	public class GetLayersCompletedEventArgs : RequestCompletedEventArgs
	{
		public GetLayersCompletedEventArgs(IRestResponse response)
		{
			GetLayersResponse content = ParseResponse<GetLayersResponse>(response);
			if (success)
			{
				layers = content.data;
			}
		}

		/// <summary>
		/// Left null when the request fails.
		/// </summary>
		public ICollection<JallenexLayer> layers { get; private set; }
	}
}
