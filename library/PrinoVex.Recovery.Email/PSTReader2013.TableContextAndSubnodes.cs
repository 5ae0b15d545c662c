/*
 * Turns blocks of a 2013-format message store into in-memory structures. readTableContext decrypts
 * a node's block, walks its allocation map to find a header, column descriptors and row data, and
 * returns the rows as a DataTable of strings with columns named in hex. The subnode readers parse
 * leaf blocks (24-byte entries) and intermediate blocks (16-byte entries), from a buffer or
 * straight from the file, and append each entry whose IDs resolve through TryGetValue to the
 * SLNodes or SINodes list of a MessageItem. readXXBlock and readXXBlock_Buffer follow a two-level
 * block list to the leaf data blocks, decrypt them into ByteArrPages, then run readPageMetaData on
 * every page and readMappingRecord last. Most exceptions are caught and logged through
 * m_objLogFile rather than passed to the caller.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic;

namespace PrinoVex.Recovery.Email
{
    //PSTReader Calling 2013
    public partial class PSTReader2013 : PSTReaderManager
    {

        #region 2013 Functs

         /// <summary>
         /// Builds p_dataTable from the table held in childNode's DescID block. The block is
         /// decrypted, its first word gives the allocation map offset, and 32-bit references are
         /// split by readRefValue into a map index; map entries k and k+1 give the start and end of
         /// item k. The header item names the column descriptors and the row data item, and each
         /// row is cut into cells by column offset. Returns false only for a failed decrypt, a
         /// block under 8 bytes, a map past its size limit or a short row data read; in every other
         /// case, parsed or not, it returns true.
         /// </summary>
         [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readTableContext(
           int p_iEncryption,
           SubnodeLeafEntry childNode,
           out System.Data.DataTable p_dataTable)
        {
            int iPos = 0;
            int iTCROWIDIndex = 0;
            byte[] cItemBlk = null;
            Stream itemStream = null;
            BinaryReader itemReader = null;
            // Assigned before anything else so the out parameter holds an empty table on every
            // early return and on any caught exception that happens before the rows are built.
            p_dataTable = new System.Data.DataTable();
            try
            {
                // In scan mode 1 the child's IDs are passed to FindRecord before the lookup below.
                if (m_iScanType == 1)
                    FindRecord(childNode.DescID, childNode.ListID);
                // A DescID of zero or below skips all parsing, and the method returns true with an
                // empty table.
                if (childNode.DescID > 0)
                {
                    BTreeIndexLeafNodeBase dndNode;
                    
                    // A DescID that TryGetValue cannot resolve also leaves the table empty with a
                    // true result.
                    if (this.TryGetValue(childNode.DescID, out dndNode))
                    {
                        cItemBlk = null;
                        itemStream = null;
                        itemReader = null;

                        // The looked-up node is wrapped together with the DescID so
                        // decryptNodePageSimple gets both the block location and its ID.
                        BTreeIndexLeafNode dndNodeObj = new BTreeIndexLeafNode(dndNode, childNode.DescID);
                        if (!decryptNodePageSimple(p_iEncryption, dndNodeObj, ref cItemBlk))
                        {
                            return false;
                        }
                        itemStream = new MemoryStream(cItemBlk);
                        itemReader = new BinaryReader(itemStream);

                        // The header needs 8 bytes: a 16-bit map offset, a 16-bit signature word
                        // and a 32-bit reference to the table header item.
                        if (8 > cItemBlk.Length)
                            return false;

                        // Masking with 0xffff keeps the offset in the range 0 to 65535 whatever
                        // the sign of the read.
                        iPos = (int)itemReader.ReadUInt16() & 0x0ffff;

                        // When the map offset points past the end of the block, the node is
                        // fetched again through GetNode and its block decrypted afresh; if GetNode
                        // fails, the first block and its reader are used unchanged.
                        if (iPos < 0 || iPos > 65536 || iPos > cItemBlk.Length)
                        {
                            dndNode = null;
                            if (this.GetNode(ref dndNode, childNode.DescID))
                            {
                                cItemBlk = null;
                                itemStream = null;
                                itemReader = null;

                                dndNodeObj = new BTreeIndexLeafNode(dndNode, childNode.DescID);
                                if (!decryptNodePageSimple(p_iEncryption, dndNodeObj, ref cItemBlk))
                                {
                                    return false;
                                }
                                itemStream = new MemoryStream(cItemBlk);
                                itemReader = new BinaryReader(itemStream);

                                if (8 > cItemBlk.Length)
                                    return false;

                                // Rereads the map offset from the start of the newly decrypted
                                // block, so in both paths the reader is at byte 2 for the
                                // signature word.
                                itemStream.Seek(0, SeekOrigin.Begin);
                                iPos = (int)itemReader.ReadUInt16() & 0x0ffff;
                            }
                        }
                        int iTCRow = (int)itemReader.ReadUInt16() & 0x0ffff;
                        // This reference is resolved through readRefValue below to find the table
                        // header item.
                        iTCROWIDIndex = itemReader.ReadInt32();

                        int iIndex = 0;
                        // Parsing goes on only when the map offset is positive, lies below 8192
                        // (10240 in the _2013BitFormat layout) and the second word equals 0x7cec;
                        // any other block leaves the table empty and the method returns true.
                        if ((iPos > 0 && iPos < 8192 && iTCRow == 0x7cec && !m_StrFileFormat.Equals("_2013BitFormat")) || (iPos > 0 && iPos < 1024 * 10 && iTCRow == 0x7cec && m_StrFileFormat.Equals("_2013BitFormat")))
                        {
                            // The map starts with a 16-bit count, followed by the entries read
                            // into itemlist.
                            itemStream.Seek(iPos, SeekOrigin.Begin);
                            Int16 iNumItems = itemReader.ReadInt16();
                            // The allocation map holds iNumItems + 2 16-bit entries, and the whole
                            // map has to end within 8 KB, or 10 KB in the _2013BitFormat layout.
                            // Example: a map at offset 7000 with 500
                            // items ends at 7000 + 502 * 2 = 8004, which passes; 600 items would
                            // end at 8204 and cause a false return outside the _2013BitFormat layout.
                            if ((iPos + (iNumItems + 2) * 2) > (m_StrFileFormat.Equals("_2013BitFormat") ? 1024 * 10 : 1024 * 8))
                                return false;
                            // itemlist collects the iNumItems + 2 offsets that follow the count;
                            // neighbouring entries mark where each item starts and where the next
                            // one begins.
                            int iItem = 0;
                            ArrayList itemlist = new ArrayList();
                            iIndex = 0;
                            for (; iIndex < iNumItems + 2; iIndex++)
                            {
                                iItem = itemReader.ReadInt16();
                                itemlist.Add(iItem);
                            }
                            int iByteArrItemOffset = 0;
                            int iItemIndex = 0;
                            // The header item is used only when the reference lies in this block
                            // (iByteArrItemOffset of 0) and its index is within itemlist;
                            // otherwise iNextItemOffset stays 0 and the header is read from the
                            // block start.
                            readRefValue(iTCROWIDIndex, ref iByteArrItemOffset, ref iItemIndex);
                            int iNextItemOffset = 0;
                            int iItemArraySize = 0;
                            int iCurrItemContainingRowDataArrayBlkSize = 0;

                            if (iByteArrItemOffset == 0 && iItemIndex >= 0 && iItemIndex < itemlist.Count)
                            {
                                iNextItemOffset = (int)itemlist[iItemIndex];
                                iItemArraySize = (int)itemlist[iItemIndex + 1];
                            }

                            // The header reads as a 1-byte signature, a 1-byte column count, four
                            // 16-bit offsets and three 32-bit values, 22 bytes in all. rgib[2]
                            // later bounds column data offsets and rgib[3] is the width of one
                            // row.
                            MessageItem._7CHeader_Or_TCINFO _7CInfoObj = new MessageItem._7CHeader_Or_TCINFO();

                            itemStream.Seek(iNextItemOffset, SeekOrigin.Begin);
                            _7CInfoObj.Signature = itemReader.ReadByte();
                            _7CInfoObj.ColsCount = itemReader.ReadByte();
                            _7CInfoObj.rgib = new Int16[4];
                            _7CInfoObj.rgib[0] = itemReader.ReadInt16();
                            _7CInfoObj.rgib[1] = itemReader.ReadInt16();
                            _7CInfoObj.rgib[2] = itemReader.ReadInt16();
                            _7CInfoObj.rgib[3] = itemReader.ReadInt16();
                            _7CInfoObj.b5Offset_Or_HidRowIndex = itemReader.ReadInt32();
                            _7CInfoObj.Index2Offset_Or_HnidRows = itemReader.ReadInt32();

                            _7CInfoObj.unknown_Or_HidIndex = itemReader.ReadInt32();

                            // Each column descriptor is 8 bytes: a 16-bit RefType compared with
                            // TABLECONTEXTCOLUMNTYPE, a 16-bit ItemType used as the column name, a
                            // 16-bit offset within the row, a 1-byte size and a 1-byte CEB.
                            int iColIndex = 0;
                            ArrayList _7CColList = new ArrayList();
                            for (; iColIndex < _7CInfoObj.ColsCount; iColIndex++)
                            {
                                MessageItem._7CCol_Or_TCOLDESC _7CColObj = new MessageItem._7CCol_Or_TCOLDESC();
                                _7CColObj.RefType = itemReader.ReadInt16();
                                _7CColObj.ItemType = itemReader.ReadInt16();
                                _7CColObj.DataOffset = itemReader.ReadInt16();
                                _7CColObj.Size = itemReader.ReadByte();
                                _7CColObj.CEB = itemReader.ReadByte();
                                // A column whose DataOffset exceeds rgib[2] is dropped. Its 8
                                // bytes are already read, so the next descriptor stays aligned.
                                if (_7CColObj.DataOffset > _7CInfoObj.rgib[2]) continue;
                                _7CColList.Add(_7CColObj);
                            }

                            iByteArrItemOffset = 0;
                            iItemIndex = 0;
                            // The row data item is found from Index2Offset_Or_HnidRows; unlike the
                            // header lookup, iByteArrItemOffset is not checked here.
                            readRefValue(_7CInfoObj.Index2Offset_Or_HnidRows, ref iByteArrItemOffset, ref iItemIndex);
                            iNextItemOffset = 0;
                            iItemArraySize = 0;
                            iCurrItemContainingRowDataArrayBlkSize = 0;
                            if (iItemIndex >= 0 && iItemIndex < itemlist.Count)
                            {
                                iNextItemOffset = (int)itemlist[iItemIndex];
                                iItemArraySize = (int)itemlist[iItemIndex + 1];
                                // The item's size is the gap to the next map entry; for example
                                // starts of 0x200 and 0x2C0 give 192 bytes of row data.
                                iCurrItemContainingRowDataArrayBlkSize = iItemArraySize - iNextItemOffset;
                            }

                            byte[] cArray = null;
                            itemStream.Seek(iNextItemOffset, SeekOrigin.Begin);
                            cArray = itemReader.ReadBytes(iCurrItemContainingRowDataArrayBlkSize);
                            // A short read means the map points past the block, so the table is
                            // given up with false. A size of 0 reads an empty array and produces
                            // no rows.
                            if (cArray.Length != iCurrItemContainingRowDataArrayBlkSize && iCurrItemContainingRowDataArrayBlkSize > 0)
                                return false;

                            Stream _7RowDataArrayStream = null;
                            BinaryReader _7RowDataArrayReader = null;
                            _7RowDataArrayStream = new MemoryStream(cArray);
                            _7RowDataArrayReader = new BinaryReader(_7RowDataArrayStream);
                            // Rows are fixed width, so 192 bytes with an rgib[3] of 48 give 4
                            // rows. An rgib[3] of 0 raises DivideByZeroException, which the outer
                            // catch logs before the method returns true with an empty table.
                            int iRowCount = (int)iCurrItemContainingRowDataArrayBlkSize / _7CInfoObj.rgib[3];
                            int iDataObjIndex = 0;
                            ArrayList _7CSetRows = new ArrayList();
                            for (int iRowIndex = 0; iRowIndex < iRowCount; iRowIndex++)
                            {
                                ArrayList _refRowList = new ArrayList();

                                foreach (object _7ColObjTemp in _7CColList)
                                {
                                    MessageItem._7CCol_Or_TCOLDESC _7CColObj = (MessageItem._7CCol_Or_TCOLDESC)_7ColObjTemp;

                                    // A cell sits at its column offset inside its row; column
                                    // offset 8 in row 2 of 48-byte rows is byte 8 + 2 * 48 = 104.
                                    _7RowDataArrayStream.Seek((int)_7CColObj.DataOffset + iRowIndex * _7CInfoObj.rgib[3], SeekOrigin.Begin);
                                    MessageItem._7CDataElement _7CDataObj = new MessageItem._7CDataElement();
                                    _7CDataObj.RefType = _7CColObj.RefType;
                                    _7CDataObj.ItemType = _7CColObj.ItemType;
                                    _7CDataObj.Data = new byte[0];

                                    // A column of size 0 adds no element, so that row's cell is
                                    // left empty in the DataTable.
                                    if (_7CColObj.Size <= 0)
                                        continue;


                                    // For these variable-size types the cell holds a 32-bit
                                    // reference. When it names an item in this block with index
                                    // above 0, Data becomes that item's bytes; otherwise Data
                                    // keeps the raw cell bytes. A cell under 4 bytes makes ToInt32
                                    // throw, which the outer catch logs and returns true.
                                    if (_7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypBinary)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypString)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypString8)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypGuid)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypMvInteger32)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypObject)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypMvCurrency)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypMvString8)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypMvBinary))
                                    
                                    {
                                        iByteArrItemOffset = 0;
                                        iItemIndex = 0;
                                        _7CDataObj.Data = _7RowDataArrayReader.ReadBytes((int)_7CColObj.Size);
                                        iTCROWIDIndex = BitConverter.ToInt32(_7CDataObj.Data, 0);
                                        readRefValue(iTCROWIDIndex, ref iByteArrItemOffset, ref iItemIndex);
                                        if (iByteArrItemOffset == 0 && (iItemIndex > 0 && iItemIndex < itemlist.Count))
                                        {
                                            iNextItemOffset = (int)itemlist[iItemIndex];
                                            iItemArraySize = (int)itemlist[iItemIndex + 1];
                                            iCurrItemContainingRowDataArrayBlkSize = iItemArraySize - iNextItemOffset;
                                            itemStream.Seek(iNextItemOffset, SeekOrigin.Begin);
                                            _7CDataObj.Data = itemReader.ReadBytes(iCurrItemContainingRowDataArrayBlkSize);
                                        }

                                    }

                                    else if (
                                        _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypInteger16)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypInteger32)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypFloating32)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypFloating64)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypCurrency)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypFloatingTime)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypErrorCode)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypBoolean)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypInteger64)
                                        || _7CDataObj.RefType == ((int)TABLECONTEXTCOLUMNTYPE.PtypTime))
                                    {
                                        // Fixed-size values are stored inline in the row. A cell
                                        // wider than 8 bytes is treated as a reference and
                                        // resolved the same way as the variable-size types above.
                                        _7CDataObj.Data = _7RowDataArrayReader.ReadBytes((int)_7CColObj.Size);
                                        if (_7CColObj.Size > 8)
                                        {
                                            iByteArrItemOffset = 0;
                                            iItemIndex = 0;
                                            iTCROWIDIndex = BitConverter.ToInt32(_7CDataObj.Data, 0);
                                            readRefValue(iTCROWIDIndex, ref iByteArrItemOffset, ref iItemIndex);
                                            if (iByteArrItemOffset == 0 && (iItemIndex > 0 && iItemIndex < itemlist.Count))
                                            {
                                                iNextItemOffset = (int)itemlist[iItemIndex];
                                                iItemArraySize = (int)itemlist[iItemIndex + 1];
                                                iCurrItemContainingRowDataArrayBlkSize = iItemArraySize - iNextItemOffset;
                                                itemStream.Seek(iNextItemOffset, SeekOrigin.Begin);
                                                _7CDataObj.Data = itemReader.ReadBytes(iCurrItemContainingRowDataArrayBlkSize);
                                            }
                                        }
                                    }
                                    // Elements are added in column order, and the table below
                                    // matches each one to its column by name.
                                    _refRowList.Add(_7CDataObj);
                                }
                                _7CSetRows.Add(_refRowList);
                            }

                            // Conversion errors here are logged as fatal without changing the true
                            // result. A failure partway leaves the columns and rows added so far
                            // in p_dataTable.
                            try
                            {
                                // A fresh table replaces the one made at entry.
                                p_dataTable = new DataTable();

                                foreach (object _7CColObjTemp in _7CColList)
                                {
                                    MessageItem._7CCol_Or_TCOLDESC _7CColObj = (MessageItem._7CCol_Or_TCOLDESC)_7CColObjTemp;
                                    // Columns are untyped and named by ItemType in lowercase hex,
                                    // so 0x3001 becomes "3001". Two columns with the same ItemType
                                    // make Columns.Add throw, which the surrounding catch logs,
                                    // leaving a table with no rows.
                                    p_dataTable.Columns.Add(_7CColObj.ItemType.ToString("x"));
                                }

                                foreach (object _7RowListTemp in _7CSetRows)
                                {
                                    ArrayList _7RowList = (ArrayList)_7RowListTemp;
                                    // Cells are set by column name. Types with no branch below,
                                    // such as PtypObject and the multi-valued ones, leave their
                                    // cell empty.
                                    DataRow newRow = p_dataTable.NewRow();
                                    foreach (object _7DataElemTemp in _7RowList)
                                    {
                                        MessageItem._7CDataElement datatemp = (MessageItem._7CDataElement)_7DataElemTemp;
                                        // A failure on one cell is logged with its stack trace and
                                        // only that cell stays empty; the row is still added.
                                        try
                                        {
                                            string sTemp = string.Empty;

                                            iByteArrItemOffset = 0;
                                            iItemIndex = 0;

                                            string itemType = datatemp.ItemType.ToString("x");

                                            if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypInteger16)
                                            {
                                                Int16 l = BitConverter.ToInt16(datatemp.Data, 0);
                                                newRow[itemType] = l.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypInteger32)
                                            {
                                                Int32 l = BitConverter.ToInt32(datatemp.Data, 0);
                                                newRow[itemType] = l.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypFloating32)
                                            {
                                                newRow[itemType] = BitConverter.ToSingle(datatemp.Data, 0).ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypFloating64)
                                            {
                                                newRow[itemType] = BitConverter.ToDouble(datatemp.Data, 0).ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypCurrency)
                                            {
                                                // Currency is written as the raw 64-bit integer,
                                                // with no scaling.
                                                newRow[itemType] = BitConverter.ToInt64(datatemp.Data, 0).ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypFloatingTime)
                                            {
                                                DateTime dt = new DateTime();
                                                // FloatingTime is read the same way as PtypTime, as
                                                // a 64-bit file time turned into a local DateTime
                                                // and written with the current culture's format.
                                                dt = DateTime.FromFileTime(BitConverter.ToInt64(datatemp.Data, 0));
                                                newRow[itemType] = dt.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypErrorCode)
                                            {
                                                Int32 l = BitConverter.ToInt32(datatemp.Data, 0);
                                                newRow[itemType] = l.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypBoolean)
                                            {
                                                // ToBoolean looks only at the first byte; any
                                                // nonzero value becomes "1".
                                                if (BitConverter.ToBoolean(datatemp.Data, 0))
                                                    newRow[itemType] = "1";
                                                else
                                                    newRow[itemType] = "0";
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypInteger64)
                                            {
                                                // Integer64 values are read unsigned, so no negative
                                                // number is written.
                                                newRow[itemType] = BitConverter.ToUInt64(datatemp.Data, 0).ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypTime)
                                            {
                                                DateTime dt = new DateTime();
                                                dt = DateTime.FromFileTime(BitConverter.ToInt64(datatemp.Data, 0));
                                                newRow[itemType] = dt.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypString8)
                                            {
                                                // Each byte is decoded as ISO-8859-1 and turned into
                                                // one character with the same code point, after a
                                                // round trip through UTF-8.
                                                sTemp = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, datatemp.Data));
                                                newRow[itemType] = sTemp;
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypString)
                                            {
                                                // PtypString data is decoded as UTF-16
                                                // little-endian.
                                                sTemp = System.Text.Encoding.Unicode.GetString(datatemp.Data);
                                                newRow[itemType] = sTemp;
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypGuid)
                                            {
                                                // continue skips only this cell; a GUID needs
                                                // exactly 16 bytes.
                                                if (datatemp.Data.Length != 16)
                                                    continue;

                                                System.Guid g = new System.Guid(datatemp.Data);
                                                newRow[itemType] = g.ToString();
                                            }
                                            else if (datatemp.RefType == (int)TABLECONTEXTCOLUMNTYPE.PtypBinary)
                                            {
                                                StringBuilder sb = new StringBuilder();
                                                // Binary data is stored as the hex text built by
                                                // hexBytesToString.
                                                hexBytesToString(datatemp.Data, 0, datatemp.Data.Length, out sb);
                                                newRow[itemType] = sb;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            m_objLogFile.Error(ex.StackTrace);
                                        }
                                    }
                                    // The row is added even when some of its cells could not be
                                    // converted.
                                    p_dataTable.Rows.Add(newRow);
                                }
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.Fatal(ex.Message);
                                m_objLogFile.Fatal(ex.StackTrace);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                m_objLogFile.Error(ex.StackTrace);
            }
            // Reached after success and after any exception caught by the outer handler.
            return true;
        }

        /// <summary>
        /// Parses a subnode leaf block held in p_bytArrBuffer and appends its entries to
        /// p_contTblObj.SLNodes. After an 8-byte header, entries are 24 bytes: a 32-bit ID, 4
        /// padding bytes, then 64-bit DescID and ListID. Only entries whose IDs resolve through
        /// TryGetValue are kept. The caller's buffer reference is set to null on return, so the
        /// caller must not reuse it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock_Buffer(ref byte[] p_bytArrBuffer, ref MessageItem p_contTblObj)
        {
            // A null or empty buffer returns at once, and the finally block that nulls the
            // caller's reference is not reached.
            if (null == p_bytArrBuffer || 0 == p_bytArrBuffer.Length) return;
            MemoryStream fileStream = null;
            BinaryReader binaryReader = null;
            try
            {
                int iNTID = 0;
                int iNumSLnodes = 0;
                int cRest = 0;
                int iIndex = 0;
                int iPadding = 0;
                BTreeIndexLeafNodeBase descNodeObj = null;
                BTreeIndexLeafNodeBase dataNodeObj = null;
                try
                {

                    fileStream = new MemoryStream(p_bytArrBuffer);
                    binaryReader = new BinaryReader(fileStream);

                    // Of the 8-byte header only the second 16-bit word, the entry count, is used
                    // below.
                    iNTID = binaryReader.ReadInt16() & 0x0ffff;
                    iNumSLnodes = binaryReader.ReadInt16() & 0x0ffff;
                    cRest = binaryReader.ReadInt32();

                    iIndex = 0; iPadding = 0;
                    descNodeObj = null; dataNodeObj = null;
                    // The list is created only when missing, so several calls, one for each leaf
                    // under an intermediate block, append to the same list.
                    if (p_contTblObj.SLNodes == null)
                        p_contTblObj.SLNodes = new ArrayList();

                    bool found = false;
                    bool found1 = false;

                    try
                    {
                        for (iIndex = 0; iIndex < iNumSLnodes; iIndex++)
                        {
                            // A truncated buffer ends the loop, keeping the entries read so far.
                            if (fileStream.Position + 24 > fileStream.Length)
                            {
                                break;
                            }

                            SubnodeLeafEntry newChildNode;
                            newChildNode = new SubnodeLeafEntry();
                            // Masking with 0xffffffff turns the signed 32-bit read into its
                            // unsigned value.
                            newChildNode.Id = binaryReader.ReadInt32() & 0xffffffff;
                            iPadding = binaryReader.ReadInt32();
                            newChildNode.DescID = binaryReader.ReadInt64();
                            newChildNode.ListID = binaryReader.ReadInt64();
                            //From MSDN
                            //le64Sbentry.addrDesc.has the least significant bit value zero.
                            newChildNode.DescID = newChildNode.DescID & 0x7ffffffffffffffe;
                            newChildNode.ListID = newChildNode.ListID & 0x7ffffffffffffffe;

                            if (m_iScanType == 1)
                                FindRecord(newChildNode.DescID, newChildNode.ListID);

                            // DescID must be positive and known. A ListID of 0 means the entry has
                            // no further block and passes the check; a nonzero one must also
                            // resolve.
                            found = newChildNode.DescID > 0 ? TryGetValue(newChildNode.DescID, out descNodeObj) : false;

                            found1 = newChildNode.ListID != 0 ? TryGetValue(newChildNode.ListID, out dataNodeObj) : true;

                            // Entries that fail either lookup are dropped without logging.
                            if (found && found1)
                                p_contTblObj.SLNodes.Add(newChildNode);

                        }
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Fatal(ex.Message);
                        m_objLogFile.Fatal(ex.StackTrace);
                    }
                }
                catch (Exception e)
                {
                    m_objLogFile.Error(e.Message);
                    m_objLogFile.Error(e.StackTrace);
                }
            }
            finally
            {
                // Closing the reader also closes the MemoryStream; the caller's buffer variable is
                // set to null here as well.
                if (null != binaryReader)
                {
                    binaryReader.Close();
                    binaryReader = null;
                }
                if (null != fileStream)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                p_bytArrBuffer = null;
            }
        }


        /// <summary>
        /// Reads the subnode leaf block that p_LIDNode points to and appends its resolvable entries
        /// to p_contTblObj.SLNodes, as readSubnodeLeafBlock_Buffer does, but also records each
        /// entry's file position in FileOffset. When m_StrFileName ends in .pst or .ost it opens
        /// its own read-only FileStream and seeks to the block; otherwise it copies the block with
        /// getBuffer and reads that copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock(
            ref BTreeIndexLeafNode p_LIDNode,
            ref MessageItem p_contTblObj
            )
        {
            FileStream fileStream = null;
            BinaryReader binaryReader = null;
            byte[] bytArrBuffer = null;
            MemoryStream ostStreaml = null;

            try
            {
                int iNTID = 0;
                int iNumSLnodes = 0;
                int cRest = 0;
                int iIndex = 0;
                int iPadding = 0;
                BTreeIndexLeafNodeBase descNodeObj = null;
                BTreeIndexLeafNodeBase dataNodeObj = null;
                ArrayList childnodelist = null;
                try
                {
                    if (!string.IsNullOrEmpty(m_StrFileName)&&(m_StrFileName.EndsWith(".pst", StringComparison.OrdinalIgnoreCase) || m_StrFileName.EndsWith(".ost", StringComparison.OrdinalIgnoreCase)))
                    {
                        // FileShare.Read lets this separate handle open while other read handles
                        // on the file are open, and it leaves m_fileStream's position untouched.
                        fileStream = new FileStream(m_StrFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        binaryReader = new BinaryReader(fileStream);
                    }
                    else
                    {
                        // In buffer mode positions are relative to the block, so offsets below
                        // start at 8 instead of at the block's file offset.
                        getBuffer(p_LIDNode.Offset, (int)p_LIDNode.Size, out bytArrBuffer);
                        ostStreaml = new MemoryStream(bytArrBuffer);
                        binaryReader = new BinaryReader(ostStreaml);
                    }

                    if (null != fileStream) fileStream.Seek((long)p_LIDNode.Offset, SeekOrigin.Begin);

                    iNTID = binaryReader.ReadInt16() & 0x0ffff;
                    iNumSLnodes = binaryReader.ReadInt16() & 0x0ffff;
                    cRest = binaryReader.ReadInt32();

                    iIndex = 0; iPadding = 0;
                    descNodeObj = null; dataNodeObj = null;
                    if (p_contTblObj.SLNodes == null)
                        p_contTblObj.SLNodes = new ArrayList();
                    childnodelist = p_contTblObj.SLNodes;

                    bool found = false;
                    bool found1 = false;

                    try
                    {
                        // The first entry follows the 8-byte header, either at block offset + 8 in
                        // the file or at byte 8 of the buffer.
                        long nextChildNodePos = (long)p_LIDNode.Offset + 8;
                        if (null == fileStream) nextChildNodePos = 8;

                        //Each item in the Subnode BTree leaf block is 24 bytes in length.
                        for (iIndex = 0; iIndex < iNumSLnodes && (long)(nextChildNodePos + 24) < fileSize; iIndex++)
                        {
                            // Each entry is found by seeking to nextChildNodePos, so where
                            // FindRecord or TryGetValue leave the stream does not affect the next
                            // read.
                            binaryReader.BaseStream.Seek(nextChildNodePos, SeekOrigin.Begin);

                            SubnodeLeafEntry newChildNode;
                            newChildNode = new SubnodeLeafEntry();
                            // FileOffset is the entry's absolute position: in buffer mode it is
                            // the buffer position plus the block offset, so block 0x4000 with its
                            // third entry at byte 56 gives 0x4038.
                            if (null !=  fileStream) newChildNode.FileOffset = fileStream.Position;
                            else newChildNode.FileOffset = ostStreaml.Position + (long)p_LIDNode.Offset;


                            newChildNode.Id = binaryReader.ReadInt32() & 0xffffffff;
                            iPadding = binaryReader.ReadInt32();
                            newChildNode.DescID = binaryReader.ReadInt64();
                            newChildNode.ListID = binaryReader.ReadInt64();
                            //From MSDN
                            //le64Sbentry.addrDesc.has the least significant bit value zero.
                            newChildNode.DescID = newChildNode.DescID & 0x7ffffffffffffffe;
                            newChildNode.ListID = newChildNode.ListID & 0x7ffffffffffffffe;

                            // Moves to the next 24-byte entry.
                            nextChildNodePos += 24;

                            if (m_iScanType == 1)
                                FindRecord(newChildNode.DescID, newChildNode.ListID);

                            found = newChildNode.DescID > 0 ? TryGetValue(newChildNode.DescID, out descNodeObj) : false;
                            found1 = newChildNode.ListID != 0 ? TryGetValue(newChildNode.ListID, out dataNodeObj) : true;

                            if (found && found1)
                            {
                                // childnodelist is the same ArrayList as SLNodes, so entries are
                                // added to the item directly.
                                childnodelist.Add(newChildNode);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Fatal(ex.Message);
                        m_objLogFile.Fatal(ex.StackTrace);
                    }
                }
                catch (Exception e)
                {
                    m_objLogFile.Error(e.Message);
                    m_objLogFile.Error(e.StackTrace);
                }
            }
            finally
            {
                // BinaryReader.Close also closes the stream under it, which in buffer mode is the
                // MemoryStream over the copied block.
                if (null != binaryReader)
                    binaryReader.Close();
                binaryReader = null;
                if (null != fileStream)
                    fileStream.Close();
                fileStream = null;
            }
        }

        /// <summary>
        /// Parses a subnode intermediate block held in p_bytArrBuffer. After an 8-byte header,
        /// entries are 16 bytes: a 64-bit ID and a 64-bit DescID. Each entry whose DescID resolves
        /// is added to SINodes, and the block it names is loaded with getBuffer and passed straight
        /// to readSubnodeLeafBlock_Buffer, so all leaf entries gather in the same item's SLNodes.
        /// The caller's buffer reference is set to null on return.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock_Buffer(ref byte[] p_bytArrBuffer, ref MessageItem p_contTblObj)
        {
            MemoryStream fileStream = null;
            BinaryReader binaryReader = null;

            try
            {
                int iNTID = 0;
                int iNumSItems = 0;
                int cRest = 0;
                int iIndex = 0;
                bool found = false;
                BTreeIndexLeafNodeBase descNodeObj = null;
                try
                {
                    // A null buffer makes the MemoryStream constructor throw; the outer catch logs
                    // it and nothing is added.
                    fileStream = new MemoryStream(p_bytArrBuffer);
                    binaryReader = new BinaryReader(fileStream);

                    iNTID = binaryReader.ReadInt16() & 0x0ffff;
                    iNumSItems = binaryReader.ReadInt16() & 0x0ffff;
                    cRest = binaryReader.ReadInt32();

                    iIndex = 0;
                    descNodeObj = null;
                    // Created only when missing, so earlier entries in SINodes are kept.
                    if (p_contTblObj.SINodes == null)
                        p_contTblObj.SINodes = new ArrayList();

                    try
                    {
                        byte[] blk = null;
                        // The loop ends after iNumSItems entries or when fewer than 16 bytes
                        // remain.
                        for (iIndex = 0; iIndex < iNumSItems && fileStream.Position + 16 <= fileStream.Length; iIndex++)
                        {
                            SubnodeIntermediateEntry newChildNode;
                            newChildNode = new SubnodeIntermediateEntry();
                            newChildNode.Id = binaryReader.ReadInt64();
                            newChildNode.DescID = binaryReader.ReadInt64();
                            //From MSDN
                            //le64Sbentry.addrDesc.has the least significant bit value zero.
                            newChildNode.DescID = newChildNode.DescID & 0x7ffffffffffffffe;

                            if (m_iScanType == 1)
                                FindRecord(newChildNode.DescID, 0);

                            // Entries with a DescID of zero or below, or one that TryGetValue
                            // cannot resolve, are skipped with no leaf read.
                            found = newChildNode.DescID > 0 ? TryGetValue(newChildNode.DescID, out descNodeObj) : false;

                            if (found)
                            {
                                p_contTblObj.SINodes.Add(newChildNode);

                                // The child block's bytes come from getBuffer using the resolved
                                // node's offset and size.
                                getBuffer(descNodeObj.Offset, (int)descNodeObj.Size, out blk);
                                BTreeIndexLeafNode descNode = (BTreeIndexLeafNode)descNodeObj;
                                // readSubnodeLeafBlock_Buffer sets blk to null through its ref
                                // parameter once it has parsed it.
                                readSubnodeLeafBlock_Buffer(ref blk, ref p_contTblObj);
                                blk = null;
                            }
                        }

                        blk = null;
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.Fatal(ex.Message);
                        m_objLogFile.Fatal(ex.StackTrace);
                    }
                }
                catch (Exception ex)
                {
                    m_objLogFile.Fatal(ex.Message);
                    m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            finally
            {
                if (null != binaryReader)
                {
                    binaryReader.Close();
                    binaryReader = null;
                }
                if (null != fileStream)
                {
                    fileStream.Close();
                    fileStream = null;
                }
                // The caller's buffer variable is set to null, as in the leaf reader.
                p_bytArrBuffer = null;
            }
        }

        /// <summary>
        /// Loads an item's data from a two-level block list whose bytes are in p_bytArrXXBlk.
        /// readXXBlockFromBuffer lists the first-level blocks and the total size; each one is
        /// copied with getBuffer and readXBlockFromBuffer appends its leaf blocks to DescIDNodes.
        /// The leaves are decrypted into ByteArrPages by the first leaf's encryption type, then
        /// readPageMetaData runs on every page and readMappingRecord decides the result. Returns
        /// false on an empty input, a count mismatch, an unknown encryption type or any caught
        /// exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readXXBlock_Buffer(
            ref byte[] p_bytArrXXBlk,
            ref int p_iMailItemType,
            ref BTreeIndexLeafNode p_IndexNodeObj,
            ref MessageItem p_contItemObj)
        {
            Boolean bmRetValue = false;
            if (null == p_bytArrXXBlk || 0 == p_bytArrXXBlk.Length) return bmRetValue;
            byte[] bytPage = null;
            BTreeIndexLeafNode ln;
            ArrayList list = null; //All xBlocks are placed in this list
            int iNumRec = 0; 
            int iTotalXBlkRead = 0;
            uint m_dwSeedResidual = 0;
            uint m_dwTotalUnEncryptedSeedResidual = 0;
            int encryptionType = 0;
            int childstart = 0;

            try
            {
                list = new ArrayList();

                // m_dwSeedResidual comes back holding the total data size, stored in Size below.
                if (readXXBlockFromBuffer(p_bytArrXXBlk, ref list, ref m_dwSeedResidual))
                {
                    p_contItemObj.Size = (int)m_dwSeedResidual;

                    // Only the caller's reference to the list bytes is cleared; later data comes
                    // through getBuffer.
                    p_bytArrXXBlk = null;

                    p_contItemObj.DescIDNodes = new ArrayList();

                    ln = null; iNumRec = 0; iTotalXBlkRead = 0;
                    m_dwTotalUnEncryptedSeedResidual = 0;

                    foreach (BTreeIndexLeafNode item in list)
                    {
                        getBuffer(item.Offset, (int)item.Size, out bytPage);
                        // iNumRec returns how many leaves this block holds. A block that fails to
                        // parse stops the loop, and the count check below then fails.
                        if (readXBlockFromBuffer(bytPage, ref p_contItemObj.DescIDNodes, ref iNumRec, ref m_dwSeedResidual, ref childstart))
                        {

                            iTotalXBlkRead += iNumRec;
                            m_dwTotalUnEncryptedSeedResidual += m_dwSeedResidual;
                        }
                        else
                        {
                            break;
                        }
                        bytPage = null;
                    }

                    // The number of leaves gathered must equal the sum of the counts reported; two
                    // blocks reporting 10 and 6 must yield 16 entries.
                    if ((null != p_contItemObj.DescIDNodes && p_contItemObj.DescIDNodes.Count != iTotalXBlkRead))
                        return false;

                    // The encryption type is read from the first leaf block alone and applied to
                    // all the leaves.
                    if (p_contItemObj.DescIDNodes != null && p_contItemObj.DescIDNodes.Count >= 1)
                    {
                        bytPage = null;
                        ln = null;
                        ln = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];
                        getBuffer(ln.Offset, (int)ln.Size, out bytPage);
                        getEncryptionType_Buffer(ref bytPage, ref encryptionType, ref ln);
                    }
                    else
                        return false;

                    // Only these six type values are handled; any other ends the read with false
                    // before any page is stored.
                    switch (encryptionType)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 8:
                        case 9:
                        case 10:
                            break;
                        default:
                            return false;
                    }

                    if (null == p_contItemObj.ByteArrPages)
                        p_contItemObj.ByteArrPages = new ArrayList();

                    if (iTotalXBlkRead == p_contItemObj.DescIDNodes.Count)
                    {
                        bytPage = null;
                        foreach (BTreeIndexLeafNode item in p_contItemObj.DescIDNodes)
                        {
                            getBuffer(item.Offset, (int)item.Size, out bytPage);

                            // Types 1 and 9 go through DecryptCompressibleBlk, types 2 and 10
                            // through DecryptStrongBlk keyed by the block ID, and 0 and 8 are
                            // stored as read.
                            switch (encryptionType)
                            {
                                case 1:
                                case 9:
                                    DecryptCompressibleBlk(ref bytPage, item.Size);
                                    break;
                                case 2:
                                case 10:
                                    DecryptStrongBlk((long)item.Id, (int)item.Size, ref bytPage);
                                    break;
                            }
                            // Pages are appended in DescIDNodes order, so page i matches leaf i
                            // for readPageMetaData.
                            p_contItemObj.ByteArrPages.Add(bytPage);
                            bytPage = null;

                        }                       
                    }

                    // If the page count differs from the leaf count, bmRetValue stays false.
                    if (p_contItemObj.ByteArrPages.Count == iTotalXBlkRead)
                    {
                        p_contItemObj.PDataPages = new ArrayList();
                        for (int i = 0; i < p_contItemObj.ByteArrPages.Count; i++)
                        {
                            // A failed page ends the read with false, as in readXXBlock, so
                            // readMappingRecord cannot set the result true again.
                            if (!readPageMetaData(i, ref p_contItemObj))
                                return false;
                        }

                        if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))
                            bmRetValue = false;
                        else
                            bmRetValue = true;
                    }

                }
                else bmRetValue = false;
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                bmRetValue = false;
            }
            finally
            {
                bytPage = null;
            }
            return bmRetValue;
        }

        /// <summary>
        /// Same work as readXXBlock_Buffer, read from the file through the shared m_fileStream and
        /// m_BinaryReader, whose position this method moves. The list block gives a count and total
        /// size followed by 8-byte block IDs. Each first-level block's header count is summed, and
        /// its 8-byte entries are resolved into DescIDNodes. The leaves are then decrypted through
        /// decryptNodePage, measured by readPageMetaData and passed to readMappingRecord. Returns
        /// true only when all these steps succeed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean readXXBlock(
            ref int p_iMailItemType,
            ref BTreeIndexLeafNode p_IndexNodeObj,
            ref MessageItem p_contItemObj)
        {
            BTreeIndexLeafNodeBase nln, nn;
            ArrayList bidBTreeIndexNodeLeafObjArr = null;
            ArrayList list = null;
            int iSigType = 0;
            int iNumRec = 0;
            int iNumDesNodes = 0;
            
            int iTotalXBlkRead = 0;
            uint m_dwSeedResidual = 0;
            uint m_dwTotalUnEncryptedSeedResidual = 0;
            long lDataNodeRead = 0;
            int encryptionType = 0;

            try
            {
                // The header is a 16-bit signature, a 16-bit entry count and a 32-bit total size,
                // which becomes Size.
                m_fileStream.Seek((long)p_IndexNodeObj.Offset, SeekOrigin.Begin);

                iSigType = m_BinaryReader.ReadInt16() & 0x0ffff;
                iNumRec = m_BinaryReader.ReadInt16() & 0x0ffff;
                m_dwSeedResidual = m_BinaryReader.ReadUInt32();
                p_contItemObj.Size = (int)m_dwSeedResidual;

                bidBTreeIndexNodeLeafObjArr = new ArrayList();

                // Entries start right after the 8-byte header.
                m_fileStream.Seek((long)p_IndexNodeObj.Offset + 8, SeekOrigin.Begin);

                //Each item in the IndexNodeLeaf is 8 bytes for Index 2 Database.
                for (iNumDesNodes = 0; iNumDesNodes < iNumRec && m_fileStream.Position + 8 < fileSize; iNumDesNodes++)
                {
                    lDataNodeRead = 0;
                    nln = new BTreeIndexLeafNode();
                    lDataNodeRead = m_BinaryReader.ReadInt64();
                    // The mask clears bit 0 and bit 63 of the block ID before the lookup.
                    lDataNodeRead &= 0x7ffffffffffffffe;
                    // The position is saved and restored before the next read, so the loop does
                    // not depend on where the lookups leave m_fileStream.
                    long position = m_fileStream.Position;

                    if (m_iScanType == 1)
                        SearchRecord(lDataNodeRead, m_BrefBlockBTreeRootNode);

                    // A zero ID or a failed lookup ends the loop early, and the count check below
                    // returns false.
                    if (lDataNodeRead > 0 && this.TryGetValue(lDataNodeRead, out nln))
                    {
                        bidBTreeIndexNodeLeafObjArr.Add(nln);
                    }
                    else
                    {
                        break;
                    }
                    m_fileStream.Position = position;
                }

                if (bidBTreeIndexNodeLeafObjArr != null && bidBTreeIndexNodeLeafObjArr.Count != iNumRec)
                    return false;


                p_contItemObj.DescIDNodes = new ArrayList();
                list = p_contItemObj.DescIDNodes;

                iTotalXBlkRead = 0;
                m_dwTotalUnEncryptedSeedResidual = 0;
                foreach (BTreeIndexLeafNode dataNodeObj in bidBTreeIndexNodeLeafObjArr)
                {
                    m_fileStream.Seek(dataNodeObj.Offset, SeekOrigin.Begin);

                    iSigType = m_BinaryReader.ReadInt16() & 0x0ffff;
                    iNumRec = m_BinaryReader.ReadInt16() & 0x0ffff;
                    m_dwSeedResidual = m_BinaryReader.ReadUInt32();
                    // Counts are summed before the encryption check, so a block skipped below
                    // still counts and leads to a false return at the list size check.
                    iTotalXBlkRead += iNumRec;
                    m_dwTotalUnEncryptedSeedResidual += m_dwSeedResidual;

                    nn = dataNodeObj;
                    BTreeIndexLeafNode item1 = (BTreeIndexLeafNode)nn;
                    if (!getEncryptionType(ref encryptionType, ref item1))
                        continue;

                    // Only a block whose type is INTERNAL_ENCRYPTED has its 8-byte entries read
                    // into DescIDNodes.
                    if (encryptionType == (int)(ENCRYPTED_DATA_BUF_TYPE.INTERNAL_ENCRYPTED))
                    {
                        m_fileStream.Seek(dataNodeObj.Offset + 8, SeekOrigin.Begin);
                        for (iNumDesNodes = 0; iNumDesNodes < iNumRec && m_fileStream.Position + 8 < fileSize; iNumDesNodes++)
                        {
                            lDataNodeRead = 0;
                            nln = new BTreeIndexLeafNode();
                            lDataNodeRead = m_BinaryReader.ReadInt64();
                            lDataNodeRead &= 0x7ffffffffffffffe;
                            long position = m_fileStream.Position;

                            if (m_iScanType == 1)
                                SearchRecord(lDataNodeRead, m_BrefBlockBTreeRootNode);

                            if (lDataNodeRead > 0 && this.TryGetValue(lDataNodeRead, out nln))
                            {
                                list.Add(nln);
                            }
                            else
                            {
                                break;
                            }
                            m_fileStream.Position = position;
                        }
                    }
                }

                // Every leaf counted in the block headers must have been resolved.
                if (list != null && list.Count != iTotalXBlkRead)
                    return false;

                if (list != null && list.Count >= 1)
                {
                    nln = (BTreeIndexLeafNode)list[0];
                    BTreeIndexLeafNode item1 = (BTreeIndexLeafNode)nln;
                    // As in the buffer version, the first leaf's encryption type stands for all of
                    // them.
                    getEncryptionType(ref encryptionType, ref item1);
                }
                else
                    return false;

                // Any type outside these six values ends the read with false.
                switch (encryptionType)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 8:
                    case 9:
                    case 10:
                        break;
                    default:
                        return false;
                }

                if (null == p_contItemObj.ByteArrPages)
                    p_contItemObj.ByteArrPages = new ArrayList();

                if (iTotalXBlkRead == list.Count)
                {
                    foreach (BTreeIndexLeafNode item in list)
                    {
                        // A page that cannot be decrypted stops the loop; the page count
                        // comparison below then decides the result.
                        if (!decryptNodePage(encryptionType, item, ref p_contItemObj))
                        {
                            break;
                        }
                    }
                }


                // Metadata is read only when every leaf has a page.
                if (p_contItemObj.ByteArrPages.Count == iTotalXBlkRead)
                {
                    p_contItemObj.PDataPages = new ArrayList();

                    for (int i = 0; i < p_contItemObj.ByteArrPages.Count; i++)
                    {
                        if (!readPageMetaData(i, ref p_contItemObj))
                            return false;
                    }

                    if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj))
                        return false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
                return false;
            }
            // Reached when the page count differs from the leaf count.
            return false;
        }



        #endregion //2013

    }
}
