using System;
using System.Collections;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class AppointmentItem : GenericMessageItem
    {
        public AppointmentItem() { }
        public olFlagStatus FlagStatus { get; set; }
        public AppointmentItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments, DataTable p_objRecipients) { }
        public int _Reserved4;
        public int _Reserved5;
        public bool AllDayEvent { get; set; }
        public bool AllowNewTimeProposal { get; set; }
        public bool AlternateRecipientAllowed { get; set; }
        public int AppointmentSequenceNumber { get; set; }
        public int ApptAuxFlags { get; set; }
        public int ApptColor { get; set; }
        public bool ApptCounterProposal { get; set; }
        public int ApptCounterProposalDuration { get; set; }
        public int ApptProposalNum { get; set; }
        public int ApptUnsendableRecips { get; set; }
        public bool AutoForwarded { get; set; }
        public olAutoStartWhen AutoStartWhen { get; set; }
        public string BCC { get; set; }
        public string BillingInformation { get; set; }
        public string Body { get; set; }
        public olBodyFormat BodyFormat { get; set; }
        public olBusyStatus BusyStatus { get; set; }
        public string Categories { get; set; }
        public string CC { get; set; }
        public DateTime ClipEnd { get; set; }
        public DateTime ClipStart { get; set; }
        public DateTime CommonEnd { get; set; }
        public DateTime CommonStart { get; set; }
        public string Companies { get; set; }
        public bool ConferenceServerAllowExternal { get; set; }
        public string ConferenceServerPassword { get; set; }
        public string Contacts { get; set; }
        public string ConversationIndex { get; set; }
        public string ConversationTopic { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime DeferredDeliveryTime { get; set; }
        public bool DeleteAfterSubmit { get; set; }
        public bool DownloadPictures { get; set; }
        public int Duration { get; set; }
        public DateTime End { get; set; }
        public DateTime EndInEndTimeZone { get; set; }
        public DateTime EndUTC { get; set; }
        public object EntryID { get; set; }
        public DateTime ExpiryTime { get; set; }
        public DateTime FlagDueBy { get; set; }
        public int FlagIcon { get; set; }
        public string FlagRequest { get; set; }
        public int Flags { get; set; }
        public bool ForceUpdateToAllAttendees { get; set; }
        public object GlobalAppointmentID { get; set; }
        public bool HidePaperClip { get; set; }
        public string HTMLBody { get; set; }
        public olImportance Importance { get; set; }
        public olBusyStatus IntendedBusyStatus { get; set; }
        public int InternetCodepage { get; set; }
        public bool IsOnlineMeeting { get; set; }
        public bool IsRecurring { get; set; }
        public DateTime LastModificationTime { get; set; }
        public string Location { get; set; }
        public bool MeetingRequestWasSent { get; set; }
        public MeetingStatus MeetingStatus { get; set; }
        public object MeetingWorkspaceURL { get; set; }
        public string Mileage { get; set; }
        public bool Modified { get; set; }
        public bool NetMeetingAutoStart { get; set; }
        public string NetMeetingDocPathName { get; set; }
        public string NetMeetingOrganizerAlias { get; set; }
        public string NetMeetingServer { get; set; }
        public olNetMeetingType NetMeetingType { get; set; }
        public string NetShowURL { get; set; }
        public bool NoAging { get; set; }
        public string OptionalAttendees { get; set; }
        public string Organizer { get; set; }
        public bool OriginatorDeliveryReportRequested { get; set; }
        public int OutlookInternalVersion { get; set; }
        public string OutlookVersion { get; set; }
        public bool ReadReceiptRequested { get; set; }
        public object ReceivedByEntryID { get; set; }
        public string ReceivedByName { get; set; }
        public object ReceivedOnBehalfOfEntryID { get; set; }
        public object ReceivedOnBehalfOfName { get; set; }
        public DateTime ReceivedTime { get; set; }
        public bool RecipientReassignmentProhibited { get; set; }
        public string RecurrenceState { get; set; }
        public string RecurrenceString { get; set; }
        public olRecurrenceType RecurrenceType { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReminderOverrideDefault { get; set; }
        public bool ReminderPlaySound { get; set; }
        public bool ReminderSet { get; set; }
        public object ReminderSoundFile { get; set; }
        public DateTime ReminderTime { get; set; }
        public object ReplyRecipientNames { get; set; }
        public bool ReplyRequested { get; set; }
        public DateTime ReplyTime { get; set; }
        public string RequiredAttendees { get; set; }
        public string Resources { get; set; }
        public bool ResponseRequested { get; set; }
        public olResponseStatus ResponseStatus { get; set; }
        public string RTFBody { get; set; }
        public bool SendAsICal { get; set; }
        public string SenderEmailAddress { get; set; }
        public string SenderEmailType { get; set; }
        public string SenderEntryID { get; set; }
        public string SenderName { get; set; }
        public olSensitivity Sensitivity { get; set; }
        public bool Sent { get; set; }
        public DateTime SentOn { get; set; }
        public string SentOnBehalfOfEmailAddress { get; set; }
        public string SentOnBehalfOfEmailType { get; set; }
        public string SentOnBehalfOfEntryID { get; set; }
        public string SentOnBehalfOfName { get; set; }
        public int Size { get; set; }
        public DateTime Start { get; set; }
        public DateTime StartInStartTimeZone { get; set; }
        public DateTime StartUTC { get; set; }
        public string Subject { get; set; }
        public bool Submitted { get; set; }
        public olTaskMode TaskMode { get; set; }
        public string TimeZone { get; set; }
        public string To { get; set; }
        public bool UnRead { get; set; }
        public object VotingOptions { get; set; }
        public object VotingResponse { get; set; }
    }
}
