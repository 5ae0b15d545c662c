using System;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// The id of an attachment within its message: the subnode key from the attachment row's "ID"
    /// column.
    /// </summary>
    [Serializable]
    public class AttachmentID
    {
        public string m_strAttachmentID;
    }

    /// <summary>
    /// A recipient or a distribution-list member: display name, address type, address, entry id and
    /// the recipient flags, all as text.
    /// </summary>
    [Serializable]
    public class DistListEntry
    {
        public string EmailID { get; set; }
        public string EntryID { get; set; }
        public string flags { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
    }

    [Serializable]
    public class GenericItemID
    {
    }

    /// <summary>
    /// A user-defined contact property as a name/value pair.
    /// </summary>
    [Serializable]
    public class UDefProp
    {
        public string name { get; set; }
        public string value { get; set; }
    }

    [Serializable]
    public enum IPMClassType
    {
        IPM_CALENDAR,
        CONTACT,
        IPM_CONTACT,
        JOURNAL,
        IPM_NOTE,
        StickyNote,
        Task,
    }

    /// <summary>
    /// PR_IMPORTANCE values.
    /// </summary>
    [Serializable]
    public enum ImportanceLevel
    {
        IMPORTANCE_LOW = 0,
        IMPORTANCE_NORMAL = 1,
        IMPORTANCE_HIGH = 2,
    }

    /// <summary>
    /// PR_MESSAGE_FLAGS bits (MSGFLAG_*).
    /// </summary>
    [Serializable]
    public enum MessageFlag
    {
        MSGFLAG_READ = 1,
    }

    /// <summary>
    /// PR_SENSITIVITY values, under the contact mapper's names and under the other mappers' names.
    /// </summary>
    [Serializable]
    public enum Sensitivity
    {
        SENSITIVITY_NONE = 0,
        SENSITIVITY_PERSONAL = 1,
        SENSITIVITY_PRIVATE = 2,
        SENSITIVITY_CONFIDENTIAL = 3,
        NORMAL = 0,
        PERSONAL = 1,
        PRIVATE = 2,
        CONFIDENTIAL = 3,
    }

    /// <summary>
    /// The contact's selected mailing address (PidLidPostalAddressId); 0 is none.
    /// </summary>
    [Serializable]
    public enum ContactMailingAddressType
    {
        NONE = 0,
    }

    /// <summary>
    /// PR_MESSAGE_FLAGS bits (MSGFLAG_*).
    /// </summary>
    [Serializable]
    public enum PR_MESSAGE_FLAGS
    {
        MSGFLAG_NONE = 0,
        MSGFLAG_READ = 1,
        MSGFLAG_UNSENT = 8,
    }

    /// <summary>
    /// Outlook body formats: unspecified 0, plain 1, HTML 2, rich text 3.
    /// </summary>
    [Serializable]
    public enum OlBodyFormat
    {
        olFormatRichText = 3,
    }

    [Serializable]
    public enum olBodyFormat
    {
        olFormatUnspecified = 0,
    }

    /// <summary>
    /// Free/busy values as stored in the appointment's busy status (PidLidBusyStatus).
    /// </summary>
    [Serializable]
    public enum olBusyStatus
    {
        olFree = 0,
        olTentative = 1,
        olBusy = 2,
        olOutOfOffice = 3,
        olWorkingElsewhere = 4,
    }

    /// <summary>
    /// Follow-up flag status bits (PR_FLAG_STATUS): 1 complete, 2 marked.
    /// </summary>
    [Serializable]
    public enum olFlagStatus
    {
        olNoFlag = 0,
        olFlagComplete = 1,
        olFlagMarked = 2,
    }

    /// <summary>
    /// PR_IMPORTANCE values.
    /// </summary>
    [Serializable]
    public enum olImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2,
    }

    [Serializable]
    public enum olNetMeetingType
    {
        olNetMeeting = 0,
    }

    /// <summary>
    /// Outlook recurrence types; a daily pattern is also what a non-recurring item reports.
    /// </summary>
    [Serializable]
    public enum olRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6,
    }

    /// <summary>
    /// Meeting response status as stored in PidLidResponseStatus.
    /// </summary>
    [Serializable]
    public enum olResponseStatus
    {
        olResponseNone = 0,
        olResponseOrganized = 1,
        olResponseTentative = 2,
        olResponseAccepted = 3,
        olResponseDeclined = 4,
        olResponseNotResponded = 5,
    }

    /// <summary>
    /// PR_SENSITIVITY values.
    /// </summary>
    [Serializable]
    public enum olSensitivity
    {
        olNormal = 0,
        olPersonal = 1,
        olPrivate = 2,
        olConfidential = 3,
    }

    [Serializable]
    public enum olAutoStartWhen
    {
    }

    [Serializable]
    public enum olTaskMode
    {
    }

    /// <summary>
    /// Appointment state bits (PidLidAppointmentStateFlags): 1 meeting, 2 received, 4 cancelled.
    /// </summary>
    [Serializable]
    public enum MeetingStatus
    {
        olNonMeeting = 0,
        olMeeting = 1,
        olMeetingReceived = 3,
        olMeetingCanceled = 5,
        olMeetingReceivedAndCanceled = 7,
    }

    public static class DataMigration
    {
        /// <summary>
        /// PR_IMPORTANCE values.
        /// </summary>
        [Serializable]
        public enum Importance
        {
            IMPORTANCE_LOW = 0,
            IMPORTANCE_NORMAL = 1,
            IMPORTANCE_HIGH = 2,
        }
    }

    /// <summary>
    /// PR_MESSAGE_FLAGS bits (MSGFLAG_*).
    /// </summary>
    [Serializable]
    public enum STATUS_FLAGS
    {
        MSGFLAG_READ = 1,
        MSGFLAG_UNSENT = 8,
    }

    /// <summary>
    /// Task status as stored in PidLidTaskStatus.
    /// </summary>
    [Serializable]
    public enum Status
    {
        NotStarted = 0,
        Inprogress = 1,
        Complete = 2,
        WaitingonotherPerson = 3,
        Deferred = 4,
    }
}
