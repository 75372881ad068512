/*
 * Data contract for a service response: the status code, its message and, for a token request,
 * the access token with its lifetime in seconds and its start time in milliseconds, all strings.
 */
using System.Runtime.Serialization;

namespace CaltaLor.VO
{
    /// <summary>
    /// 服务返回信息类
    /// </summary>
    [DataContract]
    class ResponseInfo
    {
        private string statusCode;
        private string message;
        private string accessToken;
        private string expires;
        private string startTime;

        /// <summary>
        /// 状态码
        /// </summary>
        [DataMember(Name = "statusCode")]
        public string StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        /// <summary>
        /// 返回消息
        /// </summary>
        [DataMember(Name = "message")]
        public string Message
        {
            get { return message; }
            set { message = value; }
        }

        /// <summary>
        /// 访问令牌
        /// </summary>
        [DataMember(Name = "accessToken")]
        public string AccessToken
        {
            get { return accessToken; }
            set { accessToken = value; }
        }

        /// <summary>
        /// 有效期（秒）
        /// </summary>
        [DataMember(Name = "expires")]
        public string Expires
        {
            get { return expires; }
            set { expires = value; }
        }

        /// <summary>
        /// 起始时间（毫秒）
        /// </summary>
        [DataMember(Name = "startTime")]
        public string StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }
    }
}
