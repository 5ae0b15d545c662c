/*
 * Carries a sticky note as a serializable set of auto-properties on top of GenericMessageItem. The
 * row-based constructor forwards the message id, row and attachments and passes null for
 * recipients.
 */
using System;
using System.Data;

namespace TORTEZA.SysMessagingItems
{
    /// <summary>
    /// A sticky note (IPM.StickyNote).
    /// </summary>
    [Serializable]
    public class NoteItem : GenericMessageItem
    {
        public NoteItem() { }
        public NoteItem(long p_lMsgID, DataRow p_objRow, DataTable p_objAttachments)
            : base(p_lMsgID, p_objRow, p_objAttachments, null) { }
        public int BodyFormat { get; set; }
        public int Color { get; set; }
        public int FlagStatus { get; set; }
        public bool HasAttachment { get; set; }
        public int Height { get; set; }
        public int Importance { get; set; }
        /// <summary>
        /// Left, Top, Width and Height are plain ints with no range check.
        /// </summary>
        public int Left { get; set; }
        public int Priority { get; set; }
        public DateTime ReceivedTime { get; set; }
        public int Sensitivity { get; set; }
        public bool Sent { get; set; }
        public int TaskMode { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
    }
}
