/*
 * Decodes the property data of a message item from its in-memory pages. ByteArrPages holds each
 * page's raw bytes, PDataPages holds each page's IndexArray of record start offsets, and
 * ListDNodesItemsData maps reference values to larger blocks that are already assembled.
 * read7CRows parses a 7C table (header, column descriptors, B5 header and row matrix) into
 * _7CColumns and _7CRows, and it also sets MapPageNo and MapRecordNo. readMappingRecord reads the
 * record those two fields name as 8-byte property entries into DataItems, and getItemValue turns
 * one such entry into text or bytes by calling a per-type reader that first resolves the entry
 * through readRefValuefull. A record's size is always the gap to the next IndexArray entry, and
 * every method catches its exceptions, reporting false, an empty value or null instead.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;


namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        /// <summary>
        /// Read Table Memory :- 7C  Row
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool read7CRows(ref MessageItem p_contItemObj)
        {
            // Only items of Type 0x7cec are parsed. The whole parse sits in this try, so an
            // out-of-range read, a zero row width or a missing buffer ends in the catch, which
            // logs and returns false.
            try
            {
                // The same three locals are reused for each buffer the method visits in turn: the
                // header record, the B5 record and finally the row matrix.
                byte[] bufferData7CRow = null;
                Stream pstStream7CRow = null;
                BinaryReader pstReader7CRow = null;

                // offset and datasize are also reused by the per-cell reference lookups in the row
                // loop, where they are overwritten for each referenced record.
                long offset = 0;
                long datasize = 0;

                if (p_contItemObj.Type == 0x7cec)
                {
                    MessageItem._7CHeader_Or_TCINFO p_TCAINFO;

                    int iPage = 0;
                    int iPageNo = 0;

                    #region 1st Table Memory Header
                    // readRefValue fills iPage and iPageNo from the item's RefValue. They are then
                    // used as an index into ByteArrPages and PDataPages and as an index into that
                    // page's IndexArray, whose entry is the record's start offset.
                    readRefValue(p_contItemObj.RefValue, ref iPage, ref iPageNo);
                    offset = 0;
                    datasize = 0;

                    // Both lists are checked because the page bytes and the record offsets come
                    // from separate lists at the same index. If any check fails, nothing is read
                    // and control falls through to the row section with a null buffer.
                    if (iPage >= 0 && iPage < p_contItemObj.ByteArrPages.Count
                        && iPage < p_contItemObj.PDataPages.Count)
                    {
                        if (iPageNo >= 0
                            && iPageNo < ((MessageItem.PageData)p_contItemObj.PDataPages[iPage]).IndexArray.Count)
                        {
                            bufferData7CRow = (byte[])p_contItemObj.ByteArrPages[iPage];
                            pstStream7CRow = new MemoryStream(bufferData7CRow);
                            pstReader7CRow = new BinaryReader(pstStream7CRow);
                            // The header object is created before the signature is checked, so a
                            // failed read still leaves a fresh _7CHeader on the item.
                            p_contItemObj._7CHeader = new MessageItem._7CHeader_Or_TCINFO();
                            p_TCAINFO = p_contItemObj._7CHeader;

                            // The header fields are laid out in this order: signature byte, column
                            // count byte, four 16-bit values in rgib, then three 32-bit values.
                            pstStream7CRow.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[iPage]).IndexArray[iPageNo];

                            p_TCAINFO.Signature = pstReader7CRow.ReadByte();
                            p_TCAINFO.ColsCount = pstReader7CRow.ReadByte();
                            // Below, rgib[2] is the upper limit for a column's DataOffset and
                            // rgib[3] is the width of one row in bytes.
                            p_TCAINFO.rgib = new short[4];
                            p_TCAINFO.rgib[0] = pstReader7CRow.ReadInt16();
                            p_TCAINFO.rgib[1] = pstReader7CRow.ReadInt16();
                            p_TCAINFO.rgib[2] = pstReader7CRow.ReadInt16();
                            p_TCAINFO.rgib[3] = pstReader7CRow.ReadInt16();
                            // The first of these references leads to the B5 header and the second
                            // to the row matrix.
                            p_TCAINFO.b5Offset_Or_HidRowIndex = pstReader7CRow.ReadInt32();
                            p_TCAINFO.Index2Offset_Or_HnidRows = pstReader7CRow.ReadInt32();
                            p_TCAINFO.unknown_Or_HidIndex = pstReader7CRow.ReadInt32();

                            // A wrong signature aborts before any column is read, so _7CColumns
                            // keeps whatever it held before.
                            if (p_TCAINFO.Signature != 0x7C)
                            {
                                return false;
                            }

                            // Column descriptors follow the header back to back, eight bytes each:
                            // type, id, offset within the row, size, and one byte stored as CEB.
                            p_contItemObj._7CColumns = new ArrayList();

                            ArrayList arrCols = p_contItemObj._7CColumns;

                            for (int iCol = 0; iCol < p_TCAINFO.ColsCount; iCol++)
                            {
                                MessageItem._7CCol_Or_TCOLDESC col;
                                col = new MessageItem._7CCol_Or_TCOLDESC();
                                col.RefType = pstReader7CRow.ReadInt16();
                                col.ItemType = pstReader7CRow.ReadInt16();
                                col.DataOffset = pstReader7CRow.ReadInt16();
                                col.Size = pstReader7CRow.ReadByte();
                                col.CEB = pstReader7CRow.ReadByte();

                                // A column whose offset lies beyond rgib[2] is still read, which
                                // keeps the stream on the next descriptor, but it is not added.
                                // With rgib[2] = 16, a column at offset 20 is dropped.
                                if (col.DataOffset > p_TCAINFO.rgib[2])
                                {
                                    continue;
                                }

                                arrCols.Add(col);
                            }

                            // iPage and iPageNo are reused for the B5 reference. If it does not
                            // resolve to a valid record, the B5 fields are not read and the check
                            // below tests the Type already on b5HeaderObj.
                            readRefValue(p_TCAINFO.b5Offset_Or_HidRowIndex, ref iPage, ref iPageNo);

                            if (iPage >= 0 && iPage < p_contItemObj.ByteArrPages.Count)
                            {
                                if (iPageNo >= 0 && iPageNo < ((MessageItem.PageData)p_contItemObj.PDataPages[iPage]).IndexArray.Count)
                                {
                                    bufferData7CRow = (byte[])p_contItemObj.ByteArrPages[iPage];
                                    pstStream7CRow = new MemoryStream(bufferData7CRow);
                                    pstReader7CRow = new BinaryReader(pstStream7CRow);

                                    pstStream7CRow.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[iPage]).IndexArray[iPageNo];

                                    // The B5 header is four single bytes followed by a 32-bit
                                    // reference, eight bytes in all.
                                    p_contItemObj.b5HeaderObj.Type = pstReader7CRow.ReadByte();
                                    p_contItemObj.b5HeaderObj.IdentifierSize = pstReader7CRow.ReadByte();
                                    p_contItemObj.b5HeaderObj.ValueSize = pstReader7CRow.ReadByte();
                                    p_contItemObj.b5HeaderObj.Level = pstReader7CRow.ReadByte();
                                    p_contItemObj.b5HeaderObj.RefValue = pstReader7CRow.ReadInt32();
                                }
                            }

                            // Only a B5 header lets parsing continue. Otherwise the method returns
                            // false with _7CHeader and _7CColumns already filled.
                            if (p_contItemObj.b5HeaderObj.Type != 0xB5)
                            {
                                return false;
                            }

                            // The header buffer is dropped so that the row section only runs on a
                            // buffer assigned for the row data.
                            bufferData7CRow = null;
                            pstStream7CRow = null;
                            pstReader7CRow = null;

                            // A zero row reference means a table with no rows: the header and
                            // columns are kept, _7CRows is left untouched, and the call succeeds.
                            if (p_contItemObj._7CHeader.Index2Offset_Or_HnidRows == 0)
                            {
                                return true;
                            }

                            #endregion

                            #region 2nd Table Memory Header   //7C Table Data Read
                            offset = 0;
                            datasize = 0;

                            // The row reference is split directly into the item's MapPageNo and
                            // MapRecordNo, so those fields change even when the lookup below
                            // fails.
                            readRefValue(p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, ref p_contItemObj.MapPageNo, ref p_contItemObj.MapRecordNo);

                            // When the low five bits are all set, the rows live in a separately
                            // assembled block, looked up by the full reference. A missing block
                            // returns false.
                            if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x0000001F) == 0x0000001F)
                            {
                                MessageItem.ListDNodeItem p_ListDNodesNew;
                                if (p_contItemObj.ListDNodesItemsData.TryGetValue((long)p_contItemObj._7CHeader.Index2Offset_Or_HnidRows, out p_ListDNodesNew) == true)
                                {
                                    bufferData7CRow = (byte[])p_ListDNodesNew.RawData;
                                }
                                else
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                // Otherwise the rows sit in one record of a page, and they are
                                // copied out so that the row reader can index from zero.
                                if ((p_contItemObj._7CHeader.Index2Offset_Or_HnidRows & 0x0000001F) != 0x0000001F
                                    && p_contItemObj.MapPageNo >= 0 && p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count
                                        && p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count)
                                {
                                    // If the record index is out of range, the buffer stays null
                                    // and the row section below ends in the catch.
                                    if (p_contItemObj.MapRecordNo >= 0
                                        && p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                                    {
                                        offset = 0;
                                        datasize = 0;

                                        // The record size is the next record's start minus this
                                        // one's: starts of 0x40 and 0x100 give 0xC0 bytes of rows.
                                        // For the last record datasize stays 0, the difference is
                                        // negative, and the method returns false.
                                        offset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                                        if ((p_contItemObj.MapRecordNo + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                                            datasize = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];

                                        datasize = datasize - offset;

                                        // This also rejects a record that would run past the end
                                        // of its page.
                                        if (datasize <= 0 || (offset + datasize) > ((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo]).Length)
                                            return false;

                                        bufferData7CRow = new byte[datasize];

                                        Array.Copy((byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo], offset, bufferData7CRow, 0, datasize);
                                    }
                                }
                                else
                                {
                                    return false;
                                }
                            }

                            #endregion
                        }
                    }
                }

                // An empty buffer returns false here. A null buffer, left by a non-0x7cec item or
                // an unresolved record, passes this test, and the MemoryStream constructor then
                // throws, which the catch turns into false.
                if (bufferData7CRow != null && bufferData7CRow.Length <= 0)
                {
                    return false;
                }

                #region 3 Data_Array
                pstStream7CRow = new MemoryStream(bufferData7CRow);
                pstReader7CRow = new BinaryReader(pstStream7CRow);

                // rgib[3] is the row width, so a 120-byte buffer with 24-byte rows gives 5 rows.
                // Trailing bytes short of a full row are ignored, and a zero width throws and
                // returns false.
                int numrows = bufferData7CRow.Length / p_contItemObj._7CHeader.rgib[3];

                // _7CRows holds one ArrayList per row, and each of those holds _7CDataElement
                // values in column order.
                p_contItemObj._7CRows = new ArrayList();

                ArrayList arrRows = p_contItemObj._7CRows;

                for (int iRow = 0; iRow < numrows; iRow++)
                {
                    ArrayList arrMsgView = new ArrayList();

                    foreach (MessageItem._7CCol_Or_TCOLDESC col in p_contItemObj._7CColumns)
                    {
                        // Each cell is found by absolute position: row 2 of 24-byte rows, with a
                        // column at offset 8, starts at 8 + 2 * 24 = 56.
                        pstStream7CRow.Seek((long)(col.DataOffset + (iRow * p_contItemObj._7CHeader.rgib[3])), SeekOrigin.Begin);

                        MessageItem._7CDataElement elm;
                        elm = new MessageItem._7CDataElement();
                        elm.RefType = col.RefType;
                        elm.ItemType = col.ItemType;
                        // Data starts empty, so a type that neither branch below handles is still
                        // added with a zero-length value.
                        elm.Data = new byte[0];

                        // A column with no size is skipped entirely, so that row's list then has
                        // fewer elements than _7CColumns.
                        if (col.Size <= 0)
                        {
                            continue;
                        }

                        // These are the codes getItemValue treats as embedded, string, GUID,
                        // binary and multi-value types. For them the cell holds a reference rather
                        // than the value itself.
                        if (elm.RefType == 13 || elm.RefType == 30 || elm.RefType == 31 || elm.RefType == 72 || elm.RefType == 258 ||
                            elm.RefType == 4099 || elm.RefType == 4102 || elm.RefType == 4126 || elm.RefType == 4354)
                        {
                            int p = 0;
                            int r = 0;

                            Stream pstStreamBlock1 = null;
                            BinaryReader pstReaderBlock1 = null;

                            int ref1;

                            // The raw cell bytes stay as Data when the reference cannot be
                            // resolved, so a caller may receive either the cell itself or the
                            // referenced record.
                            elm.Data = pstReader7CRow.ReadBytes((int)col.Size);

                            // The first four cell bytes form the reference. A cell shorter than
                            // four bytes makes this throw, and the whole table read returns false.
                            ref1 = BitConverter.ToInt32(elm.Data, 0);

                            readRefValue(ref1, ref p, ref r);

                            if (p >= 0 && p < p_contItemObj.ByteArrPages.Count && p < p_contItemObj.PDataPages.Count)
                            {
                                pstStreamBlock1 = new MemoryStream((byte[])p_contItemObj.ByteArrPages[p]);
                                pstReaderBlock1 = new BinaryReader(pstStreamBlock1);

                                // r + 1 must exist because the size is the gap to the next record
                                // start, so the last record of a page is never fetched here.
                                if (r >= 0 && (r + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray.Count)
                                {
                                    offset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray[r];
                                    datasize = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray[r + 1];

                                    datasize = datasize - offset;
                                    pstStreamBlock1.Seek(offset, SeekOrigin.Begin);

                                    // The cell bytes are replaced by the record's bytes, from its
                                    // start up to the next record's start.
                                    elm.Data = pstReaderBlock1.ReadBytes((int)datasize);
                                }
                            }
                        }
                        else if (elm.RefType == 2 //PT_SHORT 16bit integer
                            || elm.RefType == 3  //4 byte signed integer
                            || elm.RefType == 4  //4 byte floating point
                            || elm.RefType == 5  //8 byte floating point
                            || elm.RefType == 6  //8 byte signed integer (64-bit).
                            || elm.RefType == 7  //8 byte signed integer (64-bit).
                            || elm.RefType == 10
                            || elm.RefType == 11
                            || elm.RefType == 20
                            || elm.RefType == 64)
                        {
                            // Fixed-size values are copied straight from the cell. Only a cell
                            // wider than eight bytes is treated as a reference to the value stored
                            // elsewhere, and it is resolved the same way as above.
                            elm.Data = pstReader7CRow.ReadBytes((int)col.Size);
                            if (col.Size > 8)
                            {
                                int p = 0;
                                int r = 0;

                                Stream pstStreamBlock1 = null;
                                BinaryReader pstReaderBlock1 = null;
                                int ref1;

                                ref1 = BitConverter.ToInt32(elm.Data, 0);

                                readRefValue(ref1, ref p, ref r);

                                if (p >= 0 && p < p_contItemObj.ByteArrPages.Count && p < p_contItemObj.PDataPages.Count)
                                {
                                    pstStreamBlock1 = new MemoryStream((byte[])p_contItemObj.ByteArrPages[p]);
                                    pstReaderBlock1 = new BinaryReader(pstStreamBlock1);

                                    if (r >= 0 && (r + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray.Count)
                                    {
                                        offset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray[r];
                                        datasize = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p]).IndexArray[r + 1];

                                        datasize = datasize - offset;
                                        pstStreamBlock1.Seek(offset, SeekOrigin.Begin);

                                        elm.Data = pstReaderBlock1.ReadBytes((int)datasize);
                                    }
                                }
                            }
                        }

                        // Every element not skipped for zero size is added, including types
                        // matched by neither branch, whose Data stays empty.
                        arrMsgView.Add(elm);
                    }

                    arrRows.Add(arrMsgView);
                }

                #endregion

                // Success means the rows were built. Cells that could not be resolved are still
                // present, with raw or empty Data.
                return true;

            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);

                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readMappingRecord(ref int p_iMailItemType, ref MessageItem p_contItemObj)
        {
            // Reads the record named by MapPageNo and MapRecordNo into DataItems and sets
            // p_iMailItemType along the way. An out-of-range page returns false, but an
            // out-of-range record returns true without touching DataItems or p_iMailItemType.
            try
            {
                if (p_contItemObj.MapPageNo >= 0 && p_contItemObj.MapPageNo < p_contItemObj.ByteArrPages.Count
                    && p_contItemObj.MapPageNo < p_contItemObj.PDataPages.Count)
                {
                    // The record index must be above zero. With 0 the method returns true and
                    // reads nothing.
                    if (p_contItemObj.MapRecordNo > 0
                        && p_contItemObj.MapRecordNo < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                    {
                        byte[] bufferDataMapping = (byte[])p_contItemObj.ByteArrPages[p_contItemObj.MapPageNo];
                        Stream pstStreamMapping = new MemoryStream(bufferDataMapping);
                        BinaryReader pstReaderMapping = new BinaryReader(pstStreamMapping);

                        int mapping = 0;
                        int offset = 0;
                        int datasize = 0;
                        uint ui = 0;

                        offset = 0;
                        datasize = 0;

                        // The stream starts at the record start, and the entries are read one
                        // after another from there.
                        pstStreamMapping.Position = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                        offset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo];
                        if ((p_contItemObj.MapRecordNo + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray.Count)
                            datasize = (int)((MessageItem.PageData)p_contItemObj.PDataPages[p_contItemObj.MapPageNo]).IndexArray[p_contItemObj.MapRecordNo + 1];

                        // Each entry is eight bytes, so a record from 0x40 to 0x88 holds 72 / 8 =
                        // 9 entries. For the last record of a page datasize stays 0, the result is
                        // zero or negative, and no entries are read.
                        mapping = (datasize - offset) / 8;

                        // DataItems is replaced, not appended to, each time the method gets this
                        // far.
                        p_contItemObj.DataItems = new System.Collections.ArrayList();

                        #region 4 MAPI_Property_MAPI_Data_Populate (Debug_mode)

                        StreamWriter m_SWMapRecord = null;

                        // Entries are dumped to a CSV file only when that directory exists. The
                        // file name joins the item's FileOffset, IndexOffset and Size in hex, so
                        // each item gets its own file and a rerun overwrites it.
                        if (System.IO.Directory.Exists(@"c:\Prinovex-Debug-Point-AddressBook") == true)
                        {
                            // A failure to create the file is swallowed and leaves the writer
                            // null, so the entries are still parsed without the dump.
                            try
                            {
                                string p_strDebugPointFile = @"C:\Prinovex-Debug-Point-AddressBook\temp_MapRecord" + p_contItemObj.FileOffset.ToString("x") + p_contItemObj.IndexOffset.ToString("x") + p_contItemObj.Size.ToString("x") + @".csv";

                                System.IO.FileInfo fiAddressBookCSVFile = new System.IO.FileInfo(p_strDebugPointFile);
                                m_SWMapRecord = fiAddressBookCSVFile.CreateText();
                            }
                            catch (Exception)
                            {
                            }

                            if (m_SWMapRecord != null)
                                m_SWMapRecord.WriteLine("index,itemType, refType, itemSize");
                        }

                        // The type is reset before the loop, so an item without a 0x1A entry
                        // reports 0.
                        p_iMailItemType = 0;

                        for (int iMapping = 0; iMapping < mapping; iMapping++)
                        {
                            offset = 0;
                            datasize = 0;

                            MessageItem.listdata p_DataItem = new MessageItem.listdata();
                            // ItemNo is the zero-based position in the record, while the CSV index
                            // column is one-based.
                            p_DataItem.ItemNo = (short)iMapping;

                            // Each entry is a 16-bit property id, a 16-bit property type, then a
                            // 32-bit value or reference. The unsigned value is stored as an int,
                            // so values above int.MaxValue become negative.
                            p_DataItem.ItemType = (short)(pstReaderMapping.ReadInt16() & 0xFFFF);
                            p_DataItem.RefType = (short)(pstReaderMapping.ReadInt16() & 0xFFFF);
                            ui = pstReaderMapping.ReadUInt32();
                            int refvalue = (int)(ui & 0xFFFFFFFF);
                            p_DataItem.RefValue = refvalue;
                            p_contItemObj.DataItems.Add(p_DataItem);

                            if (m_SWMapRecord != null)
                            {
                                m_SWMapRecord.WriteLine("{0},{1},{2},{3}", iMapping + 1, p_DataItem.ItemType.ToString("x"), p_DataItem.RefType.ToString("x"), refvalue.ToString("x"));
                            }

                            // Entries with id 0x1A are passed to getMailItemType, which receives
                            // p_iMailItemType and the entry by reference.
                            if ((p_DataItem.ItemType == 0x0000001A))
                            {
                                getMailItemType(ref p_iMailItemType, ref p_contItemObj, ref p_DataItem);
                            }
                        }

                        if (m_SWMapRecord != null)
                            m_SWMapRecord.Close();

                        #endregion
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);

                return false;
            }
        }

        /// <summary>
        /// Get DataItem Ref Value
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <param name="p_data"></param>
        /// <param name="p_Value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void getItemValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref object p_Value)
        {
            // Dispatches on the property type. The result is text for numbers, times, GUIDs and
            // strings, a byte array for binary and embedded values, or null for a type not listed.
            string p_strValue = string.Empty;

            // p_Value is cleared first, so an unmatched RefType yields null, while an exception in
            // this method yields an empty string.
            p_Value = null;

            try
            {
                if (p_data.RefType == 0x0002)
                {   //"PT_SHORT 16bit integer :: ";

                    // Short, long and error values are stored inline in RefValue and are returned
                    // as its decimal text.
                    p_Value = p_data.RefValue.ToString();
                }
                else if (p_data.RefType == 0x0003)
                {  //"PT_LONG 4 byte signed integer ::";

                    p_Value = p_data.RefValue.ToString();
                }
                else if (p_data.RefType == 0x0004)
                { //"PT_FLOAT 4 byte floating point :: ";
                    // The 32 bits of RefValue are reinterpreted as a float, so 0x3F800000 gives
                    // "1". The text follows the current culture.
                    p_strValue = BitConverter.ToSingle(BitConverter.GetBytes(p_data.RefValue), 0).ToString();
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x0005)
                { //"PT_DOUBLE 8 byte floating point :: ";
                    // An 8-byte value does not fit in RefValue, so the reader resolves RefValue as
                    // a reference to the stored bytes.
                    getFloatDoubleValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x0006)
                {   //PT_CURRENCY 8 byte signed integer (64-bit).

                    // The raw 64-bit integer is returned as text, with no scaling applied.
                    getInt64Value(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x0007)
                {  //PT_APPTIME Application time.

                    getTimeAppValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x0000000a)
                {  //"PT_ERROR 4-byte error code :: ";

                    p_Value = p_data.RefValue.ToString();
                }
                else if (p_data.RefType == 0x0000000b)
                { //"PT_BOOLEAN Restricted to 1 or 0. :: ";

                    // Only the lowest bit counts: 2 gives "0" and 3 gives "1".
                    if ((p_data.RefValue & 1) == 1)
                        p_strValue = "1";
                    else
                        p_strValue = "0";
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x00000014)
                {  //", "PT_LONGLONG 8 byte signed integer :: "); ///OID is possible Key of the LTP structures

                    getUInt64Value(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x0000001E)
                {  //"PT_STRING8	string of single byte ascii char :: ";

                    getStringValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    // Trailing NUL characters are trimmed from the decoded text.
                    p_Value = p_strValue.TrimEnd(new char[1] { '\0' });
                }
                else if (p_data.RefType == 0x0000001F)
                {  //"PT_UNICODE string of 2 byte UNICODE chars(UTF8/16) :: ";

                    getUnicodeStringValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue.TrimEnd(new char[1] { '\0' });
                }
                else if (p_data.RefType == 0x00000040)
                {  //"PT_SYSTIME: struct { >= 0 high-order time_t; < 0 high-order time_t; dwLowDataTime; dwHighDataTime; }		:: ";

                    getSystemTimeValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x00000048)
                { //"PT_CLSID (16 byte GUID. 4-byte int + 2 2-byte integer + 8 byte (2 1-byte int) :: ";
                    getGUIDValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue;
                }
                else if (p_data.RefType == 0x00000102 || p_data.RefType == 0x0000000D)
                {  //"PT_BINARY Variant length	(max size 2147483647) :: ";  &&  /*Embeded Msg*/
                    // Binary and embedded values are returned as bytes, or an empty array when
                    // nothing could be read.
                    byte[] arrBuffer = new byte[0];

                    getBinaryValue(ref p_contItemObj, ref p_data, ref arrBuffer);
                    p_Value = arrBuffer;
                }
                else if ((p_data.RefType & 0x1000) == 0x1000)
                { //", "PT_MV_FLAG. Value OR'ed with this flag is an array. :: ");
                    // This check comes last, so any type carrying the 0x1000 bit that was not
                    // matched above is read as a multi-value string, and its trailing NULs are
                    // trimmed like the plain strings.
                    getMultiValue(ref p_contItemObj, ref p_data, ref p_strValue);
                    p_Value = p_strValue.TrimEnd(new char[1] { '\0' });
                }
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);

                // An exception here gives an empty string rather than the null that an unknown
                // type gives.
                p_Value = string.Empty;
            }
        }

        /// <summary>
        /// Read Ref 64bit Value
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <param name="p_data"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readRefValuefull(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data)
        {
            // Resolves RefValue into a location for the callers: either Data taken from a block in
            // the dictionary, or PageNo, BeginOffset and ItemSize within a page of ByteArrPages.
            // Data is set only in the dictionary case and cleared for a zero reference. In the
            // page case it is left as it was, and each caller reads the page only while Data is
            // null.
            try
            {
                // Low four bits all set mark a dictionary reference, looked up by the full value.
                // When no block is found, p_data is left unchanged.
                if ((p_data.RefValue & 0x0F) == 0x0000000F)
                {  //&& #1 not flag 2

                    // The new instance is replaced by TryGetValue whether or not the key is found.
                    MessageItem.ListDNodeItem p_ListDNodesNew = new MessageItem.ListDNodeItem();

                    if ((p_contItemObj.ListDNodesItemsData != null) && p_contItemObj.ListDNodesItemsData.TryGetValue((long)p_data.RefValue, out p_ListDNodesNew))
                    {
                        // A block with no RawData gives ItemSize 0 and leaves Data as it was.
                        p_data.ItemSize = 0;
                        if (p_ListDNodesNew.RawData != null)
                        {
                            p_data.ItemSize = p_ListDNodesNew.RawData.Length;
                            p_data.Data = p_ListDNodesNew.RawData;
                        }
                    }
                }
                else if (p_data.RefValue != 0)
                {
                    // Both start at -1, outside every valid range.
                    int pageno = -1;
                    int recordno = -1;

                    // offset32 and nextoffset stay 0 when the record is not found, which makes
                    // both BeginOffset and ItemSize 0.
                    int offset32 = 0;
                    int nextoffset = 0;

                    //#3 no flag no flag 3
                    readRefValue(p_data.RefValue, ref pageno, ref recordno);

                    if (pageno >= 0
                        && pageno < p_contItemObj.PDataPages.Count)
                    {
                        if (recordno >= 0
                            && recordno < ((MessageItem.PageData)p_contItemObj.PDataPages[pageno]).IndexArray.Count)
                        {
                            offset32 = (int)((MessageItem.PageData)p_contItemObj.PDataPages[pageno]).IndexArray[recordno];
                            // For the last record of a page, nextoffset equals offset32, so the
                            // size comes out 0.
                            nextoffset = offset32;

                            //we do not know the size so we will have to read the values and see if they work
                            if ((recordno + 1) < ((MessageItem.PageData)p_contItemObj.PDataPages[pageno]).IndexArray.Count)
                                nextoffset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[pageno]).IndexArray[recordno + 1];
                        }

                        // PageNo is set only for a valid page index. Otherwise it keeps its
                        // earlier value.
                        p_data.PageNo = (short)pageno;
                    }

                    p_data.BeginOffset = offset32;

                    // Record starts of 0x200 and 0x218 give BeginOffset 0x200 and ItemSize 0x18,
                    // which is 24 bytes.
                    if (nextoffset > offset32)
                        p_data.ItemSize = nextoffset - offset32;
                    else
                        p_data.ItemSize = 0;
                }
                else
                {
                    // A zero reference means no value: Data is cleared and the location fields are
                    // left as they were.
                    p_data.Data = null;
                }
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

            return;
        }

        /// <summary>
        /// getFloatDoubleValue
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <param name="p_data"></param>
        /// <param name="p_strValue"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getFloatDoubleValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            // Resolves the reference, then reads eight bytes at BeginOffset of page PageNo as a
            // double. When the reference led to a dictionary block (Data set) or the bytes are out
            // of range, the result is "0".
            Double p_val = 0;

            try
            {
                // The string is cleared first, so an exception leaves it empty rather than holding
                // the caller's value.
                p_strValue = string.Empty;

                readRefValuefull(ref p_contItemObj, ref p_data);

                // The read needs Data to be null, so it uses only the page location, and
                // BeginOffset + 8 must stay below the page length.
                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    p_val = BitConverter.ToDouble((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);

                // The number is formatted with the current culture.
                p_strValue = p_val.ToString();
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// getInt64Value
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <param name="p_data"></param>
        /// <param name="p_strValue"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            // Same steps as getFloatDoubleValue, but the bytes are read as a signed 64-bit
            // integer. p_strValue is not cleared here, so on an exception it keeps the caller's
            // value, which is empty when called from getItemValue.
            Int64 p_val = 0;

            try
            {
                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    p_val = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);

                // The value is 0 when nothing was read, so a stored 0 and an unreadable value give
                // the same text.
                p_strValue = p_val.ToString();
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// getTimeAppValue
        /// </summary>
        /// <param name="p_contItemObj"></param>
        /// <param name="p_data"></param>
        /// <param name="p_strValue"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getTimeAppValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            // The eight bytes are read as a 64-bit integer only so that its bits can be
            // reinterpreted unchanged as a double below.
            Int64 p_val = 0;

            try
            {
                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                {
                    p_val = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);
                }

                // The 8 bytes are a double counting days from 30 December 1899. When nothing was
                // read, p_val is 0, which gives midnight of that day; a value outside the
                // supported range throws, and the exception is logged.
                DateTime dt = DateTime.FromOADate(BitConverter.Int64BitsToDouble(p_val));
                // The date and time are formatted with the current culture.
                p_strValue = dt.ToString();
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as getInt64Value, but unsigned, so a stored value with the top bit set prints as a
        /// large positive number instead of a negative one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getUInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            UInt64 p_val = 0;

            try
            {
                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    p_val = BitConverter.ToUInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);

                p_strValue = p_val.ToString();
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Gets single-byte text, either by copying ItemSize bytes from the page location or by
        /// taking the dictionary block in Data, then decodes each byte as ISO-8859-1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                p_strValue = string.Empty;
                // The buffer stays empty when neither source applies, which gives an empty string.
                byte[] p_arrBuffer = new byte[0];

                readRefValuefull(ref p_contItemObj, ref p_data);

                // The copy needs a positive size whose whole range lies before the page end.
                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && p_data.ItemSize > 0 && (p_data.BeginOffset + p_data.ItemSize) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                {
                    p_arrBuffer = new byte[p_data.ItemSize];
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset, p_arrBuffer, 0, p_data.ItemSize);
                }
                else if (p_data.Data != null)
                {
                    // A dictionary block is used whole, and readRefValuefull has set ItemSize to
                    // its length.
                    p_arrBuffer = (byte[])p_data.Data;
                }

                // Added for Conver to UTF-8 from ISO-8859-1

                p_arrBuffer = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, p_arrBuffer);
                // Converting from ISO-8859-1 to UTF-8 and decoding the result maps each byte to
                // the character with the same code, so byte 0xE9 becomes é.
                p_strValue = Encoding.UTF8.GetString(p_arrBuffer);
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Decodes UTF-16 little-endian text, from the page location or, for a dictionary block,
        /// from the start of Data. ItemSize counts bytes, so 10 bytes give 5 characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getUnicodeStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                p_strValue = string.Empty;

                readRefValuefull(ref p_contItemObj, ref p_data);

                // As in getStringValue, the page is used only while Data is null and the whole
                // range lies before the page end.
                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && p_data.ItemSize > 0 && (p_data.BeginOffset + p_data.ItemSize) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    p_strValue = System.Text.Encoding.Unicode.GetString((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset, p_data.ItemSize);
                else if (p_data.Data != null)
                {
                    // Here ItemSize is the block length that readRefValuefull set.
                    p_strValue = System.Text.Encoding.Unicode.GetString((byte[])p_data.Data, 0, p_data.ItemSize);
                }
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads an 8-byte FILETIME, a count of 100-nanosecond intervals since 1 January 1601 UTC,
        /// and formats it. Exceptions are swallowed without logging, leaving p_strValue as the
        /// caller passed it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getSystemTimeValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            // The value stays 0 when nothing was read, which is the 1601 starting point itself.
            Int64 p_val = 0;

            try
            {
                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 8) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                {
                    p_val = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);
                }

                // FromFileTime converts to local time, so the text depends on the machine's time
                // zone, and ToString applies the current culture.
                DateTime dt = DateTime.FromFileTime(p_val);
                p_strValue = dt.ToString();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Copies 16 bytes from the page location into a Guid. The Guid(byte[]) constructor reads
        /// the first three fields little-endian, so stored bytes 33 22 11 00 print as 00112233 at
        /// the start. The string stays empty for a dictionary block or an out-of-range location.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getGUIDValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            Guid myguid;
            byte[] guidvalue = new byte[16];

            try
            {
                p_strValue = string.Empty;

                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && (p_data.BeginOffset + 16) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                {
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset, guidvalue, 0, 16);
                    myguid = new Guid(guidvalue);
                    // The Guid is formatted as 32 lowercase hex digits in five groups joined by
                    // hyphens.
                    p_strValue = myguid.ToString();
                }
            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns ItemSize bytes copied from the page location, or the dictionary block in Data as
        /// it stands, or an empty array when neither applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getBinaryValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref byte[] arrBuffer)
        {
            try
            {
                // The buffer is reset first, so an exception or an unresolvable reference returns
                // an empty array, never null.
                arrBuffer = new byte[0];

                readRefValuefull(ref p_contItemObj, ref p_data);

                if (p_data.Data == null
                    && p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count
                     && (p_data.BeginOffset) >= 0 && p_data.ItemSize > 0 && (p_data.BeginOffset + p_data.ItemSize) < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                {
                    arrBuffer = new byte[p_data.ItemSize];
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset, arrBuffer, 0, p_data.ItemSize);
                }
                else if (p_data.Data != null)
                {
                    // The block array itself is returned by this cast, not a copy, so changes made
                    // by the caller also show in p_data.Data.
                    arrBuffer = (byte[])p_data.Data;
                }

            }
            catch (Exception ex)
            {
                // log execption
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
    }
}
