/*
 * Resolves the sub-node list of a message item and flattens what it finds into tables and raw
 * buffers. readListBlock reads the list block header and has the sub-node entries loaded. It then
 * dispatches each entry by the low five bits of its id: to the attachment or recipient table, to
 * the embedded message nodes, to readAttachmentObject, or to readLTPDirectData. Both of those
 * helpers store their results in the parent's ListDNodesItemsData under the entry id, and
 * readListBlock reads them back afterwards to build attachmentObjectTable. readLTPDirectData
 * gathers data blocks through readXXBlockFromBuffer and readXBlockFromBuffer, and
 * readFolderTableContext chains readDescBlock, readListBlock and read7CRows for one table node.
 */
namespace PrinoVex.Recovery.Email
{
    using System;
    using System.IO;
    using System.Data;
    using System.Collections;
    using System.Collections.Generic;

    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region Private API's

        /// <summary>
        /// Reads the list block at p_LIDNode.Offset, processes every sub-node entry, then adds one
        /// row per attachment or direct-data entry to p_contTblObj.attachmentObjectTable. Returns
        /// false only when an exception escapes, after logging it with the item's file offset. An
        /// exception from a duplicate key in one of the dictionaries aborts the whole item this
        /// way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readListBlock(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            int iSignature = 0;
            int iBlockType = 0;
            int iQty = 0;

            try
            {
                // Reset first, because readAttachmentObject and readLTPDirectData add to this
                // dictionary by entry id, and the table-building loop below reads it back.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                //Reading List BlockHeader
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                iSignature = m_BinaryReader.ReadByte() & 0xff;
                iBlockType = m_BinaryReader.ReadByte() & 0xff;

                // Re-reads the same two bytes as one little-endian UInt16. A first byte of 0x02
                // followed by 0x01 gives 0x0102, which takes the intermediate path. A 0x02
                // followed by 0x00 gives 0x0002, which takes the leaf path.
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);
                iSignature = m_BinaryReader.ReadUInt16() & 0xffff;
                iQty = m_BinaryReader.ReadUInt16() & 0xffff;

                // The count bounds are exclusive, so a count of 0, or of at least 1022
                // (intermediate) or 681 (leaf), reads nothing. SLNodes then keeps whatever it
                // already held.
                if ((iSignature == 0x0102) &&
                    (iQty > 0) && (iQty < 1022)) readSubnodeIntermediateBlock(ref p_LIDNode, ref p_contTblObj);

                //Leaf Block
                if ((iSignature == 0x0002) &&
                    (iQty > 0) && (iQty < 681)) readSubnodeLeafBlock(ref p_LIDNode, ref p_contTblObj);

                int iType             = 0;

                if (p_contTblObj.SLNodes != null)
                {
                    // For example, an id of 0x2B1 has 0x2B1 & 0x1f = 0x11, so it is read as the
                    // attachment table. An id of 0x2B2 gives 0x12, the recipient table.
                    foreach (SubnodeLeafEntry o in p_contTblObj.SLNodes)
                    {
                        iType = 0;
                        iType = ((int)o.Id & 0x1f);
                        
                        // Only the first matching entry fills each table; later entries of the
                        // same type fall through and are not read.
                        if ((iType == 0x11) && (p_contTblObj.attachmentTable == null))
                        {
                            readTableContext(p_iEncryption, o, out  p_contTblObj.attachmentTable);
                        }
                        else if ((iType == 0x12) && (p_contTblObj.recipientTable == null))
                        {
                            readTableContext(p_iEncryption, o, out p_contTblObj.recipientTable);
                        }
                        else if (iType == 0x04)
                        {
                            // Type 0x04 entries are only recorded here, keyed by id, and are not
                            // read. A second entry with the same id makes Add throw, and the outer
                            // catch returns false.
                            BTreeDescLeafNode obj = new BTreeDescLeafNode();
                            obj.Id = o.Id;
                            obj.DescID = o.DescID;
                            obj.ListID = o.ListID;
                            
                            if (null == p_contTblObj.m_dictEmbeddedMessagesNodes) p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long,BTreeDescLeafNode>();
                                p_contTblObj.m_dictEmbeddedMessagesNodes.Add(obj.Id, obj);
                        }
                        else if ((iType == 0x05) || (iType == 0x04))
                        {
                            //Reading Cntents of the Node
                            int iEncryption                               = 1;

                            // Any encryption type outside 0, 1, 2, 8, 9 and 10 is replaced by 1
                            // before the attachment is read.
                            if ((p_contTblObj.EnryptionType == 0) ||
                                (p_contTblObj.EnryptionType == 1) ||
                                (p_contTblObj.EnryptionType == 2) ||
                                (p_contTblObj.EnryptionType == 8) ||
                                (p_contTblObj.EnryptionType == 9) ||
                                (p_contTblObj.EnryptionType == 10)) iEncryption = p_contTblObj.EnryptionType;

                            MessageItem attachItemObj                     = null;

                            attachItemObj = new MessageItem();
                            // The parent's filter is handed on so that readAttachmentObject can
                            // decide whether to load this attachment's data.
                            attachItemObj.AttachmentFilter = p_contTblObj.AttachmentFilter;
                            readAttachmentObject(iEncryption, ref p_contTblObj, o, ref attachItemObj);

                            if ((attachItemObj != null) && (attachItemObj.m_dictEmbeddedMessagesNodes != null) && (attachItemObj.m_dictEmbeddedMessagesNodes.Count > 0))
                            {
                                if (null == p_contTblObj.m_dictEmbeddedMessagesNodes) p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                // Merges embedded message nodes found inside the attachment into
                                // the parent. Ids already present keep their existing node, so
                                // nested duplicates don't throw.
                                foreach (KeyValuePair<long, BTreeDescLeafNode>  kz in attachItemObj.m_dictEmbeddedMessagesNodes)
                                {
                                    BTreeDescLeafNode tmpEMNode = null;
                                    if(!p_contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(kz.Key,out tmpEMNode))
                                        p_contTblObj.m_dictEmbeddedMessagesNodes.Add(kz.Key, kz.Value);
                                }
                            }
                        }
                        else if ((iType == 0x1F) || (iType == 0x09)) readLTPDirectData(ref p_contTblObj, o);

                    }//End Of foreach(SubnodeLeafEntry o in p_contTblObj.SLNodes)
                }

                // Rows are appended to any table already held by the item, so columns created on
                // an earlier call are reused.
                if (p_contTblObj.attachmentObjectTable == null) p_contTblObj.attachmentObjectTable = new DataTable();
                DataTable dtListDNodesItem = p_contTblObj.attachmentObjectTable;
                if (p_contTblObj.ListDNodesItemsData != null)
                {
                    foreach (KeyValuePair<long, MessageItem.ListDNodeItem> lstitem in p_contTblObj.ListDNodesItemsData)
                    {
                        MessageItem.ListDNodeItem nitem = lstitem.Value;
                        // Only attachment entries (0x05) and direct-data entries (0x09) get a row.
                        // For a 0x09 entry that has no ContDNode, the property loop is skipped and
                        // an empty row is still added.
                        if ((lstitem.Key & 0x1f) == 0x05 || (lstitem.Key & 0x1f) == 0x09)
                        {
                            MessageItem messageObj = nitem.ContDNode;

                            string colBlockData = string.Empty;
                            string strBlockData = string.Empty;

                            object _ColDataObject = new object();
                            DataRow _rNewRow = dtListDNodesItem.NewRow();
                            DataColumn _cCols = new DataColumn();
                            MessageItem.listdata _ListItemData = new MessageItem.listdata();

                            _cCols = new DataColumn();
                            _rNewRow = dtListDNodesItem.NewRow();

                            string ColDataLocID = string.Empty;

                            if (messageObj != null)
                            foreach (object o in messageObj.DataItems)
                            {
                                try
                                {
                                    colBlockData = string.Empty;
                                    strBlockData = string.Empty;
                                    _ListItemData = (MessageItem.listdata)o;

                                    // The column name is the item type and the reference type as
                                    // four hex digits each. ItemType 0x3701 with RefType 0x0102
                                    // gives "3701,0102".
                                    ColDataLocID = _ListItemData.ItemType.ToString("x4") + "," + _ListItemData.RefType.ToString("x4");

                                    // Columns are created on first sight: byte[] for RefType
                                    // 0x000D and 0x0102, string for every other type. The first of
                                    // these branches that matches wins.
                                    if ((dtListDNodesItem.Columns.IndexOf(ColDataLocID) == -1) && (_ListItemData.RefType == 0x000D)) dtListDNodesItem.Columns.Add(ColDataLocID, typeof(System.Byte[]));

                                    else if ((dtListDNodesItem.Columns.IndexOf(ColDataLocID) == -1) && (_ListItemData.RefType != 0x0102)) dtListDNodesItem.Columns.Add(ColDataLocID, typeof(string));

                                    else if ((dtListDNodesItem.Columns.IndexOf(ColDataLocID) == -1) && (_ListItemData.RefType == 0x0102)) dtListDNodesItem.Columns.Add(ColDataLocID, typeof(System.Byte[]));

                                    if (dtListDNodesItem.Columns.IndexOf(ColDataLocID) != -1)
                                    {
                                        if (_ListItemData.RefType == 0x0102 || _ListItemData.RefType == 0x000D)
                                        {
                                            // For types 0x0102 and 0x000D the value is first looked up as a
                                            // sub-node id among the attachment's raw data blocks;
                                            // only when absent is it read from the property
                                            // buffer.
                                            int itmpKey = _ListItemData.RefValue;
                                            MessageItem.ListDNodeItem jObj;
                                            // When the id is found but its RawData is null, the
                                            // cell is left as DBNull.
                                            if (messageObj.ListDNodesItemsData != null && messageObj.ListDNodesItemsData.TryGetValue(itmpKey, out jObj))
                                            {
                                                if (jObj.RawData != null)
                                                    _rNewRow[ColDataLocID] = jObj.RawData;
                                            }
                                            else
                                            {
                                                // _ColDataObject is shared by all properties of the
                                                // row. A failed cast here is caught below and skips
                                                // only this property.
                                                getItemValue(ref messageObj, ref _ListItemData, ref _ColDataObject);
                                                byte[] btValue = (byte[])_ColDataObject;
                                                _rNewRow[ColDataLocID] = btValue; 
                                            }
                                        }
                                        else
                                        {
                                            // Every non-binary type is expected to come back as a
                                            // string. Any other object throws on the cast and
                                            // leaves the cell empty.
                                            getItemValue(ref messageObj, ref _ListItemData, ref _ColDataObject);
                                            strBlockData = (string)_ColDataObject;
                                            _rNewRow[ColDataLocID] = strBlockData;
                                        }
                                    
                                    }
                                }
                                catch (Exception ex) 
                                {
                                }
                            }
                            
                            // The row is added even when no property could be read.
                            dtListDNodesItem.Rows.Add(_rNewRow);
                        }
                    }

                }


                return true;
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("recoverMails : Exception recovering item(offset)=" + p_contTblObj.FileOffset + "; Exception : " + ex.Message);
                return false;
            }

        }
        
        /// <summary>
        /// Reads one attachment sub-node into p_attachItemObj and registers it in
        /// p_contTblObj.ListDNodesItemsData under childNode.Id. Its properties are always read when
        /// the descriptor block is found. Its list block, which holds the data, is read only when
        /// the attachment filter lets it through. Returns false when either read fails, and the
        /// attachment is then not registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readAttachmentObject(int iEncryptionType, ref MessageItem p_contTblObj, SubnodeLeafEntry childNode, ref MessageItem p_attachItemObj)
        {

            // A null reference is replaced, so the caller always gets an object back through the
            // ref parameter.
            if (null == p_attachItemObj) p_attachItemObj = new MessageItem();
            
            {
                BTreeIndexLeafNodeBase _f;                
                int iLoop = 0;

                if ((childNode.DescID > 0) && TryGetValue(childNode.DescID, out _f))
                {
                    BTreeIndexLeafNode _DescID = new BTreeIndexLeafNode(_f, childNode.DescID);

                    p_attachItemObj.MessageID = childNode.Id;
                    // readDescBlock_Buffered may change iEncryptionType through its ref parameter.
                    // The value it leaves is stored on the attachment and is also passed on to the
                    // list block read below.
                    if (!readDescBlock_Buffered(ref iLoop, ref iEncryptionType, ref _DescID, ref p_attachItemObj)) return false;
                    p_attachItemObj.EnryptionType = iEncryptionType;
                }

                string strAttachExt = null;
                DataTable dtMessageObj = new DataTable();
                DataRow drAttachmentProperty = dtMessageObj.NewRow();
                // The attachment's properties are copied into a DataRow so that the filter can
                // look them up by column name.
                ReadDataRowFromMessageItem(ref p_attachItemObj,ref drAttachmentProperty);
                bool bRead = false;


                //for attachments if allowed
                if (p_attachItemObj.AttachmentFilter != null)
                {
                    // With a filter that excludes neither all attachments nor specific ones, every
                    // attachment is read.
                    if ((!p_attachItemObj.AttachmentFilter.ExcludeAll) && !(p_attachItemObj.AttachmentFilter.ExcludeSpecific))
                        bRead = true;

                   if(!bRead)
                   {
                    // The extension column is tried first, then the file name, then the long file
                    // name. GetFileExtension derives the extension from whichever name is found.
                    if ((p_attachItemObj.AttachmentFilter.ExcludeSpecific) && (drAttachmentProperty != null))
                    {
                        string strAttachmentEtx = "Attahment Extension";
                        string strAttachmentName = "Attachment Filename";
                        string strAttachmentLongName = "Attachment Filename Long";

                        if (drAttachmentProperty.Table.Columns.Contains(strAttachmentEtx) && drAttachmentProperty[strAttachmentEtx] != System.DBNull.Value && !String.IsNullOrEmpty(drAttachmentProperty[drAttachmentProperty.Table.Columns[strAttachmentEtx]].ToString()))
                            strAttachExt = drAttachmentProperty[drAttachmentProperty.Table.Columns[strAttachmentEtx]].ToString();
                        else if (drAttachmentProperty.Table.Columns.Contains(strAttachmentName) && drAttachmentProperty[strAttachmentName] != System.DBNull.Value && !String.IsNullOrEmpty(drAttachmentProperty.Table.Columns[strAttachmentName].ToString()))
                            strAttachExt = GetFileExtension(drAttachmentProperty[drAttachmentProperty.Table.Columns[strAttachmentName]].ToString());
                        else if (drAttachmentProperty.Table.Columns.Contains(strAttachmentLongName) && drAttachmentProperty[strAttachmentLongName] != System.DBNull.Value && !String.IsNullOrEmpty(drAttachmentProperty.Table.Columns[strAttachmentLongName].ToString()))
                            strAttachExt = GetFileExtension(drAttachmentProperty[drAttachmentProperty.Table.Columns[strAttachmentLongName]].ToString());

                        // With a non-empty exclusion list, the attachment is read only when its
                        // extension is not found in that list; an attachment with neither an
                        // extension nor a file name property is treated as not found.
                        if (!string.IsNullOrEmpty(p_attachItemObj.AttachmentFilter.ExtToExclude) && (strAttachExt == null || p_attachItemObj.AttachmentFilter.ExtToExclude.IndexOf(strAttachExt, StringComparison.OrdinalIgnoreCase) == -1)) bRead = true;
                    }

                    try
                    {
                        string strContentID = "Attachment Content ID";

                        // An attachment with a non-empty content id is read even under ExcludeAll.
                        // A cast failure here is ignored and leaves bRead unchanged.
                        if (drAttachmentProperty != null && drAttachmentProperty.Table.Columns.Contains(strContentID) && drAttachmentProperty[strContentID] != System.DBNull.Value && !String.IsNullOrEmpty((string)drAttachmentProperty[strContentID])) bRead = true;
                    }
                    catch
                    {
                    }
                    string strContactPhoto = "Attachment ContactPhoto";
                    // A contact photo flag equal to "1" always forces the read.
                    if (drAttachmentProperty != null && drAttachmentProperty.Table.Columns.Contains(strContactPhoto) && drAttachmentProperty[strContactPhoto] != System.DBNull.Value && !string.IsNullOrEmpty(drAttachmentProperty[drAttachmentProperty.Table.Columns[strContactPhoto]].ToString()))
                    {
                        if (drAttachmentProperty[drAttachmentProperty.Table.Columns[strContactPhoto]].ToString().Equals("1")) bRead = true;
                    }

                    string strEmbeddedItem = "Attachement Method";
                    // An attachment method equal to "5" also forces the read, so this item's data
                    // is loaded whatever the filter says.
                    if (drAttachmentProperty != null && drAttachmentProperty.Table.Columns.Contains(strEmbeddedItem) && drAttachmentProperty[strEmbeddedItem] != System.DBNull.Value && !string.IsNullOrEmpty(drAttachmentProperty[drAttachmentProperty.Table.Columns[strEmbeddedItem]].ToString()))
                    {
                        if (drAttachmentProperty[drAttachmentProperty.Table.Columns[strEmbeddedItem]].ToString().Equals("5")) bRead = true;
                    }

                   }
                }
                else
                    bRead = true;



                // The property row and table are needed only for the filter decision, so they are
                // released before the data is read.
                drAttachmentProperty = null;
                dtMessageObj = null;
                strAttachExt = null;

                BTreeIndexLeafNode _ListID = null;
                BTreeIndexLeafNodeBase l;

                // When bRead is false, or the list id is zero or not found, the attachment keeps
                // only its properties and no data.
                if (bRead && (childNode.ListID > 0) && TryGetValue(childNode.ListID, out l))
                {
                    _ListID = new BTreeIndexLeafNode(l, childNode.ListID);

                    p_attachItemObj.MessageID = childNode.Id;
                    if (!readListBlock_Buffered(ref iEncryptionType, ref _ListID, ref p_attachItemObj)) return false;
                }

                MessageItem.ListDNodeItem ListItem = new MessageItem.ListDNodeItem();
                    ListItem.ContDNode = p_attachItemObj;
                    // Add throws on an id that is already present. The exception reaches
                    // readListBlock's catch and fails the whole item.
                    p_contTblObj.ListDNodesItemsData.Add(childNode.Id, ListItem);
                
                
                return true;
            }
        }
        

        /// <summary>
        /// Parses an X block buffer: a 16-bit signature, a 16-bit entry count, a 32-bit total data
        /// size, and then 4-byte block ids. Each id that resolves is appended to p_arrIndexNodes,
        /// and its block size is added to the running total in p_iCalculatedSize. Returns true only
        /// when every declared entry resolved. For example, a count of 3 with one unknown id adds
        /// two nodes and returns false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrIndexNodes, ref int p_arrQty, ref uint p_uiDataSize, ref int p_iCalculatedSize)
        {
            bool bResult = false;
            int iOriginalArrIndexNodesCount = 0;
            MemoryStream oMemoryStream = null;
            BinaryReader oBinaryReader = null;

            // A null or short buffer, or a null list, returns false and leaves p_arrQty and
            // p_uiDataSize unchanged.
            if (p_byteArrBuffer != null && p_byteArrBuffer.Length >= 8 && null != p_arrIndexNodes)
            {

                // The list may already hold nodes from earlier X blocks, so success is checked
                // against growth from this count rather than against the total.
                iOriginalArrIndexNodesCount = p_arrIndexNodes.Count;

                long nPosition = 0;
                int iIndexNodesCounter = 0;
                p_arrQty = 0;
                int iSignature = 0;


                oMemoryStream = new MemoryStream(p_byteArrBuffer);
                oBinaryReader = new BinaryReader(oMemoryStream);

                iSignature = oBinaryReader.ReadInt16() & 0xffff;
                p_arrQty = oBinaryReader.ReadInt16() & 0xffff;
                p_uiDataSize = oBinaryReader.ReadUInt32();

                BTreeIndexLeafNodeBase cNewItem = null;

                for (iIndexNodesCounter = 0; iIndexNodesCounter < p_arrQty; iIndexNodesCounter++)
                {
                    // A truncated buffer ends the loop early, and the count check below then
                    // reports failure.
                    if ((oMemoryStream.Position + 4) > oMemoryStream.Length) break;

                    nPosition = 0;
                    cNewItem = new BTreeIndexLeafNode();

                    nPosition = oBinaryReader.ReadInt32();
                    // Clears the lowest bit of the id before looking it up, so ids 0x41 and 0x40
                    // resolve to the same block.
                    nPosition = (nPosition & 0x7ffffffffffffffe);
                    //Check For paritally recovered data  in cases for Restricted recovery
                    if (m_iScanType == 1) SearchRecord((long)(nPosition), m_BrefBlockBTreeRootNode);
                    // An unresolved id is skipped, not fatal, so later ids are still collected.
                    if (nPosition > 0 && TryGetValue(nPosition, out cNewItem))
                    {
                        BTreeIndexLeafNode cNewItem1 = new BTreeIndexLeafNode(cNewItem, nPosition);
                        p_iCalculatedSize += cNewItem.Size;
                        p_arrIndexNodes.Add(cNewItem1);
                    }
                }



                if (null != oBinaryReader)
                {
                    oBinaryReader.Close();
                    oBinaryReader = null;
                }

                if (null != oMemoryStream)
                {
                    oMemoryStream.Close();
                    oMemoryStream = null;
                }

                if ((iOriginalArrIndexNodesCount + p_arrQty) != p_arrIndexNodes.Count)
                    bResult = false;
                else
                    bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Parses an XX block buffer, whose header is laid out like an X block's, into a fresh list
        /// of X block nodes. p_uiDataSize receives the total data size. Unlike
        /// readXBlockFromBuffer, the loop stops at the first id that does not resolve. The result
        /// is true only when all declared ids resolved, so a count of 2 with only the first found
        /// returns false with one node in the list.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readXXBlockFromBuffer(byte[] p_byteArrBuffer, ref ArrayList p_arrXBlockNodes, ref uint p_uiDataSize)
        {
            bool bResult = false;
            MemoryStream oMemoryStream = null;
            BinaryReader oBinaryReader = null;

            // A null buffer or one shorter than 8 bytes returns false and leaves p_arrXBlockNodes
            // as passed.
            if (p_byteArrBuffer != null && p_byteArrBuffer.Length >= 8)
            {

                long nPosition = 0;
                int iIndexNodesCounter = 0;
                int iSignature = 0;
                int iQty = 0;

                oMemoryStream = new MemoryStream(p_byteArrBuffer);
                oBinaryReader = new BinaryReader(oMemoryStream);
                iSignature = oBinaryReader.ReadInt16() & 0xffff;
                iQty = oBinaryReader.ReadInt16() & 0xffff;
                p_uiDataSize = oBinaryReader.ReadUInt32();

                // The list is replaced, not appended to, even when the parse later fails.
                p_arrXBlockNodes = new ArrayList();
                BTreeIndexLeafNodeBase cNewItem = null;

                for (iIndexNodesCounter = 0; iIndexNodesCounter < iQty; iIndexNodesCounter++)
                {

                    if ((oMemoryStream.Position + 4) > oMemoryStream.Length) break;  //break when Position exceeds stream Length of memory stream

                    nPosition = 0;
                    cNewItem = new BTreeIndexLeafNode();

                    nPosition = oBinaryReader.ReadInt32();
                    // The lowest bit of the id is cleared before lookup, as in
                    // readXBlockFromBuffer.
                    nPosition = (nPosition & 0x7ffffffffffffffe);
                    //Check For paritally recovered data  in cases for Restricted recovery
                    if (m_iScanType == 1) SearchRecord((long)(nPosition), m_BrefBlockBTreeRootNode);
                    if (nPosition > 0 && TryGetValue(nPosition, out cNewItem))
                    {
                        BTreeIndexLeafNode cNewItem1 = new BTreeIndexLeafNode(cNewItem, nPosition);
                        p_arrXBlockNodes.Add(cNewItem1);
                    }
                    else
                    {
                        break;
                    }
                }

                if ((p_arrXBlockNodes != null) && (p_arrXBlockNodes.Count != iQty))
                    bResult = false;
                else
                    bResult = true;

                if (null != oBinaryReader)
                {
                    oBinaryReader.Close();
                    oBinaryReader = null;
                }

                if (null != oMemoryStream)
                {
                    oMemoryStream.Close();
                    oMemoryStream = null;
                }


            }

            return bResult;
        }

        
        /// <summary>
        /// Reads the data of a direct-data sub-node into one byte array stored as RawData under
        /// childNode.Id in ListDNodesItemsData. The flag from getEncryptionType_Buffer picks the
        /// path. An XX block is expanded to X blocks, X blocks to data blocks, and a plain leaf
        /// block is used as is. The data blocks are then decrypted and concatenated in order.
        /// Exceptions are logged and swallowed, and the return value tells whether a buffer was
        /// stored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readLTPDirectData(ref MessageItem p_contTblObj, SubnodeLeafEntry childNode)
        {
            bool bResult               = false;
            BTreeIndexLeafNodeBase _f = new BTreeIndexLeafNode();
            ArrayList _IndexNodes = null;
            ArrayList _XBlockNodes = null;
            int iQty = 0;
            int iIndiceQty = 0;
            uint uiDataSize = 0;
            uint uiSubNodeDataSize = 0;

            int iEncryptionFlag                = 0;
            int iOriginalDataBlockBufferSize          = 0;

            byte[] _Data = null;

            try
            {
            
            try
            {
                //Check for restricted recovery

                if (m_iScanType == 1)
                FindRecord(childNode.DescID, childNode.ListID);
                if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out _f))
                {
                        try
                        {
                            

                            getBuffer(_f.Offset, _f.Size, out  _Data);

                            BTreeIndexLeafNode _DescID = new BTreeIndexLeafNode(_f, childNode.DescID);
                            //Get Encryption type
                            if (!getEncryptionType_Buffer(ref _Data, ref iEncryptionFlag, ref _DescID)) bResult = false; //skip this data block
                            else
                            {
                                if (iEncryptionFlag == 0x04)  //XXblock
                                {
               
                                    // On success the item's Size is taken from the XX header.
                                    // After a parse with a long enough header, _XBlockNodes is
                                    // non-null even when the parse failed, so the X block step
                                    // still runs on the nodes that were found.
                                    if (!readXXBlockFromBuffer(_Data, ref _XBlockNodes, ref uiDataSize)) bResult = false;
                                    else 
                                        p_contTblObj.Size = (int)uiDataSize;
                                    _Data = null;
                                }

                                 // With a plain X block, the descriptor's own block is the only X
                                 // block to expand.
                                 if (iEncryptionFlag == 0x03 || _XBlockNodes != null)  //Xblock
                                {
                                    if(_XBlockNodes == null)
                                    {
                                        _XBlockNodes = new ArrayList();
                                        _XBlockNodes.Add(_f);

                                    }
                                    //read index nodes id from the index
                                    _IndexNodes = new ArrayList();
                    
                                    iIndiceQty         = 0;
                                    uiSubNodeDataSize  = 0;

                                    foreach (BTreeIndexLeafNodeBase _XBlock in _XBlockNodes)
                                    {
                                        getBuffer(_XBlock.Offset, _XBlock.Size, out  _Data);
                                        // iOriginalDataBlockBufferSize collects the sizes of all
                                        // resolved data blocks and later sizes the output buffer.
                                        // For data blocks of 8176 and 1200 bytes it ends at 9376.
                                        if (readXBlockFromBuffer(_Data, ref _IndexNodes,ref iQty, ref uiDataSize, ref  iOriginalDataBlockBufferSize))
                                        {
                                            iIndiceQty += iQty;
                                            uiSubNodeDataSize += uiDataSize;

                                        }
                                        else
                                        {
                                            // The first X block that is not fully resolved stops
                                            // the expansion. The data blocks gathered so far are
                                            // still used below.
                                            break;
                                        }
                                        _Data =null;
                                    }

                                    if (_IndexNodes != null && _IndexNodes.Count != iIndiceQty) bResult    = false;//Skip this data block

                                    
                                }

                                if ((iEncryptionFlag == 0x07 || _IndexNodes != null))  //Leaf Data Block
                                {
                                    // Data blocks are decrypted with the item's encryption type
                                    // when it is 0, 1, 2, 8, 9 or 10, and with type 1 otherwise.
                                    if (p_contTblObj.EnryptionType != 0x00 && p_contTblObj.EnryptionType != 0x01 && p_contTblObj.EnryptionType !=0x02 && p_contTblObj.EnryptionType != 0x08 && p_contTblObj.EnryptionType != 0x09 && p_contTblObj.EnryptionType != 10) iEncryptionFlag = 0x01;
                                    else iEncryptionFlag = p_contTblObj.EnryptionType;

                                    // No index nodes means the descriptor's block is itself the
                                    // only data block.
                                    if (_IndexNodes == null)
                                    {
                                        _IndexNodes = new ArrayList();
                                        BTreeIndexLeafNode _IndexNode = new BTreeIndexLeafNode(_f, childNode.DescID);
                                        _IndexNodes.Add(_IndexNode);
                                    }


                                    // In the single-block case no sizes were collected, so the
                                    // buffer takes the descriptor block's size.
                                    if (iOriginalDataBlockBufferSize == 0 || iEncryptionFlag == 0x07) iOriginalDataBlockBufferSize = _f.Size;

                        int iStartPos = 0;
                    byte[] _DataObjectBuffer = null;
                    _DataObjectBuffer = new byte[iOriginalDataBlockBufferSize];
                    byte[] _BlockData = new byte[0];

                                    //read data block from each index nodes
                                    foreach (BTreeIndexLeafNode _IndexNode in _IndexNodes)
                    {

                        // Each block is decrypted into a buffer of its own recorded size.
                        _BlockData = new byte[_IndexNode.Size]; //decrypt buffer size

                        if (!decryptNodePageSimple(iEncryptionFlag, _IndexNode, ref _BlockData))
                        {
                            break;
                        }

                        // A block that would run past the end of the output buffer stops the copy
                        // rather than overflowing it. Bytes that were not copied stay zero.
                        if (_BlockData == null || _BlockData.Length > _DataObjectBuffer.Length - iStartPos)
                        {
                            break;
                        }

                                        // In the 8176 and 1200 example, the first block lands at
                                        // offset 0 and the second at offset 8176.
                                        System.Array.Copy(_BlockData, 0, _DataObjectBuffer,iStartPos , _BlockData.Length);
                                        iStartPos += _BlockData.Length;
                                        _BlockData = null;

                    }

                    MessageItem.ListDNodeItem ListItem = new MessageItem.ListDNodeItem();
                                    ListItem.RawData = _DataObjectBuffer;
                                        // The buffer is stored even when the copy stopped early. A
                                        // duplicate childNode.Id makes Add throw into the catch
                                        // below, and nothing is stored.
                                        p_contTblObj.ListDNodesItemsData.Add(childNode.Id, ListItem);
                                        bResult = true;
                                        _DataObjectBuffer = null;
                               }

                            }


                        }
                        catch (Exception ex)
                        {
                            // The node counts are logged to show how far the X and XX expansion
                            // got before the failure.
                            if (_IndexNodes != null)
                                PSTReaderManager.m_objLogFile.Fatal("Index Nodes Count =  " + _IndexNodes.Count);

                            if (_XBlockNodes != null)
                                PSTReaderManager.m_objLogFile.Fatal("XBlock Nodes Count = " + _XBlockNodes.Count);

                            PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                            PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);

                            //message calling function should skip the current process
                        }
                        

                    }
                }
                catch (Exception ex)
                {
                    PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                    PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);

                    //message calling function should skip the current process
                }
        }
        finally
        {
            // The lists are cleared and dropped on every exit path, including after an exception.
            _Data = null;

            _f = null;
            if (null != _IndexNodes)
            {
                _IndexNodes.Clear();
                _IndexNodes = null;
            }

            if (null != _XBlockNodes)
            {
                _XBlockNodes.Clear();
                _XBlockNodes = null;
            }
        }
            return bResult;
        }

        
        /// <summary>
        /// Loads one folder table node into p_dataTable. The node's descriptor block is read first,
        /// which sets iEncryption. Its list block is then read with that encryption, its rows are
        /// parsed with read7CRows, and they are appended through Read7CRowsFromMessageItem. Returns
        /// false when any of these steps fails or throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readFolderTableContext(BTreeDescLeafNode p_TableNodeObj, ref DataTable p_dataTable)
        {
            BTreeIndexLeafNodeBase _DescID = new BTreeIndexLeafNode();
            BTreeIndexLeafNodeBase _ListID = new BTreeIndexLeafNode();
            int iEncryption                         = 0;
            int iIterationCounter                   = 0;
            long lDescID                            = 0;
            long lListID                            = 0;
            string lSubject                         = string.Empty;

            // The table is created before the try, so the caller gets a non-null table even when
            // this method returns false.
            if (p_dataTable == null) p_dataTable = new DataTable();

            MessageItem _messageObj;

            try
            {
                iIterationCounter = 0;
                lDescID = p_TableNodeObj.DescID;
                lListID = p_TableNodeObj.ListID;

                _messageObj = new MessageItem();

                //Check for restricted recovery

                if (1 == m_iScanType) FindRecord(lDescID, lListID);
                // A descriptor that is missing, or whose block would extend past fileSize, is
                // skipped without failing. The message is then parsed from whatever the list block
                // supplies.
                if (lDescID > 0 && TryGetValue(lDescID, out _DescID) && (_DescID.Offset + _DescID.Size) <= fileSize)
                {
                    BTreeIndexLeafNode _DescTmpObj = new BTreeIndexLeafNode(_DescID, lDescID);
                    if (!readDescBlock(ref iIterationCounter, ref iEncryption, ref _DescTmpObj, ref _messageObj)) return false;
                }

                // The list block gets the same end-of-file check.
                if (lListID > 0 && TryGetValue(lListID, out _ListID) && (_ListID.Offset + _ListID.Size) <= fileSize)
                {
                    BTreeIndexLeafNode _ListTmpObj = new BTreeIndexLeafNode(_ListID, lListID);
                    _messageObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    if (!readListBlock(ref iEncryption, ref _ListTmpObj, ref _messageObj)) return false;
                }
                
                if (!read7CRows(ref _messageObj)) return false;

                Read7CRowsFromMessageItem(ref _messageObj, ref p_dataTable);
                
                
                // The page buffers are released once the rows have been copied into p_dataTable.
                _messageObj.ByteArrPages = null;

                return true;
            }
            catch (Exception ex)
            {
                PSTReaderManager.m_objLogFile.Fatal("readFolderTableContext Exception : " + ex.Message);
                return false;
            }

        }

        #endregion
    }

}
