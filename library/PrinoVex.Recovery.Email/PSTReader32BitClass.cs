using System;
using System.Data;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region 32-bit reading methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override Boolean SearchRecord(long p_lngRecordId, BLKREF p_brefBTree)
        {
            return searchRecord(p_lngRecordId, p_brefBTree, int.MaxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean searchRecord(long p_lngRecordId, BLKREF p_brefBTree, int p_iParentLevel)
        {
            Boolean returnValue = false;
            // These defaults are replaced by the trailer values before they are used. 41 entries
            // of 12 bytes take 492 bytes, which fits below the trailer at byte 496.
            int cEnt = 41;
            int cbEnt = 12;
            int wSig = 0;

            MemoryStream memoryStream = null;
            BinaryReader binStrRdr = null;
            BTreeIndexNode nodeBTree = new BTreeIndexNode();

            // The lock on m_objBBTDictLock guards the shared leaf dictionary. The leaf branch
            // below also fills that dictionary under the same lock.
            lock (m_objBBTDictLock)
            {
                // A hit in the leaf dictionary loaded earlier ends the search without reading the
                // file.
                if (m_uniqueIndexDictList.ContainsKey(p_lngRecordId)) return true;
            }

            // A zero key, offset or block id cannot be searched and gives false.
            if (p_lngRecordId == 0 || p_brefBTree.iBlockOffset == 0 || p_brefBTree.iBlockId == 0)
                return returnValue;

            memoryStream = null;
            binStrRdr = null;
            nodeBTree = new BTreeIndexNode();
            try
            {
                // getBuffer fills nodeBTree.Data with the 512-byte page at the block offset. If
                // the buffer comes back null, the MemoryStream constructor throws. The catch below
                // then logs it, and the method returns false.
                getBuffer(p_brefBTree.iBlockOffset, 512, out nodeBTree.Data);

                memoryStream = new MemoryStream(nodeBTree.Data);
                binStrRdr = new BinaryReader(memoryStream);

                // The node trailer sits at byte 496 of the 512-byte page. It holds the item count,
                // the maximum entry count, the entry size, the level and a 16-bit signature, in
                // that order.
                binStrRdr.BaseStream.Seek(496L, SeekOrigin.Begin);
                // Each ReadByte advances one byte from 496. Count, maximum, entry size and level
                // come from bytes 496 to 499, and the signature comes from bytes 500 and 501.
                nodeBTree.ItemCount = binStrRdr.ReadByte();
                cEnt = binStrRdr.ReadByte();
                cbEnt = binStrRdr.ReadByte();
                nodeBTree.Level = binStrRdr.ReadByte();
                // BinaryReader reads little-endian, so the two signature bytes 0x80, 0x80 read as
                // the 0x8080 tested for leaves below.
                wSig = binStrRdr.ReadUInt16();
                // Childs keeps every entry read so far, so the previous entry can be fetched by
                // index inside the loop.
                nodeBTree.Childs = new ArrayList();

                // A child's level must be strictly lower than its parent's level. This stops
                // cycles and self-references in a damaged tree from recursing forever. The first
                // call passes int.MaxValue, so any root level is accepted.
                if (nodeBTree.Level >= p_iParentLevel)
                    return returnValue;

                // The stream is rewound because intermediate entries start at byte 0 of the page.
                binStrRdr.BaseStream.Position = 0;

                // Level is a single byte and cannot be negative, so any page that is not a leaf
                // takes the branch for intermediate nodes.
                if (0 == nodeBTree.Level)
                {
                    #region leaf_index_node
                    lock (m_objBBTDictLock)
                    {
                        // Only a leaf page with this signature is loaded. Its entries are added
                        // to those of earlier lookups, so the blocks an item needs stay found
                        // together.
                        if (0x8080 == wSig)
                        {
                            memoryStream.Position = 496L;
                            // The item count byte at 496 is read again into a fresh node. That
                            // node is the one handed to readIndexLeafNode.
                            ushort wItemNo = binStrRdr.ReadByte();
                            BTreeIndexNode NodeBTreeVar = new BTreeIndexNode();
                            NodeBTreeVar.ItemCount = (int)wItemNo;
                            NodeBTreeVar.Level = 0;

                            memoryStream.Position = 0; // reset stream position to 0 to make sure no stream is pending unread.
                            // The call runs while the lock is held, so all dictionary changes made
                            // while loading the leaf share one lock with the lookup at the top.
                            // Its result becomes the search result.
                            returnValue = readIndexLeafNode(NodeBTreeVar, binStrRdr);
                        }
                        else
                        {
                            // A leaf page with any other signature gives false, and none of its
                            // entries are read.
                            returnValue = false;
                        }
                    }
                    #endregion
                }
                else if (nodeBTree.Level > 0)
                {
                    // bMatchFound tells the checks after the loop whether any descent was already
                    // tried.
                    Boolean bMatchFound = false;
                    int index = 0;
                    // curRef and prvRef are declared outside the loop because the fallback checks
                    // after it need the last two entries read.
                    BLKREF curRef = new BLKREF();
                    BLKREF prvRef = new BLKREF();

                    // Each intermediate entry is 12 bytes: key, block id and offset. The loop is
                    // capped by both the trailer's maximum count and its item count, so a corrupt
                    // count cannot run past the entries.
                    for (index = 0; (index < cEnt) && (index < nodeBTree.ItemCount); index++)
                    {
                        curRef = new BLKREF();
                        // The three Int32 reads take 12 bytes in the order key, block id, offset.
                        // The next entry then starts exactly where this one ends.
                        curRef.Id = binStrRdr.ReadInt32();
                        curRef.iBlockId = binStrRdr.ReadInt32();
                        curRef.iBlockOffset = binStrRdr.ReadInt32();
                        nodeBTree.Childs.Add(curRef);

                        prvRef = new BLKREF();
                        // At index 0 there is no previous entry, so prvRef stays a freshly
                        // constructed BLKREF.
                        if (index > 0)
                            prvRef = (BLKREF)(nodeBTree.Childs[index - 1]);
                        // An exact key match descends into that child.
                        if (!returnValue && curRef.Id == p_lngRecordId)
                        {
                            bMatchFound = true;
                            // The recursive call passes this node's level, so the child must be
                            // strictly lower.
                            returnValue = searchRecord(p_lngRecordId, curRef, nodeBTree.Level);
                        }
                        // When the current key passes the target, or repeats the previous key, the
                        // target can only lie under the previous child, so the search descends
                        // there.
                        if (!returnValue && (prvRef.Id == curRef.Id || curRef.Id > p_lngRecordId))
                        {
                            bMatchFound = true;
                            // With keys 100, 200, 300 and target 250, entries 0 and 1 cause no
                            // descent. At entry 2, key 300 exceeds 250, so the search descends
                            // into the child keyed 200.
                            returnValue = searchRecord(p_lngRecordId, prvRef, nodeBTree.Level);
                        }
                        if (returnValue)
                        {
                            // A failed descent does not stop the loop. With keys 100, 200, 300,
                            // 400 and target 250, a miss under 200 leads to a try under 300 at the
                            // next entry, because 400 also exceeds 250.
                            break;
                        }
                    }
                    // If no entry passed the target, the last child is tried, or the previous one
                    // when the last two keys are equal.
                    if (!returnValue && !bMatchFound && prvRef.Id != curRef.Id)
                    {
                        bMatchFound = true;
                        // With keys 100 and 200 and target 500, no key passes the target, so the
                        // search descends into the last child, keyed 200.
                        returnValue = searchRecord(p_lngRecordId, curRef, nodeBTree.Level);
                    }
                    if (!returnValue && !bMatchFound && prvRef.Id == curRef.Id)
                    {
                        bMatchFound = true;
                        returnValue = searchRecord(p_lngRecordId, prvRef, nodeBTree.Level);
                    }
                }
            }
            catch (Exception e)
            {
                // After a logged exception, returnValue keeps whatever it held when the exception
                // was thrown.
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
            }
            finally
            {
                // The finally block runs on every exit, including the early returns. It drops the
                // page buffer and closes the reader and then the stream.
                if (!(null == nodeBTree.Data))
                    nodeBTree.Data = null;
                if (!(null == binStrRdr))
                {
                    binStrRdr.Close();
                    binStrRdr = null;
                }
                if (!(null == memoryStream))
                {
                    memoryStream.Close();
                    memoryStream = null;
                }
            }
            return returnValue;
        }
        #endregion

        #region 32-bit other methods
        /// <summary>
        /// FindRecord searches the block tree from its root for a descriptor key and, optionally, a
        /// list-node key. A key of zero or below skips the search and gives false. Exceptions are
        /// logged and give false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Boolean FindRecord(long p_i64DescSearchKey, long p_i64ListNodeSearchKey)
        {
            Boolean bResult = false;

            try
            {
                // The list-node key is looked up only after the descriptor key is found. Its
                // result does not affect the return value.
                if (p_i64DescSearchKey > 0 &&
                    SearchRecord(p_i64DescSearchKey, m_BrefBlockBTreeRootNode))
                {
                    if (p_i64ListNodeSearchKey > 0)
                        SearchRecord(p_i64ListNodeSearchKey, m_BrefBlockBTreeRootNode);
                    bResult = true;
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
            }

            return bResult;
        }
        #endregion

        #region 32-bit reading Folder object defination
        /// <summary>
        /// readFolderObject finds the descriptor's block in the index dictionary and decodes it
        /// with readDescBlock_Buffered, falling back to child entries. It then copies chosen
        /// properties into a new row of p_dTblFolders. It returns false, with no row added, when
        /// the block is missing, outside the file or undecodable, or when copying throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readFolderObject(ref BTreeDescLeafNode p_contactObj, ref DataTable p_dTblFolders)
        {
            MessageItem tempTblObj;
            BTreeIndexLeafNodeBase XIFCEntry;
            MessageItem.listdata msgData;
            byte[] bytearrPropValues = null;
            byte[] bytearrPropStreamValues = null;
            int iMailItemType = 0;
            int iScanType = 0;
            Int64 i64DescKey = 0;
            Int64 i64ListKey = 0;
            Boolean fStatus = false;
            // getItemValue hands each property value back through this object, which is then cast
            // to a string.
            object synch_objRowByteArr = new object();

            // With system folders skipped, children of 0x2142 are reparented to the root 0x122, so
            // they still get a path.
            if (m_objScanParams.m_bSkipSystemFolders)
            {
                if (p_contactObj.ParentID == 0x2142)
                    p_contactObj.ParentID = 0x122;
            }

            // The low bit of both ids is masked off before lookup. The values are also kept to 32
            // bits.
            i64DescKey = (p_contactObj.DescID & 0x00000000fffffffe);
            // For example, a ListID of 0x1C5 becomes 0x1C4. Any bits above 32 are cleared as well.
            i64ListKey = (p_contactObj.ListID & 0x00000000fffffffe);

            tempTblObj = new MessageItem();

            bytearrPropValues = new byte[0];
            bytearrPropStreamValues = new byte[0];

            #region fetch DescBlock

            // Scan type 1 loads the index leaf holding the descriptor before the dictionary lookup
            // below.
            if (1 == m_iScanType)
                FindRecord(p_contactObj.DescID, 0);

            // Only blocks that lie wholly inside the file are read.
            if (i64DescKey > 0 && TryGetValue(i64DescKey, out XIFCEntry)
                && (XIFCEntry.Offset + XIFCEntry.Size <= fileSize)
                )
            {
                // The base entry is wrapped with the masked key, so decoding works under the same
                // id that was looked up.
                BTreeIndexLeafNode XXIFCEntry = new BTreeIndexLeafNode(XIFCEntry, i64DescKey);
                // The main block counts as failed when decoding returns false or leaves DataItems
                // null.
                if (!readDescBlock_Buffered(ref iMailItemType, ref iScanType, ref XXIFCEntry, ref tempTblObj) ||
                    (null == tempTblObj.DataItems))
                {
                    BTreeIndexLeafNode XXXIFCEntry = null;
                    Boolean isProper_DBlock = false;

                    // If the main descriptor block fails, child entries are tried from last to
                    // first until one decodes.
                    int ChildCount = XIFCEntry.ChildNodes != null ? XIFCEntry.ChildNodes.Count : 0;
                    while (!isProper_DBlock && ChildCount > 0)
                    {
                        // The pre-decrement visits children from the last to the first. With three
                        // children, the indices are 2, 1 and 0.
                        XXXIFCEntry = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)XIFCEntry.ChildNodes[--ChildCount], i64DescKey);

                        // Type, scan type and the item object are reset before each attempt, so a
                        // partial decode from a failed child does not carry into the next one.
                        iMailItemType = -1;
                        iScanType = -1;
                        tempTblObj = new MessageItem();

                        if (XXXIFCEntry != null &&
                            readDescBlock_Buffered(ref iMailItemType, ref iScanType, ref XXXIFCEntry, ref tempTblObj))
                        {
                            isProper_DBlock = true;
                        }
                    }
                    if (!isProper_DBlock) return false;
                }
            }
            else
            {
                // A zero key, a missing index entry or a block outside the file ends the method
                // before any row is built.
                return false;
            }
            #endregion fetch DescBlock

            String stringVal = String.Empty;
            Boolean bstringVal = false;
            String key = String.Empty;

            // The row is filled first and added to the table only at the end, so a failure
            // part-way leaves the table unchanged.
            DataRow dRow = p_dTblFolders.NewRow();
            key = "Folder ID";
            // The column is created on first use, so the check after it always finds it.
            if (!p_dTblFolders.Columns.Contains(key))
                p_dTblFolders.Columns.Add(key, typeof(string));

            if (p_dTblFolders.Columns.Contains(key))
                dRow[key] = p_contactObj.Id.ToString();

            try
            {
                foreach (MessageItem.listdata tempListItems in tempTblObj.DataItems)
                {
                    msgData = tempListItems;

                    stringVal = String.Empty;
                    bstringVal = false;

                    // Only string, boolean and long properties are copied. Each one becomes a
                    // column named by its property tag in lowercase hex.
                    if (((int)ItemTypes.PT_UNICODE == (int)msgData.RefType) ||
                        ((int)ItemTypes.PT_TSTRING == (int)msgData.RefType) ||
                        ((int)ItemTypes.PT_BOOLEAN == (int)msgData.RefType) ||
                        ((int)ItemTypes.PT_LONG == (int)msgData.RefType)
                        )
                    {
                        getItemValue(ref tempTblObj, ref msgData, ref synch_objRowByteArr);
                        // The cast expects getItemValue to leave a string in the object. Any other
                        // type throws, and the catch below drops the whole folder.
                        stringVal = (String)synch_objRowByteArr;
                        bstringVal = true;
                    }

                    if (bstringVal)
                    {
                        // Tags are formatted in lowercase hex, so property 0x3001 lands in column
                        // "3001", the name column that setFolderPath reads.
                        key = msgData.ItemType.ToString("x");
                        if (!p_dTblFolders.Columns.Contains(key))
                            p_dTblFolders.Columns.Add(key, typeof(string));
                        if (!String.IsNullOrEmpty(key) &&
                            ("3001" == key))
                        {
                            // Only the name column is cleaned. Other string properties are stored
                            // as read.
                            removeInvalidCharactersFromName(ref stringVal);
                        }
                        if (p_dTblFolders.Columns.Contains(key))
                            dRow[key] = stringVal;
                    }
                }
            }
            catch (Exception e)
            {
                // When copying throws, the row is not added, and the exception is not logged.
                fStatus = false;
                return fStatus;
            }

            // System folders are left out of the table when skipping is on.
            if (m_objScanParams.m_bSkipSystemFolders)
            {
                // IsSysFolder receives the folder ID as a decimal string.
                if (!IsSysFolder(p_contactObj.Id.ToString()))
                    p_dTblFolders.Rows.Add(dRow);
            }
            else
            {
                p_dTblFolders.Rows.Add(dRow);
            }

            fStatus = true;
            return fStatus;
        }
        #endregion reading Folder object defination

        #region 32-bit reading Email

        /// <summary>
        /// readCompressibleBlock_Buffer decrypts a block already read into memory, keeps it as the
        /// single page, reads the metadata of page 0, and parses a mapping record only for heap
        /// blocks. An empty or null buffer gives false. Any failure returns false, and exceptions
        /// are logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readCompressibleBlock_Buffer(ref byte[] p_bytArrComprBlk, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            if (p_bytArrComprBlk == null || p_bytArrComprBlk.Length == 0)
                return false;

            try
            {
                // The page lists are replaced, so pages from an earlier attempt on the same item
                // are discarded.
                p_tempTblObj.ByteArrPages = new ArrayList();

                // The array is passed by ref, so decryption may change or replace the caller's
                // buffer.
                if (!DecryptCompressibleBlk(ref p_bytArrComprBlk, p_DIDNodeObj.Size))
                    return false;
                p_tempTblObj.ByteArrPages.Add(p_bytArrComprBlk);

                p_tempTblObj.PDataPages = new ArrayList();

                // readPageMetaData reads page index 0. It must run after the decrypted block is
                // added to ByteArrPages and after PDataPages is recreated.
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // Bytes 2 and 3 equal to EC BC mark a heap holding a mapping record. Other blocks
                // are kept as pages only.
                if (0xEC == p_bytArrComprBlk[0x02] &&
                    0xBC == p_bytArrComprBlk[0x03])
                {
                    // readMappingRecord sets p_iMailItemType through its ref argument.
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// readCompressibleBCBlock lets decryptNodePage load and decrypt the pages from the node,
        /// then always reads the page metadata and the mapping record, with no check of the
        /// signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readCompressibleBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                // The compressible variant passes 1 here and the strong variant passes 2.
                // Otherwise the two methods follow the same steps.
                if (!decryptNodePage(
                    1,
                    p_DIDNodeObj,
                    ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;
                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                // Only the block offset and the message are logged here, with no stack trace.
                m_objLogFile.Fatal("readCompressibleBCBlock : Exception recovering Compressible BC block(offset)=" + p_DIDNodeObj.Offset + "; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// readStrongBlock_Buffer follows the same steps as readCompressibleBlock_Buffer, but it
        /// decrypts with DecryptStrongBlk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readStrongBlock_Buffer(ref byte[] p_bytArrStrong, ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            if (p_bytArrStrong == null || p_bytArrStrong.Length == 0)
                return false;

            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                // Unlike the compressible path, this decryption also takes the node's Id along
                // with its size.
                if (!DecryptStrongBlk(p_DIDNodeObj.Id, p_DIDNodeObj.Size, ref p_bytArrStrong))
                    return false;

                p_tempTblObj.ByteArrPages.Add(p_bytArrStrong);
                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // The heap signature is tested on the buffer after decryption, at the same bytes 2
                // and 3.
                if (0xEC == p_bytArrStrong[0x02] &&
                    0xBC == p_bytArrStrong[0x03])
                {
                    if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// readStrongBCBlock follows the same steps as readCompressibleBCBlock, but it asks
        /// decryptNodePage for mode 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readStrongBCBlock(ref int p_iMailItemType, ref BTreeIndexLeafNode p_DIDNodeObj, ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                if (!decryptNodePage(
                    2,
                    p_DIDNodeObj,
                    ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();
                if (!readPageMetaData(0, ref p_tempTblObj))
                    return false;
                if (!readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
                return false;
            }
        }
        #endregion reading Email

        #region 32-bit Extracting information from readers..

        /// <summary>
        /// setFolderPath fills "Parent ID", "Absolute Path" and "Is Deleted" for each row of
        /// m_dTblFolders. It joins the parent's path and the cleaned name, then runs one repair
        /// pass. Errors on single rows are ignored. It returns false only for a missing table or an
        /// error outside the row loop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean setFolderPath()
        {
            if (m_dTblFolders == null)
                return false;

            try
            {
                // The four columns are created up front, so the row indexers below never meet a
                // missing column.
                if (!m_dTblFolders.Columns.Contains("Parent ID"))
                    m_dTblFolders.Columns.Add("Parent ID", typeof(string));
                if (!m_dTblFolders.Columns.Contains("Absolute Path"))
                    m_dTblFolders.Columns.Add("Absolute Path", typeof(string));
                if (!m_dTblFolders.Columns.Contains("Is Deleted"))
                    m_dTblFolders.Columns.Add("Is Deleted", typeof(string));
                if (!m_dTblFolders.Columns.Contains("3001"))
                    m_dTblFolders.Columns.Add("3001", typeof(string));

                // Rows are processed in ascending folder ID order, so a parent usually gets its
                // path before its children.
                DataRow[] dRowFolders = m_dTblFolders.Select().OrderBy(r => long.Parse((string)r["Folder ID"])).ToArray();

                Int64 iID = 0;
                Int64 itemp = 0;
                Int64 iOldID = 0;
                Boolean bAloc = false;

                for (int rowIndex = 0; rowIndex < dRowFolders.Length; rowIndex++)
                {
                    try
                    {
                        string strNewDispName = string.Empty;
                        if (!(DBNull.Value == dRowFolders[rowIndex]["3001"]))
                            strNewDispName = (string)dRowFolders[rowIndex]["3001"];

                        // Slashes and backslashes in names become underscores, because a backslash
                        // is the path separator here.
                        string[] arrStrNewDispName1 = { @"/", @"\" };
                        string strReplacer = "_";

                        strNewDispName = strNewDispName.Replace(arrStrNewDispName1[0], strReplacer);
                        // For example, "A/B\C" becomes "A_B_C".
                        strNewDispName = strNewDispName.Replace(arrStrNewDispName1[1], strReplacer);

                        dRowFolders[rowIndex]["3001"] = strNewDispName;

                        iID = 0;
                        itemp = Int64.Parse((string)dRowFolders[rowIndex]["Folder ID"]);
                        BTreeDescLeafNode desckey;
                        // This TryGetValue reads the descriptor dictionary. A miss leaves iID at 0
                        // and Parent ID unset, so the parent search below looks for folder 0.
                        if (TryGetValue(itemp, out desckey))
                        {
                            iID = desckey.ParentID;
                            dRowFolders[rowIndex]["Parent ID"] = iID.ToString();
                        }

                        // A row is marked deleted unless it is the root. Nothing in this loop
                        // resets that flag for other rows.
                        dRowFolders[rowIndex]["Is Deleted"] = "1";
                        // 0x122 is the folder treated as the root. It gets the fixed name and
                        // path, and it is the only row marked not deleted.
                        if (0x122 == itemp)
                        {
                            dRowFolders[rowIndex]["3001"] = "IPMRoot";
                            dRowFolders[rowIndex]["Absolute Path"] = "IPMRoot";
                            dRowFolders[rowIndex]["Is Deleted"] = "0";
                        }
                        else
                        {
                            // bAloc records that a parent may have been processed after its child,
                            // or that a parent's path was still empty. In both cases a second pass
                            // is needed.
                            if (itemp < iID)
                                bAloc = true;

                            for (int lInd = 0; lInd < dRowFolders.Length; lInd++)
                            {
                                iOldID = Int64.Parse((string)dRowFolders[lInd]["Folder ID"]);
                                if (iOldID == iID)
                                {
                                    if (DBNull.Value == dRowFolders[lInd]["Absolute Path"] ||
                                        String.IsNullOrEmpty((String)dRowFolders[lInd]["Absolute Path"])
                                        )
                                    {
                                        bAloc = true;
                                    }

                                    // A DBNull parent path concatenates as an empty string, so the
                                    // child gets a path such as "\Inbox" until it is repaired.
                                    // Under the root, the path is "IPMRoot\Inbox".
                                    dRowFolders[rowIndex]["Absolute Path"] = dRowFolders[lInd]["Absolute Path"] +
                                        @"\" + dRowFolders[rowIndex]["3001"];
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }

                // At most one corrective pass runs, in descending ID order, so deeper chains may
                // keep stale paths. The loop bound leaves out the last row.
                Int32 iStackLimit = 1;
                // iStackLimit starts at 1, so the body runs at most once, whatever bAloc becomes
                // inside it.
                while (bAloc && iStackLimit-- > 0)
                {
                    // The rows are sorted again from the table in descending ID order, so children
                    // with higher IDs are revisited first.
                    dRowFolders = m_dTblFolders.Select().OrderByDescending(r => long.Parse((string)r["Folder ID"])).ToArray();
                    bAloc = false;
                    string strTemp;
                    for (int rowIndex = 0; rowIndex < dRowFolders.Length - 1; rowIndex++)
                    {
                        // Rows whose descriptor was not found have no Parent ID and are skipped.
                        if (DBNull.Value == dRowFolders[rowIndex]["Parent ID"])
                            continue;
                        iOldID = Int64.Parse((string)dRowFolders[rowIndex]["Parent ID"]);

                        for (int lInd = 0; lInd < dRowFolders.Length; lInd++)
                        {
                            iID = Int64.Parse((string)dRowFolders[lInd]["Folder ID"]);
                            if (iID == iOldID)
                            {
                                strTemp = dRowFolders[lInd]["Absolute Path"] + @"\" + dRowFolders[rowIndex]["3001"];
                                // The path is rewritten only when it is missing or differs from
                                // the parent's current path plus the name. Any change sets bAloc
                                // again.
                                if (DBNull.Value == dRowFolders[rowIndex]["Absolute Path"] ||
                                    strTemp != (string)dRowFolders[rowIndex]["Absolute Path"]
                                    )
                                {
                                    dRowFolders[rowIndex]["Absolute Path"] = dRowFolders[lInd]["Absolute Path"] +
                                        @"\" + dRowFolders[rowIndex]["3001"];
                                    bAloc = true;
                                }
                                break;
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // An outer error leaves any paths already written in place and reports false.
                return false;
            }
        }

        /// <summary>
        /// readNormalFolderBlock creates the table if needed and reads the folder's descriptor
        /// through readFolderObject. When that fails, it tries the descriptor's child entries. A
        /// folder missing from the descriptor dictionary gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readNormalFolderBlock(Int64 folderID, ref DataTable p_dTblFolders)
        {
            BTreeDescLeafNode tempKeyDesc;
            Boolean fStatus = false;

            if (p_dTblFolders == null)
                p_dTblFolders = new DataTable();

            if (TryGetValue(folderID, out tempKeyDesc))
            {
                if (readFolderObject(ref tempKeyDesc, ref p_dTblFolders))
                    fStatus = true;
                else
                {
                    // If the descriptor fails, its children are tried from last to first under the
                    // same folder ID.
                    int iCurrentDesc = tempKeyDesc.ChildNodes != null ? tempKeyDesc.ChildNodes.Count : 0;
                    BTreeDescLeafNode tempKeyAData = null;
                    while (!fStatus && iCurrentDesc > 0)
                    {
                        // Each child is wrapped with folderID, so a row recovered from a child
                        // still carries the parent folder's ID.
                        tempKeyAData = new BTreeDescLeafNode(
                            (BTreeDescLeafNodeBase)tempKeyDesc.ChildNodes[--iCurrentDesc], folderID
                            );
                        if (readFolderObject(ref tempKeyAData, ref p_dTblFolders))
                            fStatus = true;
                    }
                }
            }

            return fStatus;
        }

        /// <summary>
        /// readContentFolderBlock reads the table context of descriptor conFID into a scratch
        /// table. It then adds one row per entry to p_dTblEmail, holding the owning folder ID and
        /// the 67f2 value. It gives false when the descriptor is missing or the table context
        /// cannot be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readContentFolderBlock(Int64 fID, Int64 conFID, ref DataTable p_dTblEmail)
        {
            BTreeDescLeafNode tempKeyDesc;
            DataTable dTblOut = new DataTable();

            if (p_dTblEmail == null)
                p_dTblEmail = new DataTable();

            if (TryGetValue(conFID, out tempKeyDesc))
            {
                if (!readFolderTableContext(tempKeyDesc, ref dTblOut))
                    return false;

                if (!p_dTblEmail.Columns.Contains("Folder ID"))
                    p_dTblEmail.Columns.Add("Folder ID");
                if (!p_dTblEmail.Columns.Contains("67f2"))
                    p_dTblEmail.Columns.Add("67f2");

                for (int ind = 0; ind < dTblOut.Rows.Count; ind++)
                {
                    DataRow dRow = dTblOut.Rows[ind];
                    DataRow newRow = p_dTblEmail.NewRow();
                    // One row is added per content-table entry. The message key 67f2 is linked to
                    // the owning folder ID.
                    newRow["Folder ID"] = fID.ToString();
                    if (dTblOut.Columns.Contains("67f2"))
                        newRow["67f2"] = dTblOut.Rows[ind]["67f2"];
                    p_dTblEmail.Rows.Add(newRow);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// readHiearachyFolderBlock works like readContentFolderBlock, but it reads the hierarchy
        /// descriptor hierFID. It also copies the 3001 name and records hierFID in each row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readHiearachyFolderBlock(Int64 fID, Int64 hierFID, ref DataTable p_dTblHierarchy)
        {
            BTreeDescLeafNode tempKeyDesc;
            DataTable dTblOut = new DataTable();

            if (p_dTblHierarchy == null)
                p_dTblHierarchy = new DataTable();

            if (TryGetValue(hierFID, out tempKeyDesc))
            {
                if (!readFolderTableContext(tempKeyDesc, ref dTblOut))
                    return false;

                if (!p_dTblHierarchy.Columns.Contains("Folder ID"))
                    p_dTblHierarchy.Columns.Add("Folder ID");
                if (!p_dTblHierarchy.Columns.Contains("3001"))
                    p_dTblHierarchy.Columns.Add("3001");
                if (!p_dTblHierarchy.Columns.Contains("Hierarchy Folder ID"))
                    p_dTblHierarchy.Columns.Add("Hierarchy Folder ID");
                if (!p_dTblHierarchy.Columns.Contains("67f2"))
                    p_dTblHierarchy.Columns.Add("67f2");

                for (int ind = 0; ind < dTblOut.Rows.Count; ind++)
                {
                    DataRow newRow = p_dTblHierarchy.NewRow();
                    newRow["Folder ID"] = fID.ToString();
                    newRow["Hierarchy Folder ID"] = hierFID.ToString();
                    if (dTblOut.Columns.Contains("67f2"))
                        newRow["67f2"] = dTblOut.Rows[ind]["67f2"];
                    if (dTblOut.Columns.Contains("3001"))
                        newRow["3001"] = dTblOut.Rows[ind]["3001"];
                    p_dTblHierarchy.Rows.Add(newRow);
                }

                return true;
            }

            return false;
        }
        #endregion

        #region 32-bit Recovery methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean thoroughScan()
        {
            return true;
        }

        /// <summary>
        /// fastScan builds folder rows, falls back to default rows, sets paths, creates Folder
        /// objects, links them, loads the named-property map and raises events, in that order. It
        /// reports progress at fixed points from 75 to 95. It returns false when the folder list is
        /// null or when a stop is requested between steps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean fastScan()
        {
            int nFol = 0;
            int itotalObjects = 0;
            // Both counters are reset to 1 at the start of each scan.
            m_RecoveredFolderCount = 1;
            m_OrphanFolderCount = 1;

            // The folder list must exist. Missing root and parent folders are added before any
            // rows are read.
            if (m_allFolderIDList == null)
                return false;

            addMissingRootFolder();
            addMissingParentFolders();

            if (!(null == m_allMessageList))
                initEmailListByFolders();

            int iStep = 10;
            // The window is based on a snapshot of the percentage, while the last check compares
            // with the field itself.
            int iPrvPercentage = m_iPrevPercentage;
            foreach (Int64 l64FId in m_allFolderIDList)
            {
                if (m_StopFlag)
                    return false;

                // Folders whose block cannot be read still get a default row, so their children
                // keep a parent.
                if (!readNormalFolderBlock(l64FId, ref m_dTblFolders))
                {
                    // nFol counts the folders that got a default row in place of a read one.
                    nFol++;
                    addDefaultFolderObject(l64FId, ref m_dTblFolders);
                }
                itotalObjects++;

                // Progress moves over a window of iStep = 10 points from the previous percentage.
                // For example, 5 of 20 folders from 40 gives 40 + 5*10/20 = 42. It is reported
                // only when it rises.
                Int16 sPercentage = (Int16)(
                    iPrvPercentage +
                    (itotalObjects * iStep / m_allFolderIDList.Count)
                    );

                if (sPercentage > iPrvPercentage &&
                    sPercentage <= iPrvPercentage + iStep &&
                    sPercentage > m_iPrevPercentage)
                {
                    updateReaderPercentage(sPercentage);
                }
            }

            if (Progress32Bit != null)
                Progress32Bit(75, 0L);

            // Paths must be set before the Folder objects are built, because these objects read
            // Absolute Path from the rows.
            setFolderPath();
            
            if (!(null == m_dTblFolders))
                m_iTotalObjects = m_dTblFolders.Rows.Count;

            if (Progress32Bit != null)
                Progress32Bit(80, 0L);

            if (m_dTblFolders != null)
            {
                // The array is indexed in step with the table rows, so index nInd matches row
                // nInd.
                m_FolderObj = new Folder[m_dTblFolders.Rows.Count];

                for (int nInd = 0; nInd < m_dTblFolders.Rows.Count; nInd++)
                {
                    if (m_StopFlag)
                        return false;

                    m_FolderObj[nInd] = new Folder(m_dTblFolders.Rows[nInd], this);

                    m_FolderObj[nInd].GetSubFoldersList(ref m_dTblFolders);
                    m_FolderObj[nInd].MapEmailListFromDict();

                    // In scan type 0, recoverable emails are added to the object total used for
                    // progress.
                    if (0 == m_iScanType)
                        m_iTotalObjects += (int)m_FolderObj[nInd].TotalRecoverableEmails;
                }

                if (Progress32Bit != null)
                    Progress32Bit(85, 0L);

                for (int nInd = 0; nInd < m_dTblFolders.Rows.Count; nInd++)
                {
                    // Linking runs in a separate loop because GetObjectLinks receives the whole
                    // array, which must already hold every Folder.
                    m_FolderObj[nInd].GetObjectLinks(ref m_FolderObj);
                    String strOutputPath = null;
                    // Folders outside IPMRoot get a path rebuilt through their parent links.
                    if (m_FolderObj[nInd].AbsolutePath != null && (
                        !(m_FolderObj[nInd].AbsolutePath.StartsWith("IPMRoot")) &&
                        getPathUsingParent(m_FolderObj[nInd], out strOutputPath, m_FolderObj)
                        ))
                        m_FolderObj[nInd].SetPath(strOutputPath);
                }
            }

            if (Progress32Bit != null)
                Progress32Bit(90, 0L);

            if (m_StopFlag)
                return false;

            // The flag is cleared first, so it is true only when the mapping of this scan
            // succeeds.
            m_bNameToIDSuccess = false;
            BTreeDescLeafNode ptyp_0X0061;
            // Node 0x61 holds the named-property map. If it fails, its children are tried from
            // last to first.
            if (TryGetValue(0x0061L, out ptyp_0X0061))
            {
                if (readNameToIDMapping(ref ptyp_0X0061))
                {
                    m_bNameToIDSuccess = true;
                }
                else
                {
                    Int32 ChildCount = ptyp_0X0061.ChildNodes != null ? ptyp_0X0061.ChildNodes.Count : 0;
                    while (!m_bNameToIDSuccess && ChildCount > 0)
                    {
                        BTreeDescLeafNode ptyp_0X0061Child = new BTreeDescLeafNode();
                        // The child's four ids are copied into a fresh descriptor node before the
                        // mapping is read from it.
                        ptyp_0X0061Child.Id = ((BTreeDescLeafNode)ptyp_0X0061.ChildNodes[ChildCount - 1]).Id;
                        ptyp_0X0061Child.DescID = ((BTreeDescLeafNode)ptyp_0X0061.ChildNodes[ChildCount - 1]).DescID;
                        ptyp_0X0061Child.ListID = ((BTreeDescLeafNode)ptyp_0X0061.ChildNodes[ChildCount - 1]).ListID;
                        ptyp_0X0061Child.ParentID = ((BTreeDescLeafNode)ptyp_0X0061.ChildNodes[ChildCount - 1]).ParentID;
                        --ChildCount;
                        if (readNameToIDMapping(ref ptyp_0X0061Child))
                            m_bNameToIDSuccess = true;
                    }
                }
            }

            if (Progress32Bit != null)
                Progress32Bit(95, 0L);

            // The folder dictionary is released and set to null, so nothing may use it after the
            // scan.
            m_uniqueFoldersDictList.Clear();
            m_uniqueFoldersDictList = null;

            if (m_IsReadersInstance)
            {
                Boolean bScanFlag = true;
                if (1 == m_iScanType)
                    bScanFlag = false;
                // Events are raised only for instances built as readers. Scan type 1 passes false
                // as the scan flag.
                raiseAllFolderEvents(bScanFlag, true);
            }

            return true; //Success
        }
        #endregion Recovery methods

        #region 32-bit constructors and file methods

        /// <summary>
        /// The default constructor configures log4net from the application config. It then resets
        /// all state through Close and clears the file fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit()
        {
            XmlConfigurator.Configure();
            // Close writes to the log, so logging is configured before it runs. Close also creates
            // the fresh dictionaries and lists.
            Close();
            fileSize = 0;
            m_StrFileName = String.Empty;
            m_fileStream = null;
            m_BinaryReader = null;
            m_FolderObj = null;
            m_StopFlag = false;
            m_StrFileFormat = FileFormat._32BitFormat.ToString();
        }

        /// <summary>
        /// This constructor checks the key first. It then configures logging, resets state and
        /// records whether the instance acts as a reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit(Boolean p_bIsIReadersInstance, String p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            // The keyed constructors throw unless the given key matches exactly.
            if (!"<READER_ACCESS_KEY>".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();
            Close();
            m_FolderObj = null;
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            m_StrFileFormat = FileFormat._32BitFormat.ToString();
        }

        /// <summary>
        /// Besides the reset, this constructor stores the temp folder path. Reader instances also
        /// get a new GUID, stored as a string in m_strReaderID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit(Boolean p_bIsIReadersInstance, String p_strTempFolderPath, String p_strkey)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"<READER_ACCESS_KEY>".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();
            Close();
            m_FolderObj = null;
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            m_StrFileFormat = FileFormat._32BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;
            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }
        }

        /// <summary>
        /// This constructor also keeps the caller's offset and size lists by reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit(Boolean p_bIsIReadersInstance, String p_strTempFolderPath, String p_strkey, List<long> p_lngOffsets, List<long> p_lngSizes)
        {
            if (String.IsNullOrEmpty(p_strkey))
                throw new ArgumentNullException(p_strkey);
            if (!"<READER_ACCESS_KEY>".Equals(p_strkey))
                throw new Exception();

            XmlConfigurator.Configure();
            Close();
            m_lngOffsets = p_lngOffsets;
            m_lngSizes = p_lngSizes;
            m_FolderObj = null;
            m_StopFlag = false;
            m_IsReadersInstance = p_bIsIReadersInstance;
            m_StrFileFormat = FileFormat._32BitFormat.ToString();
            m_strTempFolderPath = p_strTempFolderPath;
            if (m_IsReadersInstance)
            {
                m_objInstanceGuid = Guid.NewGuid();
                m_strReaderID = Convert.ToString(m_objInstanceGuid);
            }
        }

        /// <summary>
        /// This constructor only configures logging, resets state through Close and sets the
        /// format.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PSTReader32Bit(String strFileName)
        {
            XmlConfigurator.Configure();
            Close();
            m_StrFileFormat = FileFormat._32BitFormat.ToString();
        }

        /// <summary>
        /// Close closes the reader before its stream, releases the folder objects and recreates
        /// every list, table and dictionary. If something throws, only the handles and the name are
        /// cleared, the error is logged and false is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean Close()
        {
            try
            {
                if (m_BinaryReader != null)
                    m_BinaryReader.Close();
                if (m_fileStream != null)
                    m_fileStream.Close();

                m_BinaryReader = null;
                m_fileStream = null;
                fileSize = 0;
                m_FolderObj = null;
                m_StopFlag = false;
                m_allFolderIDList = new List<long>();
                m_allMessageList = new List<long>();
                m_dTblFolders = new DataTable();
                m_bThoroughScan = false;
                m_bRecoverDeletedItems = false;
                // Close resets every dictionary and list, so the reader can be reused for another
                // file.
                m_uniqueIndexDictList = new Dictionary<long, BTreeIndexLeafNodeBase>();
                m_uniqueDescDictList = new Dictionary<long, BTreeDescLeafNode>();
                m_IDToNameDictList = new Dictionary<int, NameToIDEntry>();

                // The file name is logged before it is cleared on the next line.
                m_objLogFile.Info("Close: File " + m_StrFileName + " closed successfully");
                m_StrFileName = String.Empty;
                return true;
            }
            catch (Exception e)
            {
                m_BinaryReader = null;
                m_fileStream = null;
                m_StrFileName = String.Empty;
                m_objLogFile.Fatal("Close: Exception Closing file; Exception : " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// isItemDeletedPermanently reads the allocation map page covering p_lOffset and tests one
        /// bit. A clear bit gives true. p_iSize is not used in the test.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean isItemDeletedPermanently(long p_lOffset, int p_iSize)
        {
            Boolean bDeleted = false;
            int iFirstMapOffset = 0x4400;
            int iMapCoverage = 0x3E000;

            try
            {
                // Locates the allocation map page that covers this offset: maps start at 0x4400
                // and each one covers 0x3E000 bytes. For example, offset 0x50000 gives index
                // (0x50000-0x4400)/0x3E000 = 0, so the map at 0x4400 is read.
                long lMapIndex = (p_lOffset - iFirstMapOffset) / iMapCoverage;
                long lMapOffset = iFirstMapOffset + lMapIndex * iMapCoverage;
                byte[] bytArrMap = null;

                if (getBuffer(lMapOffset, 512, out bytArrMap))
                {
                    // The offset relative to the map page picks the byte and bit to test; the
                    // map's bits follow 4 bytes of padding. For example, a relative offset of
                    // 0x1040 gives byte 4 + 0x1040/512 = 12 and bit (0x1040/64)%8 = 1.
                    long lRelOffset = p_lOffset - lMapOffset;
                    // The largest relative offset inside a map, 0x3DFFF, gives byte 4 + 495 = 499.
                    // The two-byte read therefore stays within the 512-byte page.
                    int iByteIndex = 4 + (int)(lRelOffset / 512);
                    int iBitIndex = (int)(lRelOffset / 64 % 8);

                    // The bit is tested after shifting the low byte into the high byte. A clear
                    // bit means the block is treated as freed, and so is reported as deleted
                    // permanently.
                    ushort wMapValue = BitConverter.ToUInt16(bytArrMap, iByteIndex);
                    // On little-endian machines, the shift keeps only the byte at iByteIndex,
                    // moved to the high half. For example, byte 0x40 with bit 1 gives 0x4000, and
                    // the mask 0x4000 finds it set.
                    wMapValue <<= 8;
                    ushort wMask = 0x8000;
                    // iBitIndex is always 0 to 7 here, so the mask runs from 0x8000 down to
                    // 0x0100, always within the high byte.
                    if (iBitIndex > 0)
                        wMask >>= iBitIndex;

                    // If reading the map fails or anything throws, the block is reported as not
                    // deleted.
                    if ((wMapValue & wMask) == 0)
                        bDeleted = true;
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.Message);
            }

            return bDeleted;
        }
        #endregion
    }
}
