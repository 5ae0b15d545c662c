using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public class BTreeIndexLeafNodeBase
    {
        public BTreeIndexLeafNodeBase() { }
        public ArrayList ChildNodes;
        public long Offset;
        public int Size;
    }

    [Serializable]
    public class BTreeIndexLeafNode : BTreeIndexLeafNodeBase
    {
        public BTreeIndexLeafNode() { }
        public BTreeIndexLeafNode(BTreeIndexLeafNodeBase p_objBase, long p_lId) { }
        public ArrayList ChildNodes;
        public long Id;
        public long Offset;
        public int Size;
    }

    [Serializable]
    public class BTreeDescLeafNodeBase
    {
        public BTreeDescLeafNodeBase() { }
        public BTreeDescLeafNodeBase(BTreeDescLeafNode p_objNode) { }
        public long DescID;
    }

    [Serializable]
    public class BTreeDescLeafNode : BTreeDescLeafNodeBase
    {
        public BTreeDescLeafNode() { }
        public BTreeDescLeafNode(BTreeDescLeafNodeBase p_objBase, long p_lId) { }
        public ArrayList ChildNodes;
        public long DescID;
        public long Id;
        public long ListID;
        public long ParentID;
    }

    [Serializable]
    public struct BLKREF
    {
        public long iBlockId;
        public long iBlockOffset;
        public long Id;
    }

    [Serializable]
    public class SubnodeLeafEntry
    {
        public long DescID;
        public long FileOffset;
        public long Id;
        public long ListID;
    }

    [Serializable]
    public struct SubnodeIntermediateEntry
    {
        public long DescID;
        public long FileOffset;
        public long Id;
    }

    [Serializable]
    public class BTreeIndexNode
    {
        public ArrayList Childs;
        public byte[] Data;
        public long FileOffset;
        public int ItemCount;
        public int Level;
        public int NodeCRC;
    }

    [Serializable]
    public class BtreeDescNode
    {
        public ArrayList Childs;
        public byte[] Data;
        public long FileOffset;
        public int ItemCount;
        public int Level;
        public int NodeCRC;
    }

    [Serializable]
    public class NameToIDEntry
    {
        public string data;
        public int iExtended;
        public int iMap;
        public int iType;
        public int iValue;
    }
}
