using System;
using System.Collections;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Where a block of the file lies: its offset and its data size (cb). ChildNodes holds
    /// other copies of the same block found elsewhere in the file, tried when this one fails.
    /// </summary>
    [Serializable]
    public class BTreeIndexLeafNodeBase
    {
        public BTreeIndexLeafNodeBase() { }
        public ArrayList ChildNodes;
        public long Offset;
        public int Size;
    }

    /// <summary>
    /// A block location together with the block id it was looked up by.
    /// </summary>
    [Serializable]
    public class BTreeIndexLeafNode : BTreeIndexLeafNodeBase
    {
        public BTreeIndexLeafNode() { }

        /// <summary>
        /// Completes a block location with its block id.
        /// </summary>
        public BTreeIndexLeafNode(BTreeIndexLeafNodeBase p_objBase, long p_lId)
        {
            ChildNodes = p_objBase.ChildNodes;
            Offset = p_objBase.Offset;
            Size = p_objBase.Size;
            Id = p_lId;
        }
        public long Id;
    }

    /// <summary>
    /// A node of the node b-tree as a folder keeps its items: node id, data block id (DescID)
    /// and subnode block id (ListID).
    /// </summary>
    [Serializable]
    public class BTreeDescLeafNodeBase
    {
        public BTreeDescLeafNodeBase() { }

        /// <summary>
        /// Keeps the ids of a full node.
        /// </summary>
        public BTreeDescLeafNodeBase(BTreeDescLeafNode p_objNode)
        {
            Id = p_objNode.Id;
            DescID = p_objNode.DescID;
            ListID = p_objNode.ListID;
        }
        public long Id;
        public long DescID;
        public long ListID;
    }

    /// <summary>
    /// A node of the node b-tree (NBTENTRY): the ids of the base, the parent node id, and in
    /// ChildNodes the other versions of the same node found elsewhere in the file.
    /// </summary>
    [Serializable]
    public class BTreeDescLeafNode : BTreeDescLeafNodeBase
    {
        public BTreeDescLeafNode() { }

        /// <summary>
        /// Completes the ids of a node with its parent node id.
        /// </summary>
        public BTreeDescLeafNode(BTreeDescLeafNodeBase p_objBase, long p_lParentID)
        {
            Id = p_objBase.Id;
            DescID = p_objBase.DescID;
            ListID = p_objBase.ListID;
            ParentID = p_lParentID;
        }
        public ArrayList ChildNodes;
        public long ParentID;
    }

    /// <summary>
    /// A reference to a b-tree page (BTENTRY / BREF): the first key below it, its block id and
    /// its file offset.
    /// </summary>
    [Serializable]
    public struct BLKREF
    {
        public long iBlockId;
        public long iBlockOffset;
        public long Id;
    }

    [Serializable]
    public struct SubnodeLeafEntry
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

    /// <summary>
    /// A page of the block b-tree as read from the file.
    /// </summary>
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

    /// <summary>
    /// A page of the node b-tree as read from the file.
    /// </summary>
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

    /// <summary>
    /// An entry of the named property map: a numeric id (iValue, or -1) or a name (data).
    /// </summary>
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
