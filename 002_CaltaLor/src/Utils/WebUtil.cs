/*
 * Sends the program's HTTP GET and form POST requests and reads one named parameter out of a URL.
 * Both request kinds go through CreateRequest, which applies the user agent, optional timeout,
 * headers and cookies. They then go through GetResponse, which returns error-status responses
 * instead of throwing. GetResponseText reads a body as UTF-8 and disposes the response, so each
 * response should end up there or be disposed by its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CaltaLor.Utils
{
    public static class WebUtil
    {
        private const string DefaultUserAgent = "CaltaLor";

        /// <summary>
        /// 取url中name=之后到分隔符或结尾的值，没有时返回空字符串
        /// </summary>
        public static string GetQueryParam(string url, string name, string separator)
        {
            Match match = Regex.Match(url, "(?:^|[?&]|" + Regex.Escape(separator) + ")" + Regex.Escape(name) + "=(.*?)(?:" + Regex.Escape(separator) + "|$)");
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        public static HttpWebResponse SendGetRequest(string url)
        {
            // Plain GET with the default user agent, the default timeout, no extra headers and no
            // cookies.
            return SendGetRequest(url, null, null, null, null);
        }

        public static HttpWebResponse SendGetRequest(string url, IDictionary<string, string> headers, int? timeout, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = CreateRequest(url, "GET", headers, timeout, userAgent, cookies);
            return GetResponse(request);
        }

        /// <summary>
        /// 以表单方式提交参数
        /// </summary>
        public static HttpWebResponse SendPostRequest(string url, IDictionary<string, string> parameters, IDictionary<string, string> headers, int? timeout, string userAgent, Encoding requestEncoding, CookieCollection cookies)
        {
            HttpWebRequest request = CreateRequest(url, "POST", headers, timeout, userAgent, cookies);
            request.ContentType = "application/x-www-form-urlencoded";
            // Uri.EscapeDataString writes UTF-8 percent codes, so the joined body is ASCII
            // whatever requestEncoding is; "张 三" becomes "%E5%BC%A0%20%E4%B8%89". A null value is
            // sent as "key=", and no parameters give an empty body that is still written.
            List<string> pairs = new List<string>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> parameter in parameters)
                {
                    pairs.Add(Uri.EscapeDataString(parameter.Key) + "=" + Uri.EscapeDataString(parameter.Value ?? ""));
                }
            }
            byte[] data = (requestEncoding ?? Encoding.UTF8).GetBytes(string.Join("&", pairs));
            // The body must be fully written and the stream closed before GetResponse sends the
            // request.
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return GetResponse(request);
        }

        public static string GetResponseText(HttpWebResponse response)
        {
            // The response is disposed even when reading throws. The body is always decoded as
            // UTF-8, whatever charset the server names.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static HttpWebRequest CreateRequest(string url, string method, IDictionary<string, string> headers, int? timeout, string userAgent, CookieCollection cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            // A null user agent falls back to "CaltaLor".
            request.UserAgent = userAgent ?? DefaultUserAgent;
            // Without a value, HttpWebRequest keeps its default timeout of 100 seconds.
            if (timeout.HasValue)
            {
                request.Timeout = timeout.Value;
            }
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            if (cookies != null)
            {
                // Each request gets its own container, so cookies the server sets stay with that
                // request only.
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            return request;
        }

        /// <summary>
        /// 服务器返回错误状态时也返回响应，由调用方检查状态码
        /// </summary>
        private static HttpWebResponse GetResponse(HttpWebRequest request)
        {
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // With no response at all, as on a refused connection or a timeout, the original
                // exception is rethrown. Otherwise the error response, such as a 404, is returned
                // for the caller to check.
                if (ex.Response == null)
                {
                    throw;
                }
                return (HttpWebResponse)ex.Response;
            }
        }
    }
}
