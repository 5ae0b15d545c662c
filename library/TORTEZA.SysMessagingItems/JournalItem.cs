/*
 * Carries a journal entry as a serializable set of auto-properties with no logic of its own on top
 * of GenericMessageItem. The row-based constructor forwards the message id, row and attachment
 * table and passes null for recipients.
 */
using System;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A journal entry (IPM.Activity).
    /// </summary>
    [Serializable]
    public class JournalItem : GenericMessageItem
    {
        public JournalItem() { }
        /// <summary>
        /// Mail is the one item class here whose constructor passes a recipient table; this one,
        /// NoteItem and TaskItem pass null.
        /// </summary>
        public JournalItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments)
            : base(p_lMsgID, p_objRow, p_objAttachments, null) { }
        public int BodyFormat { get; set; }
        public DateTime CommonEnd { get; set; }
        public DateTime CommonStart { get; set; }
        public string ContactNames { get; set; }
        public bool DocPosted { get; set; }
        public bool DocPrinted { get; set; }
        public bool DocRouted { get; set; }
        public bool DocSaved { get; set; }
        public int Duration { get; set; }
        public DateTime End { get; set; }
        public int FlagStatus { get; set; }
        /// <summary>
        /// Importance and Sensitivity are raw ints: olImportance names 0 low to 2 high, and
        /// olSensitivity names 0 normal to 3 confidential.
        /// </summary>
        public int Importance { get; set; }
        public int LogFlags { get; set; }
        public string MessageClass { get; set; }
        public int Priority { get; set; }
        public bool Private { get; set; }
        public DateTime ReceivedTime { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        public int Sensitivity { get; set; }
        public DateTime Start { get; set; }
        public int TaskMode { get; set; }
        public string Type { get; set; }
        public string TypeDescription { get; set; }
    }
}
