using System;
using System.Collections;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class TaskItem : GenericMessageItem
    {
        public TaskItem() { }
        public TaskItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments) { }
        public int _Reserved4;
        public int _Reserved5;
        public int ActualWork { get; set; }
        public bool AlternateRecipientAllowed { get; set; }
        public bool AutoForwarded { get; set; }
        public string BCC { get; set; }
        public string BillingInformation { get; set; }
        public string Body { get; set; }
        public int BodyFormat { get; set; }
        public object CardData { get; set; }
        public string Categories { get; set; }
        public string CC { get; set; }
        public int ChangeCount { get; set; }
        public DateTime CommonEnd { get; set; }
        public DateTime CommonStart { get; set; }
        public string Companies { get; set; }
        public bool Complete { get; set; }
        public object ContactNames { get; set; }
        public string Contacts { get; set; }
        public string ConversationIndex { get; set; }
        public string ConversationTopic { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime DateCompleted { get; set; }
        public DateTime DeferredDeliveryTime { get; set; }
        public int DelegationState { get; set; }
        public string Delegator { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public bool DownloadPictures { get; set; }
        public DateTime DueDate { get; set; }
        public object EntryID { get; set; }
        public DateTime ExpiryTime { get; set; }
        public DateTime FlagDueBy { get; set; }
        public int FlagIcon { get; set; }
        public string FlagRequest { get; set; }
        public int Flags { get; set; }
        public int FlagStatus { get; set; }
        public bool HidePaperClip { get; set; }
        public string HTMLBody { get; set; }
        public int Importance { get; set; }
        public int InternetCodepage { get; set; }
        public bool IsRecurring { get; set; }
        public DateTime LastModificationTime { get; set; }
        public string Mileage { get; set; }
        public bool Modified { get; set; }
        public bool NoAging { get; set; }
        public int Ordinal { get; set; }
        public bool OriginatorDeliveryReportRequested { get; set; }
        public int OutlookInternalVersion { get; set; }
        public string OutlookVersion { get; set; }
        public string Owner { get; set; }
        public int Ownership { get; set; }
        public int PercentComplete { get; set; }
        public int Priority { get; set; }
        public bool Private { get; set; }
        public bool ReadReceiptRequested { get; set; }
        public object ReceivedByEntryID { get; set; }
        public object ReceivedByName { get; set; }
        public object ReceivedOnBehalfOfEntryID { get; set; }
        public object ReceivedOnBehalfOfName { get; set; }
        public DateTime ReceivedTime { get; set; }
        public bool RecipientReassignmentProhibited { get; set; }
        public object Recurrence { get; set; }
        public string RecurrenceState { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public bool ReminderPlaySound { get; set; }
        public bool ReminderSet { get; set; }
        public object ReminderSoundFile { get; set; }
        public DateTime ReminderTime { get; set; }
        public object ReplyRecipientNames { get; set; }
        public string Role { get; set; }
        public string RTFBody { get; set; }
        public object SchedulePlusPriority { get; set; }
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
        public DateTime StartDate { get; set; }
        public Status Status { get; set; }
        public object StatusOnCompletionRecipients { get; set; }
        public object StatusUpdateRecipients { get; set; }
        public string Subject { get; set; }
        public bool Submitted { get; set; }
        public bool TaskAccepted { get; set; }
        public bool TaskDeadOccur { get; set; }
        public bool TaskFCreator { get; set; }
        public bool TaskFFixOffline { get; set; }
        public int TaskHistory { get; set; }
        public int TaskMode { get; set; }
        public bool TaskNoCompute { get; set; }
        public bool TaskResetReminder { get; set; }
        public bool TaskSOC { get; set; }
        public int TaskState { get; set; }
        public bool TaskUpdates { get; set; }
        public bool TeamTask { get; set; }
        public string To { get; set; }
        public int TotalWork { get; set; }
        public bool UnRead { get; set; }
        public object VotingOptions { get; set; }
        public object VotingResponse { get; set; }
    }
}
