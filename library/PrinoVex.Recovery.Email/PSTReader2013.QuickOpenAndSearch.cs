/*
 * Filters contact tables and reads the mailbox file's two B-trees. QuickOpen opens the file and
 * calls ReadBTrees, which reads the two root references from the first 4096-byte page and walks
 * the node tree recursively, checking each leaf page and reporting progress. It then runs a
 * thorough or a fast scan. SearchRecord and FindRecord descend the block tree on demand from
 * m_BrefBlockBTreeRootNode and cache what they find in m_uniqueIndexDictList and
 * m_uniqueDescDictList, using m_objBBTDictLock for the index cache. GetContactTable gathers
 * recovered contact rows into one table, and GetContacts selects rows from such a table with a
 * DataTable filter expression.
 */
namespace PrinoVex.Recovery.Email
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Data;

    #region Namespace : PSTReader2013

    public partial class PSTReader2013 : PSTReaderManager
    {
        #region Function: GetContacts

        /// <summary>
        /// Picks one of three modes. When only the all-field filter is given, a row matches if any
        /// listed column contains it. When only the first-name filter is given, a row matches if
        /// its First Name starts with any one of the filter's characters. "#ALL#" in either
        /// argument selects every row. Any other combination, such as both empty or both set,
        /// returns a new DataTable with no columns. Matches come back in a copy of m_dTblObj's
        /// schema, sorted by First Name ascending; a null m_dTblObj gives a column-less empty
        /// table.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataTable GetContacts(string p_strFirstNameFilter, string p_strAllFieldFilter, DataTable m_dTblObj)
        {
            string strFilter = string.Empty;
            DataTable dTblFilterOutput = new DataTable();

            if ((p_strFirstNameFilter == null || p_strFirstNameFilter == string.Empty) && (p_strAllFieldFilter != null && p_strAllFieldFilter != string.Empty) && p_strAllFieldFilter != "#ALL#")
            {
                // Escapes the value before it goes between quotes, so a quote cannot end the
                // literal and * or % match themselves instead of acting as wildcards.
                p_strAllFieldFilter = EscapeLikeValue(p_strAllFieldFilter);
                // Every column name here must exist in m_dTblObj, because Select throws on an
                // unknown column and the catch below then turns the result into null.
                strFilter = "[First Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Title] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[First Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Nickname] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Job Title] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Profession] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Company Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Department] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Manager Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Assistant Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Business Postal Code] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Home Postal Code] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Other Postal Code] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Business Telephone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Business Phone2] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Assistant Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Company Main Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Home Telephone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Home Phone2] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Mobile Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Car Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Radio Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Pager Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Callback Telephone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Telex Number] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[TTY/TDD Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[ISDN Number] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Other Phone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Primary Telephone] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Business Fax] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Home Fax] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Email Address 1 Address] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Ftp Site] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Business Home Page] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Personal Home Page] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Folder Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Sender Structure Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Sender Access Method] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Sender Address] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Second Sender Structure Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Second Sender Access Method] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Second Sender Address] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Creation Date] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Modification Date] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Contact Account Name] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                strFilter = strFilter + "[Anniversary] LIKE '%" + p_strAllFieldFilter + "%' OR ";
                // The last term has no trailing OR, so the expression stays well formed.
                strFilter = strFilter + "[Birthday] LIKE '%" + p_strAllFieldFilter + "%'";
            }
            else if (p_strFirstNameFilter != null && p_strFirstNameFilter != string.Empty && (p_strAllFieldFilter == null || p_strAllFieldFilter == string.Empty) && p_strFirstNameFilter != "#ALL#")
            {
                // Each character becomes its own prefix test. For example, "ab" yields [First
                // Name] LIKE 'a%' OR [First Name] LIKE 'b%', which matches names starting with a
                // or with b, not names starting with "ab".
                char[] chArray = p_strFirstNameFilter.ToCharArray();

                for (int iCharCount = 0; iCharCount < chArray.Length; iCharCount++)
                {
                    strFilter = strFilter + "[First Name] LIKE '" + EscapeLikeValue(chArray[iCharCount].ToString()) + "%'";
                    // The OR joiner is left off after the final character.
                    if (iCharCount < chArray.Length - 1)
                        strFilter += " OR ";
                }
            }
            else if (p_strFirstNameFilter == "#ALL#" || p_strAllFieldFilter == "#ALL#")
                strFilter = string.Empty;
            else
                return dTblFilterOutput;

            try
            {
                dTblFilterOutput = new DataTable();
                // Clone copies only the schema, so the output has m_dTblObj's columns but none of
                // its rows.
                if (m_dTblObj != null)
                    dTblFilterOutput = m_dTblObj.Clone();
                dTblFilterOutput.Rows.Clear();
                if (m_dTblObj != null && m_dTblObj.Rows != null)
                {
                    // An empty strFilter (the "#ALL#" case) makes Select return every row.
                    DataRow[] dRowArr = m_dTblObj.Select(strFilter, "[First Name] ASC");
                    foreach (DataRow dRow in dRowArr)
                    {
                        dTblFilterOutput.ImportRow(dRow);
                    }
                }

                return dTblFilterOutput;
            }
            catch (Exception Ex)
            {
                // A failure is logged and the caller gets null, which differs from the empty table
                // returned for an unmatched filter combination.
                m_objLogFile.Fatal(Ex.Message);
                m_objLogFile.Fatal(Ex.StackTrace);
                dTblFilterOutput = null;
                return dTblFilterOutput;
            }
        }

        /// <summary>
        /// Makes a value literal inside a LIKE pattern. In DataTable expressions, * and % are
        /// wildcards and brackets are special, so each of them is wrapped in brackets. A single
        /// quote is doubled so it stays inside the string literal. For example, 50%'s becomes
        /// 50[%]''s. A null argument throws at the Length read, so callers pass non-empty strings.
        /// </summary>
        private static string EscapeLikeValue(string p_strValue)
        {
            StringBuilder sbEscaped = new StringBuilder(p_strValue.Length);
            foreach (char ch in p_strValue)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
                    sbEscaped.Append('[').Append(ch).Append(']');
                else if (ch == '\'')
                    sbEscaped.Append("''");
                else
                    sbEscaped.Append(ch);
            }
            return sbEscaped.ToString();
        }

        /// <summary>
        /// The contacts of the opened mailbox as the table GetContacts filters: every item of every
        /// folder is recovered as Folder.GetItem recovers it, each contact's row is merged in by
        /// column name, and the columns are laid out by reorderContactTblColumn. The recovered row
        /// is the item's only reading (recoverItemBase releases the item's pages after it, so
        /// addRowToTable cannot read the item again), and its column names hold for a table of
        /// that one row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DataTable GetContactTable()
        {
            // Starts with no columns and gains them from each merged row's table. With no folders
            // or no contacts, the caller gets a column-less table after reorderContactTblColumn.
            DataTable dTblContacts = new DataTable();
            for (int iFolder = 0; null != m_FolderObj && iFolder < m_FolderObj.Length; iFolder++)
                for (int iItem = 0; iItem < m_FolderObj[iFolder].TotalRecoverableEmails; iItem++)
                {
                    BTreeDescLeafNode btDescNode;
                    // Each item gets a row in a new table of its own, so recoverItem can shape
                    // that table's columns to the item before the merge.
                    DataRow dRowItem = new DataTable().NewRow();
                    DataTable dTblAttachments, dTblRecipients;
                    int iMailItemType = 0;
                    try
                    {
                        // The conditions short-circuit in order: descriptor lookup, recovery, then
                        // the item-type check. A failed descriptor lookup therefore never reaches
                        // recoverItem.
                        if (m_FolderObj[iFolder].GetItemDescriptor(iItem, out btDescNode) &&
                            recoverItem(btDescNode, ref dRowItem, out dTblAttachments, out dTblRecipients, ref iMailItemType, null) &&
                            (int)DataSets.Contact == iMailItemType)
                        {
                            // NewRow leaves the row detached, and Merge copies only the rows held
                            // in the table's Rows collection, so the row has to be added before
                            // merging.
                            dRowItem.Table.Rows.Add(dRowItem);
                            // Merge matches columns by name and adds any columns dTblContacts
                            // lacks, so contacts with different fields end up in one widening
                            // table.
                            dTblContacts.Merge(dRowItem.Table);
                        }
                    }
                    catch (Exception Ex)
                    {
                        // As in addRowToTable, an item that cannot be added costs only its own row.
                        m_objLogFile.Fatal(Ex.Message);
                        m_objLogFile.Fatal(Ex.StackTrace);
                    }
                }
            reorderContactTblColumn(dTblContacts);
            return dTblContacts;
        }

        #endregion
        #region function : SearchDescIndexLeafNode

        /// <summary>
        /// Scans a block-tree leaf page from the reader's current position, which the caller sets
        /// to byte 0. It reads up to ItemCount entries of 32 bytes each and stops at the first
        /// valid entry whose Id equals p_lngRecordId. That entry is stored in the dictionary under
        /// its Id unless the key is already present. It returns true only on a match; a read error
        /// ends the scan and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SearchDescIndexLeafNode(Dictionary<long, BTreeDescLeafNode> p_DictionaryList, BTreeIndexNode p_DNode, long p_lngRecordId, BinaryReader p_binReader)
        {
            BTreeDescLeafNode dLeafNodeObj = new BTreeDescLeafNode();
            bool blnFound = false;

            // Rejects the node when the item count is negative or above 126, the most entries that
            // fit in the 4056-byte entry area of one block; each entry is 32 bytes (three Int64,
            // one Int32 and 4 bytes of padding).
            if (p_DictionaryList == null || p_binReader == null || p_DNode.ItemCount < 0 || p_DNode.ItemCount > 126)
            {
                m_objLogFile.Fatal("SearchDescIndexLeafNode : Some objects are uninitialized");
                return blnFound;
            }
            try
            {
                for (int iCtr = 0; iCtr < 126 && iCtr < p_DNode.ItemCount; iCtr++)
                {
                    BTreeDescLeafNode dTmpLeafNode = new BTreeDescLeafNode();
                    dTmpLeafNode.Id = p_binReader.ReadInt64();
                    dTmpLeafNode.DescID = p_binReader.ReadInt64();
                    dTmpLeafNode.ListID = p_binReader.ReadInt64();
                    dTmpLeafNode.ParentID = p_binReader.ReadInt32();
                    // Skips the 4 padding bytes so the next read starts at the next 32-byte entry.
                    p_binReader.BaseStream.Position += 4;
                    dTmpLeafNode.ChildNodes = null;
                    // The mask is 0x7FFFFFFFFFFFFFFE, which clears bit 0 and the sign bit. For
                    // example, a DescID of 37 becomes 36.
                    dTmpLeafNode.DescID &= 9223372036854775806;
                    dTmpLeafNode.ListID &= 9223372036854775806;

                    // Entries below these minimums are skipped and never match, even if their Id
                    // equals the key.
                    if (dTmpLeafNode.Id < 33 || dTmpLeafNode.DescID < 4 || dTmpLeafNode.ListID < 0 || dTmpLeafNode.ParentID < 0)
                        continue;

                    if (dTmpLeafNode.Id == p_lngRecordId)
                    {
                        // If the key is already present, the stored entry is kept and the new one
                        // is not written, yet the method still reports a match.
                        if (!p_DictionaryList.ContainsKey(p_lngRecordId))
                            p_DictionaryList.Add(dTmpLeafNode.Id, dTmpLeafNode);
                        blnFound = true;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return blnFound;
        }

        #endregion

        #region function : SearchIndexLeafNode

        /// <summary>
        /// Scans an index leaf page of 24-byte entries: an Int64 Id, an Int64 Offset, a UInt16 Size
        /// and 6 padding bytes. At 169 entries, 169 × 24 = 4056 bytes, which fills the area before
        /// the page trailer. It stops at the first entry whose Id equals the key and whose Offset
        /// lies inside the file. That entry is added to the dictionary unless the key is already
        /// there. Errors are logged and give false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SearchIndexLeafNode(Dictionary<long, BTreeIndexLeafNode> p_DictionaryList, BTreeIndexNode p_INode, long p_lngRecordId, BinaryReader p_binReader)
        {
            if (p_DictionaryList == null || p_binReader == null || p_INode.ItemCount < 0 || p_INode.ItemCount > 169)
            {
                m_objLogFile.Fatal("SearchIndexLeafNode : Some objects are uninitialized");
                return false;
            }

            try
            {
                bool blnFound = false;
                BTreeIndexLeafNode idxNodeFound;

                for (int iCtr = 0; iCtr < p_INode.ItemCount; iCtr++)
                {
                    idxNodeFound = new BTreeIndexLeafNode();
                    idxNodeFound.Id = p_binReader.ReadInt64();
                    idxNodeFound.Offset = p_binReader.ReadInt64();
                    idxNodeFound.Size = p_binReader.ReadUInt16();
                    // Skips the padding to keep the 24-byte stride.
                    p_binReader.BaseStream.Position += 6;
                    idxNodeFound.ChildNodes = null;

                    // An entry pointing at or past the end of the file is passed over, so it can
                    // never be returned.
                    if (idxNodeFound.Offset >= fileSize)
                        continue;
                    if (idxNodeFound.Id == p_lngRecordId)
                    {
                        if (!p_DictionaryList.ContainsKey(p_lngRecordId))
                            p_DictionaryList.Add(idxNodeFound.Id, idxNodeFound);
                        blnFound = true;
                        break;
                    }
                }

                return blnFound;
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
                return false;
            }

        }

        #endregion
        #region Function SearchRecord

        /// <summary>
        /// Finds p_lngRecordId by reading the 4096-byte page at p_brefBTree.iBlockOffset and
        /// recursing into child pages. The page trailer at byte 4056 supplies the entry count, the
        /// maximum entry count, the entry size, the level and the signature. At level 0, an index
        /// leaf (0x8080) is loaded whole into the index cache under m_objBBTDictLock, and a 0x8181
        /// leaf is searched with SearchDescIndexLeafNode. Exceptions are logged and give false. The
        /// finally block releases the page buffer and closes the reader and stream on every path.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal override bool SearchRecord(long p_lngRecordId, BLKREF p_brefBTree)
        {
            bool blnRet = false;
            // These defaults are overwritten from the page trailer before any use.
            int iCtr = 20;
            int nItemSize = 24;
            int nBlockSignature = 0;

            lock (m_objBBTDictLock)
            {
                // An id already in the index cache returns true without reading the file.
                if (m_uniqueIndexDictList.ContainsKey(p_lngRecordId) == true)
                    return true;
            }
            // A zero id, block id or block offset gives false. Among other cases, this is what
            // happens when the descent below hands in the zeroed placeholder reference.
            if (p_lngRecordId == 0 || p_brefBTree.iBlockOffset == 0 || p_brefBTree.iBlockId == 0)
                return blnRet;

            MemoryStream memStream = null;
            BinaryReader objBinaryReader = null;
            BTreeIndexNode nodeBTreeBlock = new BTreeIndexNode();
            try
            {
                getBuffer(p_brefBTree.iBlockOffset, 4096, out nodeBTreeBlock.Data);

                memStream = new MemoryStream(nodeBTreeBlock.Data);
                objBinaryReader = new BinaryReader(memStream);

                // The trailer starts at 4056 (0x0FD8), so entries occupy bytes 0 to 4055.
                objBinaryReader.BaseStream.Seek(4056, SeekOrigin.Begin);
                nodeBTreeBlock.ItemCount = objBinaryReader.ReadInt16();
                iCtr = objBinaryReader.ReadInt16();
                nItemSize = objBinaryReader.ReadByte();
                nodeBTreeBlock.Level = objBinaryReader.ReadByte();
                objBinaryReader.BaseStream.Position += 10;
                nBlockSignature = objBinaryReader.ReadUInt16();
                nodeBTreeBlock.Childs = new System.Collections.ArrayList();
                // Rewinds so that entry reads start at the first entry of the page.
                objBinaryReader.BaseStream.Position = 0;

                if (0 == nodeBTreeBlock.Level)
                {
                    // Search for the key in the block
                    if (nBlockSignature == 0x8080) //Index Tree
                    {
                        lock (m_objBBTDictLock)
                        {
                            // Checks the signature again inside the lock, so the load only
                            // happens for an index leaf page.
                            if (nBlockSignature == 0x8080)
                            {
                                // Reaching an index leaf adds this page's entries to the cache. The
                                // result is true if readIndexLeafNode succeeds, even when the
                                // requested id is not on this page.

                                memStream.Position = 4056;
                                Int16 iSize = objBinaryReader.ReadInt16();
                                BTreeIndexNode nodeBTreeLeafBlock = new BTreeIndexNode();
                                nodeBTreeLeafBlock.ItemCount = iSize;
                                nodeBTreeLeafBlock.Level = 0;
                                memStream.Position = 0;
                                blnRet = readIndexLeafNode(nodeBTreeLeafBlock, objBinaryReader);
                            }
                            else
                                blnRet = false;
                        }
                    }
                    else if (nBlockSignature == 0x8181 && SearchDescIndexLeafNode(m_uniqueDescDictList, nodeBTreeBlock, p_lngRecordId, objBinaryReader))
                    {
                        blnRet = true;
                    }
                    else
                    {
                        blnRet = false;
                    }
                }
                else if (nodeBTreeBlock.Level > 0)
                {
                    //Search in BTree Level 
                    bool isProcessed = false;

                    int iRecCtr = 0;
                    BLKREF bref = new BLKREF(), brefTemp = new BLKREF();

                    // Each interior entry is 24 bytes: the lowest key of its subtree, a block id
                    // and a block offset. The loop is bounded by both trailer counts.
                    for (iRecCtr = 0; iRecCtr < iCtr && iRecCtr < nodeBTreeBlock.ItemCount; iRecCtr++)
                    {
                        bref = new BLKREF();
                        bref.Id = objBinaryReader.ReadInt64();
                        bref.iBlockId = objBinaryReader.ReadInt64();
                        bref.iBlockOffset = objBinaryReader.ReadInt64();
                        nodeBTreeBlock.Childs.Add(bref);

                        brefTemp = new BLKREF();
                        // For the first entry, brefTemp stays a zeroed BLKREF, so recursing into
                        // it returns false at once through the zero checks above.
                        if (iRecCtr > 0)
                        {
                            brefTemp = (BLKREF)nodeBTreeBlock.Childs[iRecCtr - 1];
                        }

                        // An exact key match descends into that entry's subtree.
                        if (!blnRet && bref.Id == p_lngRecordId)
                        {
                            isProcessed = true;
                            blnRet = SearchRecord(p_lngRecordId, bref);
                        }

                        // When an entry's key passes the wanted id, or repeats the previous key,
                        // the id can only lie under the previous entry. For example, with keys 10,
                        // 40 and 90 and a wanted id of 55, the third entry sends the search into
                        // the subtree of 40.
                        if (!blnRet && (brefTemp.Id == bref.Id || bref.Id > p_lngRecordId))
                        {
                            isProcessed = true;
                            blnRet = SearchRecord(p_lngRecordId, brefTemp);
                        }

                        // The loop stops at the first successful descent. After a failed descent
                        // it goes on to later entries.
                        if (blnRet) { break; }
                    }

                    // If no entry triggered a descent, the id is above every key on the page, so
                    // the search goes into the last entry. For example, with keys 10, 40 and 90, a
                    // wanted id of 100 descends into 90.
                    if (!blnRet && !isProcessed && brefTemp.Id != bref.Id)
                    {
                        isProcessed = true;
                        blnRet = SearchRecord(p_lngRecordId, bref);
                    }

                    // This is reached when the loop ran zero times: both references are zeroed
                    // defaults with equal ids, so the call returns false.
                    if (!blnRet && !isProcessed && brefTemp.Id == bref.Id)
                    {
                        isProcessed = true;
                        blnRet = SearchRecord(p_lngRecordId, brefTemp);
                    }
                }
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
            }
            finally
            {
                if (null != nodeBTreeBlock.Data)
                    nodeBTreeBlock.Data = null;

                if (null != objBinaryReader)
                {
                    objBinaryReader.Close();
                    objBinaryReader = null;
                }

                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
            }
            return blnRet;
        }

        #endregion
        #region Function FindRecord

        /// <summary>
        /// Searches the block tree for the descriptor key. Only if that key is found and the list
        /// key is positive does it also search the list key. The return value depends on the
        /// descriptor search alone; whatever the second search caches stays in the dictionaries.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool FindRecord(long p_i64DescSearchKey, long p_i64ListNodeSearchKey)
        {
            bool blnRet = false;

            try
            {
                if (p_i64DescSearchKey > 0 && SearchRecord(p_i64DescSearchKey, m_BrefBlockBTreeRootNode))
                {
                    if (p_i64ListNodeSearchKey > 0)
                        SearchRecord(p_i64ListNodeSearchKey, m_BrefBlockBTreeRootNode);
                    blnRet = true;
                }
                else
                    blnRet = false;
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
            }
            return blnRet;
        }

        #endregion
        # region function : readNodeBinaryTree

        /// <summary>
        /// Walks the node tree depth-first from the given page. Leaf pages are checked by
        /// validateDescPage and counted for progress. Interior pages recurse into each child whose
        /// offset leaves room for a full page, but only when this page carries the 0x8181
        /// signature. blnRet ends up holding the result of the last leaf or child handled, so an
        /// earlier failure can be overwritten by a later success. m_StopFlag is checked on entry
        /// and before each child.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readNodeBinaryTree(BLKREF p_brefNBT)
        {
            bool blnRet = false;

            if (m_StopFlag)
                return blnRet;

            // These defaults are overwritten from the trailer at 0x0FD8 (4056).
            int iCtr = 169;
            int nItemSize = 24;
            Int64 iOffset = 0x0FD8; // 0x0FD8
            int nBlockSignature = 0;


            MemoryStream memStream = null;
            BinaryReader objBinaryReader = null;
            try
            {
                BtreeDescNode dNode = new BtreeDescNode();

                getBuffer(p_brefNBT.iBlockOffset, 4096, out dNode.Data);
                memStream = new MemoryStream(dNode.Data);
                objBinaryReader = new BinaryReader(memStream);

                objBinaryReader.BaseStream.Seek(iOffset, SeekOrigin.Begin);
                dNode.ItemCount = objBinaryReader.ReadInt16();
                iCtr = objBinaryReader.ReadInt16();
                nItemSize = objBinaryReader.ReadByte();
                dNode.Level = objBinaryReader.ReadByte();

                // Only the root page sets the progress denominator: maximum entries raised to the
                // root's level. For example, a maximum of 20 at level 2 gives 400.
                if (p_brefNBT.iBlockId == m_BrefNodeBTreeRootNode.iBlockId && p_brefNBT.iBlockOffset == m_BrefNodeBTreeRootNode.iBlockOffset)
                {
                    m_iTotalPossibleObjects = (int)Math.Pow(iCtr, dNode.Level);
                }

                objBinaryReader.BaseStream.Position += 10;
                nBlockSignature = objBinaryReader.ReadUInt16();

                if (0 == dNode.Level)
                {
                    if (nBlockSignature == 0x8181)
                    {
                        long ldOffsetCurrent = 0;
                        // Passes validateDescPage an absolute file offset, 16 bytes past the start
                        // of this page's trailer.
                        ldOffsetCurrent = (p_brefNBT.iBlockOffset + iOffset + 16);
                        blnRet = validateDescPage(objBinaryReader, ldOffsetCurrent, dNode.ItemCount, nItemSize, dNode.Level);
                    }
                    else
                    {
                        blnRet = false;
                        m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");
                    }

                    // Note:: Update progress of reader

                    if (0 == m_iObjectsRead)
                        m_iObjectsRead = dNode.ItemCount;
                    else
                        m_iObjectsRead += dNode.ItemCount;

                    // Leaf item counts accumulate in m_iObjectsRead and are scaled to 80 percent.
                    // For example, 150 items read out of 400 gives 30. The remaining range is
                    // filled by the steps after the walk, which finish at 100.
                    short iPercent = (short)(m_iObjectsRead * 80 / m_iTotalPossibleObjects);
                    // updateReaderPercentage receives only values from 1 to 90 that exceed the
                    // previous percentage. Progress2013 is raised on every leaf with a positive
                    // percentage, even when the value has not changed.
                    if (iPercent > 0 && iPercent <= 90 && iPercent > m_iPrevPercentage)
                    {
                        updateReaderPercentage(iPercent);
                    }
                    if (Progress2013 != null && iPercent > 0)
                        Progress2013(iPercent, 0);
                }
                else if (dNode.Level > 0)
                {
                    // Rewinds from the trailer to byte 0, where the 24-byte child entries begin.
                    objBinaryReader.BaseStream.Position = 0;

                    for (int iRecCtr = 0; iRecCtr < dNode.ItemCount; iRecCtr++)
                    {
                        if (m_StopFlag)
                            break;
                        BLKREF bref = new BLKREF();
                        bref.Id = objBinaryReader.ReadInt64();
                        bref.iBlockId = objBinaryReader.ReadInt64();
                        bref.iBlockOffset = objBinaryReader.ReadInt64();

                        // A child must start more than 4096 bytes before the end of the file so
                        // the whole page can be read.
                        if (bref.iBlockOffset < fileSize - 4096 && nBlockSignature == 0x8181)
                        {
                            blnRet = readNodeBinaryTree(bref);
                        }
                        else
                        {
                            blnRet = false;
                            if (bref.iBlockOffset > fileSize - 4096)
                                m_objLogFile.Fatal("Reader : Block Offset is greater than file Size.");
                            if (nBlockSignature != 0x8181)
                                m_objLogFile.Fatal("Reader : Invalid NBT Marker Found");
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
                blnRet = false;
            }
            finally
            {
                if (null != objBinaryReader)
                {
                    objBinaryReader.Close();
                    objBinaryReader = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
            }
            return blnRet;
        }
        #endregion
        #region function : getRootRef

        /// <summary>
        /// Reads a root reference at p_iHeaderOffset in the header bytes: an Int64 block id, then
        /// an Int64 block offset. It succeeds only if a full 4096-byte page fits at that offset.
        /// When m_StopFlag is set, or on an exception, it returns false and p_structBref stays
        /// zeroed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool getRootRef(ref byte[] p_byteArrHeader, long p_iHeaderOffset, out BLKREF p_structBref)
        {
            MemoryStream Buffer = null;
            BinaryReader objBinaryReader = null;
            bool blnRet = false;
            p_structBref = new BLKREF();
            try
            {
                if (m_StopFlag)
                    blnRet = false;
                else
                {
                    Buffer = new MemoryStream(p_byteArrHeader);
                    objBinaryReader = new BinaryReader(Buffer);

                    Buffer.Position = p_iHeaderOffset;
                    p_structBref.iBlockId = objBinaryReader.ReadInt64();
                    p_structBref.iBlockOffset = objBinaryReader.ReadInt64();

                    if (p_structBref.iBlockOffset <= fileSize - 4096)
                        blnRet = true;
                    else
                    {
                        m_objLogFile.Fatal("Reader : Root page offset is greater than file Size.");
                        blnRet = false;
                    }
                }
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
            }
            finally
            {
                if (null != objBinaryReader)
                {
                    objBinaryReader.Close();
                    objBinaryReader = null;
                }
                if (null != Buffer)
                {
                    Buffer.Close();
                    Buffer = null;
                }
            }

            return blnRet;
        }

        #endregion
        #region Function ReadBTrees

        /// <summary>
        /// Reads the first 4096 bytes of the file and takes the node-tree root from 0x00D8 and the
        /// block-tree root from 0x00E8. Because of short-circuiting, the block root is not read if
        /// the node root fails. Only the node tree is walked here; the block tree is searched later
        /// on demand through SearchRecord from m_BrefBlockBTreeRootNode.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadBTrees()
        {
            bool blnRet = false;
            Int64 iNBTRootOffset = 0x00D8;
            Int64 iBBTRootOffset = 0x00E8;

            try
            {
                byte[] byteBlock = null;
                if (getBuffer(0, 4096, out byteBlock))
                {
                    if (
                        getRootRef(ref byteBlock, iNBTRootOffset, out m_BrefNodeBTreeRootNode) &&
                        getRootRef(ref byteBlock, iBBTRootOffset, out m_BrefBlockBTreeRootNode)
                       )
                    {
                        byteBlock = null;
                        blnRet = readNodeBinaryTree(m_BrefNodeBTreeRootNode);
                    }
                    else
                        blnRet = false;
                }

            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
            }

            return blnRet;

        }

        #endregion
        #region function : QuickOpen

        /// <summary>
        /// The required order is: record scan type and path, openFile, InitVars, ReadBTrees,
        /// readDescTabByAscId, then one scan. readDescTabByAscId runs even when ReadBTrees failed,
        /// but no scan runs after a failure. A stop request, or an exception, returns false before
        /// ClearVars. Only a full success reports 100 percent and logs the read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool QuickOpen(string p_StrFilePath, bool bThoroughScan, bool bRecoverDeletedItems)
        {
            bool blnRet = true;

            try
            {
                m_iScanType = 1;
                m_StrFileName = p_StrFilePath;

                openFile(p_StrFilePath);

                if (m_IsReadersInstance)
                    RaiseMailBoxFoundEvent();

                InitVars();

                if (!ReadBTrees())
                    blnRet = false;

                readDescTabByAscId(m_fileStream);

                if (m_StopFlag)
                    return false;

                if (m_StopFlag)
                    return false;

                m_bThoroughScan = bThoroughScan;
                m_bRecoverDeletedItems = bRecoverDeletedItems;

                // The scan flags are stored before the choice below, so they are kept even when
                // blnRet is already false and no scan runs.
                if (bThoroughScan)
                {
                    if (blnRet && !thoroughScan())
                        blnRet = false;
                }
                else if (!bThoroughScan)
                {
                    if (blnRet && !fastScan())
                        blnRet = false;
                }

                if (blnRet && Progress2013 != null)
                {
                    Progress2013(100, 0);
                }
                // ClearVars runs on both success and failure, as long as the method got this far
                // without a stop request or an exception.
                ClearVars();

                if (blnRet)
                {
                    updateReaderPercentage(100);
                }

                if (blnRet && null != m_StrFileName)
                    m_objLogFile.Info("Reader : file " + m_StrFileName + "read successfully");

            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal("Read : Exception reading file : " + m_StrFileName +
                   "; Exception : " + exception.Message);
                return false;
            }
            return blnRet;

        }
        #endregion

        #region function : ValidateListBlock
        /// <summary>
        /// Checks the 8-byte header of a list block: a UInt16 signature, a UInt16 count and an
        /// Int32 that must be zero. It accepts signature 0x0102 with a count of 1 to 510, or 0x02
        /// with a count of 1 to 339. Otherwise it tries TryDecompressDeflate on p_LIDNode and
        /// applies the same test to the decompressed bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ValidateListBlock(ref BinaryReader p_BinaryReader, ref MemoryStream f_memStream, ref BTreeIndexLeafNode p_LIDNode)
        {
            bool blnRet = false;
            int nSig, nCnt, nPad;
            byte[] bUncompress = null;
            try
            {
                nSig = p_BinaryReader.ReadUInt16() & 0xFFFF;
                nCnt = p_BinaryReader.ReadUInt16() & 0xFFFF;
                nPad = p_BinaryReader.ReadInt32();

                if (0x0102 == nSig && nPad == 0 && nCnt > 0 && nCnt < 0x1FF)
                {
                    blnRet = true;
                }
                else if (0x02 == nSig && nPad == 0 && nCnt > 0 && nCnt < 0x154)
                {
                    blnRet = true;
                }
                else
                {
                    if (TryDecompressDeflate(p_LIDNode, out bUncompress))
                    {
                        // On successful decompression, the caller's stream and reader are replaced
                        // through the ref parameters, so later reads come from the decompressed
                        // bytes, not the original block.
                        f_memStream = new MemoryStream(bUncompress);
                        p_BinaryReader = new BinaryReader(f_memStream);

                        nSig = p_BinaryReader.ReadUInt16() & 0xFFFF;
                        nCnt = p_BinaryReader.ReadUInt16() & 0xFFFF;
                        nPad = p_BinaryReader.ReadInt32();

                        if (0x0102 == nSig && nPad == 0 && nCnt > 0 && nCnt < 0x1FF)
                        {
                            blnRet = true;
                        }
                        else if (0x02 == nSig && nPad == 0 && nCnt > 0 && nCnt < 0x154)
                        {
                            blnRet = true;
                        }
                    }
                    else
                        blnRet = false;
                }
                // Rewinds whichever stream is now current, so the caller reads the block from its
                // header again.
                f_memStream.Position = 0;
            }
            catch (Exception exception)
            {
                m_objLogFile.Fatal(exception.Message);
                m_objLogFile.Fatal(exception.StackTrace);
                // The error path also rewinds, so the caller's reader starts from the beginning of
                // the current stream.
                f_memStream.Position = 0;
            }
            return blnRet;
        }
        #endregion

    }
    #endregion
}
