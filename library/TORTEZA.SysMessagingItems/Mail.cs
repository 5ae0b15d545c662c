/*
 * Carries a mail message as a serializable set of auto-properties on top of GenericMessageItem.
 * Its row-based constructor is the only item constructor here that forwards a recipient table as
 * well as the message id, row and attachments.
 */
using System;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A mail message (IPM.Note).
    /// </summary>
    [Serializable]
    public class Mail : GenericMessageItem
    {
        public Mail() { }
        public Mail(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments, DataTable p_objRecipients)
            : base(p_lMsgID, p_objRow, p_objAttachments, p_objRecipients) { }
        public int BodyFormat { get; set; }
        public string BodyPrefix { get; set; }
        /// <summary>
        /// The HTML body is kept as raw bytes, and no property beside it records their text
        /// encoding.
        /// </summary>
        public byte[] ByteArrHtmlBody { get; set; }
        public int FlagStatus { get; set; }
        public int Importance { get; set; }
        public string InetAcctID { get; set; }
        public string InetAcctName { get; set; }
        public string InternetMessageID { get; set; }
        public string ListUnsubscribe { get; set; }
        /// <summary>
        /// GetMD5Value gives this kind of text: an uppercase hex MD5 over sender, To, CC, subject,
        /// SentOn in round-trip form and InternetMessageID, joined by U+0001.
        /// </summary>
        public string MD5 { get; set; }
        public string MessageClass { get; set; }
        public string NextSendAcct { get; set; }
        public object Parent { get; set; }
        public string PrimarySentAcct { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        public string RemoteEID { get; set; }
        public int Sensitivity { get; set; }
        public bool Sent { get; set; }
        public string TransportMessageHeader { get; set; }
        public string XMailer { get; set; }
        /// <summary>
        /// Uses the same numbers as olImportance and ImportanceLevel.
        /// </summary>
        [Serializable]
        public enum Importance_Level_Enum
        {
            olImportanceHigh = 2,
            olImportanceLow = 0,
            olImportanceNormal = 1,
        }
        [Serializable]
        public enum Message_Sensitivity_Level
        {
            Normal = 0,
            Personal = 1,
            Private = 2,
            Confidential = 3,
        }
    }
}
