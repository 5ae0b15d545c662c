/*
 * Loads the name-to-id mapping from one descriptor node and adds its entries to
 * m_IDToNameDictList. The descriptor block and, when present, the list block are read into a
 * MessageItem through readDescBlock_Buffered and readListBlock_Buffered. The property with item
 * type 3 supplies an array of 8-byte records, and the one with type 4 supplies entry data that
 * string names point into. Each record becomes a NameToIDEntry keyed by its map value plus 0x8000,
 * and the method returns true only after all records are parsed.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using System.Text;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNameToIDMapping(ref BTreeDescLeafNode p_contactObj)
        {
            MessageItem objcontItem;
            BTreeIndexLeafNode dNode;
            BTreeIndexLeafNode lNode;
            MessageItem.listdata localItem;
            byte[] idArray = null;
            byte[] entryData = null;
            Stream idStream = null;
            BinaryReader idReader = null;
            Stream docStream = null;
            BinaryReader docReader = null;
            int countPropId = 0, countPropDocs = 0, iMailItemType = 0, iEncryption = 0, entryCount = 0, iCounter = 0, i = 0;
            long lDNIdCh = 0, lLIDCh = 0;

            object tempValue = new object();

            lDNIdCh = p_contactObj.DescID;
            lLIDCh = p_contactObj.ListID;

            objcontItem = new MessageItem();
            idArray = new byte[0];
            entryData = new byte[0];

            // With scan type 1, FindRecord is called with both ids before any lookup below.
            try
            {
                //read DescBlock into Buffer
                if (m_iScanType == 1)
                    FindRecord(p_contactObj.DescID, p_contactObj.ListID);
                
                // The descriptor id must be positive, found by TryGetValue, and lie fully inside
                // the file, with offset plus size at most fileSize; otherwise the method returns
                // false without reading anything.
                if (lDNIdCh > 0)
                {
                    BTreeIndexLeafNodeBase tempLeafNode;
                    if (TryGetValue(lDNIdCh, out tempLeafNode))
                    {
                        if (tempLeafNode.Offset + tempLeafNode.Size <= fileSize)
                        {
                            dNode = new BTreeIndexLeafNode(tempLeafNode, lDNIdCh);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    if (false == readDescBlock_Buffered(ref iMailItemType, ref iEncryption, ref dNode, ref objcontItem))
                        return false;

                    // The encryption code found for the descriptor block is kept on the item and
                    // also passed by ref to the list block reader.
                    objcontItem.EnryptionType = iEncryption;
                }
                else
                {
                    return false;
                }

                // A list id of 0 means there is no list block, and parsing goes on without one; a
                // negative id returns false.
                if (lLIDCh > 0)
                {
                    BTreeIndexLeafNodeBase tempLeafNode;
                    if (TryGetValue(lLIDCh, out tempLeafNode))
                    {
                        if (tempLeafNode.Offset + tempLeafNode.Size <= fileSize)
                        {
                            lNode = new BTreeIndexLeafNode(tempLeafNode, lLIDCh);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    // readListBlock_Buffered assigns a new dictionary at its start, replacing this
                    // one.
                    objcontItem.ListDNodesItemsData = new System.Collections.Generic.Dictionary<long, MessageItem.ListDNodeItem>();
                    if (false == readListBlock_Buffered(ref iEncryption, ref lNode, ref objcontItem))
                        return false;
                }
                else
                {
                    if (0 != lLIDCh)
                        return false;
                }

                // If several items have type 3 or 4, the last value is kept, but the counts then
                // differ from 1 and the method returns false.
                foreach (MessageItem.listdata localDataItem in objcontItem.DataItems)
                {
                    localItem = localDataItem;

                    if (localItem.ItemType == (ushort)0x0003)
                    {
                        getItemValue(ref objcontItem, ref localItem, ref tempValue);
                        idArray = (byte[])tempValue;
                        countPropId++;
                    }

                    if (localItem.ItemType == (ushort)0x0004)
                    {
                        getItemValue(ref objcontItem, ref localItem, ref tempValue);
                        entryData = (byte[])tempValue;
                        countPropDocs++;
                    }
                }

                if (null != idArray && null != entryData)
                {
                    // Requires exactly one of each property, an id array holding at least one
                    // whole record, and at least one byte of entry data; otherwise the method
                    // returns false.
                    if ((idArray.Length >= 8) && (entryData.Length >= 1) && (countPropId == 1) && (countPropDocs == 1))
                    {
                        // A length that is not a multiple of 8 also returns false, so no partial
                        // record is read. Example: 24 bytes give three records.
                        if (idArray.Length % 8 == 0)
                        {
                            entryCount = idArray.Length / 8;
                            idStream = new MemoryStream(idArray);
                            idReader = new BinaryReader(idStream);
                            docStream = new MemoryStream(entryData);
                            docReader = new BinaryReader(docStream);

                            idStream.Position = 0;
                            docStream.Position = 0;
                            for (iCounter = 0; iCounter < entryCount; iCounter++)
                            {
                                NameToIDEntry tempEntry = new NameToIDEntry();

                                // Record layout: a 16-bit value, 2 skipped bytes, a 16-bit type,
                                // then a 16-bit map index.
                                tempEntry.iExtended = (idReader.ReadUInt16())&0xffff;

                                idStream.Position = idStream.Position + 2;

                                tempEntry.iType = (idReader.ReadUInt16()) & 0xffff;

                                // Keys start at 0x8000, so map index 5 is stored under key 0x8005.
                                tempEntry.iMap = ((idReader.ReadUInt16()) & 0xffff) + 0x8000;

                                // With bit 0 of the type set, the first value is an offset into
                                // the entry data, where a 32-bit length precedes that many bytes
                                // of UTF-16 text; iValue -1 marks the entry as string-named.
                                // Example: offset 0x10 with length 12 decodes 12 bytes from 0x14,
                                // six characters.
                                if ((tempEntry.iType & 1) == 1)
                                {
                                    i = 0;

                                    if (tempEntry.iExtended >= 0)
                                    {
                                        // The length is read only when offset + 4 is below the
                                        // data length, and the text is read only when offset + 4 +
                                        // length fits. If either check fails, the entry is still
                                        // added without its text or iValue being set here.
                                        if (tempEntry.iExtended + 4 < entryData.Length)
                                        {
                                            docStream.Position = tempEntry.iExtended;
                                            i = docReader.ReadInt32();
                                        }
                                    }
                                    if (i > 0 && tempEntry.iExtended >= 0)
                                    {
                                        if ((tempEntry.iExtended + i + 4) <= entryData.Length)
                                        {
                                            tempEntry.data = string.Empty;
                                            tempEntry.iValue = -1;
                                            tempEntry.data = Encoding.Unicode.GetString(entryData, tempEntry.iExtended + 4, i);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without bit 0, the first value is taken as the numeric id
                                    // itself.
                                    tempEntry.iValue = tempEntry.iExtended;
                                }
                            NameToIDEntry ExistingEntry = new NameToIDEntry();

                            // On a duplicate key the first entry is kept, including one added by
                            // an earlier call into the same dictionary.
                            if (!m_IDToNameDictList.TryGetValue(tempEntry.iMap, out ExistingEntry))
                                m_IDToNameDictList.Add(tempEntry.iMap, tempEntry);
                            }
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a property value that is not a byte array, are logged as
                // errors and the method falls through to false.
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }

            return false;
        }
    }
}
