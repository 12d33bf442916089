/*
 * Builds an HTTP request from the settable properties, sends it with UnityWebRequest inside a
 * coroutine, and resolves the inherited AsyncValue with either Value or FailedValue. Callers set
 * Method, Url, Headers and a body or parameters, then call Send. Send starts StartRestCoroutine on
 * AsyncManager's script object. A transport failure, an unreachable network or a status outside
 * 0..399 produces an HttpError. A successful body is deserialized into TResult; if parsing throws,
 * HandleException stores a diagnostic string instead. Dispose releases the underlying request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using SimpleJSON;
using System.Text;

namespace Rendavio.Online
{
    public class HttpRequestResult<TResult> : AsyncValue<TResult>
    {
        /// <summary>
        /// Raw response body, filled only after the transfer completes without a transport error;
        /// GetContent and HandleException read it.
        /// </summary>
        private string m_json;
        /// <summary>
        /// Kept so Dispose can release the request even while it is still in flight.
        /// </summary>
        private UnityWebRequest m_request;

        public HttpRequestResult()
            : base()
        {
            // Starting with empty headers and an empty body lets the coroutine iterate and encode
            // them without null checks; an empty body also means no upload handler is attached.
            Headers = new Dictionary<string, string>();
            Body = string.Empty;
		}

        public string Method { get; set; }
		public string Url { get; set; }
        public string Body { get; set; }
        public string UrlEncoded { get; set; }
        public string ContentType { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public Dictionary<string, string> ResponseHeaders { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
        /// <summary>
        /// Write-only setter that replaces Body with escaped key=value pairs joined by '&amp;'; for
        /// example, {a:"1", b:"2"} gives "a=1&amp;b=2". A null or empty dictionary leaves Body
        /// unchanged.
        /// </summary>
        public Dictionary<string, string> BodyUrlEncodedParameters
        {
            set
            {
                if (value != null && value.Count > 0)
                {
                    StringBuilder bodyUrlEncodedBuilder = new StringBuilder();
                    bool bFirstEntry = true;

                    foreach (KeyValuePair<string, string> parameter in value)
                    {
                        // Add query string separator
                        if (bFirstEntry)
                            bFirstEntry = false;
                        else
                            bodyUrlEncodedBuilder.Append("&");

                        // Add the encoded key -> value to the string.
                        bodyUrlEncodedBuilder.Append(WWW.EscapeURL(parameter.Key));
                        bodyUrlEncodedBuilder.Append("=");
                        bodyUrlEncodedBuilder.Append(
                            parameter.Key == "receipt" ? 
                            parameter.Value : // already encoded on iOS native side, we don't want to double encode it
                            WWW.EscapeURL(parameter.Value));
                    }

                    Body = bodyUrlEncodedBuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Collects the method, URL, each parameter, each UrlEncoded pair with '=' turned into a
        /// space, the raw body and the exception into one text. It logs that text and stores it as
        /// FailedValue, so this failure path carries a string rather than an HttpError.
        /// </summary>
        private void HandleException(Exception err)
        {
            var msg = "Unhandled exception for " + this.Method + " " + this.Url + "\n";
            if (this.Parameters != null)
            {
                foreach (var par in Parameters)
                {
                    msg += par.Key + " " + par.Value + "\n";
                }
            }

            if (this.UrlEncoded != null)
            {
                var pairs = UrlEncoded.Split('&');
                foreach (var pair in pairs)
                {
                    msg += pair.Replace('=', ' ') + '\n';
                }
            }

            msg += " Then Delegate or parsing of result failed:";
            if (this.m_json != null)
                msg += m_json;

            msg += "\n";
            msg += err.ToString();
            Logger.LogError($"[OnlineServices/HttpRequestResult][{this.Id}]" + msg);

            FailedValue = msg;
		}

        public void Send()
        {
            // Returns at once; the result only becomes available when the coroutine finishes.
            // AsyncManager.Instance must already exist.
            AsyncManager.Instance.Script.StartCoroutine(StartRestCoroutine());
        }

        /// <summary>
        /// The web request is released before the base class disposes its own state.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_request != null)
            {
                m_request.Dispose();
                m_request = null;
            }

            base.Dispose(disposing);
        }

        public IEnumerator StartRestCoroutine()
        {
            string url = Url;
			string method = Method;
            DebugName = Method + " " + Url;

            // Cleared at the start so headers from an earlier send never survive a failed retry.
            ResponseHeaders = null;

            bool hasParamter = this.Parameters != null && this.Parameters.Count > 0;
            bool hasUrlEncoded = !string.IsNullOrEmpty(this.UrlEncoded);
			if (hasParamter || hasUrlEncoded)
			{
                // Start adding the encoded entry to the url?
                StringBuilder urlBuilder = new StringBuilder();
                urlBuilder.Append(this.Url);

                // Start the query string.
                urlBuilder.Append("?");

                bool bFirstEntry = true;
				if (hasParamter)
				{
					foreach (KeyValuePair<string, string> parameter in this.Parameters)
					{
                        // Add query string separator
                        if (bFirstEntry)
                            bFirstEntry = false;
                        else
                            urlBuilder.Append("&");

                        // Add the encoded key -> value to the string.
                        urlBuilder.Append(WWW.EscapeURL(parameter.Key));
                        urlBuilder.Append("=");
                        urlBuilder.Append(WWW.EscapeURL(parameter.Value));
                    }
                }

                if (hasUrlEncoded)
				{
                    if (!bFirstEntry) // If there was anything added, then we now need to add the separator.
                        urlBuilder.Append("&");

                    urlBuilder.Append(this.UrlEncoded);
                }

                // Build the final query string.
                url = urlBuilder.ToString();
			}

            string proxyUrl = OnlineConfiguration.ProxyName;
            
            // With no ContentType set, the request is sent as JSON.
            var contentType = ContentType == null ? "application/json" : ContentType;

            if (OnlineConfiguration.LogRequest)
            {
                var headers = "--header \"Content-Type: " + contentType + "\" ";
                foreach (var header in this.Headers)
                {
                    headers += "--header \"" + header.ToString()+ "\" ";
                }

				// Build the curl string for logging purposes.
				string curlString = "[" + this.Id + "]" + "curl.exe -k -X " + method + " --data \"" + this.Body.Replace("\"", "\\\"") + "\" \"" + url + "\" " + headers + string.Empty;
                if (proxyUrl != string.Empty)
                {
                    curlString += " --proxy " + proxyUrl;
                }
                curlString += "\n";
			}

            byte[] bodyByteArray = Encoding.UTF8.GetBytes(this.Body);

            var request = new UnityWebRequest(url);
            request.SetRequestHeader("Content-Type", contentType);
            // Stored before sending so Dispose can reach it during the wait below.
            m_request = request;

            foreach (var header in Headers)
            {
                request.SetRequestHeader(header.Key, header.Value);
            }

            request.method = this.Method;
            request.downloadHandler = new DownloadHandlerBuffer();
            // A body is attached only for methods other than GET and DELETE, and only when it is
            // non-empty.
            if (method != "GET" && method != "DELETE" && bodyByteArray.Length > 0)
            {
                request.uploadHandler = new UploadHandlerRaw(bodyByteArray);
            }

            AsyncOperation action = request.Send();

            // Suspends the coroutine until Unity reports the operation finished.
            yield return action;

            if (action.isDone)
            {
				// Reachability is checked before the request's own error, so an offline device
				// always reports "Internet not reachable" whatever responseCode holds.
				if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    FailedValue = new HttpError(request.responseCode, "WebError:", " Internet not reachable");
				    yield break;
                }

                if (request.isError)
                {
					FailedValue = new HttpError(request.responseCode,"WebError:", request.error);
                    yield break;
                }

                ResponseHeaders = request.GetResponseHeaders();
                m_json = request.downloadHandler.text;

                // Negative codes and codes of 400 or more are failures; HttpError receives the
                // body and pulls out its "message" field when the body is JSON.
                if (request.responseCode >= 400 || request.responseCode < 0)
                {
                    FailedValue = new HttpError(request.responseCode, m_json);
                } else
                {
                    try
                    {
						// Only SystemException is caught; the parse result is assigned to Value
						// only if deserialization succeeds.
						Value = GetContent<TResult>();
					}
                    catch(SystemException ex)
                    {
						HandleException(ex);
					}
                }
			}
		}

        /// <summary>
        /// Get server answer deserialized to specified type.
        /// 
        /// The type can only contains field of type int, string, bool, float and list.
        /// Because it use the Json serializer that has limited functionnality.
        /// </summary>
        public T GetContent<T>()
        {
            // m_json is null until a response arrives, so calling this earlier passes null to the
            // parser.
            return JsonHelper.FromJson<T>(m_json);
        }

        /// <summary>
        /// Get response body content.
        /// </summary>
        public object GetContent()
        {
            return m_json;
        }
    }
}
