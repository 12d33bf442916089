/*
 * HttpError pairs a numeric status code with the server's reply text. Assigning AsString tries to
 * parse the text as JSON and, when it has a "message" field, keeps only that message for AsString
 * and Message. The three-argument constructor first builds a JSON document from its parts, so it
 * takes the same path. For example, (404, "WebError:", "x") gives Message "x" and HttpCode "404".
 */
using System;
using SimpleJSON;

namespace Rendavio.Online
{
	internal class OnlineException : Exception
	{
	}

	internal class HttpError : OnlineException
	{
		private string m_data;

        public JSONNode AsJSon { get; private set; }

        public long HttpCodeInt { get; private set; }

        /// <summary>
        /// When the text parsed as JSON, the code comes from its "httpCode" field; otherwise it is
        /// the numeric code as text.
        /// </summary>
        public string HttpCode
        {
            get
            {
                if (AsJSon == null)
                {
                    return Convert.ToString(HttpCodeInt);
                }

                return AsJSon.AsObject["httpCode"].Value;
            }
        }

        public string AsString
        {
            get
            {
                return m_data;
            }

            set
            {
                m_data = value;
                try
                {
                    AsJSon = JSONNoGarbage.Parse(m_data);
                    if (AsJSon != null)
                    {
                        var message = AsJSon["message"];
                        if (message != null)
                        {
                            m_data = message.Value;
                        }
                    }
                }
                catch (Exception) {
                    // not a Json string
                }
            }
        }

        public HttpError(long httpCode, string errorCode, string errorMsg)
        {
            string jsonError = $"{{ \"httpCode\": {httpCode}, \"errorCode\": \"{errorCode}\", \"message\": \"{errorMsg}\"}}";
            AsString = jsonError;
            // Set after AsString, but the setter does not read it, so the order does not matter.
            HttpCodeInt = httpCode;
        }

        public HttpError(long httpCode, string msg)
        {
            AsString = msg;
            HttpCodeInt = httpCode;
        }

		public override string Message
        {
            get
            {
                return m_data;
            }
		}
	}
}
