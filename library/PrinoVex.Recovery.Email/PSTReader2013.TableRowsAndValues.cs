/*
 * Collects the data blocks listed by an extended block, either from the file or from an in-memory
 * buffer, and decrypts them into one MessageItem. It then decodes table rows and property values
 * from those pages. readXBlock and readXBlock_Buffer fill DescIDNodes, ByteArrPages (one byte
 * array per block, in list order), PDataPages (built by readPageMetaData for each page) and,
 * through readMappingRecord, DataItems. read7CRows and the value getters index those lists by the
 * page and record numbers that readRefValue splits out of references, so a block read has to
 * succeed first. Failures are logged through m_objLogFile and come back as false, an empty string
 * or zero instead of an exception.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        /// <summary>
        /// Builds a message item's pages from a block list held in p_bytArrXBlk instead of reading
        /// it from the file stream. readXBlockFromBuffer fills DescIDNodes and returns the expected
        /// block count in cXBlk. The first block's encryption type then decides how every block is
        /// decrypted. The result is true only when all blocks were read, each page's metadata was
        /// built and readMappingRecord succeeded; a null or empty buffer gives false at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXBlock_Buffer( ref byte[] p_bytArrXBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            // executeFlag stays false on every path except a complete read that ends in a
            // successful readMappingRecord.
            bool executeFlag = false;
            if (p_bytArrXBlk == null || p_bytArrXBlk.Length == 0)
                return executeFlag;

            byte[] BufferPage = null;
            BTreeIndexLeafNode BufferNode;
            int cXBlk = 0;
            uint rgnBBT = 0;
            int iEnType = 0;

            try
            {
                // DescIDNodes is created only when missing, so entries from readXBlockFromBuffer
                // are appended to any list the item already holds.
                if (p_contItemObj.DescIDNodes == null)
                    p_contItemObj.DescIDNodes = new ArrayList();

                int tempDDnodeCount = 0;
                // cXBlk receives the declared block count used by both count tests below; rgnBBT
                // and tempDDnodeCount are not read after this call.
                if (readXBlockFromBuffer(p_bytArrXBlk, ref p_contItemObj.DescIDNodes, ref cXBlk, ref rgnBBT, ref tempDDnodeCount))
                {
                    if (p_contItemObj.DescIDNodes != null && p_contItemObj.DescIDNodes.Count >= 1)
                    {
                        BufferPage = null;
                        // Only the first listed block is fetched here, to learn the encryption
                        // type that is then applied to every block.
                        BufferNode = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];
                        getBuffer(BufferNode.Offset, BufferNode.Size, out BufferPage);
                        getEncryptionType_Buffer(ref BufferPage, ref iEnType, ref BufferNode);

                        // Only types 0, 1, 2, 8, 9 and 10 go on; any other value leaves the result
                        // false.
                        if (iEnType != 1 && iEnType != 2 && iEnType != 0 && iEnType != 9 && iEnType != 10 && iEnType != 8)
                            executeFlag = false;
                        else
                        {
                            if (p_contItemObj.ByteArrPages == null)
                                p_contItemObj.ByteArrPages = new ArrayList();

                            // Pages are built only when the number of resolved blocks equals the
                            // declared count; otherwise no pages are added and the method returns
                            // false.
                            if (cXBlk == p_contItemObj.DescIDNodes.Count)
                            {
                                BufferPage = null;

                                foreach (BTreeIndexLeafNode tempNode in p_contItemObj.DescIDNodes)
                                {
                                    // Each block is fetched by its own offset and size and then
                                    // decrypted in place according to the shared type.
                                    getBuffer(tempNode.Offset, tempNode.Size, out BufferPage);

                                    switch (iEnType)
                                    {
                                        // Types 1 and 9 use the compressible decryption and types
                                        // 2 and 10 the strong one keyed by the block id; types 0
                                        // and 8 fall to the default and are kept as fetched.
                                        case 1:
                                        case 9:
                                            DecryptCompressibleBlk(ref BufferPage, tempNode.Size);
                                            break;
                                        case 2:
                                        case 10:
                                            DecryptStrongBlk(tempNode.Id, tempNode.Size, ref BufferPage);
                                            break;
                                        default:
                                            break;
                                    }
                                    // Pages are added in block-list order, so page index i
                                    // corresponds to DescIDNodes[i].
                                    p_contItemObj.ByteArrPages.Add(BufferPage);
                                    BufferPage = null;
                                }
                            }

                            // The same count test guards the metadata and mapping steps, so they
                            // only run on a complete page set.
                            if (p_contItemObj.DescIDNodes.Count == cXBlk)
                            {
                                if (p_contItemObj.PDataPages == null)
                                    p_contItemObj.PDataPages = new ArrayList();

                                // readPageMetaData takes a page index and runs for every page in
                                // order before the mapping record, which reads record offsets from
                                // PDataPages.
                                for (int i = 0; i < p_contItemObj.ByteArrPages.Count; i++)
                                {
                                    // A failed page ends the read with false; the mapping
                                    // record's result cannot hide it.
                                    if (!readPageMetaData(i, ref p_contItemObj))
                                        return false;
                                }

                                if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))
                                    executeFlag = false;
                                else
                                    executeFlag = true;
                            }
                        }
                    }
                    else
                        executeFlag = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged with its stack trace and the method
                // returns false.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                executeFlag = false;
            }
            finally
            {
                BufferPage = null;
            }
            return executeFlag;
        }

        /// <summary>
        /// Reads an extended block header at p_IndexNodeObj.Offset in the file, resolves each
        /// listed block id through the block B-tree and decrypts each block into ByteArrPages. It
        /// then builds page metadata and reads the mapping record. The result is true only when
        /// every listed id resolved, the encryption type was accepted and all later steps
        /// succeeded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXBlock(ref int p_iMailItemType , ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase indexVal;
            BTreeIndexLeafNode ListNode;
            ArrayList listNodes =null;
            
            int btype = 0;            
            int cXBlk=0;
            int cEnt = 0;
            Int64 bid = 0;          
            
            int listNodeIndex=0;            
            int iEnType = 0;
          
            try
            {
                
                m_fileStream.Seek(p_IndexNodeObj.Offset, SeekOrigin.Begin);
                
                // ReadInt16 sign-extends, so masking with 0xffff gives the unsigned value; a
                // stored 0xFFFF becomes 65535 instead of -1.
                btype = m_BinaryReader.ReadInt16() & 0xffff;
                cXBlk = m_BinaryReader.ReadInt16() & 0xffff;
                // The 32-bit entry count is kept on the item as its Size.
                cEnt = m_BinaryReader.ReadInt32();
                
                p_contItemObj.Size = cEnt;

                if (p_contItemObj.DescIDNodes == null)                                            
                    p_contItemObj.DescIDNodes = new ArrayList();

                // listNodes aliases DescIDNodes, so resolved blocks go straight onto the item. The
                // count test below compares the whole list with cXBlk, so the list must be empty
                // on entry for the read to succeed.
                listNodes = p_contItemObj.DescIDNodes;

                // The loop also stops when fewer than eight bytes remain before fileSize. A
                // truncated list then holds fewer nodes than cXBlk, and the read fails.
                for (listNodeIndex = 0; listNodeIndex < cXBlk && (m_fileStream.Position + 8) < fileSize; listNodeIndex++)
                {
                    bid = 0;
                    indexVal = new BTreeIndexLeafNodeBase();
                    bid = m_BinaryReader.ReadInt64();
                    // The mask clears the top bit and the lowest bit of the id before lookup; for
                    // example 0x8000000000000105 becomes 0x104.
                    bid = bid & 0x7ffffffffffffffe;
                    // The position just after the id is saved so the next id is read from the
                    // right place even if the lookup below moves the shared stream.
                    Int64 bOffset = m_fileStream.Position;

                    // With scan type 1 the id is first searched in the tree from
                    // m_BrefBlockBTreeRootNode before TryGetValue looks it up.
                    if (1 == m_iScanType)
                        SearchRecord(bid, m_BrefBlockBTreeRootNode);

                    // A zero id or an id with no entry stops the loop, and the count test below
                    // then fails the read.
                    if (bid > 0 && TryGetValue(bid, out indexVal))
                    {
                        ListNode = new BTreeIndexLeafNode(indexVal, bid);
                        listNodes.Add(ListNode);
                    }
                    else
                    {
                        break;
                    }
                    m_fileStream.Position = bOffset;
                }

                // Every declared block must resolve; a partial list returns false before any page
                // is read.
                if (listNodes != null && listNodes.Count != cXBlk)
                    return false;

                if (listNodes != null && listNodes.Count >= 1)
                {
                    ListNode = (BTreeIndexLeafNode)listNodes[0];
                    // The first block's encryption type is stored on the item and used for every
                    // block.
                    getEncryptionType(ref iEnType, ref ListNode);
                    p_contItemObj.EnryptionType = iEnType;
                }
                else
                    return false;

                // Only types 0, 1, 2, 8, 9 and 10 are accepted; any other value returns false.
                if (iEnType != 1 && iEnType != 2 && iEnType != 0 && iEnType != 9 && iEnType != 10 && iEnType != 8)
                    return false;

                if (p_contItemObj.ByteArrPages == null)                                                              
                    p_contItemObj.ByteArrPages = new ArrayList();

                if (cXBlk == listNodes.Count)
                {
                    foreach (BTreeIndexLeafNode individualNode in listNodes)
                    {
                        // decryptNodePage reads and decrypts one block into the item; a single
                        // failure ends the whole read with false.
                        if (!decryptNodePage(iEnType, individualNode, ref p_contItemObj))                        
                            return false;                        
                    }
                }

                if (listNodes.Count == cXBlk)
                {
                    if (p_contItemObj.PDataPages == null)
                        p_contItemObj.PDataPages = new ArrayList();

                    // Page metadata is built for each page in order, and the mapping record is
                    // then parsed from it; a failure in either step returns false.
                    for (int i = 0; i < p_contItemObj.ByteArrPages.Count; i++)
                    {
                        if (!readPageMetaData(i, ref p_contItemObj))                        
                            return false;                        
                    }

                    if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))                    
                        return false;
                    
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
        /// Parses a table context of item type 0x7CEC into rows. The header at the item's RefValue
        /// gives the column descriptors and two references. One points to a record that must start
        /// with 0xB5; the other points to the row data, which is taken either from
        /// ListDNodesItemsData or from a record inside a page. Rows are cut from the row data at a
        /// fixed stride. Each kept column becomes a _7CDataElement, and variable-size or wide
        /// values are resolved through a second reference. The rows are stored in _7CRows as lists
        /// of elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool read7CRows(ref MessageItem p_contItemObj)
        {
            int iActualDataSize = 0;
            int iOffsetBegin = 0;
            int iOffsetEnd = 0;

            int iPageNo = 0;
            int iRefNo = 0;

            int iEntryCount = 0;

            int refValue = 0;                 
            int iAnotherPageNo = 0;
            int iAnotherRefNo = 0;

            int iDummyRefvalue = 0;

            byte[] byteArrCopy = null;

            Stream bytefileStream = null;
            BinaryReader byteBinaryReader = null;

            Stream tempbytefileStream = null;
            BinaryReader tempbyteBinaryReader = null;

            try
            {
                // Only items of type 0x7CEC are parsed. For any other type byteArrCopy stays null,
                // the MemoryStream constructor below throws, and the catch returns false.
                if (p_contItemObj.Type == 0x7CEC)
                {
                    iAnotherPageNo = 0;
                    iAnotherRefNo = 0;
                    // readRefValue splits the item's reference into a page index and a record
                    // index within that page.
                    readRefValue(p_contItemObj.RefValue, ref iAnotherPageNo, ref iAnotherRefNo);


                    // Both lists are bounds-checked because the page bytes come from ByteArrPages
                    // while the record offsets come from PDataPages.
                    if (iAnotherPageNo >= 0 && iAnotherPageNo < p_contItemObj.ByteArrPages.Count && iAnotherPageNo < p_contItemObj.PDataPages.Count)
                    {
                        if (iAnotherRefNo >= 0 && iAnotherRefNo < ((MessageItem.PageData)p_contItemObj.PDataPages[iAnotherPageNo]).IndexArray.Count)
                        {
                            byteArrCopy = (byte[])p_contItemObj.ByteArrPages[iAnotherPageNo];
                            bytefileStream = new MemoryStream(byteArrCopy);
                            byteBinaryReader = new BinaryReader(bytefileStream);

                            p_contItemObj._7CHeader = new MessageItem._7CHeader_Or_TCINFO();
                            MessageItem._7CHeader_Or_TCINFO h7C = p_contItemObj._7CHeader;

                            // The record's start offset in the page is taken from that page's
                            // IndexArray.
                            bytefileStream.Seek((Int32)((MessageItem.PageData)p_contItemObj.PDataPages[iAnotherPageNo]).IndexArray[iAnotherRefNo], SeekOrigin.Begin);
                            h7C.Signature = byteBinaryReader.ReadByte();

                            // The header must start with the byte 0x7c, or the table is rejected.
                            if (h7C.Signature != 0x7c)
                                return false;

                            h7C.ColsCount = byteBinaryReader.ReadByte();
                            h7C.rgib = new Int16[4];
                            h7C.rgib[0] = byteBinaryReader.ReadInt16();
                            h7C.rgib[1] = byteBinaryReader.ReadInt16();
                            // rgib[2] bounds the column offsets that are kept below, and rgib[3]
                            // is the row size used as the stride between rows.
                            h7C.rgib[2] = byteBinaryReader.ReadInt16();//7CEOffset
                            h7C.rgib[3] = byteBinaryReader.ReadInt16();//CEB 
                            h7C.b5Offset_Or_HidRowIndex = byteBinaryReader.ReadInt32();
                            h7C.Index2Offset_Or_HnidRows = byteBinaryReader.ReadInt32();
                            h7C.unknown_Or_HidIndex = byteBinaryReader.ReadInt32();

                            p_contItemObj._7CColumns = new ArrayList();
                            ArrayList h7CColumns = p_contItemObj._7CColumns;

                            // Every descriptor is read, including skipped ones, so the stream
                            // stays aligned on the next 8-byte descriptor.
                            for (int i = 0; i < h7C.ColsCount; i++)
                            {
                                MessageItem._7CCol_Or_TCOLDESC col7DESC = new MessageItem._7CCol_Or_TCOLDESC();
                                col7DESC.RefType = byteBinaryReader.ReadInt16();
                                col7DESC.ItemType = byteBinaryReader.ReadInt16();
                                col7DESC.DataOffset = byteBinaryReader.ReadInt16();
                                col7DESC.Size = byteBinaryReader.ReadByte();
                                col7DESC.CEB = byteBinaryReader.ReadByte();
                                // A column whose DataOffset lies past rgib[2] is dropped and never
                                // appears in any row.
                                if (col7DESC.DataOffset > h7C.rgib[2])
                                    continue;
                                h7CColumns.Add(col7DESC);
                            }

                            // The first header reference points at the record that holds the 0xB5
                            // header.
                            readRefValue(h7C.b5Offset_Or_HidRowIndex, ref iPageNo, ref iRefNo);

                            if (iPageNo >= 0 && iPageNo < p_contItemObj.ByteArrPages.Count)
                            {
                                // If either index is out of range nothing is read here, and the
                                // Type check below works with whatever b5HeaderObj already held.
                                if (iRefNo >= 0 && iRefNo < ((MessageItem.PageData)p_contItemObj.PDataPages[iPageNo]).IndexArray.Count)
                                {
                                    byteArrCopy = (byte[])p_contItemObj.ByteArrPages[iPageNo];
                                    bytefileStream = new MemoryStream(byteArrCopy);
                                    byteBinaryReader = new BinaryReader(bytefileStream);

                                    bytefileStream.Seek((Int32)((MessageItem.PageData)p_contItemObj.PDataPages[iPageNo]).IndexArray[iRefNo], SeekOrigin.Begin);
                                    p_contItemObj.b5HeaderObj.Type = byteBinaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.IdentifierSize = byteBinaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.ValueSize = byteBinaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.Level = byteBinaryReader.ReadByte();
                                    p_contItemObj.b5HeaderObj.RefValue = byteBinaryReader.ReadInt32();

                                }
                            }

                            // The table is accepted only when that record starts with the byte
                            // 0xB5.
                            if (p_contItemObj.b5HeaderObj.Type != 0xB5)
                                return false;

                            refValue = 0;
                            iDummyRefvalue = 0;
                            byteArrCopy = null;
                            bytefileStream = null;
                            byteBinaryReader = null;
                            // A zero row reference means the table has no rows; the method returns
                            // true with _7CRows left unset.
                            if (p_contItemObj._7CHeader.Index2Offset_Or_HnidRows == 0)
                                return true;

                            // This overwrites MapPageNo and MapRecordNo, the same fields
                            // readMappingRecord reads, so after this call the item's map location
                            // points at the row data.
                            readRefValue(p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, ref p_contItemObj.MapPageNo, ref p_contItemObj.MapRecordNo);

                            // When the low five bits are all set, the reference is a key into
                            // ListDNodesItemsData and that entry's raw bytes are the rows; a
                            // missing entry returns false.
                            if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x1f) == 0x1f)
                            {
                                MessageItem.ListDNodeItem listDNodeItemObj;
                                if (p_contItemObj.ListDNodesItemsData.TryGetValue(p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, out listDNodeItemObj))
                                {
                                    byteArrCopy = listDNodeItemObj.RawData;
                                }
                                else
                                    return false;                                

                            }
                            else if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x1f) != 0x1f && p_contItemObj.MapPageNo >= 0 && p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count && p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count)
                            {
                                // Otherwise the rows are a record inside a page, bounded by its
                                // own offset and the next record's offset.
                                if (p_contItemObj.MapRecordNo >= 0 && p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                                {
                                    iActualDataSize = 0; iOffsetBegin = 0; iOffsetEnd = 0;

                                    iOffsetBegin = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                                    // For the last record iOffsetEnd stays 0, so the size comes
                                    // out negative and the check below returns false.
                                    if (p_contItemObj.MapRecordNo + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                                        iOffsetEnd = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];

                                    // Example: record offsets 0x40 and 0x100 give 192 bytes of row
                                    // data.
                                    iActualDataSize = iOffsetEnd - iOffsetBegin;

                                    // An empty record, or one that runs past the end of the page,
                                    // rejects the table.
                                    if (iActualDataSize <= 0 || (iOffsetBegin + iActualDataSize) > ((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo]).Length)
                                        return false;

                                    byteArrCopy = new byte[iActualDataSize];

                                    Array.Copy((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo], (int)iOffsetBegin, byteArrCopy, 0, iActualDataSize);
                                }
                            }
                            else
                                return false;

                        }

                    }
                }
                // An empty row block returns false; a null one makes the next line throw, which
                // the catch turns into false.
                if (byteArrCopy != null && byteArrCopy.Length <= 0)
                    return false;

                bytefileStream = new MemoryStream(byteArrCopy);
                byteBinaryReader = new BinaryReader(bytefileStream);

                // The row count is the row-data length divided by the row size rgib[3]. For 300
                // bytes and a row size of 60 that gives 5 rows, and a trailing partial row is
                // dropped.
                iEntryCount = byteArrCopy.Length / p_contItemObj._7CHeader.rgib[3];
                p_contItemObj._7CRows = new ArrayList();
                ArrayList _7CDataElementsArrayList = p_contItemObj._7CRows;

                for (int j = 0; j < iEntryCount; j++)
                {
                    ArrayList _7CDataElementArray = new ArrayList();
                    foreach (object obj7C in p_contItemObj._7CColumns)
                    {
                        MessageItem._7CCol_Or_TCOLDESC selectedCol = (MessageItem._7CCol_Or_TCOLDESC)obj7C;

                        // A cell sits at its column offset plus the row's start. For row 2, column
                        // offset 12 and row size 60, the read starts at byte 132.
                        bytefileStream.Seek((selectedCol.DataOffset + (j * p_contItemObj._7CHeader.rgib[3])), SeekOrigin.Begin);
                        MessageItem._7CDataElement DataElementObj = new MessageItem._7CDataElement();

                        DataElementObj.RefType = selectedCol.RefType;
                        DataElementObj.ItemType = selectedCol.ItemType;
                        // Data starts as an empty array, so an element whose reference cannot be
                        // resolved still has a non-null array.
                        DataElementObj.Data = new byte[0];

                        // Columns of size zero are skipped and add no element, so a row can hold
                        // fewer elements than _7CColumns.
                        if (selectedCol.Size <= 0)
                            continue;

                        // For these types the cell holds a 4-byte reference rather than the value.
                        // When the referenced record can be found, its bytes replace the cell
                        // bytes.
                        if (DataElementObj.RefType == 0x000d || DataElementObj.RefType == 0x001e || DataElementObj.RefType == 0x001f || DataElementObj.RefType == 0x0048 || DataElementObj.RefType == 0x0102 || DataElementObj.RefType == 0x1003 || DataElementObj.RefType == 0x1006 || 
                                DataElementObj.RefType == 0x101e || DataElementObj.RefType == 0x1102)
                        {
                            iDummyRefvalue = 0;
                            refValue = 0;
                            
                            DataElementObj.Data = byteBinaryReader.ReadBytes(selectedCol.Size);
                            // The first four cell bytes are taken as the reference and split into
                            // page and record indexes; iDummyRefvalue is reused to hold the record
                            // index.
                            iDummyRefvalue = BitConverter.ToInt32(DataElementObj.Data, 0);

                            readRefValue(iDummyRefvalue, ref refValue, ref iDummyRefvalue);

                            if (refValue >= 0 && refValue < p_contItemObj.ByteArrPages.Count && refValue < p_contItemObj.PDataPages.Count)
                            {

                                tempbytefileStream = new MemoryStream((byte[])p_contItemObj.ByteArrPages[refValue]);
                                tempbyteBinaryReader = new BinaryReader(tempbytefileStream);

                                // A record is used only when a following record exists, because
                                // its size is the gap to the next offset; otherwise Data keeps the
                                // raw cell bytes.
                                if (iDummyRefvalue >= 0 && iDummyRefvalue + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray.Count)
                                {
                                    iActualDataSize = 0; iOffsetBegin = 0; iOffsetEnd = 0;

                                    iOffsetBegin = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray[iDummyRefvalue];

                                    iOffsetEnd = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray[iDummyRefvalue + 1];

                                    iActualDataSize = iOffsetEnd - iOffsetBegin;

                                    tempbytefileStream.Seek(iOffsetBegin, SeekOrigin.Begin);
                                    DataElementObj.Data = tempbyteBinaryReader.ReadBytes(iActualDataSize);
                                }
                            }

                        }
                        else if (DataElementObj.RefType == 0x0002 || DataElementObj.RefType == 0x0003 || DataElementObj.RefType == 0x0004 || DataElementObj.RefType == 0x0005 || DataElementObj.RefType == 0x0006 || DataElementObj.RefType == 0x0007 || DataElementObj.RefType == 0x000a || DataElementObj.RefType == 0x000b || DataElementObj.RefType == 0x0014 || DataElementObj.RefType == 0x0040)
                        {
                            DataElementObj.Data = byteBinaryReader.ReadBytes(selectedCol.Size);
                            if (selectedCol.Size > 8)
                            {
                                iDummyRefvalue = 0;
                                refValue = 0;
                                
                                iDummyRefvalue = BitConverter.ToInt32(DataElementObj.Data, 0);
                                readRefValue(iDummyRefvalue, ref refValue, ref iDummyRefvalue);

                                if (refValue >= 0 && refValue < p_contItemObj.ByteArrPages.Count && refValue < p_contItemObj.PDataPages.Count)
                                {
                                    tempbytefileStream = new MemoryStream((byte[])p_contItemObj.ByteArrPages[refValue]);
                                    tempbyteBinaryReader = new BinaryReader(tempbytefileStream);
                                   
                                    if (iDummyRefvalue >= 0 && iDummyRefvalue + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray.Count)
                                    {
                                        iActualDataSize = 0; iOffsetBegin = 0; iOffsetEnd = 0;
                                        iOffsetBegin = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray[iDummyRefvalue];
                                        iOffsetEnd = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[refValue]).IndexArray[iDummyRefvalue + 1];

                                        iActualDataSize = iOffsetEnd - iOffsetBegin;
                                        tempbytefileStream.Seek(iOffsetBegin, SeekOrigin.Begin);
                                        DataElementObj.Data = tempbyteBinaryReader.ReadBytes(iActualDataSize);
                                    }

                                }
                            }
                        }
                        // The element is added whether or not its reference was resolved.
                        _7CDataElementArray.Add(DataElementObj);

                    }
                    // Each row is its own list of elements, in column order.
                    _7CDataElementsArrayList.Add(_7CDataElementArray);
                }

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
        /// Parses the record at MapPageNo and MapRecordNo as a list of 8-byte entries into
        /// DataItems: a 16-bit item type, a 16-bit reference type and a 32-bit value, numbered from
        /// 0. p_iMailItemType is reset to 0 first. Each entry with item type 0x1a is then passed to
        /// getMailItemType, which can set it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readMappingRecord(ref int p_iMailItemType , ref MessageItem p_contItemObj)
        {
            int iEntries = 0;
            int iOffsetBegin = 0;
            int iOffsetEnd = 0;
            byte[] byteArrCopy = null;

            Stream bytefileStream = null;
            BinaryReader byteBinaryReader = null;

            try
            {
                // A page index outside either list returns false.
                if (p_contItemObj.MapPageNo >= 0 && p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count && p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count)
                {
                    // Record 0 is not accepted. When the record index is out of range nothing is
                    // parsed, yet the method still returns true with DataItems unchanged.
                    if (p_contItemObj.MapRecordNo > 0 && p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                    {
                        byteArrCopy = (byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo];
                        bytefileStream = new MemoryStream(byteArrCopy);
                        byteBinaryReader = new BinaryReader(bytefileStream);
                        iEntries = 0; iOffsetBegin = 0; iOffsetEnd = 0;

                        bytefileStream.Position = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                        iOffsetBegin = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];

                        // For the last record iOffsetEnd stays 0, so iEntries is zero or negative
                        // and no entries are read.
                        if (p_contItemObj.MapRecordNo + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                            iOffsetEnd = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];

                        // Each entry is 8 bytes: offsets 0x20 and 0x48 give 40 bytes, which is 5
                        // entries.
                        iEntries = (iOffsetEnd - iOffsetBegin) / 8;
                        // DataItems is replaced, so entries from an earlier call are dropped.
                        p_contItemObj.DataItems = new ArrayList();

                        p_iMailItemType = 0;

                        for (int i = 0; i < iEntries; i++)
                        {
                            MessageItem.listdata ldataObj = new MessageItem.listdata();
                            // ItemNo is the entry's position in the record, masked to 16 bits.
                            ldataObj.ItemNo = (Int16)(i & 0xFFFF);
                            ldataObj.ItemType = (Int16)(byteBinaryReader.ReadInt16() & 0xFFFF);
                            ldataObj.RefType = (Int16)(byteBinaryReader.ReadInt16() & 0xFFFF);
                            ldataObj.RefValue = (Int32)(byteBinaryReader.ReadInt32() & 0xFFFFFFFF);
                            p_contItemObj.DataItems.Add(ldataObj);

                            // Entries with item type 0x1a go to getMailItemType, so with several
                            // of them the last one processed decides p_iMailItemType.
                            if (ldataObj.ItemType == 0x1a)
                            {
                                getMailItemType(ref p_iMailItemType , ref p_contItemObj,ref ldataObj);
                            }
                        }
                    }
                }
                else
                    return false;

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
        /// Converts one property entry into a value according to its reference type. Types 2, 3 and
        /// 10 give the inline RefValue as a decimal string; 4 reinterprets its bits as a float; 11
        /// tests the low bit. Wider and variable types are fetched through the helpers, types 13
        /// and 258 give a byte array, and any other type with bit 4096 set is read as a
        /// multi-value. An unlisted type leaves p_Value null, and an exception sets it to an empty
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void getItemValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data
            , ref object p_Value)
        {
            string sTemp = string.Empty;
            p_Value = null;

            try
            {
                  switch(p_data.RefType)
                    {
                        case 2:
                            p_Value = p_data.RefValue.ToString();
                            break;

                        case 3:
                            p_Value = p_data.RefValue.ToString();
                            break;
                        case 4:
                            // The 32 bits are reinterpreted as a single-precision number, so
                            // 0x3F800000 gives "1".
                            sTemp = BitConverter.ToSingle(BitConverter.GetBytes((Int32)p_data.RefValue), 0).ToString();
                            p_Value = sTemp;
                            break;
                        case 5:
                            getFloatDoubleValue(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 6:
                            getInt64Value(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 7:
                            getTimeAppValue(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 10:
                            p_Value = p_data.RefValue.ToString();
                            break;
                        case 11:
                            // Only bit 0 counts, so both 0x00000001 and 0x00000101 give "1".
                            if ((p_data.RefValue & 1) == 1)
                                sTemp = "1";
                            else
                                sTemp = "0";
                            p_Value = sTemp;
                            break;
                        case 20:
                            getUInt64Value(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 30:
                            getStringValue(ref p_contItemObj, ref p_data, ref sTemp);
                            // Trailing null characters are removed from the string that was read.
                            sTemp = sTemp.TrimEnd(new char[] { '\0' });
                            p_Value = sTemp;
                            break;
                        case 31:
                            getUnicodeStringValue(ref p_contItemObj, ref p_data, ref sTemp);
                            sTemp = sTemp.TrimEnd(new char[] { '\0' });
                            p_Value = sTemp;
                            break;
                        case 64:
                            getSystemTimeValue(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 72:
                            getGUIDValue(ref p_contItemObj, ref p_data, ref sTemp);
                            p_Value = sTemp;
                            break;
                        case 258:
                        case 13:
                            // Both types return the bytes filled in by getBinaryValue, starting
                            // from an empty array.
                            byte[] temp = new byte[0];
                            getBinaryValue(ref p_contItemObj, ref p_data, ref temp);
                            p_Value = temp;
                            break;

                        default:
                            // Bit 4096 (0x1000) marks a multi-value type, for example 0x101F; any
                            // other unlisted type leaves p_Value null.
                            if ((p_data.RefType & 4096) == 4096)
                            {
                                getMultiValue(ref p_contItemObj, ref p_data, ref sTemp);
                                sTemp = sTemp.TrimEnd(new char[] { '\0' });
                                p_Value = sTemp;
                            }
                            break;
                    }
                
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                p_Value = string.Empty;
            }
        }

        /// <summary>
        /// Locates the stored bytes for an entry's RefValue. When the low four bits are all set,
        /// the bytes come from ListDNodesItemsData and are placed in Data along with ItemSize.
        /// Otherwise the reference is split into page and record, and PageNo, BeginOffset and
        /// ItemSize describe where the value sits in ByteArrPages without copying it. A zero
        /// reference sets Data to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readRefValuefull(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data)
        {

            try
            {
                
                    // Low four bits all set, as in 0x2F or 0x8F, selects the list-node store.
                    if ((p_data.RefValue & 0xf) == 0xf)
                    {
                        MessageItem.ListDNodeItem listDNodeItemObj;
                        listDNodeItemObj = new MessageItem.ListDNodeItem();

                        if (p_contItemObj.ListDNodesItemsData != null && p_contItemObj.ListDNodesItemsData.TryGetValue(p_data.RefValue, out listDNodeItemObj))
                        {
                            // ItemSize is reset to 0, so a found entry with no raw data reports
                            // size 0 and leaves Data unchanged.
                            p_data.ItemSize = 0;
                            if (listDNodeItemObj.RawData != null)
                            {
                                p_data.ItemSize = listDNodeItemObj.RawData.Length;
                                p_data.Data = listDNodeItemObj.RawData;
                            }
                        }

                    }
                    else if (p_data.RefValue != 0)
                    {
                        int iPgNo = -1;
                        int iRecNo = -1;

                        int iOffstStart = 0;
                        int iOffstEnd = 0;

                        readRefValue(p_data.RefValue, ref iPgNo, ref iRecNo);

                        // PageNo is updated only when the page index is in range; otherwise it
                        // keeps its previous value while BeginOffset is set to 0.
                        if (iPgNo >= 0 && iPgNo < p_contItemObj.PDataPages.Count)
                        {
                            if (iRecNo >= 0 && iRecNo < ((MessageItem.PageData)p_contItemObj.PDataPages[iPgNo]).IndexArray.Count)
                            {
                                iOffstStart = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[iPgNo]).IndexArray[iRecNo];
                                // Start and end begin equal, so a last record with no following
                                // offset gets size 0.
                                iOffstEnd = iOffstStart;
                                if (iRecNo + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[iPgNo]).IndexArray.Count)
                                    iOffstEnd = (Int32)((MessageItem.PageData)p_contItemObj.PDataPages[iPgNo]).IndexArray[iRecNo + 1];
                            }
                            p_data.PageNo = (short)iPgNo;
                        }
                        p_data.BeginOffset = iOffstStart;
                        // Example: offsets 0x30 and 0x38 give an ItemSize of 8.
                        if (iOffstEnd > iOffstStart)
                            p_data.ItemSize = iOffstEnd - iOffstStart;
                        else
                            p_data.ItemSize = 0;
                    }
                    else
                    {
                        // Data is cleared only for a zero reference; the page branch leaves Data
                        // as it was, and the getters read from the page only when Data is null.
                        p_data.Data = null;
                    }
             }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

        }

        /// <summary>
        /// Reads an 8-byte double at the page position found by readRefValuefull and returns it as
        /// a string. If the value was delivered in Data, or the position fails the bounds test, the
        /// result is "0".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getFloatDoubleValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {

                double dataValue = 0.0;
                p_strValue = string.Empty;

                readRefValuefull(ref p_contItemObj ,ref p_data);
                // Only the page path is read here; a value delivered in Data leaves dataValue at
                // 0.
                if (p_data.Data == null)
                {
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                        if (p_data.BeginOffset >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                            dataValue = BitConverter.ToDouble(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (Int32)(p_data.BeginOffset));

                }
                // On an exception p_strValue keeps the empty string set above.
                p_strValue = dataValue.ToString();
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

        }

        /// <summary>
        /// Reads an 8-byte signed integer at the page position found by readRefValuefull and
        /// returns it as a decimal string, or "0" when nothing was read from the page.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {

                Int64 dataValue = 0;

                readRefValuefull(ref p_contItemObj ,ref p_data);
                // Only the page path is read; when readRefValuefull filled Data instead, the
                // string stays "0".
                if (p_data.Data == null)
                {
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                        if (p_data.BeginOffset >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                            dataValue = BitConverter.ToInt64(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (Int32)(p_data.BeginOffset));

                }
                p_strValue = dataValue.ToString();
            }
            catch (Exception ex)
            {
                // p_strValue is not cleared at the start, so on an exception it keeps whatever the
                // caller passed in.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

        }

        /// <summary>
        /// Reads an 8-byte application time and shows it as a date; the value is a double
        /// counting days from 30 December 1899.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getTimeAppValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {

                // The bytes are read as an Int64 and then reinterpreted with Int64BitsToDouble,
                // which keeps the exact bit pattern of the stored double.
                Int64 dataValue = 0;

                readRefValuefull( ref p_contItemObj ,ref p_data);
                if (p_data.Data == null)
                {
                    // The bounds test matches the other getters, so an offset of 100 needs a page
                    // longer than 108 bytes.
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                        if (p_data.BeginOffset >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                        {
                            dataValue = BitConverter.ToInt64(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (Int32)(p_data.BeginOffset));
                        }
                }
                // When nothing could be read the value is 0, which gives midnight of 30 December
                // 1899; a value outside the supported range throws and leaves the string empty.
                DateTime dtv = DateTime.FromOADate(BitConverter.Int64BitsToDouble(dataValue));
                p_strValue = dtv.ToString();
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads an 8-byte unsigned integer at the page position found by readRefValuefull. Values
        /// above Int64.MaxValue print in full: eight 0xFF bytes give 18446744073709551615.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getUInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                UInt64 dataValue = 0;

                readRefValuefull( ref p_contItemObj ,ref p_data);
                // As in the other getters, a value delivered in Data is not parsed, and the result
                // is "0".
                if (p_data.Data == null )
                {
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                        if (p_data.BeginOffset >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                        {
                        dataValue = BitConverter.ToUInt64(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (Int32)(p_data.BeginOffset));
                        }

                }
                p_strValue = dataValue.ToString();
            }
            catch (Exception ex)
            {
                // p_strValue is not cleared at the start, so on an exception it keeps the caller's
                // value.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

        }
    }
}
