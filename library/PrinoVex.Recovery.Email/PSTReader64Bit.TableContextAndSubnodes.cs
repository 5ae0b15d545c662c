/*
 * Parses a 64-bit store's on-disk structures into memory: block lists that spread a node's data
 * over several blocks, subnode leaf entries, and table contexts that become DataTable rows.
 * readLTPDirectData resolves a subnode's block, expands it through readXXBlockFromBuffer and
 * readXBlockFromBuffer into an ordered list of data blocks, decodes each block and joins them into
 * the MessageItem under the subnode id. readTableContext decodes one heap page, finds the table
 * header and row matrix through its page map, and turns each cell into text by its type. When the
 * rows live in a subnode, it hands off to readFolderTableContext. The three subnode leaf readers
 * fill MessageItem.SLNodes from a byte array, a reader or the file, and every id lookup goes
 * through TryGetValue, preceded by SearchRecord or FindRecord when m_iScanType is 1.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections.Generic;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region read blocks

        /// <summary>
        /// Parses a block-list buffer: an 8-byte header (a 16-bit value, a 16-bit entry count and a
        /// 32-bit total data size), then 8-byte block references. It appends a BTreeIndexLeafNode
        /// for each reference that TryGetValue resolves. Results accumulate: p_arrIndexNodes is
        /// appended to and p_iCalculatedSize is added to, and neither is reset, so
        /// readLTPDirectData can call it once per XBlock and keep one running list and total.
        /// Returns true only when the list grew by exactly the declared count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrIndexNodes, ref int p_arrQty, ref uint p_uiDataSize, ref int p_iCalculatedSize)
        {
            // Stays false when the buffer is null or shorter than 8 bytes, or when the list is
            // null; p_arrQty and p_uiDataSize then keep whatever the caller passed.
            bool flag = false;

            int beforeCount = 0;
            MemoryStream memoryStream = null;
            BinaryReader binaryReader = null;

            if (null != p_byteArrBuffer && 8 <= p_byteArrBuffer.Length && null != p_arrIndexNodes)
            {
                // used to check for errors
                beforeCount = p_arrIndexNodes.Count;
                long pageRef = 0;

                // for iterating through page refereances
                int counter = 0;
                // Reset before the header is read so a caller that reuses the variable sees only
                // this buffer's count.
                p_arrQty = 0;

                int iBType = 0;

                // read first 2 bytes of data stored in the xblock/xxblock
                memoryStream = new MemoryStream(p_byteArrBuffer);
                binaryReader = new BinaryReader(memoryStream);
                // Masking the 16-bit reads with 0xffff yields 0..65535, so a stored count of
                // 0xFFFF is 65535 rather than -1.
                iBType = binaryReader.ReadInt16() & 0xffff;
                p_arrQty = binaryReader.ReadInt16() & 0xffff;
                p_uiDataSize = binaryReader.ReadUInt32(); // total size of data stored on each page referenced.

                BTreeIndexLeafNodeBase leafNode = null;

                // iterate through pages refereeced; until qty of pages referenced has been visited or we hit the end of the record
                for (counter = 0; counter < p_arrQty && memoryStream.Position + 8 <= memoryStream.Length; counter++)
                {
                    // The loop stops at the declared count or when fewer than 8 bytes remain, so a
                    // count larger than the buffer can hold ends early and then fails the final
                    // count check. Example: a 64-byte buffer holds at most (64 - 8) / 8 = 7
                    // references.
                    try
                    {
                        pageRef = 0;
                        leafNode = null;
                        // read page reference
                        pageRef = binaryReader.ReadInt64();
                        // make sure the LSB*/ LSB* it's not used as flag 
                        pageRef &= 0x7ffffffffffffffe;
                        // In scan mode 1 the reference is first passed to SearchRecord with the
                        // block B-tree root, before the lookup below.
                        if (m_iScanType == 1)
                            SearchRecord(pageRef, m_BrefBlockBTreeRootNode);

                        // The low bit is already cleared, so an odd stored value looks up the even
                        // id below it; a zero or unresolved reference adds nothing and makes the
                        // final count check fail.
                        if (pageRef > 0 && TryGetValue(pageRef, out leafNode))
                        {
                            // The copy carries the reference as its id, and the found node's Size
                            // feeds the running total that readLTPDirectData uses to size its
                            // joined buffer.
                            BTreeIndexLeafNode newNode = new BTreeIndexLeafNode(leafNode, pageRef);
                            p_iCalculatedSize += leafNode.Size;
                            p_arrIndexNodes.Add(newNode);
                        }
                    }
                    catch (Exception ex1)
                    {
                        // An exception while reading one reference is logged and the loop goes on
                        // to the next; the missing entry then shows up in the count check.
                        m_objLogFile.Error("in loop");
                        m_objLogFile.Error(ex1.Message);
                        m_objLogFile.Error(ex1.StackTrace);
                    }

                }

                if (null != binaryReader)
                {
                    binaryReader.Close();
                    binaryReader = null;
                }

                if (null != memoryStream)
                {
                    memoryStream.Close();
                    memoryStream = null;
                }

                // Example: the list held 2 nodes and the header declares 3 references; if all
                // resolve the count becomes 5 = 2 + 3 and the result is true, but with one
                // unresolved it is 4 and false.
                if (beforeCount + p_arrQty != p_arrIndexNodes.Count)
                    flag = false;
                else
                    flag = true;
            }// end if of required parameters are not null
            return flag;
        }

        /// <summary>
        /// Reads a buffer with the same 8-byte header as readXBlockFromBuffer, but here the
        /// resolved references are collected into a new list that replaces whatever
        /// p_arrXBlockNodes held. Unlike the XBlock reader, it stops at the first reference that is
        /// zero or does not resolve, so the list keeps only the leading resolved run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrXBlockNodes, ref uint p_uiDataSize)
        {
            bool flag = false;
            MemoryStream memoryStream = null;
            BinaryReader binaryReader = null;

            if (null != p_byteArrBuffer && 8 <= p_byteArrBuffer.Length)
            {
                long pageRef = 0;
                int counter = 0;
                int iBType = 0;
                int arrAssociatedBlockCount = 0;

                // read first 2 bytes of data stored in the xblock/xxblock
                memoryStream = new MemoryStream(p_byteArrBuffer);
                binaryReader = new BinaryReader(memoryStream);
                iBType = binaryReader.ReadInt16() & 0xffff;
                arrAssociatedBlockCount = binaryReader.ReadInt16() & 0xffff;
                p_uiDataSize = binaryReader.ReadUInt32(); // total size of data stored on each page referenced.

                // Assigned before the loop, so the caller gets a list, possibly short, even when
                // the result is false.
                p_arrXBlockNodes = new ArrayList();
                BTreeIndexLeafNodeBase leafNode = null;

                for (counter = 0; counter < arrAssociatedBlockCount && memoryStream.Position + 8 <= memoryStream.Length; counter++)
                {
                    pageRef = 0;
                    leafNode = new BTreeIndexLeafNode();
                    pageRef = binaryReader.ReadInt64();
                    pageRef &= 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag

                    if (m_iScanType == 1)
                        SearchRecord(pageRef, m_BrefBlockBTreeRootNode);

                    // Breaking here instead of skipping keeps the list an ordered prefix of the
                    // declared references, and that order matters because readLTPDirectData joins
                    // the data in list order.
                    if (pageRef > 0 && TryGetValue(pageRef, out leafNode))
                    {

                        BTreeIndexLeafNode newNode = new BTreeIndexLeafNode(leafNode, pageRef);
                        p_arrXBlockNodes.Add(newNode);
                    }
                    else
                    {
                        break;
                    }
                }// end for loop

                // True only when every declared reference resolved: for a count of 4 with the
                // third missing, the list holds 2 and the result is false. A declared count of 0
                // gives an empty list and true.
                if (p_arrXBlockNodes != null && p_arrXBlockNodes.Count != arrAssociatedBlockCount)
                    flag = false;
                else
                    flag = true;

                if (null != binaryReader)
                {
                    binaryReader.Close();
                    binaryReader = null;
                }

                if (null != memoryStream)
                {
                    memoryStream.Close();
                    memoryStream = null;
                }
            }// end if of required parameters are not null
            return flag;
        }

        /// <summary>
        /// Loads one subnode's data into p_contTblObj.ListDNodesItemsData under childNode.Id. The
        /// kind value from getEncryptionType_Buffer picks the path: 4 sends the block to
        /// readXXBlockFromBuffer, 3 to readXBlockFromBuffer, and 7 decodes the block itself. The
        /// stages fall through, so kind 4 also passes the XBlock and data stages. Returns true only
        /// after the joined buffer has been stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readLTPDirectData(ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            bool flag = false;
            BTreeIndexLeafNodeBase node = null;
            ArrayList alIndexNodes = null;
            ArrayList alNodes = null;
            int arrQty = 0;
            int calculated = 0;
            uint uiDataSize = 0;
            uint actualDataSize = 0;
            int iEncryption = 0;
            byte[] bytBuffer = null;
            try
            {
                // Scan mode 1 runs FindRecord on the subnode's DescID and ListID before the
                // lookup.
                if (m_iScanType == 1)
                    FindRecord(childNode.DescID, childNode.ListID);

                if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out node))
                {
                    try
                    {
                        // The raw block is read first because getEncryptionType_Buffer inspects
                        // it, and its ref parameters let it replace the buffer and leafBT before
                        // the kind value is used.
                        getBuffer(node.Offset, node.Size, out bytBuffer);
                        BTreeIndexLeafNode leafBT = new BTreeIndexLeafNode(node, childNode.DescID);
                        if (!getEncryptionType_Buffer(ref bytBuffer, ref iEncryption, ref leafBT))
                            return false;

                        // Check data is segregated in Multiple Nodes
                        if (4 == iEncryption)
                        {
                            // When the buffer had at least 8 bytes, a failed read still leaves
                            // alNodes holding the list built inside readXXBlockFromBuffer, so the
                            // next stage runs on whatever prefix resolved; Size takes the header's
                            // total only on success.
                            if (!readXXBlockFromBuffer(bytBuffer, ref alNodes, ref actualDataSize))
                                flag = false;
                            else
                                p_contTblObj.Size = (int)actualDataSize;
                            bytBuffer = null;
                        }

                        if (3 == iEncryption || null != alNodes)
                        {
                            // For kind 3 the found node is itself the only XBlock, so it is
                            // wrapped in a one-element list and shares the loop below.
                            if (null == alNodes)
                            {
                                alNodes = new ArrayList();
                                alNodes.Add(node);
                            }

                            alIndexNodes = new ArrayList();
                            int sumQty = 0;
                            uint sumSize = 0;
                            // Each XBlock is read from its own offset and its references are
                            // appended to alIndexNodes in order, while calculated adds up the data
                            // blocks' sizes. The first XBlock that fails ends the loop, but the
                            // references it resolved before failing are already in the list.
                            foreach (BTreeIndexLeafNodeBase xNode in alNodes)
                            {
                                getBuffer(xNode.Offset, xNode.Size, out bytBuffer);
                                if (readXBlockFromBuffer(bytBuffer, ref alIndexNodes, ref arrQty, ref uiDataSize, ref calculated))
                                {
                                    sumQty += arrQty;
                                    sumSize += uiDataSize;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            bytBuffer = null;
                            if (null != alIndexNodes && alIndexNodes.Count != sumQty)
                                flag = false;
                        }

                        // Runs for kind 7 or whenever the XBlock stage produced a list. From here
                        // the kind value is replaced by the MessageItem's encoding. Example:
                        // EnryptionType 1 is used as is, while EnryptionType 5 becomes 1.
                        if (7 == iEncryption || null != alIndexNodes)
                        {
                            // If Encryption is not specified in Message driven Table, Encryption was set to 0
                            // Encryption is specified at MessageItem
                            if (
                                p_contTblObj.EnryptionType != 0
                                && p_contTblObj.EnryptionType != 1
                                && p_contTblObj.EnryptionType != 2
                                && p_contTblObj.EnryptionType != 8
                                && p_contTblObj.EnryptionType != 9
                                && p_contTblObj.EnryptionType != 10
                            )
                                iEncryption = 1;
                            else
                                iEncryption = p_contTblObj.EnryptionType;

                            // Kind 7 has no list, so the single found block becomes the list under
                            // the subnode's DescID.
                            if (null == alIndexNodes)
                            {
                                alIndexNodes = new ArrayList();
                                BTreeIndexLeafNode temp = new BTreeIndexLeafNode(node, childNode.DescID);
                                alIndexNodes.Add(temp);
                            }

                            // calculated is still 0 when no data block resolved in the XBlock
                            // stage or on the kind 7 path, so the buffer is then sized from the
                            // found node alone.
                            if (0 == calculated || 7 == iEncryption)
                                calculated = node.Size;
                            int iStart = 0;
                            byte[] newBuffer = null;
                            newBuffer = new byte[calculated];
                            byte[] buf = new byte[0];
                            // Blocks are decoded one by one and copied end to end. Example: data
                            // blocks of 8176, 8176 and 100 bytes give calculated = 16452 and
                            // copies at offsets 0, 8176 and 16352. A block that fails to decode
                            // stops the loop, and the rest of newBuffer stays zero.
                            foreach (BTreeIndexLeafNode n in alIndexNodes)
                            {
                                buf = new byte[n.Size];
                                if (!decryptNodePageSimple(iEncryption, n, ref buf))
                                {
                                    break;
                                }
                                Array.Copy(buf, 0, newBuffer, iStart, buf.Length);
                                iStart += buf.Length;
                                buf = null;
                            }
                            MessageItem.ListDNodeItem temp1 = new MessageItem.ListDNodeItem();
                            temp1.ContDNode = p_contTblObj;
                            temp1.RawData = newBuffer;
                            // Dictionary.Add throws when childNode.Id is already present; the
                            // catch below logs that and the result stays false.
                            p_contTblObj.ListDNodesItemsData.Add(childNode.Id, temp1);
                            flag = true;
                            newBuffer = null;
                        } // End if
                    }
                    catch (Exception ex3)
                    {
                        // The list counts are logged when present, showing how far the block
                        // expansion got before the exception.
                        if (alIndexNodes != null)
                            m_objLogFile.Fatal("Index Nodes Count =  " + alIndexNodes.Count.ToString());
                        if (alNodes != null)
                            m_objLogFile.Fatal("XBlock Nodes Count = " + alNodes.Count.ToString());
                        m_objLogFile.Fatal(ex3.Message);
                        m_objLogFile.Fatal(ex3.StackTrace);
                    }
                }
            }
            catch (Exception ex4)
            {
                m_objLogFile.Fatal(ex4.Message);
                m_objLogFile.Fatal(ex4.StackTrace);
            }
            finally
            {
                // The finally clears both lists whether the method returned early, threw or
                // finished, so the node references they held are dropped.
                bytBuffer = null;
                node = null;
                if (null != alIndexNodes)
                {
                    alIndexNodes.Clear();
                    alIndexNodes = null;
                }

                if (null != alNodes)
                {
                    alNodes.Clear();
                    alNodes = null;
                }
            }
            return flag;
        }

        #endregion read blocks

        /// <summary>
        /// Builds a MessageItem from a node's descriptor block and, when present, its subnode list
        /// block. read7CRows then parses the table and Read7CRowsFromMessageItem copies the rows
        /// into p_dataTable. Returns false when a required read fails or an exception is logged,
        /// and true otherwise. A DescID or ListID that is zero, unresolved or reaches past fileSize
        /// is skipped instead of failing the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readFolderTableContext(BTreeDescLeafNode p_TableNodeObj, ref DataTable p_dataTable)
        {
            BTreeIndexLeafNodeBase node = null;
            BTreeIndexLeafNodeBase node2 = null;
            MessageItem messageItemObj;
            int contextSize = 0;
            int LID_CTX = 0;
            long DescID;
            long ListID;
            string dataStr = string.Empty;
            // A null table is replaced so Read7CRowsFromMessageItem always receives an instance; a
            // table passed in is reused as it is.
            if (null == p_dataTable)
                p_dataTable = new DataTable();
            try
            {
                LID_CTX = 0;
                DescID = p_TableNodeObj.DescID;
                ListID = p_TableNodeObj.ListID;
                messageItemObj = new MessageItem();
                if (1 == m_iScanType)
                    FindRecord(DescID, ListID);
                // Example: a node at offset 0x10000 with size 512 is read only when 0x10000 + 512
                // is at most fileSize.
                if (DescID > 0 && TryGetValue(DescID, out node) && node.Offset + (long)node.Size <= fileSize)
                {
                    BTreeIndexLeafNode leafNode = new BTreeIndexLeafNode(node, DescID);
                    if (!readDescBlock(ref LID_CTX, ref contextSize, ref leafNode, ref messageItemObj))
                        return false;
                    // The block's encoding decodes the table's subnodes too (the row matrix).
                    messageItemObj.EnryptionType = contextSize;
                }

                if (ListID > 0 && TryGetValue(ListID, out node2) && node2.Offset + (long)node2.Size <= fileSize)
                {
                    BTreeIndexLeafNode leafNode = new BTreeIndexLeafNode(node2, ListID);
                    // A fresh dictionary is attached before readListBlock runs, so entries keyed
                    // by subnode id go into a map owned by this item.
                    messageItemObj.ListDNodesItemsData = new System.Collections.Generic.Dictionary<long, MessageItem.ListDNodeItem>();
                    if (!readListBlock(ref contextSize, ref leafNode, ref messageItemObj))
                        return false;
                }

                // read7CRows must succeed before rows are copied; ByteArrPages is then set to null
                // so the item stops holding the page bytes.
                if (!read7CRows(ref messageItemObj))
                    return false;
                Read7CRowsFromMessageItem(ref messageItemObj, ref p_dataTable);
                messageItemObj.ByteArrPages = null;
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
        /// Decodes the node for childNode.DescID with p_iEncryption and reads it as one heap page
        /// holding a table: a page-map offset and the 0x7CEC signature at the start, a header item
        /// with column descriptors, and a row matrix of fixed-width rows. Each kept column becomes
        /// a DataTable column named by its property id in lowercase hex, and each cell is rendered
        /// as text by type. Only a few early structural failures return false; a wrong signature,
        /// an unresolved DescID or a logged exception still returns true, usually with an empty
        /// table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readTableContext(int p_iEncryption, SubnodeLeafEntry childNode, out DataTable p_dataTable)
        {
            int i = 0;
            int rowQty = 0;
            string dataStr = string.Empty;
            byte[] bytBuffer = null;
            Stream fsContextStream = null;
            BinaryReader contextReader = null;
            // Assigned at once so the out parameter holds a valid empty table on every return
            // path.
            p_dataTable = new DataTable();
            try
            {
                BTreeIndexLeafNodeBase node = null;
                if (m_iScanType == 1)
                    FindRecord(childNode.DescID, childNode.ListID);

                if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out node))
                {
                    bytBuffer = null;
                    fsContextStream = null;
                    contextReader = null;
                    BTreeIndexLeafNode leafNode = new BTreeIndexLeafNode(node, childNode.DescID);
                    // decryptNodePageSimple fills bytBuffer through its ref parameter; false ends
                    // the method with the empty table.
                    if (!decryptNodePageSimple(p_iEncryption, leafNode, ref bytBuffer))
                        return false;

                    fsContextStream = new MemoryStream(bytBuffer);
                    contextReader = new BinaryReader(fsContextStream);

                    if (bytBuffer.Length < 8)
                        return false;
                    fsContextStream.Seek(0, SeekOrigin.Begin);
                    // The first 16-bit value is the page-map offset, the position the code later
                    // seeks to for the item offsets.
                    i = contextReader.ReadUInt16() & 0xffff;
                    // An offset above 8192 or past the buffer triggers one retry: GetNode is asked
                    // for the same DescID and, if it returns true, that node is decoded and the
                    // offset read again. The reread value is not range-checked here, but the test
                    // before the seek below still guards it.
                    if (i < 0 || i > 8192 || i > bytBuffer.Length)
                    {
                        //error
                        node = null;
                        if (GetNode(ref node, childNode.DescID))
                        {
                            bytBuffer = null;
                            fsContextStream = null;
                            contextReader = null;
                            leafNode = new BTreeIndexLeafNode(node, childNode.DescID);
                            if (!decryptNodePageSimple(p_iEncryption, leafNode, ref bytBuffer))
                                return false;

                            fsContextStream = new MemoryStream(bytBuffer);
                            contextReader = new BinaryReader(fsContextStream);

                            if (bytBuffer.Length < 8)
                                return false;
                            fsContextStream.Seek(0, SeekOrigin.Begin);
                            i = contextReader.ReadUInt16() & 0xffff;
                        }
                    }

                    // The next 2 bytes are the signature, and the following 4 a heap reference to
                    // the table header that readRefValue resolves below.
                    int wSignature = contextReader.ReadUInt16() & 0xffff;
                    int lngLocalDescID = contextReader.ReadInt32();
                    int rows = 0;
                    //offset - wBlockSig 16bits; Signature of 0x7CEC
                    if (i > 0 && i < 8192 && wSignature == 0x7CEC) // read check)
                    {
                        // The map starts with a 16-bit count followed by count + 2 16-bit values,
                        // and entries k and k + 1 of lstOffsets bound heap item k. Example: i =
                        // 3840 and rows = 10 pass the check below, since 3840 + (10 + 2) * 2 =
                        // 3864 is within 8192.
                        fsContextStream.Seek(i, SeekOrigin.Begin);
                        rows = contextReader.ReadInt16();
                        if (i + ((rows + 2) * 2) > 8192)
                            return false;
                        int realRowEndPoint = 0;
                        ArrayList lstOffsets = new ArrayList();
                        for (rowQty = 0; rowQty < rows + 2; rowQty++)
                        {
                            realRowEndPoint = contextReader.ReadInt16();
                            lstOffsets.Add(realRowEndPoint);
                        }
                        int rowsLength = 0;
                        int startOf = 0;
                        //Reference for Columns Pos 0x00
                        readRefValue(lngLocalDescID, ref rowsLength, ref startOf);
                        int colDefStart = 0;
                        int colDefEnd = 0;
                        int size = 0;
                        // readRefValue turns the header reference into rowsLength and startOf.
                        // Only a zero length with an index inside the map picks a header item;
                        // otherwise colDefStart stays 0 and the header is read from the start of
                        // the page.
                        if (rowsLength == 0 && startOf >= 0 && startOf < lstOffsets.Count)
                        {
                            colDefStart = (int)lstOffsets[startOf];
                            colDefEnd = (int)lstOffsets[startOf + 1];
                        }

                        // The header is read as 2 bytes, four 16-bit rgib values and three 32-bit
                        // values, followed directly by ColsCount column descriptors of 8 bytes
                        // each.
                        MessageItem._7CHeader_Or_TCINFO row = new MessageItem._7CHeader_Or_TCINFO();

                        fsContextStream.Seek(colDefStart, SeekOrigin.Begin);
                        row.Signature = contextReader.ReadByte();
                        row.ColsCount = contextReader.ReadByte();
                        row.rgib = new short[4];
                        row.rgib[0] = contextReader.ReadInt16();
                        row.rgib[1] = contextReader.ReadInt16();
                        row.rgib[2] = contextReader.ReadInt16();
                        row.rgib[3] = contextReader.ReadInt16();
                        row.b5Offset_Or_HidRowIndex = contextReader.ReadInt32();
                        row.Index2Offset_Or_HnidRows = contextReader.ReadInt32();
                        row.unknown_Or_HidIndex = contextReader.ReadInt32();

                        ArrayList colDefs = new ArrayList();
                        // i is reused as the column counter here, after the page-map offset is no
                        // longer needed.
                        for (i = 0; i < row.ColsCount; i++)
                        {
                            MessageItem._7CCol_Or_TCOLDESC col = new MessageItem._7CCol_Or_TCOLDESC();
                            col.RefType = contextReader.ReadInt16();
                            col.ItemType = contextReader.ReadInt16();
                            col.DataOffset = contextReader.ReadInt16();
                            col.Size = contextReader.ReadByte();
                            col.CEB = contextReader.ReadByte();
                            // Only columns whose data offset is at most rgib[2] are kept; the
                            // others are read past and dropped. Example: with rgib[2] = 24, a
                            // column at offset 24 is kept and one at 28 is not.
                            if (col.DataOffset <= row.rgib[2])
                                colDefs.Add(col);
                        }

                        int rgibLength = 0;
                        int rgibStart = 0;
                        // Index2Offset_Or_HnidRows refers to the row matrix: a heap item of this
                        // page, or a subnode (an id of type 0x1F, as for recipient tables),
                        // whose rows the folder-table reader follows through the subnode block.
                        if (0x1F == (row.Index2Offset_Or_HnidRows & 0x1F))
                        {
                            // A descriptor node carrying the subnode's own DescID and ListID is
                            // built, and the folder-table path's result is returned instead of
                            // running the heap-item path below.
                            BTreeDescLeafNode objRowsNode = new BTreeDescLeafNode();
                            objRowsNode.DescID = childNode.DescID;
                            objRowsNode.ListID = childNode.ListID;
                            return readFolderTableContext(objRowsNode, ref p_dataTable);
                        }
                        // Otherwise the row matrix is an item on this page; an index outside the
                        // map leaves size 0, so with a nonzero row width the table gets columns
                        // but no rows.
                        readRefValue(row.Index2Offset_Or_HnidRows, ref rgibLength, ref rgibStart);
                        colDefStart = 0;
                        colDefEnd = 0;
                        size = 0;
                        if (rgibStart >= 0 && rgibStart < lstOffsets.Count)
                        {
                            colDefStart = (int)lstOffsets[rgibStart];
                            colDefEnd = (int)lstOffsets[rgibStart + 1];
                            size = colDefEnd - colDefStart;
                        }

                        byte[] bytBytes = null;
                        fsContextStream.Seek(colDefStart, SeekOrigin.Begin);
                        bytBytes = contextReader.ReadBytes(size);
                        // A short read fails the method only when a nonzero size was expected.
                        if (bytBytes.Length != size && size > 0)
                            return false;

                        Stream objStream = null;
                        BinaryReader objBinaryReader = null;
                        objStream = new MemoryStream(bytBytes);
                        objBinaryReader = new BinaryReader(objStream);
                        // The row count is the item size divided by the row width rgib[3], and any
                        // remainder is ignored. Example: 130 bytes of 40-byte rows give 3 rows,
                        // with 10 bytes unused. A zero width throws, and the outer catch logs it
                        // before the method returns true.
                        int Rows = size / row.rgib[3];
                        int tcell = 0;
                        ArrayList arrRows = new ArrayList();
                        for (int r = 0; r < Rows; r++)
                        {
                            ArrayList arrRow = new ArrayList();
                            foreach (object objCol in colDefs)
                            {
                                MessageItem._7CCol_Or_TCOLDESC col = (MessageItem._7CCol_Or_TCOLDESC)objCol;
                                // Each cell sits at the column's data offset plus the row index
                                // times the row width. Example: offset 8 in row 2 of 40-byte rows
                                // is byte 88 of the matrix.
                                objStream.Seek((int)(col.DataOffset + (r * row.rgib[3])), SeekOrigin.Begin);

                                MessageItem._7CDataElement objElement = new MessageItem._7CDataElement();
                                objElement.RefType = col.RefType;
                                objElement.ItemType = col.ItemType;
                                objElement.Data = new byte[0];


                                // Columns of size 0 add no element to the row, so their DataTable
                                // cells stay empty.
                                if (col.Size > 0)
                                {
                                    // For these variable-length types the cell holds a 32-bit heap
                                    // reference. When readRefValue yields length 0 and an index
                                    // from 1 up to the map size, Data is replaced by that heap
                                    // item's bytes; otherwise the raw cell bytes are kept.
                                    if (
                                        objElement.RefType == 0xd ||
                                        objElement.RefType == 0x1e ||
                                        objElement.RefType == 0x1f ||
                                        objElement.RefType == 0x48 ||
                                        objElement.RefType == 0x102 ||
                                        objElement.RefType == 0x1003 ||
                                        objElement.RefType == 0x1006 ||
                                        objElement.RefType == 0x101e ||
                                        objElement.RefType == 0x1102)
                                    {
                                        int refLength = 0;
                                        int refOffset = 0;
                                        objElement.Data = objBinaryReader.ReadBytes((int)col.Size);
                                        tcell = BitConverter.ToInt32(objElement.Data, 0);
                                        readRefValue(tcell, ref refLength, ref refOffset);
                                        if (refLength == 0 && (refOffset > 0 && refOffset < lstOffsets.Count))
                                        {
                                            colDefStart = (int)lstOffsets[refOffset];
                                            colDefEnd = (int)lstOffsets[refOffset + 1];
                                            size = colDefEnd - colDefStart;
                                            // This seek moves the page stream, not objStream, and
                                            // each cell seeks objStream itself anyway;
                                            // colDefStart, colDefEnd and size are reused here as
                                            // scratch values.
                                            fsContextStream.Seek(colDefStart, SeekOrigin.Begin);
                                            objElement.Data = contextReader.ReadBytes(size);
                                        }
                                    }
                                    else if (
                                        objElement.RefType == 2 ||
                                        objElement.RefType == 3 ||
                                        objElement.RefType == 4 ||
                                        objElement.RefType == 5 ||
                                        objElement.RefType == 6 ||
                                        objElement.RefType == 7 ||
                                        objElement.RefType == 0xa ||
                                        objElement.RefType == 0xb ||
                                        objElement.RefType == 20 ||
                                        objElement.RefType == 0x40)
                                    {
                                        // Fixed-size types are copied as stored, and only a cell
                                        // wider than 8 bytes is treated as a heap reference and
                                        // replaced the same way.
                                        objElement.Data = objBinaryReader.ReadBytes((int)col.Size);
                                        if (col.Size > 8)
                                        {
                                            int refLength = 0;
                                            int refOffset = 0;
                                            tcell = BitConverter.ToInt32(objElement.Data, 0);
                                            readRefValue(tcell, ref refLength, ref refOffset);
                                            if (refLength == 0 && (refOffset > 0 && refOffset < lstOffsets.Count))
                                            {
                                                colDefStart = (int)lstOffsets[refOffset];
                                                colDefEnd = (int)lstOffsets[refOffset + 1];
                                                size = colDefEnd - colDefStart;
                                                fsContextStream.Seek(colDefStart, SeekOrigin.Begin);
                                                objElement.Data = contextReader.ReadBytes(size);
                                            }

                                        }
                                    }
                                    arrRow.Add(objElement);
                                }

                            }
                            arrRows.Add(arrRow);
                        }

                        try
                        {
                            p_dataTable = new DataTable();
                            // Columns are added in the order of the kept descriptors. Two
                            // descriptors with the same property id make Columns.Add throw
                            // DuplicateNameException, which the catch below logs, leaving the
                            // columns added so far and no rows.
                            foreach (object objCol in colDefs)
                            {
                                MessageItem._7CCol_Or_TCOLDESC oCol = (MessageItem._7CCol_Or_TCOLDESC)objCol;
                                // Example: ItemType 0x3001 gives the column name "3001"; the cell
                                // loop builds the name the same way, so element order within a row
                                // does not matter.
                                p_dataTable.Columns.Add(oCol.ItemType.ToString("x"));
                            }
                            foreach (object oRow in arrRows)
                            {
                                ArrayList arrRow = (ArrayList)oRow;
                                DataRow dRow = p_dataTable.NewRow();
                                foreach (object objElement in arrRow)
                                {
                                    MessageItem._7CDataElement element = (MessageItem._7CDataElement)objElement;
                                    // Each cell is converted by its storage type; an exception in
                                    // one cell is logged, and the rest of the row is still filled
                                    // and added.
                                    try
                                    {
                                        dataStr = string.Empty;
                                        int refLength = 0;
                                        int refOffset = 0;
                                        string columnName = element.ItemType.ToString("x");
                                        // Type 2 reads 16 bits and types 3 and 0xa read 32 bits,
                                        // each written as decimal text.
                                        if (element.RefType == 2)
                                        {
                                            tcell = BitConverter.ToInt16(element.Data, 0);
                                            dRow[columnName] = tcell.ToString();
                                        }
                                        else if (element.RefType == 3)
                                        {
                                            tcell = BitConverter.ToInt32(element.Data, 0);
                                            dRow[columnName] = tcell.ToString();
                                        }
                                        else if (element.RefType == 4)
                                        {
                                            dRow[columnName] = BitConverter.ToSingle(element.Data, 0).ToString();
                                        }
                                        else if (element.RefType == 5)
                                        {
                                            dRow[columnName] = BitConverter.ToDouble(element.Data, 0).ToString();
                                        }
                                        else if (element.RefType == 6)
                                        {
                                            dRow[columnName] = BitConverter.ToInt64(element.Data, 0).ToString();
                                        }
                                        else if (element.RefType == 7)
                                        {
                                            // Types 7 and 0x40 are read as Windows FILETIME
                                            // values, counts of 100-nanosecond intervals since
                                            // 1601, which FromFileTime converts to local time
                                            // before formatting.
                                            DateTime objTime = DateTime.FromFileTime(BitConverter.ToInt64(element.Data, 0));
                                            dRow[columnName] = objTime.ToString();
                                        }
                                        else if (element.RefType == 0xa)
                                        {
                                            tcell = BitConverter.ToInt32(element.Data, 0);
                                            dRow[columnName] = tcell.ToString();
                                        }
                                        else if (element.RefType == 0xb)
                                        {
                                            // BitConverter.ToBoolean is true for any nonzero first
                                            // byte, so the cell becomes "1" or "0".
                                            if (BitConverter.ToBoolean(element.Data, 0))
                                                dRow[columnName] = "1";
                                            else
                                                dRow[columnName] = "0";
                                        }
                                        else if (element.RefType == 20)
                                        {
                                            dRow[columnName] = BitConverter.ToUInt64(element.Data, 0).ToString();
                                        }
                                        else if (element.RefType == 0x40)
                                        {
                                            DateTime objTime = DateTime.FromFileTime(BitConverter.ToInt64(element.Data, 0));
                                            dRow[columnName] = objTime.ToString();
                                        }
                                        else if (element.RefType == 30)
                                        {
                                            // Type 30 bytes are taken as ISO-8859-1, converted to
                                            // UTF-8 bytes and decoded, then trailing NUL
                                            // characters are trimmed. Types 0xd, 0x1003, 0x1006,
                                            // 0x101e and 0x1102 have no branch and leave the cell
                                            // empty.
                                            dataStr = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, element.Data));
                                            dRow[columnName] = dataStr.TrimEnd(new char[1] { '\0' });
                                        }
                                        else if (element.RefType == 31)
                                        {
                                            // Type 31 is decoded as UTF-16 little-endian, with
                                            // trailing NULs trimmed the same way.
                                            dataStr = System.Text.Encoding.Unicode.GetString(element.Data);
                                            dRow[columnName] = dataStr.TrimEnd(new char[1] { '\0' });
                                        }
                                        else if (element.RefType == 0x48)
                                        {
                                            // A GUID needs exactly 16 bytes; any other length
                                            // skips the cell through continue, leaving it empty.
                                            if (element.Data.Length != 128 / 8)
                                                continue;
                                            Guid dataGUID = new Guid(element.Data);
                                            dRow[columnName] = dataGUID.ToString();
                                        }
                                        else if (element.RefType == 0x102)
                                        {
                                            StringBuilder objSB;
                                            // Binary data is rendered by hexBytesToString, and the
                                            // StringBuilder it returns is what goes into the cell.
                                            hexBytesToString(element.Data, 0, element.Data.Length, out objSB);
                                            dRow[columnName] = objSB;
                                        }
                                    }
                                    catch (Exception objEx)
                                    {
                                        m_objLogFile.Error(objEx.StackTrace);
                                    }
                                }
                                p_dataTable.Rows.Add(dRow);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.Fatal(ex.Message);
                            m_objLogFile.Fatal(ex.StackTrace);
                        }
                    }// end if of read check
                }// end interal read nodes
            }
            catch (Exception ex1)
            {
                m_objLogFile.Error(ex1.Message);
                m_objLogFile.Error(ex1.StackTrace);
            }
            // Reached after success as well as after a logged exception or a failed signature
            // check, so true alone does not mean rows were read.
            return true;
        } // End Function

        #region Read From Buffer
        /// <summary>
        /// Parses a subnode leaf block from a byte array: an 8-byte header whose second 16-bit
        /// value is the entry count, then 24-byte entries of a 32-bit id, a 32-bit value, a 64-bit
        /// DescID and a 64-bit ListID. Entries are appended to p_contTblObj.SLNodes, which is
        /// created when null. An entry is kept only when its DescID resolves and its ListID is zero
        /// or resolves.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock_Buffer(ref byte[] p_bytArrBuffer, ref MessageItem p_contTblObj)
        {
            if (null == p_bytArrBuffer || 0 == p_bytArrBuffer.Length)
                return;

            MemoryStream memoryStream = null;
            BinaryReader binaryReader = null;

            try
            {
                memoryStream = new MemoryStream(p_bytArrBuffer);
                binaryReader = new BinaryReader(memoryStream);
                int iType = binaryReader.ReadInt16() & 0xffff;
                int iEntryQty = binaryReader.ReadInt16() & 0xffff;
                int iPadding = binaryReader.ReadInt32();
                int lngDataID;

                BTreeIndexLeafNodeBase nodeDescID = null;
                BTreeIndexLeafNodeBase nodeLID = null;

                if (p_contTblObj.SLNodes == null)
                    p_contTblObj.SLNodes = new ArrayList();
                bool DescIdFlag = false;
                bool LidFlag = false;

                try
                {
                    // The loop ends at the declared count or when fewer than 24 bytes remain.
                    // Example: a 56-byte buffer yields (56 - 8) / 24 = 2 entries even if the count
                    // says 5.
                    for (int i = 0; i < iEntryQty && memoryStream.Position + 24 <= memoryStream.Length; i++)
                    {
                        SubnodeLeafEntry SLEntry = new SubnodeLeafEntry();
                        // Masking with 0xffffffff widens the int to long, so an id with the top
                        // bit set reads as a positive value instead of a negative one.
                        SLEntry.Id = binaryReader.ReadInt32() & 0xffffffff;	//4 bytes; LID ; unique id - identifies heap item
                        lngDataID = binaryReader.ReadInt32();                   //4 bytes; local NID subnode pointer.
                        SLEntry.DescID = binaryReader.ReadInt64();              //8 bytes; node page offset - is a descriptor for a child item
                        SLEntry.ListID = binaryReader.ReadInt64();              //8 bytes; offset to actual data (not offset to nodes page)

                        SLEntry.DescID = SLEntry.DescID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag
                        SLEntry.ListID = SLEntry.ListID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag
                        if (m_iScanType == 1)
                            FindRecord(SLEntry.DescID, SLEntry.ListID);
                        // A zero DescID rejects the entry, while a zero ListID is accepted without
                        // a lookup; both conditions must hold for the entry to be kept.
                        DescIdFlag = SLEntry.DescID > 0 ? TryGetValue(SLEntry.DescID, out nodeDescID) : false;
                        LidFlag = SLEntry.ListID == 0 ? true : TryGetValue(SLEntry.ListID, out nodeLID);
                        if (DescIdFlag && LidFlag)
                            p_contTblObj.SLNodes.Add(SLEntry); // desc node page pointer
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.Fatal(ex.Message);
                    m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            catch (Exception ex1)
            {

            }
            finally
            {
                if (null != binaryReader)
                {
                    binaryReader.Close();
                    binaryReader = null;
                }
                if (null != memoryStream)
                {
                    memoryStream.Close();
                    memoryStream = null;
                }
                // Because the parameter is passed by ref, this clears the caller's variable as
                // well, so the same buffer cannot be passed again after the call.
                p_bytArrBuffer = null;
            }
        }

        /// <summary>
        /// Parses the same layout as the byte-array overload, but reads from the caller's reader at
        /// its current position, so the reader must already be at the start of the leaf block. The
        /// finally always rewinds the underlying stream to position 0, so a caller reading further
        /// must seek again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock_Buffer(ref BinaryReader p_BinaryReader, ref MessageItem p_contTblObj)
        {
            if (null == p_BinaryReader)
                return;
            try
            {
                int iType = p_BinaryReader.ReadInt16() & 0xffff;
                int iEntryQty = p_BinaryReader.ReadInt16() & 0xffff;
                int iPadding = p_BinaryReader.ReadInt32();
                int lngDataID;

                BTreeIndexLeafNodeBase nodeDescID = null;
                BTreeIndexLeafNodeBase nodeLID = null;

                if (p_contTblObj.SLNodes == null)
                    p_contTblObj.SLNodes = new ArrayList();

                bool DescIdFlag = false;
                bool LidFlag = false;

                try
                {
                    for (int i = 0; i < iEntryQty && p_BinaryReader.BaseStream.Position + 24 <= p_BinaryReader.BaseStream.Length; i++)
                    {
                        // Entries are read back to back without seeking, 24 bytes each, and kept
                        // by the same DescID and ListID rules as the byte-array overload.
                        SubnodeLeafEntry SLEntry = new SubnodeLeafEntry();
                        SLEntry.Id = p_BinaryReader.ReadInt32() & 0xffffffff;	//4 bytes; LID ; unique id - identifies heap item
                        lngDataID = p_BinaryReader.ReadInt32();                   //4 bytes; local NID subnode pointer.
                        SLEntry.DescID = p_BinaryReader.ReadInt64();              //8 bytes; node page offset - is a descriptor for a child item
                        SLEntry.ListID = p_BinaryReader.ReadInt64();              //8 bytes; offset to actual data (not offset to nodes page)

                        SLEntry.DescID = SLEntry.DescID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag
                        SLEntry.ListID = SLEntry.ListID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag
                        if (m_iScanType == 1)
                            FindRecord(SLEntry.DescID, SLEntry.ListID);
                        DescIdFlag = SLEntry.DescID > 0 ? TryGetValue(SLEntry.DescID, out nodeDescID) : false;
                        LidFlag = SLEntry.ListID == 0 ? true : TryGetValue(SLEntry.ListID, out nodeLID);
                        if (DescIdFlag && LidFlag)
                            p_contTblObj.SLNodes.Add(SLEntry); // desc node page pointer
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.Fatal(ex.Message);
                    m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            catch (Exception ex1)
            {

            }
            finally
            {
                p_BinaryReader.BaseStream.Position = 0;
            }
        }
        #endregion Read From Buffer

        /// <summary>
        /// Reads the subnode leaf block at p_LIDNode either straight from the open file, when
        /// m_fileStream is set, or from a copy fetched by getBuffer. Accepted entries are appended
        /// to p_contTblObj.SLNodes. In both modes each entry records its absolute file position in
        /// FileOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            int iType = 0;
            int iEntryQty = 0;
            int iPadding = 0;
            byte[] bytBuffer = null;
            MemoryStream mStream = null;
            BinaryReader mReader = null;

            //file is stream
            if (null != m_fileStream)
            {
                // File mode seeks m_fileStream to the block and takes the header through
                // m_BinaryReader; the entries are reached later by absolute offsets.
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                iType = m_BinaryReader.ReadInt16() & 0xffff;
                iEntryQty = m_BinaryReader.ReadInt16() & 0xffff;
                iPadding = m_BinaryReader.ReadInt32();
            }
            //file is buffer
            else
            {
                // Buffer mode works on a copy that starts at the block, so positions within it are
                // relative to p_LIDNode.Offset.
                getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out bytBuffer);
                mStream = new MemoryStream(bytBuffer);
                mReader = new BinaryReader(mStream);
                iType = mReader.ReadInt16() & 0xffff;
                iEntryQty = mReader.ReadInt16() & 0xffff;
                iPadding = mReader.ReadInt32();
            }

            int lngDataID;

            BTreeIndexLeafNodeBase nodeDescID = null;
            BTreeIndexLeafNodeBase nodeLID = null;

            if (p_contTblObj.SLNodes == null)
                p_contTblObj.SLNodes = new ArrayList();
            // alNodes is the same list object as SLNodes, so adding to it updates the MessageItem.
            ArrayList alNodes = p_contTblObj.SLNodes;
            bool descFlag = false;
            bool lidFlag = false;

            try
            {
                // Entries start after the 8-byte header. Example: a block at 0x4000 has entries at
                // 0x4008, 0x4020 and 0x4038 in file mode, or at 8, 32 and 56 in the buffer.
                long offset = p_LIDNode.Offset + 8;

                if (null == m_fileStream)
                    offset = 8;

                // The loop runs for the header's count while offset + 24 stays below fileSize, and
                // the same test is applied to the relative offset in buffer mode.
                for (int i = 0; i < iEntryQty && offset + 24 < fileSize; i++)
                {
                    SubnodeLeafEntry SLEntry;
                    SLEntry = new SubnodeLeafEntry(); // 24 bytes in total (0x18)
                    if (null == m_fileStream)
                    {
                        mStream.Seek(offset, SeekOrigin.Begin);
                        // Adding the block offset to the relative position gives the same absolute
                        // FileOffset that file mode records.
                        SLEntry.FileOffset = p_LIDNode.Offset + mStream.Position;
                        SLEntry.Id = mReader.ReadInt32() & 0xffffffff;	//4 bytes; LID ; unique id - identifies heap item
                        lngDataID = mReader.ReadInt32();                   //4 bytes; local NID subnode pointer.
                        SLEntry.DescID = mReader.ReadInt64();              //8 bytes; node page offset - is a descriptor for a child item
                        SLEntry.ListID = mReader.ReadInt64();              //8 bytes; offset to actual data (not offset to nodes page)
                    }
                    else
                    {
                        m_fileStream.Seek(offset, SeekOrigin.Begin);
                        SLEntry.FileOffset = m_fileStream.Position;
                        SLEntry.Id = m_BinaryReader.ReadInt32() & 0xffffffff;	//4 bytes; LID ; unique id - identifies heap item
                        lngDataID = m_BinaryReader.ReadInt32();                   //4 bytes; local NID subnode pointer.
                        SLEntry.DescID = m_BinaryReader.ReadInt64();              //8 bytes; node page offset - is a descriptor for a child item
                        SLEntry.ListID = m_BinaryReader.ReadInt64();              //8 bytes; offset to actual data (not offset to nodes page)
                    }
                    SLEntry.DescID = SLEntry.DescID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag
                    SLEntry.ListID = SLEntry.ListID & 0x7ffffffffffffffe; // make sure the LSB*/ LSB* it's not used as flag

                    // offset advances by the 24-byte entry size on its own, since each iteration
                    // seeks before it reads.
                    offset = offset + 24;

                    if (m_iScanType == 1)
                        FindRecord(SLEntry.DescID, SLEntry.ListID);
                    descFlag = SLEntry.DescID > 0 ? TryGetValue(SLEntry.DescID, out nodeDescID) : false;
                    lidFlag = SLEntry.ListID == 0 ? true : TryGetValue(SLEntry.ListID, out nodeLID);

                    if (descFlag && lidFlag)
                    {
                        alNodes.Add(SLEntry); // desc node page pointer
                    }
                }// end loop
            }
            catch (Exception ex)
            {
                // A failed read is logged and ends the loop; entries already added to SLNodes stay
                // there.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
    }// End of Class
}// End of NameSpace
