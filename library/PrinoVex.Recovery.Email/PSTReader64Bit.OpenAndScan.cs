#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;

using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;
using log4net.Core;
using log4net.Appender;

using System.Data;
using System.Runtime.CompilerServices;

#endregion

#region Namespace PrinoVex.Recovery.Email
namespace PrinoVex.Recovery.Email
{
    #region Class EmailReader64Bit
    /// <summary>
    /// Use to read and interpret 64-bit and 64-bit unicode PST files.
    /// </summary>
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary> the function to read a single 512 byte descendent btree node</summary>
        /// <param name="p_contactObj">The 512 bytes descendent node of the btree</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readFolderObject(ref BTreeDescLeafNode p_contactObj, ref System.Data.DataTable p_dTblFolders)
        {
            // :~)
            MessageItem tempTblObj;
            BTreeIndexLeafNodeBase ContactIndexNode;
            MessageItem.listdata tempData;
            byte[] byteArrPages = null;
            byte[] byteArrCompBlks = null;
            int compressibleBlkSize = 0;
            int strongBlkSize = 0;
            long DID2Offset = 0;
            long LID2Offset = 0;
            bool bFolderObjectState = false;

            object obj = new object();

            // :~)

            if (m_objScanParams.m_bSkipSystemFolders)
            {
                // With system folders skipped, a folder whose parent is 8514 is moved under the
                // root (290). This hangs that subtree from IPMRoot for path building.
                if (p_contactObj.ParentID == 8514)  // get only IPMRoot sub tree
                    p_contactObj.ParentID = 290;        // IPMRoot
            }

            // :~)

            DID2Offset = p_contactObj.DescID & 0xfffffffeL;
            LID2Offset = p_contactObj.ListID & 0xfffffffeL;

            // :~)
            tempTblObj = new MessageItem();
            byteArrPages = new byte[0];
            byteArrCompBlks = new byte[0];
            // :~)

            if (1 == m_iScanType)
                FindRecord(p_contactObj.DescID, 0);

            // A desc id of zero or an id missing from the index means there is no readable block,
            // so the folder is rejected.
            if (DID2Offset > 0 && TryGetValue(DID2Offset, out ContactIndexNode))
            {
                // A block that would run past the end of the file is refused before any read.
                if (ContactIndexNode.Offset + ContactIndexNode.Size > fileSize)
                    return false;

                BTreeIndexLeafNode contactIndexNode = new BTreeIndexLeafNode(ContactIndexNode, DID2Offset);

                // 1. Read from index node of desc node
                // 2. If failure, get the child node of the index node, ... thus goes recurrsive...

                // Read from index node of desc node
                if (!readDescBlock_Buffered(ref compressibleBlkSize, ref strongBlkSize, ref contactIndexNode, ref tempTblObj) || null == tempTblObj.DataItems)
                {
                    // get the child node of the index node, ... thus goes recurrsive...
                    BTreeIndexLeafNode tempContactIndexNode = null;
                    bool contactIndexNodeRead = false;
                    int iChildCnt = (ContactIndexNode.ChildNodes != null ? ContactIndexNode.ChildNodes.Count : 0);
                    while (false == contactIndexNodeRead && iChildCnt > 0)
                    {
                        tempContactIndexNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)ContactIndexNode.ChildNodes[--iChildCnt], DID2Offset);
                        compressibleBlkSize = -1;
                        strongBlkSize = -1;
                        tempTblObj = new MessageItem();

                        if (tempContactIndexNode != null && readDescBlock_Buffered(ref compressibleBlkSize, ref strongBlkSize, ref tempContactIndexNode, ref tempTblObj))
                        {
                            contactIndexNodeRead = true;
                        }
                    }

                    if (false == contactIndexNodeRead)
                        return false;
                }
            }
            else
                return false;

            // Get EmailObject Blocks

            string outputString = string.Empty;
            bool bTypeWanted = false;
            string foundType = string.Empty;

            System.Data.DataRow drFolders = p_dTblFolders.NewRow();


            // The folder id column is always added first, so every row carries its id even when no
            // properties are decoded.
            foundType = "Folder ID";
            if (!p_dTblFolders.Columns.Contains(foundType))
                p_dTblFolders.Columns.Add(foundType, typeof(System.String));

            if (p_dTblFolders.Columns.Contains(foundType))
                drFolders[foundType] = p_contactObj.Id.ToString();

            // :~)

            try
            {
                foreach (MessageItem.listdata dataItem in tempTblObj.DataItems)
                {
                    tempData = dataItem;

                    outputString = string.Empty;
                    bTypeWanted = false;

                    // Only these reference types go through getItemValue and are stored. Other
                    // properties are dropped.
                    if (dataItem.RefType == (int)MessageItem.cReference.rald || dataItem.RefType == (int)MessageItem.cReference.rsld
                        || dataItem.RefType == (int)MessageItem.cReference.r32d
                        || dataItem.RefType == (int)MessageItem.cReference.rbd)
                    {
                        getItemValue(ref tempTblObj, ref tempData, ref obj);
                        // The cast assumes getItemValue left a string in obj. Anything else
                        // throws, and the whole folder is rejected by the catch.
                        outputString = (string)obj;
                        bTypeWanted = true;
                    }

                    // :~)
                    if (bTypeWanted)
                    {

                        // Property tags become lowercase hex column names, for example 0x3001
                        // becomes "3001". This matches the names that setFolderPath and the other
                        // readers look up.
                        foundType = dataItem.ItemType.ToString("x"); // 0x3004 , 0x3001, 0x0E08, 0x67f2, 0x66a7

                        // :~)

                        if (!p_dTblFolders.Columns.Contains(foundType))
                            p_dTblFolders.Columns.Add(foundType, typeof(System.String));

                        if (!string.IsNullOrEmpty(foundType) && foundType == "3001")
                        {
                            removeInvalidCharactersFromName(ref outputString);
                        }

                        if (p_dTblFolders.Columns.Contains(foundType))
                            drFolders[foundType] = outputString;
                    }
                }
            }
            catch (Exception)
            {
                bFolderObjectState = false;
                return bFolderObjectState;
            }

            // With system folders skipped, rows that IsSysFolder matches are decoded but never
            // added to the table.
            if (m_objScanParams.m_bSkipSystemFolders)
            {
                if (!IsSysFolder(p_contactObj.Id.ToString()))
                    p_dTblFolders.Rows.Add(drFolders);
            }
            else
                p_dTblFolders.Rows.Add(drFolders);

            bFolderObjectState = true;

            return bFolderObjectState;
        }

        /// <summary>
        /// Read the compressible block in the email object and store it's contents in buffer
        /// </summary>
        /// <param name="p_bytArrComprBlk">contains the buffer contents we need to process</param>
        /// <param name="p_iMailItemType">denotes the type od message(note, email, meeting)</param>
        /// <param name="p_DIDNodeObj">contains the email object offset index to the file</param>
        /// <param name="p_tempTblObj">contains the email data in meaningful way</param>
        /// <returns>True if successful, false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readCompressibleBlock_Buffer(ref byte[] p_bytArrComprBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {

            if (p_bytArrComprBlk == null || p_bytArrComprBlk.Length == 0)
                return false;

            try
            {
                // :~)
                p_tempTblObj.ByteArrPages = new ArrayList();
                // Decrypts in place, so p_bytArrComprBlk is changed for the caller. It must come
                // before readPageMetaData, which reads from ByteArrPages.
                if (!DecryptCompressibleBlk(ref p_bytArrComprBlk, p_DIDNodeObj.Size))
                {
                    return false;
                }
                p_tempTblObj.ByteArrPages.Add(p_bytArrComprBlk);

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                {
                    return false;
                }

                // :~)
                if (236 == p_bytArrComprBlk[2] && 188 == p_bytArrComprBlk[3])
                {
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }
                // :~)

            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the compressible block at buffer level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readCompressibleBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();
                // Mode 1 here and mode 2 in readStrongBCBlock choose the decryption for the same
                // node page.
                if (!decryptNodePage(1, p_DIDNodeObj, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the strong block in the email object and store it's contents in buffer
        /// </summary>
        /// <param name="p_bytArrStrong">contains the buffer contents we need to process</param>
        /// <param name="p_iMailItemType">denotes the type od message(note, email, meeting)</param>
        /// <param name="p_DIDNodeObj">contains the email object offset index to the file</param>
        /// <param name="p_tempTblObj">contains the email data in meaningful way</param>
        /// <returns>True if successful, false otherwise</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readStrongBlock_Buffer(ref byte[] p_bytArrStrong, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {

            if (p_bytArrStrong == null || p_bytArrStrong.Length == 0)
                return false;

            try
            {

                // :~)
                p_tempTblObj.ByteArrPages = new ArrayList();
                // Decrypts in place with the node id as the key input, so the caller's buffer is
                // changed.
                if (!DecryptStrongBlk(p_DIDNodeObj.Id, p_DIDNodeObj.Size, ref p_bytArrStrong))
                {
                    return false;
                }
                p_tempTblObj.ByteArrPages.Add(p_bytArrStrong);

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                {
                    return false;
                }

                // :~)
                if (236 == p_bytArrStrong[2] && 188 == p_bytArrStrong[3])
                {
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }
                // :~)

            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Read the strong block at buffer level.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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

            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
                return false;
            }

            return true;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool setFolderPath()
        {
            if (m_dTblFolders == null)
                return false;

            try
            {
                if (!m_dTblFolders.Columns.Contains("Parent ID"))
                    m_dTblFolders.Columns.Add("Parent ID", typeof(System.String));

                if (!m_dTblFolders.Columns.Contains("Absolute Path"))
                    m_dTblFolders.Columns.Add("Absolute Path", typeof(System.String));

                if (!m_dTblFolders.Columns.Contains("Is Deleted"))
                    m_dTblFolders.Columns.Add("Is Deleted", typeof(System.String));

                if (!m_dTblFolders.Columns.Contains("3001"))
                    m_dTblFolders.Columns.Add("3001", typeof(System.String));

                // Ascending order lets parents with smaller ids get their paths before their
                // children in a single pass.
                DataRow[] drArr_Folders = m_dTblFolders.Select().OrderBy(r => long.Parse((string)r["Folder ID"])).ToArray();

                long fldrID;
                long parentFldrID, tempFldrID;
                bool missingFolders = false;
                StringBuilder sb;
                string tempFolderName = string.Empty;
                int i = 0;

                string strRpl;
                BTreeDescLeafNode descLeafNode;

                #region Fetch Folders info
                while (i < drArr_Folders.Length)
                {
                    try
                    {
                        // tempFolderName is reset for each row, so a row whose "3001" is null
                        // gets an empty name.
                        if (DBNull.Value != drArr_Folders[i]["3001"])
                            tempFolderName = (string)drArr_Folders[i]["3001"];
                        else
                            tempFolderName = string.Empty;

                        sb = new StringBuilder(tempFolderName, tempFolderName.Length + 10);

                        strRpl = "_";
                        // Slashes and backslashes in a name would break the backslash-separated
                        // "Absolute Path", so both are replaced with underscores.
                        sb = sb.Replace("/", strRpl).Replace("\\", strRpl);
                        tempFolderName = sb.ToString();


                        drArr_Folders[i]["3001"] = tempFolderName;


                        parentFldrID = 0L;
                        fldrID = Int64.Parse((string)drArr_Folders[i]["Folder ID"]);

                        if (TryGetValue(fldrID, out descLeafNode))
                        {
                            parentFldrID = descLeafNode.ParentID;
                            drArr_Folders[i]["Parent ID"] = parentFldrID.ToString();
                        }

                        // Every folder is marked deleted by default. Only the root is cleared
                        // here.
                        drArr_Folders[i]["Is Deleted"] = "1";

                        // Folder 290 is the root of the path tree. Every absolute path is built by
                        // appending to "IPMRoot".
                        if (fldrID == 290L) // top level folder
                        {
                            // If we are not checking NDB status, we should mark this folder as 
                            // not deleted, or we will not nkow what to do with it ...   

                            drArr_Folders[i]["3001"] = "IPMRoot";
                            drArr_Folders[i]["Absolute Path"] = "IPMRoot";
                            drArr_Folders[i]["Is Deleted"] = "0";
                        }
                        else
                        {
                            // :~)
                            if (fldrID < parentFldrID)
                                missingFolders = true;

                            for (int j = 0; j < drArr_Folders.Length; j++)
                            {
                                tempFldrID = Int64.Parse((string)drArr_Folders[j]["Folder ID"]);

                                if (tempFldrID == parentFldrID)
                                {
                                    if (drArr_Folders[j]["Absolute Path"] == DBNull.Value || string.IsNullOrEmpty((string)drArr_Folders[j]["Absolute Path"]))
                                        missingFolders = true;

                                    // If the parent's path is still empty, the child gets a path
                                    // that starts with a backslash. The flag set just above gives
                                    // the second pass a chance to correct it.
                                    drArr_Folders[i]["Absolute Path"] = drArr_Folders[j]["Absolute Path"] + "\\" + drArr_Folders[i]["3001"];

                                    break;
                                }
                            }
                        }
                    }
                    catch (System.Exception)
                    { }

                    i++;
                }
                #endregion

                int iCounter = 1;
                // At most one extra pass. Paths that are still missing after it stay empty or
                // partial. The order is reversed here so children whose parent ids are larger can
                // pick up paths set later in the ascending pass.
                while (missingFolders && iCounter-- > 0)
                {
                    drArr_Folders = m_dTblFolders.Select().OrderByDescending(r => long.Parse((string)r["Folder ID"])).ToArray();

                    missingFolders = false;

                    string strNewPath;
                    // Length - 1 skips the last row in descending order, which is the smallest
                    // folder id. A row without a parent id is skipped.
                    for (int j = 0; j < drArr_Folders.Length - 1; j++)
                    {
                        if (DBNull.Value == drArr_Folders[j]["Parent ID"])
                            continue;
                        parentFldrID = Int64.Parse((string)drArr_Folders[j]["Parent ID"]);
                        for (int p = 0; p < drArr_Folders.Length; p++)
                        {
                            tempFldrID = Int64.Parse((string)drArr_Folders[p]["Folder ID"]);
                            if (tempFldrID == parentFldrID)
                            {
                                strNewPath = drArr_Folders[p]["Absolute Path"] + "\\" + drArr_Folders[j]["3001"];
                                if (drArr_Folders[j]["Absolute Path"] == DBNull.Value || strNewPath != (string)drArr_Folders[j]["Absolute Path"])
                                {
                                    drArr_Folders[j]["Absolute Path"] = drArr_Folders[p]["Absolute Path"] + "\\" + drArr_Folders[j]["3001"];
                                    missingFolders = true;
                                }
                                break;
                            }
                        }
                    }
                }

                return true;

            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Retrieve all the email from normal folder object and store it in table(.dll/DataTable).
        /// </summary>
        /// <param name="folderID">id of the folder object in the file</param>
        /// <param name="p_dTblFolders">contains folder data in tabular form</param>
        /// <returns>a Boolean type value: true value denotes success.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNormalFolderBlock(long folderID, ref System.Data.DataTable p_dTblFolders)
        {
            BTreeDescLeafNode folderObj;
            bool bFolderObjectState = false;

            try
            {
                // :~)
                if (p_dTblFolders == null)
                    p_dTblFolders = new System.Data.DataTable();

                // Read from desc node of index node
                if (TryGetValue(folderID, out folderObj))
                {
                    if (readFolderObject(ref folderObj, ref p_dTblFolders))
                        bFolderObjectState = true;
                    else
                    {
                        // get the child node of the index node, ... thus goes recurrsive...
                        int iChildCnt = (folderObj.ChildNodes != null ? folderObj.ChildNodes.Count : 0);
                        BTreeDescLeafNode tFolderObj = null;
                        while (false == bFolderObjectState && iChildCnt > 0)
                        {
                            tFolderObj = new BTreeDescLeafNode((BTreeDescLeafNodeBase)folderObj.ChildNodes[--iChildCnt], folderID);

                            if (readFolderObject(ref tFolderObj, ref p_dTblFolders))
                                bFolderObjectState = true;
                        }
                    }
                }
                // :~)
            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
            }

            return bFolderObjectState;
        }

        /// <summary>
        /// Retrieve all email from content folder object and store it in table(.dll/DataTable).
        /// </summary>
        /// <param name="conFID">content folder object id</param>
        /// <param name="p_dTblEmail">contains email data in tabular form</param>
        /// <returns> True if successful, false otherwise </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readContentFolderBlock(long fID, long conFID, ref System.Data.DataTable p_dTblEmail)
        {
            BTreeDescLeafNode contFldrObj;
            System.Data.DataTable dTemp = new DataTable();
            try
            {
                // :~)
                if (p_dTblEmail == null)
                    p_dTblEmail = new System.Data.DataTable();

                // :~)
                if (TryGetValue(conFID, out contFldrObj))
                {
                    // Only the "67f2" column of each row is copied into the shared table, tagged
                    // with the owning folder id.
                    if (!readFolderTableContext(contFldrObj, ref dTemp))
                        return false;

                    // :~)

                    if (!p_dTblEmail.Columns.Contains("Folder ID"))
                        p_dTblEmail.Columns.Add("Folder ID");

                    if (!p_dTblEmail.Columns.Contains("67f2"))
                        p_dTblEmail.Columns.Add("67f2");

                    for (int rCnt = 0; rCnt < dTemp.Rows.Count; rCnt++)
                    {
                        DataRow tr = dTemp.Rows[rCnt];
                        DataRow tmpRow = p_dTblEmail.NewRow();
                        tmpRow["Folder ID"] = fID.ToString();
                        if (dTemp.Columns.Contains("67f2"))
                            tmpRow["67f2"] = dTemp.Rows[rCnt]["67f2"];
                        p_dTblEmail.Rows.Add(tmpRow);
                    }

                    // :~)
                    return true;
                }
            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Retrieve all email from hierarchy table object and store it in table(.dll/DataTable).
        /// </summary>
        /// <param name="hierFID">hierarchy table object id</param>
        /// <param name="p_dTblHierarchy">contains email data in tabular form</param>
        /// <returns> True if successful, false otherwise </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readHiearachyFolderBlock(long fID, long hierFID, ref System.Data.DataTable p_dTblHierarchy)
        {
            BTreeDescLeafNode hierFldrObj;
            System.Data.DataTable dTemp = new DataTable();

            try
            {
                // :~)
                if (p_dTblHierarchy == null)
                    p_dTblHierarchy = new System.Data.DataTable();

                // :~)
                if (TryGetValue(hierFID, out hierFldrObj))
                {
                    if (!readFolderTableContext(hierFldrObj, ref dTemp))
                        return false;

                    // :~)
                    if (!p_dTblHierarchy.Columns.Contains("Folder ID"))
                        p_dTblHierarchy.Columns.Add("Folder ID");

                    if (!p_dTblHierarchy.Columns.Contains("3001"))
                        p_dTblHierarchy.Columns.Add("3001");

                    if (!p_dTblHierarchy.Columns.Contains("Hierarchy Folder ID"))
                        p_dTblHierarchy.Columns.Add("Hierarchy Folder ID");

                    if (!p_dTblHierarchy.Columns.Contains("67f2"))
                        p_dTblHierarchy.Columns.Add("67f2");

                    // :~)
                    for (int rCnt = 0; rCnt < dTemp.Rows.Count; rCnt++)
                    {
                        DataRow tmpRow = p_dTblHierarchy.NewRow();

                        tmpRow["Folder ID"] = fID.ToString();
                        tmpRow["Hierarchy Folder ID"] = hierFID.ToString();

                        if (dTemp.Columns.Contains("67f2"))
                            tmpRow["67f2"] = dTemp.Rows[rCnt]["67f2"];

                        if (dTemp.Columns.Contains("3001"))
                            tmpRow["3001"] = dTemp.Rows[rCnt]["3001"];

                        p_dTblHierarchy.Rows.Add(tmpRow);
                    }

                    // :~)
                    return true;
                }
            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool thoroughScan()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private long getAllocationSize(short f_i16Size)
        {
            long dwBlockPageSize = 32 + 32;         // Max frame size + sig etc. size
            long dwMaxTrailerSize = 16;             // This is the maximum post data trailing

            // the size does not include the CRC signatures on either the header or the trailer
            // however, each block is 64 byte aligned. This will give us the actual size of the page.
            long dwPageSize = f_i16Size + dwMaxTrailerSize;

            if (dwPageSize <= dwBlockPageSize)
            {

                dwPageSize = dwBlockPageSize;
            }
            else
            {
                // align X bytes to the block page size
                long dw5 = dwPageSize % dwBlockPageSize;
                if (dw5 != 0)
                    dwPageSize = dwPageSize - dw5 + dwBlockPageSize;

            }

            return dwPageSize;
        }

        /// <summary>
        /// This function iterate all index nodes, links, get all folder and email object and validate it
        /// </summary>
        /// <returns>turn to true if it ends successfully</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool fastScan()
        {
            int dwBadfolders = 0;

            m_RecoveredFolderCount = 1;
            m_OrphanFolderCount = 1;

            short folderType = 0;
            int iIndex = 0;

            if (null == m_allFolderIDList) return false;

            // These must run before the loop so that repaired root and parent entries are included
            // in m_allFolderIDList.
            addMissingRootFolder();     // potentially helps for when the folder hierarchy is completely damaged
            addMissingParentFolders();  // for when a folder object exists but not a link to it has been found.
            #region Initialize Email List
            if (null != m_allMessageList) initEmailListByFolders();
            #endregion

            // To manage EventArgs

            short _prevValue = m_iPrevPercentage;
            short _percentToAdd = 10;
            short currentValue = _prevValue;

            #region Main Loop
            foreach (long folderIDPair in m_allFolderIDList)
            {
                if (m_StopFlag) return false;

                // The low 5 bits of an id give its type. Only type 2 entries are read as folders.
                folderType = (short)(((long)folderIDPair) & 0x1f);

                if (2 == folderType)
                {
                    // found in list 
                    if (!readNormalFolderBlock(folderIDPair, ref m_dTblFolders))
                    {
                        dwBadfolders++;
                        // emergency fold addition
                        addDefaultFolderObject(folderIDPair, ref m_dTblFolders);
                    }
                }

                iIndex++;

                // Progress moves up to 10 points above the starting value. Example: start at 40
                // with 50 folders, and after 25 folders it reports 40 + 25 * 10 / 50 = 45. The
                // checks keep the value from repeating or going backwards.
                currentValue = (short)(_prevValue + iIndex * _percentToAdd / m_allFolderIDList.Count);
                if (currentValue > _prevValue && currentValue <= _prevValue + _percentToAdd && currentValue > m_iPrevPercentage)
                {
                    updateReaderPercentage(currentValue);
                }
            }

            #endregion

            if (null != Progress64Bit)
                Progress64Bit(75, 0L);

            // Paths must exist before Folder objects are built from the rows. Its result is
            // ignored, so folders may come out without paths.
            setFolderPath();

            if (null != m_dTblFolders) m_iTotalObjects = m_dTblFolders.Rows.Count;

            if (null != Progress64Bit)
                Progress64Bit(80, 0L);

            #region Create Folder Objects
            if (null != m_dTblFolders)
            {
                // m_FolderObj is indexed in the same order as m_dTblFolders.Rows, and
                // GetFolderObject relies on that match.
                m_FolderObj = new Folder[m_dTblFolders.Rows.Count];
                for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                {
                    if (m_StopFlag) return false;

                    m_FolderObj[i] = new Folder(m_dTblFolders.Rows[i], (PSTReaderManager)this);

                    m_FolderObj[i].GetSubFoldersList(ref m_dTblFolders);

                    m_FolderObj[i].MapEmailListFromDict();

                    if (0 == m_iScanType) m_iTotalObjects += m_FolderObj[i].TotalRecoverableEmails;
                }
            #endregion

                if (null != Progress64Bit)
                    Progress64Bit(85, 0L);

                #region Folders Hierarchy Reconstruction
                // Links are resolved in a second loop because every Folder must exist before
                // GetObjectLinks can point to others.
                for (int i = 0; i < m_dTblFolders.Rows.Count; i++)
                {
                    m_FolderObj[i].GetObjectLinks(ref m_FolderObj);
                    string strAbsPath = null;
                    // Only paths that do not start at the root are rebuilt through the parent
                    // chain.
                    if (null != m_FolderObj[i].AbsolutePath && !m_FolderObj[i].AbsolutePath.StartsWith("IPMRoot") && getPathUsingParent(m_FolderObj[i], out strAbsPath, m_FolderObj))
                        m_FolderObj[i].SetPath(strAbsPath);
                }
            }
            #endregion

            if (null != Progress64Bit)
                Progress64Bit(90, 0L);

            if (m_StopFlag) return false;

            #region Name to ID Mapping
            m_bNameToIDSuccess = false;
            BTreeDescLeafNode _nameToIDMapRootNode;

            // Node 97 is the root of the named-property map. When it fails, its children are tried
            // from last to first until one succeeds.
            if (TryGetValue(97L, out _nameToIDMapRootNode))
            {
                if (readNameToIDMapping(ref _nameToIDMapRootNode)) m_bNameToIDSuccess = true;
                else
                {
                    // faulty root node start hunting for it
                    int iInnerCnt = (_nameToIDMapRootNode.ChildNodes != null ? _nameToIDMapRootNode.ChildNodes.Count : 0);
                    while (false == m_bNameToIDSuccess && iInnerCnt > 0)
                    {
                        BTreeDescLeafNode _tnameToIDMapRootNode = new BTreeDescLeafNode();
                        _tnameToIDMapRootNode.Id = ((BTreeDescLeafNode)_nameToIDMapRootNode.ChildNodes[iInnerCnt - 1]).Id;
                        _tnameToIDMapRootNode.DescID = ((BTreeDescLeafNode)_nameToIDMapRootNode.ChildNodes[iInnerCnt - 1]).DescID;
                        _tnameToIDMapRootNode.ListID = ((BTreeDescLeafNode)_nameToIDMapRootNode.ChildNodes[iInnerCnt - 1]).ListID;
                        _tnameToIDMapRootNode.ParentID = ((BTreeDescLeafNode)_nameToIDMapRootNode.ChildNodes[iInnerCnt - 1]).ParentID;

                        iInnerCnt--;

                        if (readNameToIDMapping(ref _tnameToIDMapRootNode))
                            m_bNameToIDSuccess = true;
                    }
                }
                #endregion
            }

            if (null != Progress64Bit)
                Progress64Bit(95, 0L);

            // After this the dictionary is null, so any later use of it during this instance would
            // throw.
            m_uniqueFoldersDictList.Clear();
            m_uniqueFoldersDictList = null;

            if (m_IsReadersInstance)
            {
                bool bRaiseEmail = true;

                // In scan type 1 the folder events are raised without the message events.
                if (1 == m_iScanType)
                    bRaiseEmail = false;

                raiseAllFolderEvents(bRaiseEmail, true);
            }

            return true;
        }

        #region Public Region

        /// <summary>
        /// Constructor
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader64Bit()
        {
            XmlConfigurator.Configure();

            //Always reset both file input reader and file output writer
            Close();

            // :~)
            this.fileSize = 0;
            this.m_StrFileName = string.Empty;
            this.m_fileStream = null;
            this.m_BinaryReader = null;

            // :~)
            this.m_FolderObj = null;

            // :~)
            m_StopFlag = false;
            m_StrFileFormat = FileFormat._64BitFormat.ToString();
        }

        /// <summary>
        /// While loding dll for reading email this constructor is used.   
        /// </summary>
        /// <param name="p_bIsIReadersInstance">a Boolean type  value: true value denotes a instances is of type IReaders.</param>
        /// <param name="p_strkey">a string type value: password for license key validation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader64Bit(bool p_bIsIReadersInstance, string p_strkey)
        {
            m_cntRecurrsiveCall = 0;

            // The key is passed as the exception's parameter name, so the message carries no
            // useful name.
            if (string.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);

            if (!"{00000000-0000-0000-0000-000000000000}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            //Always reset both file input reader and file output writer
            Close();

            // :~)
            this.m_FolderObj = null;

            // :~)
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            // :~)
            m_StrFileFormat = FileFormat._64BitFormat.ToString();
        }

        /// <summary>
        /// This constructor calls by IReader.
        /// </summary>
        /// <param name="p_bIsIReadersInstance">a Boolean type  value: true value denotes a instances is of type IReaders.</param>
        /// <param name="p_strTempFolderPath">a string type value:path of the temporary folder</param>
        /// <param name="p_strkey">a string type value: password for license key validation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader64Bit(bool p_bIsIReadersInstance, string p_strTempFolderPath, string p_strkey)
        {
            m_cntRecurrsiveCall = 0;

            if (string.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);

            if (!"{00000000-0000-0000-0000-000000000000}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            //Always reset both file input reader and file output writer
            Close();

            // :~)
            this.m_FolderObj = null;

            // :~)
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            // :~)
            m_StrFileFormat = FileFormat._64BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;

            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }
        }

        /// <summary>
        /// This constructor calls by IReader.
        /// </summary>
        /// <param name="p_bIsIReadersInstance">a Boolean type  value: true value denotes a instances is of type IReaders.</param>
        /// <param name="p_strTempFolderPath">a string type value:path of the temporary folder</param>
        /// <param name="p_strkey">a string type value: password for license key validation.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader64Bit(bool p_bIsIReadersInstance, string p_strTempFolderPath, string p_strkey, List<long> p_objOffsets, List<long> p_lngSizes)
        {
            m_cntRecurrsiveCall = 0;

            if (string.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);

            if (!"{00000000-0000-0000-0000-000000000000}".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();

            //Always reset both file input reader and file output writer
            Close();

            m_lngOffsets = p_objOffsets;
            m_lngSizes = p_lngSizes;
            // :~)
            this.m_FolderObj = null;

            // :~)
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            // :~)
            m_StrFileFormat = FileFormat._64BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;

            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="strFileName">path for a file to be opened and read as email container(64-bit and 64-bit unicode PST file)</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader64Bit(string strFileName)
        {
            m_cntRecurrsiveCall = 0;

            XmlConfigurator.Configure();

            //Always reset both file input reader and file output writer
            Close();

            // :~)
            m_StrFileFormat = FileFormat._64BitFormat.ToString();

            Open(strFileName, false, false);
        }

        /// <summary>
        /// Close the loaded file and set all data members to a determined value
        /// </summary>
        /// <returns>turn to true if it ends successfully</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Close()
        {
            try
            {
                if (m_BinaryReader != null)
                    m_BinaryReader.Close();

                if (m_fileStream != null)
                    m_fileStream.Close();

                // :~)
                m_BinaryReader = null;
                m_fileStream = null;
                fileSize = 0;
                m_StrFileName = string.Empty;
                // :~)
                m_FolderObj = null;

                // :~)
                m_StopFlag = false;
                // Every list and dictionary is reset to empty rather than null, so a later Open
                // starts clean and fastScan's null checks pass.
                m_arrDescMarkLst = new List<long>();
                m_arrIndexMarkLst = new List<long>();
                m_allFolderIDList = new List<long>();
                m_allMessageList = new List<long>();
                m_dTblFolders = new DataTable();

                m_bThoroughScan = false;
                m_bRecoverDeletedItems = false;

                m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNodeBase>();
                m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();

                m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();

                // The name was already cleared above, so the log line never shows the file name.
                m_objLogFile.Info("Close: File " + m_StrFileName + " closed successfully");
                m_StrFileName = string.Empty;
                return true;
            }
            catch (System.Exception ex)
            {
                m_BinaryReader = null;
                m_fileStream = null;
                m_StrFileName = string.Empty;
                
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// has a task to determine whether a email or folder are permantly delteted or not
        /// </summary>
        /// <param name="p_lOffset">data offset</param>
        /// <param name="p_iSize">data size</param>
        /// <returns>turn to true if the emai or folder are permantly delteted</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool isItemDeletedPermanently(long p_lOffset, int p_iSize)
        {
            bool result = false;

            int HEADER_END = 17408;         // Page Header: 0x4400
            int AMAP_SEGMENT_BLOCKS = 253952;   // AMap segment size: 0x3E000
            int SUB_AMAP_SEGMENT_BLOCKS = 512;

            try
            {
                // The segment holding the offset is found from the end of the header. Example: an
                // offset of 17408 + 300000 is in segment 300000 / 253952 = 1, which starts at
                // 17408 + 253952 = 271360.
                long segmentIndex = (p_lOffset - HEADER_END) / AMAP_SEGMENT_BLOCKS;
                long segmentOffset = HEADER_END + segmentIndex * AMAP_SEGMENT_BLOCKS;
                byte[] amap = null;

                if (getBuffer(segmentOffset, SUB_AMAP_SEGMENT_BLOCKS, out amap))
                {
                    long offsForSegment = p_lOffset - segmentOffset;
                    int iFirstByte = (int)(offsForSegment / SUB_AMAP_SEGMENT_BLOCKS);
                    // Selects which of the 8 bits in the map byte covers this offset. Example: for
                    // an offset 1000 bytes into the segment, the byte index is 1000 / 512 = 1 and
                    // the bit index is (1000 / 64) % 8 = 15 % 8 = 7.
                    int iSubSetStart = (int)((offsForSegment / 64) % 8);

                    // Reads two bytes at iFirstByte and shifts left by 8, so only the low byte of
                    // the pair survives, moved into the high half; the tested bit therefore comes
                    // from amap[iFirstByte] alone. Each map byte covers 512 bytes of the segment,
                    // and each bit covers one 64-byte slot.
                    ushort usTemptotal = BitConverter.ToUInt16(amap, iFirstByte);
                    usTemptotal = (ushort)(usTemptotal << 8);

                    ushort mask = 0x8000;   // 1000 0000 0000 0000

                    if (iSubSetStart > 0) mask >>= iSubSetStart;

                    // A clear bit is read as an unallocated slot, so the item is reported as
                    // permanently deleted. If the map cannot be read or an exception occurs, the
                    // result stays false.
                    if ((usTemptotal & mask) == 0) result = true;
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// open the loaded file and set all data members to a determined content
        /// </summary>
        /// <param name="strFileName">path for the file to be opened</param>
        /// <param name="bThoroughScan">it currently turned with no value, may be used in future</param>
        /// <param name="bRecoverDeletedItems">denotes whether recover the deleted item or not</param>
        /// <returns>True if successful, false otherwise</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Open(string strFileName, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            bool returnValue = true;

            try
            {
                // :~)
                m_iScanType = 0;

                // :~)
                m_StrFileName = strFileName;
                openFile(strFileName);

                if (m_IsReadersInstance)
                    RaiseMailBoxFoundEvent();

                // :~)
                InitVars();
                // The scan must fill the id lists before the flags are set and fastScan runs. A
                // stop during the scan returns false without ClearVars.
                startScan(strFileName);

                // :~)
                if (m_StopFlag)
                    return false;

                // :~)
                m_bThoroughScan = bThoroughScan;
                m_bRecoverDeletedItems = bRecoverDeletedItems;

                // :~)
                if (bThoroughScan)
                {
                    // thoroughScan does no work and returns true, so a thorough open builds no
                    // folders.
                    if (returnValue && !thoroughScan())
                        returnValue = false;

                }
                else if (!bThoroughScan)
                {
                    if (returnValue && !fastScan())
                        returnValue = false;
                }

                // Job Done!
                ClearVars();

                if (returnValue && null != Progress64Bit)
                {
                    // This is not a standard implementation of raising the eventhandler but base on this overision. it go with this code.
                    Progress64Bit(100, 0L);
                }

                if (returnValue)
                    updateReaderPercentage(100);

                m_objLogFile.Info("Read : file " + strFileName + "read successfully");
            }
            catch (System.Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            
            // :~)
            return returnValue;
        }

        /// <summary>
        /// check whether data has been completely retrieved or not 
        /// </summary>
        /// <returns>return to true if all data retrieved</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool checkDataPresent()
        {
            bool bValid = true;

            // Any missing or empty folder list, desc map or index map means the scan found nothing
            // usable.
            if (null == m_allFolderIDList || 0 == m_allFolderIDList.Count ||
            null == m_uniqueDescDictList || 0 == m_uniqueDescDictList.Count ||
            null == m_uniqueIndexDictList || 0 == m_uniqueIndexDictList.Count)
                bValid = false;

            return bValid;
        }

        /// <summary>
        /// retrieve all folder object and store it in a particular Folder variable
        /// </summary>
        /// <returns>Folder variable containing all folder object</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Folder[] GetAllFolders()
        {
            Folder[] m_arrFolderObj = null;
            if (null != m_FolderObj)
                m_arrFolderObj = m_FolderObj;
            return m_arrFolderObj;
        }

        /// <summary>
        /// retrieve a particular folder object(type Folder) from folder table specified by folder object id
        /// </summary>
        /// <param name="p_FolderObj">output argument contains folder object</param>
        /// <param name="p_strFolderID">input argument denotes folder object id</param>
        /// <returns>true for success, false for failure</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GetFolderObject(out Folder p_FolderObj, string p_strFolderID)
        {
            p_FolderObj = null;
            try
            {
                if (null != m_dTblFolders && 0 < m_dTblFolders.Rows.Count)
                {
                    for (int i = 0; i < m_dTblFolders.Rows.Count; ++i)
                    {
                        if (System.DBNull.Value != m_dTblFolders.Rows[i]["Folder ID"] && (string)m_dTblFolders.Rows[i]["Folder ID"] == p_strFolderID)
                        {
                            // The row index is used directly in m_FolderObj, which assumes the
                            // array was built from the table in its current row order.
                            p_FolderObj = m_FolderObj[i];
                            return true;
                        }
                    }
                }
            }
            catch (System.Exception ee)
            {
                m_objLogFile.Fatal(ee.Message);
                m_objLogFile.Fatal(ee.StackTrace);
            }
            return false;
        }

        #endregion Public Method
    }
    #endregion
}
#endregion
