/*
 * Reads the sub-node list block of a message or attachment from a PST or OST file and turns its
 * sub-nodes into data on a MessageItem: attachment and recipient tables, attachment items,
 * embedded message ids and decrypted raw data. readListBlock_Buffered validates the block and
 * reads its header. It then sends each sub-node to a handler chosen by the low five bits of its
 * id. Attachments go through readAttachmentObject, which can call readListBlock_Buffered again for
 * the attachment's own sub-nodes. Raw data goes through readLTPDirectData, which walks XX and X
 * blocks with readXXBlockFromBuffer and readXBlockFromBuffer and then joins the data blocks. The
 * shared state is each item's ListDNodesItemsData dictionary keyed by sub-node id:
 * readListBlock_Buffered creates it, the readers add entries to it, and a final pass turns its
 * attachment entries into rows of attachmentObjectTable.
 */
namespace PrinoVex.Recovery.Email
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.CompilerServices;

    public partial class PSTReader2013 : PSTReaderManager
    {
        #region Methods

        /// <summary>
        /// This methord reads all its child leaf node and calls different methords
        /// for different block types
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readListBlock_Buffered(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            // bReturn is set true only after all parsing and table building finish. The catch sets
            // it false, and the deflate fallback returns false directly; finally releases the
            // reader on every path.
            bool bReturn = false;

            byte[] buffer = null;
            System.IO.MemoryStream memStream = null;
            System.IO.BinaryReader breader = null;
            try
            {
                // Reads the list block's bytes at the leaf node's file offset and size; getBuffer
                // fills buffer through its out parameter.
                getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out buffer); 
                memStream = new MemoryStream(buffer);
                breader = new BinaryReader(memStream);
                // This replaces any existing dictionary, so entries stored by an earlier read on
                // the same item are dropped. readAttachmentObject and readLTPDirectData add to
                // this new dictionary during the sub-node loop below.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                // ValidateListBlock takes the reader, stream and node by reference, so it can swap
                // in other bytes. If the parent block fails, its child nodes are tried in order,
                // and the first one that validates becomes the block parsed below.
                if (!ValidateListBlock(ref breader, ref memStream, ref p_LIDNode))
                {
                    if ((p_LIDNode.ChildNodes != null) && (p_LIDNode.ChildNodes.Count > 0))
                    {
                        for (int iLoop = 0; iLoop < p_LIDNode.ChildNodes.Count; iLoop++)
                        {
                            // The previous reader and stream are closed before each child attempt,
                            // so only one pair is open at a time. If no child validates, the last
                            // child's stream is the one parsed.
                            if (null != breader)
                            {
                                breader.Close();
                                breader = null;
                            }
                            if (null != memStream)
                            {
                                memStream.Close();
                                memStream = null;
                            }

                            // Each child is wrapped as a full leaf node carrying the parent's id
                            // as the second argument, the same form getBuffer and
                            // ValidateListBlock receive for the parent.
                            BTreeIndexLeafNode tempNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)p_LIDNode.ChildNodes[iLoop], p_LIDNode.Id);
                            getBuffer(tempNode.Offset, tempNode.Size, out buffer); 
                            memStream = new MemoryStream(buffer);
                            breader = new BinaryReader(memStream);
                            if (ValidateListBlock(ref breader, ref memStream, ref tempNode))
                                break;
                        }
                    }
                }
                // The block parsed below is the one the current reader reads: ValidateListBlock
                // replaces a deflated block with its inflated bytes.
                buffer = memStream.ToArray();

                // ReadUInt16 already yields 0 to 65535, so the mask leaves the value unchanged.
                int TypeCode = breader.ReadUInt16() & 0xFFFF;

                int iNoOfDNodes = breader.ReadUInt16() & 0xFFFF;

                int RecurLevel = breader.ReadInt32();
                // The header is two little-endian 16-bit fields and a 32-bit field. Example: bytes
                // 02 01 03 00 00 00 00 00 give TypeCode 0x0102, 3 entries and level 0, so the
                // intermediate reader runs. The intermediate form accepts 1 to 510 entries; type
                // 0x0002 with 1 to 339 entries goes to the leaf reader.
                if ((0x0102 == TypeCode) && (0 == RecurLevel) && (iNoOfDNodes > 0) && (iNoOfDNodes < 511))
                    readSubnodeIntermediateBlock_Buffer(ref buffer, ref p_contTblObj);
                else if ((0x0002 == TypeCode) &&
                    (0 == RecurLevel) &&
                    (iNoOfDNodes > 0)
                    && (iNoOfDNodes < 340))
                {
                    readSubnodeLeafBlock_Buffer(ref buffer, ref p_contTblObj);
                }
                else
                {
                    // When neither header matches, the list node's block gets one more try as
                    // deflated data. If inflating fails, the method returns false before any
                    // sub-node is handled. If the inflated header also fails both tests, nothing
                    // is parsed and the method goes on with whatever SLNodes already holds.
                    byte[] byteArr = null;
                    if (TryDecompressDeflate(p_LIDNode, out byteArr))
                    {
                        memStream = new MemoryStream(byteArr);
                        breader = new BinaryReader(memStream);
                        TypeCode = breader.ReadUInt16() & 0xFFFF;
                        iNoOfDNodes = breader.ReadUInt16() & 0xFFFF;
                        RecurLevel = breader.ReadInt32();
                        if ((0x0102 == TypeCode) && (0 == RecurLevel) && (iNoOfDNodes > 0) && (iNoOfDNodes < 511))
                        {
                            readSubnodeIntermediateBlock_Buffer(ref byteArr, ref p_contTblObj);
                        }
                        else if ((0x0002 == TypeCode) &&
                            (0 == RecurLevel) &&
                            (iNoOfDNodes > 0) && (iNoOfDNodes < 340))
                        {
                            readSubnodeLeafBlock_Buffer(ref byteArr, ref p_contTblObj);
                        }
                    }
                    else
                        return false;
                }

                int iSubNodeType = 0;

                // SLNodes is read from the item after the block readers above have run; when it is
                // null, the loop is skipped and only the table-building pass runs.
                if (null != p_contTblObj.SLNodes)
                {
                    foreach (SubnodeLeafEntry sle in p_contTblObj.SLNodes)
                    {
                        #region For each SubnodeLeafEntry 'sle'
                        iSubNodeType = 0;
                        // The low five bits of the sub-node id choose the handler. Example: id
                        // 0x8025 gives 0x05, an attachment object, and id 0x671 gives 0x11, the
                        // attachment table.
                        iSubNodeType = (int)sle.Id & 0x1F;

                        // Because of the null checks, only the first 0x11 and the first 0x12
                        // sub-node are read; later ones of the same type are ignored.
                        if ((iSubNodeType == 0x11) && (null == p_contTblObj.attachmentTable))
                        {
                            //Read an attachment table
                            readTableContext(p_iEncryption, sle, out p_contTblObj.attachmentTable);
                        }
                        else if ((iSubNodeType == 0x12) && (null == p_contTblObj.recipientTable))
                        {
                            //Read a recipient table
                            readTableContext(p_iEncryption, sle, out p_contTblObj.recipientTable);
                        }
                        else if (iSubNodeType == 0x04)
                        {
                            // Only the descriptor and list ids are recorded here; the embedded
                            // message itself is not read in this loop.
                            BTreeDescLeafNode node = new BTreeDescLeafNode();

                            node.Id = sle.Id;
                            node.DescID = sle.DescID;
                            node.ListID = sle.ListID;

                            if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();

                            // The key is the sub-node's id, so every 0x04 sub-node under the same
                            // message is kept.
                            if (!p_contTblObj.m_dictEmbeddedMessagesNodes.ContainsKey(node.Id))
                                p_contTblObj.m_dictEmbeddedMessagesNodes.Add(node.Id, node);
                        }
                        else if (iSubNodeType == 0x05)
                        {
                            #region if (iSubNodeType == 0x05)
                            //ATTACHMENT Object
                            int tmpType = 1;
                            // Any encryption type outside these eight values falls back to 1 for
                            // reading the attachment. Example: an EnryptionType of 3 gives tmpType
                            // 1.
                            if ((p_contTblObj.EnryptionType == 0x00) ||
                                (p_contTblObj.EnryptionType == 0x01) ||
                                (p_contTblObj.EnryptionType == 0x02) ||
                                (p_contTblObj.EnryptionType == 0x08) ||
                                (p_contTblObj.EnryptionType == 0x09) ||
                                (p_contTblObj.EnryptionType == 0x0A) ||
                                (p_contTblObj.EnryptionType == 0x0B) ||
                                (p_contTblObj.EnryptionType == 0x0C))
                                tmpType = p_contTblObj.EnryptionType;

                            MessageItem attachObject = null;
                            attachObject = new MessageItem();
                            // readAttachmentObject stores the attachment item in
                            // p_contTblObj.ListDNodesItemsData under sle.Id, which is where the
                            // table-building pass below finds it.
                            readAttachmentObject(tmpType, ref p_contTblObj, sle, ref attachObject);
                            // Embedded message ids found under the attachment are merged upward so
                            // the parent message holds all of them; a key already present keeps
                            // its first value.
                            if (null != attachObject && 
                                null != attachObject.m_dictEmbeddedMessagesNodes &&
                                attachObject.m_dictEmbeddedMessagesNodes.Count > 0)
                            {
                                if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                    p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                foreach (KeyValuePair<long, BTreeDescLeafNode> temp in attachObject.m_dictEmbeddedMessagesNodes)
                                {
                                    BTreeDescLeafNode tempVal = null;

                                    if (!p_contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(temp.Key, out tempVal))
                                        p_contTblObj.m_dictEmbeddedMessagesNodes.Add(temp.Key, temp.Value);
                                    
                                } 
                            }
                        #endregion
                        }
                        else if (iSubNodeType == 0x1f
                            || iSubNodeType == 9
                            )
                        {
                            // Raw data sub-nodes are decrypted and stored as RawData under sle.Id.
                            // A binary property whose RefValue names that id is resolved from
                            // there when the attachment table is built.
                            readLTPDirectData(ref p_contTblObj, sle);
                        }
                        else
                        {
                            //Do nothing
                        }
                        #endregion

                    }
                }

                // The table persists on the item across calls. A column added for one attachment
                // stays for the next, and each attachment adds one row.
                if (null == p_contTblObj.attachmentObjectTable)
                    p_contTblObj.attachmentObjectTable = new DataTable();

                if (null != p_contTblObj.ListDNodesItemsData)
                {
                    foreach (KeyValuePair<long, MessageItem.ListDNodeItem> val in p_contTblObj.ListDNodesItemsData)
                    {
                        MessageItem.ListDNodeItem itdn = val.Value;
                        // Keys whose low five bits are 5 hold attachment items from
                        // readAttachmentObject. Entries stored by readLTPDirectData carry RawData
                        // but no ContDNode, so the null test skips them.
                        if ((((val.Key & 31) == 5) || ((val.Key & 31) == 9)) && (null != itdn.ContDNode))
                        {
                            //This is temp solution to add EmbeddedMessages and EmbeddedSubObject to attachmentTable
                            MessageItem msgItem = itdn.ContDNode;
                            string strAttachmentExtension = string.Empty;
                            string strAttachmentTempname = string.Empty;
                            object itemValue1 = new object();
                            DataRow rw = p_contTblObj.attachmentObjectTable.NewRow();
                            DataColumn dc = new DataColumn();
                            MessageItem.listdata item1 = new MessageItem.listdata();
                            dc = new DataColumn();
                            // Only this second row is filled and added to the table.
                            rw = p_contTblObj.attachmentObjectTable.NewRow();
                            string strColName = string.Empty;

                           
                            // Each property of the attachment becomes one cell. A failure on one
                            // property is swallowed, and the row keeps the others.
                            if (null != msgItem.DataItems)
                            {
                                foreach (object someobj in msgItem.DataItems)
                                {
                                    try
                                    {
                                        strAttachmentExtension = string.Empty;
                                        strAttachmentTempname = string.Empty;
                                        item1 = (MessageItem.listdata)someobj;
                                        // The column name joins the property type and the value
                                        // type as four-digit lowercase hex. Example: ItemType
                                        // 0x3701 with RefType 0x0102 gives "3701,0102".
                                        strColName = item1.ItemType.ToString("x4") + "," + item1.RefType.ToString("x4");
                                        // A column is created once, at the first property with
                                        // that name, and its type is fixed then: byte arrays for
                                        // value types 0x000D and 0x0102, strings for every other
                                        // type.
                                        if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(strColName) == -1 && item1.RefType == 0x000D)
                                        {
                                            p_contTblObj.attachmentObjectTable.Columns.Add(strColName, typeof(byte[]));
                                        }
                                        else if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(strColName) == -1 && item1.RefType != 0x0102)
                                        {
                                            p_contTblObj.attachmentObjectTable.Columns.Add(strColName, typeof(string));
                                        }
                                        else if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(strColName) == -1 && item1.RefType == 0x0102)
                                        {
                                            p_contTblObj.attachmentObjectTable.Columns.Add(strColName, typeof(byte[]));
                                        }

                                        if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(strColName) != -1)
                                        {
                                            if (item1.RefType == 0x0102)
                                            {
                                                // For type 0x0102 the RefValue is the id of the
                                                // data, looked up first in the attachment's own
                                                // ListDNodesItemsData. A hit whose RawData is null
                                                // leaves the cell as DBNull.
                                                int itemValue = item1.RefValue;
                                                if (1 == m_iScanType)
                                                    SearchRecord(itemValue, m_BrefBlockBTreeRootNode);
                                                MessageItem.ListDNodeItem itdnDataItem;
                                                if (null != msgItem.ListDNodesItemsData && 
                                                    msgItem.ListDNodesItemsData.TryGetValue(itemValue, out itdnDataItem))
                                                {
                                                    if (null != itdnDataItem.RawData)
                                                        rw[strColName] = itdnDataItem.RawData;
                                                }
                                                else
                                                {
                                                    // On a miss, getItemValue supplies the value. A
                                                    // result that is not a byte array throws into the
                                                    // per-property catch and leaves the cell empty.
                                                    getItemValue(ref msgItem, ref item1, ref itemValue1);
                                                    byte[] strValue = (byte[])itemValue1;
                                                    rw[strColName] = strValue;
                                                }
                                            }
                                            else
                                            {
                                                getItemValue(ref msgItem, ref item1, ref itemValue1);
                                                // Type 13 comes back as bytes; any other non-string
                                                // result throws the same way and only skips this
                                                // one property.
                                                if (13 == item1.RefType && itemValue1 is byte[])
                                                    rw[strColName] = itemValue1;
                                                else
                                                {
                                                    strAttachmentExtension = (string)itemValue1;
                                                    rw[strColName] = strAttachmentExtension;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            string strColName2 = "ID";
                            if (!p_contTblObj.attachmentObjectTable.Columns.Contains(strColName2))
                                p_contTblObj.attachmentObjectTable.Columns.Add(strColName2, typeof(long));
                            rw[strColName2] = val.Key; // This value is used during finding embedded messages.

                            // The row is added even if every property failed, in which case it
                            // holds only the ID.
                            p_contTblObj.attachmentObjectTable.Rows.Add(rw);
                        }
                    }
                }





                bReturn = true;
            } // End of try
            catch (Exception exp)
            {
                // Any exception in reading or dispatch is logged at Fatal level and the method
                // reports false. Results already stored on the item remain.
                PSTReaderManager.m_objLogFile.Fatal(exp.Message);
                PSTReaderManager.m_objLogFile.Fatal(exp.StackTrace);
                bReturn = false;
            }
            finally
            {
                // This cleanup runs on every exit path, including the early return false in the
                // deflate fallback.
                if (null != breader)
                {
                    breader.Close();
                    breader = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
                buffer = null;

            }
            return bReturn;
        }
        
        /// <summary>
        /// Reads one attachment sub-node. Its descriptor block goes into p_attachItemObj, the
        /// attachment filter decides whether its list block is read too, and the item is then
        /// recorded in the parent's ListDNodesItemsData under the sub-node id. Returns false only
        /// when the descriptor or list read fails. Exceptions are logged and true is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readAttachmentObject(int iEncryptionType, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode, ref MessageItem p_attachItemObj)
        {


            BTreeIndexLeafNodeBase tempNode;
            BTreeIndexLeafNodeBase tempNode2;
            bool bDownload = false;
            // A null item is replaced with a new one, which the ref parameter hands back to the
            // caller.
            if (null == p_attachItemObj)
                p_attachItemObj = new MessageItem();
            try
            {
                int iEncryption = 0;
                // Direct GUID
                //      xxxxxxxx xxxxxxxx xxxxxxxx xxxxx001
                // Direct HN
                //      xxxxxxxx xxxxxxxx xxxxxxxx xxxFF001
                // Direct Value
                //      xxxxxxxx xxxxxxxx xxxxxxxx xxxxx011

                //  childNode.ID, Location of Attachment Property Context
                // 0x0011 Attachment Subobject Sub-node Identifier
                // lid/nid = 0x?011
                if (m_iScanType == 1)
                    FindRecord(childNode.DescID, childNode.ListID);

                // A DescID of 0, or one not found in the index, skips the property read and leaves
                // the item's properties empty for the filter tests below.
                if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out tempNode))
                {
                    BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode, childNode.DescID);
                    node.Id = childNode.DescID;
                    // MessageID holds the sub-node id, not the descriptor id.
                    p_attachItemObj.MessageID = childNode.Id;
                    if (!readDescBlock_Buffered(ref iEncryption, ref iEncryptionType, ref node, ref p_attachItemObj))
                        return false;

                    // readDescBlock_Buffered may change the encryption value through ref. The
                    // stored value is what readListBlock_Buffered uses to choose the type for
                    // attachments nested in this one.
                    p_attachItemObj.EnryptionType = iEncryptionType;
                }



                string strColData = null;
                // The row belongs to a throwaway table that exists only so the attachment's
                // properties can be tested by column name.
                DataTable tmp = new DataTable();
                DataRow MsgRow = tmp.NewRow();
                ReadDataRowFromMessageItem(ref p_attachItemObj, ref MsgRow);


                if (null != p_attachItemObj.AttachmentFilter)
                {
                    // With neither ExcludeAll nor ExcludeSpecific set, the attachment is
                    // downloaded. Otherwise it stays excluded unless one of the later tests sets
                    // bDownload.
                    if (!p_attachItemObj.AttachmentFilter.ExcludeAll && !p_attachItemObj.AttachmentFilter.ExcludeSpecific)
                        bDownload = true;

                    if (!bDownload)
                    {
                        if (p_attachItemObj.AttachmentFilter.ExcludeSpecific && null != MsgRow)
                        {
                            // Columns.Contains compares these names exactly as spelled here, so a
                            // column named any other way is never found.
                            string strColName = "Attahment Extension";
                            string strColNameFilename = "Attachment Filename";
                            string strColNameFilenameLong = "Attachment Filename Long";
                            // The extension comes from the first source present: the extension
                            // property, else the extension of the file name, else the extension of
                            // the long file name.
                            if (MsgRow.Table.Columns.Contains(strColName)
                                && MsgRow[strColName] != System.DBNull.Value
                                && null != MsgRow.Table.Columns[strColName]
                                && !string.IsNullOrEmpty(MsgRow[MsgRow.Table.Columns[strColName]].ToString()))
                                strColData = MsgRow[MsgRow.Table.Columns[strColName]].ToString();
                            else if (MsgRow.Table.Columns.Contains(strColNameFilename)
                                && MsgRow[strColNameFilename] != System.DBNull.Value
                                && null != MsgRow.Table.Columns[strColNameFilename]
                                && !string.IsNullOrEmpty(MsgRow.Table.Columns[strColNameFilename].ToString()))
                                strColData = GetFileExtension(MsgRow[MsgRow.Table.Columns[strColNameFilename]].ToString());
                            else if (MsgRow.Table.Columns.Contains(strColNameFilenameLong)
                                && MsgRow[strColNameFilenameLong] != System.DBNull.Value
                                && null != MsgRow.Table.Columns[strColNameFilenameLong]
                                && !string.IsNullOrEmpty(MsgRow[MsgRow.Table.Columns[strColNameFilenameLong]].ToString()))
                                strColData = GetFileExtension(MsgRow[MsgRow.Table.Columns[strColNameFilenameLong]].ToString());

                            // ExtToExclude is matched as a substring, case-insensitively. An
                            // attachment whose extension appears anywhere in the list is not
                            // downloaded by this test. Example: list ".exe;.bat" with extension
                            // "exe" is excluded. An attachment with no extension or file name
                            // property is downloaded.
                            if ((!string.IsNullOrEmpty(p_attachItemObj.AttachmentFilter.ExtToExclude))
                                &&
                                (null == strColData ||
                                -1 == p_attachItemObj.AttachmentFilter.ExtToExclude.IndexOf(strColData, StringComparison.OrdinalIgnoreCase))
                                )
                            {
                                bDownload = true;
                            }
                        }
                        // Try to download inline attchament.
                        try
                        {
                            // An attachment with a non-empty content id is downloaded even under
                            // ExcludeAll, because these tests run whenever bDownload is still
                            // false. The cast throws for a value that is not a string, and the
                            // empty catch then leaves bDownload unchanged.
                            string strColName = "Attachment Content ID";
                            if (null != MsgRow && MsgRow.Table.Columns.Contains(strColName) && MsgRow[strColName] != DBNull.Value
                                && !string.IsNullOrEmpty((string)MsgRow[strColName]))
                                bDownload = true;
                        }
                        catch (Exception ex) { }
                        // A contact-photo value of exactly "1" also forces the download, whatever
                        // the exclusion settings.
                        string strColName10 = "Attachment ContactPhoto";
                        if (null != MsgRow && MsgRow.Table.Columns.Contains(strColName10) && MsgRow[strColName10] != DBNull.Value
                            && !string.IsNullOrEmpty(MsgRow[MsgRow.Table.Columns[strColName10]].ToString()))
                        {
                            if (MsgRow[MsgRow.Table.Columns[strColName10]].ToString().Equals("1"))
                                bDownload = true;
                        }
                        // A method value of exactly "5" forces the download too; the column name
                        // is matched as spelled.
                        string strColName11 = "Attachement Method";
                        if (null != MsgRow && MsgRow.Table.Columns.Contains(strColName11) && MsgRow[strColName11] != DBNull.Value
                            && !string.IsNullOrEmpty(MsgRow[MsgRow.Table.Columns[strColName11]].ToString()))
                        {
                            if (MsgRow[MsgRow.Table.Columns[strColName11]].ToString().Equals("5"))
                                bDownload = true;
                        }
                    }
                }
                else
                    bDownload = true;

                MsgRow = null;
                tmp = null;
                strColData = null;

                // The list block is read only for an attachment that is downloaded and has a
                // ListID that resolves. That read fills the attachment's own sub-nodes, tables and
                // binary data; otherwise only its properties are kept.
                if (bDownload && childNode.ListID > 0 && TryGetValue(childNode.ListID, out tempNode2))
                {
                    BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode2, childNode.ListID);
                    p_attachItemObj.MessageID = childNode.Id;
                    // This call can recurse: readListBlock_Buffered may call readAttachmentObject
                    // again for attachments nested in this one.
                    if (!readListBlock_Buffered(ref iEncryptionType, ref node, ref p_attachItemObj))
                        return false;
                }

                MessageItem.ListDNodeItem item;
                item = new MessageItem.ListDNodeItem();
                item.ContDNode = p_attachItemObj;
                // The item is recorded even when the download was skipped. Add throws for a
                // sub-node id already present; the catch logs it and the method still returns
                // true.
                p_contTblObj.ListDNodesItemsData.Add(childNode.Id, item);

            } // End of try
            catch (Exception exp)
            {
                // Exceptions are logged and not rethrown, so callers see true.
                PSTReaderManager.m_objLogFile.Fatal(exp.Message);
                PSTReaderManager.m_objLogFile.Fatal(exp.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// Description : Read X Block from Buffer and save it in IndexNodesArrayList
        /// with node size, no. of nodes, offset...
        /// </summary>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool readXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrIndexNodes, ref int p_arrQty, ref uint p_uiDataSize, ref int p_iCalculatedSize)
        {
            bool blnRetVal = false;

            int iIndexNodesCount = 0;
            MemoryStream memStream = null;
            BinaryReader breader = null;
            // The method needs at least the 8-byte header and a caller's list. Otherwise it
            // returns false and leaves every ref argument untouched.
            if((null != p_byteArrBuffer) && (p_byteArrBuffer.Length >= 8) && (null != p_arrIndexNodes))
            {
                // Entries are appended to the caller's list, so its starting count is kept to
                // check that every entry of this block was added.
                iIndexNodesCount = p_arrIndexNodes.Count;

                long lngIndexValue = 0;
                int j = 0;
                p_arrQty = 0;
                int iIdType = 0;

                memStream = new MemoryStream(p_byteArrBuffer);
                breader = new BinaryReader(memStream);
                // The header holds a 16-bit type, a 16-bit entry count and a 32-bit total data
                // size. ReadInt16 sign-extends, so the mask restores the unsigned value: 0xFFFF,
                // read as -1, becomes 65535.
                iIdType = breader.ReadInt16() & 0xFFFF;

                p_arrQty = breader.ReadInt16() & 0xFFFF;

                p_uiDataSize = breader.ReadUInt32();

                BTreeIndexLeafNodeBase tempNode = null;
                // Each entry is an 8-byte block id, and the loop ends early when fewer than 8
                // bytes remain.
                for (j = 0; (j < p_arrQty); j++)
                {
                    if ((memStream.Position + 8) > memStream.Length)
                        break;
                    try
                    {
                        lngIndexValue = 0;

                        tempNode = new BTreeIndexLeafNodeBase();
                        
                        // Get index Id or offset
                        lngIndexValue = breader.ReadInt64();
                        // clear r/w Flag from then end.
                        lngIndexValue = lngIndexValue & 0x7FFFFFFFFFFFFFFE;
                        // The mask above clears bit 63 as well as bit 0. Example:
                        // 0x8000000000000045 becomes 0x44.
                        if (m_iScanType == 1)
                            SearchRecord(lngIndexValue, m_BrefBlockBTreeRootNode);
                        // An unresolved id adds no node, which makes the count check below fail.
                        if (lngIndexValue > 0 && TryGetValue(lngIndexValue, out tempNode))
                        {
                            BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode, lngIndexValue);
                            int intSize=0;
                            // The size added is the inflated size when the block starts with a
                            // deflate header, else its stored size. The total sizes the output
                            // buffer in readLTPDirectData.
                            if (IsDeflateCompressed(tempNode.Offset))
                            {
                                intSize = (int)GetDeflateDecompressedSize(tempNode.Offset, tempNode.Size);
                            }
                            else
                                intSize = tempNode.Size;
                            // p_iCalculatedSize is never reset here, so it sums across every X
                            // block the caller passes in.
                            p_iCalculatedSize = p_iCalculatedSize + intSize;
                            p_arrIndexNodes.Add(node);
                        }
                        else
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception on one entry is logged and the loop goes on without that
                        // entry.
                        PSTReaderManager.m_objLogFile.Error("in loop");
                        PSTReaderManager.m_objLogFile.Error(ex.Message);
                        PSTReaderManager.m_objLogFile.Error(ex.StackTrace);
                    }
                }//for (j = 0; (j < p_arrQty); j++)
                if (null != breader)
                {
                    breader.Close();
                    breader = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
                // True only when every entry of this block was added. Example: the list starts
                // with 3 nodes, the header says 4, and only 2 resolve; 3 + 4 is not 5, so the
                // result is false.
                if (iIndexNodesCount + p_arrQty != p_arrIndexNodes.Count)
                    blnRetVal = false;
                else
                    blnRetVal = true;
            }
            return blnRetVal;

        }

        /// <summary>
        /// The result comes from GetDecompressedSize, a 16-bit value, so it never exceeds 65535.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ulong GetDeflateDecompressedSize(long p_lngOffset, int p_intSize)
        {
            ulong lngRetVal = 0;

            lngRetVal = GetDecompressedSize(p_lngOffset, p_intSize);

            return lngRetVal;

        }

        /// <summary>
        /// Checks whether buffer is compressed or not
        /// </summary>
        /// <param name="p_lngOffset"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsDeflateCompressed(long p_lngOffset)
        {
            bool blnRetVal = false;
            FileStream objFilestream = null;
            BinaryReader objBreader = null;
            int intType = 0;
            try
            {
                // Only file names ending in .pst or .ost, in any case, are checked; any other
                // name, or a failed read, gives false. The file is opened and closed again on
                // every call.
                if (!string.IsNullOrEmpty(m_StrFileName)
                    && (m_StrFileName.EndsWith(".pst", StringComparison.OrdinalIgnoreCase)
                    || m_StrFileName.EndsWith(".ost", StringComparison.OrdinalIgnoreCase)))
                {
                    objFilestream = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    objBreader = new BinaryReader(objFilestream);
                    objBreader.BaseStream.Position = p_lngOffset;                    
                    // The 16-bit read is little-endian, so 0x9C78 matches byte 0x78 followed by
                    // 0x9C at the block start, the common zlib stream header.
                    intType = objBreader.ReadInt16() & 0xFFFF;

                    if (intType == 0x9C78)
                        blnRetVal = true;

                }
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Error(ex.Message);
                PSTReaderManager.m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                if (null != objFilestream)
                    objFilestream.Close();
                objFilestream = null;
                if (null != objBreader)
                    objBreader.Close();
                objBreader = null;
            }
            return blnRetVal;
        }

        /// <summary>
        /// Description : Read XX Block from Buffer and save its X Block nodes
        /// in the XBlockNodes list with the total data size
        /// </summary>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrXBlockNodes, ref uint p_uiDataSize)
        {
            bool blnRetVal = false;
            MemoryStream memStream = null;
            BinaryReader breader = null;
            

            // A null or short buffer returns false and leaves the caller's list and size
            // untouched.
            if ((null != p_byteArrBuffer) && (p_byteArrBuffer.Length >= 8))
            {
                long lngIndexValue = 0;
                int j = 0;
                int iXBlockTypeCode = 0;
                int iXNoOfNodes = 0;

                memStream = new MemoryStream(p_byteArrBuffer);
                breader = new BinaryReader(memStream);

                // The header layout is the same as in an X block, and its 32-bit size is handed
                // back as the total data size.
                iXBlockTypeCode = breader.ReadInt16() & 0xFFFF;

                iXNoOfNodes = breader.ReadInt16() & 0xFFFF;

                p_uiDataSize = breader.ReadUInt32();

                // The caller's list is replaced, not appended to.
                p_arrXBlockNodes = new ArrayList();
                BTreeIndexLeafNodeBase tempNode = null;
                for (j = 0; (j < iXNoOfNodes); j++)
                {
                    if ((memStream.Position + 8) > memStream.Length)
                        break;
                    lngIndexValue = 0;

                    // This object is overwritten by TryGetValue's out parameter.
                    tempNode = new BTreeIndexLeafNode();    

                    // Get index Id or offset
                    lngIndexValue = breader.ReadInt64();
                    // clear r/w Flag from then end.
                    lngIndexValue = lngIndexValue & 0x7FFFFFFFFFFFFFFE;
                    if (m_iScanType == 1)
                        SearchRecord(lngIndexValue, m_BrefBlockBTreeRootNode);
                    // Unlike the X-block reader, this loop stops at the first unresolved id.
                    if (lngIndexValue > 0 && TryGetValue(lngIndexValue, out tempNode))
                    {
                        BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode, lngIndexValue);
                        p_arrXBlockNodes.Add(node);
                    }
                    else
                    {
                        break;
                    }
                }//for (j = 0; (j < iXNoOfNodes); j++)
                // True only if every listed id resolved; a header count of 0 with no entries also
                // gives true.
                if((null != p_arrXBlockNodes) && (p_arrXBlockNodes.Count != iXNoOfNodes))
                    blnRetVal = false;
                else
                    blnRetVal = true;
                if (null != breader)
                {
                    breader.Close();
                    breader = null;
                }
                if (null != memStream)
                {
                    memStream.Close();
                    memStream = null;
                }
            }
            return blnRetVal;
        }

        /// <summary>
        /// Reads a raw data sub-node into one byte array and stores it as RawData in the parent's
        /// ListDNodesItemsData under the sub-node id. getEncryptionType_Buffer classifies the
        /// descriptor block. The block is then walked as an XX block, an X block or a single data
        /// block, each level feeding the next.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readLTPDirectData(ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {

            bool blnRetVal = false;
            BTreeIndexLeafNodeBase tempNode;            
            ArrayList arrLBTIndexNodesList = null;
            ArrayList arrXBlockNodesList = null;
            int iListNodesArrayQty = 0;
            int iXBlockArrayQty = 0;
            uint uiXBlockDataSize = 0;            
            uint uiTotalXBlockSizes = 0;
            // iEncryption first receives the block kind from getEncryptionType_Buffer and is later
            // reused as the decryption type.
            int iEncryption = 0;
            

            byte[] buffer = null;
            byte[] newBuffer = null;
            // This is the running total of the inflated or stored sizes of the data blocks.
            // readXBlockFromBuffer adds to it, and it sizes the output buffer.
            int iCalculatedSize = 0;
            try
            {
                #region  Release Code
                if (m_iScanType == 1)
                    FindRecord(childNode.DescID, childNode.ListID);
                //Direct Data
                if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out tempNode))
                {
                    try
                    {
                     #region
                    getBuffer(tempNode.Offset, tempNode.Size, out  buffer);                    
                    BTreeIndexLeafNode descNode = new BTreeIndexLeafNode(tempNode, childNode.DescID);

                    // When classification fails, nothing is stored and the method returns false.
                    if (!getEncryptionType_Buffer(ref buffer, ref iEncryption, ref descNode, out newBuffer))
                        blnRetVal = false;
                    else
                    {

                    if (4 == iEncryption) // internal & recursive
                    {
                        // On success, the XX block's total data size becomes the item's Size. On a
                        // count mismatch the X-block list is still set, so the X-block stage runs
                        // with the blocks that did resolve.
                        if (!readXXBlockFromBuffer(buffer, ref arrXBlockNodesList, ref uiXBlockDataSize))
                            blnRetVal = false;
                        else
                            p_contTblObj.Size = (int)uiXBlockDataSize;

                        buffer = null;
                    }
                    if ((3 == iEncryption) || (null != arrXBlockNodesList))
                    {
                        //0x0003:Internal, XBLOCK
                        //Retrieves all its child nodes and get their data.

                        if (null == arrXBlockNodesList)
                        {
                            arrXBlockNodesList = new ArrayList();
                            // For a plain X block, the descriptor node itself is the only X block
                            // to parse.
                            arrXBlockNodesList.Add(tempNode);

                        }
                        arrLBTIndexNodesList = new ArrayList();

                        iListNodesArrayQty = 0;


                        uiTotalXBlockSizes = 0;
                        // The leaf entries of each X block are appended to one list in listing
                        // order, and the first X block that fails to parse stops the walk.
                        foreach (BTreeIndexLeafNodeBase node in arrXBlockNodesList)
                        {
                            getBuffer(node.Offset, node.Size, out buffer);
                            if (readXBlockFromBuffer(buffer, ref arrLBTIndexNodesList, ref iXBlockArrayQty, ref uiXBlockDataSize, ref iCalculatedSize))
                            {
                                iListNodesArrayQty = iListNodesArrayQty + iXBlockArrayQty;
                                uiTotalXBlockSizes = uiTotalXBlockSizes + uiXBlockDataSize; // Save Total X Block Size
                            }
                            else
                            {
                                break;
                            }
                            buffer = null;
                        }

                        // A mismatch sets false, but the assembly below still runs and sets true
                        // once data is stored.
                        if (arrLBTIndexNodesList != null && arrLBTIndexNodesList.Count != iListNodesArrayQty)
                            blnRetVal = false;

                    }

                    if (7 == iEncryption || null != arrLBTIndexNodesList)
                    {
                        //0x0007: External
                        //This is an External buffer. It contains direct raw data.
                        //Decrypt Raw buffer
                        if (p_contTblObj.EnryptionType != 0x00
                             && p_contTblObj.EnryptionType != 0x01
                             && p_contTblObj.EnryptionType != 0x02
                             && p_contTblObj.EnryptionType != 0x08
                             && p_contTblObj.EnryptionType != 0x09
                             && p_contTblObj.EnryptionType != 0x0A
                             && p_contTblObj.EnryptionType != 0x0B
                             && p_contTblObj.EnryptionType != 0x0C
                            )
                            iEncryption = 0x01;
                        else
                            iEncryption = p_contTblObj.EnryptionType;

                        // A direct data block with no X levels is read as the only block.
                        if (null == arrLBTIndexNodesList)
                        {
                            arrLBTIndexNodesList = new ArrayList();
                            BTreeIndexLeafNode listNode = new BTreeIndexLeafNode(tempNode, childNode.DescID);
                            arrLBTIndexNodesList.Add(listNode);
                        }
                        // When no sizes were summed, the size comes from the descriptor block
                        // alone: its inflated size when deflated, else its stored size. It is then
                        // raised to at least the buffer length, or to the stored size when it is
                        // the only block. Example: a header size of 300 with a 400-byte buffer
                        // gives 400.
                        if(iCalculatedSize == 0)
                        {
                            if (IsDeflateCompressed(tempNode.Offset))
                                iCalculatedSize = (int)GetDeflateDecompressedSize(tempNode.Offset, tempNode.Size);
                            else
                                iCalculatedSize = tempNode.Size;
                            if (iCalculatedSize < buffer.Length)
                                iCalculatedSize = buffer.Length;
                            else if(arrLBTIndexNodesList.Count == 1 && iCalculatedSize < tempNode.Size)
                                iCalculatedSize = tempNode.Size;
                        }
                        int iPos = 0;
                        byte[] dataBuff = null;
                        // The output is sized up front and the blocks are copied back to back.
                        // Example: blocks of 8176 and 1000 bytes fill a 9176-byte buffer, with the
                        // second starting at 8176. If the blocks exceed the size, Array.Copy
                        // throws and the inner catch logs it without storing anything.
                        dataBuff = new byte[iCalculatedSize];
                        byte[] newNewBuffer=new byte[0];
                        foreach (BTreeIndexLeafNode lbt in arrLBTIndexNodesList)
                        {
                            newNewBuffer = new byte[lbt.Size];
                            // decryptNodePageSimple gets the buffer by ref and may replace it, so
                            // the copy uses the returned length. A failed block ends the loop and
                            // leaves the rest of the output as zeros.
                            if (!decryptNodePageSimple(iEncryption, lbt, ref newNewBuffer))
                            {
                                break;
                            }                      
                            Array.Copy(newNewBuffer, 0, dataBuff, iPos, newNewBuffer.Length);
                            iPos = iPos + newNewBuffer.Length;
                            newNewBuffer = null;
                        }
                        MessageItem.ListDNodeItem item;
                        item = new MessageItem.ListDNodeItem();
                        item.RawData = dataBuff;
                        // A binary property whose RefValue equals this sub-node id gets these
                        // bytes when the attachment table is built. Add throws on a duplicate id,
                        // and the inner catch logs it.
                        p_contTblObj.ListDNodesItemsData.Add(childNode.Id, item);
                        blnRetVal = true;
                        dataBuff = null;
                        #endregion
                    }
                    }
                    }
                    catch (Exception exp)
                    {
                        // The inner catch logs how many X blocks and data blocks had been gathered
                        // before the failure.
                        if(null != arrLBTIndexNodesList)
                            PSTReaderManager.m_objLogFile.Fatal("Index Nodes Count =  " + arrLBTIndexNodesList.Count.ToString());
                        if(null != arrXBlockNodesList)
                            PSTReaderManager.m_objLogFile.Fatal("XBlock Nodes Count = " + arrXBlockNodesList.Count.ToString());
                        
                        PSTReaderManager.m_objLogFile.Fatal(exp.Message);
                        PSTReaderManager.m_objLogFile.Fatal(exp.StackTrace);
                    }
                }
                #endregion
            } // End of try
            catch (Exception exp)
            {
                PSTReaderManager.m_objLogFile.Fatal(exp.Message);
                PSTReaderManager.m_objLogFile.Fatal(exp.StackTrace);
            }
            finally
            {
                buffer = null;
                tempNode = null;


                // The lists are cleared on every exit path, whether parsing succeeded or failed.
                if (null != arrLBTIndexNodesList)
                {
                    arrLBTIndexNodesList.Clear();
                    arrLBTIndexNodesList = null;
                }
                if (null != arrXBlockNodesList)
                {
                    arrXBlockNodesList.Clear();
                    arrXBlockNodesList = null;
                }

            }
            return blnRetVal;
        }

        /// <summary>
        /// Reads a 16-bit value from the file at the block offset plus the size from
        /// calAllocatedBlockSize2013 (with 24 as its second argument), minus 6. Example: offset
        /// 0x4000 with an allocated size of 512 reads at 0x4000 + 506 = 0x41FA. Returns 0 for other
        /// file names or on a failed read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ushort GetDecompressedSize(long p_lngOffset, int p_intBlkSize)
        {
            ushort usRetVal = 0;
            long lngSize = 0; long lngOff = 0;
            FileStream objFilestream = null;
            BinaryReader objBreader = null;
            try
            {
                if (!string.IsNullOrEmpty(m_StrFileName)
                    && (m_StrFileName.EndsWith(".pst", StringComparison.OrdinalIgnoreCase)
                    || m_StrFileName.EndsWith(".ost", StringComparison.OrdinalIgnoreCase)))
                {
                    objFilestream = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    objBreader = new BinaryReader(objFilestream);
                    lngSize = calAllocatedBlockSize2013(p_intBlkSize, 3 * 8);

                    if (!string.IsNullOrEmpty(m_StrFileName)
                    && (m_StrFileName.ToLower().EndsWith(".pst") || m_StrFileName.ToLower().EndsWith(".ost")))
                        lngOff = p_lngOffset + lngSize - 6;
                    else
                        lngOff = lngSize - 6;

                    objBreader.BaseStream.Seek(lngOff, SeekOrigin.Begin);

                    usRetVal = objBreader.ReadUInt16();
                }
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Error(ex.Message);
                PSTReaderManager.m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                if (null != objBreader)
                    objBreader.Close();
                objBreader = null;
                if (null != objFilestream)
                    objFilestream.Close();
                objFilestream = null;
            }
            return usRetVal;
        }

        /// <summary>
        /// Reads an embedded message's descriptor and list blocks into a new item, then records
        /// that item in the parent's ListDNodesItemsData under the sub-node id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readEmbeddedMessageObject(int p_iEncryption, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            BTreeIndexLeafNodeBase tempNode;
            BTreeIndexLeafNodeBase tempNode2;
            MessageItem embeddObj = new MessageItem();

            // iEncryption is only a scratch value for the descriptor read. p_iEncryption is passed
            // by ref to both reads, so the descriptor read may change it before the list read uses
            // it.
            int iEncryption = 0;

            // A zero or unresolved DescID or ListID skips that read, and the item is still
            // recorded.
            if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out tempNode))
            {
                BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode, childNode.DescID);
                if (!readDescBlock_Buffered(ref iEncryption, ref p_iEncryption, ref node, ref embeddObj))
                    return false;
            }
            if (childNode.ListID > 0 && TryGetValue(childNode.ListID, out tempNode2))
            {

                BTreeIndexLeafNode node = new BTreeIndexLeafNode(tempNode2, childNode.ListID);
                if (!readListBlock_Buffered(ref p_iEncryption, ref node, ref embeddObj))
                    return false;
            }
            MessageItem.ListDNodeItem item;
            item = new MessageItem.ListDNodeItem();
            item.ContDNode = embeddObj;
            // Add throws for a sub-node id already present. There is no catch here, so the
            // exception reaches the caller.
            p_contTblObj.ListDNodesItemsData.Add(childNode.Id, item);

            return true;
        }
        
        #endregion

    }
}
