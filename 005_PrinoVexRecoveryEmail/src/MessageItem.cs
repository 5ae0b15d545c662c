using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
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
        public struct _7CHeader_Or_TCINFO
        {
            public int b5Offset_Or_HidRowIndex;
            public byte ColsCount;
            public int Index2Offset_Or_HnidRows;
            public short[] rgib;
            public byte Signature;
            public int unknown_Or_HidIndex;
        }
        [Serializable]
        public enum MessageItemType
        {
            enMIT_Mail,
            enMIT_Appointment,
            enMIT_Contact,
            enMIT_JournalEntry,
            enMIT_Note,
            enMIT_Task,
            enMIT_DistList,
        }
        [Serializable]
        public enum cReference
        {
            rald,
            rsld,
            r32d,
            rbd,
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
