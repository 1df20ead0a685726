/*
 * Holds status fields shared by reply bodies, which are copied onto event data when success is
 * false.
 */
using System;

namespace GalriTia.Web.Messages
{
	public class WebResponse
	{
		public Boolean success { get; set; }
		public string error { get; set; }
		public string error_code { get; set; }
		public string user_message { get; set; }
		public string error_type { get; set; }
	}
}
