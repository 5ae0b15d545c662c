using System;

namespace TORTEZA.SysMessagingItems
{
    [Serializable]
    public class AttachmentID
    {
        public string m_strAttachmentID;
    }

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

    [Serializable]
    public enum ImportanceLevel
    {
        IMPORTANCE_NORMAL = 1,
        IMPORTANCE_HIGH = 2,
        IMPORTANCE_LOW = 0,
    }

    [Serializable]
    public enum MessageFlag
    {
        MSGFLAG_READ = 1,
    }

    [Serializable]
    public enum Sensitivity
    {
        SENSITIVITY_NONE = 0,
        SENSITIVITY_CONFIDENTIAL = 3,
        SENSITIVITY_PERSONAL = 1,
        SENSITIVITY_PRIVATE = 2,
        NORMAL = 0,
        PERSONAL = 1,
        PRIVATE = 2,
        CONFIDENTIAL = 3,
    }

    [Serializable]
    public enum ContactMailingAddressType
    {
        NONE,
    }

    [Serializable]
    public enum PR_MESSAGE_FLAGS
    {
        MSGFLAG_READ = 1,
        MSGFLAG_NONE = 0,
        MSGFLAG_UNSENT = 8,
    }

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

    [Serializable]
    public enum olBusyStatus
    {
        olFree = 0,
    }

    [Serializable]
    public enum olFlagStatus
    {
        olNoFlag = 0,
        olFlagComplete = 1,
        olFlagMarked = 2,
    }

    [Serializable]
    public enum olImportance
    {
        olImportanceNormal = 1,
    }

    [Serializable]
    public enum olNetMeetingType
    {
        olNetMeeting = 0,
    }

    [Serializable]
    public enum olRecurrenceType
    {
        olRecursDaily = 0,
    }

    [Serializable]
    public enum olResponseStatus
    {
        olResponseNone = 0,
    }

    [Serializable]
    public enum olSensitivity
    {
        olNormal = 0,
    }

    [Serializable]
    public enum olAutoStartWhen
    {
    }

    [Serializable]
    public enum olTaskMode
    {
    }

    [Serializable]
    public enum MeetingStatus
    {
        olNonMeeting = 0,
    }

    public static class DataMigration
    {
        [Serializable]
        public enum Importance
        {
            IMPORTANCE_NORMAL = 1,
            IMPORTANCE_LOW = 0,
            IMPORTANCE_HIGH = 2,
        }
    }

    [Serializable]
    public enum STATUS_FLAGS
    {
        MSGFLAG_READ = 1,
        MSGFLAG_UNSENT = 8,
    }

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
