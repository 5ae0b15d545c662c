/*
 * Holds the fields of one calendar item as settable properties on top of GenericMessageItem, which
 * gets the message id, the row and the attachment and recipient tables through the four-argument
 * constructor. Each property is auto-implemented with no checks, so a new instance holds false,
 * zero, null or DateTime.MinValue until something assigns it, and setting one property never
 * changes another.
 */
using System;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A calendar item (IPM.Appointment); its recurrence and time zone are decoded from
    /// RecurrenceState and TimeZone after the row is read.
    /// </summary>
    [Serializable]
    public class AppointmentItem : GenericMessageItem
    {
        /// <summary>
        /// Adds nothing to the base parameterless constructor, so every property below stays at its
        /// default until set one by one.
        /// </summary>
        public AppointmentItem() { }
        /// <summary>
        /// Passes all four arguments straight to the base constructor and assigns none of the
        /// properties declared here, so they must be filled after construction.
        /// </summary>
        public AppointmentItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments, DataTable p_objRecipients)
            : base(p_lMsgID, p_objRow, p_objAttachments, p_objRecipients) { }
        public bool AllDayEvent { get; set; }
        public bool AllowNewTimeProposal { get; set; }
        public int AppointmentSequenceNumber { get; set; }
        public int ApptAuxFlags { get; set; }
        public int ApptColor { get; set; }
        public bool ApptCounterProposal { get; set; }
        public int ApptCounterProposalDuration { get; set; }
        public int ApptProposalNum { get; set; }
        public int ApptUnsendableRecips { get; set; }
        /// <summary>
        /// Enum-typed properties left unassigned hold the zero value of their enum type, whether or
        /// not that value is a named member.
        /// </summary>
        public olAutoStartWhen AutoStartWhen { get; set; }
        public olBodyFormat BodyFormat { get; set; }
        public olBusyStatus BusyStatus { get; set; }
        public DateTime ClipEnd { get; set; }
        public DateTime ClipStart { get; set; }
        public DateTime CommonEnd { get; set; }
        public DateTime CommonStart { get; set; }
        public bool ConferenceServerAllowExternal { get; set; }
        public string ConferenceServerPassword { get; set; }
        /// <summary>
        /// Duration is stored on its own, so changing Start or End does not update it and nothing
        /// checks that it matches them.
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// End, EndInEndTimeZone and EndUTC are three separate values, and none is computed from
        /// another in this class.
        /// </summary>
        public DateTime End { get; set; }
        public DateTime EndInEndTimeZone { get; set; }
        public DateTime EndUTC { get; set; }
        public bool ForceUpdateToAllAttendees { get; set; }
        public string GlobalAppointmentID { get; set; }
        public olFlagStatus FlagStatus { get; set; }
        public olImportance Importance { get; set; }
        public olBusyStatus IntendedBusyStatus { get; set; }
        public bool IsOnlineMeeting { get; set; }
        /// <summary>
        /// IsRecurring, RecurrenceState, RecurrenceString and RecurrenceType are set independently,
        /// and nothing here keeps them consistent with each other.
        /// </summary>
        public bool IsRecurring { get; set; }
        public string Location { get; set; }
        public bool MeetingRequestWasSent { get; set; }
        public MeetingStatus MeetingStatus { get; set; }
        public string MeetingWorkspaceURL { get; set; }
        public bool NetMeetingAutoStart { get; set; }
        public string NetMeetingDocPathName { get; set; }
        public string NetMeetingOrganizerAlias { get; set; }
        public string NetMeetingServer { get; set; }
        public olNetMeetingType NetMeetingType { get; set; }
        public string NetShowURL { get; set; }
        public string OptionalAttendees { get; set; }
        public string Organizer { get; set; }
        public DateTime ReceivedTime { get; set; }
        /// <summary>
        /// Kept as a plain string, and this class never parses it itself.
        /// </summary>
        public string RecurrenceState { get; set; }
        public string RecurrenceString { get; set; }
        public olRecurrenceType RecurrenceType { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public bool ReplyRequested { get; set; }
        public DateTime ReplyTime { get; set; }
        public string RequiredAttendees { get; set; }
        public string Resources { get; set; }
        public bool ResponseRequested { get; set; }
        public olResponseStatus ResponseStatus { get; set; }
        public bool SendAsICal { get; set; }
        public olSensitivity Sensitivity { get; set; }
        public bool Sent { get; set; }
        /// <summary>
        /// Start, StartInStartTimeZone and StartUTC, like the End group, are independent values
        /// that callers must keep in step.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime StartInStartTimeZone { get; set; }
        public DateTime StartUTC { get; set; }
        public olTaskMode TaskMode { get; set; }
        public string TimeZone { get; set; }
    }
}
