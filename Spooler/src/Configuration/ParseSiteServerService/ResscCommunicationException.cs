/*
 * Exception for a failed edge-device request; it keeps the HTTP status code and folds that code
 * and the response body into its message.
 */
using System.Net;
using System.Runtime.Serialization;

namespace Spooler.Configuration.ParseSiteServerService;

[Serializable]
public class ResscCommunicationException : Exception
{
	public HttpStatusCode StatusCode { get; set; }

	public ResscCommunicationException(HttpStatusCode statusCode, string message)
		: base($"Request to obtain remote Edge Site Servers was unsuccessful. Request returned code: {statusCode} with message: {message}")
	{
		StatusCode = statusCode;
	}

	protected ResscCommunicationException(SerializationInfo info, StreamingContext context)
		: base(info, context)
	{
		// Reads back the value that GetObjectData stores under the same "StatusCode" key, so the
		// status code survives serialization together with the base exception data.
		StatusCode = (HttpStatusCode)info.GetValue("StatusCode", typeof(HttpStatusCode));
	}

	public override void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		base.GetObjectData(info, context);
		info.AddValue("StatusCode", StatusCode);
	}
}
