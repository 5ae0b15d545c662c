/*
 * Reads the subnode (list) blocks of messages in a 64-bit PST file and turns their attachment
 * subnodes into rows of a DataTable. GetAttachment resolves one message's list block and picks the
 * subnode whose id matches the requested attachment. It then maps the last table row into an
 * Attachment. readListBlock_Buffered and readListBlock walk every subnode of a message, loading
 * table contexts, direct data, embedded-message nodes and attachment objects into the passed
 * MessageItem. readAttachmentObject reads an attachment's descriptor block and applies the
 * attachment filter; for kept attachments it recurses through readListBlock_Buffered, then
 * registers the item in the parent's ListDNodesItemsData. That dictionary is the shared state:
 * each builder loop reads it afterwards to create one row per attachment entry.
 */
using TORTEZA.SysMessagingItems;
using log4net;
using log4net.Config;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The PSTReader64Bit class for 64-bit PST Files.
    /// </summary>
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region methods
        
       
        /// <summary>
        /// Finds the subnode of a message whose id equals p_iAttachmentIndex and returns it as an
        /// Attachment. The message's list block is parsed into a local MessageItem, and the
        /// matching subnode is either read as an attachment (0x05) or recorded as an embedded
        /// message (0x04). Each attachment entry then becomes a table row, and the last row is
        /// mapped. Returns true only when that mapping ran; a missing or out-of-file block, an
        /// unrecognised header or any exception gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool GetAttachment(int p_iAttachmentIndex, BTreeDescLeafNode p_DescLeafNode, out Attachment p_objAttach)
        {
            // Set first, so every early return and failure path leaves the out value null.
            p_objAttach = null;
            byte[] buff = null;
            MessageItem contTblObj = new MessageItem();
            MemoryStream fileStreamMem = null;
            BinaryReader readerMem = null;
            bool isSucess = false;
            BTreeIndexLeafNodeBase LIDNodeLeaf = null;
            BTreeIndexLeafNode LIDNode = null;
            long index = 0;
            int blockType = 0;
            int noOfListDNodes = 0;
            int presenceOfPadding = 0;
            try
            {
                // Clears the top bit and the lowest bit of ListID to form the lookup key, e.g.
                // 0x1235 becomes 0x1234; a ListID of 0 or 1 masks to 0 and skips the whole read,
                // returning false.
                index = p_DescLeafNode.ListID & 0x7FFFFFFFFFFFFFFE;
                // With m_iScanType 1, SearchRecord is run on the block B-tree root for the raw,
                // unmasked ListID before the lookup below.
                if (1 == m_iScanType)
                    SearchRecord(p_DescLeafNode.ListID, m_BrefBlockBTreeRootNode);
                // The block must be known to TryGetValue and must end within fileSize; otherwise
                // nothing is read and the method returns false with p_objAttach still null.
                if (index > 0 && TryGetValue(index, out LIDNodeLeaf) &&
                    LIDNodeLeaf.Offset + LIDNodeLeaf.Size <= fileSize)
                {
                    // Pairs the looked-up node with the masked id; its Offset and Size locate the
                    // block's bytes in the file.
                    LIDNode = new BTreeIndexLeafNode(LIDNodeLeaf, index);
                    // The block's bytes are read into buff and wrapped in a memory stream and
                    // reader so the header can be checked without touching the file stream.
                    getBuffer(LIDNode.Offset, LIDNode.Size, out buff);
                    fileStreamMem = new MemoryStream(buff);
                    readerMem = new BinaryReader(fileStreamMem);
                    // A fresh dictionary, so the entries that the row-building loop turns into
                    // rows come only from this call, mainly those added by readAttachmentObject
                    // under their subnode ids.
                    contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    int I = 0;
                    int encryptionType = 0;
                    // This overload reads the header into blockType, noOfListDNodes and
                    // presenceOfPadding; those three values alone decide which parser runs below.
                    if (!ValidateListBlock(readerMem, ref blockType, ref noOfListDNodes, ref presenceOfPadding))
                    {
                        // When the header is rejected, each child node is read in turn until the
                        // single-argument ValidateListBlock accepts one. That overload does not
                        // touch blockType or the other header values, so they stay as read from
                        // the first block.
                        if (LIDNodeLeaf.ChildNodes != null && LIDNodeLeaf.ChildNodes.Count > 0)
                        {
                            for (I = 0; I < LIDNodeLeaf.ChildNodes.Count; I++)
                            {
                                // The previous reader and stream are closed before the next buffer
                                // is loaded, so at most one pair is open at a time.
                                if (null != readerMem)
                                {
                                    readerMem.Close();
                                    readerMem = null;
                                }
                                if (null != fileStreamMem)
                                {
                                    fileStreamMem.Close();
                                    fileStreamMem = null;
                                }
                                BTreeIndexLeafNode LIDLeafChild = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)LIDNodeLeaf.ChildNodes[I], index);
                                getBuffer(LIDLeafChild.Offset, LIDLeafChild.Size, out buff);
                                fileStreamMem = new MemoryStream(buff);
                                readerMem = new BinaryReader(fileStreamMem);
                                if (ValidateListBlock(ref readerMem))
                                    break;
                            }
                        }
                    }
                    if (I > 0)
                    {
                        if (null != readerMem)
                        {
                            readerMem.Close();
                            readerMem = null;
                        }
                        if (null != fileStreamMem)
                        {
                            fileStreamMem.Close();
                            fileStreamMem = null;
                        }
                        buff = null;
                        getBuffer(LIDNode.Offset, LIDNode.Size, out buff);
                        fileStreamMem = new MemoryStream(buff);
                        readerMem = new BinaryReader(fileStreamMem);
                        fileStreamMem.Position = 0;
                    }
                    // Header value 258 (0x0102) with 1 to 510 entries goes to the intermediate
                    // reader, value 2 with 1 to 339 entries to the leaf reader. A nonzero padding
                    // field or any other header returns false, and the finally block still closes
                    // the streams. The loop below walks contTblObj.SLNodes after this.
                    if (258 == blockType && 0 == presenceOfPadding && noOfListDNodes > 0 && noOfListDNodes < 511)
                        readSubnodeIntermediateBlock_Buffer(ref readerMem, ref contTblObj);
                    else if (2 == blockType && 0 == presenceOfPadding && noOfListDNodes > 0 && noOfListDNodes < 340)
                        readSubnodeLeafBlock_Buffer(ref readerMem, ref contTblObj);
                    else
                    {
                        return false;
                    }
                    // Released as soon as the block is parsed; the finally block then finds both
                    // references null and does nothing more.
                    if (null != readerMem)
                    {
                        readerMem.Close();
                        readerMem = null;
                    }
                    if (null != fileStreamMem)
                    {
                        fileStreamMem.Close();
                        fileStreamMem = null;
                    }
                    int nid = 0;
                    MessageItem attachmentItem = null;
                    // If SLNodes is null no attachment is read, and the table step only sees
                    // entries the parsers themselves placed in ListDNodesItemsData.
                    if (null != contTblObj.SLNodes)
                    {
                        foreach (SubnodeLeafEntry attChildNode in contTblObj.SLNodes)
                        {
                            nid = 0;
                            // The low five bits of the subnode id select its kind, e.g. Id 0x8025
                            // gives 0x05. Only the subnode whose full id equals p_iAttachmentIndex
                            // is handled, and the loop stops at the first match.
                            nid = (int)attChildNode.Id & 0x1F;
                            if (0x4 == nid)
                            {
                                // A matching 0x04 subnode is only recorded in
                                // m_dictEmbeddedMessagesNodes under its id; it is expanded later
                                // through recoverEmbeddedAttachments.
                                if (p_iAttachmentIndex == attChildNode.Id)
                                {
                                    BTreeDescLeafNode DescLeafNode = new BTreeDescLeafNode();
                                    DescLeafNode.Id = attChildNode.Id;
                                    DescLeafNode.DescID = attChildNode.DescID;
                                    DescLeafNode.ListID = attChildNode.ListID;
                                    if (null == contTblObj.m_dictEmbeddedMessagesNodes)
                                        contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                    contTblObj.m_dictEmbeddedMessagesNodes.Add(DescLeafNode.Id, DescLeafNode);
                                    break;
                                }
                            }
                            else if (0x5 == nid)
                            {
                                if (p_iAttachmentIndex == attChildNode.Id)
                                {
                                    // The item's EnryptionType is passed on when it is 0, 1, 2, 8,
                                    // 9 or 10; any other value falls back to 1, e.g. 9 stays 9
                                    // while 3 becomes 1.
                                    encryptionType = 1;
                                    if (0 == contTblObj.EnryptionType ||
                                        1 == contTblObj.EnryptionType ||
                                        2 == contTblObj.EnryptionType ||
                                        8 == contTblObj.EnryptionType ||
                                        9 == contTblObj.EnryptionType ||
                                        10 == contTblObj.EnryptionType)
                                        encryptionType = contTblObj.EnryptionType;
                                    // The new item inherits the parent's AttachmentFilter, which
                                    // readAttachmentObject applies before deciding whether to read
                                    // the attachment's own subnodes.
                                    attachmentItem = new MessageItem();
                                    attachmentItem.AttachmentFilter = contTblObj.AttachmentFilter;
                                    // Registers the attachment in contTblObj.ListDNodesItemsData
                                    // under its subnode id, which is how it reaches the
                                    // row-building loop below.
                                    readAttachmentObject(encryptionType, ref contTblObj, attChildNode, ref attachmentItem);
                                    // Embedded-message nodes found inside the attachment are
                                    // merged upward; a key already present is kept, so the first
                                    // node seen for an id wins.
                                    if (null != attachmentItem && null != attachmentItem.m_dictEmbeddedMessagesNodes &&
                                        attachmentItem.m_dictEmbeddedMessagesNodes.Count > 0)
                                    {
                                        if (null == contTblObj.m_dictEmbeddedMessagesNodes)
                                            contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                        foreach (KeyValuePair<long, BTreeDescLeafNode> kvp in attachmentItem.m_dictEmbeddedMessagesNodes)
                                        {
                                            BTreeDescLeafNode temp = null;
                                            if (!contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(kvp.Key, out temp))
                                                contTblObj.m_dictEmbeddedMessagesNodes.Add(kvp.Key, kvp.Value);
                                        }

                                    }
                                    break;
                                }
                            }
                        }
                    }
                    // The table starts with no columns; each property met below adds a column the
                    // first time its name appears, so rows from different entries share one
                    // growing schema.
                    if (null == contTblObj.attachmentObjectTable)
                        contTblObj.attachmentObjectTable = new DataTable();
                    if (null != contTblObj.ListDNodesItemsData)
                    {
                        foreach (KeyValuePair<long, MessageItem.ListDNodeItem> kvp in contTblObj.ListDNodesItemsData)
                        {
                            MessageItem.ListDNodeItem listDNodeItem = kvp.Value;
                            // Only entries whose key has low five bits 5 or 9 become rows; each
                            // row collects every property of that entry's ContDNode.
                            if (5 == (kvp.Key & 0x1F) || 9 == (kvp.Key & 0x1F))
                            {
                                MessageItem contTblObj1 = listDNodeItem.ContDNode;
                                string value = string.Empty;
                                string sValue = string.Empty;
                                object objValue = new object();
                                DataRow dr = contTblObj.attachmentObjectTable.NewRow();
                                DataColumn dcTemp = new DataColumn();
                                MessageItem.listdata temp = new MessageItem.listdata();
                                dcTemp = new DataColumn();
                                dr = contTblObj.attachmentObjectTable.NewRow();
                                string columnName = string.Empty;
                                foreach (var ldtTemp in contTblObj1.DataItems)
                                {
                                    try
                                    {
                                        value = string.Empty;
                                        sValue = string.Empty;
                                        temp = (MessageItem.listdata)ldtTemp;
                                        // The column name joins ItemType and RefType as four hex
                                        // digits each, e.g. ItemType 0x3701 with RefType 258 gives
                                        // "3701,0102".
                                        columnName = temp.ItemType.ToString("x4") + "," + temp.RefType.ToString("x4");
                                        // Column type follows RefType: 13 and 258 make byte[]
                                        // columns, anything else a string column. A name that
                                        // already exists is never added again, so the first type
                                        // chosen for it holds.
                                        if (contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) == -1 && temp.RefType == 13)
                                        {
                                            contTblObj.attachmentObjectTable.Columns.Add(columnName, typeof(byte[]));
                                        }
                                        else if (contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) == -1 && temp.RefType != 258)
                                        {
                                            contTblObj.attachmentObjectTable.Columns.Add(columnName, typeof(string));
                                        }
                                        else if (contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) == -1 && temp.RefType == 258)
                                        {
                                            contTblObj.attachmentObjectTable.Columns.Add(columnName, typeof(byte[]));
                                        }
                                        if (contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) != -1)
                                        {
                                            // For RefType 258, RefValue is looked up in the
                                            // attachment item's own ListDNodesItemsData. A found
                                            // entry supplies its RawData (the cell stays DBNull
                                            // when RawData is null); otherwise getItemValue reads
                                            // the value, which is cast to a byte array.
                                            if (temp.RefType == 258)
                                            {
                                                int subOccurence;

                                                subOccurence = temp.RefValue;
                                                // In scan mode 1, SearchRecord is also run for this
                                                // referenced id before the lookup.
                                                if (1 == m_iScanType)
                                                    SearchRecord(subOccurence, m_BrefBlockBTreeRootNode);
                                                MessageItem.ListDNodeItem tempListDNodeItem;
                                                if (contTblObj1.ListDNodesItemsData != null && contTblObj1.ListDNodesItemsData.TryGetValue(subOccurence, out tempListDNodeItem))
                                                {
                                                    if (tempListDNodeItem.RawData != null)
                                                        dr[columnName] = tempListDNodeItem.RawData;
                                                }
                                                else
                                                {

                                                    getItemValue(ref contTblObj1, ref temp, ref objValue);
                                                    byte[] val = (byte[])objValue;
                                                    dr[columnName] = val;
                                                }
                                            }
                                            else
                                            {
                                                // Other types go through getItemValue; a RefType 13
                                                // value that comes back as byte[] is stored as is,
                                                // and everything else is cast to string.
                                                getItemValue(ref contTblObj1, ref temp, ref objValue);
                                                if (temp.RefType == 13 && objValue is byte[])
                                                    dr[columnName] = objValue;
                                                else
                                                {
                                                    sValue = (string)objValue;
                                                    dr[columnName] = sValue;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception e1)
                                    {
                                        // A failure for one property is swallowed, leaving that
                                        // cell DBNull and moving on, so one bad value does not
                                        // drop the row.
                                        Exception eX = e1;
                                    }
                                }
                                // The row is added even if every property failed and all its cells
                                // are DBNull.
                                contTblObj.attachmentObjectTable.Rows.Add(dr);
                            }
                        }
                    }
                    // Embedded messages recorded above are handed to recoverEmbeddedAttachments
                    // with the same table before the last row is chosen.
                    if (null != contTblObj.m_dictEmbeddedMessagesNodes && contTblObj.m_dictEmbeddedMessagesNodes.Count > 0)
                    {
                        recoverEmbeddedAttachments(ref contTblObj.attachmentObjectTable, contTblObj, null);
                    }
                    if (null != contTblObj.attachmentObjectTable && contTblObj.attachmentObjectTable.Rows.Count > 0)
                    {
                        // Only the last row of the table is mapped, so when several rows exist
                        // only the one added last reaches p_objAttach.
                        DataRow dr = contTblObj.attachmentObjectTable.Rows[contTblObj.attachmentObjectTable.Rows.Count - 1];
                        SysMessagingAttachmentMapper SysMAttach = new SysMessagingAttachmentMapper(ref p_objAttach, dr);
                        // The table is emptied and released right after the mapper constructor
                        // returns.
                        contTblObj.attachmentObjectTable.Rows.Clear();
                        contTblObj.attachmentObjectTable = null;
                        isSucess = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged at Fatal level with its message and stack trace and
                // turns into false.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                isSucess = false;
            }
            finally
            {
                // Runs on every exit, including the early return false, so the reader and stream
                // opened for the block are always closed.
                if (null != readerMem)
                {
                    readerMem.Close();
                    readerMem = null;
                }
                if (null != fileStreamMem)
                {
                    fileStreamMem.Close();
                    fileStreamMem = null;
                }
                buff = null;
            }
            return isSucess;
        }

        /// <summary>
        /// Reads a message's or attachment's list block from a buffer and loads every subnode into
        /// p_contTblObj. This covers table contexts, embedded-message nodes, attachment objects and
        /// direct data, followed by attachmentObjectTable with one row per attachment entry.
        /// readAttachmentObject calls it for each kept attachment, so nested attachments recurse
        /// through the pair. Returns false for an unrecognised header or an exception, true
        /// otherwise, including when SLNodes is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readListBlock_Buffered(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            byte[] buff = null;
            MemoryStream fileStreamMem = null;
            BinaryReader readerMem = null;
            bool isSucess = false;
            int blockType = 0;
            int noOfListDNodes = 0;
            int presenceOfPadding = 0;
            try
            {
                getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out buff);
                fileStreamMem = new MemoryStream(buff);
                readerMem = new BinaryReader(fileStreamMem);
                // Replaces any earlier dictionary, so the rows built below come only from this
                // block's subnodes.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                int I = 0;
                // Same fallback as in GetAttachment: on a rejected header each child block is
                // tried until one validates, and the header values stay those of the first read.
                if (!ValidateListBlock(readerMem, ref blockType, ref noOfListDNodes, ref presenceOfPadding))
                {
                    if (p_LIDNode.ChildNodes != null && p_LIDNode.ChildNodes.Count > 0)
                    {
                        for (I = 0; I < p_LIDNode.ChildNodes.Count; I++)
                        {
                            if (null != readerMem)
                            {
                                readerMem.Close();
                                readerMem = null;
                            }
                            if (null != fileStreamMem)
                            {
                                fileStreamMem.Close();
                                fileStreamMem = null;
                            }
                            // Child nodes are cast straight to BTreeIndexLeafNode here, not
                            // wrapped with a masked id as in GetAttachment.
                            BTreeIndexLeafNode LIDLeafChild = (BTreeIndexLeafNode)p_LIDNode.ChildNodes[I];
                            getBuffer(LIDLeafChild.Offset, LIDLeafChild.Size, out buff);
                            fileStreamMem = new MemoryStream(buff);
                            readerMem = new BinaryReader(fileStreamMem);
                            if (ValidateListBlock(ref readerMem))
                                break;
                        }
                    }
                }
                // Only the reader is closed; the stream is left to the finally block. buff still
                // holds the last buffer read, which is a child's when children were tried, and
                // that buffer is what the parsers below receive.
                if (null != readerMem)
                {
                    readerMem.Close();
                    readerMem = null;
                }
                // Same header ranges as in GetAttachment, but the parsers here take the raw buffer
                // instead of the reader.
                if (258 == blockType && 0 == presenceOfPadding && noOfListDNodes > 0 && noOfListDNodes < 511)
                {
                    readSubnodeIntermediateBlock_Buffer(ref buff, ref p_contTblObj);
                }
                else if (2 == blockType && 0 == presenceOfPadding && noOfListDNodes > 0 && noOfListDNodes < 340)
                {
                    readSubnodeLeafBlock_Buffer(ref buff, ref p_contTblObj);
                }
                else
                {
                    return false;
                }
                int nid = 0;
                if (null != p_contTblObj.SLNodes)
                {
                    foreach (SubnodeLeafEntry attChildNode in p_contTblObj.SLNodes)
                    {
                        nid = 0;
                        nid = (int)attChildNode.Id & 0x1F;
                        // Low five bits 0x11 and 0x12 load the attachment table and recipient
                        // table through readTableContext; each is read only while its slot is
                        // still null, so the first such subnode wins.
                        if (0x11 == nid && p_contTblObj.attachmentTable == null)
                        {
                            readTableContext(p_iEncryption, attChildNode, out p_contTblObj.attachmentTable);
                        }
                        else if (0x12 == nid && p_contTblObj.recipientTable == null)
                        {
                            readTableContext(p_iEncryption, attChildNode, out p_contTblObj.recipientTable);
                        }
                        else if (0x4 == nid)
                        {
                            BTreeDescLeafNode DescLeafNode = new BTreeDescLeafNode();
                            DescLeafNode.Id = attChildNode.Id;
                            DescLeafNode.DescID = attChildNode.DescID;
                            DescLeafNode.ListID = attChildNode.ListID;
                            if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                            // The embedded node is keyed by its subnode id, as in GetAttachment and
                            // readListBlock, so every 0x04 subnode of a message is kept.
                            if (!p_contTblObj.m_dictEmbeddedMessagesNodes.ContainsKey(DescLeafNode.Id))
                                p_contTblObj.m_dictEmbeddedMessagesNodes.Add(DescLeafNode.Id, DescLeafNode);
                        }
                        else if (0x5 == nid)
                        {
                            // Encryption choice matches GetAttachment: 0, 1, 2, 8, 9 and 10 pass
                            // through, any other value becomes 1.
                            int encryptionType = 1;
                            if (0 == p_contTblObj.EnryptionType ||
                                1 == p_contTblObj.EnryptionType ||
                                2 == p_contTblObj.EnryptionType ||
                                8 == p_contTblObj.EnryptionType ||
                                9 == p_contTblObj.EnryptionType ||
                                10 == p_contTblObj.EnryptionType)
                                encryptionType = p_contTblObj.EnryptionType;
                            MessageItem attachmentItem = null;
                            attachmentItem = new MessageItem();
                            attachmentItem.AttachmentFilter = p_contTblObj.AttachmentFilter;
                            // Reading the attachment object calls back into this method for the
                            // attachment's own list block, so the recursion depth follows how
                            // deeply attachments are nested.
                            readAttachmentObject(encryptionType, ref p_contTblObj, attChildNode, ref attachmentItem);
                            if (null != attachmentItem && null != attachmentItem.m_dictEmbeddedMessagesNodes &&
                                attachmentItem.m_dictEmbeddedMessagesNodes.Count > 0)
                            {
                                if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                    p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                foreach (KeyValuePair<long, BTreeDescLeafNode> kvp in attachmentItem.m_dictEmbeddedMessagesNodes)
                                {
                                    BTreeDescLeafNode temp = null;
                                    if (!p_contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(kvp.Key, out temp))
                                        p_contTblObj.m_dictEmbeddedMessagesNodes.Add(kvp.Key, kvp.Value);
                                }

                            }
                        }
                        else if (0x1F == nid || 9 == nid)
                        {
                            // Subnodes with low bits 0x1F or 9 are read as direct data into
                            // p_contTblObj.
                            readLTPDirectData(ref p_contTblObj, attChildNode);
                        }
                    }
                    // The table is built inside the SLNodes check, so when SLNodes is null
                    // attachmentObjectTable is not created here.
                    if (null == p_contTblObj.attachmentObjectTable)
                        p_contTblObj.attachmentObjectTable = new DataTable();
                    DataTable attchObjects = p_contTblObj.attachmentObjectTable;
                    if (null != p_contTblObj.ListDNodesItemsData)
                    {
                        foreach (KeyValuePair<long, MessageItem.ListDNodeItem> kvp in p_contTblObj.ListDNodesItemsData)
                        {
                            MessageItem.ListDNodeItem listDNodeItem = kvp.Value;
                            // Entries with low bits 5 or 9 and a non-null ContDNode become rows;
                            // an item whose DataItems is null still yields a row holding only its
                            // ID.
                            if ((5 == (kvp.Key & 0x1F) || 9 == (kvp.Key & 0x1F)) && null != listDNodeItem.ContDNode)
                            {
                                MessageItem contTblObj1 = listDNodeItem.ContDNode;
                                string value = string.Empty;
                                string sValue = string.Empty;
                                object objValue = new object();
                                DataRow dr = attchObjects.NewRow();
                                DataColumn dcTemp = new DataColumn();
                                MessageItem.listdata temp = new MessageItem.listdata();
                                dcTemp = new DataColumn();
                                dr = attchObjects.NewRow();
                                string columnName = string.Empty;
                                if (null != contTblObj1.DataItems)
                                {
                                    foreach (var ldtTemp in contTblObj1.DataItems)
                                    {
                                        try
                                        {
                                            value = string.Empty;
                                            sValue = string.Empty;
                                            temp = (MessageItem.listdata)ldtTemp;
                                            columnName = temp.ItemType.ToString("x4") + "," + temp.RefType.ToString("x4");
                                            // Naming and typing as in GetAttachment: hex
                                            // "ItemType,RefType" names, byte[] for RefType 13 and
                                            // 258, string otherwise, each column created once.
                                            if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) == -1 && temp.RefType == 13)
                                            {
                                                p_contTblObj.attachmentObjectTable.Columns.Add(columnName, typeof(byte[]));
                                            }
                                            else if (attchObjects.Columns.IndexOf(columnName) == -1 && temp.RefType != 258)
                                            {
                                                attchObjects.Columns.Add(columnName, typeof(string));
                                            }
                                            else if (attchObjects.Columns.IndexOf(columnName) == -1 && temp.RefType == 258)
                                            {
                                                attchObjects.Columns.Add(columnName, typeof(byte[]));
                                            }
                                            if (attchObjects.Columns.IndexOf(columnName) != -1)
                                            {
                                                if (temp.RefType == 258)
                                                {
                                                    int subOccurence;
                                                    subOccurence = temp.RefValue;
                                                    // Scan mode 1 runs SearchRecord for the referenced
                                                    // id, as GetAttachment does.
                                                    if (1 == m_iScanType)
                                                        SearchRecord(subOccurence, m_BrefBlockBTreeRootNode);
                                                    MessageItem.ListDNodeItem tempListDNodeItem;
                                                    // RefType 258 values come first from the attachment
                                                    // item's ListDNodesItemsData by RefValue, then from
                                                    // getItemValue when no entry exists.
                                                    if (listDNodeItem.ContDNode.ListDNodesItemsData != null && listDNodeItem.ContDNode.ListDNodesItemsData.TryGetValue(subOccurence, out tempListDNodeItem))
                                                    {
                                                        if (tempListDNodeItem.RawData != null)
                                                            dr[columnName] = tempListDNodeItem.RawData;
                                                    }
                                                    else
                                                    {
                                                        getItemValue(ref contTblObj1, ref temp, ref objValue);
                                                        byte[] val = (byte[])objValue;
                                                        dr[columnName] = val;
                                                    }
                                                }
                                                else
                                                {
                                                    getItemValue(ref contTblObj1, ref temp, ref objValue);
                                                    if (temp.RefType == 13 && objValue is byte[])
                                                        dr[columnName] = objValue;
                                                    else
                                                    {
                                                        sValue = (string)objValue;
                                                        dr[columnName] = sValue;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception e1)
                                        {
                                            // Per-property failures are ignored, leaving that cell
                                            // DBNull.
                                            Exception eX = e1;
                                        }
                                    }
                                }
                                // An "ID" column of type long is added once and holds the
                                // dictionary key, the attachment's subnode id, which ties each row
                                // to its subnode.
                                var temp1 = "ID";
                                if (!p_contTblObj.attachmentObjectTable.Columns.Contains(temp1))
                                    p_contTblObj.attachmentObjectTable.Columns.Add(temp1, typeof(long));
                                dr[temp1] = kvp.Key;
                                p_contTblObj.attachmentObjectTable.Rows.Add(dr);
                            }
                        }
                    }
                }
                // Reached also when SLNodes was null, so a block without subnodes still counts as
                // success.
                isSucess = true;

            }
            catch (Exception ex)
            {
                // Exceptions are logged at Fatal level and give false; the finally block still
                // releases the stream pair.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                isSucess = false;
            }
            finally
            {
                // Runs on every exit, including the early return false for a bad header.
                if (null != readerMem)
                {
                    readerMem.Close();
                    readerMem = null;
                }
                if (null != fileStreamMem)
                {
                    fileStreamMem.Close();
                    fileStreamMem = null;
                }
                buff = null;
            }
            return isSucess;
        }
        /// <summary>
        /// Reads only the 8-byte header (block type UInt16, entry count UInt16, padding Int32) and
        /// hands the node itself to the node-based parsers, with no child-block fallback. The
        /// header comes either from m_fileStream through m_BinaryReader or from a buffer. Subnode
        /// handling matches readListBlock_Buffered except that 0x04 ids are added without a
        /// ContainsKey guard. The table is also built when SLNodes is null, and rows carry no ID
        /// column.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readListBlock(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            int blockType = 0;
            int noOfListDNodes = 0;
            int presenceOfPadding = 0;
            byte[] buff = null;
            MemoryStream fileStreamMem = null;
            BinaryReader readerMem = null;
            try
            {
                // Reset before parsing so that only this block's entries are turned into rows.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                // With a file stream open, the header is read straight from the file at the block
                // offset; otherwise the block is first loaded into memory through getBuffer.
                if (null != m_fileStream)
                {
                    m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                    blockType = m_BinaryReader.ReadUInt16() & 0xFFFF;
                    noOfListDNodes = m_BinaryReader.ReadUInt16() & 0xFFFF;
                    presenceOfPadding = m_BinaryReader.ReadInt32();
                }
                else
                {
                    getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out buff);
                    fileStreamMem = new MemoryStream(buff);
                    readerMem = new BinaryReader(fileStreamMem);
                    blockType = readerMem.ReadUInt16() & 0xFFFF;
                    noOfListDNodes = readerMem.ReadUInt16() & 0xFFFF;
                    presenceOfPadding = readerMem.ReadInt32();
                }
                // 0x0102 is the same value 258 used by the buffered checks; counts must again be 1
                // to 510 or 1 to 339, with zero padding.
                if (blockType == 0x0102 && presenceOfPadding == 0x0 && noOfListDNodes > 0 && noOfListDNodes < 511)
                {
                    readSubnodeIntermediateBlock(ref p_LIDNode, ref p_contTblObj);
                }
                else if (blockType == 0x0002 && presenceOfPadding == 0x0 && noOfListDNodes > 0 && noOfListDNodes < 340)
                {
                    readSubnodeLeafBlock(ref p_LIDNode, ref p_contTblObj);
                }
                else
                {
                    return false;
                }
                int nid = 0;
                if (null != p_contTblObj.SLNodes)
                {
                    foreach (SubnodeLeafEntry attChildNode in p_contTblObj.SLNodes)
                    {
                        nid = 0;
                        nid = (int)attChildNode.Id & 0x1F;
                        // The first 0x11 and 0x12 subnodes fill attachmentTable and
                        // recipientTable; later ones are ignored while the slot is set.
                        if (0x11 == nid && p_contTblObj.attachmentTable == null)
                        {
                            readTableContext(p_iEncryption, attChildNode, out p_contTblObj.attachmentTable);
                        }
                        else if (0x12 == nid && p_contTblObj.recipientTable == null)
                        {
                            readTableContext(p_iEncryption, attChildNode, out p_contTblObj.recipientTable);
                        }
                        else if (0x4 == nid)
                        {
                            BTreeDescLeafNode DescLeafNode = new BTreeDescLeafNode();
                            DescLeafNode.Id = attChildNode.Id;
                            DescLeafNode.DescID = attChildNode.DescID;
                            DescLeafNode.ListID = attChildNode.ListID;
                            if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                            p_contTblObj.m_dictEmbeddedMessagesNodes.Add(DescLeafNode.Id, DescLeafNode);
                        }
                        else if (0x5 == nid)
                        {
                            int encryptionType = 1;
                            if (0 == p_contTblObj.EnryptionType ||
                                1 == p_contTblObj.EnryptionType ||
                                2 == p_contTblObj.EnryptionType ||
                                8 == p_contTblObj.EnryptionType ||
                                9 == p_contTblObj.EnryptionType ||
                                10 == p_contTblObj.EnryptionType)
                                encryptionType = p_contTblObj.EnryptionType;
                            MessageItem attachmentItem = null;
                            attachmentItem = new MessageItem();
                            attachmentItem.AttachmentFilter = p_contTblObj.AttachmentFilter;
                            // Each 0x05 subnode is read through readAttachmentObject, which
                            // registers it in ListDNodesItemsData for the row loop below.
                            readAttachmentObject(encryptionType, ref p_contTblObj, attChildNode, ref attachmentItem);
                            if (null != attachmentItem && null != attachmentItem.m_dictEmbeddedMessagesNodes &&
                                attachmentItem.m_dictEmbeddedMessagesNodes.Count > 0)
                            {
                                if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                    p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                foreach (KeyValuePair<long, BTreeDescLeafNode> kvp in attachmentItem.m_dictEmbeddedMessagesNodes)
                                {
                                    BTreeDescLeafNode temp = null;
                                    if (!p_contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(kvp.Key, out temp))
                                        p_contTblObj.m_dictEmbeddedMessagesNodes.Add(kvp.Key, kvp.Value);
                                }

                            }
                        }
                        else if (0x1F == nid || 9 == nid)
                        {
                            readLTPDirectData(ref p_contTblObj, attChildNode);
                        }
                    }
                }
                // Built even when SLNodes is null; then only entries already present in
                // ListDNodesItemsData produce rows.
                if (null == p_contTblObj.attachmentObjectTable)
                    p_contTblObj.attachmentObjectTable = new DataTable();
                DataTable attchObjects = p_contTblObj.attachmentObjectTable;
                if (null != p_contTblObj.ListDNodesItemsData)
                {
                    foreach (KeyValuePair<long, MessageItem.ListDNodeItem> kvp in p_contTblObj.ListDNodesItemsData)
                    {
                        MessageItem.ListDNodeItem listDNodeItem = kvp.Value;
                        // Entries with key low bits 5 or 9 become rows, as in the buffered
                        // variant, but without an ID column.
                        if (5 == (kvp.Key & 0x1F) || 9 == (kvp.Key & 0x1F))
                        {
                            MessageItem contTblObj1 = listDNodeItem.ContDNode;
                            string value = string.Empty;
                            string sValue = string.Empty;
                            object objValue = new object();
                            DataRow dr = attchObjects.NewRow();
                            DataColumn dcTemp = new DataColumn();
                            MessageItem.listdata temp = new MessageItem.listdata();
                            dcTemp = new DataColumn();
                            dr = attchObjects.NewRow();
                            string columnName = string.Empty;
                            foreach (var ldtTemp in contTblObj1.DataItems)
                            {
                                try
                                {
                                    value = string.Empty;
                                    sValue = string.Empty;
                                    temp = (MessageItem.listdata)ldtTemp;
                                    columnName = temp.ItemType.ToString("x4") + "," + temp.RefType.ToString("x4");
                                    if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(columnName) == -1 && temp.RefType == 13)
                                    {
                                        p_contTblObj.attachmentObjectTable.Columns.Add(columnName, typeof(byte[]));
                                    }
                                    else if (attchObjects.Columns.IndexOf(columnName) == -1 && temp.RefType != 258)
                                    {
                                        attchObjects.Columns.Add(columnName, typeof(string));
                                    }
                                    else if (attchObjects.Columns.IndexOf(columnName) == -1 && temp.RefType == 258)
                                    {
                                        attchObjects.Columns.Add(columnName, typeof(byte[]));
                                    }
                                    if (attchObjects.Columns.IndexOf(columnName) != -1)
                                    {
                                        if (temp.RefType == 258)
                                        {
                                            int subOccurence;

                                            subOccurence = temp.RefValue;
                                            // SearchRecord is not run for RefType 258 references
                                            // here, unlike in the other two builders.
                                            MessageItem.ListDNodeItem tempListDNodeItem;
                                            if (listDNodeItem.ContDNode.ListDNodesItemsData != null && listDNodeItem.ContDNode.ListDNodesItemsData.TryGetValue(subOccurence, out tempListDNodeItem))
                                            {
                                                if (tempListDNodeItem.RawData != null)
                                                    dr[columnName] = tempListDNodeItem.RawData;
                                            }
                                            else
                                            {
                                                getItemValue(ref contTblObj1, ref temp, ref objValue);
                                                byte[] val = (byte[])objValue;
                                                dr[columnName] = val;
                                            }
                                        }
                                        else
                                        {
                                            getItemValue(ref contTblObj1, ref temp, ref objValue);
                                            if (temp.RefType == 13 && objValue is byte[])
                                                dr[columnName] = objValue;
                                            else
                                            {
                                                sValue = (string)objValue;
                                                dr[columnName] = sValue;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e1)
                                {
                                    // Per-property failures are ignored as in the other builders.
                                    Exception eX = e1;
                                }
                            }
                            attchObjects.Rows.Add(dr);
                        }
                    }
                }
                // Returns true once the table is built; exceptions are logged at Fatal level and
                // give false.
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Reads one attachment subnode into p_attachItemObj and registers it under childNode.Id in
        /// p_contTblObj.ListDNodesItemsData. The descriptor block supplies the properties used for
        /// filtering, and only attachments that pass the filter get their list block read through
        /// readListBlock_Buffered. Returns false only when one of those two reads fails; exceptions
        /// are logged and the method still returns true, possibly without the entry registered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readAttachmentObject(int iEncryptionType, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode, ref MessageItem p_attachItemObj)
        {
			// A null item is replaced, so the rest of the method never works on null.
			if (null == p_attachItemObj)
				p_attachItemObj = new MessageItem();
			try
			{
				BTreeIndexLeafNodeBase DescLeafNodeL, LIDNodeL;
				int offset = 0;
				
				// A DescID of 0 or one unknown to TryGetValue skips the property read, and
				// filtering then runs on whatever the item already holds.
				if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out DescLeafNodeL))
				{
					BTreeIndexLeafNode DescLeafNode = new BTreeIndexLeafNode(DescLeafNodeL, childNode.DescID);
					DescLeafNode.Id = childNode.DescID;
					p_attachItemObj.MessageID = childNode.Id;
					// readDescBlock_Buffered takes the encryption type by ref; the value it leaves
					// is stored on the item and also passed to the list block read below.
					if (!readDescBlock_Buffered(ref offset, ref iEncryptionType, ref DescLeafNode, ref p_attachItemObj))
						return false;
                    p_attachItemObj.EnryptionType = iEncryptionType;
				}
                string fileName = null;
                // A throwaway row built from the item's properties gives the filter named columns
                // to test.
                DataTable tempTable = new DataTable();
                DataRow tempRow = tempTable.NewRow();
                ReadDataRowFromMessageItem(ref p_attachItemObj, ref tempRow);
                bool isFilterResult = false;
                // With no filter every attachment is kept. Otherwise it is kept when neither
                // ExcludeAll nor ExcludeSpecific is set, or when one of the checks below sets
                // isFilterResult.
                if (p_attachItemObj.AttachmentFilter!=null)
                {
                    if (!p_attachItemObj.AttachmentFilter.ExcludeAll && !p_attachItemObj.AttachmentFilter.ExcludeSpecific)
                        isFilterResult = true;
                    if (!isFilterResult)
                    {
                        // Under ExcludeSpecific the extension comes from the first source present:
                        // the extension column, then the file name, then the long file name, the
                        // latter two through GetFileExtension.
                        if (p_attachItemObj.AttachmentFilter.ExcludeSpecific && null != tempRow)
                        {
                            string strExtension = "Attahment Extension";
                            string strAttFileName = "Attachment Filename";
                            string strAttFileNameLong = "Attachment Filename Long";
                            if (tempRow.Table.Columns.Contains(strExtension) && tempRow[strExtension] != DBNull.Value &&
                            tempRow.Table.Columns[strExtension] != null &&
                            !string.IsNullOrEmpty(tempRow[tempRow.Table.Columns[strExtension]].ToString()))
                            {
                                fileName = tempRow[tempRow.Table.Columns[strExtension]].ToString();
                            }
                            else if (tempRow.Table.Columns.Contains(strAttFileName) && tempRow[strAttFileName] != DBNull.Value &&
                                tempRow.Table.Columns[strAttFileName] != null &&
                                !string.IsNullOrEmpty(tempRow.Table.Columns[strAttFileName].ToString()))
                            {
                                fileName = GetFileExtension(tempRow[tempRow.Table.Columns[strAttFileName]].ToString());
                            }
                            else if (tempRow.Table.Columns.Contains(strAttFileNameLong) && tempRow[strAttFileNameLong] != DBNull.Value &&
                                tempRow.Table.Columns[strAttFileNameLong] != null &&
                                !string.IsNullOrEmpty(tempRow[tempRow.Table.Columns[strAttFileNameLong]].ToString()))
                            {
                                fileName = GetFileExtension(tempRow[tempRow.Table.Columns[strAttFileNameLong]].ToString());
                            }
                            // The attachment is kept when the extension is not found in
                            // ExtToExclude, or when no extension or file name property gives one.
                            // The match is a case-insensitive substring test, so "doc" also matches
                            // inside an entry such as "docx". With an empty
                            // ExtToExclude list, ExcludeSpecific admits nothing.
                            if (!string.IsNullOrEmpty(p_attachItemObj.AttachmentFilter.ExtToExclude) &&
                                (null == fileName || p_attachItemObj.AttachmentFilter.ExtToExclude.IndexOf(fileName, StringComparison.OrdinalIgnoreCase) == -1))
                                isFilterResult = true;
                        }
                        try
                        {
                            // A non-empty content ID keeps the attachment even under ExcludeAll;
                            // the cast sits in its own try, so a non-string value leaves the
                            // result unchanged.
                            string strContentID = "Attachment Content ID";
                            if (null != tempRow && tempRow.Table.Columns.Contains(strContentID) && tempRow[strContentID] != DBNull.Value &&
                                !string.IsNullOrEmpty((string)tempRow[strContentID]))
                                isFilterResult = true;
                        }
                        catch { }
                        // A ContactPhoto value of "1" also keeps the attachment, under ExcludeAll
                        // or ExcludeSpecific alike.
                        string strContactPhoto = "Attachment ContactPhoto";
                        if (null != tempRow && tempRow.Table.Columns.Contains(strContactPhoto) &&
                            tempRow[strContactPhoto] != DBNull.Value &&
                            !string.IsNullOrEmpty(tempRow[tempRow.Table.Columns[strContactPhoto]].ToString()))
                        {
                            if (tempRow[tempRow.Table.Columns[strContactPhoto]].ToString().Equals("1"))
                                isFilterResult = true;
                        }
                        // An attach method value of "5" also keeps it. Column names are matched
                        // exactly as spelled here, so they must equal the names
                        // ReadDataRowFromMessageItem produces.
                        string strAttachMethod = "Attachement Method";
                        if (null != tempRow && tempRow.Table.Columns.Contains(strAttachMethod) &&
                            tempRow[strAttachMethod] != DBNull.Value &&
                            !string.IsNullOrEmpty(tempRow[tempRow.Table.Columns[strAttachMethod]].ToString()))
                        {
                            if (tempRow[tempRow.Table.Columns[strAttachMethod]].ToString().Equals("5"))
                                isFilterResult = true;
                        }
                    }
                }
                else
                    isFilterResult = true;
                // The temporary filter data is dropped before the list block read.
                tempRow = null;
                tempTable = null;
                fileName = null;
      
          

                // Only kept attachments with a nonzero ListID known to TryGetValue get their
                // subnodes read; a failed read returns false before the entry is registered.
                if (isFilterResult && childNode.ListID > 0 && TryGetValue(childNode.ListID, out LIDNodeL))
                {
                    BTreeIndexLeafNode LIDNode = new BTreeIndexLeafNode(LIDNodeL, childNode.ListID);
                    p_attachItemObj.MessageID = childNode.Id;
                    if (!readListBlock_Buffered(ref iEncryptionType, ref LIDNode, ref p_attachItemObj))
                        return false;
                }
                
                // Each attachment reaching this point is registered, kept or filtered out, so an
                // excluded one still becomes a row built from its descriptor properties alone.
                // Dictionary.Add throws on a repeated childNode.Id, and the catch below logs it.
                MessageItem.ListDNodeItem tempListDNodeItem = new MessageItem.ListDNodeItem();
                tempListDNodeItem.ContDNode = p_attachItemObj;
                p_contTblObj.ListDNodesItemsData.Add(childNode.Id, tempListDNodeItem);
			}
			catch (Exception ex)
			{
				m_objLogFile.Fatal(ex.Message);
				m_objLogFile.Fatal(ex.StackTrace);
			}
            // Reached after success and after a logged exception alike.
            return true;
		}

        #endregion methods


    }
}
