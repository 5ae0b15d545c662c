/*
 * Reads a PST file in the 2013 format and builds its folder tree. Open stores the name, opens the
 * file, initializes, runs startScan and then fastScan. fastScan turns the collected folder ids
 * into rows of m_dTblFolders, fills their paths with setFolderPath, wraps each row in a Folder
 * object and reads the name-to-ID mapping, reporting progress through Progress2013. The block
 * readers decrypt a data block into a MessageItem's ByteArrPages, parse page metadata into
 * PDataPages and read the mapping record. The page trailer helpers read the last 24 bytes of an
 * allocated block to recover or check an index node. Close resets the shared lists, dictionaries
 * and folder table, and every constructor calls it first.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using log4net;
using log4net.Config;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        /// <summary>
        /// Handles a block already loaded into p_bytArrComprBlk. It resets ByteArrPages, decrypts
        /// the buffer through DecryptCompressibleBlk and stores it as page 0, then resets
        /// PDataPages and parses page 0's metadata. The mapping record is read only when bytes 2
        /// and 3 are 236 and 188; for any other pair the method still returns true with just the
        /// page metadata. Any exception is logged as fatal and becomes false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressibleBlock_Buffer(ref Byte[] p_bytArrComprBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            
            // A null or empty buffer returns false before ByteArrPages is touched, so the
            // MessageItem keeps whatever pages it already had.
            if (p_bytArrComprBlk == null || p_bytArrComprBlk.Length == 0)
                return false;

            try
            {
                // ByteArrPages is replaced with a new list rather than cleared, so pages from an
                // earlier call on the same MessageItem are dropped.
                p_tempTblObj.ByteArrPages = new ArrayList();

                // The block is decrypted in place before it is stored, so ByteArrPages always
                // holds decrypted bytes. An inflated block is longer than its stored size and is
                // decrypted whole.
                if (!DecryptCompressibleBlk(ref p_bytArrComprBlk, Math.Max((int)p_DIDNodeObj.Size, p_bytArrComprBlk.Length)))
                    return false;

                p_tempTblObj.ByteArrPages.Add(p_bytArrComprBlk);
                
                // PDataPages starts empty each time, so metadata from an earlier block cannot mix
                // with the metadata of this one.
                p_tempTblObj.PDataPages = new ArrayList();

                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // Reading index 3 needs at least four bytes. A shorter decrypted buffer that gets
                // this far throws into the catch below and yields false.
                if (236 == p_bytArrComprBlk[2] && 188 == p_bytArrComprBlk[3])
                {
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {

                // The message and the stack trace are logged as two separate fatal entries, and
                // the caller sees only false.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Follows the same sequence as readCompressibleBlock_Buffer, except that decryptNodePage
        /// fetches and decrypts the page from the node instead of the method taking a caller
        /// buffer. Here 1 is passed where readStrongBCBlock passes 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressibleBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            try
            {

                p_tempTblObj.ByteArrPages = new ArrayList();

                if (!decryptNodePage(1, p_DIDNodeObj, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();

                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // Unlike the buffer variants, this version has no byte 2 and byte 3 check, so it
                // always reads the mapping record and any failure in that read makes the whole
                // block fail.
                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Mirrors readCompressibleBlock_Buffer, but decrypts with DecryptStrongBlk, which also
        /// receives the node Id along with the length and the buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readStrongBlock_Buffer(ref Byte[] p_bytArrStrong, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            if (p_bytArrStrong == null || p_bytArrStrong.Length == 0)
                return false;

            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                // The length passed is the larger of the node's Size and the buffer length. For a
                // Size of 300 and a 512-byte buffer, 512 is used, so a buffer longer than the
                // stored size is decrypted whole.
                if (!DecryptStrongBlk(p_DIDNodeObj.Id, Math.Max((int)p_DIDNodeObj.Size, p_bytArrStrong.Length), ref p_bytArrStrong))
                    return false;

                p_tempTblObj.ByteArrPages.Add(p_bytArrStrong);

                p_tempTblObj.PDataPages = new ArrayList();

                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // This check uses the same two header bytes as the compressible variant. When they
                // differ, the block is kept with page metadata only and true is returned.
                if (236 == p_bytArrStrong[2] && 188 == p_bytArrStrong[3])
                {
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Counterpart of readCompressibleBCBlock that passes 2 to decryptNodePage and then reads
        /// the mapping record unconditionally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readStrongBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                if (!decryptNodePage(2, p_DIDNodeObj, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();

                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Fills the derived columns of m_dTblFolders. It takes the parent id from the descriptor
        /// lookup, puts a sanitized display name in 3001, sets an Is Deleted flag and builds the
        /// absolute path by appending the display name to the parent row's path. When a parent has
        /// a higher id than its child, the parent has no path yet at that point, so the child's
        /// path starts with a bare backslash. Returns false only when the table is null or the
        /// setup throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool setFolderPath()
        {
            if (null == m_dTblFolders)
                return false;

            try
            {
                // Columns are added only when missing, so a repeated call reuses them. All of them
                // are strings, which is why every id is parsed with long.Parse.
                if (!m_dTblFolders.Columns.Contains("Parent ID")) m_dTblFolders.Columns.Add("Parent ID", typeof(System.String));
                if (!m_dTblFolders.Columns.Contains("Absolute Path")) m_dTblFolders.Columns.Add("Absolute Path", typeof(System.String));
                if (!m_dTblFolders.Columns.Contains("Is Deleted")) m_dTblFolders.Columns.Add("Is Deleted", typeof(System.String));
                if (!m_dTblFolders.Columns.Contains("3001")) m_dTblFolders.Columns.Add("3001", typeof(System.String));

                // Sorted by Folder ID ascending so that parents, which usually have lower IDs, get
                // their path before their children in the inner loop. The column holds text, so
                // the ids are compared as numbers (as text, 32802 would come before 8514).
                DataRow[] foldersAsArray = m_dTblFolders.Select().OrderBy(r => long.Parse((string)r["Folder ID"])).ToArray();

                long lngParentFolderID, lngFolderID, lngPFID;
                bool isFolderBroken = false;

                for (int i = 0; i < foldersAsArray.Length; i++)
                {
                    // If a row's Folder ID does not parse or an update throws, that row is skipped
                    // silently and keeps whatever columns were already written, and the loop
                    // continues with the next row.
                    try
                    {
                        string strFolderDispName = String.Empty;
                        // A DBNull display name becomes an empty string, so every row leaves this
                        // step with a string in 3001.
                        if (System.DBNull.Value != foldersAsArray[i]["3001"])
                            strFolderDispName = (string)foldersAsArray[i]["3001"];

                        // For a readers instance, percent signs, forward slashes and backslashes
                        // in the name become underscores, so "A/B" becomes "A_B" and a name cannot
                        // add separators to the backslash-joined path.
                        if (m_IsReadersInstance)
                        {
                            string strDefaultChar = "_";
                            strFolderDispName = strFolderDispName.Replace("%", strDefaultChar).Replace("/", strDefaultChar).Replace("\\", strDefaultChar);
                        }

                        foldersAsArray[i]["3001"] = strFolderDispName;

                        // The parent id stays 0 when no descriptor is found. Unless some row has
                        // Folder ID 0, the inner loop then finds no parent and both Parent ID and
                        // Absolute Path stay unset for this row.
                        lngParentFolderID = 0;
                        lngFolderID = long.Parse((string)foldersAsArray[i]["Folder ID"]);

                        BTreeDescLeafNode currDescObj = null;
                        if (TryGetValue(lngFolderID, out currDescObj))
                        {
                            lngParentFolderID = currDescObj.ParentID;

                            foldersAsArray[i]["Parent ID"] = lngParentFolderID.ToString();
                        }

                        // Each row is first marked deleted. In this method only the root row is
                        // set back to 0.
                        foldersAsArray[i]["Is Deleted"] = "1";

                        // The root gets the fixed name and path IPMRoot and skips the parent
                        // search, so it is the starting point for every other path. fastScan later
                        // rebuilds any path that does not start with IPMRoot.
                        if (ROOT_FOLDER_ID == lngFolderID)
                        {
                            foldersAsArray[i]["3001"] = "IPMRoot";
                            foldersAsArray[i]["Absolute Path"] = "IPMRoot";
                            foldersAsArray[i]["Is Deleted"] = "0";
                            continue;
                        }

                        if (lngFolderID < lngParentFolderID)
                        {
                            isFolderBroken = true;
                        }
                
                        // The parent is found by a linear search, so this pass is quadratic in the
                        // number of folders, and the first matching row wins. For example, a
                        // parent path of IPMRoot and a name of Inbox give IPMRoot\Inbox. A DBNull
                        // parent path concatenates as empty text.
                        for (int j = 0; j < foldersAsArray.Length; j++)
                        {
                            lngPFID = long.Parse((string)foldersAsArray[j]["Folder ID"]);
                            if (lngPFID == lngParentFolderID)
                            {
                                if (System.DBNull.Value == foldersAsArray[j]["Absolute Path"] || string.IsNullOrEmpty((string)foldersAsArray[j]["Absolute Path"]))
                                {
                                    isFolderBroken = true;
                                }
                                foldersAsArray[i]["Absolute Path"] = foldersAsArray[j]["Absolute Path"] + "\\" + foldersAsArray[i]["3001"];
                                break;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }
        
        /// <summary>
        /// Looks up the descriptor for folderID and reads it into p_dTblFolders with
        /// readFolderObject. If that read fails, the child nodes are tried from last to first, each
        /// wrapped with folderID as the second constructor argument, and the first success ends the
        /// loop. Returns false when the id has no descriptor, when every attempt fails, or after a
        /// logged exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalFolderBlock(long folderID, ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode BTNode;
            bool bRes = false;
            try
            {
                // Because the table is passed by ref, replacing a null table here also replaces it
                // for the caller.
                if (p_dTblFolders == null) p_dTblFolders = new DataTable();

                if (TryGetValue(folderID, out BTNode))
                {
                    // Folder Not Corrupted
                    if (readFolderObject(ref BTNode, ref p_dTblFolders)) bRes = true;
                    else
                    {
                        //Try recovering subfolders.
                        int iChildNodesCnt = BTNode.ChildNodes != null ? BTNode.ChildNodes.Count : 0;
                        BTreeDescLeafNode childNode = null;

                        while (!bRes && iChildNodesCnt > 0)
                        {
                            // The pre-decrement makes the index run from Count-1 down to 0. With
                            // three children, indexes 2, 1 and 0 are tried in that order.
                            childNode = new BTreeDescLeafNode((BTreeDescLeafNodeBase)BTNode.ChildNodes[--iChildNodesCnt], folderID);

                            if (readFolderObject(ref childNode, ref p_dTblFolders)) bRes = true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return bRes;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool thoroughScan()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private long getAllocationSize(Int16 f_i16Size)
        {
            long lngMinBlockSize = 64;
            long lngBTreePageTrailerSize = 16;

            // Worked examples: size 40 gives 56, raised to 64; size 100 gives 116, 116 % 64 = 52,
            // so 116 - 52 + 64 = 128; size 112 gives 128, 128 % 64 = 0, so 128 is kept.
            long lngAllocSize = f_i16Size + lngBTreePageTrailerSize;
            if (lngAllocSize <= lngMinBlockSize)
                lngAllocSize = lngMinBlockSize;
            else
            {
                long t = lngAllocSize % lngMinBlockSize;
                if (t != 0)
                    lngAllocSize = (lngAllocSize - t) + lngMinBlockSize;
            }

            return lngAllocSize;
        }


        /// <summary>
        /// Main pass of the fast scan, which needs m_allFolderIDList. Missing root and parent
        /// folders are added before the loop so that path building has rows to attach to. A folder
        /// that cannot be read gets a default row. After the loop the method builds paths, Folder
        /// objects and cross-links, reads the name-to-ID mapping, and raises folder events for a
        /// readers instance. m_StopFlag is checked at several points, and a stop returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool fastScan()
        {
            int iSkipQdClns = 0;
            m_RecoveredFolderCount = 1;
            m_OrphanFolderCount = 1;

            int ifolderType = 0, iFolderIndex = 0;
            if (m_allFolderIDList == null) return false;
            addMissingRootFolder();
            addMissingParentFolders();

            if (null != m_allMessageList)
                initEmailListByFolders();

            // Read only Normal Folders
            int iRecRang = 10;
            // Progress during the folder loop rises from the starting percentage by at most
            // iRecRang, which is 10 points. For example, with a start of 40 and 200 ids, after 100
            // ids i is 40 + 100*10/200 = 45. An update is sent only when i is above both the start
            // and m_iPrevPercentage.
            int iTempPerc = m_iPrevPercentage;
            short i;
            foreach (long folderID in m_allFolderIDList)
            {
                if (m_StopFlag)
                    return false;
                // The low five bits of the id are masked; for example, 0x122 & 0x1F = 2. Only ids
                // giving 2 are read as folders, and the others still advance iFolderIndex and
                // therefore the progress value.
                ifolderType = (int)(folderID & (0x1F));
                if (2 == ifolderType) //Normal folder
                {
                    if (!readNormalFolderBlock(folderID, ref m_dTblFolders))
                    {
                        iSkipQdClns++;
                        addDefaultFolderObject(folderID, ref m_dTblFolders);
                    }
                }

                iFolderIndex++;
                // Integer division keeps i whole. After the last id, i equals the start plus
                // exactly 10.
                i = (short)(iTempPerc + (iFolderIndex * iRecRang) / m_allFolderIDList.Count);
                if ((i > iTempPerc) && (i <= (iTempPerc + iRecRang)) && (i > m_iPrevPercentage))
                {
                    updateReaderPercentage(i);
                }
            }
            // Fixed progress values 75, 80, 85, 90 and 95 follow. Each call checks Progress2013
            // for null first because it may have no subscriber.
            if (Progress2013 != null) Progress2013(75, 0);

            // Paths and parent ids are filled in before the Folder objects are built from the
            // rows. The return value is ignored, and m_iTotalObjects starts at the row count.
            setFolderPath();
            if (null != m_dTblFolders)
                m_iTotalObjects = m_dTblFolders.Rows.Count;

            if (Progress2013 != null) Progress2013(80, 0);
            if (m_dTblFolders != null)
            {
                // m_FolderObj is sized to the row count and filled in row order. GetFolderObject
                // and GetFolderByFolderPath depend on this index match between rows and array
                // entries.
                m_FolderObj = new Folder[m_dTblFolders.Rows.Count];

                for (int i1 = 0; i1 < m_dTblFolders.Rows.Count; i1++)
                {
                    if (m_StopFlag)
                        return false;
                    m_FolderObj[i1] = new Folder(m_dTblFolders.Rows[i1], (PSTReaderManager)this);
                    m_FolderObj[i1].GetSubFoldersList(ref m_dTblFolders);
                    m_FolderObj[i1].MapEmailListFromDict();
                    // Scan type 0, which Open sets, adds each folder's recoverable email count to
                    // the object total.
                    if (0 == m_iScanType)
                        m_iTotalObjects += m_FolderObj[i1].TotalRecoverableEmails;
                }
                if (Progress2013 != null) Progress2013(85, 0);
                String strAbsPath;

                // A second loop is needed because GetObjectLinks receives the whole array, which
                // is complete only after the first loop. A null path is left alone. A path not
                // starting with IPMRoot is replaced with the one from getPathUsingParent when that
                // call succeeds.
                for (int i1 = 0; i1 < m_dTblFolders.Rows.Count; i1++)
                {
                    m_FolderObj[i1].GetObjectLinks(ref m_FolderObj);
                    strAbsPath = null;
                    if ((m_FolderObj[i1].AbsolutePath != null) &&
                        !m_FolderObj[i1].AbsolutePath.StartsWith("IPMRoot"))
                    {
                        if (getPathUsingParent(m_FolderObj[i1], out strAbsPath, m_FolderObj))
                            m_FolderObj[i1].SetPath(strAbsPath);
                    }
                }

            }
            if (Progress2013 != null) Progress2013(90, 0);
            if (m_StopFlag)
                return false;
            // Descriptor id 0x61 is read for the name-to-ID mapping. If that read fails, its
            // children are tried from last to first until one succeeds, and m_bNameToIDSuccess
            // records the result.
            m_bNameToIDSuccess = false;
            BTreeDescLeafNode readNmIdToEIDBBTreeObj;
            if (TryGetValue(0x61, out readNmIdToEIDBBTreeObj))
            {
                if (readNameToIDMapping(ref readNmIdToEIDBBTreeObj))
                    m_bNameToIDSuccess = true;
                else
                {
                    int iChildNodesCnt = readNmIdToEIDBBTreeObj.ChildNodes != null ? readNmIdToEIDBBTreeObj.ChildNodes.Count : 0;
                    BTreeDescLeafNode childNode = null;

                    while (!m_bNameToIDSuccess && iChildNodesCnt > 0)
                    {
                        // Unlike readNormalFolderBlock, this builds a fresh node and copies only
                        // Id, DescID, ListID and ParentID from the child, which is cast to
                        // BTreeDescLeafNode.
                        childNode = new BTreeDescLeafNode();
                        childNode.Id = ((BTreeDescLeafNode)readNmIdToEIDBBTreeObj.ChildNodes[iChildNodesCnt - 1]).Id;
                        childNode.DescID = ((BTreeDescLeafNode)readNmIdToEIDBBTreeObj.ChildNodes[iChildNodesCnt - 1]).DescID;
                        childNode.ListID = ((BTreeDescLeafNode)readNmIdToEIDBBTreeObj.ChildNodes[iChildNodesCnt - 1]).ListID;
                        childNode.ParentID = ((BTreeDescLeafNode)readNmIdToEIDBBTreeObj.ChildNodes[iChildNodesCnt - 1]).ParentID;
                        iChildNodesCnt--;

                        if (readNameToIDMapping(ref childNode))
                            m_bNameToIDSuccess = true;
                    }
                }
            }

            if (Progress2013 != null) Progress2013(95, 0);
            // The unique-folders dictionary is cleared and set to null, so it cannot be used after
            // this point without being created again.
            m_uniqueFoldersDictList.Clear();
            m_uniqueFoldersDictList = null;
            if (m_IsReadersInstance)
            {
                // Scan type 1 passes false as the first argument of raiseAllFolderEvents. Any
                // other type, including the 0 that Open sets, passes true.
                bool isFind = true;

                if (1 == m_iScanType)
                    isFind = false;

                raiseAllFolderEvents(isFind, true);
            }
            return true;
        }

        #region Constructors and Destructor

        /// <summary>
        /// Each constructor throws unless p_strkey equals the fixed string below: it throws
        /// ArgumentNullException for null or empty input and a plain Exception for a different
        /// value. It then configures log4net from the application configuration and calls Close to
        /// create empty collections.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader2013(String p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            Close();
            m_FolderObj = null;
            m_StopFlag = false;
            m_IsReadersInstance = false;
        }

        /// <summary>
        /// Prepares a reader without opening a file. It records the 2013 file format and keeps the
        /// temporary folder path. Only a readers instance gets a fresh Guid, which is stored as
        /// text in m_strReaderID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader2013(Boolean p_bIsIReadersInstance, String p_strTempFolderPath, String p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            Close();
            m_FolderObj = null;
            m_StopFlag = false;

            m_IsReadersInstance = p_bIsIReadersInstance;
            m_StrFileFormat = FileFormat._2013BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;

            // Assign unique ID for each instance
            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }

        }

        /// <summary>
        /// Same as the previous constructor, but it also keeps the offset and size lists. They are
        /// stored by reference, so later changes the caller makes to them are visible to this
        /// reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader2013(Boolean p_bIsIReadersInstance, String p_strTempFolderPath, String p_strkey, List<long> p_lngOffsets, List<long> p_lngSizes)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            Close();
            m_lngOffsets = p_lngOffsets;
            m_lngSizes = p_lngSizes;
            m_FolderObj = null;
            m_StopFlag = false;

            m_IsReadersInstance = p_bIsIReadersInstance;
            m_StrFileFormat = FileFormat._2013BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;

            // Assign unique ID for each instance
            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }

        }

        /// <summary>
        /// Short form that sets neither the file format nor the temporary folder path, and it
        /// assigns no reader id even for a readers instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader2013(bool p_bIsIReadersInstance, string p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
                throw new Exception();
            XmlConfigurator.Configure();

            Close();
            m_FolderObj = null;
            m_StopFlag = false;

            m_IsReadersInstance = p_bIsIReadersInstance;
        }


        /// <summary>
        /// Opens and fast-scans strFileName at once, without recovering deleted items. Because
        /// m_IsReadersInstance is false, no mailbox or folder events are raised. Open's result is
        /// discarded, so the object is constructed even when the read fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader2013(String strFileName, String p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"{01B5D572-D8B6-4ae0-95A2-01AA812F54B4}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            m_IsReadersInstance = false;
            Close();

            Open(strFileName, false, false);
        }
        #endregion


        /// <summary>
        /// Resets per-file state by assigning new empty collections and a new folder table rather
        /// than clearing the old ones, so any references held elsewhere keep the old contents. The
        /// file name is logged and then emptied, on both success and failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Close()
        {
            try
            {
                m_FolderObj = null;
                m_StopFlag = false;
                this.m_arrDescMarkLst = new List<long>();
                this.m_arrIndexMarkLst = new List<long>();
                this.m_allMessageList = new List<long>();
                this.m_dTblFolders = new DataTable();
                this.m_bThoroughScan = false;
                this.m_bRecoverDeletedItems = false;
                this.m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNodeBase>();
                this.m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
                m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();
                m_objLogFile.Info("Close: File " + this.m_StrFileName + " closed successfully");
                m_StrFileName = string.Empty;
                return true;
            }
            catch (System.Exception ex)
            {
                m_StrFileName = string.Empty;
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Treats the 24 bytes at p_PgTrailerSzOff as a page trailer and builds an index node from
        /// them when they pass the checks. The first UInt16 is the size, which must be between 64
        /// and 8192. The Int64 at offset 8 is the id, which must be a positive multiple of 4.
        /// Exceptions are swallowed and give false, and p_lngId may hold the id just read even when
        /// the result is false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getIndexLeafNodeFromPgTrailer(long p_PgTrailerSzOff, out long p_lngId, out BTreeIndexLeafNodeBase p_nodeToRet)
        {
            bool bRetStatus = false;
            p_nodeToRet = null;
            p_lngId = 0;
            Int16 OneBTPageTrailerSz = 24;

            try
            {
                Byte[] pBytArrBTPageTrailer = null;
                if (getBuffer(p_PgTrailerSzOff, OneBTPageTrailerSz, out pBytArrBTPageTrailer))
                {
                    UInt16 ui16MinSzBTIndEntry = 64;
                    UInt16 ui16MaxSzBTIndEntry = 8192;
                    MemoryStream memStrmBTPgTrlr = new MemoryStream(pBytArrBTPageTrailer);
                    BinaryReader pBytRdrBTPgTrlr = new BinaryReader(memStrmBTPgTrlr);

                    UInt16 ui16Size = pBytRdrBTPgTrlr.ReadUInt16();
                    if ((ui16Size >= ui16MinSzBTIndEntry) && (ui16Size <= ui16MaxSzBTIndEntry))
                    {
                        memStrmBTPgTrlr.Position = memStrmBTPgTrlr.Position + 6;
                        p_lngId = pBytRdrBTPgTrlr.ReadInt64();
                        // For example, id 36 passes, id 38 fails because 38 % 4 = 2, and ids 0 to
                        // 3 fail the lower bound.
                        if (p_lngId >= 4 && p_lngId % 4 == 0)
                        {
                            p_nodeToRet = new BTreeIndexLeafNodeBase();
                            p_nodeToRet.Size = ui16Size;
                            long lngOffsetToTrailer = p_PgTrailerSzOff;
                            // The trailer offset plus 24 is the end of the block. Subtracting the
                            // allocated size computed from the node size with 512 as the last
                            // argument gives the node's start offset.
                            long lngNodeStartOffset = lngOffsetToTrailer + OneBTPageTrailerSz;
                            p_nodeToRet.Offset = lngNodeStartOffset - calAllocatedBlockSize(ui16Size, OneBTPageTrailerSz, 512);
                            bRetStatus = true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return bRetStatus;
        }

        /// <summary>
        /// Checks that an index node's allocated block fits inside the file, and that the trailer
        /// in its last 24 bytes repeats both the node's Size and the expected id p_lID. The size is
        /// read at trailer offset 0 and the id at offset 8. An overrun, a mismatch or an exception
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool validatePageTrailer(BTreeIndexLeafNodeBase nodeToValidate, long p_lID)
        {
            MemoryStream m_memStrm = null;
            BinaryReader m_BinReader = null;
            Byte[] bBTPageTrailerBuffer = null;
            bool bResult = false;
            Int16 OneBTPageTrailerSz = 24;

            try
            {
                /* Node address + alloc size should not exceed file size*/
                long lAllocationSize = calAllocatedBlockSize(nodeToValidate.Size, OneBTPageTrailerSz, 512);
                // The bound uses the full allocated size rather than the node's Size, because the
                // trailer sits at the end of the allocation.
                if (nodeToValidate.Offset + lAllocationSize > fileSize)
                {
                    bResult = false;
                }
                else
                {
                    //Page Trailer= Final 24 bytes in block
                    long offsetToTrailer = nodeToValidate.Offset + lAllocationSize - OneBTPageTrailerSz;

                    getBuffer(offsetToTrailer, OneBTPageTrailerSz, out bBTPageTrailerBuffer);

                    m_memStrm = new MemoryStream(bBTPageTrailerBuffer);
                    m_BinReader = new BinaryReader(m_memStrm);

                    UInt16 size = m_BinReader.ReadUInt16();
                    m_memStrm.Position = m_memStrm.Position + 6;
                    long lBTPageTrailerId = m_BinReader.ReadInt64();                    
                    if (size != nodeToValidate.Size || lBTPageTrailerId != p_lID)
                    {
                        bResult = false;
                    }
                    else if (size == nodeToValidate.Size && lBTPageTrailerId == p_lID)
                    {
                        bResult = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            finally
            {
                // The finally block releases the reader and the stream on every path, including
                // the early return from the catch.
                bBTPageTrailerBuffer = null;

                if (null != m_BinReader)
                {
                    m_BinReader.Close();
                    m_BinReader = null;
                }

                if (null != m_memStrm)
                {
                    m_memStrm.Close();
                    m_memStrm = null;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Splits the file into ranges of 16678912 bytes starting at 139264, reads the first 4096
        /// bytes of the range that holds p_lOffset, and tests one bit of them. A clear bit returns
        /// true. A failed read or an exception returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool isItemDeletedPermanently(long p_lOffset, int p_iSize)
        {
            bool bRes = false;
            int iFileMapStartOffSet = 139264;
            int iRangeSize = 16678912;

            try
            {
                // For example, p_lOffset = 16823296 gives range 1 and a range start of 16818176,
                // so localOffset is 5120. byteOffset is then 5120/4096 = 1 and bitOffset is
                // (5120/512) % 8 = 2.
                long lModuleOffset = (p_lOffset - iFileMapStartOffSet) / iRangeSize;
                long moduleStart = iFileMapStartOffSet + lModuleOffset * iRangeSize;
                byte[] bReadByte = null;

                if (getBuffer(moduleStart, 4096, out bReadByte))
                {
                    long localOffset = p_lOffset - moduleStart;

                    int byteOffset = (int)(localOffset / 4096);
                    int bitOffset = (int)((localOffset / 512) % 8);
                    ushort val = BitConverter.ToUInt16(bReadByte, byteOffset);
                    // BitConverter reads bytes byteOffset and byteOffset+1 little-endian, and
                    // shifting left by 8 keeps only byte byteOffset, now in the high half. The
                    // mask from 0x8000 then tests that byte's bits from most to least significant,
                    // so in the example above it tests 0x20 of byte 1.
                    val <<= 8;
                    ushort mask = 0x8000;

                    if (bitOffset > 0)
                        mask >>= bitOffset;

                    if ((val & mask) == 0)
                        bRes = true;
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.Message);
            }
            return bRes;
        }

        /// <summary>
        /// Reads the first 256000 bytes of the file and checks for the UInt32 value 33924 at offset
        /// 143336, returning true at once if it is there. Otherwise every position is scanned for
        /// that value followed, after 4 more bytes, by the UInt64 139264, and the distance of the
        /// match from 143336 is stored in m_lngOffsetDiff. The result is true when the last value
        /// read equals 33924.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getCorrectOffset64Bit()
        {
            Byte[] RBuffer;
            long startOffset = 143336;
            uint BTYPE;
            ulong ibref;
            Stream m_MemStrm = null;
            BinaryReader m_BinReader = null;
            try
            {
                // m_BinaryReader is rewound to 0 and left after the read, at byte 256000 or at the
                // end of a shorter file. A buffer shorter than 143340 bytes makes the first read
                // throw, which returns false.
                if (null != m_BinaryReader)
                {
                    m_BinaryReader.BaseStream.Position = 0;
                    RBuffer = m_BinaryReader.ReadBytes((int)(256000));
                }
                else
                {
                    getBuffer(0, (int)(256000), out RBuffer);
                }

                m_MemStrm = new MemoryStream(RBuffer);
                m_BinReader = new BinaryReader(m_MemStrm);

                m_MemStrm.Seek(startOffset, SeekOrigin.Begin);
                BTYPE = m_BinReader.ReadUInt32();

                if (BTYPE == 33924u)
                {
                    return true;
                }

                for (int i = 0; i < m_MemStrm.Length - 16; i++)
                {

                    m_MemStrm.Seek(i, SeekOrigin.Begin);
                    BTYPE = m_BinReader.ReadUInt32();

                    if (BTYPE == 33924u)
                    {
                        m_MemStrm.Seek(4, SeekOrigin.Current);
                        ibref = m_BinReader.ReadUInt64();

                        // Both branches store the same difference. For example, a match at 142824
                        // gives -512. A match at 143336 itself cannot reach this point, because
                        // that offset was already tested.
                        if (i < startOffset && ibref == 139264)
                        {
                            m_lngOffsetDiff = i - startOffset;
                            break;
                        }
                        else if (i > startOffset && ibref == 139264)
                        {
                            m_lngOffsetDiff = i - startOffset;
                            break;
                        }
                    }
                }
                if (BTYPE == 33924u) return true;
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            return false;
        }


        /// <summary>
        /// Runs the whole read: it stores the name, opens the file, raises the mailbox-found event
        /// for a readers instance, initializes, runs startScan, and runs fastScan when
        /// bThoroughScan is false. A stop request after startScan returns false before the scan
        /// flags are stored. ClearVars runs after the scan step, and 100 percent is reported only
        /// when the scan succeeded. Exceptions are logged and return false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            Boolean bResult = true; ;
            try
            {
                m_iScanType = 0;
                this.m_StrFileName = strFileName;
                openFile(strFileName);

                if (m_IsReadersInstance) RaiseMailBoxFoundEvent();

                InitVars();
                startScan(strFileName);

                if (m_StopFlag)
                    return (false);
                this.m_bThoroughScan = bThoroughScan;
                this.m_bRecoverDeletedItems = bRecoverDeletedItems;

                if (bThoroughScan)
                {
                    if (bResult)
                        if (!thoroughScan())
                            bResult = false;
                }
                else if (bThoroughScan == false)
                {
                    if (bResult)
                        if (!fastScan())
                            bResult = false;
                }
                ClearVars();
                if (bResult && Progress2013!=null)
                {
                    Progress2013(100, 0);
                }
                if (bResult) updateReaderPercentage(100);
                m_objLogFile.Info("Read : file " + strFileName + "read successfully");
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            return bResult;
        }

        /// <summary>
        /// Returns the array built by fastScan itself rather than a copy, so changes to its
        /// elements are seen by this reader. The result is null before a scan and after Close.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder[] GetAllFolders()
        {
            Folder[] p_FolderObjs = null;

            if (m_FolderObj != null)
                p_FolderObjs = m_FolderObj;

            return p_FolderObjs;
        }

        /// <summary>
        /// Returns the Folder at the same index as the first row whose Folder ID text equals
        /// p_strFolderID. The comparison is ordinal, so "0122" does not match "122". If m_FolderObj
        /// is null or shorter than the table, the exception is logged and false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GetFolderObject(out Folder p_FolderObj, String p_strFolderID)
        {
            p_FolderObj = null;
            try
            {
                if (m_dTblFolders != null && m_dTblFolders.Rows.Count > 0)
                {
                    for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                    {
                        if (m_dTblFolders.Rows[i]["Folder ID"] != System.DBNull.Value && (String)m_dTblFolders.Rows[i]["Folder ID"] == p_strFolderID)
                        {
                            p_FolderObj = m_FolderObj[i];
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Same index-matched lookup by Absolute Path, compared exactly and case-sensitively, so
        /// IPMRoot\Inbox and ipmroot\inbox differ. When two folders share a path, the first row
        /// wins.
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
                        if (m_dTblFolders.Rows[i]["Absolute Path"] != System.DBNull.Value && (String)m_dTblFolders.Rows[i]["Absolute Path"] == p_strFolderPath)
                        {
                            p_FolderObj = m_FolderObj[i];
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return false;
        }
    }
}
