/*
 * Reads the data of an item spread over several blocks and turns it into decrypted pages, a
 * property list, table rows and single property values. readXBlock and readXXBlock walk one or two
 * levels of block-id arrays in the file. readXBlock_Buffer does the one-level case from an
 * in-memory buffer. Each of them decrypts the data blocks into ByteArrPages, builds PDataPages
 * with readPageMetaData and ends with readMappingRecord. read7CRows splits table data into cells,
 * and getItemValue converts one property entry. All share the MessageItem passed by reference and
 * report failure as false after logging.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        /// <summary>
        /// Reads a two-level block tree. The block at p_IndexNodeObj lists ids of intermediate
        /// blocks. Each intermediate block whose encryption type reads as 3 lists ids of data
        /// blocks, and those are collected in DescIDNodes. The data blocks are then decrypted into
        /// pages and parsed. A count mismatch, a disallowed encryption type or an exception gives
        /// false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase indexBaseInterNodeObj = null;
            ArrayList arrBInterNodeList = null;
            ArrayList arrInterNodeList = null;
            int xxblkSignature = 0;
            int xxblkCount = 0;
            int xxblkCountTotal = 0;
            uint cbTotalData = 0;
            uint cbTotalDataCumulative = 0;
            long bid = 0;
            int iLoop = 0;
            int iEncType = 0;
            try
            {
                // Block header layout: a 2-byte signature, a 2-byte id count and a 4-byte total
                // data size, with the id array starting 8 bytes in.
                m_fileStream.Seek(p_IndexNodeObj.Offset, System.IO.SeekOrigin.Begin);
                xxblkSignature = m_BinaryReader.ReadInt16() & 0xffff;
                xxblkCount = m_BinaryReader.ReadInt16() & 0xffff;
                cbTotalData = m_BinaryReader.ReadUInt32();
                p_contItemObj.Size = (int)cbTotalData;
                arrInterNodeList = new ArrayList();
                // The header reads leave the stream at offset + 8 already; the seek makes the
                // start of the id array explicit.
                m_fileStream.Seek(p_IndexNodeObj.Offset + 8, System.IO.SeekOrigin.Begin);
                // Each id takes 4 bytes, so the loop stops before a read would run past fileSize.
                for (iLoop = 0; iLoop < xxblkCount && (m_fileStream.Position + 4) < fileSize; iLoop++)
                {
                    bid = 0;
                    indexBaseInterNodeObj = new BTreeIndexLeafNodeBase();
                    // The int is widened to long and masked to its unsigned 32-bit value, then the
                    // low bit is cleared: a raw 0x00000105 becomes 0x104, and a raw -2 becomes
                    // 4294967294.
                    bid = m_BinaryReader.ReadInt32() & 0xffffffff;
                    bid &= 0xfffffffe;
                    // In scan type 1 the id is also searched in the block B-tree before the
                    // lookup.
                    if (1 == m_iScanType)
                        SearchRecord(bid, m_BrefBlockBTreeRootNode);
                    // A zero id or a failed lookup ends the loop early; the count check below then
                    // turns the shortfall into false.
                    if ((bid > 0) && TryGetValue(bid, out indexBaseInterNodeObj))
                    {
                        arrInterNodeList.Add(indexBaseInterNodeObj);
                    }
                    else
                        break;
                }
                if ((arrInterNodeList != null) && (arrInterNodeList.Count != xxblkCount))
                    return false;
                // DescIDNodes is replaced with a new list here, so only data-block ids from this
                // call end up in it.
                p_contItemObj.DescIDNodes = new ArrayList();
                arrBInterNodeList = p_contItemObj.DescIDNodes;

                xxblkCountTotal = 0;
                cbTotalDataCumulative = 0;
                // Second level: each intermediate block has the same 8-byte header, and its count
                // is added to the expected total of data pages.
                foreach (BTreeIndexLeafNode xxblkInterNode in arrInterNodeList)
                {
                    m_fileStream.Seek(xxblkInterNode.Offset, System.IO.SeekOrigin.Begin);
                    xxblkSignature = m_BinaryReader.ReadInt16() & 0xffff;
                    xxblkCount = m_BinaryReader.ReadInt16() & 0xffff;
                    cbTotalData = m_BinaryReader.ReadUInt32();
                    xxblkCountTotal += xxblkCount;
                    cbTotalDataCumulative += cbTotalData;

                    indexBaseInterNodeObj = xxblkInterNode;
                    BTreeIndexLeafNode xxblkInterNode2 = (BTreeIndexLeafNode)indexBaseInterNodeObj;
                    // Intermediate blocks with an unreadable or non-3 encryption type are skipped,
                    // but their count was already added to xxblkCountTotal. Skipping one with a
                    // non-zero count therefore makes the total check below return false.
                    if (!getEncryptionType(ref iEncType, ref xxblkInterNode2))
                        continue;
                    if (iEncType != 3)
                        continue;

                    m_fileStream.Seek(xxblkInterNode.Offset + 8, System.IO.SeekOrigin.Begin);
                    for (iLoop = 0; iLoop < xxblkCount && (m_fileStream.Position + 4) < fileSize; iLoop++)
                    {
                        bid = 0;
                        indexBaseInterNodeObj = new BTreeIndexLeafNode();
                        bid = m_BinaryReader.ReadInt32() & 0xffffffff;
                        bid &= 0xfffffffe;
                        if (1 == m_iScanType)
                            SearchRecord(bid, m_BrefBlockBTreeRootNode);
                        if ((bid > 0) && TryGetValue(bid, out indexBaseInterNodeObj))
                        {
                            arrBInterNodeList.Add(indexBaseInterNodeObj);
                        }
                        else
                            break;
                    }
                }
                // Every id listed by every intermediate block must have resolved, otherwise the
                // item is rejected before any decryption.
                if ((arrBInterNodeList != null) && (arrBInterNodeList.Count != xxblkCountTotal))
                    return false;

                // The first data block's encryption type is used to decrypt every page.
                if ((arrBInterNodeList != null) && (arrBInterNodeList.Count >= 1))
                {
                    indexBaseInterNodeObj = (BTreeIndexLeafNode)arrBInterNodeList[0];
                    BTreeIndexLeafNode xxblkInterNode2 = (BTreeIndexLeafNode)indexBaseInterNodeObj;

                    getEncryptionType(ref iEncType, ref xxblkInterNode2);
                }
                else
                    return false;

                // Only types 0, 1, 2, 8, 9 and 10 are accepted; any other value ends the read with
                // false.
                if ((iEncType != 0) && (iEncType != 1) && (iEncType != 2) && (iEncType != 8) && (iEncType != 9) && (iEncType != 10))
                    return false;

                // An existing ByteArrPages list is kept and new pages are appended to it.
                if (p_contItemObj.ByteArrPages == null) p_contItemObj.ByteArrPages = new ArrayList();

                if (xxblkCountTotal == arrBInterNodeList.Count)
                {
                    foreach (BTreeIndexLeafNode xxblkInterNode in arrBInterNodeList)
                    {
                        // The loop stops at the first page that fails, which leaves too few pages
                        // for the count check below and so gives false.
                        if (!decryptNodePage(iEncType, xxblkInterNode, ref p_contItemObj)) break;
                    }
                }
                if (p_contItemObj.ByteArrPages.Count == xxblkCountTotal)
                {
                    // PDataPages is rebuilt from scratch, one entry per page, by readPageMetaData
                    // in page order.
                    p_contItemObj.PDataPages = new ArrayList();
                    for (int iS = 0; iS < p_contItemObj.ByteArrPages.Count; iS++)
                    {
                        if (!readPageMetaData(iS, ref p_contItemObj)) return false;
                    }
                    if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) return false;

                    return true;
                }

            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            // Reached when the number of decrypted pages differs from the expected total.
            return false;
        }

        /// <summary>
        /// Buffer-based one-level read. readXBlockFromBuffer parses the block-id array in
        /// p_bytArrXBlk into DescIDNodes and the expected page count. Each data block is then
        /// fetched with getBuffer by offset and size instead of through the file stream. Returns
        /// false for null or empty input.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXBlock_Buffer(ref byte[] p_bytArrXBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bReturn = false;
            if ((p_bytArrXBlk == null) || (p_bytArrXBlk.Length == 0))
                return bReturn;

            byte[] data = null;
            try
            {
                BTreeIndexLeafNode desNode = null;
                int cntDataPageCnt = 0;
                uint cntDataPageTotalSize = 0;
                int encryptionType = 0;
                int iEncType = 0;

                if (p_contItemObj.DescIDNodes == null) 
                    p_contItemObj.DescIDNodes = new ArrayList();
                // When readXBlockFromBuffer returns false, bReturn stays false and nothing else
                // runs.
                if (readXBlockFromBuffer(p_bytArrXBlk, ref p_contItemObj.DescIDNodes, ref cntDataPageCnt, ref cntDataPageTotalSize, ref encryptionType))
                {
                    if ((p_contItemObj.DescIDNodes != null) && (p_contItemObj.DescIDNodes.Count >= 1))
                    {
                        data = null;

                        desNode = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];

                        // The encryption type is read from the first data block's own bytes and
                        // applied to every block.
                        getBuffer(desNode.Offset, desNode.Size ,out data);
                        getEncryptionType_Buffer(ref data, ref iEncType ,ref  desNode);
                        if ((iEncType != 0) && (iEncType != 1) && (iEncType != 2) && (iEncType != 8) && (iEncType != 9) && (iEncType != 10))
                            bReturn=false;
                        else
                        {
                            if (p_contItemObj.ByteArrPages == null)
                                p_contItemObj.ByteArrPages = new ArrayList();

                            // Pages are loaded only when the parsed page count equals the number
                            // of nodes found.
                            if (cntDataPageCnt == p_contItemObj.DescIDNodes.Count)
                            {
                                data = null;
                                foreach (BTreeIndexLeafNode node in p_contItemObj.DescIDNodes)
                                {
                                    getBuffer(node.Offset, node.Size, out data);

                                    // Types 1 and 9 use DecryptCompressibleBlk and types 2 and 10
                                    // use DecryptStrongBlk; types 0 and 8 keep the bytes exactly
                                    // as read.
                                    switch (iEncType)
                                    {
                                        case 1:
                                        case 9:
                                            DecryptCompressibleBlk(ref data, node.Size);
                                            break;

                                        case 2:
                                        case 10:
                                            // The strong variant takes the block id as well, so
                                            // each block's result depends on node.Id.
                                            DecryptStrongBlk(node.Id, node.Size, ref data);
                                            break;
                                    }//switch

                                    // Pages are appended in DescIDNodes order, which
                                    // readPageMetaData relies on when it indexes them by position.
                                    p_contItemObj.ByteArrPages.Add(data);
                                    data = null;
                                }
                            }

                            // Same test as the one guarding the page loading, so a count mismatch
                            // leaves bReturn false.
                            if (p_contItemObj.DescIDNodes.Count == cntDataPageCnt)
                            {
                                if (p_contItemObj.PDataPages == null)
                                    p_contItemObj.PDataPages = new ArrayList();
                                for (int iS = 0; iS < p_contItemObj.ByteArrPages.Count; iS++)
                                {
                                    // A failed page ends the read with false, so the
                                    // mapping-record result cannot hide it.
                                    if (!readPageMetaData(iS, ref p_contItemObj)) return false;
                                }
                                // With all pages parsed, the result is whatever readMappingRecord
                                // reports.
                                if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) bReturn = false;
                                else bReturn = true;
                            }
                        }

                    }
                    else
                        bReturn = false;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                bReturn = false;
            }
            finally
            {
                data = null;
            }
            return bReturn;
        }

        /// <summary>
        /// One-level block read: the block at p_IndexNodeObj lists data-block ids directly. Each
        /// resolved node is wrapped in a new BTreeIndexLeafNode carrying its masked id and appended
        /// to DescIDNodes. The first node's encryption type is stored on the item as EnryptionType,
        /// then every page is decrypted and parsed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase indexBaseInterNodeObj = null;
            BTreeIndexLeafNode indexInterNodeObj = null;
            ArrayList arrInterNodeList = null;
            int xxblkSignature = 0;
            int xxblkCount = 0;
            uint cbTotalData = 0;
            long bid = 0;
            int iLoop = 0;
            int iEncType = 0;
            try
            {
                m_fileStream.Seek(p_IndexNodeObj.Offset, System.IO.SeekOrigin.Begin);
                xxblkSignature = m_BinaryReader.ReadInt16() & 0xffff;
                xxblkCount = m_BinaryReader.ReadInt16() & 0xffff;
                cbTotalData = m_BinaryReader.ReadUInt32();
                p_contItemObj.Size = (int)cbTotalData;
                // An existing DescIDNodes list is reused, and the count check below compares the
                // whole list, so entries already in it count toward xxblkCount.
                if (p_contItemObj.DescIDNodes == null) 
                    p_contItemObj.DescIDNodes = new ArrayList();
                arrInterNodeList = p_contItemObj.DescIDNodes;
                for (iLoop = 0; iLoop < xxblkCount && (m_fileStream.Position + 4) < fileSize; iLoop++)
                {
                    bid = 0;
                    indexBaseInterNodeObj = new BTreeIndexLeafNodeBase();
                    // Same masking as in readXXBlock: the unsigned 32-bit value with the low bit
                    // cleared.
                    bid = m_BinaryReader.ReadInt32() & 0xffffffff;
                    bid &= 0xfffffffe;
                    if (1 == m_iScanType)
                        SearchRecord(bid, m_BrefBlockBTreeRootNode);

                    if ((bid > 0) && TryGetValue(bid, out indexBaseInterNodeObj))
                    {
                        // The lookup returns a base node; the wrapper adds the id that
                        // DecryptStrongBlk-style decryption needs.
                        indexInterNodeObj = new BTreeIndexLeafNode(indexBaseInterNodeObj, bid);
                        arrInterNodeList.Add(indexInterNodeObj);
                    }
                    else
                        break;
                }
                // Any unresolved id makes the list shorter than xxblkCount, and the item is
                // rejected.
                if ((arrInterNodeList != null) && (arrInterNodeList.Count != xxblkCount))
                    return false;

                if ((arrInterNodeList != null) && (arrInterNodeList.Count >= 1))
                {
                    indexInterNodeObj = (BTreeIndexLeafNode)arrInterNodeList[0];
                    getEncryptionType(ref iEncType, ref indexInterNodeObj);
                    p_contItemObj.EnryptionType = iEncType;
                }
                else
                    return false;

                // Same set of accepted encryption types as in readXXBlock.
                if ((iEncType != 0) && (iEncType != 1) && (iEncType != 2) && (iEncType != 8) && (iEncType != 9) && (iEncType != 10))
                    return false;

                if (p_contItemObj.ByteArrPages == null) p_contItemObj.ByteArrPages = new ArrayList();

                if (xxblkCount == arrInterNodeList.Count)
                {
                    foreach (BTreeIndexLeafNode xxblkInterNode in arrInterNodeList)
                    {
                        // Unlike readXXBlock, the first failed page returns false at once.
                        if (!decryptNodePage(iEncType, xxblkInterNode, ref p_contItemObj)) return false;
                    }
                }
                if (arrInterNodeList.Count == xxblkCount)
                {
                    // An existing PDataPages list is kept; readPageMetaData fills it by page
                    // index.
                    if (p_contItemObj.PDataPages == null) p_contItemObj.PDataPages = new ArrayList();
                    for (int iS = 0; iS < p_contItemObj.ByteArrPages.Count; iS++)
                    {
                        if (!readPageMetaData(iS, ref p_contItemObj)) return false;
                    }
                    if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) return false;

                    return true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Parses a table item of Type 0x7cec. It reads the table header and column descriptors
        /// from the record that RefValue points at and checks the row-index header. It then fetches
        /// the row bytes from an external node or a page record and splits them into fixed-width
        /// rows of cells in _7CRows. Other item types give false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool read7CRows(ref MessageItem p_contItemObj)
        {
            int iLoop = 0;
            int RefValue = 0;
            int refPageIndex = 0;
            int refRecordIndex = 0;
            int size = 0;
            int refRecordOffsetStart = 0;
            int refRecordOffsetEnd = 0;
            byte[] data = null;
            Stream memoryStream = null;
            BinaryReader binaryReader = null;
            Stream memStream = null;
            BinaryReader binRead = null;
            try
            {
                if (p_contItemObj.Type == 0x7cec)//TC
                {
                    // readRefValue splits a reference into a page index and a record index within
                    // that page; both are range-checked before use.
                    readRefValue(p_contItemObj.RefValue, ref refPageIndex, ref refRecordIndex);
                    RefValue = 0;
                    if ((refPageIndex >= 0) && (refPageIndex < p_contItemObj.ByteArrPages.Count) && (refPageIndex < p_contItemObj.PDataPages.Count))
                    {
                        if ((refRecordIndex >= 0) && (refRecordIndex < ((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray.Count))
                        {
                            data = (byte[])p_contItemObj.ByteArrPages[refPageIndex];
                            memoryStream = new MemoryStream(data);
                            binaryReader = new BinaryReader(memoryStream);

                            p_contItemObj._7CHeader = new MessageItem._7CHeader_Or_TCINFO();
                            MessageItem._7CHeader_Or_TCINFO _7CHeader = p_contItemObj._7CHeader;
                            // IndexArray holds the start offset of each record in the page, so
                            // this places the reader at the header record.
                            memoryStream.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex];

                            // Header layout: signature byte, column count byte, four 2-byte
                            // offsets, then three 4-byte values, 22 bytes in all.
                            _7CHeader.Signature = binaryReader.ReadByte();
                            _7CHeader.ColsCount = binaryReader.ReadByte();
                            _7CHeader.rgib = new Int16[4];
                            _7CHeader.rgib[0] = binaryReader.ReadInt16();
                            _7CHeader.rgib[1] = binaryReader.ReadInt16();
                            _7CHeader.rgib[2] = binaryReader.ReadInt16();
                            _7CHeader.rgib[3] = binaryReader.ReadInt16();
                            _7CHeader.b5Offset_Or_HidRowIndex = binaryReader.ReadInt32();  //HNID HIDX
                            _7CHeader.Index2Offset_Or_HnidRows = binaryReader.ReadInt32();
                            _7CHeader.unknown_Or_HidIndex = binaryReader.ReadInt32(); //stores the TC HID for the HID.rows index

                            // The header is read in full before the signature is checked, so a
                            // wrong signature still returns false without touching the columns.
                            if (_7CHeader.Signature != 0x7c) return false;

                            p_contItemObj._7CColumns = new ArrayList();
                            ArrayList arrCols = p_contItemObj._7CColumns;
                            // Each column descriptor is 8 bytes. Columns whose DataOffset is past
                            // rgib[2] are dropped, but their bytes are still read, so the next
                            // descriptor stays aligned.
                            for (iLoop = 0; iLoop < _7CHeader.ColsCount; iLoop++)
                            {
                                MessageItem._7CCol_Or_TCOLDESC col = new MessageItem._7CCol_Or_TCOLDESC();
                                col.RefType = binaryReader.ReadInt16();
                                col.ItemType = binaryReader.ReadInt16();
                                col.DataOffset = binaryReader.ReadInt16();
                                col.Size = binaryReader.ReadByte();
                                col.CEB = binaryReader.ReadByte();
                                if (col.DataOffset > _7CHeader.rgib[2])
                                    continue;
                                arrCols.Add(col);
                            }
                            // Reads the 8-byte row-index header that b5Offset_Or_HidRowIndex
                            // points at.
                            readRefValue(_7CHeader.b5Offset_Or_HidRowIndex, ref refPageIndex, ref refRecordIndex);
                            if ((refPageIndex >= 0) && (refPageIndex < p_contItemObj.ByteArrPages.Count))
                            {
                                if ((refRecordIndex >= 0) && (refRecordIndex < ((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray.Count))
                                {
                                    data = (byte[])p_contItemObj.ByteArrPages[refPageIndex];
                                    memoryStream = new MemoryStream(data);
                                    binaryReader = new BinaryReader(memoryStream);

                                    memoryStream.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex];
                                    p_contItemObj.b5HeaderObj.Type = binaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.IdentifierSize = binaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.ValueSize = binaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.Level = binaryReader.ReadByte(); //low order bit set, means "all the rows for this TCINFO are here in this node"
                                    p_contItemObj.b5HeaderObj.RefValue = binaryReader.ReadInt32();
                                }
                            }
                            // When that reference is out of range, b5HeaderObj keeps its earlier
                            // values, and this check alone decides whether to go on.
                            if (p_contItemObj.b5HeaderObj.Type != 0xb5) return false;
                            refPageIndex = 0;
                            refRecordIndex = 0;
                            data = null;
                            memoryStream = null;
                            binaryReader = null;
                            // A zero row reference means no row data: the method succeeds with
                            // header and columns set and _7CRows left as it was.
                            if (p_contItemObj._7CHeader.Index2Offset_Or_HnidRows == 0) return true;
                            // MapPageNo and MapRecordNo are overwritten here as a side effect; the
                            // catch message reports them.
                            readRefValue(p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, ref p_contItemObj.MapPageNo, ref p_contItemObj.MapRecordNo);
                            // When the low five bits are all set, the rows live in an external
                            // node looked up by the full reference in ListDNodesItemsData.
                            if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x1F) == 0x1F) //external
                            {
                                MessageItem.ListDNodeItem node = null;
                                if (p_contItemObj.ListDNodesItemsData.TryGetValue(p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, out node))
                                {
                                    data = node.RawData;
                                }
                                else
                                    return false;
                            }
                            else if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x1F) != 0x1F)
                            {
                                if ((p_contItemObj.MapPageNo >= 0) && (p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count) && (p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count))
                                {
                                    if ((p_contItemObj.MapRecordNo >= 0) && (p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count))
                                    {
                                        RefValue = 0;
                                        refPageIndex = 0;
                                        refRecordIndex = 0;
                                        // The record length is the next record's start minus this
                                        // one's. For example, starts 0x40 and 0x100 give 0xC0
                                        // bytes. For the last record refPageIndex stays 0, the
                                        // length is negative, and the method returns false.
                                        refRecordIndex = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                                        if ((p_contItemObj.MapRecordNo + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                                            refPageIndex = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];
                                        RefValue = refPageIndex - refRecordIndex;
                                        if ((RefValue <= 0) || ((refRecordIndex + RefValue) > ((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo]).Length)) return false;
                                        data = new byte[RefValue];
                                        Array.Copy((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo], refRecordIndex, data, 0, RefValue);
                                    }
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                        }
                    }
                }
                // This also catches a non-table item, for which data was never set.
                if ((data == null) || (data.Length <= 0)) return false;
                memStream = new MemoryStream(data);
                binRead = new BinaryReader(memStream);
                // rgib[3] is the row width. For example, 240 bytes of width 48 give 5 rows, and
                // any remainder bytes are ignored. A zero width throws DivideByZeroException,
                // which the catch turns into false.
                int cRows = data.Length / p_contItemObj._7CHeader.rgib[3];
                p_contItemObj._7CRows = new ArrayList();
                ArrayList arrRows = p_contItemObj._7CRows;
                for (int iCR = 0; iCR < cRows; iCR++)
                {
                    ArrayList arrRow = new ArrayList();
                    foreach (object colObj in p_contItemObj._7CColumns)
                    {
                        MessageItem._7CCol_Or_TCOLDESC col = (MessageItem._7CCol_Or_TCOLDESC)colObj;
                        // A cell starts at its column offset plus the row start. For example,
                        // DataOffset 8 in row 2 of width 48 is at byte 104.
                        memStream.Seek(col.DataOffset + (iCR * p_contItemObj._7CHeader.rgib[3]), System.IO.SeekOrigin.Begin);
                        MessageItem._7CDataElement dataElem = new MessageItem._7CDataElement();
                        dataElem.RefType = col.RefType;
                        dataElem.ItemType = col.ItemType;
                        dataElem.Data = new byte[0];
                        // Zero-size columns add no element, so a row can hold fewer elements than
                        // _7CColumns.
                        if (col.Size <= 0)
                            continue;
                        // For these variable-size types the cell holds a 4-byte reference. When it
                        // resolves, Data is replaced by the record bytes between two consecutive
                        // IndexArray offsets, otherwise the raw cell bytes remain. A cell shorter
                        // than 4 bytes makes BitConverter.ToInt32 throw, and the method returns
                        // false.
                        if ((dataElem.RefType == 0x0D) || (dataElem.RefType == 0x1E) || (dataElem.RefType == 0x1F) || (dataElem.RefType == 0x48) || (dataElem.RefType == 0x102) || 
                            (dataElem.RefType == 0x1003) || (dataElem.RefType == 0x1006) || (dataElem.RefType == 0x101e) || (dataElem.RefType == 0x1102))
                        {
                            refPageIndex = refRecordIndex = 0;
                            dataElem.Data = binRead.ReadBytes(col.Size);
                            RefValue = BitConverter.ToInt32(dataElem.Data, 0);
                            readRefValue(RefValue, ref refPageIndex, ref refRecordIndex);
                            if ((refPageIndex >= 0) && (refPageIndex < p_contItemObj.ByteArrPages.Count) && (refPageIndex < p_contItemObj.PDataPages.Count))
                            {
                                // The referenced page gets its own stream, so memStream stays on
                                // the row data.
                                memoryStream = new MemoryStream((byte[])p_contItemObj.ByteArrPages[refPageIndex]);
                                binaryReader = new BinaryReader(memoryStream);
                                // refRecordIndex + 1 must also exist because the end offset is
                                // taken from the next entry.
                                if ((refRecordIndex >= 0) && ((refRecordIndex + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray.Count))
                                {
                                    refRecordOffsetStart = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex];
                                    refRecordOffsetEnd = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex + 1];
                                    size = refRecordOffsetEnd - refRecordOffsetStart;
                                    memoryStream.Seek(refRecordOffsetStart, System.IO.SeekOrigin.Begin);
                                    dataElem.Data = binaryReader.ReadBytes(size);
                                }
                            }
                        }
                        else if ((dataElem.RefType == 0x02) || (dataElem.RefType == 0x03) || (dataElem.RefType == 0x04) || (dataElem.RefType == 0x05) || (dataElem.RefType == 0x06) || 
                            (dataElem.RefType == 0x07) || (dataElem.RefType == 0x0A) || (dataElem.RefType == 0x0B) || (dataElem.RefType == 0x14) || (dataElem.RefType == 0x40))
                        {
                            dataElem.Data = binRead.ReadBytes(col.Size);
                            // Fixed-size types wider than 8 bytes are held out of line, and their
                            // cell is resolved as a reference in the same way.
                            if (col.Size > 8)
                            {
                                refPageIndex = refRecordIndex = 0;
                                RefValue = BitConverter.ToInt32(dataElem.Data, 0);
                                readRefValue(RefValue, ref refPageIndex, ref refRecordIndex);
                                if ((refPageIndex >= 0) && (refPageIndex < p_contItemObj.ByteArrPages.Count) && (refPageIndex < p_contItemObj.PDataPages.Count))
                                {
                                    memoryStream = new MemoryStream((byte[])p_contItemObj.ByteArrPages[refPageIndex]);
                                    binaryReader = new BinaryReader(memoryStream);
                                    if ((refRecordIndex >= 0) && ((refRecordIndex + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray.Count))
                                    {
                                        refRecordOffsetStart = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex];
                                        refRecordOffsetEnd = (int)((MessageItem.PageData)p_contItemObj.PDataPages[refPageIndex]).IndexArray[refRecordIndex + 1];
                                        size = refRecordOffsetEnd - refRecordOffsetStart;
                                        memoryStream.Seek(refRecordOffsetStart, System.IO.SeekOrigin.Begin);
                                        dataElem.Data = binaryReader.ReadBytes(size);
                                    }
                                }
                            }
                        }
                        // Types in neither list are still added, with empty Data.
                        arrRow.Add(dataElem);
                    }
                    arrRows.Add(arrRow);
                }

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("readMappingRecord : Exception reading Map record(MapPageNo,MapRecordNo)=(" + p_contItemObj.MapPageNo +
                    "," + p_contItemObj.MapRecordNo + "); Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the item's property list. The record at MapPageNo/MapRecordNo is a run of 8-byte
        /// entries, each a 2-byte ItemType, a 2-byte RefType and a 4-byte RefValue. These become
        /// listdata objects in DataItems, and any entry whose ItemType is 26 is passed to
        /// getMailItemType.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readMappingRecord(ref int p_iMailItemType, ref MessageItem p_contItemObj)
        {
            int iLoop = 0;
            int RefValue = 0;
            int iRecordCount = 0;
            int length = 0;
            int length2 = 0;
            byte[] data = null;
            Stream memoryStream = null;
            BinaryReader binaryReader = null;
            System.IO.StreamWriter sw = null;
            try
            {
                // A page index out of range gives false. A record index out of range, including 0
                // because the test is > 0, gives true with DataItems left untouched.
                if ((p_contItemObj.MapPageNo >= 0) && (p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count) && (p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count))
                {
                    if ((p_contItemObj.MapRecordNo > 0) && (p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count))
                    {
                        data = (byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo];
                        memoryStream = new MemoryStream(data);
                        binaryReader = new BinaryReader(memoryStream);
                        iRecordCount = 0;
                        length = 0;
                        length2 = 0;
                        memoryStream.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                        length = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                        if ((p_contItemObj.MapRecordNo + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                            length2 = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];
                        // For example, record offsets 0x20 and 0x80 give 96 bytes, or 12 entries.
                        // For the last record length2 stays 0, the count is negative, the loop
                        // never runs, and DataItems ends up empty.
                        iRecordCount = (length2 - length) / 8;
                        p_contItemObj.DataItems = new ArrayList();
                        sw = null;
                        #region DEBUG
                        // A CSV dump of the entries is written only when this debug directory
                        // exists. Its name is built from FileOffset, IndexOffset and Size in hex,
                        // and any error creating it is swallowed so the read goes on.
                        if (System.IO.Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook"))
                        {
                            {
                                try
                                {
                                    string iaid = @"C:\Prinovex-Debug-Point-AddressBook\temp_MapRecord" +
                                        p_contItemObj.FileOffset.ToString("x") + p_contItemObj.IndexOffset.ToString("x") + p_contItemObj.Size.ToString("x") + ".csv";
                                    System.IO.FileInfo fInf = new System.IO.FileInfo(@iaid);
                                    sw = fInf.CreateText();
                                }
                                catch (Exception ex)
                                {
                                }
                                if (sw != null)
                                    sw.WriteLine("index,itemType, refType, itemSize");
                            }
                        }
                        #endregion
                        // The mail item type stays 0 when no entry has ItemType 26.
                        p_iMailItemType = 0;
                        for (iLoop = 0; iLoop < iRecordCount; iLoop++)
                        {
                            length = 0;
                            length2 = 0;
                            MessageItem.listdata data1 = new MessageItem.listdata();
                            // ItemNo is the entry's zero-based position in the record.
                            data1.ItemNo = (Int16)(iLoop & 0xffff);
                            data1.ItemType = (Int16)(binaryReader.ReadInt16() & 0xffff);
                            data1.RefType = (Int16)(binaryReader.ReadInt16() & 0xffff);
                            // RefValue is stored raw; getItemValue decides by RefType whether it
                            // is the value itself or a reference to it.
                            RefValue = (int)(binaryReader.ReadInt32() & 0xffffffff);
                            data1.RefValue = RefValue;
                            p_contItemObj.DataItems.Add(data1);
                            if (sw != null)
                            {
                                sw.WriteLine(@"{0},{1},{2},{3}", iLoop + 1, data1.ItemType.ToString("x"), data1.RefType.ToString("x"), RefValue.ToString("x"));
                            }
                            if (26 == data1.ItemType) //iType
                            {
                                getMailItemType(ref p_iMailItemType, ref p_contItemObj, ref data1);
                            }
                        }
                        if (sw != null) sw.Close();
                    }
                }
                else
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal("readMappingRecord : Exception reading Map record(MapPageNo,MapRecordNo)=(" + p_contItemObj.MapPageNo +
                    "," + p_contItemObj.MapRecordNo + "); Exception : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Converts one property entry into a value by its RefType. Small fixed types come straight
        /// from RefValue, and other types go through the matching get…Value helper. Strings lose
        /// trailing NUL characters, binary types give a byte array, and any remaining type with the
        /// 0x1000 bit goes to getMultiValue. Unlisted types leave p_Value null, and an exception
        /// leaves it String.Empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override void getItemValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref Object p_Value)
        {
            string sValue = String.Empty;
            p_Value = null;
            try
            {
                // Types 0x2, 0x3 and 0xA are held inline and returned as the decimal text of
                // RefValue.
                if (p_data.RefType == 0x2)
                    p_Value = p_data.RefValue.ToString();
                else if (p_data.RefType == 0x3)
                    p_Value = p_data.RefValue.ToString();

                else if (p_data.RefType == 0x4)
                {
                    // The four bytes of RefValue are reinterpreted as a float, so 0x3F800000 gives
                    // "1".
                    sValue = BitConverter.ToSingle(BitConverter.GetBytes(p_data.RefValue), 0).ToString();
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x5)
                {
                    getFloatDoubleValue(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x6)
                {
                    getInt64Value(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x7)
                {
                    getTimeAppValue(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0xA)
                    p_Value = p_data.RefValue.ToString();
                else if (p_data.RefType == 0xB)
                {
                    //in Pc PST-2003 test files, this field was not set while in pc-pst-2007-test file 
                    //this field set either 0x00000001 or 0x00000000 as a Boolean	
                    if ((p_data.RefValue & (int)1) == 1)
                        sValue = "1";
                    else
                        sValue = "0";
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x14)
                {
                    getUInt64Value(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x1E)
                {
                    getStringValue(ref p_contItemObj, ref p_data, ref sValue);
                    // new char[1] holds a single '\0', so only trailing NUL characters are
                    // removed.
                    sValue = sValue.TrimEnd(new char[1]);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x1F)
                {
                    getUnicodeStringValue(ref p_contItemObj, ref p_data, ref sValue);
                    sValue = sValue.TrimEnd(new char[1]);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x40)
                {
                    getSystemTimeValue(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if (p_data.RefType == 0x48)
                {
                    getGUIDValue(ref p_contItemObj, ref p_data, ref sValue);
                    p_Value = sValue;
                }
                else if ((p_data.RefType == 0x102) || (p_data.RefType == 0x0D))
                {
                    // Types 0x102 and 0x0D return the bytes themselves rather than a string.
                    byte[] bin = new byte[0] ;
                    getBinaryValue(ref p_contItemObj, ref p_data, ref bin);
                    p_Value = bin;
                }
                else if ((p_data.RefType & 0x1000) == 0x1000)
                {
                    getMultiValue(ref p_contItemObj, ref p_data, ref sValue);
                    sValue = sValue.TrimEnd(new char[1]);
                    p_Value = sValue;
                }
            }
            catch (Exception ex)
            {
                // The log message carries the entry's page number, begin offset and hex RefValue
                // to locate the failing value.
                string sEx =  "Page No = " + p_data.PageNo.ToString();
                sEx +=  ", Begin Offset = " + p_data.BeginOffset.ToString();
                sEx +=  ", RefValue = " + p_data.RefValue.ToString("x");
                m_objLogFile.Fatal("getItemValue : Exception reading item value; param(" + sEx + "); Exception : " + ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                p_Value = String.Empty;
            }
        }
    }
}
