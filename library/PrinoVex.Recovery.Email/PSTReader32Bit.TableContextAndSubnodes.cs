/*
 * Parses table-context and subnode structures from a 32-bit store file read by PSTReader32Bit.
 * readTableContext finds a node by descriptor ID, decrypts it, and walks its 0x7CEC-signed offset
 * table. It turns the column descriptors and row matrix into a DataTable of strings whose columns
 * are named by hex item type. The subnode readers parse leaf blocks of 12-byte entries and
 * intermediate blocks of 8-byte entries into MessageItem.SLNodes and SINodes, from a byte buffer,
 * a caller's BinaryReader or the shared m_fileStream and m_BinaryReader pair; intermediate readers
 * pass each child block to a leaf reader. readXXBlock_Buffer gathers the pages listed by a
 * two-level block, decrypts them with the method detected on the first page, and hands them to the
 * page and mapping readers.
 */
#region References
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Data;
using System.Runtime.CompilerServices;
#endregion

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit : PSTReaderManager
    {
        #region __private methods__
        /// <summary>
        /// Fills p_dataTable from the node named by childNode.DescID. It returns false when page
        /// decryption fails, when the buffer is under 8 bytes, when the offset table would run past
        /// 8192 bytes or the buffer, or when the row matrix reads short. If it completes without
        /// those failures it returns true with whatever table was built, which may be empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readTableContext(int p_iEncryption,
            SubnodeLeafEntry childNode, out DataTable p_dataTable)
        {
            int iRowStart = 0, iSig = 0, i7CEtrys = 0;
            byte[] bytArrTableContextBuffer = null;
            Stream stmTableContext = null;
            BinaryReader brTableContext = null;

            // Assigned first so the out parameter holds an empty table on every return path,
            // including the early false returns.
            p_dataTable = new DataTable();

            // In scan type 1, SearchRecord runs on the descriptor before the lookup below.
            if (1 == m_iScanType) SearchRecord(childNode.DescID, m_BrefBlockBTreeRootNode);

            BTreeIndexLeafNodeBase n_child;
            // A zero DescID or a failed lookup skips all parsing and falls through to return true
            // with the empty table.
            if (childNode.DescID > 0 && TryGetValue(childNode.DescID, out n_child))
            {
                bytArrTableContextBuffer = null;
                stmTableContext = null;
                brTableContext = null;

                BTreeIndexLeafNode indexNode = new BTreeIndexLeafNode(n_child, childNode.DescID);
                // decryptNodePageSimple fills the buffer with the node's bytes using
                // p_iEncryption; if it fails, the method returns false.
                if (!decryptNodePageSimple(p_iEncryption, indexNode, ref bytArrTableContextBuffer)) return false;
                
                stmTableContext = new MemoryStream(bytArrTableContextBuffer);
                brTableContext = new BinaryReader(stmTableContext);
                // The 8-byte header read next holds a 2-byte offset of the entry offset table, the
                // 2-byte signature, and a 4-byte reference that readRefValue later resolves to the
                // column header.
                if (bytArrTableContextBuffer.Length < 8) return false;
                iRowStart = brTableContext.ReadUInt16() & 0x0000FFFF;
                iSig = brTableContext.ReadUInt16() & 0x0000FFFF;
                i7CEtrys = brTableContext.ReadInt32();

                int iIndex = 0;
                // The offset table must start inside the first 8192 bytes and the signature must
                // be 0x7CEC; otherwise nothing is parsed and the empty table is returned with
                // true.
                if (iRowStart > 0 && iRowStart < 8192 && iSig == 0x7CEC)
                {
                    stmTableContext.Seek(iRowStart, SeekOrigin.Begin);

                    // The table starts with a 16-bit count n, and the loop below reads n+2 Int16
                    // offsets; entry i spans offset i to offset i+1. Example: iRowStart 1000 and
                    // count 5 give 7 offsets, so the check requires 1000+14 to be at most 8192 and
                    // 1016 to be at most the buffer length.
                    int number_of_entries = brTableContext.ReadInt16();
                    //The number of all Entries we find in this block.

                    if (iRowStart + (number_of_entries + 2) * 2 > 8192 || iRowStart + 2 + (number_of_entries + 2) * 2 > bytArrTableContextBuffer.Length) return false;

                    int idwEntry = 0;

                    // Offsets are stored boxed, so readers below unbox them with an (int) cast;
                    // they are read as signed 16-bit values.
                    ArrayList arrEntries = new ArrayList();
                    for (iIndex = 0; iIndex < number_of_entries + 2; iIndex++)
                    {
                        idwEntry = brTableContext.ReadInt16();
                        arrEntries.Add(idwEntry);
                    }
                    int _7Cptr_Or_TCOLDESCptr_start_level = 0, _7Cptr_Or_TCOLDESCptr_start_index = 0;

                    // readRefValue splits i7CEtrys into a level and an index. The reference is
                    // resolved only at level 0 with an index that has a following offset, which
                    // gives the start and end of the column header.
                    readRefValue(i7CEtrys, ref _7Cptr_Or_TCOLDESCptr_start_level, ref _7Cptr_Or_TCOLDESCptr_start_index);

                    int _7C_start = 0;
                    int _7C_end = 0;
                    int EntryDataLen = 0;

                    // The index must be below Count-1 so that index+1 is valid; with 7 offsets,
                    // indexes 0 to 5 qualify.
                    if (_7Cptr_Or_TCOLDESCptr_start_level == 0 && _7Cptr_Or_TCOLDESCptr_start_index >= 0 && _7Cptr_Or_TCOLDESCptr_start_index < arrEntries.Count - 1)
                    {
                        _7C_start = (int)arrEntries[_7Cptr_Or_TCOLDESCptr_start_index];
                        _7C_end = (int)arrEntries[_7Cptr_Or_TCOLDESCptr_start_index + 1];
                    }

                    // Column header layout: a signature byte, a column count, four 16-bit offsets
                    // in rgib, then three 32-bit fields. rgib[2] bounds column data offsets and
                    // rgib[3] is the row width used below.
                    MessageItem._7CHeader_Or_TCINFO _7C_TCINFO = new MessageItem._7CHeader_Or_TCINFO();
                    stmTableContext.Seek(_7C_start, SeekOrigin.Begin);
                    _7C_TCINFO.Signature = brTableContext.ReadByte(); //0x7C
                    _7C_TCINFO.ColsCount = brTableContext.ReadByte();
                    _7C_TCINFO.rgib = new Int16[4];
                    _7C_TCINFO.rgib[0] = brTableContext.ReadInt16();
                    _7C_TCINFO.rgib[1] = brTableContext.ReadInt16();
                    _7C_TCINFO.rgib[2] = brTableContext.ReadInt16();
                    _7C_TCINFO.rgib[3] = brTableContext.ReadInt16();
                    _7C_TCINFO.b5Offset_Or_HidRowIndex = brTableContext.ReadInt32();
                    _7C_TCINFO.Index2Offset_Or_HnidRows = brTableContext.ReadInt32();
                    _7C_TCINFO.unknown_Or_HidIndex = brTableContext.ReadInt32();

                    ArrayList _7CColArr = new ArrayList();

                    // Each column descriptor is 8 bytes: type, item id, data offset within a row,
                    // size and a CEB byte. Descriptors whose DataOffset exceeds rgib[2] are still
                    // read from the stream but are dropped, so the following descriptors stay
                    // aligned.
                    for (iIndex = 0; iIndex < _7C_TCINFO.ColsCount; iIndex++)
                    {
                        MessageItem._7CCol_Or_TCOLDESC _7CCol = new MessageItem._7CCol_Or_TCOLDESC();

                        _7CCol.RefType = brTableContext.ReadInt16();
                        _7CCol.ItemType = brTableContext.ReadInt16();
                        _7CCol.DataOffset = brTableContext.ReadInt16();
                        _7CCol.Size = brTableContext.ReadByte();
                        _7CCol.CEB = brTableContext.ReadByte();

                        if (_7CCol.DataOffset > _7C_TCINFO.rgib[2]) continue;

                        _7CColArr.Add(_7CCol);
                    }

                    int _7Cptr_Or_HNIDrows_start_level = 0, _7Cptr_Or_HNIDrows_start_index = 0;

                    // Index2Offset_Or_HnidRows is resolved the same way to locate the row matrix;
                    // its level is not checked here.
                    readRefValue(_7C_TCINFO.Index2Offset_Or_HnidRows, ref _7Cptr_Or_HNIDrows_start_level, ref _7Cptr_Or_HNIDrows_start_index);

                    _7C_start = 0;
                    _7C_end = 0;
                    EntryDataLen = 0;

                    // If the index is out of range, EntryDataLen stays 0, the matrix is empty and
                    // no rows are produced.
                    if (_7Cptr_Or_HNIDrows_start_index >= 0 && _7Cptr_Or_HNIDrows_start_index < arrEntries.Count - 1)
                    {
                        _7C_start = (int)arrEntries[_7Cptr_Or_HNIDrows_start_index];

                        _7C_end = (int)arrEntries[_7Cptr_Or_HNIDrows_start_index + 1];

                        EntryDataLen = _7C_end - _7C_start;
                    }

                    byte[] bytArr7CMatrix = null;
                    stmTableContext.Seek(_7C_start, SeekOrigin.Begin);
                    bytArr7CMatrix = brTableContext.ReadBytes(EntryDataLen);

                    // ReadBytes returns fewer bytes at the end of the stream, and a short matrix
                    // fails the method.
                    if (bytArr7CMatrix.Length != EntryDataLen && EntryDataLen > 0) return false;

                    Stream stm7 = null;
                    BinaryReader bin7 = null;

                    stm7 = new MemoryStream(bytArr7CMatrix);
                    bin7 = new BinaryReader(stm7);

                    // Row count is matrix length divided by row width rgib[3]. For example, a
                    // 120-byte matrix with 40-byte rows gives 3 rows; leftover bytes are ignored,
                    // and a width of 0 gives no rows.
                    int iNofNodes = _7C_TCINFO.rgib[3] > 0 ? EntryDataLen / _7C_TCINFO.rgib[3] : 0;
                    int iTemp = 0;

                    ArrayList _2DArr = new ArrayList();

                    // Builds _2DArr as a list of rows, each a list of _7CDataElement values in
                    // column order.
                    for (int index = 0; index < iNofNodes; index++)
                    {
                        ArrayList arrRowData = new ArrayList();

                        for (int i = 0; i < _7CColArr.Count; i++)
                        {
                            MessageItem._7CCol_Or_TCOLDESC _7CCol = (MessageItem._7CCol_Or_TCOLDESC)_7CColArr[i];

                            // The cell position is the column offset plus the row index times the
                            // row width; for example, DataOffset 8 in row 2 with 40-byte rows
                            // seeks to 88.
                            stm7.Seek(_7CCol.DataOffset + (index * _7C_TCINFO.rgib[3]), SeekOrigin.Begin); //Input offset of the Data.

                            MessageItem._7CDataElement _7CDataElement = new MessageItem._7CDataElement();

                            _7CDataElement.RefType = _7CCol.RefType;

                            _7CDataElement.ItemType = _7CCol.ItemType;

                            // Types matched by neither branch below keep this empty array.
                            _7CDataElement.Data = new byte[] { };

                            // Columns with zero size add no element to the row, so that cell stays
                            // unset in the DataTable.
                            if (_7CCol.Size <= 0) continue;

                            // For these types the cell holds a 32-bit reference, not the value. If
                            // it resolves to level 0 and an index above 0 with a following offset,
                            // Data is replaced by the bytes between that offset pair in the node
                            // buffer; otherwise the raw cell bytes are kept.
                            if (_7CDataElement.RefType == 0x0D || _7CDataElement.RefType == 0x1E || _7CDataElement.RefType == 0x1F || _7CDataElement.RefType == 0x048 || _7CDataElement.RefType == 0x102 || _7CDataElement.RefType == 0x1003 || _7CDataElement.RefType == 0x1006 || _7CDataElement.RefType == 0x101E || _7CDataElement.RefType == 0x1102)
                            {
                                int _7C_ptr_start_level = 0, _7C_ptr_start_index = 0;

                                _7CDataElement.Data = bin7.ReadBytes(_7CCol.Size);

                                iTemp = BitConverter.ToInt32(_7CDataElement.Data, 0);

                                readRefValue(iTemp, ref _7C_ptr_start_level, ref _7C_ptr_start_index);

                                if (_7C_ptr_start_level == 0 && _7C_ptr_start_index > 0 && _7C_ptr_start_index < arrEntries.Count - 1)
                                {
                                    _7C_start = (int)arrEntries[_7C_ptr_start_index];

                                    _7C_end = (int)arrEntries[_7C_ptr_start_index + 1];

                                    EntryDataLen = _7C_end - _7C_start;

                                    // Reads from the node buffer, not the row matrix; the matrix
                                    // stream is positioned again by the Seek at the start of the
                                    // next cell.
                                    stmTableContext.Seek(_7C_start, SeekOrigin.Begin);
                                    _7CDataElement.Data = brTableContext.ReadBytes(EntryDataLen);
                                }
                            }
                            else if (_7CDataElement.RefType == 0x02 || _7CDataElement.RefType == 0x03 || _7CDataElement.RefType == 0x04 ||
                                _7CDataElement.RefType == 0x05 || _7CDataElement.RefType == 0x06 || _7CDataElement.RefType == 0x07 ||
                                _7CDataElement.RefType == 0x0A || _7CDataElement.RefType == 0x0B || _7CDataElement.RefType == 0x14 ||
                                _7CDataElement.RefType == 0x40)
                            {
                                // Fixed-size types are copied as stored in the row. Only a cell
                                // wider than 8 bytes is taken as a reference and resolved the same
                                // way as above.
                                _7CDataElement.Data = bin7.ReadBytes(_7CCol.Size);

                                if (_7CCol.Size > 8)
                                {
                                    int _7C_ptr_start_level = 0, _7C_ptr_start_index = 0;

                                    iTemp = BitConverter.ToInt32(_7CDataElement.Data, 0);

                                    readRefValue(iTemp, ref _7C_ptr_start_level, ref _7C_ptr_start_index);

                                    if (_7C_ptr_start_level == 0 && _7C_ptr_start_index > 0 && _7C_ptr_start_index < arrEntries.Count - 1)
                                    {
                                        _7C_start = (int)arrEntries[_7C_ptr_start_index];

                                        _7C_end = (int)arrEntries[_7C_ptr_start_index + 1];

                                        EntryDataLen = _7C_end - _7C_start;

                                        stmTableContext.Seek(_7C_start, SeekOrigin.Begin);
                                        _7CDataElement.Data = brTableContext.ReadBytes(EntryDataLen);
                                    }
                                }
                            }

                            // Elements are added in column order. Zero-size columns leave gaps,
                            // which the name-based assignment below tolerates.
                            arrRowData.Add(_7CDataElement);
                        }

                        _2DArr.Add(arrRowData);
                    }

                    #region generic database

                    // An exception while filling stops the fill and is caught below; rows added
                    // before it stay in the table and the method still returns true. Duplicate
                    // item types make Columns.Add throw, which leaves a table with no rows.
                    try
                    {
                        // Recreated so the table holds only the columns of this node.
                        p_dataTable = new DataTable();

                        foreach (MessageItem._7CCol_Or_TCOLDESC _7CCol in _7CColArr)
                        {
                            // Columns are untyped and named by the item type in lowercase hex, so
                            // ItemType 0x3001 becomes "3001"; cells are looked up by the same
                            // name.
                            p_dataTable.Columns.Add(_7CCol.ItemType.ToString("x"));
                        }

                        foreach (ArrayList arrRowData in _2DArr)
                        {
                            // Every value is stored in its string form. Types with no branch
                            // below, such as 0x0D and 0x1003, leave the cell as DBNull.
                            DataRow row = p_dataTable.NewRow();
                            foreach (MessageItem._7CDataElement _7CDataElement in arrRowData)
                            {
                                string strTemp = string.Empty;

                                int _7C_ptr_start_level, _7C_ptr_start_index;

                                _7C_ptr_start_level = _7C_ptr_start_index = 0;

                                string strColName = _7CDataElement.ItemType.ToString("x");

                                if (_7CDataElement.RefType == 0x02)
                                {
                                    // Only the first 2 bytes are interpreted, even though Size
                                    // bytes were copied.
                                    int _iTemp = BitConverter.ToInt16(_7CDataElement.Data, 0);
                                    row[strColName] = _iTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x03)
                                {
                                    int _iTemp = BitConverter.ToInt32(_7CDataElement.Data, 0);
                                    row[strColName] = _iTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x04)
                                {
                                    float _fTemp = BitConverter.ToSingle(_7CDataElement.Data, 0);
                                    row[strColName] = _fTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x05)
                                {
                                    double _fTemp = BitConverter.ToDouble(_7CDataElement.Data, 0);
                                    row[strColName] = _fTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x06)
                                {
                                    long _lTemp = BitConverter.ToInt64(_7CDataElement.Data, 0);
                                    row[strColName] = _lTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x07)
                                {
                                    // The 64-bit value is a FILETIME count of 100-nanosecond ticks
                                    // since 1601 UTC; FromFileTime converts it to local time
                                    // before formatting.
                                    DateTime _dtTemp = DateTime.FromFileTime(BitConverter.ToInt64(_7CDataElement.Data, 0));
                                    row[strColName] = _dtTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x0A)
                                {
                                    int _iTemp = BitConverter.ToInt32(_7CDataElement.Data, 0);
                                    row[strColName] = _iTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x0B)
                                {
                                    // ToBoolean reads only the first byte, and any nonzero byte is
                                    // written as "1".
                                    if (BitConverter.ToBoolean(_7CDataElement.Data, 0)) row[strColName] = "1"; else row[strColName] = "0";
                                }
                                else if (_7CDataElement.RefType == 0x14)
                                {
                                    row[strColName] = BitConverter.ToUInt64(_7CDataElement.Data, 0).ToString();
                                }
                                else if (_7CDataElement.RefType == 0x40)
                                {
                                    // Same conversion as type 0x07.
                                    DateTime _dtTemp = DateTime.FromFileTime(BitConverter.ToInt64(_7CDataElement.Data, 0));
                                    row[strColName] = _dtTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x1E)
                                {
                                    // Converting from ISO-8859-1 to UTF-8 and then decoding gives
                                    // the same characters as decoding the bytes as ISO-8859-1
                                    // directly.
                                    strTemp = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, _7CDataElement.Data));

                                    row[strColName] = strTemp;
                                }
                                else if (_7CDataElement.RefType == 0x1F)
                                {
                                    strTemp =
                                        Encoding.Unicode.GetString(_7CDataElement.Data);

                                    row[strColName] = strTemp;
                                }
                                else if (_7CDataElement.RefType == 0x48)
                                {
                                    // Guid needs exactly 16 bytes. Here continue skips only this
                                    // cell, which stays DBNull.
                                    if (_7CDataElement.Data.Length != 16) continue;
                                    Guid _gTemp = new Guid(_7CDataElement.Data);
                                    row[strColName] = _gTemp.ToString();
                                }
                                else if (_7CDataElement.RefType == 0x102)
                                {
                                    StringBuilder sb;

                                    // hexBytesToString renders the whole array, and the resulting
                                    // StringBuilder is stored in the cell.
                                    hexBytesToString(_7CDataElement.Data, 0, (int)_7CDataElement.Data.Length, out sb);

                                    row[strColName] = sb;
                                }
                            }
                            p_dataTable.Rows.Add(row);
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    #endregion
                }
            }
            return true;
        }

        /// <summary>
        /// Parses a subnode leaf block held in memory: a 4-byte header with the entry count, then
        /// 12-byte entries of id, descriptor ID and list ID. Each entry whose IDs resolve is
        /// appended to p_contTblObj.SLNodes. Exceptions are logged as errors and both streams are
        /// closed in finally. This overload leaves FileOffset unset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock_buffer(ref byte[] p_bytArrBuffer
            , ref MessageItem p_contTblObj)
        {
            // A null or empty buffer returns at once and does not even create SLNodes.
            if (p_bytArrBuffer == null || 0 == p_bytArrBuffer.Length) return;

            MemoryStream _memory = null;
            BinaryReader _reader = null;

            try
            {
                _memory = new MemoryStream(p_bytArrBuffer);
                _reader = new BinaryReader(_memory);

                // attributes for the overall leaf block
                int wSig = _reader.ReadInt16() & 0x0000FFFF;
                // The first word is the signature and the second is the entry count, masked to the
                // unsigned range 0 to 65535.
                int wEntryCount = _reader.ReadInt16() & 0x0000FFFF;

                int iEntryIdx = 0;
                BTreeIndexLeafNodeBase node1 = null;
                BTreeIndexLeafNodeBase node2 = null;

                // SLNodes is shared with the other readers, so entries accumulate across calls
                // instead of being reset.
                if (p_contTblObj.SLNodes == null) p_contTblObj.SLNodes = new ArrayList();
                
                bool bool1 = false;
                bool bool2 = false;

                // The loop stops at the declared count or when fewer than 12 bytes remain, so a
                // truncated block yields only its complete entries; a 28-byte buffer holds the
                // header and two entries.
                for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
                /* process each sub node */
                    (_memory.Position + 12) <= _memory.Length; iEntryIdx++)
                {
                    SubnodeLeafEntry node = default(SubnodeLeafEntry);
                    // int & uint promotes to long, so each ID becomes its unsigned value; a stored
                    // -2 becomes 4294967294.
                    node.Id = _reader.ReadInt32() & 0xFFFFFFFF;
                    node.DescID = _reader.ReadInt32() & 0xFFFFFFFF;
                    node.ListID = _reader.ReadInt32() & 0xFFFFFFFF;

                    // The lowest bit is cleared before lookup; 0x25 becomes 0x24, so IDs that
                    // differ only in that bit resolve to the same node.
                    node.DescID = node.DescID & 0xFFFFFFFE;
                    node.ListID = node.ListID & 0xFFFFFFFE;

                    if (1 == m_iScanType)
                    {
                        // In scan type 1, FindRecord receives both IDs before the lookups.
                        FindRecord(node.DescID, node.ListID);
                    }

                    // An entry is kept only when its DescID is nonzero and found, and its ListID
                    // is either zero or also found; a zero ListID counts as satisfied.
                    bool1 = node.DescID > 0 ? TryGetValue(node.DescID, out node1) : false;
                    bool2 = node.ListID != 0 ? TryGetValue(node.ListID, out node2) : true;

                    if (bool1 && bool2)
                    {
                        /* collect this node */
                        p_contTblObj.SLNodes.Add(node);
                    }
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error(e.Message);
                m_objLogFile.Error(e.StackTrace);
            }
            finally
            {
                if (null != _reader)
                {
                    _reader.Close();
                    _reader = null;
                }
                if (null != _memory)
                {
                    _memory.Close();
                    _memory = null;
                }
            }
        }

        /// <summary>
        /// Same parsing as the buffer overload, but it reads from the caller's reader at its
        /// current position and bounds entries by that stream's length. It neither closes nor
        /// rewinds the reader, so the caller owns it and its final position.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock_buffer(BinaryReader p_BinaryReader
            , ref MessageItem p_contTblObj)
        {
            // A null reader returns without creating SLNodes.
            if (null == p_BinaryReader) return;
            try
            {                

                // attributes for the overall leaf block
                int wSig = p_BinaryReader.ReadInt16() & 0x0000FFFF;
                int wEntryCount = p_BinaryReader.ReadInt16() & 0x0000FFFF;

                int iEntryIdx = 0;
                BTreeIndexLeafNodeBase node1 = null;
                BTreeIndexLeafNodeBase node2 = null;

                if (p_contTblObj.SLNodes == null) p_contTblObj.SLNodes = new ArrayList();

                bool bool1 = false;
                bool bool2 = false;

                for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
                /* process each sub node */
                    (p_BinaryReader.BaseStream.Position + 12) <= p_BinaryReader.BaseStream.Length; iEntryIdx++)
                {
                    SubnodeLeafEntry node = default(SubnodeLeafEntry);
                    node.Id = p_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                    node.DescID = p_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                    node.ListID = p_BinaryReader.ReadInt32() & 0xFFFFFFFF;

                    node.DescID = node.DescID & 0xFFFFFFFE;
                    node.ListID = node.ListID & 0xFFFFFFFE;

                    if (1 == m_iScanType)
                    {
                        FindRecord(node.DescID, node.ListID);
                    }

                    bool1 = node.DescID > 0 ? TryGetValue(node.DescID, out node1) : false;
                    bool2 = node.ListID != 0 ? TryGetValue(node.ListID, out node2) : true;

                    if (bool1 && bool2)
                    {
                        p_contTblObj.SLNodes.Add(node);
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged as errors and not rethrown, so entries added before the
                // failure remain in SLNodes.
                m_objLogFile.Error(e.Message);
                m_objLogFile.Error(e.StackTrace);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Reads a leaf block from the shared m_fileStream through m_BinaryReader at
        /// p_LIDNode.Offset. When no file stream is open, it reads instead from a copy fetched with
        /// getBuffer. Unlike the buffer overloads, it records each entry's absolute FileOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeLeafBlock(
            ref BTreeIndexLeafNode p_LIDNode
            , ref MessageItem p_contTblObj)
        {
            byte[] bytArrBuffer = null;
            MemoryStream _memory = null;
            BinaryReader _reader = null;

            int wSig = 0;
            int wEntryCount = 0;

            if (null != m_fileStream)
            {
                // points to the start of the data in p_LIDNode
                m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);

                // attributes for the overall leaf block
                wSig = m_BinaryReader.ReadInt16() & 0x0000FFFF;
                wEntryCount = m_BinaryReader.ReadInt16() & 0x0000FFFF;
            }
            else
            {
                // In buffer mode the whole block of p_LIDNode.Size bytes is copied, and positions
                // within it start at 0.
                this.getBuffer(p_LIDNode.Offset, p_LIDNode.Size, out bytArrBuffer);

                _memory = new MemoryStream(bytArrBuffer);
                _reader = new BinaryReader(_memory);

                wSig = _reader.ReadInt16() & 0x0000FFFF;
                wEntryCount = _reader.ReadInt16() & 0x0000FFFF;
            }


            int iEntryIdx = 0;
            BTreeIndexLeafNodeBase node1 = null;
            BTreeIndexLeafNodeBase node2 = null;

            if (p_contTblObj.SLNodes == null) p_contTblObj.SLNodes = new ArrayList();

            ArrayList _SLNodes = p_contTblObj.SLNodes;

            bool bool1 = false;
            bool bool2 = false;

            // iH is the position of the next entry: the block offset plus the 4-byte header in
            // file mode, or 4 in buffer mode.
            long iH = p_LIDNode.Offset + 4;

            if (null == m_fileStream) iH = 4;

            // In file mode an entry must end strictly before fileSize; in buffer mode it may end
            // exactly at the buffer end.
            for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
            /* last 12 bytes reserved padding (p_sibstream long) */
                (null != m_fileStream ? (iH + 12) < fileSize : (iH + 12) <= _memory.Length); iEntryIdx++)
            {
                // Seeking to iH on every pass means the entry position does not depend on where
                // the stream was left by the previous iteration's calls.
                if (null != m_fileStream)
                {
                    m_fileStream.Seek(iH, SeekOrigin.Begin);
                }
                else
                {
                    _memory.Seek(iH, SeekOrigin.Begin);
                }

                SubnodeLeafEntry node = default(SubnodeLeafEntry);

                if (null == m_fileStream)
                {
                    // FileOffset is absolute in both modes; block offset 4096 and buffer position
                    // 4 give 4100, the same value file mode reads from Position.
                    node.FileOffset = _memory.Position + p_LIDNode.Offset;

                    node.Id = _reader.ReadInt32() & 0xFFFFFFFF;
                    node.DescID = _reader.ReadInt32() & 0xFFFFFFFF;
                    node.ListID = _reader.ReadInt32() & 0xFFFFFFFF;
                }
                else
                {
                    node.FileOffset = m_fileStream.Position;

                    node.Id = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                    node.DescID = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                    node.ListID = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                }

                node.DescID = node.DescID & 0xFFFFFFFE;
                node.ListID = node.ListID & 0xFFFFFFFE;

                // iH advances by the 12-byte entry size whether or not the entry is kept.
                iH += 12;

                if (1 == m_iScanType)
                {
                    FindRecord(node.DescID, node.ListID);
                }
                
                bool1 = node.DescID > 0 ? TryGetValue(node.DescID, out node1) : false;
                bool2 = node.ListID != 0 ? TryGetValue(node.ListID, out node2) : true;

                if (bool1 && bool2)
                {
                    _SLNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Parses an intermediate subnode block from a buffer: 8-byte entries of id and descriptor
        /// ID after a 4-byte header. Each resolved entry is appended to SINodes. The child block it
        /// points to is fetched with getBuffer and parsed as a leaf block into SLNodes, so one call
        /// fills both lists. Exceptions are logged as fatal and the streams are closed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock_buffer(ref byte[] p_bytArrBuffer
            , ref BTreeIndexLeafNode p_LIDNode
            , ref MessageItem p_contTblObj)
        {
            MemoryStream _memory = null;
            BinaryReader _reader = null;

            try
            {
                // points to the start of the data in p_LIDNode
                _memory = new MemoryStream(p_bytArrBuffer);
                _reader = new BinaryReader(_memory);

                // attributes for the overall Intermediate block
                int wSig = _reader.ReadInt16() & 0x0000FFFF;
                int wEntryCount = _reader.ReadInt16() & 0x0000FFFF;

                int iEntryIdx = 0;
                BTreeIndexLeafNodeBase node = null;

                if (p_contTblObj.SINodes == null) p_contTblObj.SINodes = new ArrayList();
                
                bool bool1 = false;
                byte[] bytArrBuffer1 = null;

                for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
                /* last 4 bytes reserved padding (p_sibstream long) */
                    (_memory.Position + 8) <= _memory.Length; iEntryIdx++)
                {
                    SubnodeIntermediateEntry thisNode;

                    // FileOffset is stored as an absolute file position by adding the block
                    // offset back onto the buffer position.
                    thisNode.FileOffset = _memory.Position + p_LIDNode.Offset;

                    thisNode.Id = _reader.ReadInt32() & 0xFFFFFFFF;
                    thisNode.DescID = _reader.ReadInt32() & 0xFFFFFFFF;

                    // The lowest bit is cleared here in the same way as for leaf entries.
                    thisNode.DescID = thisNode.DescID & 0xFFFFFFFE;

                    if (1 == m_iScanType)
                    {
                        // FindRecord gets 0 as the second ID because intermediate entries carry no
                        // list ID.
                        FindRecord(thisNode.DescID, 0);
                    }

                    bool1 = thisNode.DescID > 0 ? TryGetValue(thisNode.DescID, out node) : false;

                    if (bool1)
                    {
                        // The intermediate entry is recorded before its leaves are parsed, so
                        // SINodes follows block order and SLNodes holds the leaves of all children
                        // in sequence.
                        p_contTblObj.SINodes.Add(thisNode);

                        this.getBuffer(node.Offset, node.Size, out bytArrBuffer1);

                        BTreeIndexLeafNode leafNode_subChild1 = (BTreeIndexLeafNode)node;

                        readSubnodeLeafBlock_buffer(ref bytArrBuffer1, ref p_contTblObj);
                        bytArrBuffer1 = null;
                    }
                }
                bytArrBuffer1 = null;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
            }
            finally
            {
                if (null != _reader)
                {
                    _reader.Close();
                    _reader = null;
                }
                if (null != _memory)
                {
                    _memory.Close();
                    _memory = null;
                }
            }
        }

        /// <summary>
        /// Same as the buffer overload, but it reads from the caller's reader. FileOffset adds
        /// p_LIDNode.Offset to the reader's position. p_BinaryReader must not be null, because the
        /// finally block dereferences it even when the try fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock_buffer(BinaryReader p_BinaryReader
            , ref BTreeIndexLeafNode p_LIDNode
            , ref MessageItem p_contTblObj)
        {
            try
            {
                int wSig = p_BinaryReader.ReadInt16() & 0x0000FFFF;
                int wEntryCount = p_BinaryReader.ReadInt16() & 0x0000FFFF;

                int iEntryIdx = 0;
                BTreeIndexLeafNodeBase node = null;

                if (p_contTblObj.SINodes == null) p_contTblObj.SINodes = new ArrayList();

                bool bool1 = false;
                byte[] bytArrBuffer1 = null;

                for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
                /* last 4 bytes reserved padding (p_sibstream long) */
                    (p_BinaryReader.BaseStream.Position + 8) <= p_BinaryReader.BaseStream.Length; iEntryIdx++)
                {
                    SubnodeIntermediateEntry thisNode;

                    thisNode.FileOffset = p_BinaryReader.BaseStream.Position + p_LIDNode.Offset;

                    thisNode.Id = p_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                    thisNode.DescID = p_BinaryReader.ReadInt32() & 0xFFFFFFFF;

                    thisNode.DescID = thisNode.DescID & 0xFFFFFFFE;

                    if (1 == m_iScanType)
                    {
                        FindRecord(thisNode.DescID, 0);
                    }

                    bool1 = thisNode.DescID > 0 ? TryGetValue(thisNode.DescID, out node) : false;

                    if (bool1)
                    {
                        p_contTblObj.SINodes.Add(thisNode);

                        getBuffer(node.Offset, node.Size, out bytArrBuffer1);

                        BTreeIndexLeafNode leafNode_subChild1 = (BTreeIndexLeafNode)node;

                        readSubnodeLeafBlock_buffer(ref bytArrBuffer1, ref p_contTblObj);
                        bytArrBuffer1 = null;
                    }
                }
                bytArrBuffer1 = null;
            }
            catch (Exception e)
            {
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
            }
            finally
            {
                // Rewinds the caller's stream to 0 on every exit, so the caller can reread it from
                // the start but loses its previous position.
                p_BinaryReader.BaseStream.Position = 0;
            }
        }

        /// <summary>
        /// Reads an intermediate block directly from m_fileStream and parses each child with the
        /// file-based readSubnodeLeafBlock. m_fileStream must be non-null, since there is no buffer
        /// fallback here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readSubnodeIntermediateBlock(
            ref BTreeIndexLeafNode p_LIDNode
            , ref MessageItem p_contTblObj)
        {
            // points to the start of the data in p_LIDNode
            m_fileStream.Seek(p_LIDNode.Offset, SeekOrigin.Begin);

            // attributes for the overall Intermediate block
            int wSig = m_BinaryReader.ReadInt16() & 0x0000FFFF;
            int wEntryCount = m_BinaryReader.ReadInt16() & 0x0000FFFF;

            int iEntryIdx = 0;
            BTreeIndexLeafNodeBase node = null;

            if (p_contTblObj.SINodes == null) p_contTblObj.SINodes = new ArrayList();

            ArrayList _SINodes = p_contTblObj.SINodes;

            bool bool1 = false;

            // iH tracks the next 8-byte entry as an absolute file position, starting just after
            // the 4-byte header.
            long iH = p_LIDNode.Offset + 4;

            for (iEntryIdx = 0; iEntryIdx < wEntryCount &&
            /* last 4 bytes reserved padding (p_sibstream long) */
                (iH + 8) < fileSize; iEntryIdx++)
            {
                // The seek is needed on every pass because readSubnodeLeafBlock moves m_fileStream
                // to the child block; without it the next entry would be read from the child's
                // data.
                m_fileStream.Seek(iH, SeekOrigin.Begin);

                SubnodeIntermediateEntry thisNode;

                thisNode.FileOffset = m_fileStream.Position;

                thisNode.Id = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                thisNode.DescID = m_BinaryReader.ReadInt32() & 0xFFFFFFFF;
                thisNode.DescID = thisNode.DescID & 0xFFFFFFFE;

                iH += 8;

                if (1 == m_iScanType)
                {
                    // In scan type 1 this reader calls SearchRecord with the root node, while the
                    // buffer overloads call FindRecord.
                    SearchRecord(thisNode.DescID, m_BrefBlockBTreeRootNode);
                }

                bool1 = thisNode.DescID > 0 ? TryGetValue(thisNode.DescID, out node) : false;

                if (bool1)
                {
                    _SINodes.Add(thisNode);

                    // If the found node has a different runtime type, the cast throws
                    // InvalidCastException, which this method does not catch.
                    BTreeIndexLeafNode leafNode_subChild = (BTreeIndexLeafNode)node;
                    readSubnodeLeafBlock(ref leafNode_subChild, ref p_contTblObj);
                }
            }
        }
        
        /// <summary>
        /// Loads the data pages of a two-level block list. readXXBlockFromBuffer yields the child
        /// block nodes and the total size, and each child is parsed by readXBlockFromBuffer into
        /// DescIDNodes. The pages are then fetched, decrypted and passed to readPageMetaData and
        /// readMappingRecord. Returns true only when the page counts agree and readMappingRecord
        /// succeeds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readXXBlock_Buffer(ref byte[] p_bytArrXXBlk, ref int p_iMailItemType
            , ref BTreeIndexLeafNode p_IndexNodeObj, ref MessageItem p_contItemObj)
        {
            bool retVal = false;

            if (p_bytArrXXBlk == null || p_bytArrXXBlk.Length == 0) return retVal;

            byte[] bytArrtemp = null;
            BTreeIndexLeafNode BTforchildNode;

            ArrayList arrTemp = null;

            int _numPages = 0;
            int iPageCount = 0;
            uint _cbData = 0;
            uint _cbDataTotal = 0;
            int _bCryptMethod = 0;

            try
            {
                arrTemp = new ArrayList(); // To hold child Btree nodes temporarily

                if (readXXBlockFromBuffer(p_bytArrXXBlk, ref arrTemp, ref _cbData))
                {
                    // read intermediate block to find _cbData, cEnt & rgbid[]

                    p_contItemObj.Size = (int)_cbData; // Important as this value is used while Encrypting/Decrypting

                    // Because the array is passed by ref, this also clears the caller's variable
                    // once the top block has been parsed.
                    p_bytArrXXBlk = null;

                    // DescIDNodes is replaced, so pages from any earlier call are dropped; each
                    // readXBlockFromBuffer call appends to it.
                    p_contItemObj.DescIDNodes = new ArrayList();

                    iPageCount = 0;

                    _cbDataTotal = 0;

                    int iDataOpt = 0;

                    foreach (BTreeIndexLeafNode node in arrTemp)
                    {
                        // read leaf block
                        this.getBuffer(node.Offset, node.Size, out bytArrtemp);

                        // _numPages and _cbData are overwritten by each child, and the page counts
                        // are summed; children with 3 and 4 pages give iPageCount 7. The first
                        // child that fails to parse stops the loop, and the counts from earlier
                        // children are kept.
                        if (readXBlockFromBuffer(bytArrtemp, ref p_contItemObj.DescIDNodes
                                , ref _numPages, ref _cbData, ref iDataOpt))
                        {
                            iPageCount += _numPages;
                            _cbDataTotal += _cbData;
                        }
                        else
                        {
                            break;
                        }
                        bytArrtemp = null;
                    }

                    // DescIDNodes must hold exactly iPageCount nodes. A mismatch, or an empty
                    // list, leaves the result false.
                    if (p_contItemObj.DescIDNodes != null && p_contItemObj.DescIDNodes.Count != iPageCount) retVal = false;
                    else if (p_contItemObj.DescIDNodes != null && p_contItemObj.DescIDNodes.Count >= 1)
                    {
                        // to find the block type, compressible or encrypted, use the first block offset.
                        bytArrtemp = null;
                        BTforchildNode = (BTreeIndexLeafNode)p_contItemObj.DescIDNodes[0];
                        this.getBuffer(BTforchildNode.Offset, BTforchildNode.Size, out bytArrtemp);
                        // Only the first page's bytes are inspected, and the detected method is
                        // applied to every page.
                        this.getEncryptionType_Buffer(ref bytArrtemp, ref _bCryptMethod, ref BTforchildNode);

                        // Any method outside these six fails the call. None and Altware32Bit pass
                        // this check but have no case in the switch below, so their pages are kept
                        // as read.
                        if (_bCryptMethod != (int)mEncryptionType.CompressibleBlock
                            && _bCryptMethod != (int)mEncryptionType.StrongEncryption
                            && _bCryptMethod != (int)mEncryptionType.None
                            && _bCryptMethod != (int)mEncryptionType.SearayStreamBaseEncrypion
                            && _bCryptMethod != (int)mEncryptionType.SearayStreamBaseEncrypionStrong
                            && _bCryptMethod != (int)mEncryptionType.Altware32Bit) retVal = false;
                        else
                        {
                            // ByteArrPages is created only if absent, and pages are appended to
                            // it.
                            if (p_contItemObj.ByteArrPages == null) p_contItemObj.ByteArrPages = new ArrayList();

                            if (iPageCount == p_contItemObj.DescIDNodes.Count)
                            {
                                bytArrtemp = null;
                                // read each page sequencely in intermediate block
                                foreach (BTreeIndexLeafNode nPage in p_contItemObj.DescIDNodes)
                                {
                                    this.getBuffer(nPage.Offset, nPage.Size, out bytArrtemp);

                                    // Compressible types are decoded with the page size; strong
                                    // types also need the page Id.
                                    switch (_bCryptMethod)
                                    {
                                        case (int)mEncryptionType.CompressibleBlock:
                                        case (int)mEncryptionType.SearayStreamBaseEncrypion:
                                            DecryptCompressibleBlk(ref bytArrtemp, nPage.Size);
                                            break;
                                        case (int)mEncryptionType.StrongEncryption:
                                        case (int)mEncryptionType.SearayStreamBaseEncrypionStrong:
                                            DecryptStrongBlk(nPage.Id, nPage.Size, ref bytArrtemp);
                                            break;
                                    }
                                    p_contItemObj.ByteArrPages.Add(bytArrtemp);

                                    bytArrtemp = null;
                                }
                            }
                            // Metadata and the mapping record are read only when ByteArrPages
                            // holds exactly iPageCount pages; otherwise retVal stays false.
                            if (iPageCount == p_contItemObj.ByteArrPages.Count)
                            {
                                p_contItemObj.PDataPages = new ArrayList();

                                for (int iIndex = 0; iIndex < p_contItemObj.ByteArrPages.Count; iIndex++)
                                {
                                    // readPageMetaData is called for each page index in order, and
                                    // the first failure returns false immediately.
                                    if (!readPageMetaData(iIndex, ref p_contItemObj)) return false;
                                }

                                // readMappingRecord receives p_iMailItemType by ref, and its
                                // result decides the return value.
                                if (!readMappingRecord(ref p_iMailItemType, ref p_contItemObj)) retVal = false;
                                else retVal = true;
                            }
                        }
                    }
                    else retVal = false;
                }
            }
            catch (Exception e)
            {                
                // Exceptions from any step are logged as fatal and make the result false.
                m_objLogFile.Fatal(e.Message);
                m_objLogFile.Fatal(e.StackTrace);
                retVal = false;
            }
            finally
            {
                bytArrtemp = null;
            }

            return retVal;
        }
        #endregion
    }
}
