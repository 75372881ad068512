/*
 * Data contract for a message. Each DataMember name maps one property to a camelCase key. The
 * contract serializer ignores members that lack the attribute, so IsRead and ReadTime are local
 * state only: they are never read from or written to serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace CaltaLor.VO
{
    /// <summary>
    /// 消息类
    /// </summary>
    [DataContract]
    class Message
    {
        /// <summary>
        /// Backing fields. The contract serializer does not run constructors, so a key absent from
        /// the input leaves its field at the type default: null for the strings, 0 for sendCount,
        /// false for isRead.
        /// </summary>
        private string elsAccount;
        private string elsSubAccount;
        private string toElsAccount;
        private string toElsSubAccount;
        private int sendCount;
        private string module;
        private string msgId;
        private string msgContent;
        private string msgUrl;
        private string msgType;
        private string msgTitle;
        private string handleFlag;
        private string fromName;
        private bool isRead;
        private DateTime readTime;
        
        /// <summary>
        /// 收信人ELS帐号
        /// </summary>
        [DataMember(Name = "elsAccount")]
        public string ElsAccount
        {
            get { return elsAccount; }
            set { elsAccount = value; }
        }

        /// <summary>
        /// 收信人ELS子帐号
        /// </summary>
        [DataMember(Name = "elsSubAccount")]
        public string ElsSubAccount
        {
            get { return elsSubAccount; }
            set { elsSubAccount = value; }
        }

        /// <summary>
        /// 送信方ELS帐号
        /// </summary>
        [DataMember(Name = "toElsAccount")]
        public string ToElsAccount
        {
            get { return toElsAccount; }
            set { toElsAccount = value; }
        }

        /// <summary>
        /// 送信方ELS帐套
        /// </summary>
        [DataMember(Name = "toElsSubAccount")]
        public string ToElsSubAccount
        {
            get { return toElsSubAccount; }
            set { toElsSubAccount = value; }
        }

        /// <summary>
        /// 发送次数
        /// </summary>
        [DataMember(Name = "sendCount")]
        public int SendCount
        {
            // The Name values must match the serialized keys exactly, case included; a property
            // can be renamed freely, but changing a Name breaks the mapping for that key.
            get { return sendCount; }
            set { sendCount = value; }
        }

        /// <summary>
        /// 发送消息业务模块
        /// </summary>
        [DataMember(Name = "module")]
        public string Module
        {
            get { return module; }
            set { module = value; }
        }

        /// <summary>
        /// 发送消息ID
        /// </summary>
        [DataMember(Name = "msgId")]
        public string MsgId
        {
            get { return msgId; }
            set { msgId = value; }
        }

        /// <summary>
        /// 发送消息内容
        /// </summary>
        [DataMember(Name = "msgContent")]
        public string MsgContent
        {
            get { return msgContent; }
            set { msgContent = value; }
        }

        /// <summary>
        /// 发送消息URL
        /// </summary>
        [DataMember(Name = "msgUrl")]
        public string MsgUrl
        {
            get { return msgUrl; }
            set { msgUrl = value; }
        }

        /// <summary>
        /// 发送消息类型
        /// </summary>
        [DataMember(Name = "msgType")]
        public string MsgType
        {
            get { return msgType; }
            set { msgType = value; }
        }

        /// <summary>
        /// 发送消息标题
        /// </summary>
        [DataMember(Name = "msgTitle")]
        public string MsgTitle
        {
            get { return msgTitle; }
            set { msgTitle = value; }
        }

        /// <summary>
        /// 发送消息标记
        /// </summary>
        [DataMember(Name = "handleFlag")]
        public string HandleFlag
        {
            get { return handleFlag; }
            set { handleFlag = value; }
        }

        /// <summary>
        /// 发送方人员名称
        /// </summary>
        [DataMember(Name = "fromName")]
        public string FromName
        {
            get { return fromName; }
            set { fromName = value; }
        }

        /// <summary>
        /// Has no DataMember attribute, so this flag is only ever set in code and starts false.
        /// </summary>
        public bool IsRead
        {
            get { return isRead; }
            set { isRead = value; }
        }

        /// <summary>
        /// Also outside the contract; until it is set it holds DateTime.MinValue.
        /// </summary>
        public DateTime ReadTime
        {
            get { return readTime; }
            set { readTime = value; }
        }

    }
}
