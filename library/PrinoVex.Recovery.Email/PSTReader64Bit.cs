/*
 * Recovers message items from a 64-bit store. It resolves a descriptor node's data block and list
 * block through the index and reads them into a MessageItem. That item is then flattened into a
 * DataRow plus attachment and recipient tables. recoverItem calls recoverItemBase on the node and,
 * if that fails, on its child descriptor nodes from last to first. It then hands any embedded
 * messages to recoverEmbeddedAttachments, which recurses through them and uses m_setEmbeddedPath
 * to stop a message from re-entering itself. Every method catches exceptions and logs the message
 * and stack trace as fatal instead of letting them propagate.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Compression;

// Namespace having classes to create SQL Table using .pst file.
namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Class to Read 64 Bit PST Files
    /// </summary>
    [Serializable]
    public partial class PSTReader64Bit : PSTReaderManager
    {
        //Internal Variables

        private bool m_bNameToIDSuccess;

        private short m_iThreadProgressBar;
        private long m_iThreadBytesRead;
        /// <summary>
        /// A fresh object is created by the first recoverItemBase overload on each call. It
        /// receives the descriptor and list ids whose blocks were read successfully, so after a
        /// call it shows which parts of that item were recovered.
        /// </summary>
        private BTreeDescLeafNode m_TempLastValidObj;
        /// <summary>
        /// Descriptor ids of the embedded messages on the current recursion path.
        /// </summary>
        private HashSet<long> m_setEmbeddedPath = new HashSet<long>();

        #region Events and Delegates

        public override event OnItemFound ItemFound;


        static int m_cntRecurrsiveCall = 0;

        #region Helper Methods
        /// <summary>
        /// Method of the type 'bool' that takes byte[] as parameter.
        /// </summary>
        /// <returns>
        /// Return intance of string in the referece.
        /// </returns>

        private bool hexBytesToString(byte[] p_Page, int p_iStartPos, int p_iLen, out StringBuilder p_strBuilder)
        {
            //this method converts byte array into hexadecimal strings

            p_strBuilder = new StringBuilder();

            try
            {
                // The loop stops before index p_iLen and before the end of the array, so p_iLen is
                // an end position rather than a count. For example, start 2 and len 5 on a 10-byte
                // page appends bytes 2, 3 and 4 as six hex characters.
                for (int cnt = p_iStartPos; cnt < p_iLen && cnt < p_Page.Length; cnt++)
                {
                    // "X2" writes two uppercase hex digits per byte, so 0x0A becomes "0A" and
                    // leading zeros are kept.
                    p_strBuilder.Append(p_Page[cnt].ToString("X2"));
                }
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
            }

            // True is returned even after an exception, so the builder then holds only the digits
            // appended before the failure.
            return true;
        }

        /// <summary>
        /// Provides capability to return a record in form of
        /// Header record
        /// </summary>
        /// <param name="p_lId"></param>
        /// <param name="itemCnt"></param>
        /// <param name="p_bytArrNode"></param>
        /// <returns></returns>
        internal override BTreeIndexLeafNodeBase GetMatchingIndexNodeRec(long p_lId, int itemCnt, byte[] p_bytArrNode)
        {
            // The node buffer is read as itemCnt fixed 24-byte records: an 8-byte id, an 8-byte
            // offset, a 2-byte size and 6 skipped bytes. The first record whose id matches and
            // whose values pass the range checks is returned.
            MemoryStream stream = null;
            BinaryReader reader = null;
            BTreeIndexLeafNodeBase returnObj = null;
            try
            {
                stream = new MemoryStream(p_bytArrNode);
                reader = new BinaryReader(stream);
                long iValue = 0;
                for (int i = 0; i < itemCnt; i++)
                {
                    // A new object is made for each record, so a rejected match leaves nothing
                    // behind for the next iteration.
                    returnObj = new BTreeIndexLeafNodeBase();
                    iValue = reader.ReadInt64();
                    if (p_lId == iValue)
                    {
                        // The 8-byte id has already been consumed, so the reader is now at the
                        // offset field of this record.
                        returnObj.Offset = reader.ReadInt64();
                        returnObj.Size = (int)reader.ReadUInt16();
                        // The 6 trailing bytes are skipped so that, if the checks below reject
                        // this record, the reader already sits at the next record's id.
                        reader.BaseStream.Position += 6;

                        returnObj.ChildNodes = null;
                        // A match is accepted only when its offset lies inside the file and is at
                        // least 0x4800, the id is at least 4, and the size is between 4 and 8192.
                        // Otherwise scanning continues, so a later record with the same id can
                        // still be returned.
                        if (returnObj.Offset < fileSize)
                            if (iValue >= 4 && returnObj.Offset >= 0x4800 && returnObj.Size >= 4 && returnObj.Size <= 8192)
                            {
                                return returnObj;
                            }
                    }
                    else
                    {
                        // This skips the offset, size and padding of a non-matching record: 8 + 2
                        // + 6 = 16 bytes.
                        reader.BaseStream.Position += 16;
                    }
                }
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
                // On a read failure, such as running past the end of the buffer, this returns the
                // record object being built at that moment. Its fields may not be set.
                return returnObj;
            }
            finally
            {
                // The reader is closed before the stream it wraps, on every exit path, including
                // the early returns.
                if (null != reader)
                {
                    reader.Close();
                    reader = null;
                }
                if (null != stream)
                {
                    stream.Close();
                    stream = null;
                }
                p_bytArrNode = null;
            }
            // This is reached when no record matches or every matching record fails the range
            // checks.
            return null;
        }
        /// <summary>
        /// Splits a reference value into its map page number and map record number.
        /// </summary>
        /// <returns>
        /// true on success.
        /// </returns>
        private bool readRefValue(Int32 p_iRefValue, ref Int32 p_iMapPageNo, ref Int32 p_iMapRecordNo)
        {
            //this method reads the 32 bit value and then extracts the map page and record number

            p_iMapPageNo = -1;
            p_iMapRecordNo = -1;

            try
            {
                // The high 16 bits give the map page number. Because iValue is a signed int, the
                // shift is arithmetic, so a value with bit 31 set yields a negative page number.
                int iValue = p_iRefValue & unchecked((int)0xffff0000);//first 16 bit
                iValue = iValue >> 16;
                p_iMapPageNo = iValue;

                // The low 16 bits, divided by 32 through the shift, give the record number in the
                // range 0 to 2047. For example, 0x00030040 gives page 3 and record 0x40 >> 5 = 2.
                iValue = p_iRefValue & (int)0x0000ffff;//last 16 bit
                iValue = iValue >> 5;
                p_iMapRecordNo = iValue;

                return true;
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Method Responsible for Reading a Particular Node as told by the InputNode Parameter
        /// """ It Gets All Its Child and PropertyContext or PropertyBag Data
        /// of the passed Node
        /// If There is no child Node and Only PropertyContext/PropertyBag then that data Gets
        /// populated
        /// This method will make sure that no loops while searching for the childnode """
        /// </summary>
        /// <param name="p_descLeafNode">
        /// Node to be Mapped
        /// </param>
        /// <param name="p_dataRowObj">
        /// Container to hold the Recovered Email Information
        /// </param>
        /// <returns>
        /// bool value implying sucess or fail during recovering an email message
        /// </returns>

        internal override bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter)
        {
            // The result is true as soon as recoverItemBase succeeds, either for the node itself
            // or for one of its child descriptor nodes.
            bool bStatus = false;

            MessageItem   f_contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;

            try
            {
                // This Part Trying to Get The Email information
                if (recoverItemBase(p_descLeafNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType, ref f_contItemObj, p_oAttachFilter)) bStatus = true;

                else// If issue with DDBlock or can't get info, read info from its corresponding child blocks.
                {
                    // The fallback runs only when the node's own blocks could not be read or its
                    // type is suppressed. Child nodes are then tried from the last to the first
                    // until one succeeds.
                    int itemCount = (null != p_descLeafNode.ChildNodes) ? (p_descLeafNode.ChildNodes.Count) : 0;

                    BTreeDescLeafNode tmpDescLeafNode = null;
                    while (false == bStatus && itemCount > 0)
                    {
                        // The pre-decrement makes the first index tried Count - 1 and ends the
                        // loop after index 0.
                        tmpDescLeafNode = (BTreeDescLeafNode)p_descLeafNode.ChildNodes[--itemCount];
                        // The item object is cleared so that each attempt starts from nothing.
                        // recoverItemBase then assigns its own new MessageItem.
                        f_contItemObj = null;
                        if (null != tmpDescLeafNode && recoverItemBase(tmpDescLeafNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType, ref f_contItemObj, p_oAttachFilter)) bStatus = true;
                    }//while ends
                }


                // When the recovered item lists embedded messages, they are appended as extra rows
                // to p_allAttachments, the table returned to the caller.
                if (f_contItemObj.m_dictEmbeddedMessagesNodes != null && f_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                    f_contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, f_contItemObj, p_oAttachFilter);
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
            }

            // The status reflects only whether the item itself was recovered; the embedded-message
            // step does not change it.
            return bStatus;
        }//Method recoverItem Ends

        /// <summary>
        /// This works the same way as the overload above, but passes p_objParams to
        /// recoverItemBase. That enables the GetNode retries and lets the caller's object filter
        /// reject an item, which then leads to its child nodes being tried.
        /// </summary>
        internal override bool recoverItem(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter, TORTEZA.MailExaminerCommon.GetParams p_objParams)
        {
            bool bStatus = false;

            MessageItem f_contItemObj = null;
            p_allAttachments = null;
            p_allRecipient = null;

            try
            {
                // This Part Trying to Get The Email information
                if (recoverItemBase(p_descLeafNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType, ref f_contItemObj, p_oAttachFilter, p_objParams)) bStatus = true;

                else// If issue with DDBlock or can't get info, read info from its corresponding child blocks.
                {
                    int itemCount = ( null != p_descLeafNode.ChildNodes ) ? ( p_descLeafNode.ChildNodes.Count ) : 0;

                    BTreeDescLeafNode tmpDescLeafNode = null;
                    while ( false == bStatus && itemCount > 0 )
                    {
                        tmpDescLeafNode = (BTreeDescLeafNode)p_descLeafNode.ChildNodes[--itemCount];
                        f_contItemObj = null;
                        if ( null != tmpDescLeafNode && recoverItemBase( tmpDescLeafNode, ref p_dataRowObj, out p_allAttachments, out p_allRecipient, ref p_iMailItemType, ref f_contItemObj, p_oAttachFilter, p_objParams ) ) bStatus = true;
                    }//while ends
                }


                if (f_contItemObj.m_dictEmbeddedMessagesNodes != null && f_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                    f_contItemObj = recoverEmbeddedAttachments(ref p_allAttachments, f_contItemObj, p_oAttachFilter);
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
            }

            return bStatus;
        }//Method recoverItem Ends


        /// <summary>
        /// Method Responsible for Reading the Embedded Attachment
        /// Recursively """
        /// This method will make sure that no loops while searching for the childnode """
        /// </summary>
        /// <param name="p_allAttachments">
        /// Container to hold the Recovered attachments  Information
        /// </param>
        /// <param name="f_contItemObj">
        /// Container to hold the Recovered Email Information
        /// </param>

        private MessageItem recoverEmbeddedAttachments(ref DataTable p_allAttachments, MessageItem f_contItemObj, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter)
        {
            try
            {
                // The flag is set from the parent item's attachment filter. It picks between full
                // recovery of each embedded message and a descriptor-only read when the filter
                // excludes all attachments.
                bool bflag =   false;
                if (f_contItemObj.m_dictEmbeddedMessagesNodes != null && f_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0)
                {
                    string localColType = "Embedded,bool";
                    string localColIDType = "ID";
                    // This column tells embedded-message rows apart from ordinary attachment rows.
                    // The literal name includes the ",bool" text.
                    if (p_allAttachments != null && !p_allAttachments.Columns.Contains(localColType)) p_allAttachments.Columns.Add(localColType, typeof(bool));
                    if (p_allAttachments.Rows.Count > 0)
                    {
                        // Attachment rows that already exist are marked false, because the rows
                        // appended below for embedded messages are the only ones marked true.
                        for (int i = 0; i < p_allAttachments.Rows.Count; i++)
                        {
                            p_allAttachments.Rows[i][localColType] = false;
                        }
                    }

                    string MsObjCol = "EmbeddedMessageObj,object";
                    string MsTypeCol = "EmbeddedMessageType,int";
                    // Each embedded message adds exactly one row to p_allAttachments, and its
                    // dictionary key is stored in the ID column.
                    foreach (KeyValuePair<long, BTreeDescLeafNode> kv in f_contItemObj.m_dictEmbeddedMessagesNodes)
                    {
                        BTreeDescLeafNode p_descLeafNode = kv.Value;
                        MessageItem p_contItemObj = null;
                        DataTable p_allbtAttachments = null; 
                        DataTable p_allRecipient = null;
                        DataTable localTbl = null;
                        DataRow p_dataRowObj = null;

                        // Each embedded message gets its own throwaway table, because the
                        // row-filling code adds columns through the row's Table.
                        localTbl = new DataTable();

                        p_dataRowObj = localTbl.NewRow();

                        #region Read The Node And fill the Datarow
                        // Mail is only the starting value. recoverItemBase overwrites it with the
                        // type it reads, and the descriptor-only path passes it to
                        // readDescBlock_Buffered.
                        int p_iMailItemType = (int)MessageItem.MessageItemType.enMIT_Mail;//message
                                                                                           // This Part Trying to Get The Email information
                        if (null == f_contItemObj)
                            bflag = true;
                        else if (null == f_contItemObj.AttachmentFilter)
                            bflag = true;
                        else if (!f_contItemObj.AttachmentFilter.ExcludeAll)
                            bflag = true;

                        // With this path the embedded message gets its own attachment and
                        // recipient tables and its own MessageItem, which makes nested embedded
                        // messages reachable.
                        if (bflag) recoverItemBase(p_descLeafNode, ref p_dataRowObj, out p_allbtAttachments, out p_allRecipient, ref p_iMailItemType, ref p_contItemObj, p_oAttachFilter);

                        else// Attachments are excluded, read only the message block itself.
                        {
                            // The same masking as in recoverItemBase is applied: it clears the
                            // lowest bit and the sign bit of both ids before lookup.
                            long lNodeID = p_descLeafNode.DescID & ( 0x7FFFFFFFFFFFFFFE );
                            long lListID = p_descLeafNode.ListID & ( 0x7FFFFFFFFFFFFFFE );
                            int iEncryptionType = 0;
                            BTreeIndexLeafNodeBase btreeIndexLeafNode;
                            if ( m_iScanType == 1 ) FindRecord( lNodeID, lListID );
                            // A block is used only if the index knows it and its offset plus size
                            // does not run past the end of the file.
                            if (lNodeID > 0 && TryGetValue(lNodeID, out btreeIndexLeafNode) && btreeIndexLeafNode.Offset + (uint)btreeIndexLeafNode.Size <= fileSize)
                            {
                                BTreeIndexLeafNode NodeBlock = new BTreeIndexLeafNode( btreeIndexLeafNode, lNodeID);
                                NodeBlock.Id = lNodeID;
                                MessageItem embeddedItemObj = new MessageItem();
                                // The parent's filter is passed on so that readDescBlock_Buffered
                                // sees the exclusion as well.
                                embeddedItemObj.AttachmentFilter = f_contItemObj.AttachmentFilter;
                                // Only the descriptor block is read here, and no list block.
                                // p_contItemObj therefore stays null, which means no attachment or
                                // recipient tables and no further recursion below.
                                if ( readDescBlock_Buffered( ref p_iMailItemType, ref iEncryptionType, ref NodeBlock, ref embeddedItemObj ) )
                                {//read the required childnode from the block rather than scanned 
                                    ReadDataRowFromMessageItem(ref embeddedItemObj, ref p_dataRowObj);                                    
                                }
                            }
                        }
                        #endregion

                        // The row is added to its temporary table even if nothing could be read
                        // into it, so every embedded entry still produces an attachment row.
                        localTbl.Rows.Add(p_dataRowObj);

                        // HashSet.Add returns false when this descriptor id is already on the
                        // current recursion path. For example, if B embeds B, the inner B is
                        // recorded but not expanded again.
                        if (p_contItemObj != null && p_contItemObj.m_dictEmbeddedMessagesNodes != null && p_contItemObj.m_dictEmbeddedMessagesNodes.Count > 0 && m_setEmbeddedPath.Add(p_descLeafNode.DescID))
                        {
                            try
                            {
                                // Nested embedded messages are appended to this embedded message's
                                // own attachment table, not to the top-level one, so the nesting
                                // is kept in the result.
                                p_contItemObj = recoverEmbeddedAttachments(ref p_allbtAttachments, p_contItemObj, p_oAttachFilter);
                            }
                            finally
                            {
                                // The id is removed when the branch is left, so the set tracks
                                // only the current path. The same message embedded in two separate
                                // places is still expanded in both.
                                m_setEmbeddedPath.Remove(p_descLeafNode.DescID);
                            }
                        }

                        object MsObj = null;
                        // The object stored in the attachment row is whatever MapObjectByItemType
                        // builds from the node, the row, the embedded tables and the item type.
                        MsObj = MapObjectByItemType(p_descLeafNode, p_allbtAttachments, p_allRecipient, p_dataRowObj, p_iMailItemType, ref MsObj);

                        // These columns are added the first time they are needed, so repeated
                        // calls and recursive calls reuse them.
                        if (!p_allAttachments.Columns.Contains(MsObjCol)) p_allAttachments.Columns.Add(MsObjCol, typeof(object));                    
                        if (!p_allAttachments.Columns.Contains(MsTypeCol)) p_allAttachments.Columns.Add(MsTypeCol, typeof(int));
                        if (!p_allAttachments.Columns.Contains(localColIDType)) p_allAttachments.Columns.Add(localColIDType, typeof(long));
                        DataRow newrow = p_allAttachments.NewRow();
                        newrow[MsObjCol] = MsObj;
                        newrow[MsTypeCol] = p_iMailItemType;
                        newrow[localColType] = true;
                        newrow[localColIDType] = kv.Key;
                        p_allAttachments.Rows.Add(newrow);
                    }
                }                
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
            }

            // The same object that came in is returned; the recovered embedded messages are stored
            // only in the tables.
            return f_contItemObj;
        }//Method recoverEmbeddedAttachments Ends

        /// <summary>
        /// Method Responsible for Reading a Particular Node as told by the InputNode Parameter
        /// """ It Gets All Its Child and PropertyContext or PropertyBag Data
        /// of the passed Node
        /// If There is no child Node and Only PropertyContext/PropertyBag then that data Gets
        /// populated
        /// This method will make sure that no loops while searching for the childnode """
        /// </summary>
        /// <param name="p_descLeafNode">
        /// Node to be Mapped
        /// </param>
        /// <param name="p_dataRowObj">
        /// Container to hold the Recovered Email Information
        /// </param>
        /// <returns>
        /// bool value implying sucess or fail during recovering an email message
        /// </returns>

        internal bool recoverItemBase(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, ref MessageItem p_contItemObj, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter)
        {
            BTreeIndexLeafNodeBase descBlockChild = null;
            BTreeIndexLeafNodeBase listBlockChild = null;
            BTreeIndexLeafNode descBlock = null;
            int iEncryptionType = 0;
            long lNodeID = 0;
            long lListID = 0;
            bool bStatus = false;
            string sPropertyStreamData = string.Empty;
            p_allAttachments = null;
            p_allRecipient = null;

            // This is replaced on every call, so the ids recorded in it always describe the item
            // read most recently.
            m_TempLastValidObj = new BTreeDescLeafNode();

            try
            {
                p_iMailItemType = 0;
                // The mask clears bit 0 and bit 63 of each id. For example, a descriptor id of
                // 0x21 is looked up as 0x20.
                lNodeID = p_descLeafNode.DescID & (0x7FFFFFFFFFFFFFFE);
                lListID = p_descLeafNode.ListID & (0x7FFFFFFFFFFFFFFE);
                p_contItemObj = new MessageItem();
                p_contItemObj.AttachmentFilter = p_oAttachFilter;

                // When m_iScanType is 1, FindRecord is called with both ids before any lookup.
                if (m_iScanType == 1) FindRecord(lNodeID, lListID);

                // The offset and size are added as unsigned values and compared against fileSize,
                // so a block that runs past the end of the file is not read.
                if (lNodeID > 0 && TryGetValue(lNodeID, out descBlockChild) && descBlockChild.Offset + (uint)descBlockChild.Size <= fileSize)
                {
                    descBlock = new BTreeIndexLeafNode(descBlockChild, lNodeID);

                    m_TempLastValidObj.Id = 100;
                    // If the primary descriptor block cannot be read, its child index nodes are
                    // tried from last to first. A fresh MessageItem and reset type and encryption
                    // values are used on each try, so a failed partial read does not leak into the
                    // next attempt.
                    if (false == readDescBlock_Buffered(ref p_iMailItemType, ref iEncryptionType, ref descBlock, ref p_contItemObj))
                    {

                        bStatus = false;
                        int childCount = (null != descBlockChild.ChildNodes) ? (descBlockChild.ChildNodes.Count) : 0;
                        while (false == bStatus && childCount > 0)
                        {
                            descBlock = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)descBlockChild.ChildNodes[--childCount],lNodeID);
                            descBlock.Id = lNodeID;
                            p_iMailItemType = -1;
                            iEncryptionType = -1;
                            p_contItemObj = new MessageItem();
                            p_contItemObj.AttachmentFilter = p_oAttachFilter;
                            if (null != descBlock && true == readDescBlock_Buffered(ref p_iMailItemType, ref iEncryptionType, ref descBlock, ref p_contItemObj))
                            {
                                m_TempLastValidObj.DescID = lNodeID;
                                bStatus = true;
                            }
                        }//while ends
                        if (false == bStatus)
                        {
                            // The item is abandoned only when the primary block and every child
                            // block failed.
                            return false;
                        }
                    }
                    else//this will call only if sucess
                    {
                        m_TempLastValidObj.DescID = lNodeID;
                    }
                    // The encryption type found while reading the descriptor block is kept on the
                    // item for the later list-block read.
                    p_contItemObj.EnryptionType = iEncryptionType;
                }

                // Despite its name, this being true means the item must be skipped because its
                // type is turned off in the scan settings.
                bool bFoundItemType = false;
                if (null != m_oScanObj)
                {
                    //below code is for supress storage
                    switch (p_iMailItemType)
                    {
                        // Each listed type is skipped when the scan excludes it or when no handler
                        // is registered for it. Types not listed in the switch are never skipped.
                        case (int)MessageItem.MessageItemType.enMIT_Mail://message:

                            if (m_oScanObj.m_bMail == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;
                        case (int)MessageItem.MessageItemType.enMIT_Appointment://appointment:

                            if (m_oScanObj.m_bCalendar == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Contact://contact:
                            if (m_oScanObj.m_bContact == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_JournalEntry://journal:
                            if (m_oScanObj.m_bJournal == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Note://note:
                            if (m_oScanObj.m_bNote == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Task://task:
                            if (m_oScanObj.m_bTask == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_DistList://distlist:
                            if (m_oScanObj.m_bDistList == false || isEventRegistered(p_iMailItemType) == false)
                                bFoundItemType = true;

                            break;
                    }
                }

                if (true == bFoundItemType)
                {
                    // Returning false for a suppressed type makes recoverItem go on to try the
                    // node's children.
                    return false;
                }

                // If the list id is zero or unknown, the item continues with descriptor data only,
                // and there are no attachment or recipient tables.
                if (lListID > 0 && TryGetValue(lListID, out listBlockChild) && listBlockChild.Offset + (uint)listBlockChild.Size <= fileSize)
                {
                    BTreeIndexLeafNode listBlock = new BTreeIndexLeafNode(listBlockChild,lListID);

                    // The list containers are reset before every read attempt, so data from a
                    // failed attempt is not merged into a later successful one.
                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    p_contItemObj.recipientTable = null;
                    p_contItemObj.attachmentTable = null;
                    p_contItemObj.SLNodes = null;
                    p_contItemObj.SINodes = null;
                    // The message id is taken from the leaf node's Id, not from the masked
                    // descriptor id.
                    p_contItemObj.MessageID = p_descLeafNode.Id;

                    if (false == readListBlock_Buffered(ref iEncryptionType, ref listBlock, ref p_contItemObj))
                    {

                        bStatus = false;
                        int childCount = (null != listBlockChild.ChildNodes) ? (listBlockChild.ChildNodes.Count) : 0;

                        while (false == bStatus && childCount > 0)
                        {
                            // This retries with the list block's child index nodes from last to
                            // first, resetting the containers on each try.
                            listBlock = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)listBlockChild.ChildNodes[--childCount],lListID);
                            p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            p_contItemObj.recipientTable = null;
                            p_contItemObj.attachmentTable = null;
                            p_contItemObj.SLNodes = null;
                            p_contItemObj.SINodes = null;
                            if (null != listBlock && true == readListBlock_Buffered(ref iEncryptionType, ref listBlock, ref p_contItemObj))
                            {                              
                                m_TempLastValidObj.ListID = lListID;
                                bStatus = true;
                            }
                        }
                        if (false == bStatus)
                        {
                            // In this overload a list-block failure loses the whole item, even
                            // when the descriptor block was read.
                            return false;
                        }
                    }
                    else//this will call only if sucess
                    {
                        m_TempLastValidObj.ListID = lListID;
                    }
                }
                // The row is filled only after both blocks have been processed, so attachment and
                // recipient data are already on the item.
                ReadDataRowFromMessageItem( ref p_contItemObj, ref p_dataRowObj);

                //code to get the recovery flag
                string localCol = "IsDeleted";
                // The IsDeleted column is added to the row's table the first time it is needed.
                if (!p_dataRowObj.Table.Columns.Contains(localCol)) p_dataRowObj.Table.Columns.Add(localCol, typeof(bool));
                // An item counts as deleted only when its descriptor block was found and
                // isItemDeletedPermanently reports its offset and size. Otherwise the flag is
                // false.
                if (descBlockChild != null && isItemDeletedPermanently(descBlockChild.Offset, descBlockChild.Size))
                {
                    p_dataRowObj[localCol] = true;
                }
                else p_dataRowObj[localCol] = false;
                //code to get the recovery flag

                if (null != p_contItemObj.attachmentObjectTable)
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                // The out tables stay null when the list block produced no attachments or
                // recipients.
                if (null != p_contItemObj.recipientTable)
                    p_allRecipient = p_contItemObj.recipientTable;

                // The page buffers are released once the row and tables hold the data.
                p_contItemObj.ByteArrPages = null;
                return true;

            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
                return false;
            }
        }

        internal bool recoverItemBase(BTreeDescLeafNode p_descLeafNode, ref DataRow p_dataRowObj, out DataTable p_allAttachments, out DataTable p_allRecipient, ref int p_iMailItemType, ref MessageItem p_contItemObj, TORTEZA.MailExaminerCommon.AttachFilterOptions p_oAttachFilter, TORTEZA.MailExaminerCommon.GetParams p_objParams)
        {
            BTreeIndexLeafNodeBase descBlockChild = null;   
            BTreeIndexLeafNodeBase listBlockChild = null;
            BTreeIndexLeafNode descBlock = null;
            int iEncryptionType = 0;
            long lNodeID = 0;
            long lListID = 0;
            bool bStatus = false;
            // This becomes true once any descriptor read succeeds. A failed list block then no
            // longer makes the item fail.
            bool bStatusBlootTree = false;
            p_allAttachments = null;
            p_allRecipient = null;

            try
            {
                p_iMailItemType = 0;
                lNodeID = p_descLeafNode.DescID & ( 0x7FFFFFFFFFFFFFFE );
                lListID = p_descLeafNode.ListID & ( 0x7FFFFFFFFFFFFFFE );
                p_contItemObj = new MessageItem();
                p_contItemObj.AttachmentFilter = p_oAttachFilter;

                if ( m_iScanType == 1 ) FindRecord( lNodeID, lListID );

                if (lNodeID > 0 && TryGetValue(lNodeID, out descBlockChild) && descBlockChild.Offset + (uint)descBlockChild.Size <= fileSize)
                {
                    descBlock = new BTreeIndexLeafNode(descBlockChild,lNodeID);


                    // A read that succeeds but leaves DataItems null is treated as a failure as
                    // well.
                    if ( false == readDescBlock_Buffered( ref p_iMailItemType, ref iEncryptionType, ref descBlock, ref p_contItemObj ) || null == p_contItemObj.DataItems || null == ( object ) p_contItemObj.DataItems )
                    {
                          descBlockChild = null;
                          descBlock = null;
                          // The node is looked up a second time through GetNode. If that finds
                          // nothing, no failure is returned here and processing continues with
                          // whatever the failed read left in p_contItemObj.
                          if ( GetNode( ref descBlockChild, lNodeID ) ) {
                              descBlock = new BTreeIndexLeafNode( descBlockChild, lNodeID );
                              if ( false == readDescBlock_Buffered( ref p_iMailItemType, ref iEncryptionType, ref descBlock, ref p_contItemObj ) || null == p_contItemObj.DataItems || null == ( object ) p_contItemObj.DataItems ) {
                                  bStatus = false;

                                  // The child index nodes are tried from last to first, each with
                                  // a fresh MessageItem and reset type and encryption values.
                                  int childCount = ( null != descBlockChild.ChildNodes ) ? ( descBlockChild.ChildNodes.Count ) : 0;
                                  while ( false == bStatus && childCount > 0 ) {
                                      descBlock = new BTreeIndexLeafNode( (BTreeIndexLeafNodeBase)descBlockChild.ChildNodes[--childCount], lNodeID );
                                      descBlock.Id = lNodeID;
                                      p_iMailItemType = -1;
                                      iEncryptionType = -1;
                                      p_contItemObj = new MessageItem();
                                      p_contItemObj.AttachmentFilter = p_oAttachFilter;
                                      if ( null != descBlock && true == readDescBlock_Buffered( ref p_iMailItemType, ref iEncryptionType, ref descBlock, ref p_contItemObj ) ) {
                                          bStatus = true;
                                          bStatusBlootTree = true;
                                      }
                                  }//while ends
                                  if ( false == bStatus ) {
                                      return false;
                                  }
                              }
                          }
                      }
                    else
                    {
                        // A direct success marks both the item and the descriptor as read.
                        bStatus = true;
                        bStatusBlootTree = true;
                    }
                    p_contItemObj.EnryptionType = iEncryptionType;
                }

                bool bFoundItemType = false;
                if ( null != m_oScanObj ) {
                    //below code is for supress storage
                    switch ( p_iMailItemType ) {
                        case (int)MessageItem.MessageItemType.enMIT_Mail://message:

        if ( m_oScanObj.m_bMail == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;
                        case (int)MessageItem.MessageItemType.enMIT_Appointment://appointment:

                            if ( m_oScanObj.m_bCalendar == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Contact://contact:
                            if ( m_oScanObj.m_bContact == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_JournalEntry://journal:
                            if ( m_oScanObj.m_bJournal == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Note://note:
                            if ( m_oScanObj.m_bNote == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_Task://task:
                            if ( m_oScanObj.m_bTask == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;

                        case (int)MessageItem.MessageItemType.enMIT_DistList://distlist:
                            if ( m_oScanObj.m_bDistList == false || isEventRegistered( p_iMailItemType ) == false )
                                bFoundItemType = true;

                            break;
                    }
                }

                if ( true == bFoundItemType ) {
                    return false;
                }

                if (lListID > 0 && TryGetValue(lListID, out listBlockChild) && listBlockChild.Offset + (uint)listBlockChild.Size <= fileSize)
                {
                    BTreeIndexLeafNode listBlock = new BTreeIndexLeafNode(listBlockChild,lListID);

                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    p_contItemObj.recipientTable = null;
                    p_contItemObj.attachmentTable = null;
                    p_contItemObj.SLNodes = null;
                    p_contItemObj.SINodes = null;

                    // When the list block fails, the same GetNode retry is made, followed by the
                    // child index nodes from last to first.
                    if (false == readListBlock_Buffered(ref iEncryptionType, ref listBlock, ref p_contItemObj))
                    {
                        listBlockChild = null;
                        listBlock = null;

                        if ( GetNode( ref listBlockChild, lListID ) ) {
                            listBlock = new BTreeIndexLeafNode( listBlockChild, lListID );
                            p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                            p_contItemObj.recipientTable = null;
                            p_contItemObj.attachmentTable = null;
                            p_contItemObj.SLNodes = null;
                            p_contItemObj.SINodes = null;
                            if ( false == readListBlock_Buffered( ref iEncryptionType, ref listBlock, ref p_contItemObj ) ) {
                                bStatus = false;

                                int childCount = ( null != listBlockChild.ChildNodes ) ? ( listBlockChild.ChildNodes.Count ) : 0;

                                while ( false == bStatus && childCount > 0 ) {
                                    listBlock = new BTreeIndexLeafNode( (BTreeIndexLeafNodeBase)listBlockChild.ChildNodes[--childCount], lListID );
                                    p_contItemObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                                    p_contItemObj.recipientTable = null;
                                    p_contItemObj.attachmentTable = null;
                                    p_contItemObj.SLNodes = null;
                                    p_contItemObj.SINodes = null;
                                    if ( null != listBlock && true == readListBlock_Buffered( ref iEncryptionType, ref listBlock, ref p_contItemObj ) ) {
                                        bStatus = true;
                                    }
                                }
                                // The item is dropped only when both the list block and the
                                // descriptor block failed. When only the list block failed,
                                // recovery goes on with descriptor data alone.
                                if ( false == bStatus && false == bStatusBlootTree ) {
                                    return false;
                                }
                            }
                        }
                    }
                }
                ReadDataRowFromMessageItem( ref p_contItemObj, ref p_dataRowObj );
                // The caller's object filter is checked against the filled row. A rejected item
                // returns false before the IsDeleted flag and the out tables are set.
                if ( null != p_objParams && null != (object) p_objParams.ObjectFilter ) {
                    if ( !checkFilter( p_objParams.ObjectFilter , p_dataRowObj ) ) return false;
                }

                //code to get the recovery flag
                string localCol = "IsDeleted";
                if ( !p_dataRowObj.Table.Columns.Contains( localCol ) ) p_dataRowObj.Table.Columns.Add( localCol, typeof( bool ) );
                // The flag uses the descriptor block that was finally read, which may be the block
                // returned by GetNode.
                if ( descBlockChild != null && isItemDeletedPermanently( descBlockChild.Offset, descBlockChild.Size ) ) {
                    p_dataRowObj[localCol] = true;
                }
                else
                    p_dataRowObj[localCol] = false;
                //code to get the recovery flag

                if ( null != p_contItemObj.attachmentObjectTable )
                    p_allAttachments = p_contItemObj.attachmentObjectTable;
                if ( null != p_contItemObj.recipientTable )
                    p_allRecipient = p_contItemObj.recipientTable;

                // The page buffers are released once the row and tables are filled.
                p_contItemObj.ByteArrPages = null;
                return true;

            }
            catch ( Exception Exp ) {
                m_objLogFile.Fatal( Exp.Message );
                m_objLogFile.Fatal( Exp.StackTrace );
                return false;
            }
        }

        private bool getContTblActualName(DataTable p_dTblObj)
        {
            //it replaces the recovered property tags with their actual names eg f1f1 will be replaced by value_forf1f1
            int cntr = 0;
            try
            {
                if (p_dTblObj != null)
                {
                    // Columns are reached by index so that each one can be renamed in place.
                    for (int colNameCnt = 0; colNameCnt < p_dTblObj.Columns.Count; colNameCnt++)
                    {
                        DataColumn dataclm = p_dTblObj.Columns[colNameCnt];
                        int id = 0;
                        try
                        {
                            // Column names are read as hex property tags, so "1A" becomes 26. Any
                            // name that is not hex becomes -1, and that column keeps its name.
                            id = Int32.Parse(dataclm.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier);
                        }
                        catch (Exception exp)
                        {
                            id = -1;
                        }

                        NameToIDEntry tempEntry;
                        string newColName = string.Empty;

                        // A dictionary entry either gives a replacement id (iValue not -1), which
                        // is then named through getItemNameFrmItemType, or gives the name itself
                        // in data.
                        if (m_IDToNameDictList.TryGetValue(id, out tempEntry))
                        {
                            if (tempEntry.iValue != -1)
                                id = tempEntry.iValue;
                            else
                                newColName = tempEntry.data;
                        }
                        // When no name is found, a placeholder is built from a running count of
                        // unnamed columns and the tag in lowercase hex.
                        if ( newColName == string.Empty && !getItemNameFrmItemType(id, ref newColName)) {
                            cntr++;
                            // For example, if the third unknown column has id 0x8001, it becomes
                            // "#PrinoVex_Recovered_Field_#3-8001".
                            newColName = "#PrinoVex_Recovered_Field_#" + cntr.ToString() + "-" + id.ToString("x");
                        }
                        if (id != -1)
                        {
                            // DataColumnCollection does not allow two columns with the same name,
                            // so any existing column with the target name is removed before the
                            // rename.
                            if (p_dTblObj.Columns.IndexOf(newColName) != -1)
                                p_dTblObj.Columns.Remove(newColName);
                            dataclm.ColumnName = newColName;
                        }
                    }

                    // True means every column was visited. False is returned for a null table or
                    // after an exception.
                    return true;
                }
            }
            catch (Exception Exp)
            {
                m_objLogFile.Fatal(Exp.Message);
                m_objLogFile.Fatal(Exp.StackTrace);
            }
            return false;
        }
        #endregion

        #endregion
    }
}
