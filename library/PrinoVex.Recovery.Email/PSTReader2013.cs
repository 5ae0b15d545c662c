/*
 * Turns descriptor-tree records into recovered message rows. Each node's descriptor id and list id
 * are looked up in the index, and the descriptor block and then the list block are read into a
 * MessageItem. ReadDataRowFromMessageItem then copies that item into the caller's DataRow, and an
 * IsDeleted flag is added. recoverItem calls recoverItemBase on the node and then on its child
 * nodes until one succeeds. It then passes any embedded messages to recoverEmbeddedAttachments,
 * which recovers each one through recoverItemBase and appends it as a flagged row of the
 * attachment table. m_TempLastValidObj and m_setEmbeddedPath hold state shared across these calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        #region - Declaration part -

        [NonSerialized]
        private bool m_bNameToIDSuccess;

        private long m_iThreadBytesRead;
        /// <summary>
        /// Rebuilt at the start of every call to the recoverItemBase overload without GetParams. It
        /// then records the masked descriptor id and list id whose blocks were read successfully.
        /// Its Id is set to 100 once the descriptor index entry is found. The overload that takes
        /// GetParams does not touch it.
        /// </summary>
        private BTreeDescLeafNode m_TempLastValidObj;
        /// <summary>
        /// Descriptor ids of the embedded messages on the current recursion path.
        /// </summary>
        private HashSet<long> m_setEmbeddedPath = new HashSet<long>();
        public override event OnItemFound ItemFound = null;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool hexBytesToString(byte[] p_Page, int p_iStartPos, int p_iLen, out StringBuilder p_strBuilder)
        {
            // Created before the try, so the out parameter is assigned even if the loop throws.
            p_strBuilder = new StringBuilder();
            try
            {
                for (int i = p_iStartPos; i < p_iLen && i < p_Page.Length; i++)
                {
                    p_strBuilder.Append(p_Page[i].ToString("X2"));
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            // Returns true in every case, including after a logged exception; the builder then
            // holds only the digits appended before the failure.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readRefValue(Int32 p_iRefValue, ref Int32 p_iMapPageNo, ref Int32 p_iMapRecordNo)
        {
            // Both outputs start at -1, so a caller sees -1 if the split does not complete.
            p_iMapPageNo = -1;
            p_iMapRecordNo = -1;
            try
            {
                // 0xFFFF0000 is a uint literal, so the AND is done in long and the result is cast
                // back to int. Because the shift that follows is arithmetic, a reference with the
                // top bit set gives a negative page number: 0x80000000 gives -32768.
                int iTmpRef = (int)(p_iRefValue & 0xFFFF0000);
                p_iMapPageNo = iTmpRef >> 16;

                iTmpRef = (p_iRefValue & 0xFFFF);
                // The low 5 bits of the lower half are dropped, so the lower halves 0x40 through
                // 0x5F all give record 2.
                p_iMapRecordNo = iTmpRef >> 5;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        #region - MethodDeclarations -

        /// <summary>
        /// This method recovers the item of the descriptor node, falling back to its child nodes.
        /// </summary>
        /// <param name="p_contactObj">DescriptorNode object.</param>
        /// <returns>True on success otherwise returns false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool recoverItem(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref Int32 p_iMailItemType,
            TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachmentFilter)
        {
            // Tries the node itself first. If that fails, it tries the node's children from the
            // last to the first and stops at the first one recoverItemBase accepts. Every attempt
            // writes into the same p_dataRowObj and out tables.
            bool bSuccess = false;
            MessageItem contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                if (recoverItemBase(p_contactObj, ref p_dataRowObj, out p_allAttachments, out p_allRecipient,
                                    ref p_iMailItemType, ref contItemObj))
                    bSuccess = true;
                else
                {
                    // A node with null ChildNodes has no fallback, so a failed direct attempt ends
                    // the method with false.
                    var childCount = p_contactObj.ChildNodes != null ? p_contactObj.ChildNodes.Count : 0;
                    BTreeDescLeafNode btChildDescNode = null;
                    while (!bSuccess && childCount > 0)
                    {
                        // The pre-decrement walks indexes from Count-1 down to 0; with three
                        // children the order is 2, 1, 0.
                        btChildDescNode =
                            (BTreeDescLeafNode)p_contactObj.ChildNodes[--childCount];
                        // Cleared so the embedded-message check after the loop only sees the item
                        // built by the most recent attempt.
                        contItemObj = null;
                        if (null != btChildDescNode &&
                            recoverItemBase(btChildDescNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient,
                               ref p_iMailItemType, ref contItemObj))
                                    bSuccess = true;
                    }
                }

                // contItemObj is the MessageItem from the last recoverItemBase call, which is the
                // successful one when bSuccess is true. Its embedded message nodes are appended to
                // p_allAttachments.
                if (null != contItemObj && contItemObj.m_dictEmbeddedMessagesNodes != null && contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                    contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, contItemObj);
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            // Exceptions are logged and swallowed, so a failure after a successful read still
            // returns true.
            return bSuccess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool recoverItem(BTreeDescLeafNode p_contactObj, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref Int32 p_iMailItemType,
            TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachmentFilter,TORTEZA.MailExaminerCommon.GetParams p_objParams)
        {
            // Uses the same fallback order as the overload without GetParams, but passes
            // p_objParams to recoverItemBase. A row rejected by its ObjectFilter therefore counts
            // as a failed attempt, and the next child node is tried.
            bool bSuccess = false;
            MessageItem contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                if (recoverItemBase(p_contactObj, ref p_dataRowObj, out p_allAttachments, out p_allRecipient,
                                    ref p_iMailItemType, ref contItemObj, p_objParams))
                    bSuccess = true;
                else
                {
                    var childCount = p_contactObj.ChildNodes != null ? p_contactObj.ChildNodes.Count : 0;
                    BTreeDescLeafNode btChildDescNode = null;
                    // A child is only tried after the previous attempt returned false. That
                    // happens when its blocks could not be read, its item type was skipped or the
                    // filter rejected its row.
                    while (!bSuccess && childCount > 0)
                    {
                        btChildDescNode =
                            (BTreeDescLeafNode)p_contactObj.ChildNodes[--childCount];
                        contItemObj = null;
                        if (null != btChildDescNode &&
                            recoverItemBase(btChildDescNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient,
                               ref p_iMailItemType, ref contItemObj, p_objParams))
                            bSuccess = true;
                    }
                }

                if (null != contItemObj && contItemObj.m_dictEmbeddedMessagesNodes != null && contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                    contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, contItemObj);
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return bSuccess;
        }
        #endregion

        #region - Core Methods -

        /// <summary>
        /// for Embedded attachments
        /// </summary>
        /// <param name="p_allAttachments"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private MessageItem recoverEmbeddedAttachments(ref DataTable p_allAttachments, MessageItem f_contItemObj)
        {
            // For each embedded message node of f_contItemObj, recovers that message into a
            // one-row DataTable and converts it with MapObjectByItemType. It then appends a row to
            // p_allAttachments holding the converted object, its item type, true in the flag
            // column and the dictionary key as ID. f_contItemObj is returned as passed; the
            // results land only in p_allAttachments.
            try
            {
                // Declared outside the loop, but the conditions that set it depend only on
                // f_contItemObj, so it has the same value for every embedded message.
                bool bIsSkip = false;
                if (f_contItemObj.m_dictEmbeddedMessagesNodes != null && f_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                {
                    string strEmbedFlagCol = "Embedded,bool";
                    string strMsgIDCol = "ID";

                    // The column names carry a type suffix inside the name text itself; the flag
                    // column is literally named "Embedded,bool".
                    if (p_allAttachments != null && !p_allAttachments.Columns.Contains(strEmbedFlagCol))
                        p_allAttachments.Columns.Add(strEmbedFlagCol, typeof(bool));

                    // Every attachment row already in the table is set to false before embedded
                    // rows are appended, so only rows added by this call read true.
                    if (p_allAttachments.Rows.Count > 0)
                    {
                        for (int i = 0; i < p_allAttachments.Rows.Count; i++)
                        {
                            p_allAttachments.Rows[i][strEmbedFlagCol] = false; //Undo'ing initial markings
                        }
                    }

                    string strEmbedMsgObjCol = "EmbeddedMessageObj,object";
                    string strEmbedMsgTypeCol = "EmbeddedMessageType,int";

                    // Each key is written to the ID column, and each value is the descriptor node
                    // that is recovered below.
                    foreach (KeyValuePair<long, BTreeDescLeafNode> item in f_contItemObj.m_dictEmbeddedMessagesNodes)
                    {
                        BTreeDescLeafNode btDescBlock = item.Value;

                        MessageItem contItemObj = null; DataTable allAttachments = null; DataTable allRecipient = null;
                        DataTable table = null; DataRow recoveredItem = null;
                        int iMailItemTyp = 0;

                        // Each embedded message gets its own DataTable, so the column additions
                        // made while filling its row do not touch the parent's table.
                        table = new DataTable();
                        recoveredItem = table.NewRow();
                        // recoverItemBase resets this to 0 and sets it from the descriptor block.
                        // On the ExcludeAll branch it keeps 4 unless readDescBlock_Buffered
                        // overwrites it through its ref parameter.
                        iMailItemTyp = 4;//we have to decide mailitemtype

                        //Call actual method for data processing
                        if (null == f_contItemObj) bIsSkip = true;
                        else if (null == f_contItemObj.AttachmentFilter) bIsSkip = true;
                        else if (!f_contItemObj.AttachmentFilter.ExcludeAll) bIsSkip = true;
                        // Here bIsSkip being true selects the full recovery, used when there is no
                        // filter or the filter does not exclude all attachments. recoverItemBase
                        // then reads both blocks, and contItemObj receives the embedded item with
                        // its own attachments, recipients and embedded nodes.
                        if (bIsSkip) recoverItemBase(btDescBlock, ref recoveredItem, out allAttachments, out allRecipient,
                                                     ref iMailItemTyp, ref contItemObj);

                        #region - not skipped -

                        else
                        {
                            // The mask 9223372036854775806 (0x7FFFFFFFFFFFFFFE) clears the sign
                            // bit and the lowest bit; for example, 0x25 becomes 0x24. The same
                            // masking is applied in recoverItemBase.
                            var iDescID = btDescBlock.DescID & 9223372036854775806L;
                            var iListID = btDescBlock.ListID & 9223372036854775806L;
                            var iEncType = 0;
                            BTreeIndexLeafNodeBase iBLDescObj;
                            if (m_iScanType == 1)
                                FindRecord(iDescID, iListID);
                            // When ExcludeAll is set, only the descriptor block is read. No list
                            // block, attachment table or recipient table is built, and
                            // allAttachments and allRecipient stay null. The entry is ignored if
                            // its Offset plus Size passes fileSize.
                            if (iDescID > 0 && TryGetValue(iDescID, out iBLDescObj) &&
                                (iBLDescObj.Offset + (long)(ulong)(iBLDescObj.Size) <= fileSize))
                            {
                                var btDescIndexLeafNode = new BTreeIndexLeafNode(iBLDescObj, iDescID);
                                // On this branch the embedded message is read into its own
                                // object, and contItemObj stays null, so nested embedded
                                // messages are not followed.
                                var embedItemObj = new MessageItem();
                                if (readDescBlock_Buffered(ref iMailItemTyp, ref iEncType, ref btDescIndexLeafNode, ref embedItemObj))
                                {
                                    ReadDataRowFromMessageItem(ref embedItemObj, ref recoveredItem);
                                }
                            }
                        }

                        #endregion

                        // The row is added after the reads. If nothing was read, it goes in with
                        // only the columns the reads managed to add.
                        table.Rows.Add(recoveredItem);

                        //get embedded messages's attachment if any Recursively
                        if (null != contItemObj && null != contItemObj.m_dictEmbeddedMessagesNodes && contItemObj.m_dictEmbeddedMessagesNodes.Count > 0 && m_setEmbeddedPath.Add(btDescBlock.DescID))
                        {
                            try
                            {
                                // Nested embedded messages are appended to this message's own
                                // allAttachments, not to p_allAttachments, and that table is then
                                // passed to MapObjectByItemType.
                                contItemObj = recoverEmbeddedAttachments(ref allAttachments, contItemObj);
                            }
                            finally
                            {
                                m_setEmbeddedPath.Remove(btDescBlock.DescID);
                            }
                        }

                        object oEmbdMsgObj = null;
                        // oEmbdMsgObj is passed by ref and is also assigned from the return value;
                        // the row receives whatever the call returns.
                        oEmbdMsgObj = this.MapObjectByItemType(btDescBlock, allAttachments, allRecipient, recoveredItem, iMailItemTyp, ref oEmbdMsgObj);

                        // These three columns are added on first use, so a table is only extended
                        // when f_contItemObj has embedded nodes.
                        if (!p_allAttachments.Columns.Contains(strEmbedMsgObjCol)) 
                            p_allAttachments.Columns.Add(strEmbedMsgObjCol, typeof(object));

                        if (!p_allAttachments.Columns.Contains(strEmbedMsgTypeCol)) 
                            p_allAttachments.Columns.Add(strEmbedMsgTypeCol, typeof(Int32));

                        if (!p_allAttachments.Columns.Contains(strMsgIDCol))
                            p_allAttachments.Columns.Add(strMsgIDCol, typeof(long));

                        // The new row sets only the four embedded columns; its other attachment
                        // columns stay DBNull.
                        DataRow oRow = p_allAttachments.NewRow();
                        oRow[strEmbedMsgObjCol] = oEmbdMsgObj;//Embedded Message
                        oRow[strEmbedMsgTypeCol] = iMailItemTyp;
                        oRow[strEmbedFlagCol] = true;//Flagged that the actual object is embedded
                        // The dictionary key is stored here, not btDescBlock.DescID.
                        oRow[strMsgIDCol] = item.Key;

                        p_allAttachments.Rows.Add(oRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so later embedded messages are not appended, but
                // rows already added stay in p_allAttachments.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return f_contItemObj;
        }

        /// <summary>
        /// This method is for actually recovering the messages on the basis of the record provided.
        /// </summary>
        /// <param name="p_DescLeafNode">Decriptor Node record.</param>
        /// <returns>Returns the true false depending upun the action performed by the method.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool recoverItemBase(BTreeDescLeafNode p_DescLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref Int32 p_iMailItemType, ref MessageItem p_contItemObj)
        {
            // Resolves the descriptor id and the list id, reads the descriptor block and then the
            // list block into p_contItemObj, and filters by item type. It then fills p_dataRowObj
            // and sets IsDeleted. It returns true only when it reaches the end; every early exit
            // returns false and leaves p_contItemObj partly built.
            BTreeIndexLeafNodeBase iBLDescObj = null;
            BTreeIndexLeafNodeBase iBLListObj = null;
            BTreeIndexLeafNode btDescIndexLeafNode = null;

            Int32 iEncType = 0;

            Int64 iDescID = 0L;
            Int64 iListID = 0L;

            Boolean bIsValid = false;

            p_allAttachments = null;
            p_allRecipient = null;
            // Replaced on every call, so it only reflects the blocks read for this descriptor
            // node.
            m_TempLastValidObj = new BTreeDescLeafNode();
            try
            {
                // Stays 0 if the descriptor entry is missing. Since 0 matches none of the switch
                // cases, such an item is not skipped by type and goes on to the list block.
                p_iMailItemType = 0;//0 will be inintialized as not initialized

                // Both ids are masked before lookup, so ids that differ only in the lowest bit or
                // the sign bit resolve to the same index entry.
                iDescID = p_DescLeafNode.DescID & 9223372036854775806L;
                iListID = p_DescLeafNode.ListID & 9223372036854775806L;

                // A new MessageItem replaces whatever the caller passed in, before any block is
                // read.
                p_contItemObj = new MessageItem();
                // In scan type 1, FindRecord is called with both ids before TryGetValue looks them
                // up.
                if (m_iScanType == 1)
                    FindRecord(iDescID, iListID);
                // The entry is used only when the id is positive, TryGetValue finds it and Offset
                // + Size does not pass fileSize. Size goes through ulong to long so the sum is
                // done in long. Otherwise the descriptor block is skipped entirely and
                // p_contItemObj stays a fresh item.
                if (iDescID > 0 && TryGetValue(iDescID, out iBLDescObj) && (iBLDescObj.Offset + (long)(ulong)(iBLDescObj.Size) <= fileSize))
                {
                    btDescIndexLeafNode = new BTreeIndexLeafNode(iBLDescObj, iDescID);
                    // Id is set to 100 as soon as the descriptor index entry is found, before any
                    // block is read.
                    m_TempLastValidObj.Id = 100L;

                    // The entry's child index entries are the fallback when its own block cannot
                    // be read.
                    var recursiveChildCountNode = iBLDescObj.ChildNodes != null
                        ? iBLDescObj.ChildNodes.Count
                        : 0; //For recursive connection(Chunk C1 to Chunk N)
                    if (!readDescBlock_Buffered(ref p_iMailItemType, ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj))
                    {
                        bIsValid = false;
                        // Children are tried from the last to the first, each with a new
                        // MessageItem and with item type and encryption type reset to -1. That way
                        // nothing from a failed read carries over, and the first child that reads
                        // stops the loop.
                        while (!bIsValid && recursiveChildCountNode > 0)
                        {
                            btDescIndexLeafNode =
                                new BTreeIndexLeafNode(
                                    (BTreeIndexLeafNodeBase)
                                    iBLDescObj.ChildNodes[--recursiveChildCountNode], iDescID);
                            p_iMailItemType = -1;
                            //Resetting to last 
                            iEncType = -1;
                            p_contItemObj = new MessageItem();
                            if (null != btDescIndexLeafNode &&
                                readDescBlock_Buffered(ref p_iMailItemType, ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj))
                            {
                                m_TempLastValidObj.DescID = iDescID;

                                bIsValid = true;
                            }
                        }
                        if (!bIsValid)//If child validation fails
                        {
                            // With no readable child the whole item is rejected, and the list
                            // block is not read.
                            return false;
                        }
                    }
                    else
                    {
                        m_TempLastValidObj.DescID = iDescID;

                    }
                    // Stored only when a descriptor entry was found; otherwise iEncType stays 0
                    // and is passed on to the list read.
                    p_contItemObj.EnryptionType = iEncType;
                }

                bool bIsSkip = false;
                // Without m_oScanObj nothing is skipped. For each of the seven listed types, the
                // item is skipped unless the matching m_oScanObj flag is set and isEventRegistered
                // is true for that type; other type values are never skipped. For example, a
                // Calendar item with m_bCalendar set but no registered Calendar event returns
                // false.
                if (null != m_oScanObj)
                {
                    switch (p_iMailItemType)
                    {
                        case (int)DataSets.Mail:
                            if (m_oScanObj.m_bMail)
                            {
                                if (isEventRegistered((int)DataSets.Mail))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Calendar:
                            if (m_oScanObj.m_bCalendar)
                            {
                                if (isEventRegistered((int)DataSets.Calendar))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Contact:
                            if (m_oScanObj.m_bContact)
                            {
                                if (isEventRegistered((int)DataSets.Contact))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Journal:
                            if (m_oScanObj.m_bJournal)
                            {
                                if (isEventRegistered((int)DataSets.Journal))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Note:
                            if (m_oScanObj.m_bNote)
                            {
                                if (isEventRegistered((int)DataSets.Note))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Task:
                            if (m_oScanObj.m_bTask)
                            {
                                if (isEventRegistered((int)DataSets.Task))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Distlist:
                            if (m_oScanObj.m_bDistList)
                            {
                                if (isEventRegistered((int)DataSets.Distlist))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                    }
                }
                // Skipping happens before the list block is read and before p_dataRowObj is
                // touched.
                if (bIsSkip) return false;

                // Uses the same lookup rules as the descriptor entry. When the list entry is
                // missing, the item is still returned with only its descriptor data.
                if (iListID > 0 && TryGetValue(iListID, out iBLListObj) && (iBLListObj.Offset + (long)(ulong)(iBLListObj.Size) <= fileSize))
                {
                    BTreeIndexLeafNode arrBTDescIndexLeafNode = new BTreeIndexLeafNode(iBLListObj, iListID);
                    // These members are reset before each read attempt, so data left by a failed
                    // read does not mix with the next attempt.
                    p_contItemObj.ListDNodesItemsData = new Dictionary<Int64, MessageItem.ListDNodeItem>();
                    p_contItemObj.recipientTable = null;
                    p_contItemObj.attachmentTable = null;
                    p_contItemObj.SLNodes = null;
                    p_contItemObj.SINodes = null;
                    if (!readListBlock_Buffered(ref iEncType, ref arrBTDescIndexLeafNode, ref p_contItemObj))
                    {
                        bIsValid = false;
                        var recursiveChildCountNode = iBLListObj.ChildNodes != null
                            ? iBLListObj.ChildNodes.Count
                            : 0; //For recursive connection(Chunk C1 to Chunk N)

                        // Children are tried from the last to the first, keyed by iListID;
                        // iEncType is not reset between attempts.
                        while (!bIsValid && recursiveChildCountNode > 0)
                        {
                            btDescIndexLeafNode =
                                new BTreeIndexLeafNode(
                                    (BTreeIndexLeafNodeBase)
                                    iBLListObj.ChildNodes[--recursiveChildCountNode], iListID);
                            p_contItemObj.ListDNodesItemsData = new Dictionary<Int64, MessageItem.ListDNodeItem>();
                            p_contItemObj.recipientTable = null;
                            p_contItemObj.attachmentTable = null;
                            p_contItemObj.SLNodes = null;
                            p_contItemObj.SINodes = null;

                            if (null != btDescIndexLeafNode &&
                                readListBlock_Buffered(ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj))
                            {
                                m_TempLastValidObj.ListID = iListID;
                                bIsValid = true;
                            }
                        }
                        if (!bIsValid)//If child validation fails
                        {
                            // Returns false before the row is filled, even though the descriptor
                            // block was read.
                            return false;
                        }
                    }
                    else
                    {
                        m_TempLastValidObj.ListID = iListID;
                    }
                }

                // The row is filled from whatever p_contItemObj holds, which is a fresh item when
                // neither entry was found.
                ReadDataRowFromMessageItem(ref p_contItemObj, ref p_dataRowObj);

                string strIsDeletedCol = "IsDeleted";
                // The column is added to the row's table on first use, so the caller's table gains
                // it even if it did not define it.
                if (!p_dataRowObj.Table.Columns.Contains(strIsDeletedCol))
                    p_dataRowObj.Table.Columns.Add(strIsDeletedCol, typeof(Boolean));

                // Permanent deletion is checked from the descriptor entry's Offset and Size. When
                // no descriptor entry was found, the item is marked as not deleted.
                if (null != iBLDescObj && isItemDeletedPermanently(iBLDescObj.Offset, iBLDescObj.Size))
                {                    
                    p_dataRowObj[strIsDeletedCol] = true;
                }
                else p_dataRowObj[strIsDeletedCol] = false;

                // The out tables stay null when the item has no table. Attachments come from
                // attachmentObjectTable, not attachmentTable.
                if (null != p_contItemObj.attachmentObjectTable)
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                if (null != p_contItemObj.recipientTable)
                    p_allRecipient = p_contItemObj.recipientTable;

                // The buffered pages are dropped once the row is built; the tables handed out
                // remain with the caller.
                p_contItemObj.ByteArrPages = null;
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false, and p_dataRowObj may already hold
                // partial values.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// This method is for actually recovering the messages on the basis of the record provided.
        /// </summary>
        /// <param name="p_DescLeafNode">Decriptor Node record.</param>
        /// <returns>Returns the true false depending upun the action performed by the method.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool recoverItemBase(BTreeDescLeafNode p_DescLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref Int32 p_iMailItemType, ref MessageItem p_contItemObj, TORTEZA.MailExaminerCommon.GetParams p_objParams)
        {
            // Follows the same steps as the overload without GetParams, with three differences. A
            // descriptor read that leaves DataItems null counts as failed and is retried after
            // GetNode fetches the entry again. A list block failure is tolerated once the
            // descriptor has been read. The filled row must also pass p_objParams.ObjectFilter.
            // m_TempLastValidObj is not updated.
            BTreeIndexLeafNodeBase iBLDescObj = null;
            BTreeIndexLeafNodeBase iBLListObj = null;
            BTreeIndexLeafNode btDescIndexLeafNode = null;

            Int32 iEncType = 0;

            Int64 iDescID = 0L;
            Int64 iListID = 0L;

            // bIsDescValidFalse turns true when the first descriptor read succeeds or a child
            // descriptor read succeeds. A successful re-read after GetNode leaves it false.
            Boolean bIsValid = false, bIsDescValidFalse = false;

            p_allAttachments = null;
            p_allRecipient = null;
            try
            {
                p_iMailItemType = 0;//0 will be inintialized as not initialized

                iDescID = p_DescLeafNode.DescID & 9223372036854775806L;
                iListID = p_DescLeafNode.ListID & 9223372036854775806L;

                p_contItemObj = new MessageItem();
                if (m_iScanType == 1)
                    FindRecord(iDescID, iListID);
                if (iDescID > 0 && TryGetValue(iDescID, out iBLDescObj) && (iBLDescObj.Offset + (long)(ulong)(iBLDescObj.Size) <= fileSize))
                {
                    btDescIndexLeafNode = new BTreeIndexLeafNode(iBLDescObj, iDescID);

                    // A read that succeeds but leaves DataItems null is treated the same as a
                    // failed read.
                    if (!readDescBlock_Buffered(ref p_iMailItemType, ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj) || null == p_contItemObj.DataItems)
                    {
                        // Cleared so that GetNode fills the entry again. If GetNode returns false,
                        // the method goes on to the type filter with no further descriptor attempt
                        // and no early return.
                        iBLDescObj = null;
                        btDescIndexLeafNode = null;
                        if (GetNode(ref iBLDescObj, iDescID))//This is needed to get off all DESC parent node got NULL data
                        {
                            btDescIndexLeafNode = new BTreeIndexLeafNode(iBLDescObj, iDescID);
                            if (!readDescBlock_Buffered(ref p_iMailItemType, ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj) || null == p_contItemObj.DataItems)
                            {
                                bIsValid = false;
                                // Child entries are tried only after both the direct read and the
                                // GetNode re-read fail. They go from the last to the first, each
                                // with a new MessageItem and with type and encryption reset to -1.
                                // A child read is accepted even if DataItems stays null.
                                var recursiveChildCountNode = iBLDescObj.ChildNodes != null
                                    ? iBLDescObj.ChildNodes.Count
                                    : 0; //For recursive connection(Chunk C1 to Chunk N)
                                while (!bIsValid && recursiveChildCountNode > 0)
                                {
                                    btDescIndexLeafNode =
                                        new BTreeIndexLeafNode(
                                            (BTreeIndexLeafNodeBase)
                                            iBLDescObj.ChildNodes[--recursiveChildCountNode], iDescID);
                                    p_iMailItemType = -1;
                                    //Resetting to last 
                                    iEncType = -1;
                                    p_contItemObj = new MessageItem();
                                    if (null != btDescIndexLeafNode &&
                                        readDescBlock_Buffered(ref p_iMailItemType, ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj))
                                    {
                                        bIsValid = true;
                                        bIsDescValidFalse = true;
                                    }
                                }
                                if (!bIsValid)//If child validation fails
                                {
                                    // With no readable descriptor block at all, the item is
                                    // rejected before the type filter.
                                    return false;
                                }
                            }
                        }
                        
                    }
                    else
                    {
                        bIsDescValidFalse = true;
                        bIsValid = true;
                    }
                    p_contItemObj.EnryptionType = iEncType;
                }

                bool bIsSkip = false;
                if (null != m_oScanObj)
                {
                    // Same type filter as the other overload: a listed type is skipped unless its
                    // scan flag is set and an event is registered for it.
                    switch (p_iMailItemType)
                    {
                        case (int)DataSets.Mail:
                            if (m_oScanObj.m_bMail)
                            {
                                if (isEventRegistered((int)DataSets.Mail))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Calendar:
                            if (m_oScanObj.m_bCalendar)
                            {
                                if (isEventRegistered((int)DataSets.Calendar))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Contact:
                            if (m_oScanObj.m_bContact)
                            {
                                if (isEventRegistered((int)DataSets.Contact))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Journal:
                            if (m_oScanObj.m_bJournal)
                            {
                                if (isEventRegistered((int)DataSets.Journal))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Note:
                            if (m_oScanObj.m_bNote)
                            {
                                if (isEventRegistered((int)DataSets.Note))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Task:
                            if (m_oScanObj.m_bTask)
                            {
                                if (isEventRegistered((int)DataSets.Task))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                        case (int)DataSets.Distlist:
                            if (m_oScanObj.m_bDistList)
                            {
                                if (isEventRegistered((int)DataSets.Distlist))//If event is registered only send
                                {

                                }
                                else
                                    bIsSkip = true;
                            }
                            else bIsSkip = true;
                            break;
                    }
                }
                if (bIsSkip) return false;

                if (iListID > 0 && TryGetValue(iListID, out iBLListObj) && (iBLListObj.Offset + (long)(ulong)(iBLListObj.Size) <= fileSize))
                {
                    BTreeIndexLeafNode arrBTDescIndexLeafNode = new BTreeIndexLeafNode(iBLListObj, iListID);
                    p_contItemObj.ListDNodesItemsData = new Dictionary<Int64, MessageItem.ListDNodeItem>();
                    p_contItemObj.recipientTable = null;
                    p_contItemObj.attachmentTable = null;
                    p_contItemObj.SLNodes = null;
                    p_contItemObj.SINodes = null;
                    // MessageID is copied from the leaf's Id before the list read, and only when
                    // the list entry is found.
                    p_contItemObj.MessageID = p_DescLeafNode.Id;//To link the look - up value
                    // When the first list read fails, GetNode re-fetches the entry and the read is
                    // tried again. If GetNode returns false, the item continues with whatever the
                    // failed read left in p_contItemObj.
                    if (!readListBlock_Buffered(ref iEncType, ref arrBTDescIndexLeafNode, ref p_contItemObj))
                    {
                        iBLListObj = null;
                        arrBTDescIndexLeafNode = null;
                        if (GetNode(ref iBLListObj, iListID))//This is needed to get off all DESC parent node got NULL data
                        {
                            arrBTDescIndexLeafNode = new BTreeIndexLeafNode(iBLListObj, iListID);
                            p_contItemObj.ListDNodesItemsData = new Dictionary<Int64, MessageItem.ListDNodeItem>();
                            p_contItemObj.recipientTable = null;
                            p_contItemObj.attachmentTable = null;
                            p_contItemObj.SLNodes = null;
                            p_contItemObj.SINodes = null;

                            if (!readListBlock_Buffered(ref iEncType, ref arrBTDescIndexLeafNode, ref p_contItemObj))
                            {
                                bIsValid = false;
                                var recursiveChildCountNode = iBLListObj.ChildNodes != null
                                    ? iBLListObj.ChildNodes.Count
                                    : 0; //For recursive connection(Chunk C1 to Chunk N)

                                // Children are tried from the last to the first, with the item's
                                // list members reset before each attempt.
                                while (!bIsValid && recursiveChildCountNode > 0)
                                {
                                    btDescIndexLeafNode =
                                        new BTreeIndexLeafNode(
                                            (BTreeIndexLeafNodeBase)
                                            iBLListObj.ChildNodes[--recursiveChildCountNode], iListID);
                                    p_contItemObj.ListDNodesItemsData = new Dictionary<Int64, MessageItem.ListDNodeItem>();
                                    p_contItemObj.recipientTable = null;
                                    p_contItemObj.attachmentTable = null;
                                    p_contItemObj.SLNodes = null;
                                    p_contItemObj.SINodes = null;

                                    if (null != btDescIndexLeafNode &&
                                        readListBlock_Buffered(ref iEncType, ref btDescIndexLeafNode, ref p_contItemObj))
                                    {
                                        bIsValid = true;
                                    }
                                }
                                // A failed list block only rejects the item while
                                // bIsDescValidFalse is still false. For example, if the descriptor
                                // read succeeded on the first try but the list block and all its
                                // children failed, the item goes on to the filter with only its
                                // descriptor data.
                                if (!bIsValid && !bIsDescValidFalse/*Thsi check to get off child NODE*/)//If child validation fails
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                ReadDataRowFromMessageItem(ref p_contItemObj, ref p_dataRowObj);

                // The casts to object make both checks plain reference comparisons. Filtering runs
                // after the row is filled and before IsDeleted is set, so a rejected row keeps the
                // values already written.
                if (null != (object)p_objParams && null != (object)p_objParams.ObjectFilter)
                {
                    if (!checkFilter(p_objParams.ObjectFilter, p_dataRowObj)) return false; //Filter checking at early
                }

                string strIsDeletedCol = "IsDeleted";
                if (!p_dataRowObj.Table.Columns.Contains(strIsDeletedCol))
                    p_dataRowObj.Table.Columns.Add(strIsDeletedCol, typeof(Boolean));

                // iBLDescObj is null here when the descriptor entry was not found, or when a
                // failed re-read ended with GetNode leaving it null. Both cases give false.
                if (null != iBLDescObj && isItemDeletedPermanently(iBLDescObj.Offset, iBLDescObj.Size))
                {
                    p_dataRowObj[strIsDeletedCol] = true;
                }
                else p_dataRowObj[strIsDeletedCol] = false;

                if (null != p_contItemObj.attachmentObjectTable)
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                if (null != p_contItemObj.recipientTable)
                    p_allRecipient = p_contItemObj.recipientTable;

                // The buffered pages are dropped once the row and out tables are set.
                p_contItemObj.ByteArrPages = null;
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }
        #endregion
    }
}
