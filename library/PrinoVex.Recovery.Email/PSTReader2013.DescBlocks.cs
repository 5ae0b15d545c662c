/*
 * Reads descriptor blocks of PST/OST data into MessageItem objects and copies their properties
 * into DataTables. readDescBlock_Buffered fetches a block through getBuffer,
 * getEncryptionType_Buffer sorts it into a numeric code from its leading bytes, and that code
 * picks the block reader that fills the MessageItem; TryDecompressDeflate supplies an inflated
 * copy when the block turns out to be deflate data. readNameToIDMapping runs this path on one
 * descriptor/list node pair and fills the shared m_IDToNameDictList with named-property entries
 * keyed by 0x8000 plus their index. ReadDataRowFromMessageItem and Read7CRowsFromMessageItem write
 * values into columns named by the hex property type, and getActualName renames those columns from
 * m_IDToNameDictList, so names resolve only for entries already loaded there. Errors are logged
 * through m_objLogFile and reported by return values or swallowed, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.IO;
using log4net;
using System.Runtime.CompilerServices;
using System.Data;

namespace PrinoVex.Recovery.Email
{
	public partial class PSTReader2013 : PrinoVex.Recovery.Email.PSTReaderManager
	{
        /// <summary>
        /// Builds a table from the item's 7C column descriptors and row data, one string cell per
        /// element, with each value decoded according to its RefType. It does not rename columns;
        /// unlike ReadDataRowFromMessageItem, getActualName is not called here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Read7CRowsFromMessageItem(
                                        ref MessageItem f_contItemObj,
                                        ref DataTable f_dataTableObj)
        {
            string o_str_data;
            int l_iNodeType = 0;
            try
            {
                if (null == f_dataTableObj || null == f_contItemObj)
                    return;

                string l_strColumnName;
                DataRow l_newDataRow;
                DateTime l_datetimeObj;
                Guid l_guidObj;
                StringBuilder l_Data_UInt32;
                foreach (MessageItem._7CCol_Or_TCOLDESC l_7cColObj in f_contItemObj._7CColumns)
                {
                    // Columns take the lowercase hex form of ItemType, e.g. 0x3001 becomes "3001".
                    // Two descriptors with the same ItemType make Columns.Add throw
                    // DuplicateNameException, which the outer catch logs, leaving the table with
                    // partial columns and no rows.
                    f_dataTableObj.Columns.Add(l_7cColObj.ItemType.ToString("x"));
                }
                // The columns are added before this check, so an item with descriptors but no rows
                // yields an empty table that still has its columns.
                if (null == f_contItemObj._7CRows)
                    return;
                foreach (ArrayList l_dataRows in f_contItemObj._7CRows)
                {
                    // Each entry of _7CRows is an ArrayList of _7CDataElement objects that
                    // together form one row.
                    l_newDataRow = f_dataTableObj.NewRow();
                    foreach (MessageItem._7CDataElement l_7CDataEle in l_dataRows)
                    {
                        // Each element is guarded on its own: a Data array too short for the
                        // conversion, or an ItemType with no matching column, throws here and is
                        // skipped, leaving that cell DBNull while the rest of the row is kept.
                        try
                        {
                            o_str_data = string.Empty;
                            l_strColumnName = l_7CDataEle.ItemType.ToString("x");
                            // BitConverter reads in machine byte order, little-endian on the usual
                            // platforms. For RefType 2 the 16-bit value is sign-extended into the
                            // int, so Data bytes FF FF give "-1", and bytes 2A 00 give "42".
                            if (2 == l_7CDataEle.RefType)
                            {
                                l_iNodeType = BitConverter.ToInt16(l_7CDataEle.Data, 0);
                                l_newDataRow[l_strColumnName] = l_iNodeType.ToString();
                            }
                            else if (3 == l_7CDataEle.RefType)
                            {
                                l_iNodeType = BitConverter.ToInt32(l_7CDataEle.Data, 0);
                                l_newDataRow[l_strColumnName] = l_iNodeType.ToString();
                            }
                            else if (4 == l_7CDataEle.RefType)
                            {
                                l_newDataRow[l_strColumnName] = BitConverter.ToSingle(l_7CDataEle.Data, 0).ToString();
                            }
                            else if (5 == l_7CDataEle.RefType)
                            {
                                l_newDataRow[l_strColumnName] = BitConverter.ToDouble(l_7CDataEle.Data, 0).ToString();
                            }
                            else if (6 == l_7CDataEle.RefType)
                            {
                                l_newDataRow[l_strColumnName] = BitConverter.ToInt64(l_7CDataEle.Data, 0).ToString();
                            }
                            else if (7 == l_7CDataEle.RefType)
                            {
                                // The 64-bit value is a FILETIME count of 100-nanosecond ticks
                                // since 1601 UTC; FromFileTime converts it to local time and
                                // ToString formats it with the current culture. RefType 64 below
                                // is handled the same way.
                                l_datetimeObj = DateTime.FromFileTime(BitConverter.ToInt64(l_7CDataEle.Data, 0));
                                l_newDataRow[l_strColumnName] = l_datetimeObj.ToString();
                            }
                            else if (10 == l_7CDataEle.RefType)
                            {
                                l_iNodeType = BitConverter.ToInt32(l_7CDataEle.Data, 0);
                                l_newDataRow[l_strColumnName] = l_iNodeType.ToString();
                            }
                            else if (11 == l_7CDataEle.RefType)
                            {
                                // ToBoolean looks only at the first byte, so any nonzero first
                                // byte is stored as "1".
                                if (true == BitConverter.ToBoolean(l_7CDataEle.Data, 0))
                                    l_newDataRow[l_strColumnName] = "1";
                                else
                                    l_newDataRow[l_strColumnName] = "0";
                            }
                            else if (20 == l_7CDataEle.RefType)
                            {
                                l_newDataRow[l_strColumnName] = BitConverter.ToUInt64(l_7CDataEle.Data, 0).ToString();
                            }
                            else if (64 == l_7CDataEle.RefType)
                            {
                                l_datetimeObj = DateTime.FromFileTime(BitConverter.ToInt64(l_7CDataEle.Data, 0));
                                l_newDataRow[l_strColumnName] = l_datetimeObj.ToString();
                            }
                            else if (30 == l_7CDataEle.RefType)
                            {
                                // The bytes are read as ISO-8859-1, re-encoded as UTF-8 and
                                // decoded as UTF-8, so each byte becomes the character with the
                                // same code; for example byte 0xE9 ends up as 'é'.
                                o_str_data = Encoding.UTF8.GetString(
                                                        Encoding.Convert(
                                                            Encoding.GetEncoding("iso-8859-1"),
                                                            Encoding.UTF8,
                                                            l_7CDataEle.Data
                                                            )
                                                    );
                                l_newDataRow[l_strColumnName] = o_str_data;
                            }
                            else if (31 == l_7CDataEle.RefType)
                            {
                                // Encoding.Unicode is UTF-16 little-endian, two bytes per code
                                // unit, so 48 00 69 00 reads as "Hi".
                                o_str_data = Encoding.Unicode.GetString(
                                                        l_7CDataEle.Data
                                                        );
                                l_newDataRow[l_strColumnName] = o_str_data;
                            }
                            else if (72 == l_7CDataEle.RefType)
                            {
                                // The Guid constructor requires exactly 16 bytes; any other length
                                // throws and the cell is left empty by the per-element catch.
                                l_guidObj = new Guid(l_7CDataEle.Data);
                                l_newDataRow[l_strColumnName] = l_guidObj.ToString();
                            }
                            else if (258 == l_7CDataEle.RefType)
                            {
                                // hexBytesToString renders the whole Data array, and the resulting
                                // StringBuilder object itself is what gets assigned to the cell.
                                hexBytesToString(
                                            l_7CDataEle.Data,
                                            0,
                                            l_7CDataEle.Data.Length,
                                            out l_Data_UInt32);
                                l_newDataRow[l_strColumnName] = l_Data_UInt32;
                            }
                        }
                        catch (Exception) { }
                    }
                    // The row is added even when every element in it failed, so the table keeps
                    // one row per entry of _7CRows.
                    f_dataTableObj.Rows.Add(l_newDataRow);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Renames the columns of the row's table from hex property IDs to readable names, using
        /// m_IDToNameDictList first and getItemNameFrmItemType second. Renaming a DataColumn
        /// affects every row of that table, not just this one. Returns true for a non-null row and
        /// false for null or after a logged exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool getActualName(ref DataRow f_DataRowObj)
        {
            int l_iAlias = 0;

            int l_iID = 0;
            DataColumn l_DataColumnObj = null;
            string l_strName = string.Empty;

            try
            {
                if (null != f_DataRowObj)
                {
                    // Columns are visited by index and renamed in place; none are added or
                    // removed, so the count stays fixed during the loop.
                    for (int l_iCount = 0; l_iCount < f_DataRowObj.Table.Columns.Count; l_iCount++)
                    {
                        l_iID = 0;
                        l_DataColumnObj = null;
                        l_strName = string.Empty;

                        l_DataColumnObj = f_DataRowObj.Table.Columns[l_iCount];
                        // Only hex names are handled, e.g. "8012" parses to 0x8012. A name that
                        // does not parse as hex, such as an earlier placeholder, is skipped and
                        // keeps its name.
                        try { l_iID = int.Parse(l_DataColumnObj.ColumnName, System.Globalization.NumberStyles.AllowHexSpecifier); }
                        catch (Exception) { continue; }

                        NameToIDEntry test;
                        // Entries come from readNameToIDMapping. An iValue of -1 marks a
                        // string-named property whose text is in data; otherwise the numeric
                        // iValue replaces the ID, so getItemNameFrmItemType below is asked about
                        // that number and not the 0x8000-based key.
                        if (m_IDToNameDictList.TryGetValue(l_iID, out test))
                        {
                            if (test.iValue != -1)
                                l_iID = test.iValue;
                            else
                                l_strName = test.data;
                        }

                        // When no name can be found, a unique placeholder is built from a running
                        // counter and the hex ID. For example, the second unknown 0x8012 becomes
                        // "##PrinoVex#Recovered#Field##2-8012".
                        if ((l_strName == string.Empty) && 
                                (false == getItemNameFrmItemType(l_iID, ref l_strName)))
                        {
                            // The counter is local to this call, so placeholder numbering restarts
                            // at 1 on every call.
                            l_iAlias++;
                            l_strName = "##PrinoVex#Recovered#Field##" + l_iAlias.ToString() + "-" + l_iID.ToString("x");
                        }

                        // A column is renamed only when no column already has the name, so if two
                        // IDs resolve to the same name the second keeps its hex name.
                        if (false == f_DataRowObj.Table.Columns.Contains(l_strName))
                            l_DataColumnObj.ColumnName = l_strName;
                    }//for loop close here
                    return true;
                }//end if
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            return false;

        }


        /// <summary>
        /// Copies each property in the item's DataItems into the row, creating any missing column,
        /// then renames the table's columns through getActualName. Every item is written under its
        /// own catch, so one bad value does not stop the rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ReadDataRowFromMessageItem(
                                            ref MessageItem f_contItemObj,
                                            ref DataRow f_DataRowObj)
        {
            string l_strSrc = string.Empty;
            string l_str = string.Empty;
            byte[] l_bt = null;
            object l_objData = new object();
            MessageItem.listdata l_listdata;
            l_listdata = new MessageItem.listdata();

            string l_strColName = string.Empty;

            try
            {

                if (null != f_contItemObj.DataItems)
                {
                    foreach (object l_listdataObj in f_contItemObj.DataItems)
                    {
                        l_strSrc = string.Empty;
                        l_str = string.Empty;
                        l_listdata = (MessageItem.listdata)l_listdataObj;
                        // The hex column name has the same form that getActualName parses back
                        // with AllowHexSpecifier.
                        l_strColName = l_listdata.ItemType.ToString("x");

                        try
                        {
                            // RefType 258 and 13 are stored as byte arrays; every other RefType is
                            // expected to come back from getItemValue as a string.
                            if ((258 != l_listdata.RefType) && (13 != l_listdata.RefType))//not critical
                            {
                                // The first item with a given type creates the column, and its CLR
                                // type stays fixed afterwards; a later value that cannot be stored
                                // in it throws and is skipped by the per-item catch.
                                if (-1 == f_DataRowObj.Table.Columns.IndexOf(l_strColName))
                                {
                                    f_DataRowObj.Table.Columns.Add(l_strColName, typeof(string));
                                }
                                if (-1 != f_DataRowObj.Table.Columns.IndexOf(l_strColName))
                                {
                                    // getItemValue fills l_objData; if it yields anything other
                                    // than a string, the cast throws and only this item is
                                    // skipped.
                                    getItemValue(ref f_contItemObj, ref l_listdata, ref l_objData);
                                    l_strSrc = (string)l_objData;
                                    f_DataRowObj[l_strColName] = l_strSrc;
                                }
                            }
                            else if ((258 == l_listdata.RefType) || (13 == l_listdata.RefType))//critical item
                            {
                                if (-1 == f_DataRowObj.Table.Columns.IndexOf(l_strColName))
                                {
                                    // These columns are typed byte[] so the raw binary value is
                                    // kept instead of a string conversion.
                                    f_DataRowObj.Table.Columns.Add(l_strColName, typeof(byte[]));
                                }
                                if (-1 != f_DataRowObj.Table.Columns.IndexOf(l_strColName))
                                {
                                    getItemValue(ref f_contItemObj, ref l_listdata, ref l_objData);
                                    l_bt = (byte[])l_objData;
                                    f_DataRowObj[l_strColName] = l_bt;
                                }
                            }
                        }
                        catch (Exception) { }

                    }
                }


                // Renaming runs once after all items are written, and also when DataItems is null,
                // so columns added by earlier calls are renamed too.
                getActualName(ref f_DataRowObj);

            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }



        /// <summary>
        /// Loads the named-property map from one descriptor node and its list node into
        /// m_IDToNameDictList. The block is decoded like any item, then ItemType 3 gives an array
        /// of 8-byte entries and ItemType 4 gives the blob holding length-prefixed names. Returns
        /// true only after the entry array has been parsed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNameToIDMapping(ref BTreeDescLeafNode p_contactObj)
        {
            bool l_bRetValue = false;

            MessageItem tempTblObj;
            BTreeIndexLeafNodeBase tempDNode, tempLNode;
            MessageItem.listdata l_listdata;
            NameToIDEntry l_nameObj;
            NameToIDEntry l_existingNameObj;

            byte[] l_PIDs = null;
            byte[] l_Ids = null;
            Stream l_PIDStream = null;
            BinaryReader l_PIDReader = null;
            Stream l_IDStream = null;
            BinaryReader l_IdReader = null;
            int count = 0;
            int count1 = 0;
            int count2 = 0;
            int l_iEncryption = 0;
            int l_iIDCount = 0;
            int l_iPIDCount;
            long l_Descid;
            long l_Listid;

            object l_objValue = new object();

            l_Descid = p_contactObj.DescID;
            l_Listid = p_contactObj.ListID;
            tempTblObj = new MessageItem();
            l_PIDs = new byte[0];
            l_Ids = new byte[0];

            try
            {
                // With scan type 1, FindRecord is called on the node's IDs before they are looked
                // up.
                if (m_iScanType == 1)
                    FindRecord(p_contactObj.DescID, p_contactObj.ListID);

                // The descriptor node must exist and lie entirely inside the file, i.e. Offset +
                // Size <= fileSize; otherwise the method returns false without reading anything.
                if ((l_Descid > 0) && (true == TryGetValue(l_Descid, out tempDNode)) && 
                                        ((Int64)tempDNode.Offset + tempDNode.Size <= fileSize))
                {

                    BTreeIndexLeafNode tempDNodeNEW = new BTreeIndexLeafNode(tempDNode, l_Descid);

                    if (false == readDescBlock_Buffered(
                                                    ref count2,
                                                    ref l_iEncryption,
                                                    ref tempDNodeNEW,
                                                    ref tempTblObj))
                        return l_bRetValue;

                    // The code from getEncryptionType_Buffer is kept on the item so later reads of
                    // its data know how the block was stored.
                    tempTblObj.EnryptionType = l_iEncryption;
                }//end if
                else
                {
                    return l_bRetValue;
                }

                // A list ID of 0 skips this step and parsing continues with descriptor data only.
                if ((l_Listid > 0) && (true == TryGetValue(l_Listid, out tempLNode)) && 
                                            ((Int64)tempLNode.Offset + tempLNode.Size <= fileSize))
                {
                    BTreeIndexLeafNode tempLNodeNEW = new BTreeIndexLeafNode(tempLNode, l_Listid);

                    // A fresh dictionary is set before readListBlock_Buffered so the list block's
                    // entries are not mixed with those of another item.
                    tempTblObj.ListDNodesItemsData = new Dictionary<long, MessageItem.ListDNodeItem>();
                    if (false == readListBlock_Buffered(
                                                ref l_iEncryption,
                                                ref tempLNodeNEW,
                                                ref tempTblObj))
                        return l_bRetValue;
                }
                else if (0 != l_Listid)//no PIDs
                {
                    // A nonzero list ID that is not found, or does not fit in the file, ends the
                    // method with false.
                    return l_bRetValue;
                }

                if (null != tempTblObj.DataItems)
                {
                    foreach (object l_listdataObj in tempTblObj.DataItems)
                    {
                        l_listdata = (MessageItem.listdata)l_listdataObj;

                        // If ItemType 3 or 4 occurs more than once, the last value wins, but the
                        // count then rules the map out below.
                        if (3 == l_listdata.ItemType)
                        {
                            getItemValue(ref tempTblObj, ref l_listdata, ref l_objValue);
                            l_PIDs = (byte[])l_objValue;
                            count++;
                        }

                        if (4 == l_listdata.ItemType)
                        {
                            getItemValue(ref tempTblObj, ref l_listdata, ref l_objValue);
                            l_Ids = (byte[])l_objValue;
                            count1++;
                        }
                    }//end foreach
                }//end if


                // Exactly one entry array and one name blob are required, and the array must hold
                // at least one 8-byte entry; otherwise nothing is added and false is returned.
                if ((null != l_PIDs) && (null != l_Ids) && 
                    (l_PIDs.Length >= 8) && (l_Ids.Length >= 1) && 
                    (1 == count) && (1 == count1))
                {

                    // An array whose length is not a multiple of 8 is rejected, because entries
                    // are read as fixed 8-byte records.
                    if ((l_PIDs.Length % 8) == 0)
                    {

                        l_iIDCount = l_PIDs.Length / 8;
                        l_PIDStream = new MemoryStream(l_PIDs);
                        l_PIDReader = new BinaryReader(l_PIDStream);

                        l_IDStream = new MemoryStream(l_Ids);
                        l_IdReader = new BinaryReader(l_IDStream);

                        l_PIDStream.Position = 0;
                        l_IDStream.Position = 0;

                        //Read PIDS
                    
                        for (l_iPIDCount = 0; l_iPIDCount < l_iIDCount; l_iPIDCount++)
                        {
                            l_nameObj = new NameToIDEntry();
                            // Entry layout: bytes 0-1 are the value or name offset, bytes 2-3 are
                            // skipped, bytes 4-5 the type flags, bytes 6-7 the index. For example
                            // 10 00 xx xx 01 00 05 00 gives iExtended 0x10, iType 1 and iMap 5.
                            l_nameObj.iExtended = l_PIDReader.ReadUInt16();
                            l_nameObj.iExtended = l_nameObj.iExtended & 0xffff;

                            l_PIDStream.Position += 2;
                            l_nameObj.iType = l_PIDReader.ReadUInt16();
                            l_nameObj.iType = l_nameObj.iType & 0xffff;
                            l_nameObj.iMap = l_PIDReader.ReadUInt16();
                            // The key is the index plus 0x8000, so index 5 is stored under 0x8005,
                            // the hex ID that getActualName later looks up.
                            l_nameObj.iMap = (l_nameObj.iMap & 0xffff) + 0x8000;

                            // Bit 0 of the type set means the property is named by a string, and
                            // iExtended is then a byte offset into the name blob.
                            if (0x1 == (l_nameObj.iType & 0x1))
                            {
                                int l_extended = 0;
                                // The 4-byte length prefix is read only when offset + 4 lies
                                // inside the blob; otherwise l_extended stays 0 and no name is
                                // set.
                                if ((l_nameObj.iExtended >= 0) && 
                                             (((int)l_nameObj.iExtended + 4) < l_Ids.Length))
                                {
                                    l_IDStream.Position = l_nameObj.iExtended;
                                    l_extended = l_IdReader.ReadInt32();
                                }

                                // The whole name must fit: with offset 0x10 and length 8, the blob
                                // needs at least 0x10 + 8 + 4 = 28 bytes.
                                if ((l_extended > 0) && (l_nameObj.iExtended >= 0) && 
                                    (((int)l_nameObj.iExtended + l_extended + 4) <= l_Ids.Length))
                                {
                                    l_nameObj.data = string.Empty;
                                    l_nameObj.iValue = -1;

                                    // The name is UTF-16 text starting right after its length
                                    // prefix, and the length counts bytes, so 8 bytes give 4
                                    // characters. iValue -1 is what getActualName uses to pick
                                    // data over a numeric ID.
                                    l_nameObj.data = Encoding.Unicode.GetString(l_Ids, (int)l_nameObj.iExtended + 4, l_extended);
                                }
                            }
                            else
                            {
                                // Numeric entries keep the ID from bytes 0-1 as iValue, which
                                // getActualName then passes on to getItemNameFrmItemType.
                                l_nameObj.iValue = l_nameObj.iExtended;
                            }

                            l_existingNameObj = new NameToIDEntry();
                            // An existing key is never overwritten, so the first entry for an
                            // index wins, including entries left from earlier calls, since the
                            // dictionary is shared.
                            if (!m_IDToNameDictList.TryGetValue(l_nameObj.iMap, out l_existingNameObj))
                                m_IDToNameDictList.Add(l_nameObj.iMap, l_nameObj);
                        }//for

                        return true;
                    }
                }//end if

            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            finally
            {
                // The readers and memory streams are closed on every exit, including the early
                // returns and the successful return.
                if (null != l_PIDReader)
                {
                    l_PIDReader.Close();
                    l_PIDReader = null;
                }

                if (null != l_PIDStream)
                {
                    l_PIDStream.Close();
                    l_PIDStream = null;
                }

                if (null != l_IdReader)
                {
                    l_IdReader.Close();
                    l_IdReader = null;
                }

                if (null != l_IDStream)
                {
                    l_IDStream.Close();
                    l_IDStream = null;
                }
            }

            // Reached when the array or blob checks fail or after a logged exception.
            return false;
        }


        /// <summary>
        /// Returns a block's bytes, inflated when they start with a zlib header. With a file name
        /// ending in "ost" or "pst" the block is read from the file; otherwise it comes from
        /// getBuffer. A block without the header is returned as-is with true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool TryDecompressDeflate(BTreeIndexLeafNode p_IndexNodeObj, out byte[] p_btData)
        {
            p_btData = null;
            bool l_bRetValue = false;
            byte[] l_btData = null;
            FileStream l_fs = null;
            BinaryReader l_Reader = null;
            BinaryReader l_MemReader = null;

            MemoryStream l_Mem = null;

            MemoryStream l_mmRef = null;

            System.IO.Compression.DeflateStream l_dStrm = null;

            ushort l_DataLength = 0;
            ulong nLenAlloced = 0;

            short tval = 0;

            byte[] l_bt = null;

            try
            {
                // The same file-name test appears three times below and decides each time between
                // the file path and the getBuffer path.
                if ((false == string.IsNullOrEmpty(m_StrFileName)) && 
                        (true == m_StrFileName.EndsWith("ost", StringComparison.OrdinalIgnoreCase) || true == m_StrFileName.EndsWith("pst", StringComparison.OrdinalIgnoreCase)))
                {
                    l_fs = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                    l_Reader = new BinaryReader(l_fs);
                }
                else
                {
                    // On the buffered path the allocated length, given the block size, a 24-byte
                    // trailer and 512, is read up front, so the same buffer can serve the
                    // compressed case later.
                    nLenAlloced = (ulong)calAllocatedBlockSize(p_IndexNodeObj.Size, 24, 512);// 24 is the size of the block trailer. 

                    getBuffer(p_IndexNodeObj.Offset, (int)nLenAlloced, out l_bt);
                    l_mmRef = new MemoryStream(l_bt);
                    l_Reader = new BinaryReader(l_mmRef);
                }
                if ((false == string.IsNullOrEmpty(m_StrFileName)) && 
                        (true == m_StrFileName.EndsWith("ost", StringComparison.OrdinalIgnoreCase) || true == m_StrFileName.EndsWith("pst", StringComparison.OrdinalIgnoreCase)))
                    l_Reader.BaseStream.Position = p_IndexNodeObj.Offset;
                //read the signature to determine whether the data is compressed or not.
                tval = l_Reader.ReadInt16();
                // Bytes 78 9C, read as a little-endian short, are 0x9C78, the zlib header with
                // default compression; any other start is treated as uncompressed.
                if (((tval & 0xffff) != 0x9C78))//not compressed
                {
                    if (null != l_fs)
                    {
                        l_fs.Position = p_IndexNodeObj.Offset;
                        // Only Size bytes are returned, without the allocation padding or trailer.
                        p_btData = l_Reader.ReadBytes((int)p_IndexNodeObj.Size);
                    }
                    else
                    {
                        getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out l_bt);
                        p_btData = l_bt;
                    }
                    return true;
                }


                //The data is compressed.
                if ((false == string.IsNullOrEmpty(m_StrFileName)) && 
                        (true == m_StrFileName.EndsWith("ost", StringComparison.OrdinalIgnoreCase) || true == m_StrFileName.EndsWith("pst", StringComparison.OrdinalIgnoreCase)))
                {
                    l_Reader.BaseStream.Position = p_IndexNodeObj.Offset;
                    // The compressed path needs the full allocated length, because the
                    // uncompressed size is read near its end.
                    nLenAlloced = (ulong)calAllocatedBlockSize(p_IndexNodeObj.Size, 24, 512);// 24 is the size of the block trailer. 

                    l_btData = l_Reader.ReadBytes((int)nLenAlloced);
                }
                else
                {
                    l_Reader.BaseStream.Position = 0;
                    // The buffered path already holds the allocated length in l_bt, so that buffer
                    // is reused.
                    l_btData = l_bt;
                }

                l_MemReader = new BinaryReader(new MemoryStream(l_btData));
                // The uncompressed size is a 16-bit value 6 bytes before the end of the allocated
                // block; for a 512-byte allocation it is read from bytes 506-507, and it can be at
                // most 65535.
                l_MemReader.BaseStream.Position = (long)(nLenAlloced - 6);
                l_DataLength = (l_MemReader.ReadUInt16());
                l_MemReader.BaseStream.Position = 0;

                if ((0x78 != l_btData[0x00]) && (0x9C != l_btData[0x01]) &&
                        (((0xEC == l_btData[0x02]) && (0x7C == l_btData[0x03])) ||
                         ((0xEC == l_btData[0x02]) && (0xBC == l_btData[0x03]))))
                {
                    p_btData = l_btData;
                    return true;
                }


                l_Mem = new MemoryStream(l_btData);
                l_dStrm = new System.IO.Compression.DeflateStream(l_Mem, System.IO.Compression.CompressionMode.Decompress);
                // The two zlib header bytes are skipped because DeflateStream expects raw deflate
                // data without that header.
                l_dStrm.BaseStream.Position += 2;

                // The output buffer is sized from the trailer length; if the stream ends early,
                // the remaining bytes stay zero.
                p_btData = new byte[(int)l_DataLength];
                // A Read of a DeflateStream may return fewer bytes than asked for, so it is read
                // until p_btData is full or the data ends.
                l_dStrm.ReadAtLeast(p_btData, p_btData.Length, false);

                l_bRetValue = true;
            }
            catch (Exception ex)
            {
                // Even after an exception the method reports success and hands back the bytes read
                // so far, which may be null if the failure came before any read;
                // getEncryptionType_Buffer indexes this result directly.
                l_bRetValue = true;
                p_btData = l_btData;
                m_objLogFile.Error("Offset : " + p_IndexNodeObj.Offset + " size : " + p_IndexNodeObj.Size);
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            finally
            {
                if (null != l_fs)
                    l_fs.Close();

                if (null != l_Reader)
                    l_Reader.Close();

                if (null != l_MemReader)
                    l_MemReader.Close();

                if (null != l_Mem)
                    l_Mem.Close();

                if (null != l_dStrm)
                    l_dStrm.Close();

                if (null != l_mmRef)
                    l_mmRef.Close();

                // Clearing the local does not affect p_btData, which still refers to the same
                // array.
                l_btData = null;
                l_fs = null;
                l_Reader = null;
                l_MemReader = null;
                l_Mem = null;
                l_dStrm = null;
                l_mmRef = null;
            }
            return l_bRetValue;
        }



        /// <summary>
        /// Reads one descriptor block through getBuffer and decodes it into p_contItemObj with the
        /// reader that matches its code. The code found is left in p_iEncryption for the caller.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readDescBlock_Buffered(
                                    ref int p_iMailItemType,
                                    ref int p_iEncryption,
                                    ref BTreeIndexLeafNode p_IndexNodeObj,
                                    ref MessageItem p_contItemObj)
        {
            bool l_bRetValue = true;

            byte[] l_byteBuff = null;
            byte[] l_byteInflatedData = null;
            try
            {
                // The block is fetched with exactly Size bytes, without allocation padding.
                getBuffer(p_IndexNodeObj.Offset, p_IndexNodeObj.Size, out l_byteBuff);

                

                // The classifier may replace l_byteBuff through its ref parameter with the
                // inflated bytes. A false result marks the call as failed, but the dispatch below
                // still runs.
                if (false == getEncryptionType_Buffer(ref l_byteBuff, ref p_iEncryption, ref p_IndexNodeObj, out l_byteInflatedData))
                    l_bRetValue = false;

                // Code pairs match block readers: 0/8 plain, 11/12 plain from inflated data, 1/9
                // compressible, 2/10 strong, 4 and 3 their own layouts. Any other code, including
                // the fallback 7, makes the method return false.
                if ((0 == p_iEncryption) || (8 == p_iEncryption))
                {
                    if (false == readNormalBlock_Buffer(ref l_byteBuff, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else if ((11 == p_iEncryption) || (12 == p_iEncryption))
                {
                    // Codes 11 and 12 are decoded from the inflated copy, not from l_byteBuff.
                    if (false == readNormalBlock_Buffer(ref l_byteInflatedData, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else if ((1 == p_iEncryption) || (9 == p_iEncryption))
                {
                    if (false == readCompressibleBlock_Buffer(ref l_byteBuff, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else if ((2 == p_iEncryption) || (10 == p_iEncryption))
                {
                    if (false == readStrongBlock_Buffer(ref l_byteBuff, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else if (4 == p_iEncryption)
                {
                    if (false == readXXBlock_Buffer(ref l_byteBuff, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else if (3 == p_iEncryption)
                {
                    if (false == readXBlock_Buffer(ref l_byteBuff, ref p_iMailItemType, ref p_IndexNodeObj, ref p_contItemObj))
                        l_bRetValue = false;
                }
                else
                    l_bRetValue = false;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                l_bRetValue = false;
            }
            finally
            {
                // Only the local reference to the buffer is dropped; data already handed to the
                // block readers is untouched.
                l_byteBuff = null;
            }
            return l_bRetValue;
        }


        /// <summary>
        /// Code 10 is the one getEncryptionType_Buffer gives for a strong block whose decrypted
        /// bytes 2-3 are EC 7C. The pages list is emptied before decryptNodePage is given the item,
        /// and page metadata is read only after decryption succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readStrong7CBlock(
                                ref int p_iMailItemType,
                                ref BTreeIndexLeafNode p_IndexNodeObj,
                                ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new ArrayList();
                if (false == decryptNodePage(10, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new ArrayList();
                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Code 9 is the one getEncryptionType_Buffer gives for signature 0x1CFF. Same sequence as
        /// readStrong7CBlock: reset pages, decryptNodePage, then readPageMetaData from page 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readCompressible7CBlock(
                                ref int p_iMailItemType,
                                ref BTreeIndexLeafNode p_IndexNodeObj,
                                ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new ArrayList();
                if (false == decryptNodePage(9, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new ArrayList();
                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Code 8 is the one getEncryptionType_Buffer gives for signature 0x7CEC. Same sequence as
        /// the other 7C readers, with no mapping record read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormal7CBlock(
                                ref int p_iMailItemType,
                                ref BTreeIndexLeafNode p_IndexNodeObj,
                                ref MessageItem p_contItemObj)
        {
            try
            {
                p_contItemObj.ByteArrPages = new ArrayList();
                if (false == decryptNodePage(8, p_IndexNodeObj, ref p_contItemObj))
                    return false;

                p_contItemObj.PDataPages = new ArrayList();
                if (false == readPageMetaData(0, ref p_contItemObj))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Uses code 0, the one given for signature 0xBCEC, and unlike the 7C readers continues
        /// with readMappingRecord once page metadata is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalBCBlock(
                                    ref int p_iMailItemType,
                                    ref BTreeIndexLeafNode p_tempDNode,
                                    ref MessageItem p_tempTblObj)
        {
            try
            {
                p_tempTblObj.ByteArrPages = new ArrayList();

                if (false == decryptNodePage(0, p_tempDNode, ref p_tempTblObj))
                    return false;

                p_tempTblObj.PDataPages = new ArrayList();
                if (false == readPageMetaData(0, ref p_tempTblObj))
                    return false;

                if (false == readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Decodes a block that is already plain in memory: the buffer becomes the only page, page
        /// metadata is read from it, and the mapping record follows only for a BC-type block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readNormalBlock_Buffer(
                                    ref byte[] p_byteArrBlk,
                                    ref int p_iMailItemType,
                                    ref BTreeIndexLeafNode p_tempDNode,
                                    ref MessageItem p_tempTblObj)
        {
            // A null or empty buffer can occur for codes 11 and 12 when no inflated copy was
            // produced.
            if ((null == p_byteArrBlk) || (0 == p_byteArrBlk.Length))
                return false;

            try
            {

                p_tempTblObj.ByteArrPages = new ArrayList();
                // Unlike the decryptNodePage readers, the buffer itself is placed as page 0.
                p_tempTblObj.ByteArrPages.Add(p_byteArrBlk);

                p_tempTblObj.PDataPages = new ArrayList();
                if (false == readPageMetaData(0, ref p_tempTblObj))
                    return false;

                // Bytes EC BC at offsets 2-3 mark the BC form; 7C blocks stop after their page
                // metadata.
                if ((0xEC == p_byteArrBlk[2]) && (0xBC == p_byteArrBlk[3]))
                {

                    if (false == readMappingRecord(ref p_iMailItemType, ref p_tempTblObj))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Classifies a raw block by its first 8 bytes into a code that readDescBlock_Buffered maps
        /// to a reader. Plain signatures are tried first, then bytes 0-1 combined with range tests,
        /// then a strong decryption of the first 4 bytes, then deflate. If nothing matches, code 7
        /// is returned with true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool getEncryptionType_Buffer(
                                    ref byte[] p_bytArrBuffer,
                                    ref int p_iEncryption,
                                    ref BTreeIndexLeafNode p_IndexNodeObj,
                                    out byte[] p_Data)
        {
            bool l_bRetValue = false;
            p_Data = null;
            // Fewer than 8 bytes returns false and leaves p_iEncryption as it was.
            if ((null == p_bytArrBuffer) || (p_bytArrBuffer.Length < 8))
                return l_bRetValue;

            MemoryStream l_Mem = null;
            BinaryReader l_Reader = null;

            int tVal = 0;
            int l_iSig1 = 0;
            UInt32 l_iSig2 = 0;
            try
            {

                l_Mem = new MemoryStream(p_bytArrBuffer);
                l_Reader = new BinaryReader(l_Mem);

                // All fields are little-endian: bytes 0-1 in tVal, 2-3 in l_iSig1, 4-7 in l_iSig2.
                // Bytes xx xx EC BC give l_iSig1 0xBCEC.
                tVal = l_Reader.ReadUInt16() & 0xFFFF;
                l_iSig1 = l_Reader.ReadUInt16() & 0xFFFF;
                l_iSig2 = l_Reader.ReadUInt32();


                // A block starting with the zlib header 78 9C never takes these signature codes,
                // even when bytes 2-3 match, and goes on to the decryption and deflate probes.
                if ((0xBCEC == l_iSig1) && (0x9C78 != tVal))
                {
                    p_iEncryption = 0;
                    l_bRetValue = true;
                }
                else if ((0x7CEC == l_iSig1) && (0x9C78 != tVal))
                {
                    p_iEncryption = 8;
                    l_bRetValue = true;
                }
                else if ((0x93FF == l_iSig1) && (0x9C78 != tVal))
                {
                    p_iEncryption = 1;
                    l_bRetValue = true;
                }
                else if ((0x1CFF == l_iSig1) && (0x9C78 != tVal))
                {
                    p_iEncryption = 9;
                    l_bRetValue = true;
                }
                else if (0x201 == tVal && 
                            ((l_iSig2 > 0x7F7024) && (l_iSig2 <= 0xFFDF2848)) && 
                            ((l_iSig1 > 0) && (l_iSig1 <= 0x1FFF)))
                {
                    // Bytes 01 02 read as tVal 0x201; with l_iSig1 in 1..0x1FFF and l_iSig2 above
                    // 0x7F7024 and at most 0xFFDF2848, the block gets code 4. Code 3 below needs
                    // bytes 01 01 and its own l_iSig2 range.
                    p_iEncryption = 4;
                    l_bRetValue = true;
                }
                else if (0x101 == tVal && 
                            ((l_iSig2 > 0x10000) && (l_iSig2 <= 0x1FFF0000)) && 
                            ((l_iSig1 > 0) && (l_iSig1 <= 0x1FFF)))
                {
                    p_iEncryption = 3;
                    l_bRetValue = true;
                }
                else if (false == l_bRetValue)
                {
                    // Only a 4-byte copy is decrypted with the node ID, leaving the caller's
                    // buffer as it was read for the strong block readers.
                    l_Mem.Position = 0;
                    byte[] l_arrTemp = l_Reader.ReadBytes(4);
                    if (DecryptStrongBlk(p_IndexNodeObj.Id, l_arrTemp.Length, ref l_arrTemp))
                    {
                        if ((0xEC == l_arrTemp[2]) && (0xBC == l_arrTemp[3]))
                        {
                            p_iEncryption = 2;
                            l_bRetValue = true;
                        }
                        else if ((0xEC == l_arrTemp[2]) && (0x7C == l_arrTemp[3]))
                        {
                            p_iEncryption = 10;
                            l_bRetValue = true;
                        }
                        else if (false == l_bRetValue)
                        {
                            // TryDecompressDeflate re-reads the block by its node, so p_Data is
                            // separate from p_bytArrBuffer.
                            if (TryDecompressDeflate(p_IndexNodeObj, out p_Data))
                            {
                                if (0xEC == p_Data[2] && 0xBC == p_Data[3])
                                {
                                    p_iEncryption = 11;
                                    l_bRetValue = true;
                                }
                                else if (0xEC == p_Data[2] && 0x7C == p_Data[3])
                                {
                                    p_iEncryption = 12;
                                    l_bRetValue = true;
                                }
                                else
                                {
                                    // Inflated data with neither marker is classified by the
                                    // overload without the out parameter, and the caller's buffer
                                    // is replaced by the inflated bytes so the chosen reader
                                    // decodes them.
                                    l_bRetValue = getEncryptionType_Buffer(ref p_Data, ref p_iEncryption, ref p_IndexNodeObj);
                                    p_bytArrBuffer = p_Data;
                                }
                            }
                        }
                    }
                    l_arrTemp = null;
                }
                if (false == l_bRetValue)
                {
                    // Code 7 is the fallback with a true result; readDescBlock_Buffered has no
                    // reader for it and reports false.
                    p_iEncryption = 7;
                    l_bRetValue = true;
                }
            }
            catch (Exception ex)
            {
                // An exception, for example inflated data null or shorter than 4 bytes, returns
                // whatever result was set so far, usually false, without reaching the code-7
                // fallback.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return l_bRetValue;
            }
            finally
            {
                if (null != l_Reader)
                {
                    l_Reader.Close();
                    l_Reader = null;
                }
                if (null != l_Mem)
                {
                    l_Mem.Close();
                    l_Mem = null;
                }
            }
            return l_bRetValue;
        }
	}
}
