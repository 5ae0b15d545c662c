using System;
using System.Collections;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class Mail : GenericMessageItem
    {
        public Mail() { }
        public Mail(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments, DataTable p_objRecipients) { }
        public int _Reserved4;
        public int _Reserved5;
        public bool AlternateRecipientAllowed { get; set; }
        public bool AutoForwarded { get; set; }
        public string BCC { get; set; }
        public string BillingInformation { get; set; }
        public string Body { get; set; }
        public int BodyFormat { get; set; }
        public string BodyPrefix { get; set; }
        public byte[] ByteArrHtmlBody { get; set; }
        public string Categories { get; set; }
        public string CC { get; set; }
        public string Companies { get; set; }
        public string Contacts { get; set; }
        public string ConversationIndex { get; set; }
        public string ConversationTopic { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime DeferredDeliveryTime { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public bool DownloadPictures { get; set; }
        public string EntryID { get; set; }
        public DateTime ExpiryTime { get; set; }
        public DateTime FlagDueBy { get; set; }
        public int FlagIcon { get; set; }
        public string FlagRequest { get; set; }
        public int Flags { get; set; }
        public int FlagStatus { get; set; }
        public bool HidePaperClip { get; set; }
        public string HTMLBody { get; set; }
        public int Importance { get; set; }
        public string InetAcctID { get; set; }
        public string InetAcctName { get; set; }
        public int InternetCodepage { get; set; }
        public string InternetMessageID { get; set; }
        public DateTime LastModificationTime { get; set; }
        public string ListUnsubscribe { get; set; }
        public string MD5 { get; set; }
        public string MessageClass { get; set; }
        public string Mileage { get; set; }
        public bool Modified { get; set; }
        public string NextSendAcct { get; set; }
        public bool NoAging { get; set; }
        public bool OriginatorDeliveryReportRequested { get; set; }
        public int OutlookInternalVersion { get; set; }
        public string OutlookVersion { get; set; }
        public object Parent { get; set; }
        public string PrimarySentAcct { get; set; }
        public bool ReadReceiptRequested { get; set; }
        public object ReceivedByEntryID { get; set; }
        public string ReceivedByName { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        public object ReceivedOnBehalfOfEntryID { get; set; }
        public object ReceivedOnBehalfOfName { get; set; }
        public bool RecipientReassignmentProhibited { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public bool ReminderPlaySound { get; set; }
        public bool ReminderSet { get; set; }
        public object ReminderSoundFile { get; set; }
        public DateTime ReminderTime { get; set; }
        public string RemoteEID { get; set; }
        public object ReplyRecipientNames { get; set; }
        public string RTFBody { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public string SenderEntryID { get; set; }
        public string SenderName { get; set; }
        public int Sensitivity { get; set; }
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public string SentOnBehalfOfEmailAddress { get; set; }
        public string SentOnBehalfOfEmailType { get; set; }
        public string SentOnBehalfOfEntryID { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public int Size { get; set; }
        public string Subject { get; set; }
        public object Submitted { get; set; }
        public string To { get; set; }
        public string TransportMessageHeader { get; set; }
        public bool UnRead { get; set; }
        public object VotingOptions { get; set; }
        public object VotingResponse { get; set; }
        public string XMailer { get; set; }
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
