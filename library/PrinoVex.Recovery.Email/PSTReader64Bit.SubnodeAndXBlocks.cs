/*
 * Reads the tables that list a node's child blocks, from a byte buffer, a caller's reader or the
 * shared file stream, and records what they resolve to on a MessageItem. Subnode tables fill
 * SINodes and hand each resolved entry to a leaf reader. Block tables fill DescIDNodes, then
 * ByteArrPages with each block's decrypted bytes, then PDataPages, and finish with
 * readMappingRecord. Each table starts with an 8-byte header (two 16-bit values, then a 32-bit
 * value), followed by fixed-size entries. Every ID these methods read themselves is masked with
 * 0x7FFFFFFFFFFFFFFE and resolved with TryGetValue; when m_iScanType is 1, FindRecord or
 * SearchRecord runs on it first. The file-based methods share m_fileStream and m_BinaryReader, so
 * they Seek before each read, and exceptions caught in their try blocks are logged to m_objLogFile
 * rather than rethrown.
 */
using System;

namespace PrinoVex.Recovery.Email
{
    #region Memory Bufffer Based Functions

    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Parses a subnode intermediate table held in p_bytArrBuffer and reads every leaf block it
        /// can resolve into p_contTblObj. NoInlining keeps this method as its own frame, so the
        /// stack traces logged below name it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock_Buffer(ref byte[] p_bytArrBuffer, ref MessageItem p_contTblObj)
        {
            System.IO.MemoryStream objStream = null;
            System.IO.BinaryReader objBinaryReader = null;
            try
            {
                int iSignature = 0;
                int iCount = 0;
                int iReserved = 0;
                int iCounter = 0;
                BTreeIndexLeafNodeBase objFileEntry = null;
                bool bStatus = false;
                SubnodeIntermediateEntry objSIEntry;
                BTreeIndexLeafNode objBTLeafNode;
                try
                {
                    // The header is 8 bytes: a 16-bit value, the 16-bit entry count, then 4 more
                    // bytes, so entries begin at buffer offset 8.
                    objStream = new System.IO.MemoryStream(p_bytArrBuffer);
                    objBinaryReader = new System.IO.BinaryReader(objStream);
                    iSignature = (int)objBinaryReader.ReadUInt16();
                    iCount = (int)objBinaryReader.ReadUInt16();
                    iReserved = objBinaryReader.ReadInt32();
                    iCounter = 0;
                    objFileEntry = null;
                    // SINodes is created only when missing, so entries from earlier calls on the
                    // same item are kept and appended to.
                    if (null == p_contTblObj.SINodes) p_contTblObj.SINodes = new System.Collections.ArrayList();
                    bStatus = false;

                    try
                    {
                        byte[] bytArrBuffer = null;
                        iCounter = 0;
                        while (iCounter < iCount)
                        {
                            // Each entry is 16 bytes. With a 40-byte buffer and a count of 3,
                            // entries at 8 and 24 are read (24 + 16 = 40 is not past the end), and
                            // the loop stops at 40 because 40 + 16 > 40.
                            if (objStream.Position + 16 > objStream.Length) { break; }
                            objSIEntry = new SubnodeIntermediateEntry();
                            objSIEntry.Id = objBinaryReader.ReadInt64();
                            objSIEntry.DescID = objBinaryReader.ReadInt64();
                            // The mask clears the top bit and the lowest bit, so 0x25 becomes 0x24
                            // and the ID can never be negative.
                            objSIEntry.DescID = objSIEntry.DescID & 0x7FFFFFFFFFFFFFFE;
                            // When m_iScanType is 1, FindRecord runs with the masked ID before the
                            // lookup below; its result is not read here.
                            if (1 == m_iScanType) { FindRecord(objSIEntry.DescID, 0); }
                            // An ID of zero after masking is treated as unresolved without calling
                            // TryGetValue.
                            if (objSIEntry.DescID > 0) bStatus = TryGetValue(objSIEntry.DescID, out objFileEntry); else bStatus = false;

                            if (bStatus)
                            {
                                // Only entries that resolve are recorded, and each is added before
                                // its leaf block is read, so it stays in SINodes even if that read
                                // throws.
                                p_contTblObj.SINodes.Add(objSIEntry);
                                // The leaf block's bytes go into their own array, so the nested
                                // read does not move objStream, and the loop continues at the next
                                // entry.
                                getBuffer(objFileEntry.Offset, objFileEntry.Size, out bytArrBuffer);
                                objBTLeafNode = (BTreeIndexLeafNode)objFileEntry;
                                readSubnodeLeafBlock_Buffer(ref bytArrBuffer, ref p_contTblObj);
                                bytArrBuffer = null;
                            }
                            iCounter++;
                        }
                        bytArrBuffer = null;
                    }
                    catch (Exception objException)
                    {
                        // An exception ends the loop here; entries already added to SINodes and
                        // leaf data already read stay on p_contTblObj.
                        m_objLogFile.Fatal(objException.Message);
                        m_objLogFile.Fatal(objException.StackTrace);
                    }
                }
                catch (Exception objException)
                {
                    m_objLogFile.Fatal(objException.Message);
                    m_objLogFile.Fatal(objException.StackTrace);
                }
            }
            finally
            {
                // Closing the reader before the stream releases both whichever try block exited.
                if (null != objBinaryReader) { objBinaryReader.Close(); objBinaryReader = null; }
                if (null != objStream) { objStream.Close(); objStream = null; }
                // p_bytArrBuffer is passed by ref, so the caller's variable is also set to null
                // after parsing.
                p_bytArrBuffer = null;
            }
        }

        /// <summary>
        /// Same parse as the byte-array overload, but it reads from the caller's reader starting at
        /// its current position, not at zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock_Buffer(ref System.IO.BinaryReader p_BinaryReader, ref MessageItem p_contTblObj)
        {
            try
            {
                int iSignature = 0;
                int iCount = 0;
                int iCounter = 0;
                BTreeIndexLeafNodeBase objFileEntry = null;
                bool bStatus = false;
                SubnodeIntermediateEntry objSIEntry;
                BTreeIndexLeafNode objBTLeafNode;
                try
                {
                    iSignature = (int)p_BinaryReader.ReadUInt16();
                    iCount = (int)p_BinaryReader.ReadUInt16();
                    // The 4 header bytes after the count are skipped by moving the position
                    // instead of being read.
                    p_BinaryReader.BaseStream.Position = p_BinaryReader.BaseStream.Position + 4;

                    iCounter = 0;
                    objFileEntry = null;
                    if (null == p_contTblObj.SINodes) p_contTblObj.SINodes = new System.Collections.ArrayList();
                    bStatus = false;

                    try
                    {
                        byte[] bytArrBuffer = null;
                        iCounter = 0;
                        while (iCounter < iCount)
                        {
                            // A whole 16-byte entry must remain before the base stream's end, or
                            // the loop stops early.
                            if (p_BinaryReader.BaseStream.Position + 16 > p_BinaryReader.BaseStream.Length) { break; }
                            objSIEntry = new SubnodeIntermediateEntry();
                            objSIEntry.Id = p_BinaryReader.ReadInt64();
                            objSIEntry.DescID = p_BinaryReader.ReadInt64();
                            objSIEntry.DescID = objSIEntry.DescID & 0x7FFFFFFFFFFFFFFE;
                            if (1 == m_iScanType) { FindRecord(objSIEntry.DescID, 0); }
                            if (objSIEntry.DescID > 0) bStatus = TryGetValue(objSIEntry.DescID, out objFileEntry); else bStatus = false;

                            if (bStatus)
                            {
                                p_contTblObj.SINodes.Add(objSIEntry);
                                getBuffer(objFileEntry.Offset, objFileEntry.Size, out bytArrBuffer);
                                objBTLeafNode = (BTreeIndexLeafNode)objFileEntry;
                                readSubnodeLeafBlock_Buffer(ref bytArrBuffer, ref p_contTblObj);
                                bytArrBuffer = null;
                            }
                            iCounter++;
                        }
                        bytArrBuffer = null;
                    }
                    catch (Exception objException)
                    {
                        m_objLogFile.Fatal(objException.Message);
                        m_objLogFile.Fatal(objException.StackTrace);
                    }
                }
                catch (Exception objException)
                {
                    m_objLogFile.Fatal(objException.Message);
                    m_objLogFile.Fatal(objException.StackTrace);
                }
            }
            finally
            {
                // The caller's stream is always rewound to 0 on exit, whatever position it had on
                // entry or reached in the loop.
                p_BinaryReader.BaseStream.Position = 0;
            }
        }

        /// <summary>
        /// File-based form: reads the intermediate table at p_LIDNode.Offset through m_fileStream
        /// and m_BinaryReader, and reads each resolved leaf with readSubnodeLeafBlock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock(ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            // These header reads sit outside the try block, so a failed seek or a short read here
            // reaches the caller instead of being logged.
            m_fileStream.Seek(p_LIDNode.Offset, System.IO.SeekOrigin.Begin);
            int iSignature = (int)m_BinaryReader.ReadUInt16();
            int iCount = (int)m_BinaryReader.ReadUInt16();
            int iReserved = m_BinaryReader.ReadInt32();
            int iCounter = 0;
            BTreeIndexLeafNodeBase objFileEntry = null;
            if (null == p_contTblObj.SINodes) p_contTblObj.SINodes = new System.Collections.ArrayList();
            System.Collections.ArrayList objLstSINodes = p_contTblObj.SINodes;
            bool bStatus = false;
            try
            {
                // lEntryOffset tracks the next 16-byte entry by itself, independent of where the
                // shared stream is left.
                long lEntryOffset = p_LIDNode.Offset + 8;
                iCounter = 0;
                // The strict comparison needs more than 16 bytes left before fileSize. With an
                // offset of 100 and 16 entries, the last entry at 332 is read only if fileSize is
                // above 348.
                while (iCounter < iCount && lEntryOffset + 16 < fileSize)
                {
                    // Seeking on every pass puts the shared stream back on the table after
                    // readSubnodeLeafBlock may have read elsewhere in it.
                    m_fileStream.Seek(lEntryOffset, System.IO.SeekOrigin.Begin);
                    SubnodeIntermediateEntry objSIEntry = new SubnodeIntermediateEntry();
                    // FileOffset records where this entry sits in the file, taken before its two
                    // 64-bit fields are read.
                    objSIEntry.FileOffset = m_fileStream.Position;
                    objSIEntry.Id = m_BinaryReader.ReadInt64();
                    objSIEntry.DescID = m_BinaryReader.ReadInt64();
                    objSIEntry.DescID = objSIEntry.DescID & 0x7FFFFFFFFFFFFFFE;
                    lEntryOffset += 16;
                    // Unlike the buffer overloads, this path calls SearchRecord from
                    // m_BrefBlockBTreeRootNode when m_iScanType is 1.
                    if (1 == m_iScanType) { SearchRecord(objSIEntry.DescID, m_BrefBlockBTreeRootNode); }
                    if (objSIEntry.DescID > 0) bStatus = TryGetValue(objSIEntry.DescID, out objFileEntry); else bStatus = false;

                    if (bStatus)
                    {
                        objLstSINodes.Add(objSIEntry);
                        // A new BTreeIndexLeafNode is built from the looked-up entry and the
                        // masked ID and passed to readSubnodeLeafBlock, which takes it by ref.
                        BTreeIndexLeafNode objLeafNode = new BTreeIndexLeafNode(objFileEntry, objSIEntry.DescID);
                        readSubnodeLeafBlock(ref objLeafNode, ref p_contTblObj);
                    }
                    iCounter++;
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Fatal(objException.Message);
                m_objLogFile.Fatal(objException.StackTrace);
            }
        }

        /// <summary>
        /// Two-level buffer form: p_bytArrXXBlk lists child tables, and each child lists data
        /// blocks. It returns true only when every block is read, decoded, parsed by
        /// readPageMetaData, and readMappingRecord succeeds.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXXBlock_Buffer(ref byte[] p_bytArrXXBlk, ref Int32 p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bStatus = false;

            // A null or empty buffer returns false without touching p_contItemObj.
            if (null == p_bytArrXXBlk || 0 == p_bytArrXXBlk.Length) { return bStatus; }

            byte[] bytBuffer = null;
            BTreeIndexLeafNode objTempIndexNode;

            System.Collections.ArrayList objLstTempIndexNodes = null;
            int iCount = 0;
            int iTotalBlockCount = 0;
            uint iBlockSize = 0;
            uint iBlockTotalSize = 0;
            int iEncryptionType = 0;
            int iEncryptionTypeAttachment = 0;

            try
            {
                objLstTempIndexNodes = new System.Collections.ArrayList();
                // readXXBlockFromBuffer fills the list of child table nodes and the size field;
                // when it returns false, nothing else runs and the result stays false.
                if (readXXBlockFromBuffer(p_bytArrXXBlk, ref objLstTempIndexNodes, ref iBlockSize))
                {
                    // Size takes the top table's size field before iBlockSize is reused for the
                    // child tables below.
                    p_contItemObj.Size = (int)iBlockSize;
                    p_bytArrXXBlk = null;

                    // DescIDNodes is always replaced here, so block references from an earlier
                    // call are dropped.
                    p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
                    iTotalBlockCount = 0;
                    iBlockTotalSize = 0;
                    foreach (BTreeIndexLeafNode objIndexNode in objLstTempIndexNodes)
                    {
                        getBuffer(objIndexNode.Offset, objIndexNode.Size, out bytBuffer);
                        // Each child's block references are appended to DescIDNodes and its count
                        // is added, so children of 3 and 2 entries give iTotalBlockCount 5. A
                        // child that fails to parse stops the loop, and later children are not
                        // read.
                        if (readXBlockFromBuffer(bytBuffer, ref p_contItemObj.DescIDNodes, ref iCount, ref iBlockSize, ref iEncryptionTypeAttachment))
                        {
                            iTotalBlockCount += iCount;
                            iBlockTotalSize += iBlockSize;
                        }
                        else { break; }
                        bytBuffer = null;
                    }
                    bytBuffer = null;

                    // The result is false unless the number of block references gathered equals
                    // the sum of the counts the children reported.
                    if (null != p_contItemObj.DescIDNodes && p_contItemObj.DescIDNodes.Count != iTotalBlockCount) { bStatus = false; }
                    else
                    {
                        if (null != p_contItemObj.DescIDNodes && p_contItemObj.DescIDNodes.Count >= 1)
                        {
                            bytBuffer = null;
                            // The encryption type is taken only from the first block and then
                            // applied to every block.
                            objTempIndexNode = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];
                            getBuffer(objTempIndexNode.Offset, objTempIndexNode.Size, out bytBuffer);
                            getEncryptionType_Buffer(ref bytBuffer, ref iEncryptionType, ref objTempIndexNode);

                            // Only types 0, 1, 2, 8, 9 and 10 go on; any other type leaves the
                            // result false.
                            if (1 == iEncryptionType || 2 == iEncryptionType || 0 == iEncryptionType ||
                                9 == iEncryptionType || 10 == iEncryptionType || 8 == iEncryptionType)
                            {
                                if (null == p_contItemObj.ByteArrPages) p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                                if (iTotalBlockCount == p_contItemObj.DescIDNodes.Count)
                                {
                                    bytBuffer = null;
                                    foreach (BTreeIndexLeafNode objBlock in p_contItemObj.DescIDNodes)
                                    {
                                        getBuffer(objBlock.Offset, objBlock.Size, out bytBuffer);
                                        // Types 1 and 9 go through DecryptCompressibleBlk and
                                        // types 2 and 10 through DecryptStrongBlk; types 0 and 8
                                        // are stored as read.
                                        switch (iEncryptionType)
                                        {
                                            case 1:
                                            case 9:
                                                DecryptCompressibleBlk(ref bytBuffer, objBlock.Size);
                                                break;
                                            case 2:
                                            case 10:
                                                DecryptStrongBlk(objBlock.Id, objBlock.Size, ref bytBuffer);
                                                break;
                                        }
                                        // Pages are added in DescIDNodes order, so page index i
                                        // matches block i.
                                        p_contItemObj.ByteArrPages.Add(bytBuffer);
                                        bytBuffer = null;
                                    }
                                }
                                // ByteArrPages is reused when it already exists, so this equality
                                // holds only if the list started empty or absent. On a mismatch,
                                // no page data is parsed and the result stays false.
                                if (p_contItemObj.ByteArrPages.Count == iTotalBlockCount)
                                {
                                    // PDataPages is replaced with a new list before the pages are
                                    // parsed by index.
                                    p_contItemObj.PDataPages = new System.Collections.ArrayList();
                                    for (int index = 0; index < p_contItemObj.ByteArrPages.Count; index++)
                                    {
                                        // The first page that fails to parse returns false at
                                        // once; the finally block still runs.
                                        if (!readPageMetaData(index, ref p_contItemObj)) { return false; }
                                    }
                                    // The overall result is the result of readMappingRecord, which
                                    // runs only after every page has parsed.
                                    if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) { bStatus = false; }
                                    else { bStatus = true; }
                                }
                            }
                            else { bStatus = false; }
                        }
                        else { bStatus = false; }
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Fatal(objException.Message);
                m_objLogFile.Fatal(objException.StackTrace);
                bStatus = false;
            }
            finally
            {
                bytBuffer = null;
            }
            return bStatus;
        }

        /// <summary>
        /// Two-level form reading either through m_fileStream or through a buffer from getBuffer:
        /// it resolves the child tables, then each child's block IDs, then reads and decodes the
        /// blocks.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXXBlock(ref Int32 p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase objIndexNode;
            BTreeIndexLeafNodeBase objIndexNodeTemp;
            BTreeIndexLeafNode objTempIndexNode;
            System.Collections.ArrayList objLstTempIndexNodes = null;
            System.Collections.ArrayList objLstXBlocks = null;
            int iSignature = 0;
            int iCount = 0;
            int iTotalBlockCount = 0;
            uint iBlockSize = 0;
            uint iBlockTotalSize = 0;
            long lDescID = 0;
            int iCounter = 0;
            int iEncryptionType = 0;
            int iEncryptionTypeAttchment = 0;
            byte[] bytBuffer = null;
            System.IO.MemoryStream objStream = null;
            System.IO.BinaryReader objBinaryReader = null;
            try
            {
                // A non-null m_fileStream selects direct file reads; otherwise the table's bytes
                // come from getBuffer and are read through a local MemoryStream.
                if (null != m_fileStream)
                {
                    m_fileStream.Seek(p_IndexNodeObj.Offset, System.IO.SeekOrigin.Begin);
                    iSignature = (int)m_BinaryReader.ReadUInt16();
                    iCount = (int)m_BinaryReader.ReadUInt16();
                    iBlockSize = m_BinaryReader.ReadUInt32();
                }
                else
                {
                    getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out bytBuffer);
                    objStream = new System.IO.MemoryStream(bytBuffer);
                    objBinaryReader = new System.IO.BinaryReader(objStream);
                    iSignature = (int)objBinaryReader.ReadUInt16();
                    iCount = (int)objBinaryReader.ReadUInt16();
                    iBlockSize = objBinaryReader.ReadUInt32();
                }
                // Size is set from the top table's 32-bit size field, whichever source it was read
                // from.
                p_contItemObj.Size = (int)iBlockSize;

                objLstTempIndexNodes = new System.Collections.ArrayList();
                // Child IDs begin 8 bytes past the header start in both sources.
                if (null != m_fileStream) { m_fileStream.Seek(p_IndexNodeObj.Offset + 8, System.IO.SeekOrigin.Begin); }
                else { objStream.Seek(8, System.IO.SeekOrigin.Begin); }
                if (null != m_fileStream)
                {
                    iCounter = 0;
                    while (iCounter < iCount)
                    {
                        // The file branch stops once the position plus 8 reaches the stream
                        // length; the buffer branch below stops only when 8 bytes would pass the
                        // end.
                        if (m_fileStream.Position + 8 >= m_fileStream.Length) { break; }
                        lDescID = 0;
                        objIndexNodeTemp = new BTreeIndexLeafNode();
                        lDescID = m_BinaryReader.ReadInt64();
                        lDescID &= 0x7FFFFFFFFFFFFFFE;
                        if (1 == m_iScanType) { SearchRecord(lDescID, m_BrefBlockBTreeRootNode); }
                        // The first ID that is zero or does not resolve ends the loop, so the list
                        // holds only a leading run of resolved children.
                        if ((lDescID > 0) && (TryGetValue(lDescID, out objIndexNodeTemp))) { objLstTempIndexNodes.Add(objIndexNodeTemp); }
                        else { break; }
                        iCounter++;
                    }
                }
                else
                {
                    iCounter = 0;
                    while (iCounter < iCount)
                    {
                        if (objStream.Position + 8 > objStream.Length) { break; }
                        lDescID = 0;
                        objIndexNodeTemp = new BTreeIndexLeafNode();
                        lDescID = objBinaryReader.ReadInt64();
                        lDescID &= 0x7FFFFFFFFFFFFFFE;
                        if (1 == m_iScanType) { SearchRecord(lDescID, m_BrefBlockBTreeRootNode); }
                        if ((lDescID > 0) && (TryGetValue(lDescID, out objIndexNodeTemp))) { objLstTempIndexNodes.Add(objIndexNodeTemp); }
                        else { break; }
                        iCounter++;
                    }
                }
                // Unless every child named in the header resolved, the method returns false before
                // any block is read.
                if (null != objLstTempIndexNodes && objLstTempIndexNodes.Count != iCount) { return false; }

                p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
                objLstXBlocks = p_contItemObj.DescIDNodes;
                iTotalBlockCount = 0;
                iBlockTotalSize = 0;
                foreach (BTreeIndexLeafNode objBTreeIndexNode in objLstTempIndexNodes)
                {
                    // Each child header is read through m_fileStream in both modes.
                    m_fileStream.Seek(objBTreeIndexNode.Offset, System.IO.SeekOrigin.Begin);
                    iSignature = (int)m_BinaryReader.ReadUInt16();
                    iCount = (int)m_BinaryReader.ReadUInt16();
                    iBlockSize = m_BinaryReader.ReadUInt32();
                    // The child's count is added before its encryption check, so a child skipped
                    // below makes the total check at the end fail.
                    iTotalBlockCount += iCount;
                    iBlockTotalSize = iBlockTotalSize + iBlockSize;
                    objIndexNode = objBTreeIndexNode;
                    objTempIndexNode = (BTreeIndexLeafNode)objIndexNode;
                    // When getEncryptionType returns false for a child, its block IDs are not read
                    // and the loop moves to the next child.
                    if (!getEncryptionType(ref iEncryptionTypeAttchment, ref objTempIndexNode))
                    {
                        continue;
                    }
                    else
                    {
                        // Only a child whose reported type is 3 has its block IDs read; for any
                        // other value it adds to the total but contributes no blocks.
                        if (3 == iEncryptionTypeAttchment)
                        {
                            // Block IDs start 8 bytes past the child's header, and iCounter is
                            // reset because it was used by the earlier loop.
                            m_fileStream.Seek(objBTreeIndexNode.Offset + 8, System.IO.SeekOrigin.Begin);
                            iCounter = 0;
                            while (iCounter < iCount)
                            {
                                if (m_fileStream.Position + 8 >= fileSize) { break; }
                                lDescID = 0;
                                objIndexNode = new BTreeIndexLeafNodeBase();
                                lDescID = m_BinaryReader.ReadInt64();
                                lDescID &= 0x7FFFFFFFFFFFFFFE;
                                if (1 == m_iScanType) { SearchRecord(lDescID, m_BrefBlockBTreeRootNode); }
                                // Unlike readXBlock, the looked-up entry itself is added, not a
                                // new node built with the ID.
                                if ((lDescID > 0) && (TryGetValue(lDescID, out objIndexNode))) { objLstXBlocks.Add(objIndexNode); }
                                else { break; }
                                iCounter++;
                            }
                        }
                    }
                }
                // Every child's count must be matched by resolved block IDs; one short child makes
                // the whole read fail.
                if (null != objLstXBlocks && objLstXBlocks.Count != iTotalBlockCount) { return false; }
                if (null != objLstXBlocks && objLstXBlocks.Count >= 1)
                {
                    // As in the buffer form, the first block decides the encryption type for all
                    // blocks.
                    objIndexNode = (BTreeIndexLeafNode)objLstXBlocks[0];
                    objTempIndexNode = (BTreeIndexLeafNode)objIndexNode;
                    getEncryptionType(ref iEncryptionType, ref objTempIndexNode);
                }
                else { return false; }

                // Only types 0, 1, 2, 8, 9 and 10 go on; any other value falls through to the
                // final return false.
                if (1 == iEncryptionType || 2 == iEncryptionType || 0 == iEncryptionType ||
                    9 == iEncryptionType || 10 == iEncryptionType || 8 == iEncryptionType)
                {
                    if (null == p_contItemObj.ByteArrPages) p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                    if (iTotalBlockCount == objLstXBlocks.Count)
                    {
                        foreach (BTreeIndexLeafNode objBlock in objLstXBlocks)
                        {
                            // decryptNodePage handles each block; the first failure stops the
                            // loop, and the page-count check below then returns false.
                            if (!decryptNodePage(iEncryptionType, objBlock, ref p_contItemObj)) { break; }
                        }
                    }
                    // Pages are counted against iTotalBlockCount, so pages already present in a
                    // reused ByteArrPages make this check fail.
                    if (p_contItemObj.ByteArrPages.Count == iTotalBlockCount)
                    {
                        p_contItemObj.PDataPages = new System.Collections.ArrayList();
                        for (int index = 0; index < p_contItemObj.ByteArrPages.Count; index++)
                        {
                            if (!readPageMetaData(index, ref p_contItemObj)) { return false; }
                        }
                        // After all pages are parsed, readMappingRecord decides the result.
                        if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) { return false; }
                        return true;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Fatal(objException.Message);
                m_objLogFile.Fatal(objException.StackTrace);
                return false;
            }
            // Reached when the encryption type is not accepted or the page count does not match.
            return false;
        }

        /// <summary>
        /// Single-level buffer form: p_bytArrXBlk lists data blocks directly, which are read,
        /// decoded, parsed and mapped as in readXXBlock_Buffer.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXBlock_Buffer(ref byte[] p_bytArrXBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool bStatus = false;
            // A null or empty table buffer returns false before DescIDNodes is touched.
            if (null == p_bytArrXBlk || 0 == p_bytArrXBlk.Length) { return bStatus; }
            byte[] bytBuffer = null;
            BTreeIndexLeafNode objTempIndexNode;

            int iTotalBlockCount = 0;
            uint iBlockSize = 0;
            int iEncryptionTypeAttachment = 0;
            int iEncryptionType = 0;
            try
            {
                // DescIDNodes is kept when it exists, and readXBlockFromBuffer appends to it.
                if (null == p_contItemObj.DescIDNodes) p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
                #region " Read XBlock "

                // iTotalBlockCount receives the block count reported by readXBlockFromBuffer; a
                // false return leaves the result false.
                if (readXBlockFromBuffer(p_bytArrXBlk, ref p_contItemObj.DescIDNodes, ref iTotalBlockCount, ref iBlockSize, ref iEncryptionTypeAttachment))
                {
                    #endregion
                    #region " Read And Decrypt Blocks "
                    if (null != p_contItemObj.DescIDNodes && p_contItemObj.DescIDNodes.Count >= 1)
                    {
                        bytBuffer = null;
                        objTempIndexNode = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];
                        getBuffer(objTempIndexNode.Offset, objTempIndexNode.Size, out bytBuffer);
                        getEncryptionType_Buffer(ref bytBuffer, ref iEncryptionType, ref objTempIndexNode);

                        if (1 == iEncryptionType || 2 == iEncryptionType || 0 == iEncryptionType ||
                            9 == iEncryptionType || 10 == iEncryptionType || 8 == iEncryptionType)
                        {
                            if (null == p_contItemObj.ByteArrPages) p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                            // If DescIDNodes held entries before this call, its count exceeds
                            // iTotalBlockCount and no block is read.
                            if (iTotalBlockCount == p_contItemObj.DescIDNodes.Count)
                            {
                                bytBuffer = null;
                                foreach (BTreeIndexLeafNode objBlock in p_contItemObj.DescIDNodes)
                                {
                                    getBuffer(objBlock.Offset, objBlock.Size, out bytBuffer);
                                    // Types 1 and 9 go through DecryptCompressibleBlk and types 2
                                    // and 10 through DecryptStrongBlk; types 0 and 8 are stored as
                                    // read.
                                    switch (iEncryptionType)
                                    {
                                        case 1:
                                        case 9:
                                            DecryptCompressibleBlk(ref bytBuffer, objBlock.Size);
                                            break;
                                        case 2:
                                        case 10:
                                            DecryptStrongBlk(objBlock.Id, objBlock.Size, ref bytBuffer);
                                            break;
                                    }
                                    p_contItemObj.ByteArrPages.Add(bytBuffer);
                                    bytBuffer = null;
                                }
                            }
                            #endregion
                            #region " Read Page Meta-data "
                            // This check compares the block references with the reported count,
                            // not the pages, so every page in ByteArrPages is parsed, including
                            // any added before this call.
                            if (iTotalBlockCount == p_contItemObj.DescIDNodes.Count)
                            {
                                // PDataPages is created only when missing, so parsed data is
                                // appended to what is already there.
                                if (null == p_contItemObj.PDataPages)
                                    p_contItemObj.PDataPages = new System.Collections.ArrayList();
                                for (int index = 0; index < p_contItemObj.ByteArrPages.Count; index++)
                                {
                                    if (!readPageMetaData(index, ref p_contItemObj)) { return false; }
                                }
                                // The result follows readMappingRecord once all pages have parsed.
                                if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) { bStatus = false; }
                                else { bStatus = true; }
                            }
                            #endregion
                        }
                        else { bStatus = false; }
                    }
                    else { bStatus = false; }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Fatal(objException.Message);
                m_objLogFile.Fatal(objException.StackTrace);
                bStatus = false;
            }
            finally
            {
                bytBuffer = null;
            }
            return bStatus;
        }

        /// <summary>
        /// Single-level form reading through m_fileStream or a getBuffer buffer. Block IDs are
        /// resolved directly, and the encryption type is also stored on the item.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase objIndexNode;
            BTreeIndexLeafNode objTempIndexNode;
            System.Collections.ArrayList objLstXBlocks = null;
            int iSignature = 0;
            int iCount = 0;
            int iBlockSize = 0;
            long lDescID = 0;
            int iCounter = 0;
            int iEncryptionType = 0;
            byte[] bytBuffer = null;
            System.IO.MemoryStream objStream = null;
            System.IO.BinaryReader objBinaryReader = null;
            try
            {
                if (null != m_fileStream)
                {
                    m_fileStream.Seek(p_IndexNodeObj.Offset, System.IO.SeekOrigin.Begin);
                    iSignature = (int)m_BinaryReader.ReadUInt16();
                    iCount = (int)m_BinaryReader.ReadUInt16();
                    // In this form, the size field is read as a signed 32-bit value and assigned
                    // to Size without a cast.
                    iBlockSize = m_BinaryReader.ReadInt32();
                }
                else
                {
                    getBuffer(p_IndexNodeObj.Offset,p_IndexNodeObj.Size, out bytBuffer);
                    objStream = new System.IO.MemoryStream(bytBuffer);
                    objBinaryReader = new System.IO.BinaryReader(objStream);
                    iSignature = (int)objBinaryReader.ReadUInt16();
                    iCount = (int)objBinaryReader.ReadUInt16();
                    iBlockSize = objBinaryReader.ReadInt32();
                }
                p_contItemObj.Size = iBlockSize;
                // DescIDNodes is reused when present, so the count check below passes only if it
                // started empty or absent.
                if (null == p_contItemObj.DescIDNodes)
                    p_contItemObj.DescIDNodes = new System.Collections.ArrayList();
                objLstXBlocks = p_contItemObj.DescIDNodes;
                if (null != m_fileStream)
                {
                    iCounter = 0;
                    while (iCounter < iCount)
                    {
                        // In the file branch, an ID is read only while the position plus 8 is
                        // below the stream length.
                        if (m_fileStream.Position + 8 >= m_fileStream.Length) { break; }
                        lDescID = 0;
                        objIndexNode = new BTreeIndexLeafNodeBase();
                        lDescID = m_BinaryReader.ReadInt64();
                        lDescID &= 0x7FFFFFFFFFFFFFFE;
                        if (1 == m_iScanType) { SearchRecord(lDescID, m_BrefBlockBTreeRootNode); }
                        if ((lDescID > 0) && (TryGetValue(lDescID, out objIndexNode)))
                        {
                            // Each resolved entry is wrapped in a new BTreeIndexLeafNode that
                            // carries the masked ID.
                            BTreeIndexLeafNode objBTreeNode = new BTreeIndexLeafNode(objIndexNode, lDescID);
                            objLstXBlocks.Add(objBTreeNode);
                        }
                        else { break; }
                        iCounter++;
                    }
                }
                else
                {
                    iCounter = 0;
                    while (iCounter < iCount)
                    {
                        if (objStream.Position + 8 > objStream.Length) { break; }
                        lDescID = 0;
                        objIndexNode = new BTreeIndexLeafNodeBase();
                        lDescID = objBinaryReader.ReadInt64();
                        lDescID &= 0x7FFFFFFFFFFFFFFE;
                        if (1 == m_iScanType) { SearchRecord(lDescID, m_BrefBlockBTreeRootNode); }
                        if ((lDescID > 0) && (TryGetValue(lDescID, out objIndexNode)))
                        {
                            BTreeIndexLeafNode objBTreeNode = new BTreeIndexLeafNode(objIndexNode, lDescID);
                            objLstXBlocks.Add(objBTreeNode);
                        }
                        else { break; }
                        iCounter++;
                    }
                }
                // A break on an unresolved ID leaves fewer blocks than the header count, and the
                // method returns false.
                if (null != objLstXBlocks && objLstXBlocks.Count != iCount) { return false; }
                if (null != objLstXBlocks && objLstXBlocks.Count >= 1)
                {
                    objTempIndexNode = (BTreeIndexLeafNode)objLstXBlocks[0];
                    getEncryptionType(ref iEncryptionType, ref objTempIndexNode);
                    // The first block's encryption type is stored on the item before it is
                    // checked.
                    p_contItemObj.EnryptionType = iEncryptionType;
                }
                else { return false; }

                if (1 == iEncryptionType || 2 == iEncryptionType || 0 == iEncryptionType ||
                    9 == iEncryptionType || 10 == iEncryptionType || 8 == iEncryptionType)
                {
                    if (null == p_contItemObj.ByteArrPages) p_contItemObj.ByteArrPages = new System.Collections.ArrayList();
                    if (iCount == objLstXBlocks.Count)
                    {
                        foreach (BTreeIndexLeafNode objBlock in objLstXBlocks)
                        {
                            // Here a failed page returns false at once, while readXXBlock only
                            // ends its loop.
                            if (!decryptNodePage(iEncryptionType, objBlock, ref p_contItemObj)) { return false; }
                        }
                    }
                    if (objLstXBlocks.Count == iCount)
                    {
                        // PDataPages is created only when missing; each page in ByteArrPages is
                        // parsed by its index.
                        if (null == p_contItemObj.PDataPages) p_contItemObj.PDataPages = new System.Collections.ArrayList();
                        for (int index = 0; index < p_contItemObj.ByteArrPages.Count; index++)
                        {
                            if (!readPageMetaData(index, ref p_contItemObj)) { return false; }
                        }
                        // The mapping record is read only after every page has parsed, and its
                        // result becomes the return value.
                        if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) { return false; }
                        return true;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Fatal(objException.Message);
                m_objLogFile.Fatal(objException.StackTrace);
                return false;
            }
            // Reached when the encryption type is not in the accepted set.
            return false;
        }
        #endregion
    }
}
