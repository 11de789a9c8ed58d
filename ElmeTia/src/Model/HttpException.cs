/*
 * An exception that carries the HTTP status code of a failed request. The HttpStatusCodeEx
 * overloads cast their value to HttpStatusCode, so codes outside the standard enum keep their
 * numeric value.
 */
using System;
using System.Net;

namespace ElmeTia.Model {
	[Serializable]
	public class HttpException : Exception {
		public HttpStatusCode StatusCode { get; }

		public HttpException(HttpStatusCode statusCode, string message) : base(message) {
			StatusCode = statusCode;
		}

		public HttpException(HttpStatusCode statusCode, string message, Exception innerException) : base(message, innerException) {
			StatusCode = statusCode;
		}

		public HttpException(HttpStatusCodeEx statusCode, string message) : this((HttpStatusCode)statusCode, message) { }

		public HttpException(HttpStatusCodeEx statusCode, string message, Exception innerException) : this((HttpStatusCode)statusCode, message, innerException) { }
	}
}
