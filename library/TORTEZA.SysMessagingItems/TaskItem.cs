/*
 * Carries a task as serializable auto-properties on top of GenericMessageItem, and the row-based
 * constructor passes null for recipients. SysReader2CommanMethods.setRecuurence parses the hex
 * RecurrencePattern held in RecurrenceState and stores what it finds in Recurrence.
 */
using System;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A task (IPM.Task); its recurrence is decoded from RecurrenceState after the row is read.
    /// </summary>
    [Serializable]
    public class TaskItem : GenericMessageItem
    {
        public TaskItem() { }
        public TaskItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments)
            : base(p_lMsgID, p_objRow, p_objAttachments, null) { }
        public int ActualWork { get; set; }
        public int BodyFormat { get; set; }
        public string CardData { get; set; }
        public int ChangeCount { get; set; }
        public DateTime CommonEnd { get; set; }
        public DateTime CommonStart { get; set; }
        public bool Complete { get; set; }
        public string ContactNames { get; set; }
        public DateTime DateCompleted { get; set; }
        public int DelegationState { get; set; }
        public string Delegator { get; set; }
        public DateTime DueDate { get; set; }
        public int FlagStatus { get; set; }
        public int Importance { get; set; }
        public bool IsRecurring { get; set; }
        public int Ordinal { get; set; }
        public string Owner { get; set; }
        public int Ownership { get; set; }
        public int PercentComplete { get; set; }
        public int Priority { get; set; }
        public bool Private { get; set; }
        public DateTime ReceivedTime { get; set; }
        /// <summary>
        /// Typed as object. setRecuurence stores a Custom here whose RepeatStartDates is the first
        /// occurrence as text. It sets RepeatEndDates only for end types 0x2021 (ends by date) and
        /// 0x2022 (ends after a count).
        /// </summary>
        public object Recurrence { get; set; }
        /// <summary>
        /// Hex text. If it is null or empty, odd-length, does not start with 0x3004, or is too
        /// short for the offsets read, Recurrence is left unchanged; the parse failures are logged.
        /// </summary>
        public string RecurrenceState { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public string Role { get; set; }
        public string SchedulePlusPriority { get; set; }
        public int Sensitivity { get; set; }
        public bool Sent { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Typed as the Status enum (0 NotStarted to 4 Deferred), unlike the int-typed Importance
        /// and Sensitivity.
        /// </summary>
        public Status Status { get; set; }
        public string StatusOnCompletionRecipients { get; set; }
        public string StatusUpdateRecipients { get; set; }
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
        public int TotalWork { get; set; }
    }
}
