/*
 * Reads one attachment of a message from the recovered store and turns it into an Attachment
 * object. GetAttachment masks the message's list id, looks that block up in the index and reads
 * its bytes. If the block does not validate, it tries child blocks, and then deflate
 * decompression. It parses the result as a subnode intermediate or leaf block into a scratch
 * MessageItem. It then handles the subnode whose id equals the requested index, builds a DataTable
 * with one row per matching list entry, and maps the last row into the result. The method relies
 * on the instance state m_iScanType, m_BrefBlockBTreeRootNode, fileSize and m_objLogFile.
 */
using System;
using System.Collections.Generic;
using TORTEZA.SysMessagingItems;
using System.IO;
using System.Data;
using System.Data.OleDb;
using log4net;
using log4net.Config;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public partial class PSTReader2013 : PSTReaderManager
    {
        #region Get Attachment ( file and all)
        /// <summary>
        /// Returns true only when at least one attachment row was built and mapped into
        /// p_objAttach. Any exception is logged and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool GetAttachment(int p_iAttachmentIndex, BTreeDescLeafNode p_DescLeafNode, out Attachment p_objAttach)
        {
            // An out parameter must be assigned on every path. It stays null whenever no row is
            // built, so callers should check the return value before using it.
            p_objAttach = null;
            byte[] recoveredListBytes = null;
            MessageItem objListMsg = new MessageItem();
            MemoryStream ms = null;
            BinaryReader msReader = null;
            bool blnAttachmentFind = false;

            BTreeIndexLeafNodeBase recoveredListLeafBase = null;
            BTreeIndexLeafNode recoveredListLeafNode = null;
            long lngSearchListID = 0;

            try
            {
                // The mask clears the top bit and the lowest bit of the list id. For example, 0x25
                // becomes 0x24. Only the masked value is used for the lookup below.
                lngSearchListID = p_DescLeafNode.ListID & 0x7FFFFFFFFFFFFFFE;

                // In scan type 1 the search is called with the unmasked ListID before the masked
                // lookup runs.
                if (1 == m_iScanType)
                    SearchRecord(p_DescLeafNode.ListID, m_BrefBlockBTreeRootNode);
                // All three checks must pass or the whole body is skipped and the method returns
                // false. For example, Offset 1000 with Size 200 against a fileSize of 1100 ends at
                // 1200 and is rejected.
                if (lngSearchListID > 0 && TryGetValue(lngSearchListID, out recoveredListLeafBase) && recoveredListLeafBase.Offset + recoveredListLeafBase.Size <= fileSize)
                {
                    recoveredListLeafNode = new BTreeIndexLeafNode(recoveredListLeafBase, lngSearchListID);
                    getBuffer(recoveredListLeafNode.Offset, recoveredListLeafNode.Size, out recoveredListBytes);
                    ms = new MemoryStream(recoveredListBytes);
                    msReader = new BinaryReader(ms);

                    objListMsg.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                    // The reader, stream and node are passed by reference, so the reader used for
                    // the header below is whatever this call leaves in place. If it fails, each
                    // child block is tried in order, and the loop stops at the first one that
                    // validates. If none validates, the last child's buffer is left loaded.
                    if (!ValidateListBlock(ref msReader, ref ms, ref recoveredListLeafNode))
                    {
                        if (null != recoveredListLeafNode.ChildNodes && recoveredListLeafNode.ChildNodes.Count > 0)
                        {
                            for (int i = 0; i < recoveredListLeafNode.ChildNodes.Count; i++)
                            {
                                // The previous reader and stream are closed before each child
                                // buffer replaces them. Without this, every failed child would
                                // leave an open stream behind.
                                if (!(null == msReader)) { msReader.Close(); msReader = null; }
                                if (!(null == ms)) { ms.Close(); ms = null; }
                                BTreeIndexLeafNode childnode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)recoveredListLeafNode.ChildNodes[i], lngSearchListID);
                                getBuffer(childnode.Offset, childnode.Size, out recoveredListBytes);
                                ms = new MemoryStream(recoveredListBytes);
                                msReader = new BinaryReader(ms);
                                if (ValidateListBlock(ref msReader, ref ms, ref childnode))
                                    break;
                            }
                        }
                    }


                    bool bIsReadingSubNodeLeafBlock = false;
                    byte[] recoveredListbyte = null;

                    //First two bytes indicate the Internal Block Signature
                    int iSubNodeInternalBlockType = msReader.ReadUInt16();
                    // The header is eight bytes: a 16-bit type, a 16-bit parameter, and a 32-bit
                    // reserved field that must be zero.
                    int iSubnodeInternalBlockParamater = msReader.ReadUInt16();
                    int iSubNodeInternalBlockReserved = msReader.ReadInt32();
                    // Type 0x0102 with a parameter from 1 to 510 is parsed as an intermediate
                    // block. Both parsers receive the whole buffer from its start, not the
                    // reader's current position.
                    if (0x0102 == iSubNodeInternalBlockType && 0 == iSubNodeInternalBlockReserved && (iSubnodeInternalBlockParamater > 0 && iSubnodeInternalBlockParamater < 511))
                    {
                        readSubnodeIntermediateBlock_Buffer(ref recoveredListBytes, ref objListMsg);
                    }
                    else if (0x0002 == iSubNodeInternalBlockType && 0 == iSubNodeInternalBlockReserved && (iSubnodeInternalBlockParamater > 0 && iSubnodeInternalBlockParamater < 340))
                    {
                        readSubnodeLeafBlock_Buffer(ref recoveredListBytes, ref objListMsg);
                    }
                    else
                    {
                        // Decompression is attempted on the block found by the lookup, not on a
                        // child that was tried. The same header tests are then applied to the
                        // decompressed bytes. If they still fail, objListMsg gets no subnode data
                        // here and the loops below have nothing from this block.
                        if (TryDecompressDeflate(recoveredListLeafNode, out recoveredListbyte))
                        {
                            ms = new MemoryStream(recoveredListbyte);
                            msReader = new BinaryReader(ms);
                            iSubNodeInternalBlockType = msReader.ReadUInt16();
                            iSubnodeInternalBlockParamater = msReader.ReadUInt16();
                            iSubNodeInternalBlockReserved = msReader.ReadInt32();
                            if (0x0102 == iSubNodeInternalBlockType && 0 == iSubNodeInternalBlockReserved && (iSubnodeInternalBlockParamater > 0 && iSubnodeInternalBlockParamater < 511))
                            {
                                readSubnodeIntermediateBlock_Buffer(ref recoveredListbyte, ref objListMsg);
                            }
                            else if (0x0002 == iSubNodeInternalBlockType && 0 == iSubNodeInternalBlockReserved && (iSubnodeInternalBlockParamater > 0 && iSubnodeInternalBlockParamater < 340))
                            {
                                readSubnodeLeafBlock_Buffer(ref recoveredListbyte, ref objListMsg);
                            }
                        }
                        else
                            bIsReadingSubNodeLeafBlock = false;
                    }

                    int iIdLocation = 0;
                    MessageItem objAttachmentData = null;
                    if (null != objListMsg.SLNodes)
                    {
                        foreach (SubnodeLeafEntry objSLNode in objListMsg.SLNodes)
                        {
                            iIdLocation = 0;
                            // The low five bits of the id select the handling. For example, 0x8025
                            // & 0x1F gives 5, which takes the attachment-object branch.
                            iIdLocation = (int)objSLNode.Id & 0x1F;
                            if (4 == iIdLocation)
                            {
                                // Only the subnode whose full id equals the requested index is
                                // used, and the loop stops at the first match.
                                if (p_iAttachmentIndex == objSLNode.Id)
                                {
                                    BTreeDescLeafNode objEmbeddedMsg = new BTreeDescLeafNode();
                                    objEmbeddedMsg.Id = objSLNode.Id;
                                    objEmbeddedMsg.DescID = objSLNode.DescID;
                                    objEmbeddedMsg.ListID = objSLNode.ListID;
                                    if (null == objListMsg.m_dictEmbeddedMessagesNodes)
                                        objListMsg.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                    // The node is stored under its id so that
                                    // recoverEmbeddedAttachments below can pick it up.
                                    // Dictionary.Add throws on a key that is already present, and
                                    // the outer catch would then return false.
                                    objListMsg.m_dictEmbeddedMessagesNodes.Add(objEmbeddedMsg.Id, objEmbeddedMsg);
                                    break;
                                }
                            }
                            else if (5 == iIdLocation)
                            {
                                if (p_iAttachmentIndex == objSLNode.Id)
                                {
                                    // The encryption type defaults to 1 and is only taken from the
                                    // message when it is 0, 1, 2, 8, 9 or 10. For example, a value
                                    // of 3 is passed on as 1.
                                    int iEncType = 1;
                                    if (0 == objListMsg.EnryptionType || 1 == objListMsg.EnryptionType || 2 == objListMsg.EnryptionType || 8 == objListMsg.EnryptionType || 9 == objListMsg.EnryptionType || 10 == objListMsg.EnryptionType)
                                        iEncType = objListMsg.EnryptionType;
                                    objAttachmentData = new MessageItem();
                                    objAttachmentData.AttachmentFilter = objListMsg.AttachmentFilter;
                                    readAttachmentObject(iEncType, ref objListMsg, objSLNode, ref objAttachmentData);
                                    // Embedded-message nodes found while reading the attachment
                                    // are merged into the message's dictionary. Keys already
                                    // present are skipped, so a duplicate does not throw here.
                                    if (null != objAttachmentData && null != objAttachmentData.m_dictEmbeddedMessagesNodes && objAttachmentData.m_dictEmbeddedMessagesNodes.Count > 0)
                                    {
                                        if (null == objListMsg.m_dictEmbeddedMessagesNodes)
                                            objListMsg.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                                        foreach (var objEmbMessage in objAttachmentData.m_dictEmbeddedMessagesNodes)
                                        {
                                            BTreeDescLeafNode objMsgNode = null;
                                            if (!objListMsg.m_dictEmbeddedMessagesNodes.TryGetValue(objEmbMessage.Key, out objMsgNode))
                                                objListMsg.m_dictEmbeddedMessagesNodes.Add(objEmbMessage.Key, objEmbMessage.Value);
                                        }
                                    }
                                    break;
                                }
                            }
                            else { }
                        }
                    }
                    if (null == objListMsg.attachmentObjectTable)
                        objListMsg.attachmentObjectTable = new DataTable();
                    // Each list entry whose key has low five bits 5 or 9 becomes one row. For
                    // example, key 0x29 gives 0x09 and is kept, while 0x24 gives 0x04 and is
                    // ignored.
                    if (null != objListMsg.ListDNodesItemsData)
                    {
                        foreach (var objItem in objListMsg.ListDNodesItemsData)
                        {
                            MessageItem.ListDNodeItem objListDItem = objItem.Value;
                            if ((objItem.Key & 0x1F) == 0x05 || (objItem.Key & 0x1F) == 0x09)
                            {
                                MessageItem objData = objListDItem.ContDNode;
                                string strAttachmentKeyValue = string.Empty;
                                string strAttachmentValue = string.Empty;
                                object objbuffer = new object();
                                DataRow row = objListMsg.attachmentObjectTable.NewRow();
                                DataColumn dataColumn = new DataColumn();
                                MessageItem.listdata objlist = new MessageItem.listdata();
                                dataColumn = new DataColumn();
                                row = objListMsg.attachmentObjectTable.NewRow();
                                string Key = string.Empty;
                                // Each data item is one property, and its column is created on
                                // first sight. A failure on one item is caught per item, so that
                                // column stays empty in the row and the loop moves on.
                                foreach (object objdata in objData.DataItems)
                                {
                                    try
                                    {
                                        strAttachmentValue = string.Empty;
                                        strAttachmentKeyValue = string.Empty;
                                        objlist = (MessageItem.listdata)objdata;
                                        // The column name joins the item type and the reference
                                        // type as four hex digits each. For example, ItemType
                                        // 0x3701 with RefType 258 gives "3701,0102".
                                        Key = objlist.ItemType.ToString("x4") + "," + objlist.RefType.ToString("x4");
                                        // Type 13 and type 258 columns hold byte arrays, and every
                                        // other new column holds strings. The first branch is
                                        // checked first, so type 13 never reaches the string
                                        // branch.
                                        if (-1 == objListMsg.attachmentObjectTable.Columns.IndexOf(Key) && 13 == objlist.RefType)
                                        {
                                            objListMsg.attachmentObjectTable.Columns.Add(Key, typeof(System.Byte[]));
                                        }
                                        else if (-1 == objListMsg.attachmentObjectTable.Columns.IndexOf(Key) && 258 != objlist.RefType)
                                        {
                                            objListMsg.attachmentObjectTable.Columns.Add(Key, typeof(System.String));
                                        }
                                        else if (objListMsg.attachmentObjectTable.Columns.IndexOf(Key) == -1 && 258 == objlist.RefType)
                                        {
                                            objListMsg.attachmentObjectTable.Columns.Add(Key, typeof(System.Byte[]));
                                        }

                                        if (-1 == objListMsg.attachmentObjectTable.Columns.IndexOf(Key))
                                        { }
                                        else
                                        {
                                            // For type 258 the RefValue is first looked up among
                                            // the node's own list entries, and their raw data is
                                            // used directly. Only when it is not found there is
                                            // the value fetched through getItemValue and cast to
                                            // bytes.
                                            if (258 == objlist.RefType)
                                            {
                                                int iRefValue = objlist.RefValue;//For HNID -> 32 bit. NID->31bit
                                                // As for the list id above, scan type 1 searches for
                                                // the referenced value before it is read.
                                                if (1 == m_iScanType)
                                                    SearchRecord(iRefValue, m_BrefBlockBTreeRootNode);

                                                MessageItem.ListDNodeItem objListD;
                                                if (null != objData.ListDNodesItemsData && objData.ListDNodesItemsData.TryGetValue((long)iRefValue, out objListD))
                                                {
                                                    // A found entry with null RawData leaves the cell
                                                    // empty rather than falling back to getItemValue.
                                                    if (null != objListD.RawData)
                                                        row[Key] = objListD.RawData;
                                                }
                                                else
                                                {
                                                    getItemValue(ref objData, ref objlist, ref objbuffer);//if any HlId at store level get it.
                                                    byte[] k = (byte[])objbuffer;
                                                    row[Key] = k;
                                                }
                                                

                                            }
                                            else
                                            {
                                                getItemValue(ref objData, ref objlist, ref objbuffer);//get remaning values
                                                // Type 13 comes back as bytes. For the other types
                                                // this is the same cast risk as above: a value that
                                                // is not a string is dropped silently.
                                                if (13 == objlist.RefType)
                                                    row[Key] = (byte[])objbuffer;
                                                else
                                                {
                                                    strAttachmentValue = (string)objbuffer;
                                                    row[Key] = strAttachmentValue;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    { }
                                }
                                // The row is added even if every item in it failed, so an entry
                                // can give a row with empty cells.
                                objListMsg.attachmentObjectTable.Rows.Add(row);
                            }
                        }
                    }
                    
                    // The table is passed by reference, so recoverEmbeddedAttachments can extend
                    // or replace it before the row is chosen below.
                    if (null != objListMsg.m_dictEmbeddedMessagesNodes && objListMsg.m_dictEmbeddedMessagesNodes.Count > 0)
                    {

                        recoverEmbeddedAttachments(ref objListMsg.attachmentObjectTable, objListMsg);
                    }
                    
                    if (null != objListMsg.attachmentObjectTable && objListMsg.attachmentObjectTable.Rows.Count > 0)
                    {
                        // When several rows exist, only the last one is mapped. That includes any
                        // row added for embedded messages.
                        DataRow row = objListMsg.attachmentObjectTable.Rows[objListMsg.attachmentObjectTable.Rows.Count - 1];
                        // p_objAttach is passed by reference, so the mapper's constructor is where
                        // the out parameter gets its value.
                        SysMessagingAttachmentMapper objSysMsgAttachmentMpr = new SysMessagingAttachmentMapper(ref p_objAttach, row);
                        // The table is emptied and dropped once it is mapped, so no rows carry
                        // over beyond this call.
                        objListMsg.attachmentObjectTable.Rows.Clear();
                        objListMsg.attachmentObjectTable = null;
                        blnAttachmentFind = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message and stack trace are both logged at fatal level, and the method then
                // reports that nothing was found.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                blnAttachmentFind = false;
            }
            finally
            {
                // Whichever reader and stream are current at exit are closed here, on success and
                // on failure alike.
                if (!(null == msReader)) { msReader.Close(); msReader = null; }
                if (!(null == ms)) { ms.Close(); ms = null; }
                recoveredListBytes = null;
            }
            return blnAttachmentFind;
        }
        #endregion
    }
}
