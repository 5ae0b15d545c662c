/*
 * Rebuilds message items such as mail, appointments and contacts from descriptor nodes. Each
 * node's descriptor id and list id are looked up as index entries, the blocks they point to are
 * read into a MessageItem, and the item is flattened into a DataRow plus attachment and recipient
 * tables. recoverItem is the entry point: it calls recoverItemBase on the node and then on its
 * child nodes, from last to first, until one read succeeds. recoverEmbeddedAttachments then turns
 * embedded messages into extra attachment rows, recursing through nested ones. Lower-level helpers
 * parse 12-byte index records, check that a block ends with the expected id, split reference
 * values and rename hex-named columns to readable names.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.IO.Compression;
using System.Collections.Generic;
using log4net;
using TORTEZA.MailExaminerCommon;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public partial class PSTReader32Bit : PSTReaderManager
    {
        private bool m_bNameToIDSuccess;
        private Int16 m_iThreadProgressBar;
        private Int64 m_iThreadBytesRead;

        public override event PSTReaderManager.OnItemFound ItemFound;

        /// <summary>
        /// Replaced by each recoverItem call. The first recoverItemBase overload sets its Id to 100
        /// once a descriptor entry is found, and stores the DescID and ListID whose blocks were
        /// actually read.
        /// </summary>
        private BTreeDescLeafNode m_TempLastValidObj;
        /// <summary>
        /// Descriptor ids of the embedded messages on the current recursion path.
        /// </summary>
        private HashSet<long> m_setEmbeddedPath = new HashSet<long>();

        /// <summary>
        /// Writes each byte from p_iStartPos as two uppercase hex digits. p_iLen is compared
        /// against the absolute index, so it acts as an end position, and the loop also stops at
        /// the array's end. Example: bytes 0A FF 10 with start 1 and len 3 give "FF10"; start 0 and
        /// len 9 give "0AFF10". It returns true in every case, including an empty result.
        /// </summary>
        private bool hexBytesToString(Byte[] p_Page, int p_iStartPos, int p_iLen, out StringBuilder p_strBuilder)
        {
            p_strBuilder = new StringBuilder();
            for (int iPgIndx = p_iStartPos; iPgIndx < p_iLen && iPgIndx < p_Page.Length; iPgIndx++)
            {
                p_strBuilder.Append(p_Page[iPgIndx].ToString("X2"));
            }
            return true;
        }

        #region Functions to read items
        /// <summary>
        /// Scans itemCnt index records of 12 bytes each: a 4-byte id, a 4-byte offset, a 2-byte
        /// size and 2 ignored bytes. It returns the first record whose id equals p_lId and whose
        /// values pass the range checks. A matching record that fails them is passed over and
        /// scanning goes on. Returns null when no record qualifies. Both branches advance exactly 8
        /// bytes after the id so the stream stays aligned on record boundaries.
        /// </summary>
        internal override BTreeIndexLeafNodeBase GetMatchingIndexNodeRec(long p_lId, int itemCnt, byte[] p_bytArrNode)
        {
            MemoryStream objMemStream = null;
            BinaryReader objBinRdr = null;
            BTreeIndexLeafNodeBase objMatchNode = null;
            try
            {
                objMemStream = new MemoryStream(p_bytArrNode);
                objBinRdr = new BinaryReader(objMemStream);
                long lcId = 0;
                for (int i = 0; i < itemCnt; i++)
                {
                    objMatchNode = new BTreeIndexLeafNodeBase();
                    // ReadInt32 sign-extends into the long, so an id with its top bit set becomes
                    // negative and can only match a negative p_lId.
                    lcId = objBinRdr.ReadInt32();
                    if (p_lId == lcId)
                    {
                        objMatchNode.Offset = objBinRdr.ReadInt32();
                        objMatchNode.Size = objBinRdr.ReadUInt16();
                        // Skips the 2 trailing bytes so the next iteration starts at the next
                        // record's id.
                        objBinRdr.BaseStream.Position += 2;
                        objMatchNode.ChildNodes = null;
                        if (objMatchNode.Offset < fileSize)
                        {
                            // Plausibility checks: id at least 4, offset at least 18432 and size
                            // from 4 to 8192. Example: offset 20480 with size 512 passes; offset
                            // 16384 or size 9000 fails, and the loop moves to the next record.
                            if (lcId >= 4 && objMatchNode.Offset >= 18432 && objMatchNode.Size >= 4 && objMatchNode.Size <= 8192)
                            {
                                return objMatchNode;
                            }
                        }
                    }
                    else
                    {
                        // Non-matching record: skips its offset, size and padding (4 + 2 + 2
                        // bytes).
                        objBinRdr.BaseStream.Position += 8;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                // On a read error, such as itemCnt exceeding what the buffer holds, the node
                // created for the record being read is returned, possibly with only some fields
                // set.
                return objMatchNode;
            }
            finally
            {
                if (null != objBinRdr)
                {
                    objBinRdr.Close();
                    objBinRdr = null;
                }
                if (null != objMemStream)
                {
                    objMemStream.Close();
                    objMemStream = null;
                }
                p_bytArrNode = null;
            }
            return null;
        }

        /// <summary>
        /// To validate whether reading is correct
        /// </summary>
        /// <param name="p_objNode"></param>
        /// <param name="p_lngId"></param>
        /// <returns></returns>
        internal override bool ValidateNode(BTreeIndexLeafNodeBase p_objNode, long p_lngId)
        {
            bool bValidated = false;
            // Rejects missing nodes before any read. It also rejects nodes whose offset is zero,
            // negative or beyond m_lFileSize, and nodes whose size is not positive.
            if (p_objNode == null || p_objNode.Offset > m_lFileSize || p_objNode.Offset <= 0 || p_objNode.Size <= 0)
            {
                return bValidated;
            }
            MemoryStream objMemStream = null;
            BinaryReader objBinRdr = null;

            Byte[] byPageAccumulator = null;
            uint lContentID = 0;
            int iBlkSize = 0;
            try
            {
                // The read covers the allocated block size computed from the node's data size, not
                // the data size itself, so the buffer includes the block's trailing bytes.
                iBlkSize = (int)calAllocatedBlockSize(p_objNode.Size, 12, 64);
                if (getScanBuffer
                    (null, p_objNode.Offset, iBlkSize, out byPageAccumulator)
                    )
                {
                    objMemStream = new MemoryStream(byPageAccumulator);
                    objBinRdr = new BinaryReader(objMemStream);
                    // The id is read as a 32-bit value 8 bytes before the end of the buffer. A
                    // match with p_lngId confirms that the offset points at that id's block.
                    objMemStream.Position = byPageAccumulator.Length - 8;
                    lContentID = objBinRdr.ReadUInt32();
                    if (lContentID == p_lngId)
                    {
                        bValidated = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Read errors are logged, and the node counts as not validated.
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                if (null != objBinRdr)
                {
                    objBinRdr.Close();
                    objBinRdr = null;
                }
                if (null != objMemStream)
                {
                    objMemStream.Close();
                    objMemStream = null;
                }
            }
            return bValidated;
        }

        #region "Read ref value"

        /// <summary>
        /// Splits a reference value. The high 16 bits give the map page number, and bits 5 to 15
        /// give the record number, so the low 5 bits are dropped. Example: 0x00030040 gives page 3
        /// and record 0x40 &gt;&gt; 5 = 2; 0x0001001F gives page 1 and record 0. Both outputs are
        /// set to -1 first and keep that value if the catch path is taken.
        /// </summary>
        private bool readRefValue(int p_iRefValue, ref int p_iMapPageNo, ref int p_iMapRecordNo)
        {
            p_iMapPageNo = -1;
            p_iMapRecordNo = -1;
            try
            {
                int iValue;

                // The cast to int keeps the sign bit and the shift is arithmetic, so a value with
                // its top bit set yields a negative page number.
                iValue = (int)(p_iRefValue & 0xFFFF0000);
                iValue >>= 16;
                p_iMapPageNo = iValue;

                iValue = (int)(p_iRefValue & 0x0000FFFF);
                iValue >>= 5;
                p_iMapRecordNo = iValue;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("readRefValue : Exception reading ref value" +
                    "(refValue)=" + p_iRefValue + "; Exception : " + ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Fills p_dataRowObj and the attachment and recipient tables for one descriptor node, and
        /// returns whether any read attempt succeeded.
        /// </summary>
        internal override bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj,
                                                            out DataTable p_allAttachments, out DataTable p_allRecipient,
                                                            ref int p_iMailItemType, AttachFilterOptions p_oAttachFilter)
        {
            bool bFound = false;
            MessageItem contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;
            // A fresh node each call keeps the ids recorded by recoverItemBase limited to this
            // item.
            m_TempLastValidObj = new BTreeDescLeafNode();
            if (recoverItemBase(p_descLeafNode, ref p_dataRowObj,
                                    out p_allAttachments, out p_allRecipient,
                                     ref p_iMailItemType, ref contItemObj, p_oAttachFilter))
            {
                bFound = true;
            }
            else
            {
                // Fallback: the node's children are tried from the last one to the first, and the
                // first successful read stops the loop. The out tables are reset by every attempt,
                // so they come from the attempt that succeeded.
                int iChildCount = (p_descLeafNode.ChildNodes != null) ? p_descLeafNode.ChildNodes.Count : 0;
                BTreeDescLeafNode objDescLeafnode = null;
                while (!bFound && iChildCount > 0)
                {
                    objDescLeafnode = (BTreeDescLeafNode)p_descLeafNode.ChildNodes[--iChildCount];
                    if (objDescLeafnode != null)
                    {
                        if (recoverItemBase(objDescLeafnode, ref p_dataRowObj,
                                                out p_allAttachments, out p_allRecipient,
                                                 ref p_iMailItemType, ref contItemObj, p_oAttachFilter))
                        {
                            bFound = true;
                        }
                    }
                }
            }

            // contItemObj is the MessageItem created by the last recoverItemBase attempt. Embedded
            // messages collected while reading it are appended as extra attachment rows.
            if (contItemObj.m_dictEmbeddedMessagesNodes != null && contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, contItemObj,p_oAttachFilter);
            return bFound;
        }

        /// <summary>
        /// Same search order as the overload above, but each attempt uses the recoverItemBase
        /// overload that applies p_objParams.ObjectFilter. An item rejected by that filter counts
        /// as a failed attempt, and the next child node is tried.
        /// </summary>
        internal override bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj,
                                                            out DataTable p_allAttachments, out DataTable p_allRecipient,
                                                            ref int p_iMailItemType, AttachFilterOptions p_oAttachFilter, GetParams p_objParams)
        {
            bool bFound = false;
            MessageItem contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;
            m_TempLastValidObj = new BTreeDescLeafNode();
            if (recoverItemBase(p_descLeafNode, ref p_dataRowObj,
                                    out p_allAttachments, out p_allRecipient,
                                     ref p_iMailItemType, ref contItemObj, p_oAttachFilter, p_objParams))
            {
                bFound = true;
            }
            else
            {
                int iChildCount = (p_descLeafNode.ChildNodes != null) ? p_descLeafNode.ChildNodes.Count : 0;
                BTreeDescLeafNode objDescLeafnode = null;
                while (!bFound && iChildCount > 0)
                {
                    objDescLeafnode = (BTreeDescLeafNode)p_descLeafNode.ChildNodes[--iChildCount];
                    if (objDescLeafnode != null)
                    {
                        if (recoverItemBase(objDescLeafnode, ref p_dataRowObj,
                                                out p_allAttachments, out p_allRecipient,
                                                 ref p_iMailItemType, ref contItemObj, p_oAttachFilter, p_objParams))
                        {
                            bFound = true;
                        }
                    }
                }
            }

            // Embedded messages are recovered without p_objParams, so the object filter does not
            // apply to them.
            if (contItemObj.m_dictEmbeddedMessagesNodes != null && contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, contItemObj, p_oAttachFilter);
            return bFound;
        }

        /// <summary>
        /// Appends one row per embedded message of f_contItemObj to p_allAttachments. Each row
        /// holds the mapped message object, its item type, Embedded = true and the dictionary key
        /// as ID; rows already in the table are marked Embedded = false. Column names carry a type
        /// suffix after a comma, and columns are added only when missing. Any exception is logged
        /// and stops processing, keeping the rows added so far. f_contItemObj is returned.
        /// </summary>
        private MessageItem recoverEmbeddedAttachments(ref DataTable p_allAttachments, MessageItem f_contItemObj,AttachFilterOptions p_oAttachFilter)
        {
            try
            {                
                bool bRecoverEmbeddedItem = false;
                if (f_contItemObj.m_dictEmbeddedMessagesNodes != null && f_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                {
                    string colEmbedded = "Embedded,bool";
                    string colEmbeddedID = "ID";
                    if (null != p_allAttachments && !p_allAttachments.Columns.Contains(colEmbedded))
                        p_allAttachments.Columns.Add(colEmbedded, typeof(bool));
                    // Rows already present are marked false before the embedded rows are appended
                    // with true.
                    if (p_allAttachments.Rows.Count > 0)
                    {
                        for (int iAllRows = 0; iAllRows < p_allAttachments.Rows.Count; iAllRows++)
                        {
                            p_allAttachments.Rows[iAllRows][colEmbedded] = false;
                        }
                    }
                    string colEmbeddedMsgObj = "EmbeddedMessageObj,object";
                    string colEmbeddedMsgType = "EmbeddedMessageType,int";
                    foreach (KeyValuePair<long,BTreeDescLeafNode> item in f_contItemObj.m_dictEmbeddedMessagesNodes)
                    {
                        BTreeDescLeafNode objEmbeddedNode = item.Value;
                        MessageItem embedItemObj = null;
                        DataTable allAttachments = null;
                        DataTable allRecipient = null;
                        DataTable dTable = null;
                        DataRow embedDataRowObj = null;
                        // Each embedded message gets its own one-row DataTable, because
                        // recoverItemBase adds columns such as IsDeleted through the row's Table.
                        dTable = new DataTable();
                        embedDataRowObj = dTable.NewRow();
                        // The type starts at 4. The full-recovery path resets it to 0 before
                        // reading, while the descriptor-only path passes it to
                        // readDescBlock_Buffered as it is.
                        int iMailItemType = 4;
                        
                        #region "EMBEDDED ITEM RECOVERY"

                        // Full recovery is chosen unless the parent's attachment filter has
                        // ExcludeAll set. f_contItemObj does not change between iterations, so the
                        // choice is the same for every embedded node.
                        if (null ==f_contItemObj)
                        {
                            bRecoverEmbeddedItem = true;
                        }
                        else if (null == f_contItemObj.AttachmentFilter)
                        {
                            bRecoverEmbeddedItem = true;
                        }
                        else 
                        {
                            if(!f_contItemObj.AttachmentFilter.ExcludeAll)
                                bRecoverEmbeddedItem = true;
                        }
                        // Full recovery reads descriptor and list blocks, so the embedded item
                        // gets its own attachments, recipients and nested embedded messages. If
                        // recoverItemBase returns false, for example when the item type is
                        // rejected, the row is still added without its data.
                        if(bRecoverEmbeddedItem)
                            recoverItemBase(objEmbeddedNode, ref embedDataRowObj,
                                        out allAttachments, out allRecipient,
                                        ref iMailItemType, ref embedItemObj, p_oAttachFilter);
                        else {
                            // Descriptor-only path: only the descriptor block is read, into a new
                            // MessageItem. No list block, attachment table or recipient table is
                            // produced, and embedItemObj stays null, which also prevents further
                            // recursion.
                            long lId = objEmbeddedNode.DescID & 0x7FFFFFFFFFFFFFFE;
                            long lListId = objEmbeddedNode.ListID & 0x7FFFFFFFFFFFFFFE;

                            int iPositionInTable = 0;
                            if (m_iScanType == 1)
                                FindRecord(lId, lListId);
                            BTreeIndexLeafNodeBase objIndxBaseNode;

                            // The block is read only when the id is present and its offset plus
                            // size lies within the file.
                            if (lId > 0 && TryGetValue(lId, out objIndxBaseNode) && objIndxBaseNode.Offset + objIndxBaseNode.Size <= fileSize)
                            {
                                BTreeIndexLeafNode descTreeLeafNode = new BTreeIndexLeafNode(objIndxBaseNode, lId);
                                MessageItem descItemObj = new MessageItem();
                                descItemObj.AttachmentFilter = p_oAttachFilter;
                                if (
                                        readDescBlock_Buffered(ref iMailItemType,
                                                              ref iPositionInTable,
                                                              ref descTreeLeafNode,
                                                              ref descItemObj)
                                        )
                                {
                                    // The descriptor is read into a separate item object, so the
                                    // parent's fields are left untouched.
                                    ReadDataRowFromMessageItem(ref descItemObj, ref embedDataRowObj);
                                }
                            }
                        }

                        // The row is added whether or not a read succeeded.
                        dTable.Rows.Add(embedDataRowObj);
                        // Recursion into nested embedded messages runs only when HashSet.Add
                        // succeeds, that is, when this DescID is not already on the current path.
                        // This stops a message that embeds itself, directly or through others,
                        // from recursing without end. The finally block removes the id again so a
                        // sibling branch can still visit the same message.
                        if (null != embedItemObj && embedItemObj.m_dictEmbeddedMessagesNodes != null && embedItemObj.m_dictEmbeddedMessagesNodes.Count > 0 && m_setEmbeddedPath.Add(objEmbeddedNode.DescID))
                        {
                            try
                            {
                                // Nested embedded rows go into the embedded item's own attachment
                                // table, not into p_allAttachments.
                                embedItemObj = recoverEmbeddedAttachments(ref allAttachments, embedItemObj,p_oAttachFilter);
                            }
                            finally
                            {
                                m_setEmbeddedPath.Remove(objEmbeddedNode.DescID);
                            }
                        }
                        
                        object objEmbeddedMessage = null;
                        // The value returned by MapObjectByItemType for this node, its tables, row
                        // and item type is what the new attachment row stores as the embedded
                        // message.
                        objEmbeddedMessage = MapObjectByItemType(
                                                            item.Value, allAttachments,
                                                            allRecipient, embedDataRowObj,
                                                            iMailItemType,
                                                            ref objEmbeddedMessage);
                        #endregion
                        // These columns are added on first use, after the existing rows were
                        // marked, so those rows hold DBNull in them.
                        if (!p_allAttachments.Columns.Contains(colEmbeddedMsgObj))
                            p_allAttachments.Columns.Add(colEmbeddedMsgObj, typeof(object));
                        if (!p_allAttachments.Columns.Contains(colEmbeddedMsgType))
                            p_allAttachments.Columns.Add(colEmbeddedMsgType, typeof(int));
                        if (!p_allAttachments.Columns.Contains(colEmbeddedID))
                            p_allAttachments.Columns.Add(colEmbeddedID, typeof(Int64));
                        DataRow dRowObj = p_allAttachments.NewRow();
                        dRowObj[colEmbeddedMsgObj] = objEmbeddedMessage;
                        dRowObj[colEmbeddedMsgType] = iMailItemType;
                        dRowObj[colEmbedded] = true;
                        // ID takes the dictionary key rather than a value read from the node.
                        dRowObj[colEmbeddedID] = item.Key;
                        p_allAttachments.Rows.Add(dRowObj);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return f_contItemObj;
        }

        /// <summary>
        /// Reads one item: first the descriptor block found through DescID, then the list block
        /// found through ListID, and copies the result into p_dataRowObj. A missing or out-of-range
        /// entry is skipped rather than treated as failure. An entry that is found but cannot be
        /// read, either itself or through any child node, returns false. False is also returned
        /// when the scan settings reject the item type or an exception occurs. p_contItemObj is
        /// replaced with a new MessageItem at the start of every call.
        /// </summary>
        internal bool recoverItemBase(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, 
                                                    out DataTable p_allAttachments, out DataTable p_allRecipient, 
                                                    ref int p_iMailItemType, ref MessageItem p_contItemObj ,AttachFilterOptions p_oAttachFilter)
        {
            BTreeIndexLeafNodeBase indexTreeNodeObj = null, indexTreeNodeListObj = null;
            BTreeIndexLeafNode indexTreeLeafNode = null;
            int iPositionInTable = 0;
            long lId, lListId;
            bool bGotIt = false;
            string strPath = string.Empty;
            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                p_iMailItemType = 0;
                //remove lower bit and read the block;
                lId = p_contactObj.DescID & 0xfffffffe;
                // The uint mask also drops every bit above 31. Example: ListID 0x8025 becomes
                // 0x8024, while an id of 1 becomes 0 and is then skipped by the lId > 0 and
                // lListId > 0 checks.
                lListId = p_contactObj.ListID & 0xfffffffe;
                p_contItemObj = new MessageItem();
                p_contItemObj.AttachmentFilter = p_oAttachFilter;

                if (m_iScanType == 1)
                    FindRecord(lId, lListId);

                // The entry is used only if its offset plus size does not exceed fileSize.
                // Otherwise descriptor reading is skipped and p_iMailItemType stays 0.
                if (lId > 0 && TryGetValue(lId, out indexTreeNodeObj) && indexTreeNodeObj.Offset + indexTreeNodeObj.Size <= fileSize)
                {
                    indexTreeLeafNode = new BTreeIndexLeafNode(indexTreeNodeObj, lId);
                    // Set once a descriptor entry is located; DescID and ListID are recorded below
                    // only after a block is actually read.
                    m_TempLastValidObj.Id = 100;
                    if (!readDescBlock_Buffered(ref p_iMailItemType,
                       ref iPositionInTable,
                       ref indexTreeLeafNode,
                       ref p_contItemObj))
                    {
                        bGotIt = false;

                        // Fallback over the entry's child nodes from last to first. Each attempt
                        // starts from a fresh MessageItem and resets the type and table position
                        // to -1, so nothing from a failed read carries over.
                        int iChildCount = (indexTreeNodeObj.ChildNodes != null) ? indexTreeNodeObj.ChildNodes.Count : 0;
                        while (!bGotIt && iChildCount > 0)
                        {
                            indexTreeLeafNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)indexTreeNodeObj.ChildNodes[--iChildCount], lId);
                            p_iMailItemType = -1;
                            iPositionInTable = -1;
                            p_contItemObj = new MessageItem();
                            p_contItemObj.AttachmentFilter = p_oAttachFilter;
                            if (
                                    indexTreeLeafNode != null &&
                                    readDescBlock_Buffered(ref p_iMailItemType,
                                                          ref iPositionInTable,
                                                          ref indexTreeLeafNode,
                                                          ref p_contItemObj)
                                    )
                            {
                                m_TempLastValidObj.DescID = lId;
                                bGotIt = true;
                            }
                        }
                        if (!bGotIt)
                            return false;
                    }
                    else
                    {
                        m_TempLastValidObj.DescID = lId;
                    }
                    // The table position from the successful read is stored in EnryptionType.
                    p_contItemObj.EnryptionType = iPositionInTable;
                }

                // When scan settings exist, an item is rejected before its list block is read if
                // its type is switched off or isEventRegistered reports false. Types not listed in
                // the switch pass.
                bool bFilter = false;
                if (null != m_oScanObj)
                {
                    switch (p_iMailItemType)
                    {
                        case (int)AssociatedMessageType.EMAIL:
                            if (!m_oScanObj.m_bMail || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.APPOINTMENT:
                            if (!m_oScanObj.m_bCalendar || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.CONTACT:
                            if (!m_oScanObj.m_bContact || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.JOURNAL:
                            if (!m_oScanObj.m_bJournal || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.NOTE:
                            if (!m_oScanObj.m_bNote || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.TASK:
                            if (!m_oScanObj.m_bTask || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.DISTRIBUTIONLIST:
                            if (!m_oScanObj.m_bDistList || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                    }
                }
                if (bFilter)
                    return false;

                BTreeIndexLeafNode objIndxTreeLeafNode = null;
                bGotIt = false;
                // Same lookup, bounds check and child fallback for the list block.
                // ListDNodesItemsData is recreated before each attempt so entries from a failed
                // read are dropped.
                if (lListId > 0 && TryGetValue(lListId, out indexTreeNodeListObj) && indexTreeNodeListObj.Offset + indexTreeNodeListObj.Size <= fileSize)
                {
                    objIndxTreeLeafNode = new BTreeIndexLeafNode(indexTreeNodeListObj, lListId);
                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    if (!readListBlock_Buffered(ref iPositionInTable,
                    ref objIndxTreeLeafNode,
                    ref p_contItemObj))
                    {
                        bGotIt = false;

                        int iChildCount = (indexTreeNodeListObj.ChildNodes != null) ? indexTreeNodeListObj.ChildNodes.Count : 0;
                        while (!bGotIt && iChildCount > 0)
                        {
                            objIndxTreeLeafNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)indexTreeNodeListObj.ChildNodes[--iChildCount], lListId);
                            p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            if (
                                    objIndxTreeLeafNode != null &&
                                    readListBlock_Buffered(ref iPositionInTable,
                                                          ref objIndxTreeLeafNode,
                                                          ref p_contItemObj)
                                    )
                            {
                                m_TempLastValidObj.ListID = lListId;
                                bGotIt = true;
                            }
                        }
                        if (!bGotIt)
                            return false;
                    }
                    else
                    {
                        m_TempLastValidObj.ListID = lListId;
                    }
                }

                // Reached only when every block that was found has been read.
                ReadDataRowFromMessageItem(ref p_contItemObj, ref p_dataRowObj);

                string strIsDeleteCol = "IsDeleted";
                if (!p_dataRowObj.Table.Columns.Contains(strIsDeleteCol))
                    p_dataRowObj.Table.Columns.Add(strIsDeleteCol, typeof(bool));

                // IsDeleted comes from isItemDeletedPermanently on the descriptor entry's offset
                // and size. It is false when no descriptor entry was found.
                if (null != indexTreeNodeObj && isItemDeletedPermanently(indexTreeNodeObj.Offset, indexTreeNodeObj.Size))
                {
                    p_dataRowObj[strIsDeleteCol] = true;
                }
                else
                    p_dataRowObj[strIsDeleteCol] = false;

                if (null != p_contItemObj.attachmentObjectTable)
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                if (null != p_contItemObj.recipientTable)
                    p_allRecipient = p_contItemObj.recipientTable;
                // Drops the page buffers held by the item once the row and tables have been taken
                // from it.
                p_contItemObj.ByteArrPages = null;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("recoverItemBase : Exception recovering Items; Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same reading steps as the overload above, with three differences. m_TempLastValidObj is
        /// not updated. MessageID is set from the node's Id before the list block is read. A list
        /// block that cannot be read is tolerated when the descriptor block was read. After the row
        /// is filled, p_objParams.ObjectFilter, when present, is checked through checkFilter, and a
        /// rejected row returns false.
        /// </summary>
        internal bool recoverItemBase(
            BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj,
            out DataTable p_allAttachments, out DataTable p_allRecipient,
            ref int p_iMailItemType, ref MessageItem p_contItemObj, AttachFilterOptions p_oAttachFilter, GetParams p_objParams)
        {
            BTreeIndexLeafNodeBase indexTreeNodeObj = null, indexTreeNodeListObj = null;
            BTreeIndexLeafNode indexTreeLeafNode = null;
            int iPositionInTable = 0;
            long lId, lListId;
            // bReadFromIndex records whether the descriptor block was read, directly or through a
            // child node.
            bool bGotIt = false, bReadFromIndex=false;
            string strPath = string.Empty;
            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                p_iMailItemType = 0;
                //remove lower bit and read the block;
                lId = p_contactObj.DescID & 0xfffffffe;
                lListId = p_contactObj.ListID & 0xfffffffe;
                p_contItemObj = new MessageItem();
                p_contItemObj.AttachmentFilter = p_oAttachFilter;

                if (m_iScanType == 1)
                    FindRecord(lId, lListId);

                if (lId > 0 && TryGetValue(lId, out indexTreeNodeObj) && indexTreeNodeObj.Offset + indexTreeNodeObj.Size <= fileSize)
                {
                    indexTreeLeafNode = new BTreeIndexLeafNode(indexTreeNodeObj, lId);
                    if (!readDescBlock_Buffered(ref p_iMailItemType,
                       ref iPositionInTable,
                       ref indexTreeLeafNode,
                       ref p_contItemObj))
                    {
                        bGotIt = false;

                        int iChildCount = (indexTreeNodeObj.ChildNodes != null) ? indexTreeNodeObj.ChildNodes.Count : 0;
                        while (!bGotIt && iChildCount > 0)
                        {
                            indexTreeLeafNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)indexTreeNodeObj.ChildNodes[--iChildCount], lId);
                            p_iMailItemType = -1;
                            iPositionInTable = -1;
                            p_contItemObj = new MessageItem();
                            p_contItemObj.AttachmentFilter = p_oAttachFilter;
                            if (
                                    indexTreeLeafNode != null &&
                                    readDescBlock_Buffered(ref p_iMailItemType,
                                                          ref iPositionInTable,
                                                          ref indexTreeLeafNode,
                                                          ref p_contItemObj)
                                    )
                            {
                                bGotIt = true;
                                bReadFromIndex = true;
                            }
                        }
                        if (!bGotIt)
                            return false;
                    }
                    else
                    {
                        bReadFromIndex = true;
                        bGotIt = true;
                    }
                    p_contItemObj.EnryptionType = iPositionInTable;
                }

                bool bFilter = false;
                if (null != m_oScanObj)
                {
                    switch (p_iMailItemType)
                    {
                        case (int)AssociatedMessageType.EMAIL:
                            if (!m_oScanObj.m_bMail || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.APPOINTMENT:
                            if (!m_oScanObj.m_bCalendar || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.CONTACT:
                            if (!m_oScanObj.m_bContact || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.JOURNAL:
                            if (!m_oScanObj.m_bJournal || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.NOTE:
                            if (!m_oScanObj.m_bNote || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.TASK:
                            if (!m_oScanObj.m_bTask || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                        case (int)AssociatedMessageType.DISTRIBUTIONLIST:
                            if (!m_oScanObj.m_bDistList || !isEventRegistered(p_iMailItemType))
                                bFilter = true;
                            break;
                    }
                }
                if (bFilter)
                    return false;

                BTreeIndexLeafNode objIndxTreeLeafNode = null;
                if (lListId > 0 && TryGetValue(lListId, out indexTreeNodeListObj) && indexTreeNodeListObj.Offset + indexTreeNodeListObj.Size <= fileSize)
                {
                    objIndxTreeLeafNode = new BTreeIndexLeafNode(indexTreeNodeListObj, lListId);
                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    p_contItemObj.MessageID = p_contactObj.Id;
                    if (!readListBlock_Buffered(ref iPositionInTable,
                    ref objIndxTreeLeafNode,
                    ref p_contItemObj))
                    {
                        bGotIt = false;

                        int iChildCount = (indexTreeNodeListObj.ChildNodes != null) ? indexTreeNodeListObj.ChildNodes.Count : 0;
                        while (!bGotIt && iChildCount > 0)
                        {
                            objIndxTreeLeafNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)indexTreeNodeListObj.ChildNodes[--iChildCount], lListId);
                            p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            if (
                                    objIndxTreeLeafNode != null &&
                                    readListBlock_Buffered(ref iPositionInTable,
                                                          ref objIndxTreeLeafNode,
                                                          ref p_contItemObj)
                                    )
                            {
                                bGotIt = true;
                            }
                        }
                        // Returns false only when both reads failed; with a readable descriptor
                        // the item is kept even though its list data is missing.
                        if (!bGotIt && !bReadFromIndex)
                            return false;
                    }
                }

                ReadDataRowFromMessageItem(ref p_contItemObj, ref p_dataRowObj);

                // The filter sees the filled row, so p_dataRowObj has already been written when
                // false is returned here.
                if (null != p_objParams && null != p_objParams.ObjectFilter)
                {
                    if (!checkFilter(p_objParams.ObjectFilter, p_dataRowObj))
                        return false;
                }

                string strIsDeleteCol = "IsDeleted";
                if (!p_dataRowObj.Table.Columns.Contains(strIsDeleteCol))
                    p_dataRowObj.Table.Columns.Add(strIsDeleteCol, typeof(bool));

                if (null != indexTreeNodeObj && isItemDeletedPermanently(indexTreeNodeObj.Offset, indexTreeNodeObj.Size))
                {
                    p_dataRowObj[strIsDeleteCol] = true;
                }
                else
                    p_dataRowObj[strIsDeleteCol] = false;

                if (null != p_contItemObj.attachmentObjectTable)
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                if (null != p_contItemObj.recipientTable)
                    p_allRecipient = p_contItemObj.recipientTable;
                p_contItemObj.ByteArrPages = null;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("recoverItemBase : Exception recovering Items; Exception : " + ex.Message);
                return false;
            }
        }
        #endregion         

        /// <summary>
        /// To Convert IDName table and Item Ids to Name fields
        /// </summary>
        /// <param name="p_dTblObj"></param>
        /// <returns></returns>
        private bool getContTblActualName(DataTable p_dTblObj)
        {
            // Each column name is parsed as hex and looked up in m_IDToNameDictList. An entry with
            // iValue other than -1 swaps in that id, and an entry with iValue -1 supplies its data
            // string as the name. Ids still without a name go through getItemNameFrmItemType and,
            // failing that, get a placeholder. Returns false only for a null table.
            int iUnknownCount = 0;
            if (p_dTblObj != null)
            {
                for (int i = 0; i < p_dTblObj.Columns.Count; i++)
                {
                    DataColumn col = p_dTblObj.Columns[i];
                    int iItemId = 0;
                    try
                    {
                        // Example: column "3001" parses to 0x3001 = 12289, while a name with
                        // non-hex characters such as "x1" throws and falls back to 0.
                        iItemId = int.Parse(col.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                    }
                    catch (Exception)
                    {
                        iItemId = 0;
                    }
                    NameToIDEntry objTempDesc;
                    string strTemp = string.Empty;
                    if (m_IDToNameDictList.TryGetValue(iItemId, out objTempDesc))
                    {
                        // A replacement id is named below through getItemNameFrmItemType. When
                        // iValue is -1, the entry's data text is used directly and that lookup is
                        // skipped.
                        if (objTempDesc.iValue != -1)
                            iItemId = objTempDesc.iValue;
                        else
                            strTemp = objTempDesc.data;
                    }
                    if (strTemp == string.Empty && !getItemNameFrmItemType(iItemId, ref strTemp))
                    {
                        // Unresolved fields get a numbered placeholder name with the hex id, so
                        // each stays unique and traceable. Example: the second unknown id 0x8005
                        // gives "#PrinoVex_Recovered_Field_#2-8005".
                        iUnknownCount++;
                        strTemp = "#PrinoVex_Recovered_Field_#" + iUnknownCount.ToString() + "-" + iItemId.ToString("x");
                    }
                    // The rename is skipped when any column already has the target name, since
                    // DataTable column names must be unique, so the column keeps its hex name. The
                    // placeholder counter has still advanced in that case.
                    if (p_dTblObj.Columns.IndexOf(strTemp) == -1)
                        col.ColumnName = strTemp;
                }
                return true;
            }
            else
                return false;
        }

    }
}
