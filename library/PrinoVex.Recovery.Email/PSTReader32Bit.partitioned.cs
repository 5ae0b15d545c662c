/*
 * Reads a 32-bit mail store file and recovers folders and attachments from it. Open runs
 * startScan; QuickOpen instead reads the two B-tree root references from the 512-byte header and
 * walks the node tree page by page, then calls readDescTabByAscId. Both open methods then run
 * thoroughScan or fastScan, clear working state and report progress up to 100. m_iScanType, set by
 * each open method, decides whether GetAttachment calls SearchRecord before its lookups. Folder
 * lookups search m_dTblFolders and return the m_FolderObj entry at the same row index. Most
 * methods catch exceptions, log them through m_objLogFile and return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using TORTEZA.MailExaminerCommon;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region Make Email
        #region Read
        /// <summary>
        /// Full-scan path. It sets m_iScanType to 0, so GetAttachment skips its SearchRecord calls.
        /// It raises the mailbox event only for a readers instance, runs startScan, then runs the
        /// thorough or the fast pass. It returns false on a stop request after startScan, when the
        /// chosen pass fails, or when anything throws.
        /// </summary>
        public override bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            bool Flag = true;
            try
            {
                m_iScanType = 0;
                m_StrFileName = strFileName;
                openFile(strFileName);
                if(m_IsReadersInstance)
                RaiseMailBoxFoundEvent();
                InitVars();
                startScan(strFileName);
                // A stop request raised during startScan ends the call here, before ClearVars and
                // without the final 100 percent report.
                if (m_StopFlag)
                    return false;
                // These options are stored only after startScan has returned, so anything
                // startScan reads from these fields sees the values left by an earlier call.
                m_bThoroughScan = bThoroughScan;
                m_bRecoverDeletedItems = bRecoverDeletedItems;
			    if (bThoroughScan)
			    {
                    // Flag starts true, so this test always passes here; Flag becomes false only
                    // when the chosen pass reports failure.
                    if (Flag == true)
                    {
                        if (!thoroughScan())
                            Flag = false;
                    }					
			    }
			    else if (!bThoroughScan)
			    {
                    if (Flag == true)
                    {
                        if (!fastScan())
                            Flag = false;
                    }
			    }
                // ClearVars runs whether or not the pass succeeded. The 100 percent reports below
                // are sent only on success.
                ClearVars();
                if (Flag == true && Progress32Bit != null)
                {                   
                    // Progress32Bit gets the percentage first; every call in this class passes 0
                    // as the second argument.
                    Progress32Bit(100,0);
                }
                if (Flag == true) updateReaderPercentage(100);
                if (null != strFileName) m_objLogFile.Info("Read : file " + strFileName + "read successfully");
			    return Flag;
            }
            catch(Exception ex)
            {
                // On an exception both the message and the stack trace are logged, and the read
                // ends with false.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
				return false;
            }
        }
        /// <summary>
        /// True only when m_allFolderIDList, m_uniqueDescDictList and m_uniqueIndexDictList are all
        /// non-null and non-empty. One missing or empty collection makes it false.
        /// </summary>
        private bool checkDataPresent()
        {
            bool bRet = true;
            if (m_allFolderIDList == null || m_allFolderIDList.Count == 0 ||
                    m_uniqueDescDictList == null || m_uniqueDescDictList.Count == 0 ||
                        m_uniqueIndexDictList == null || m_uniqueIndexDictList.Count == 0)
            {
                bRet = false;
            }
            return bRet;
        }
        /// <summary>
        /// Returns the reader's own m_FolderObj array reference, not a copy, so changes made
        /// through it affect this reader. The result is null when no folders are loaded.
        /// </summary>
        public Folder[] GetAllFolders()
        {
            Folder[] arrFolders = null;
            if (m_FolderObj != null)
                arrFolders = m_FolderObj;
            return arrFolders;
        }
        /// <summary>
        /// Linear search of m_dTblFolders on the "Folder ID" column. The matching row index is used
        /// to index m_FolderObj, so the table rows and the array must be in the same order. The
        /// first match wins. An empty table or no match returns false with a null folder.
        /// </summary>
        public override bool GetFolderObject(out Folder p_FolderObj, string p_strFolderID)
        {
            p_FolderObj = null;
            if (null != m_dTblFolders && m_dTblFolders.Rows.Count > 0)
            {
                for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                {
                    // DBNull cells are skipped. The == test is an ordinal, case-sensitive
                    // comparison, so an ID "a1" does not match "A1".
                    if (m_dTblFolders.Rows[i]["Folder ID"] != DBNull.Value &&
                         ((string)m_dTblFolders.Rows[i]["Folder ID"]) == p_strFolderID)
                    {
                        p_FolderObj = m_FolderObj[i];
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same search as GetFolderObject but on the "Absolute Path" column. A path that differs
        /// only in letter case or in a trailing separator is not found.
        /// </summary>
        public bool GetFolderByFolderPath(out Folder p_FolderObj,string p_strFolderPath)
        {
            p_FolderObj = null;
            if (null != m_dTblFolders && m_dTblFolders.Rows.Count > 0)
            {
                for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                {
                    if (m_dTblFolders.Rows[i]["Absolute Path"] != DBNull.Value &&
                         ((string)m_dTblFolders.Rows[i]["Absolute Path"]) == p_strFolderPath)
                    {
                        p_FolderObj = m_FolderObj[i];
                        return true;
                    }
                }
            }
            return false;
        }
        #region Read Node Binary Tree 32-Bit
        /// <summary>
        /// Recursively walks one 512-byte node B-tree page read from the block's file offset. The
        /// 16-byte trailer at page offset 496 holds the entry count, iBigness, iCyclic, the level
        /// and a 2-byte marker. A level-0 page is handed to validateDescPage. Higher levels are
        /// read as child references, and each child in range is visited depth first. Returns false
        /// on stop, on an invalid marker or on an exception.
        /// </summary>
        internal bool readNodeBinaryTree32bit(BLKREF p_structBref)
        {
            bool bRetVal = false;
            if (m_StopFlag)
                return bRetVal;
            // These starting values are replaced by the trailer bytes below before they are used.
            int iBigness = 41;
            int iCyclic = 12;
            long lngOffset = 496;
            int iMarker = 0;
            BtreeDescNode descNode;
            MemoryStream mStream = null;
            BinaryReader binReader = null;
            try
            {
                descNode = new BtreeDescNode();
                getBuffer(p_structBref.iBlockOffset, 512, out descNode.Data);
               
                mStream = new MemoryStream(descNode.Data);
                binReader = new BinaryReader(mStream);
                binReader.BaseStream.Seek(lngOffset, SeekOrigin.Begin);
                descNode.ItemCount = binReader.ReadByte();
                iBigness = binReader.ReadByte();
                iCyclic = binReader.ReadByte();
                descNode.Level = binReader.ReadByte();
                // The root page is recognised by matching both the block ID and the offset against
                // m_BrefNodeBTreeRootNode. Only the root sets m_iTotalPossibleObjects, as iBigness
                // raised to the root's level. For example, a level-2 root with iBigness 41 gives
                // 1681. Leaf pages use this as the progress denominator.
                if (p_structBref.iBlockId == m_BrefNodeBTreeRootNode.iBlockId &&
                    p_structBref.iBlockOffset == m_BrefNodeBTreeRootNode.iBlockOffset)
                {
                    m_iTotalPossibleObjects = (int)Math.Pow(iBigness, descNode.Level);
                }
                // The marker sits right after the level byte, at page offset 500. Both the leaf
                // branch and the index branch test it against 0x8181.
                iMarker = binReader.ReadUInt16();
                if (0 == descNode.Level)
                {
                    long lOffset;
                    // lOffset is the file position of the marker, the block offset plus 500. The
                    // stream is moved back 2 bytes so validateDescPage starts reading at that same
                    // marker.
                    if (iMarker == 0x8181)
                    {
                        lOffset = (long)p_structBref.iBlockOffset + lngOffset + 4;
                        mStream.Position = mStream.Position - 2;
                        bRetVal = validateDescPage(binReader, lOffset, descNode.ItemCount, iCyclic, descNode.Level);
                    }
                    else
                    {
                        bRetVal = false;
                        m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");
                    }
                    // Both branches add ItemCount. m_iObjectsRead grows across every leaf visited
                    // during the walk.
                    if (0 == m_iObjectsRead)
                        m_iObjectsRead = descNode.ItemCount;
                    else
                        m_iObjectsRead += descNode.ItemCount;
                    // Leaf progress is scaled into 0 to 80. With 840 objects read out of 1681,
                    // (840 * 80) / 1681 = 39 by integer division. The reader percentage only moves
                    // forward and never past 80. Progress32Bit gets every positive value.
                    short sPercent = (short)((m_iObjectsRead * 80) / m_iTotalPossibleObjects);
                    if (sPercent > 0 && sPercent <= 80 && sPercent > m_iPrevPercentage)
                    {
                        updateReaderPercentage(sPercent);
                    }
                    if (Progress32Bit != null && sPercent > 0)
                        Progress32Bit(sPercent,0);
                }
                else if (descNode.Level > 0)
                {
                    // On an index page the child references start at page offset 0, ahead of the
                    // trailer.
                    binReader.BaseStream.Position = 0;
                    int idx = 0;
                    // Entries are read up to the smaller of iBigness and the page's entry count.
                    // Each entry is three little-endian UInt32 values, Id, block ID and block
                    // offset, so entries are 12 bytes apart.
                    for (idx = 0; idx < iBigness && idx < descNode.ItemCount; idx++)
                    {
                        if (m_StopFlag)
                        {
                            break;
                        }
                        BLKREF bref = new BLKREF();
                        bref.Id = binReader.ReadUInt32();
                        bref.iBlockId = binReader.ReadUInt32();
                        bref.iBlockOffset = binReader.ReadUInt32();
                        // A child is followed only when its offset is above 0, a full 512-byte
                        // page fits before the end of the file, and this page's marker is valid.
                        // bRetVal is overwritten for each entry, so the method returns the result
                        // of the last entry read.
                        if (bref.iBlockOffset > 0 && bref.iBlockOffset < fileSize - 512 && iMarker == 0x8181)
                        {
                            bRetVal = readNodeBinaryTree32bit(bref);
                        }
                        else
                        {
                            bRetVal = false;
                            if(bref.iBlockOffset > fileSize - 512 )
                                m_objLogFile.Fatal("Reader : Block Offset is greater than file Size.");
                            if ( !(iMarker == 0x8181) )
                                m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                bRetVal = false;
            }
            finally
            {
                // The reader is closed before its MemoryStream. Both are released even when an
                // exception occurs.
                if (null != binReader)
                {
                    binReader.Close();
                    binReader = null;
                }
                if (null != mStream)
                {
                    mStream.Close();
                    mStream = null;
                }
            }
            return bRetVal;
        }
        /// <summary>
        /// Reads a block ID and a block offset, two little-endian UInt32 values, from the header
        /// buffer at p_iHeaderOffset. It succeeds only if a 512-byte page fits at that offset. For
        /// a 10,000-byte file, offsets up to 9,488 pass. On stop or exception it returns false,
        /// leaving p_structBref as a default or partly filled BLKREF.
        /// </summary>
        private bool getRootRef32bit(ref byte[] p_byteArrHeader, long p_iHeaderOffset, out BLKREF p_structBref)
        {
            MemoryStream mStream = null;
            BinaryReader binReader = null;
            bool bRet = false;
            // The out parameter is assigned first so it has a value on every return path,
            // including the stop branch.
            p_structBref = new BLKREF();
            try
            {
                if (m_StopFlag)
                {
                    bRet = false;
                }
                else
                {
                    mStream = new MemoryStream(p_byteArrHeader);
                    binReader = new BinaryReader(mStream);
                    mStream.Position = p_iHeaderOffset;
                    p_structBref.iBlockId = binReader.ReadUInt32();
                    p_structBref.iBlockOffset = binReader.ReadUInt32();
                    if (!(p_structBref.iBlockOffset > fileSize - 512))
                    {
                        bRet = true;
                    }
                    else
                    {
                        m_objLogFile.Fatal("Reader : Root page offset is greater than file Size.");
                        bRet = false;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            {
                if (null != binReader)
                {
                    binReader.Close();
                    binReader = null;
                }
                if (null != mStream)
                {
                    mStream.Close();
                    mStream = null;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Reads the first 512 bytes of the file. The reference at offset 184 goes into
        /// m_BrefNodeBTreeRootNode and the one at 192 into m_BrefBlockBTreeRootNode. The &amp;&amp;
        /// chain stops at the first failure, so the second root is not read if the first is
        /// rejected. Only the node tree is walked here; the block-tree root is kept for the
        /// SearchRecord calls in GetAttachment.
        /// </summary>
        internal bool ReadBTrees32Bit()
        {
            bool bRetVal = false;
            long lHeaderStartOffset = 184;     //from which offset to start reading from FILE Header
            long lHeaderEndOffset = 192;
            try
            {
                byte[] byteArrHeader = new byte[512];
                if (getBuffer(0, 512, out byteArrHeader) &&
                    getRootRef32bit(ref byteArrHeader, lHeaderStartOffset, out m_BrefNodeBTreeRootNode) &&
                    getRootRef32bit(ref byteArrHeader, lHeaderEndOffset, out m_BrefBlockBTreeRootNode))
                {
                    byteArrHeader = null;
                    bRetVal = readNodeBinaryTree32bit(m_BrefNodeBTreeRootNode);
                }
                else
                    bRetVal = false;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return bRetVal;
        }
        #endregion
        #region Quick Read Methods
        /// <summary>
        /// Quick path. It sets m_iScanType to 1, which makes GetAttachment call SearchRecord on the
        /// block tree before its lookups. It reads the B-tree roots and walks the node tree instead
        /// of calling startScan, then calls readDescTabByAscId. A failed B-tree read does not stop
        /// readDescTabByAscId, but Flag stays false, so neither scan pass runs and the method
        /// returns false.
        /// </summary>
        public override bool QuickOpen(string p_StrFilePath, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            bool Flag = true;
            try
            {
                m_iScanType = 1;
                m_StrFileName = p_StrFilePath;
                openFile(p_StrFilePath);
                if (m_IsReadersInstance)
                RaiseMailBoxFoundEvent();
                InitVars();
                if (!ReadBTrees32Bit())
                    Flag = false;
                readDescTabByAscId(m_fileStream);
                if (m_StopFlag)
                    return false;
                m_bThoroughScan = bThoroughScan;
                m_bRecoverDeletedItems = bRecoverDeletedItems;
					   
                if (bThoroughScan)
                {
                    if (Flag == true)
                    {
                        if (!thoroughScan())
                            Flag = false;
                    }
								
                }
                else if (!bThoroughScan)
                {
                    if (Flag == true)
                    {
                        if (!fastScan())
                            Flag = false;
                    }
                }
				
                // Here the 100 percent event is raised before ClearVars, the reverse of Open's
                // order. The success log is written only when Flag is true.
                if (Flag == true && Progress32Bit != null)
                {
                    Progress32Bit(100,0);
                }
                ClearVars();
                if (Flag == true)
                {
                    updateReaderPercentage(100);
                }
                if (Flag == true && (null != m_StrFileName)) m_objLogFile.Info("Reader : file " + m_StrFileName + "read successfully");
                return Flag;
            }
            catch (Exception ex)
            {
                // This path logs the file name and the message but not the stack trace.
                m_objLogFile.Fatal ("Read : Exception reading file : " + m_StrFileName + "; Exception : " + ex.Message);
                return false;
            }
        }    
        #endregion
        #endregion
        #region Read List        
        /// <summary>
        /// Checks the first 8 bytes of a block: a UInt16 offset value, a UInt16 iType, then an
        /// Int32 that is read but not tested. Two combinations pass: 0x0102 with iType 1 to 1021,
        /// or 0x0002 with iType 1 to 680. The stream is rewound to 0 on every path so the caller
        /// can parse the block from its start.
        /// </summary>
        private bool ValidateListBlock(ref BinaryReader p_BinaryReader, ref MemoryStream f_memStream, ref BTreeIndexLeafNode p_LIDNode)
        {
            bool bRetVal = false;
            try
            {
                int iIndexOffset = p_BinaryReader.ReadUInt16() & 0xffff;
                int iType = p_BinaryReader.ReadUInt16() & 0xffff;
                Int32 iIndexPointer = p_BinaryReader.ReadInt32();
                if (0x0102 == iIndexOffset && (iType > 0 && iType < 1022))
                {
                    bRetVal = true;
                }
                else if (0x0002 == iIndexOffset && (iType > 0 && iType < 681))
                {
                    bRetVal = true;
                }
                else
                    bRetVal = false;
                f_memStream.Position = 0;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                f_memStream.Position = 0;
            }
            return bRetVal;
        }
        /// <summary>
        /// Same test as the overload above, but it rewinds through the reader's own BaseStream, so
        /// no separate stream reference is passed.
        /// </summary>
        private bool ValidateListBlock(BinaryReader p_BinaryReader)
        {
            bool bRetVal = false;
            try
            {
                int iIndexOffset = p_BinaryReader.ReadUInt16() & 0xffff;
                int iType = p_BinaryReader.ReadUInt16() & 0xffff;
                Int32 iIndexPointer = p_BinaryReader.ReadInt32();

                if (0x0102 == iIndexOffset && (iType > 0 && iType < 1022))
                {
                    bRetVal = true;
                }
                else if (0x0002 == iIndexOffset && (iType > 0 && iType < 681))
                {
                    bRetVal = true;
                }
                else
                    bRetVal = false;
                p_BinaryReader.BaseStream.Position = 0;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                p_BinaryReader.BaseStream.Position = 0;
            }
            return bRetVal;
        }

        /// <summary>
        /// Variant used by GetAttachment. It returns both UInt16 values through the ref parameters
        /// so the caller can choose a parser, and it reads only 4 bytes before rewinding. The
        /// values come back even when the test fails; for example, 0x0002 with 700 returns false
        /// with both values set.
        /// </summary>
        private bool ValidateListBlock(BinaryReader p_BinaryReader, ref int p_iIndexOffset, ref int p_iType)
        {
            bool bRetVal = false;
            try
            {
                p_iIndexOffset = p_BinaryReader.ReadUInt16() & 0xffff;
                p_iType = p_BinaryReader.ReadUInt16() & 0xffff;
                if (0x0102 == p_iIndexOffset && (p_iType > 0 && p_iType < 1022))
                {
                    bRetVal = true;
                }
                else if (0x0002 == p_iIndexOffset && (p_iType > 0 && p_iType < 681))
                {
                    bRetVal = true;
                }
                else
                    bRetVal = false;
                p_BinaryReader.BaseStream.Position = 0;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                p_BinaryReader.BaseStream.Position = 0;
            }
            return bRetVal;
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Looks for the 0x8454 signature in the first 256000 bytes, expecting it at byte 17908. If
        /// it is found there, the method returns true and leaves m_lngOffsetDiff untouched.
        /// Otherwise every position is tried. A hit whose UInt32 four bytes later equals 0x4400
        /// sets m_lngOffsetDiff to its distance from 17908. For example, a hit at 18420 gives +512
        /// and one at 17396 gives -512.
        /// </summary>
        private bool getCorrectOffset32Bit()
        {
            byte[] byteArr;
            long lngStartingByte = 17908;
            uint uiFlag;
            ulong ulBid;
            Stream fileStream = null;
            BinaryReader binReader = null;
            try
            {
                if(null!=m_BinaryReader)
                {
                    m_BinaryReader.BaseStream.Position = 0;
                    // An existing m_BinaryReader is rewound and read directly. ReadBytes can
                    // return fewer than 256000 bytes for a short file, and the loop below bounds
                    // itself by the buffer's actual length.
                    byteArr = m_BinaryReader.ReadBytes(256000);
                }
                else
                {
                    getBuffer(0, 256000, out byteArr);
                }
                fileStream = new MemoryStream(byteArr);
                binReader = new BinaryReader(fileStream);

                fileStream.Seek(lngStartingByte, SeekOrigin.Begin);
                uiFlag = binReader.ReadUInt16();
                if (uiFlag == 0x8454)
                {
                    return true;
                }
                else
                {
                    // The Length - 8 bound keeps the 2-byte signature and the 4-byte value read 4
                    // bytes after it inside the buffer.
                    for (int count = 0; count < fileStream.Length - 8; count++)
                    {
                        fileStream.Seek(count, SeekOrigin.Begin);
                        uiFlag = binReader.ReadUInt16();
                        if (uiFlag == 0x8454)
                        {
                            fileStream.Seek(2, SeekOrigin.Current);
                            ulBid = binReader.ReadUInt32();
                            // Both branches compute the same difference. Position 17908 itself
                            // never matches here because it was already rejected above.
                            if (count < lngStartingByte && ulBid == 0x4400)
                            {
                                m_lngOffsetDiff = count - lngStartingByte;
                                break;
                            }
                            else if (count > lngStartingByte && ulBid == 0x4400)
                            {
                                m_lngOffsetDiff = count - lngStartingByte;
                                break;
                            }
                        }
                    }
                    // After a break uiFlag still holds the signature, so a match returns true.
                    // When the loop runs out, uiFlag holds the last two bytes read.
                    if (uiFlag == 0x8454)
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
        #endregion
        #region Read Attachment
        /// <summary>
        /// Builds one Attachment for p_iAttachmentIndex from the subnode tree of the message in
        /// p_DescLeafNode. It resolves the list block, parses it as an intermediate or leaf subnode
        /// block, and handles the matching embedded or attachment subnode. It then fills
        /// attachmentObjectTable and maps the table's last row into p_objAttach. It returns false
        /// with p_objAttach null when the block is missing, out of range, of an unknown kind, or
        /// yields no rows.
        /// </summary>
        internal override bool GetAttachment(int p_iAttachmentIndex, BTreeDescLeafNode p_DescLeafNode, out TORTEZA.SysMessagingItems.Attachment p_objAttach)
        {
            p_objAttach = null;
            byte[] byteArr = null;
            MessageItem msgItemAttach = new MessageItem();
            MemoryStream memStream = null;
            BinaryReader binReader = null;

            bool bRetVal = false;
            BTreeIndexLeafNodeBase p_LIDNode = null;
            BTreeIndexLeafNode p_LIDNodetest = null;
            BTreeIndexLeafNode p_LIDNode_toparse = null;
            long lngValue = 0;
            int iType = 0;
            int iIndexOffset = 0;
            try
            {
                // The mask clears the top bit and the lowest bit of the list ID; for example, 0x25
                // becomes 0x24. A result of 0 skips all work and returns false.
                lngValue = p_DescLeafNode.ListID & 0x7FFFFFFFFFFFFFFEL;
                if (1 == m_iScanType)
                    SearchRecord(p_DescLeafNode.ListID, m_BrefBlockBTreeRootNode);
				
                // The block must be found and must end within the file. Offset + Size exactly
                // equal to fileSize is accepted.
                if (lngValue > 0 && TryGetValue(lngValue, out p_LIDNode) && p_LIDNode.Offset + p_LIDNode.Size <= fileSize)
                {
                    // The parsed copy carries the masked ID. p_LIDNode itself is used only for the
                    // child-count test below.
                    p_LIDNode_toparse = new BTreeIndexLeafNode(p_LIDNode, lngValue);
                    getBuffer(p_LIDNode_toparse.Offset, p_LIDNode_toparse.Size, out byteArr);
                    memStream = new MemoryStream(byteArr);
                    binReader = new BinaryReader(memStream);
                   
                    msgItemAttach.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                    int iChild = 0;
                    // If the block itself fails the check but has children, each child is loaded
                    // in turn until one passes. iIndexOffset and iType keep the values read from
                    // this first block, because the child checks use the overload without ref
                    // outputs.
                    if (!ValidateListBlock(binReader, ref iIndexOffset, ref iType)
                            && p_LIDNode.ChildNodes != null && p_LIDNode.ChildNodes.Count > 0)
                    {
                        for (iChild = 0; iChild < p_LIDNode_toparse.ChildNodes.Count; iChild++)
                        {
                            if (null != binReader)
                            {
                                binReader.Close();
                                binReader = null;
                            }
                            if (null != memStream)
                            {
                                memStream.Close();
                                memStream = null;
                            }
                            p_LIDNodetest = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)p_LIDNode_toparse.ChildNodes[iChild], lngValue);
                            getBuffer(p_LIDNodetest.Offset, p_LIDNodetest.Size, out byteArr);
                            memStream = new MemoryStream(byteArr);
                            binReader = new BinaryReader(memStream);
                            if (ValidateListBlock(binReader))
                            {
                                break;
                            }
                        }
                    }
                    // When the loop passed the first child, the parent block is reloaded and read
                    // from its start. When iChild is still 0, binReader stays on the buffer it
                    // last loaded.
                    if (iChild > 0)
                    {
                        getBuffer(p_LIDNode_toparse.Offset, p_LIDNode_toparse.Size, out byteArr);
                        memStream = new MemoryStream(byteArr);
                        binReader = new BinaryReader(memStream);
                        memStream.Position = 0;
                    }

                    // The parser is chosen with narrower limits than the check above. 0x0102 with
                    // iType 1 to 510 is read as an intermediate block, and 0x0002 with iType 1 to
                    // 339 as a leaf block. A value that passed the check but is above these
                    // limits, such as 0x0002 with 400, returns false here; the finally block still
                    // closes the streams.
                    if (0x0102 == iIndexOffset
                            && (iType > 0 && iType < 511))
                        readSubnodeIntermediateBlock_buffer(binReader, ref p_LIDNode_toparse, ref msgItemAttach);
                    else if (0x0002 == iIndexOffset
                            && (iType > 0 && iType < 340))
                        readSubnodeLeafBlock_buffer(binReader, ref msgItemAttach);
                    else
                        return false;
					
                    // The streams are released before the subnode loop, which may read further
                    // data through readAttachmentObject.
                    if (null != binReader)
                    {
                        binReader.Close();
                        binReader = null;
                    }
                    if (null != memStream)
                    {
                        memStream.Close();
                        memStream = null;
                    }
                    byteArr = null;
                    int iModuletype = 0;
                    MessageItem msgParentAttach;
                    if (null != msgItemAttach.SLNodes)
                    {
                        // Only the subnode whose Id equals p_iAttachmentIndex is handled, and the
                        // loop stops after it. The low 5 bits of the Id pick the action: 0x04
                        // records an embedded-message descriptor and 0x05 reads an attachment
                        // object. For example, 0x8025 & 0x1F = 0x05.
                        foreach (SubnodeLeafEntry subnodeLeaf in msgItemAttach.SLNodes)
                        {
                            iModuletype = 0;
                            iModuletype = (int)subnodeLeaf.Id & 0x001F;
                            if (iModuletype == 0x04)  // to get Embedded attachments
                            {
                                if (p_iAttachmentIndex == subnodeLeaf.Id)
                                {
                                    BTreeDescLeafNode subMsgDescLeafNode = new BTreeDescLeafNode();
                                    subMsgDescLeafNode.Id = subnodeLeaf.Id;
                                    subMsgDescLeafNode.DescID = subnodeLeaf.DescID;
                                    subMsgDescLeafNode.ListID = subnodeLeaf.ListID;
                                    // The dictionary is created on first use. This loop adds at
                                    // most one entry, because it breaks right after the Add.
                                    if (null == msgItemAttach.m_dictEmbeddedMessagesNodes)
                                        msgItemAttach.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                    msgItemAttach.m_dictEmbeddedMessagesNodes.Add(subMsgDescLeafNode.Id, subMsgDescLeafNode);
                                    break;
                                }
                            }
                            else if (iModuletype == 0x05) // to get encaspulated attchments
                            {
                                if (p_iAttachmentIndex == subnodeLeaf.Id)// to get encaspulated attchments
                                {
                                    // The encryption type defaults to 1. It takes the item's
                                    // EnryptionType only when that is 0x00, 0x01, 0x02, 0x08, 0x09
                                    // or 0x0A; any other value, such as 0x03, is read as 1.
                                    int iEncryptionType = 1;
                                    if (msgItemAttach.EnryptionType == 0x00 || msgItemAttach.EnryptionType == 0x01
                                        || msgItemAttach.EnryptionType == 0x02 
                                        || msgItemAttach.EnryptionType == 0x08 || msgItemAttach.EnryptionType == 0x09
                                        || msgItemAttach.EnryptionType == 0x0A)
                                        iEncryptionType = msgItemAttach.EnryptionType;
                                    // A separate MessageItem with the same AttachmentFilter
                                    // receives the attachment object, so its embedded-message
                                    // nodes can be merged back below.
                                    msgParentAttach = new MessageItem();
                                    msgParentAttach.AttachmentFilter = msgItemAttach.AttachmentFilter;
                                    readAttachmentObject(iEncryptionType, ref msgItemAttach, subnodeLeaf, ref msgParentAttach);
                                    if (msgParentAttach != null && msgParentAttach.m_dictEmbeddedMessagesNodes != null
                                            && msgParentAttach.m_dictEmbeddedMessagesNodes.Count > 0)
                                    {
                                        if (null == msgItemAttach.m_dictEmbeddedMessagesNodes)
                                            msgItemAttach.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                        // Existing keys are never overwritten. The TryGetValue
                                        // test keeps Add from throwing on a key both dictionaries
                                        // share.
                                        foreach (KeyValuePair<long, BTreeDescLeafNode> subMsgDescLeafNode in msgParentAttach.m_dictEmbeddedMessagesNodes)
                                        {
                                            BTreeDescLeafNode subMsgNode_temp = null;
                                            if (!msgItemAttach.m_dictEmbeddedMessagesNodes.TryGetValue(subMsgDescLeafNode.Key, out subMsgNode_temp))
                                                msgItemAttach.m_dictEmbeddedMessagesNodes.Add(subMsgDescLeafNode.Key, subMsgDescLeafNode.Value);
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }

                    // The table is created if the parsers left it null, so the row loop and the
                    // final count need no null checks.
                    if (msgItemAttach.attachmentObjectTable == null)
                        msgItemAttach.attachmentObjectTable = new DataTable();
                    if (msgItemAttach.ListDNodesItemsData != null)
                    {
                        foreach (KeyValuePair<long, MessageItem.ListDNodeItem> detailItem in msgItemAttach.ListDNodesItemsData)
                        {
                            MessageItem.ListDNodeItem detailLeaf = detailItem.Value;
                            // A row is built for each list entry whose key has low 5 bits of 0x05
                            // or 0x09. For example, key 0x29 gives 0x29 & 0x1F = 0x09.
                            if ((detailItem.Key & 0x001F) == 0x05 || (detailItem.Key & 0x001F) == 0x09)
                            {
                                //  if there is list entry
                                MessageItem msgItemAttachLeaf = detailLeaf.ContDNode;
                                string structFieldName = "";
                                string strFieldDataVal = "";
                                object objFieldDataVal = new object();
                                DataRow attachment = msgItemAttach.attachmentObjectTable.NewRow();
                                DataColumn item = new DataColumn();
                                MessageItem.listdata list = new MessageItem.listdata();
                                item = new DataColumn();
                                attachment = msgItemAttach.attachmentObjectTable.NewRow();
                                string strStructFieldName = string.Empty;
                                foreach (MessageItem.listdata listdataitem in msgItemAttachLeaf.DataItems)
                                {
                                    try
                                    {
                                        structFieldName = "";
                                        strFieldDataVal = "";
                                        list = listdataitem;
                                        // Each property becomes a column named from ItemType and
                                        // RefType as 4-digit lowercase hex; ItemType 0x3701 with
                                        // RefType 0x0102 gives "3701,0102". A new column is typed
                                        // byte[] for RefType 0x0d or 0x0102 and string otherwise.
                                        // A column created for an earlier row keeps its type.
                                        strStructFieldName = list.ItemType.ToString("x4") + "," + list.RefType.ToString("x4");
                                        if (msgItemAttach.attachmentObjectTable.Columns.IndexOf(strStructFieldName) == -1 && list.RefType == 0x0d)
                                        {
                                            msgItemAttach.attachmentObjectTable.Columns.Add(strStructFieldName, typeof(byte[]));
                                        }
                                        else if (msgItemAttach.attachmentObjectTable.Columns.IndexOf(strStructFieldName) == -1 && list.RefType != 0x0102)
                                        {
                                            msgItemAttach.attachmentObjectTable.Columns.Add(strStructFieldName, typeof(string));
                                        }
                                        else if (msgItemAttach.attachmentObjectTable.Columns.IndexOf(strStructFieldName) == -1 && list.RefType == 0x0102)
                                        {
                                            msgItemAttach.attachmentObjectTable.Columns.Add(strStructFieldName, typeof(byte[]));
                                        }
                                        if (msgItemAttach.attachmentObjectTable.Columns.IndexOf(strStructFieldName) != -1)
                                        {
                                            // For RefType 0x0102, RefValue is a key into the
                                            // leaf's own list data. Stored raw bytes are used when
                                            // present. A found entry with null RawData leaves the
                                            // cell DBNull. A missing key falls back to
                                            // getItemValue.
                                            if (list.RefType == 0x0102)
                                            {
                                                int iListKey = list.RefValue;
                                                if (1 == m_iScanType)
                                                    SearchRecord(iListKey, m_BrefBlockBTreeRootNode);
                                                MessageItem.ListDNodeItem listLeaf;
                                                if (null != msgItemAttachLeaf.ListDNodesItemsData &&
                                                        msgItemAttachLeaf.ListDNodesItemsData.TryGetValue(iListKey, out listLeaf))
                                                {
                                                    if (listLeaf.RawData != null)
                                                        attachment[strStructFieldName] = listLeaf.RawData;
                                                }
                                                else
                                                {
                                                    getItemValue(ref msgItemAttachLeaf, ref list, ref objFieldDataVal);
                                                    byte[] byteValue = (byte[])objFieldDataVal;
                                                    attachment[strStructFieldName] = byteValue;
                                                }                                              
                                            }
                                            else
                                            {
                                                // Other types go through getItemValue. A byte[] is
                                                // kept as is only for RefType 0x0d; otherwise the
                                                // value is cast to string, and a non-string value
                                                // throws into the empty catch.
                                                getItemValue(ref msgItemAttachLeaf, ref list, ref objFieldDataVal);
                                                if (list.RefType == 0x0d && objFieldDataVal is byte[])
                                                    attachment[strStructFieldName] = objFieldDataVal;
                                                else
                                                {
                                                    strFieldDataVal = (string)objFieldDataVal;
                                                    attachment[strStructFieldName] = strFieldDataVal;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                                // A property that fails inside the loop is caught and left DBNull,
                                // and the row is still added with the cells that were filled.
                                msgItemAttach.attachmentObjectTable.Rows.Add(attachment);

                            }
                        }//end of for loop

                    }
                    // The collected embedded-message descriptors are passed with the table, by
                    // ref, to recoverEmbeddedAttachments.
                    if (msgItemAttach.m_dictEmbeddedMessagesNodes != null
                            && msgItemAttach.m_dictEmbeddedMessagesNodes.Count > 0)
                    {
                        recoverEmbeddedAttachments(ref msgItemAttach.attachmentObjectTable, msgItemAttach, null);
                    }
                    
                    // Only the last row of the table is mapped into p_objAttach. The table is then
                    // cleared and released.
                    if (msgItemAttach.attachmentObjectTable != null && msgItemAttach.attachmentObjectTable.Rows.Count > 0)
                    {
                        DataRow dr = msgItemAttach.attachmentObjectTable.Rows[msgItemAttach.attachmentObjectTable.Rows.Count - 1];
                        SysMessagingAttachmentMapper objAttachmentMapper = new SysMessagingAttachmentMapper(ref p_objAttach, dr);
                        msgItemAttach.attachmentObjectTable.Rows.Clear();
                        msgItemAttach.attachmentObjectTable = null;
                        bRetVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                bRetVal = false;
            }
            finally
            {
                // Whatever reader and stream are current are closed on every exit, including the
                // early false return for an unknown block kind.
                if (null != binReader)
                {
                    binReader.Close();
                    binReader = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
                byteArr = null;
            }
            return bRetVal;
        }
        #endregion
        #endregion
    }
}
