/*
 * Gets an access token from the configured token URL, keeps it with its lifetime in static state,
 * and adds it with the account to outgoing HTTP requests. GetAuthInfo calls GetToken each time, so
 * every authenticated GET or POST first makes its own token request before the real one. The
 * one-argument overloads and the GetResponseText and GetResponseInfo wrappers all come down to
 * those two send methods, turning the response into text and then into a ResponseInfo. Failures
 * are logged and come back as false, an empty dictionary or null, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using CaltaLor.Global;
using CaltaLor.VO;
using System.Net;

namespace CaltaLor.Utils
{
    internal static class ServiceUtil
    {
        #region AccessToken&Expires

        private static String _accessToken;
        public static String AccessToken
        {
            get { return ServiceUtil._accessToken; }
            set { ServiceUtil._accessToken = value; }
        }
        /// <summary>
        /// IsTokenValid treats Expires as seconds and StartTime as milliseconds; GetToken fills
        /// both from the token response.
        /// </summary>
        private static long _expires;
        public static long Expires
        {
            get { return ServiceUtil._expires; }
            set { ServiceUtil._expires = value; }
        }
        private static long _startTime;
        public static long StartTime
        {
            get { return ServiceUtil._startTime; }
            set { ServiceUtil._startTime = value; }
        }
        #endregion

        #region 提供给浏览器进行鉴权的token等信息
        /// <summary>
        /// 判断token是否有效
        /// </summary>
        public static bool IsTokenValid()
        {
            if (String.IsNullOrEmpty(ServiceUtil.AccessToken)) return false; 
            // Elapsed milliseconds since StartTime are compared with Expires scaled to
            // milliseconds: Expires 7200 allows 7,200,000 ms, so a token started 7,300,000 ms ago
            // is invalid. StartTime comes from the server while the current time is local.
            if ((DateTimeUtil.CurrentTimeMillis() - ServiceUtil.StartTime) > ServiceUtil.Expires * 1000)
            {
                return false;
            }
            else return true;
        }

        /// <summary>
        /// 获取请求授权用的token，不直接返回，而是存到本类的静态属性中
        /// </summary>
        public static bool GetToken()
        {
            // result stays false on every path except the early return, so a non-OK HTTP status or
            // an empty body gives false without a log entry.
            bool result = false;
            try
            {
                HttpWebResponse httpWebResponse = WebUtil.SendGetRequest(SystemParam.TokenUrl);
                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    String responseText = WebUtil.GetResponseText(httpWebResponse);
                    if (!String.IsNullOrEmpty(responseText))
                    {
                        ResponseInfo responseInfo = JsonUtil.JsonDeserializeBySingleData<ResponseInfo>(responseText);
                        // A status other than "200" in the body becomes an exception carrying the
                        // server message, so the catch below logs it and false is returned.
                        if (responseInfo.StatusCode.Equals("200"))
                        {
                            ServiceUtil.AccessToken = responseInfo.AccessToken;
                            // long.Parse throws on a missing or non-numeric value and lands in the
                            // catch, by which point AccessToken has already been replaced.
                            ServiceUtil.Expires = long.Parse(responseInfo.Expires);
                            ServiceUtil.StartTime = long.Parse(responseInfo.StartTime);
                            return true;
                        }
                        else throw new Exception(responseInfo.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
            }
            return result;
        }

        public static IDictionary<String, String> GetAuthInfo()
        {
            IDictionary<String, String> authInfoDic = new Dictionary<String, String>();
            try
            {
                // A failed token fetch throws before any entry is added, so callers get an empty
                // dictionary and their request carries no auth headers.
                if (!ServiceUtil.GetToken()) throw new Exception("获取AccessToken失败");
                authInfoDic.Add("elsAccount", SystemParam.ElsAccount);
                authInfoDic.Add("accessToken", ServiceUtil.AccessToken);
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
            }

            return authInfoDic;
        }
        #endregion

        #region 粘贴url
        /// <summary>
        /// 在url之中嵌入参数
        /// </summary>
        public static string AppendParamAtUrl(string url, string ParamName, string ParamValue)
        {
            try
            {

                // The lookbehind matches only name=value and leaves its leading ? or & in place;
                // every occurrence is removed, in any letter case, and ParamName is read as regex
                // pattern text.
                Regex regexParam = new Regex(String.Format("(?<=[?&]){0}=[^&]*", ParamName), RegexOptions.IgnoreCase);
                Regex regexAmpersand = new Regex(@"[&]{2,}", RegexOptions.IgnoreCase);
                //将已存在的多个参数ParamName的置空
                String oldUrl = regexParam.Replace(url, "");

                //拼装最新的贴有新的参数的url
                if (oldUrl.IndexOf("?") == -1)
                {
                    oldUrl = oldUrl + String.Format("?{0}={1}", ParamName, ParamValue);
                }
                else
                {
                    oldUrl = oldUrl + String.Format("&{0}={1}", ParamName, ParamValue);
                }
                //将两个&变成一个&
                oldUrl = regexAmpersand.Replace(oldUrl, "&");
                //将?&变成？
                oldUrl = oldUrl.Replace("?&", "?");
                // Example: "p?a=1&token=x&b=2" with token=y becomes "p?a=1&&b=2", then
                // "p?a=1&&b=2&token=y", then "p?a=1&b=2&token=y"; "p?token=x" becomes "p?", then
                // "p?&token=y", then "p?token=y".
                return oldUrl;
            }
            catch (Exception e)
            {
                LogUtil.Write(e);
                // Any exception, such as a null url, is logged and null is returned.
                return null;
            }
        }
        #endregion

        #region 提供给系统内部调用的用来收发请求和接收返回的方法
        public static HttpWebResponse SendGetRequest(String url, int? timeout, IDictionary<String, String> headerInfos, String userAgent, CookieCollection cookies)
        {
            try
            {
                // Each call fetches a fresh token through GetAuthInfo before sending.
                IDictionary<String, String> authInfoDic = ServiceUtil.GetAuthInfo();
                if (headerInfos != null)
                {
                    // This sets the auth entries in the caller's own dictionary, replacing any
                    // elsAccount or accessToken already there.
                    foreach (var key in authInfoDic.Keys)
                    {
                        headerInfos[key] = authInfoDic[key];
                    }
                }
                else headerInfos = authInfoDic;
                // WebUtil takes the headers before the timeout, unlike this method's own parameter
                // order.
                return WebUtil.SendGetRequest(url, headerInfos, timeout, userAgent, cookies);
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
            }
            // Reached only after an exception was caught and logged.
            return null;
        }

        public static HttpWebResponse SendPostRequest(String url, IDictionary<String, String> parameters, IDictionary<String, String> headerInfos, int? timeout, String userAgent, Encoding requestEncoding, CookieCollection cookies)
        {
            try
            {
                IDictionary<String, String> authInfoDic = ServiceUtil.GetAuthInfo();
                // As in the GET variant, a non-null headerInfos is changed in place, with its
                // elsAccount and accessToken entries overwritten.
                if (headerInfos != null)
                {
                    foreach (var key in authInfoDic.Keys)
                    {
                        headerInfos[key] = authInfoDic[key];
                    }
                }
                else headerInfos = authInfoDic;
                return WebUtil.SendPostRequest(url, parameters, headerInfos, timeout, userAgent, requestEncoding, cookies);
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
            }
            return null;
        }
        #endregion

        #region 提供给浏览器调用的http请求方法
        public static HttpWebResponse SendGetRequest(string url)
        {
            // Passes null for timeout, headers, user agent and cookies, so the only headers sent
            // are the auth entries.
            return SendGetRequest(url, null, null, null, null);
        }

        public static HttpWebResponse SendPostRequest(string url, IDictionary<string, string> parameters)
        {
            // Passes null for every optional setting, so only the auth entries go out as headers.
            return SendPostRequest(url, parameters, null, null, null, null, null);
        }

        public static String GetResponseTextByGet(string url)
        {
            try
            {
                // A null response from SendGetRequest goes straight to GetResponseText; any
                // exception that raises is logged and null is returned.
                return WebUtil.GetResponseText(ServiceUtil.SendGetRequest(url));
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
                return null;
            }
        }

        public static String GetResponseTextByPost(string url, IDictionary<string, string> parameters)
        {
            try
            {
                // Same as the GET text wrapper, built on the POST send path with the given form
                // parameters.
                return WebUtil.GetResponseText(ServiceUtil.SendPostRequest(url, parameters));
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
                return null;
            }
        }

        public static ResponseInfo GetResponseInfoByGet(string url)
        {
            try
            {
                // Null text from the GET wrapper goes to the deserializer; any exception there is
                // logged and gives null.
                return JsonUtil.JsonDeserializeBySingleData<ResponseInfo>(ServiceUtil.GetResponseTextByGet(url));
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
                return null;
            }
        }

        public static ResponseInfo GetResponseInfoByPost(string url, IDictionary<string, string> parameters)
        {
            try
            {
                // Mirrors the GET variant, deserializing the text returned by the POST wrapper.
                return JsonUtil.JsonDeserializeBySingleData<ResponseInfo>(ServiceUtil.GetResponseTextByPost(url, parameters));
            }
            catch (Exception ex)
            {
                LogUtil.Write(ex);
                return null;
            }
        }
        #endregion
    }
}
