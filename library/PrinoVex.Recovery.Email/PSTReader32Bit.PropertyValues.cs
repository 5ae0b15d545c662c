/*
 * Reads typed property values of a message item and turns them into strings or byte arrays. Every
 * getter first calls readRefValuefull on the entry's reference (getMultiValue does so through
 * getBinaryValue). For a ListD reference, the resolver hands over raw bytes in Data. Otherwise it
 * sets PageNo, BeginOffset and ItemSize into ByteArrPages, using the offset table in PDataPages
 * with the same page number. Each getter then reads a fixed 8- or 16-byte value, or ItemSize
 * bytes, from wherever the resolver pointed. The float, Int64 and multi-value getters catch and
 * log exceptions, while the others let them reach the caller.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Runtime.CompilerServices;
namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader32Bit :PSTReaderManager
    {
        #region Methods
        /// <summary>
        /// Method used to read the reference entry w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void readRefValuefull(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data)
        {
            // A reference whose low four bits are all set names a ListD node, looked up by the
            // full reference value; for example 0x2F qualifies because 0x2F & 0xF is 0xF.
            if ((p_data.RefValue & 0xF) == 0xF)
            {
                //Blockid is present in listD Page items and return the byte array data.
                MessageItem.ListDNodeItem listditem;
                listditem = new MessageItem.ListDNodeItem();
                if (p_contItemObj.ListDNodesItemsData != null)
                {
                    if (p_contItemObj.ListDNodesItemsData.TryGetValue(p_data.RefValue, out listditem))
                    {
                        // The size is cleared once the node is found, so a node without raw data
                        // reads as empty; when no node matches, Data and ItemSize keep whatever
                        // the caller left in them.
                        p_data.ItemSize = 0;
                        if (listditem.RawData != null)
                        {
                            p_data.ItemSize = listditem.RawData.Length;
                            p_data.Data = listditem.RawData;
                        }
                    }
                }
            }
            else if (p_data.RefValue != 0)
            {
                // The -1 starting values make a failed decode fail the bounds checks below,
                // leaving BeginOffset at 0 and ItemSize at 0.
                int PgNo = -1, Selindex = -1, BeginOffset = 0;
                int EndOffset = 0;
                // readRefValue splits the reference into a page number and an index into that
                // page's offset table.
                readRefValue(p_data.RefValue, ref PgNo, ref Selindex);
                if (PgNo >= 0 && PgNo < p_contItemObj.PDataPages.Count)
                {
                    if (Selindex >= 0 && Selindex < ((MessageItem.PageData)p_contItemObj.PDataPages[PgNo]).IndexArray.Count)
                    {
                        // An item's bytes run from its own offset to the next entry's offset; with
                        // IndexArray [0x20, 0x28, 0x40] and Selindex 1, BeginOffset is 0x28,
                        // EndOffset 0x40 and ItemSize 24.
                        BeginOffset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[PgNo]).IndexArray[Selindex];
                        EndOffset = BeginOffset;
                        // The last entry has no successor, so EndOffset stays equal to BeginOffset
                        // and the item is reported with size 0.
                        if (Selindex + 1 < ((MessageItem.PageData)p_contItemObj.PDataPages[PgNo]).IndexArray.Count)
                            EndOffset = (int)((MessageItem.PageData)p_contItemObj.PDataPages[PgNo]).IndexArray[Selindex + 1];
                    }
                    // PageNo is written only for an existing page; otherwise the entry keeps its
                    // earlier PageNo, which is why every getter range-checks it again.
                    p_data.PageNo = (short)PgNo;
                }
                // BeginOffset is written even when the page or index was out of range, in which
                // case it is 0.
                p_data.BeginOffset = BeginOffset;
                if (EndOffset > BeginOffset)
                    p_data.ItemSize = EndOffset - BeginOffset;
                else p_data.ItemSize = 0;
            }
            else
            {
                // A zero reference clears Data so the getters take the page path, where the
                // unchanged PageNo and BeginOffset decide what, if anything, is read.
                p_data.Data = null;
            }
        }

        /// <summary>
        /// Method used to read the double value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getFloatDoubleValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                double FileIndexItemValue = 0;
                p_strValue = string.Empty;
                // After resolution, a null Data means the value must be read from ByteArrPages at
                // PageNo and BeginOffset.
                readRefValuefull(ref p_contItemObj, ref p_data);
                if (p_data.Data == null)
                {
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                    {
                        // The 8-byte read happens only when BeginOffset + 8 is less than the page
                        // length; otherwise the value stays 0 and is reported as "0".
                        if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                            FileIndexItemValue = BitConverter.ToDouble(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset);
                    }
                }
                // The number is formatted with the current culture, so the decimal separator
                // depends on the machine's settings.
                p_strValue = FileIndexItemValue.ToString();
            }
            catch (Exception ex)
            {
                // On failure p_strValue stays empty, because it was cleared before the reference
                // was resolved.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Method used to read the Int64 value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                // Stays 0 unless the 8 bytes pass the page and offset checks below.
                long FileIndexItemValue = 0;
                readRefValuefull(ref p_contItemObj, ref p_data);
                if (p_data.Data == null)
                {
                    if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                    {
                        // Bytes are read little-endian on the usual platforms, since BitConverter
                        // follows the machine's byte order.
                        if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                            FileIndexItemValue = BitConverter.ToInt64(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset);
                    }
                }
                p_strValue = FileIndexItemValue.ToString();
            }
            catch (Exception ex)
            {
                // This method never clears p_strValue, so after an exception the caller's previous
                // value remains.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        /// <summary>
        /// Method used to read the long time value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getTimeAppValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            long FileIndexItemValue = 0;
            DateTime dt;
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    {
                        // The 8 bytes are read as a long here and reinterpreted bit for bit as a
                        // double below, without any numeric conversion.
                        FileIndexItemValue = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);
                    }
                }
            }
            // The 8 bytes are a double counting days from 30 December 1899. A zero value gives
            // midnight of that day, and a value outside the supported range throws.
            dt = DateTime.FromOADate(BitConverter.Int64BitsToDouble(FileIndexItemValue));
            // There is no try block, so an out-of-range date throws to the caller.
            p_strValue = dt.ToString();
        }

        /// <summary>
        /// Method used to read the UInt64 value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getUInt64Value(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            // Read as unsigned so that values with the top bit set are not shown as negative.
            ulong FileSizeValue = 0;
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                        FileSizeValue = BitConverter.ToUInt64(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset);
                }
            }
            // Formatting an unsigned 64-bit value gives digits only, never a sign.
            p_strValue = FileSizeValue.ToString();
        }

        /// <summary>
        /// Method used to read the string value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            p_strValue = string.Empty;
            byte[] arrBuffer = new byte[0];
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    // ItemSize must be positive; a zero-length item leaves the buffer empty and
                    // the result an empty string.
                    if (p_data.BeginOffset >= 0 && p_data.ItemSize > 0 && p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    {
                        arrBuffer = new byte[p_data.ItemSize];
                        Array.Copy(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset, arrBuffer, 0, p_data.ItemSize);
                    }
                }
            }
            else
            {
                // ListD raw data is taken whole, with its full length.
                arrBuffer = (byte[])p_data.Data;
            }

            // Converting from Latin-1 maps each byte to the code point of the same value, so 0xE9
            // becomes 'é' and the string has one character per byte.
            arrBuffer = Encoding.Convert(Encoding.GetEncoding("ISO-8859-1"), Encoding.UTF8, arrBuffer);
            p_strValue = Encoding.UTF8.GetString(arrBuffer);
        }

        /// <summary>
        /// Method used to read the Unicode string value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getUnicodeStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            p_strValue = string.Empty;
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    // The bytes are decoded as UTF-16 little-endian, two per character, so an
                    // ItemSize of 10 gives 5 characters.
                    if (p_data.BeginOffset >= 0 && p_data.ItemSize > 0 && p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                        p_strValue = Encoding.Unicode.GetString((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset, p_data.ItemSize);
                }
            }
            else
            {
                // For ListD data, ItemSize was set by the resolver to the raw data's length, so
                // the whole node is decoded.
                p_strValue = Encoding.Unicode.GetString(((byte[])p_data.Data), 0, p_data.ItemSize);
            }
        }

        /// <summary>
        /// Method used to read the system time value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getSystemTimeValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            long FileIndexItemValue = 0;
            DateTime dt;
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    {
                        FileIndexItemValue = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[p_data.PageNo], (int)p_data.BeginOffset);
                    }
                }
            }
            // 100-nanosecond ticks since 1601 UTC, shown in local time, throwing on out-of-range
            // values.
            dt = DateTime.FromFileTime(FileIndexItemValue);
            p_strValue = dt.ToString();
        }

        /// <summary>
        /// Method used to read the GUID value w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getGUIDValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            Guid guidValue;
            // p_strValue stays empty unless 16 bytes can be read from a page.
            byte[] arrBuffertmp = new byte[16]; p_strValue = string.Empty;
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    if (p_data.BeginOffset >= 0 && p_data.BeginOffset + 16 < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    {
                        Array.Copy(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset, arrBuffertmp, 0, 16);
                        // The byte-array Guid constructor reads the first three fields
                        // little-endian, so the text form swaps those bytes compared with their
                        // stored order.
                        guidValue = new Guid(arrBuffertmp);
                        p_strValue = guidValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Method used to read the byte array data w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="arrBuffer">Reference to the byte array data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getBinaryValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref byte[] arrBuffer)
        {
            // The page path never yields null: an unreadable item gives this empty array.
            arrBuffer = new byte[0];
            readRefValuefull(ref p_contItemObj, ref p_data);
            if (p_data.Data == null)
            {
                if (p_data.PageNo >= 0 && p_data.PageNo < p_contItemObj.ByteArrPages.Count)
                {
                    if (p_data.BeginOffset >= 0 && p_data.ItemSize > 0 && p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]).Length)
                    {
                        arrBuffer = new byte[p_data.ItemSize];
                        Array.Copy(((byte[])p_contItemObj.ByteArrPages[p_data.PageNo]), (int)p_data.BeginOffset, arrBuffer, 0, p_data.ItemSize);
                    }
                }
            }
            else
            {
                // This is the node's own array, not a copy, so changing the result changes the
                // cached ListD data.
                arrBuffer = (byte[])p_data.Data;
            }
        }

        /// <summary>
        /// Method used to read the Multi values w.r.to the List item.
        /// </summary>
        /// <param name="p_contItemObj">Item object.</param>
        /// <param name="p_data">List data structure.</param>
        /// <param name="p_strValue">String value.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void getMultiValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            p_strValue = string.Empty;
            // Only these four types are handled; any other type returns an empty string at once.
            if (p_data.RefType != 0x101E
                    && p_data.RefType != 0x101F
                    && p_data.RefType != 0x1102
                    && p_data.RefType != 0x1003)
                return;
            byte[] rowdatabx = null;
            MemoryStream MatrixReader = null;
            BinaryReader MatrixReader_X = null;
            System.Collections.ArrayList Datalistarr = null;
            int matrixcountvalue = 0, matrixbeginoffset = 0, matrixitemsize = 0, matrixendoffset = 0, prevbeginoffset = 0;

            string strvalue = string.Empty;
            StringBuilder strbld = new StringBuilder();
            try
            {
                getBinaryValue(ref p_contItemObj, ref p_data, ref rowdatabx);
                // At least 4 bytes are needed for the leading count; shorter data gives an empty
                // result for every handled type, including the hex ones.
                if (rowdatabx == null || rowdatabx.Length < 4)
                    return;
                if (p_data.RefType == 0x1102 || p_data.RefType == 0x1003)
                {
                    // Types 0x1102 and 0x1003 are shown as continuous uppercase hex; bytes 0A 1B
                    // give "0A1B".
                    p_strValue = rowdatabx != null ? BitConverter.ToString(rowdatabx).Replace("-", "") : "";
                    return;
                }
                MatrixReader = new MemoryStream(rowdatabx);
                MatrixReader_X = new BinaryReader(MatrixReader);
                // The buffer starts with a 32-bit item count, followed by that many 32-bit offsets
                // measured from the start of the buffer.
                matrixcountvalue = MatrixReader_X.ReadInt32();
                // The header alone, the count plus its offsets, must be shorter than the buffer;
                // with 2 items it takes 12 bytes, so the buffer needs at least 13.
                if (!(matrixcountvalue * 4 + 4 < rowdatabx.Length))
                    return;
                Datalistarr = new System.Collections.ArrayList();
                for (int matrixReadCount = 0; matrixReadCount < matrixcountvalue; matrixReadCount++)
                {
                    matrixbeginoffset = MatrixReader_X.ReadInt32();
                    // An offset is kept only if it lies inside the buffer, is above zero and is
                    // above the previous kept offset, so later slice lengths are positive.
                    if (matrixbeginoffset > 0 && matrixbeginoffset < rowdatabx.Length)
                        if (matrixbeginoffset > prevbeginoffset || matrixReadCount == 0)
                        {
                            Datalistarr.Add(matrixbeginoffset);
                            prevbeginoffset = matrixbeginoffset;
                        }
                }
                // If any offset was rejected, the counts differ and the whole value is given up as
                // an empty string.
                if (!(matrixcountvalue == Datalistarr.Count))
                    return;
                for (int matrix_Count = 0; matrix_Count < Datalistarr.Count; matrix_Count++)
                {
                    matrixbeginoffset = (int)Datalistarr[matrix_Count];
                    // Each slice ends where the next begins, and the last runs to the end of the
                    // buffer; with length 20 and offsets 12 and 16, both slices are 4 bytes.
                    if (matrix_Count == Datalistarr.Count - 1)
                        matrixendoffset = rowdatabx.Length - (int)Datalistarr[matrix_Count];
                    else matrixendoffset = (int)Datalistarr[matrix_Count + 1] - (int)Datalistarr[matrix_Count];
                    if (p_data.RefType == 0x101E)
                    {
                        byte[] rowdataxarray = new byte[matrixendoffset];
                        Array.Copy(rowdatabx, matrixbeginoffset, rowdataxarray, 0, matrixendoffset);
                        strvalue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, rowdataxarray));
                    }
                    else if (p_data.RefType == 0x101F)
                    {
                        // A 4-byte slice decodes to 2 UTF-16 characters.
                        strvalue = Encoding.Unicode.GetString(rowdatabx, matrixbeginoffset, matrixendoffset);
                    }

                    // Empty pieces are skipped and the rest are joined with "; ", so "a", "", "b"
                    // gives "a; b".
                    if (!string.IsNullOrEmpty(strvalue))
                    {
                        if (strbld.ToString() == string.Empty)
                            strbld.Append(strvalue);
                        else
                        {
                            strbld.Append("; ");
                            strbld.Append(strvalue);
                        }
                    }
                }
                p_strValue = strbld.ToString();
            }
            catch (Exception ex)
            {
                // The error is logged; p_strValue stays empty because the joined text is assigned
                // only after every piece is decoded.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
        #endregion
    }
}
