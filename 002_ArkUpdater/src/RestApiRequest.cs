/*
 * Thin helpers over HttpWebRequest that send a request and return the response body as text. Every
 * public method fixes the HTTP method and content type and passes through to one private
 * WebRequest, which builds, sends and reads the request.
 */
using System.IO;
using System.Net;

namespace ArkUpdater
{
    /// <summary>
    /// Utility class for the WebRequests
    /// </summary>
    public class RestApiRequest
    {
        /// <summary>
        /// Each name is sent verbatim through ToString as the HTTP method, so the names must match
        /// method tokens.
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
            return WebRequest(WebRequestMethod.PATCH, url, post, string.Empty, JSON, null);
        }

        public static string WebRequestDELETE(string url)
        {
            return WebRequest(WebRequestMethod.DELETE, url, string.Empty, string.Empty, FORM);
        }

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

        /// <summary>
        /// Sets a 20-second timeout and turns off Expect: 100-continue, so the body goes out
        /// without waiting for the server's interim reply. authKey is put after Basic exactly as
        /// given, so it must already be encoded. From headers only the first two elements are used,
        /// as one name and one value.
        /// </summary>
        private static string WebRequest(WebRequestMethod method, string url, string postData, string authKey,
            string contentType, string[] headers=null)
        {
            var httpWebRequest = System.Net.WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Method = method.ToString();
            httpWebRequest.ServicePoint.Expect100Continue = false;
            httpWebRequest.Timeout = 20000;
            if (!string.IsNullOrEmpty(authKey))
            {
                httpWebRequest.Headers.Add(HttpRequestHeader.Authorization, "Basic " + authKey);
            }
            if (headers != null)
            {
                httpWebRequest.Headers.Add(headers[0], headers[1]);
            }
            // Only POST and PATCH get a content type and a body; for the other methods postData is
            // never sent.
            if (method == WebRequestMethod.POST || method == WebRequestMethod.PATCH)
            {
                httpWebRequest.ContentType = contentType;
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    streamWriter.Write(postData);
                }
            }

            string strResponse = string.Empty;
            // GetResponse throws a WebException for error status codes, so callers receive an
            // exception rather than an empty string.
            WebResponse webResponse = httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
            {
                strResponse = streamReader.ReadToEnd();
            }

            // An empty body falls back to the Location header, which lets a caller read a redirect
            // or created-resource address; if neither is present the result is empty.
            if (string.IsNullOrEmpty(strResponse))
            {
                var loc = webResponse.Headers["Location"];
                if (loc != null)
                    strResponse = loc;
            }

            webResponse.Close();

            return strResponse;
        }
    }
}
