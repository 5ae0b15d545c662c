/*
 * Holds what the readers decode from one node as public fields, with no logic of its own. The
 * nested types follow on-disk structures: a table context header and its column descriptors, a
 * heap b-tree header, and holders for raw value bytes. The enums carry the item type numbers and
 * the property type codes a folder row keeps. Every nested type is Serializable along with the
 * class, so a field added here must have a serializable type, or serializing an item fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// A node's data as the readers decode it: its blocks and pages, the heap and table
    /// structures found in them, and the property values, recipients and attachments.
    /// </summary>
    [Serializable]
    public class MessageItem
    {
        public MessageItem() { }
        public ArrayList _7CColumns;
        public MessageItem._7CHeader_Or_TCINFO _7CHeader;
        public ArrayList _7CRows;
        public TORTEZA.MailExaminerCommon.AttachFilterOptions AttachmentFilter;
        public DataTable attachmentObjectTable;
        public DataTable attachmentTable;
        public B5Header b5HeaderObj;
        public ArrayList ByteArrPages;
        public ArrayList DataItems;
        public ArrayList DescIDNodes;
        public int EnryptionType;
        public long FileOffset;
        public int IndexOffset;
        public Dictionary<long, MessageItem.ListDNodeItem> ListDNodesItemsData;
        public Dictionary<long, BTreeDescLeafNode> m_dictEmbeddedMessagesNodes;
        public int MapPageNo;
        public int MapRecordNo;
        public long MessageID;
        public ArrayList PDataPages;
        public DataTable recipientTable;
        public int RefValue;
        public ArrayList SINodes;
        public int Size;
        public ArrayList SLNodes;
        public int Type;
        [Serializable]
        public struct listdata
        {
            public int BeginOffset;
            public byte[] Data;
            public short ItemNo;
            public int ItemSize;
            public short ItemType;
            public short PageNo;
            public short RefType;
            public int RefValue;
        }
        [Serializable]
        public class ListDNodeItem
        {
            public MessageItem ContDNode;
            public byte[] RawData;
        }
        [Serializable]
        public struct PageData
        {
            public ArrayList IndexArray;
            public int IndexCount;
            public int IndexOffset;
        }
        [Serializable]
        public struct _7CCol_Or_TCOLDESC
        {
            public byte CEB;
            public short DataOffset;
            public short ItemType;
            public short RefType;
            public int Size;
        }
        [Serializable]
        public struct _7CDataElement
        {
            public byte[] Data;
            public short ItemType;
            public short RefType;
        }
        [Serializable]
        public class _7CHeader_Or_TCINFO
        {
            public int b5Offset_Or_HidRowIndex;
            public byte ColsCount;
            public int Index2Offset_Or_HnidRows;
            public short[] rgib;
            public byte Signature;
            public int unknown_Or_HidIndex;
        }
        /// <summary>
        /// Kinds of item, with the item type numbers Folder uses.
        /// </summary>
        [Serializable]
        public enum MessageItemType
        {
            enMIT_Mail = 4,
            enMIT_Appointment = 2,
            enMIT_Contact = 1,
            enMIT_JournalEntry = 13,
            enMIT_Note = 5,
            enMIT_Task = 6,
            enMIT_DistList = 3,
        }
        /// <summary>
        /// Property types of the values a folder row keeps: 8-bit string, Unicode string, 32-bit
        /// integer and boolean.
        /// </summary>
        [Serializable]
        public enum cReference
        {
            rald = 0x001E,
            rsld = 0x001F,
            r32d = 0x0003,
            rbd = 0x000B,
        }
        [Serializable]
        public struct B5Header
        {
            public byte IdentifierSize;
            public byte Level;
            public int RefValue;
            public byte Type;
            public byte ValueSize;
        }
    }
}
