/*
 * Opens a 64-bit PST file in quick mode and indexes it through its node B-tree. QuickOpen opens
 * the file and initialises state, then ReadBTrees. ReadBTrees takes a 512-byte header buffer, uses
 * getRootRef to pull the node and block B-tree root references, and hands the node root to
 * readNodeBinaryTree. That method walks the tree recursively, raising progress as leaf pages are
 * counted, before the chosen scan runs. m_StopFlag aborts each stage, and GetFolderByFolderPath
 * later maps a path to a folder object by row position.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    /*
     * Class    :   PSTReader64Bit
     * Purpose  :   This class takes care of reading a 64-bit PST File.
     */
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Scans the folder table linearly and returns the first row whose "Absolute Path" equals
        /// the argument exactly, skipping DBNull paths. Row index i is reused to index m_FolderObj,
        /// so both must stay in the same order. It returns false with a null folder on a null or
        /// empty table, no match, or a logged exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetFolderByFolderPath(out Folder p_FolderObj, string p_strFolderPath)
        {
            p_FolderObj = null;
            try
            {
                if (m_dTblFolders != null && m_dTblFolders.Rows.Count > 0)
                {
                    for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                    {
                        if (m_dTblFolders.Rows[i]["Absolute Path"] != DBNull.Value)
                        {
                            if ((string)m_dTblFolders.Rows[i]["Absolute Path"] == p_strFolderPath)
                            {
                                p_FolderObj = m_FolderObj[i];
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal(exp.Message);
                m_objLogFile.Fatal(exp.StackTrace);
            }
            return false;
        }

        #region << Read Node Binary Trees >>
        
        /// <summary>
        /// Reads Node Binary Tree present in 64bit PST file
        /// </summary>
        /// <returns>bool - true for success, false otherwise</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNodeBinaryTree(BLKREF p_brefNBT)
        {
            bool bRet = false;
            if (m_StopFlag)
                return bRet;

            // These defaults are overwritten from the page trailer read below.
            int EntriesCount = 20; // MaxEntries in a level
            int EntrySize = 24; // Entry length in page
            // The page trailer starts at byte 488 of the 512-byte page: item count, maximum
            // entries, entry size and level, one byte each.
            long lpageOffset = 488L; //The Entries start from this offset
            int type = 0;
            BtreeDescNode objNBTNode;
            MemoryStream ms = null;
            BinaryReader br = null;

            try
            {
                objNBTNode = new BtreeDescNode();
                //Get The NBT node.
                getBuffer(p_brefNBT.iBlockOffset, 512, out objNBTNode.Data);
                ms = new MemoryStream(objNBTNode.Data);
                br = new BinaryReader(ms);

                //Move the stream to get the Level and other details
                br.BaseStream.Seek(lpageOffset, SeekOrigin.Begin);
                objNBTNode.ItemCount = (int)br.ReadByte();
                EntriesCount = (int)br.ReadByte();
                EntrySize = (int)br.ReadByte();
                objNBTNode.Level = (int)br.ReadByte();
                // Only the root page sets the total, EntriesCount raised to Level; for example, 20
                // entries at level 3 gives 8000, the divisor for progress below.
                if (p_brefNBT.iBlockId == m_BrefNodeBTreeRootNode.iBlockId &&
                    p_brefNBT.iBlockOffset == m_BrefNodeBTreeRootNode.iBlockOffset)
                    m_iTotalPossibleObjects = (int)Math.Pow(EntriesCount, objNBTNode.Level);

                // Skips four bytes so the two-byte page type is read from bytes 496-497.
                br.BaseStream.Position += 4;
                type = (int)br.ReadUInt16();

                //Validate Node Desc page, if valid process each desc page,
                //else process the nested pages
                if (0 == objNBTNode.Level)
                {
                    long i64StartBlock;
                    // 0x8181 is the same marker as the decimal 33153 tested for intermediate
                    // pages.
                    if (0x8181 == type)
                    {
                        // 488 + 8 = 496 gives the marker's absolute file offset, and the stream is
                        // moved back two bytes to that same point before br is handed to
                        // validateDescPage.
                        i64StartBlock = p_brefNBT.iBlockOffset + lpageOffset + 8;
                        ms.Position -= 2;
                        bRet = validateDescPage(br, i64StartBlock, objNBTNode.ItemCount, EntrySize, objNBTNode.Level);
                    }
                    else
                    {
                        bRet = false;
                        m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");
                    }
                    // Both branches accumulate leaf item counts across every leaf page visited in
                    // the traversal.
                    if (0 == m_iObjectsRead)
                        m_iObjectsRead = objNBTNode.ItemCount;
                    else
                        m_iObjectsRead += objNBTNode.ItemCount;

                    // Progress is scaled to 80 percent; with 2000 of 8000 objects read, val is 20.
                    // If m_iTotalPossibleObjects is zero the integer division throws and the catch
                    // returns false.
                    short val = (short)((m_iObjectsRead * 80) / m_iTotalPossibleObjects);
                    // The reader percentage only rises and only within 1-90, while Progress64Bit
                    // receives any positive value, even a repeated one.
                    if (val > 0 && val <= 90 && val > m_iPrevPercentage)
                    {
                        updateReaderPercentage(val);
                    }
                    if (Progress64Bit != null && val > 0) Progress64Bit(val, 0);
                }
                else if (objNBTNode.Level > 0)
                {
                    //Process the nested page
                    br.BaseStream.Position = 0;
                    int i = 0;
                    //The Items will have 24 bytes each for 64-bit.
                    for (i = 0; i < EntriesCount && i < objNBTNode.ItemCount; i++)
                    {
                        if (m_StopFlag)
                        {
                            break;
                        }
                        BLKREF brefBTreeInfo = new BLKREF();
                        brefBTreeInfo.Id = br.ReadInt64();
                        brefBTreeInfo.iBlockId = br.ReadInt64();
                        brefBTreeInfo.iBlockOffset = br.ReadInt64();

                        //Recursive call to read the next page in the Node BTree.
                        if (brefBTreeInfo.iBlockOffset > 0 && brefBTreeInfo.iBlockOffset < fileSize - 512 && 33153 == type)
                        {
                            // The counter is a field shared by the whole traversal. After 100000
                            // descents no further children are read, and bRet keeps its previous
                            // value.
                            m_cntRecurrsiveCall++;
                            if (m_cntRecurrsiveCall < 100000)
                                bRet = readNodeBinaryTree(brefBTreeInfo);
                        }
                        else
                        {
                            // bRet is overwritten on each iteration, so the method's result
                            // reflects the last entry processed, not all of them.
                            bRet = false;
                            if (brefBTreeInfo.iBlockOffset > fileSize - 512)
                                m_objLogFile.Fatal("Reader : Block Offset is greater than file Size.");
                            if (!(33153 == type))
                                m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");

                        }
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal(exp.Message);
                m_objLogFile.Fatal(exp.StackTrace);
                bRet = false;
            }
            finally
            {
                // Runs on every path, including exceptions, closing the reader before its stream.
                if (null != br)
                {
                    br.Close();
                    br = null;
                }
                if (null != ms)
                {
                    ms.Close();
                    ms = null;
                }
            }
            return bRet;
        }

        /// <summary>
        /// Reads two Int64 values at p_iHeaderOffset in the header buffer: block id, then block
        /// offset. It succeeds only when the offset is at most fileSize - 512. When m_StopFlag is
        /// set it returns false with a default BLKREF without reading, and an exception also yields
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getRootRef(ref byte[] p_byteArrHeader, long p_iHeaderOffset, out BLKREF p_structBref)
        {
            MemoryStream memStrmHeader = null;
            BinaryReader br = null;
            bool bRet = false;

            p_structBref = new BLKREF();
            try
            {
                if (m_StopFlag)
                    bRet = false;
                else
                {

                    memStrmHeader = new MemoryStream(p_byteArrHeader);
                    br = new BinaryReader(memStrmHeader);

                    memStrmHeader.Position = p_iHeaderOffset;
                    p_structBref.iBlockId = br.ReadInt64();
                    p_structBref.iBlockOffset = br.ReadInt64();

                    if (p_structBref.iBlockOffset <= fileSize - 512)
                    {
                        //If TRUE, then get the BTreeRootNode
                        bRet = true;
                    }
                    else
                    {
                        m_objLogFile.Fatal("Reader : Root page offset is greater than file Size.");
                        bRet = false;
                    }
                }
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal(exp.Message);
                m_objLogFile.Fatal(exp.StackTrace);
            }
            finally
            {
                if (null != br)
                {
                    br.Close();
                    br = null;
                }
                if (null != memStrmHeader)
                {
                    memStrmHeader.Close();
                    memStrmHeader = null;
                }
            }

            return bRet;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadBTrees()
        {
            bool bRet = false;
            // Header offsets of the two root references, 16 bytes apart because each reference is
            // two Int64 values.
            long QwBTreeRoot = 0xD8;    //216; //Description : QWORD refering to Node Binary Tree root page. Offset = 216 for 64-bit
            long QwBBTreeRoot = 0xE8;   //232; //Description : QWORD refering to Block Binary Tree root page. Offset = 232 for 64-bit

            try
            {
                byte[] hBuffer = null;
                //Get the header info
                if (getBuffer(0, 512, out hBuffer) &&
                    getRootRef(ref hBuffer, QwBTreeRoot, out m_BrefNodeBTreeRootNode) &&
                    getRootRef(ref hBuffer, QwBBTreeRoot, out m_BrefBlockBTreeRootNode))
                {
                    hBuffer = null;
                    //read the Node Binary Tree
                    bRet = readNodeBinaryTree(m_BrefNodeBTreeRootNode);
                }
                else
                    bRet = false;
            }
            catch (Exception exp)
            {
                m_objLogFile.Fatal(exp.Message);
                m_objLogFile.Fatal(exp.StackTrace);
            }
            return bRet;
        }
        #endregion

        #region << File Open >>
        /// <summary>
        /// This method opens the File Path and then validates it; initilizes the required variables,
        /// read the Node Binary tree, fetches the folders and items.
        /// </summary>
        /// <param name="p_StrFilePath">File Name to be Read</param>
        /// <param name="bThoroughScan">BOOL - True for Thorough Scan</param>
        /// <param name="bRecoverDeletedItems">BOOL - True for Recover deleted items</param>

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool QuickOpen(string p_StrFilePath, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            // bRet stays true unless ReadBTrees or a scan fails. readDescTabByAscId still runs
            // after a ReadBTrees failure, but the scan is then skipped.
            bool bRet = true;

            try
            {
                // Scan type 1 marks this quick-open path.
                m_iScanType = 1;
                m_StrFileName = p_StrFilePath;
                openFile(p_StrFilePath);

                if (m_IsReadersInstance)
                    RaiseMailBoxFoundEvent();
                InitVars();
                if (!ReadBTrees())
                    bRet = false;

                readDescTabByAscId(m_fileStream);

                // An early return here skips ClearVars and the final progress updates.
                if (m_StopFlag)
                    return false;


                if (m_StopFlag)
                    return false;

                // Stored before the scan so thoroughScan or fastScan can consult these options.
                this.m_bThoroughScan = bThoroughScan;
                this.m_bRecoverDeletedItems = bRecoverDeletedItems;

                if (bThoroughScan)
                {
                    if (bRet && !thoroughScan())
                        bRet = false;
                }
                else if (!bThoroughScan)
                {
                    if (bRet && !fastScan())
                        bRet = false;
                }

                if (bRet && Progress64Bit != null)
                {
                    // The 100 percent notices are sent only when every step succeeded.
                    Progress64Bit(100, 0);
                }

                // ClearVars runs after the scan whether or not it succeeded, but not after a
                // stop-flag return or an exception.
                ClearVars();

                if (bRet)
                {
                    updateReaderPercentage(100);
                }

                if (bRet && null != m_StrFileName)
                {
                    m_objLogFile.Info("Reader : file " + m_StrFileName + "read successfully");
                }
                return bRet;
            }
            catch (Exception exp)
            {
                // Any exception is logged with the file name and reported as false; ClearVars is
                // not called on this path.
                m_objLogFile.Fatal("Read : Exception reading file : " + m_StrFileName + "; Exception : " + exp.Message);
                return false;
            }
        }
        #endregion
    }
}
