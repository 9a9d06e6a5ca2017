/*
 * Sends one synchronous HTTP request and returns the response body as a string. The public
 * wrappers fix the verb and content type and all pass to the private WebRequest method. PATCH and
 * the JSON POST send JSON, and the rest use form encoding. WebRequest adds an optional Basic
 * authorization header and one optional extra header, writes a body only for POST and PATCH, and
 * returns the Location header instead when the body is empty.
 */
using System.IO;
using System.Net;

namespace ArkServerConfig
{
    class RestApiRequest
    {
        /// <summary>
        /// Each name is sent as the HTTP verb through ToString, so the spelling must match the verb
        /// exactly.
        /// </summary>
        public enum WebRequestMethod
        {
            GET,
            POST,
            PATCH,
            DELETE,
            PUT
        }
        public const string FORM = "application/x-www-form-urlencoded";
        public const string JSON = "application/json";

        public static string WebRequestGET(string url)
        {
            return WebRequest(WebRequestMethod.GET, url, string.Empty, string.Empty, FORM);
        }
        public static string WebRequestPATCH(string url, string post)
        {
            return WebRequest(WebRequestMethod.PATCH, url, post, string.Empty, JSON);
        }
        public static string WebRequestDELETE(string url)
        {
            return WebRequest(WebRequestMethod.DELETE, url, string.Empty, string.Empty, FORM);
        }

        /// <summary>
        /// Sends a POST whose body is an empty form-encoded string.
        /// </summary>
        public static string WebRequestPOST(string url)
        {
            return WebRequest(WebRequestMethod.POST, url, string.Empty, string.Empty, FORM);
        }

        public static string WebRequestPOST(string url, string postData)
        {
            return WebRequest(WebRequestMethod.POST, url, postData, string.Empty, FORM);
        }
        public static string WebRequestPOSTJSON(string url, string postData, string[] headers = null)
        {
            return WebRequest(WebRequestMethod.POST, url, postData, string.Empty, JSON, headers);
        }

        public static string WebRequestGET(string url, string authKey)
        {
            return WebRequest(WebRequestMethod.GET, url, string.Empty, authKey, FORM);
        }
        public static string WebRequestPOST(string url, string postData, string authKey)
        {
            return WebRequest(WebRequestMethod.POST, url, postData, authKey, FORM);
        }
        static string WebRequest(WebRequestMethod method, string url, string postData, string authKey, string contentType, string[] headers= null)
        {
            var request = System.Net.WebRequest.Create(url) as HttpWebRequest;
            request.Method = method.ToString();
            // Skips the Expect: 100-continue handshake, so the body goes out at once instead of
            // after the server's interim reply.
            request.ServicePoint.Expect100Continue = false;
            if (!string.IsNullOrEmpty(authKey))
            {
                // The key follows "Basic " unchanged, so the caller must pass credentials that are
                // already encoded.
                request.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authKey);
            }

            if (headers != null)
            {
                // Only headers[0], used as the name, and headers[1], used as the value, are read,
                // and any further elements are ignored.
                request.Headers.Add(headers[0], headers[1]);
            }

            // GET, DELETE and PUT write no body, so postData and contentType have no effect for
            // them.
            if (method == WebRequestMethod.POST || method == WebRequestMethod.PATCH)
            {
                request.ContentType = contentType;
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                    streamWriter.Write(postData);
            }
            
            string responseString = string.Empty;
            // An error status code throws a WebException here instead of returning a body.
            var response = request.GetResponse();
            using (var streamReader = new StreamReader(response.GetResponseStream()))
                responseString = streamReader.ReadToEnd();

            // For example, a 201 reply with an empty body and a Location header pointing at the
            // new resource returns that header's value.
            if (string.IsNullOrEmpty(responseString) && response.Headers["Location"] != null)
            {
                responseString = response.Headers["Location"];
            }
            response.Close();
            return responseString;
        }
    }
}
