/*
 * Defines the messages for preparing and uploading layer data. The two request types carry the
 * same fields. The prepare reply echoes layer name, format, new-layer flag and customer id, and
 * adds user id and status. Both reply types extend WebResponse, so the shared parse reads their
 * success and error fields before data is used.
 */
using System;

namespace GalriTia.Web.Messages
{
	public class PrepareForUploadRequest
	{
		#region ' Properties '
		public string layer_name { get; set; }
		public string file_format { get; set; }
		public Boolean new_layer { get; set; }
		public string customer_id { get; set; }
		public string client_display_name { get; set; }
		public string client { get; set; }
		#endregion ' Properties '
	}

	/// <summary>
	/// This must derive from WebResponse, because the shared parse treats any other type as
	/// returning no data.
	/// </summary>
	public class PrepareForUploadResponse : WebResponse
	{
		public PrepareForUploadResult data { get; set; }
	}


	public class PrepareForUploadResult
	{
		#region ' Properties '
		public string layer_name { get; set; }
		public string file_format { get; set; }
		public Boolean new_layer { get; set; }
		public string customer_id { get; set; }
		public string user_id { get; set; }
		public string status { get; set; }
		#endregion ' Properties '
	}

	public class UploadDataRequest
	{
		#region ' Properties '
		public string layer_name { get; set; }
		public string file_format { get; set; }
		public Boolean new_layer { get; set; }
		public string customer_id { get; set; }
		public string client_display_name { get; set; }
		public string client { get; set; }
		#endregion ' Properties '
	}

	public class UploadDataResponse : WebResponse
	{
		public UploadResult data { get; set; }
	}
}
