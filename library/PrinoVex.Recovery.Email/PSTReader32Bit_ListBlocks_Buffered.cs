/*
 * Parses a list block for a message and then builds its attachment data. The block bytes are
 * validated, and if they fail, each child node is tried in turn until one validates. Two 16-bit
 * header values choose between the intermediate and the leaf subnode parser. The resulting SLNodes
 * are sorted by the low five bits of each id into attachment and recipient tables, embedded
 * message ids, attachment objects and direct data. Finally one row of attachmentObjectTable is
 * built from each list entry whose key ends in 0x05 or 0x09.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readListBlock_Buffered(ref int p_iEncryption, ref BTreeIndexLeafNode p_LIDNode, ref MessageItem p_contTblObj)
        {
            byte[] byteArrTempBlock = null;
            MemoryStream myMemFile = null;
            BinaryReader tempFileToRead = null;
            try
            {
                int ptypBBT, cLevel, iParentCounter;
                BTreeIndexLeafNode tempLeafNode;

                getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out byteArrTempBlock);
                myMemFile = new MemoryStream(byteArrTempBlock);
                tempFileToRead = new BinaryReader(myMemFile);

                // Reset here, so every entry read in the final loop comes from parsing done during
                // this call.
                p_contTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();

                // When the block fails validation and has children, each child block is loaded in
                // order and the first valid one is kept. If none validates, the last child's data
                // stays loaded and parsing goes on with it. If there are no children, the original
                // block is parsed as it is.
                if (false == ValidateListBlock(ref tempFileToRead, ref myMemFile, ref p_LIDNode))
                {
                    if (p_LIDNode.ChildNodes != null && p_LIDNode.ChildNodes.Count > 0)
                    {
                        for (iParentCounter = 0; iParentCounter < p_LIDNode.ChildNodes.Count; iParentCounter++)
                        {
                            // The previous reader and stream are closed before the next child's
                            // buffer replaces them, so only one pair is open at a time.
                            if (null != tempFileToRead)
                            {
                                tempFileToRead.Close();
                                tempFileToRead = null;
                            }
                            if (null != myMemFile)
                            {
                                myMemFile.Close();
                                myMemFile = null;
                            }
                            // The child is wrapped with the parent list node's id as its second
                            // argument.
                            tempLeafNode = new BTreeIndexLeafNode((BTreeIndexLeafNodeBase)p_LIDNode.ChildNodes[iParentCounter], p_LIDNode.Id);
                            getBuffer(tempLeafNode.Offset, tempLeafNode.Size, out byteArrTempBlock);
                            myMemFile = new MemoryStream(byteArrTempBlock);
                            tempFileToRead = new BinaryReader(myMemFile);

                            if(ValidateListBlock(ref tempFileToRead, ref myMemFile, ref tempLeafNode))
                            {
                                break;
                            }
                        }
                    }
                }

                // Both header values are read from wherever ValidateListBlock left the reader's
                // position.
                ptypBBT = ((tempFileToRead.ReadUInt16()) & 0xFFFF);
                cLevel = ((tempFileToRead.ReadUInt16()) & 0xFFFF);

                // 0x102 with a level from 1 to 0x3FD goes to the intermediate parser, and 0x2 with
                // a level from 1 to 0x2A8 goes to the leaf parser. Any other pair skips both and
                // leaves SLNodes as they were. Both parsers receive the whole block array, not the
                // stream.
                if (0x102 == ptypBBT)
                {
                    if ((cLevel > 0) && (cLevel < 0x3FE))
                    {
                        readSubnodeIntermediateBlock_buffer(ref byteArrTempBlock, ref p_LIDNode, ref p_contTblObj);
                    }
                }

                if (0x2 == ptypBBT)
                {
                    if ((cLevel > 0) && (cLevel < 0x2A9))
                        readSubnodeLeafBlock_buffer(ref byteArrTempBlock, ref p_contTblObj);
                }

                int iAssoc = 0;

                if (null != p_contTblObj.SLNodes)
                {
                    foreach (SubnodeLeafEntry localSL in p_contTblObj.SLNodes)
                    {
                        iAssoc = 0;
                        // Only the low five bits of the id decide the kind. Example: id 0x671
                        // masks to 0x11 and, if no attachment table exists yet, is read as the
                        // attachment table.
                        iAssoc = ((int)localSL.Id & 0x1F);

                        // Because of the null checks, only the first 0x11 and the first 0x12
                        // subnode are read; later ones match no branch below and are skipped.
                        if (iAssoc == 0x011 && p_contTblObj.attachmentTable == null)
                        {
                            readTableContext(p_iEncryption, localSL, out p_contTblObj.attachmentTable);
                        }
                        else if (iAssoc == 0x012 && p_contTblObj.recipientTable == null)
                        {
                            readTableContext(p_iEncryption, localSL, out p_contTblObj.recipientTable);
                        }
                        else if (iAssoc == 0x04)
                        {
                            // 0x04 subnodes are not parsed here; only their ids are recorded,
                            // keyed by id, so a repeated id is stored once.
                            BTreeDescLeafNode tempDNode = new BTreeDescLeafNode();
                            tempDNode.Id = localSL.Id;
                            tempDNode.DescID = localSL.DescID;
                            tempDNode.ListID = localSL.ListID;

                            if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();
                            // The dictionary is keyed by the subnode id, so every 0x04 subnode of
                            // the message is kept.
                            if (false == p_contTblObj.m_dictEmbeddedMessagesNodes.ContainsKey(tempDNode.Id))
                                p_contTblObj.m_dictEmbeddedMessagesNodes.Add(tempDNode.Id, tempDNode);
                        }
                        else if (iAssoc == 0x05 || iAssoc == 0x04)
                        {
                            // The parent's encryption code is passed on when it is 0, 1, 2, 8, 9
                            // or 10; codes 3, 4 or any other fall back to 1.
                            int iTempEncryption = 1;

                            if (p_contTblObj.EnryptionType == 0 || p_contTblObj.EnryptionType == 1 || p_contTblObj.EnryptionType == 2 || p_contTblObj.EnryptionType == 8 || p_contTblObj.EnryptionType == 9 || p_contTblObj.EnryptionType == 10)
                                iTempEncryption = p_contTblObj.EnryptionType;

                            MessageItem tempMessageItem = null;
                            tempMessageItem = new MessageItem();
                            tempMessageItem.AttachmentFilter = p_contTblObj.AttachmentFilter;
                            // Each 0x05 subnode is read into a new MessageItem that shares the
                            // parent's AttachmentFilter.
                            readAttachmentObject(iTempEncryption, ref p_contTblObj, localSL, ref tempMessageItem);

                            if (null != tempMessageItem)
                            {
                                if (null != tempMessageItem.m_dictEmbeddedMessagesNodes && tempMessageItem.m_dictEmbeddedMessagesNodes.Count > 0)
                                {
                                    if (null == p_contTblObj.m_dictEmbeddedMessagesNodes)
                                        p_contTblObj.m_dictEmbeddedMessagesNodes = new Dictionary<long, BTreeDescLeafNode>();

                                    // Embedded message ids found inside the attachment are merged
                                    // into the parent's dictionary; an id already present keeps
                                    // its existing entry.
                                    foreach (KeyValuePair<long, BTreeDescLeafNode> localEmbed in tempMessageItem.m_dictEmbeddedMessagesNodes)
                                    {
                                        BTreeDescLeafNode tempDNode = null;
                                        if (false == p_contTblObj.m_dictEmbeddedMessagesNodes.TryGetValue(localEmbed.Key, out tempDNode))
                                            p_contTblObj.m_dictEmbeddedMessagesNodes.Add(localEmbed.Key, localEmbed.Value);
                                    }
                                }
                            }
                        }
                        else if (iAssoc == 0x1F || iAssoc == 0x09)
                        {
                            readLTPDirectData(ref p_contTblObj, localSL);
                        }
                        else
                        {
                        }
                    }
                }

                // Created even when no row is added, so callers always find a table after a
                // successful return.
                if (p_contTblObj.attachmentObjectTable == null)
                    p_contTblObj.attachmentObjectTable = new DataTable();

                if (null != p_contTblObj.ListDNodesItemsData)
                {
                    foreach (KeyValuePair<long, MessageItem.ListDNodeItem> localEntry in p_contTblObj.ListDNodesItemsData)
                    {
                        MessageItem.ListDNodeItem tempItem = localEntry.Value;
                        // Only entries that have a ContDNode and a key ending in 0x05 or 0x09
                        // become rows.
                        if (null != tempItem.ContDNode && ((localEntry.Key & 0x1F) == 0x05 || (localEntry.Key & 0x1F) == 0x09))
                        {
                            MessageItem tempMessage = tempItem.ContDNode;
                            string actualItemValue = string.Empty;
                            string strTempValue = string.Empty;
                            object tempValue = new object();

                            DataRow newRow = p_contTblObj.attachmentObjectTable.NewRow();
                            DataColumn localCol = new DataColumn();

                            MessageItem.listdata localMessageItem = new MessageItem.listdata();
                            localCol = new DataColumn();
                            newRow = p_contTblObj.attachmentObjectTable.NewRow();
                            string itemHex = string.Empty;

                            if (null != tempMessage.DataItems)
                            {
                                foreach (object localDataItem in tempMessage.DataItems)
                                {
                                    // A failing property is skipped silently so the rest of the
                                    // row is still filled.
                                    try
                                    {
                                        actualItemValue = string.Empty;
                                        strTempValue = string.Empty;
                                        localMessageItem = (MessageItem.listdata)localDataItem;
                                        
                                        // Column names pair the item type and value type as four
                                        // hex digits each. Example: item type 0x3701 with type 258
                                        // gives "3701,0102".
                                        itemHex = localMessageItem.ItemType.ToString("x4") + "," + localMessageItem.RefType.ToString("x4");
                                        
                                        // A missing column is typed byte[] for types 13 and 258
                                        // and string otherwise; an existing column keeps its type,
                                        // so the first property seen with a given name fixes it.
                                        if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(itemHex) == -1 && localMessageItem.RefType == 13)
                                            p_contTblObj.attachmentObjectTable.Columns.Add(itemHex, typeof(byte[]));
                                        else if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(itemHex) == -1 && localMessageItem.RefType != 258)
                                            p_contTblObj.attachmentObjectTable.Columns.Add(itemHex, typeof(string));
                                        else if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(itemHex) == -1 && localMessageItem.RefType == 258)
                                            p_contTblObj.attachmentObjectTable.Columns.Add(itemHex, typeof(byte[]));

                                        if (p_contTblObj.attachmentObjectTable.Columns.IndexOf(itemHex) != -1)
                                        {
                                            if (localMessageItem.RefType == 258)
                                            {
                                                // For type 258 RefValue holds a small id that refers
                                                // to the data rather than the data itself; with scan
                                                // type 1 SearchRecord is called for it from the
                                                // block tree root first.
                                                int iSmallID;
                                                iSmallID = localMessageItem.RefValue;
                                                if (1 == m_iScanType)
                                                    SearchRecord(iSmallID, m_BrefBlockBTreeRootNode);
                                                MessageItem.ListDNodeItem tempNodeItem;
                                                // If the small id is in the attachment's list data,
                                                // its RawData is stored when present, and the cell
                                                // stays empty otherwise. If the id is not found,
                                                // getItemValue supplies the bytes instead.
                                                if (null != tempMessage.ListDNodesItemsData && tempMessage.ListDNodesItemsData.TryGetValue(iSmallID, out tempNodeItem))
                                                {
                                                    if (null != tempNodeItem.RawData)
                                                        newRow[itemHex] = tempNodeItem.RawData;
                                                }
                                                else
                                                {
                                                    getItemValue(ref tempMessage, ref localMessageItem, ref tempValue);
                                                    byte[] bytearr = (byte[])tempValue;
                                                    newRow[itemHex] = bytearr;
                                                }
                                            }
                                            else
                                            {
                                                getItemValue(ref tempMessage, ref localMessageItem, ref tempValue);
                                                // A type-13 value is stored as-is only when
                                                // getItemValue returns a byte array; every other
                                                // result is cast to string, and a value of another
                                                // type throws and is skipped by the catch.
                                                if (localMessageItem.RefType == 13 && tempValue is byte[])
                                                {
                                                    newRow[itemHex] = tempValue;
                                                }
                                                else
                                                {
                                                    strTempValue = (string)tempValue;
                                                    
                                                    newRow[itemHex] = strTempValue;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                            // The ID column is added on first use and holds the list entry key,
                            // linking each row to its subnode.
                            string strId = "ID";
                            if (false == p_contTblObj.attachmentObjectTable.Columns.Contains(strId))
                                p_contTblObj.attachmentObjectTable.Columns.Add(strId, typeof(long));
                            newRow[strId] = localEntry.Key;

                            p_contTblObj.attachmentObjectTable.Rows.Add(newRow);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            finally
            {
                // Runs on success and failure, closing whichever reader and stream are open,
                // including ones left by the child loop.
                if (null != tempFileToRead)
                {
                    tempFileToRead.Close();
                    tempFileToRead = null;
                }
                if (null != myMemFile)
                {
                    myMemFile.Close();
                    myMemFile = null;
                }
                byteArrTempBlock = null;
            }
        }
    }
}
