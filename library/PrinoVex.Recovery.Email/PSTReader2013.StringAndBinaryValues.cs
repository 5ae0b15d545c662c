/*
 * Turns a message item's property values into strings or byte arrays. Each getter first calls
 * readRefValuefull, then reads the value either from a page in ByteArrPages at BeginOffset for
 * ItemSize bytes, or from the listdata's Data buffer when Data is set. getMultiValue builds on
 * getBinaryValue and splits a multi-valued buffer into its parts. Exceptions are caught and
 * logged, except in getSystemTimeValue, which ignores them, so callers get the output parameter as
 * it was left when the error struck.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader2013 : PSTReaderManager
    {
        #region Methods
        //getStringValue         - Function Retrieved the Value as a ANSI-string data type
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                // Reset first so a failed or missing value comes back as an empty string.
                p_strValue = string.Empty;
                byte[] ActualData = new byte[] { };
                // Runs before the checks below, which read fields of p_data that this call
                // receives by ref and may change.
                readRefValuefull(ref p_contItemObj, ref p_data);
                // The page is used only when Data is null, and the value must end strictly before
                // the page length: offset 10 with size 6 needs a page of at least 17 bytes.
                if (p_data.Data == null && p_data.PageNo >= 0 &&
                    p_data.PageNo < p_contItemObj.ByteArrPages.Count &&
                    p_data.BeginOffset >= 0 && p_data.ItemSize > 0 &&
                    p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo]).Length)
                {
                    ActualData = new byte[p_data.ItemSize];
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo], (int)p_data.BeginOffset, ActualData, 0, p_data.ItemSize);
                }
                else if (p_data.Data != null)
                {
                    // The whole Data array is taken, not trimmed to ItemSize.
                    ActualData = (byte[])p_data.Data;
                }
                // ISO-8859-1 maps each byte to the character of the same code, so byte 0xE9 ends
                // up as 'é' after the UTF-8 round trip.
                ActualData = Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, ActualData);
                p_strValue = Encoding.UTF8.GetString(ActualData);
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed; p_strValue keeps the empty value set above.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }

        //getUnicodeStringValue - Function Retrieved the Value as a Unicode-string    
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getUnicodeStringValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                p_strValue = string.Empty;
                readRefValuefull(ref p_contItemObj, ref p_data);
                // Same page checks as the ANSI getter; the bytes are decoded as UTF-16
                // little-endian, so ItemSize 10 gives 5 characters.
                if (p_data.Data == null && p_data.PageNo >= 0 &&
                    p_data.PageNo < p_contItemObj.ByteArrPages.Count &&
                    p_data.BeginOffset >= 0 && p_data.ItemSize > 0 &&
                    p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo]).Length)
                    p_strValue = Encoding.Unicode.GetString((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo], (int)p_data.BeginOffset, p_data.ItemSize);
                else if (p_data.Data != null)
                {
                    // Reads ItemSize bytes from the start of Data; if ItemSize exceeds Data's
                    // length the call throws and is logged below.
                    p_strValue = Encoding.Unicode.GetString((byte[])p_data.Data, 0, p_data.ItemSize);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }

        }

        //getSystemTimeValue     - Function Retrieved the Value as a System time stamp 
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getSystemTimeValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                // Stays 0 when the bounds check fails, so the result is then the FILETIME epoch of
                // 1601-01-01 UTC shown in local time.
                Int64 SystemTime = 0;
                // Unlike the other getters, p_strValue is not reset here, so on an exception it
                // keeps whatever the caller passed in.
                readRefValuefull(ref p_contItemObj, ref p_data);
                if (p_data.Data == null && p_data.PageNo >= 0 &&
                    p_data.PageNo < p_contItemObj.ByteArrPages.Count &&
                    p_data.BeginOffset >= 0 &&
                    p_data.BeginOffset + 8 < ((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo]).Length)
                {
                    // Eight bytes in the machine's byte order, read as a FILETIME count of
                    // 100-nanosecond ticks; the Data buffer is never consulted here.
                    SystemTime = BitConverter.ToInt64((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo], (int)p_data.BeginOffset);
                }
                DateTime dtDate = DateTime.FromFileTime(SystemTime);
                // Converted to local time by FromFileTime and formatted with the current culture.
                p_strValue = dtDate.ToString();

            }
            catch (Exception)
            {
            }
        }

        //getGUIDValue           - Function Retrieved the Value as a GUID        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getGUIDValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                Guid GuidValue;
                // A GUID is always 16 bytes; only the page path is supported.
                byte[] ArrayValue = new byte[16];
                p_strValue = string.Empty;
                readRefValuefull(ref p_contItemObj, ref p_data);
                if (p_data.Data == null && p_data.PageNo >= 0 &&
                    p_data.PageNo < p_contItemObj.ByteArrPages.Count &&
                    p_data.BeginOffset >= 0 &&
                    p_data.BeginOffset + 16 < ((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo]).Length)
                {
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo], (int)p_data.BeginOffset, ArrayValue, 0, 16);
                    // The Guid byte-array constructor reads its first three fields little-endian.
                    GuidValue = new Guid(ArrayValue);
                    // Formatted with hyphens, such as 00000000-0000-0000-0000-000000000000.
                    p_strValue = GuidValue.ToString();
                }
            }
            catch (Exception exp1)
            {
                m_objLogFile.Fatal(exp1.Message);
                m_objLogFile.Fatal(exp1.StackTrace);
            }

        }


        //getBinaryValue         - Function Retrieved the Value as a Binary Value
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getBinaryValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref Byte[] arrBuffer)
        {
            try
            {
                // Empty array by default so callers get a non-null result when neither source
                // applies.
                arrBuffer = new byte[] { };
                readRefValuefull(ref p_contItemObj, ref p_data);
                if (p_data.Data == null && p_data.PageNo >= 0 &&
                    p_data.PageNo < p_contItemObj.ByteArrPages.Count &&
                    p_data.BeginOffset >= 0 && p_data.ItemSize > 0 &&
                    p_data.BeginOffset + p_data.ItemSize < ((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo]).Length)
                {
                    arrBuffer = new byte[p_data.ItemSize];
                    Array.Copy((byte[])p_contItemObj.ByteArrPages[(int)p_data.PageNo], (int)p_data.BeginOffset, arrBuffer, 0, p_data.ItemSize);
                }
                else if (p_data.Data != null)
                {
                    // Assigns the same array object held in Data, so changes to arrBuffer show in
                    // p_data.Data.
                    arrBuffer = (byte[])p_data.Data;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
            
        }

        //getMultiValue          - Function Retrieved the Values as a Byte Array Value
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getMultiValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                p_strValue = string.Empty;
                // Only these four RefType values are handled; any other leaves the empty string.
                if (p_data.RefType != 4126 && p_data.RefType != 4127 && p_data.RefType != 4354 && p_data.RefType != 4099)
                    return;
                byte[] bDataopy = null;
                MemoryStream msRawConv = null;

                BinaryReader bReaderConv = null;
                ArrayList arrIndex = null;
                int noOfItem = 0;
                int tart = 0;
                int eart = 0;
                int slen = 0;
                int preStart = 0;
                string conv = string.Empty;
                StringBuilder multiStr = new StringBuilder();

                // Reuses getBinaryValue so page and Data sources are resolved the same way.
                getBinaryValue(ref p_contItemObj, ref p_data, ref bDataopy);
                // The buffer must hold at least the 4-byte item count.
                if (bDataopy == null || bDataopy.Length < 4)
                    return;
                if(p_data.RefType == 4354 || p_data.RefType == 4099)
                {
                    // These two types are returned as hex with no dashes, so bytes 0A FF give
                    // "0AFF".
                    p_strValue = bDataopy != null ? BitConverter.ToString(bDataopy).Replace("-", "") : "";
                    return;
                }
                msRawConv = new MemoryStream(bDataopy);
                bReaderConv = new BinaryReader(msRawConv);
                // Layout expected: a 4-byte count, then one 4-byte offset per item, then the item
                // bytes.
                noOfItem = bReaderConv.ReadInt32();
                // The offset table must end before the buffer does: a count of 2 needs more than
                // 12 bytes.
                if (!(noOfItem * 4 + 4 < bDataopy.Length))
                    return;
               
                arrIndex = new ArrayList();
                for (int i = 0; i < noOfItem; i++)
                {
                   
                    tart = bReaderConv.ReadInt32();
                    // Offsets must be positive, inside the buffer and strictly rising; bad ones
                    // are skipped.
                    if (tart > 0 && tart < bDataopy.Length && (tart > preStart || i == 0))
                    {
                        arrIndex.Add(tart);
                        preStart = tart;
                    }

                }
                // If any offset was skipped the whole value is dropped and the result stays empty.
                if (!(noOfItem == arrIndex.Count))
                    return;
                for (int i = 0; i < arrIndex.Count; i++)
                {
                    eart = (int)arrIndex[i];
                    // Each item runs to the next offset, the last to the buffer end: offsets 12
                    // and 17 in a 25-byte buffer give lengths 5 and 8.
                    if (i == arrIndex.Count - 1)
                        slen = bDataopy.Length - (int)arrIndex[i];
                    else
                        slen = (int)arrIndex[i + 1] - (int)arrIndex[i];
                    if (p_data.RefType == 4126)
                    {
                        byte[] val = new byte[slen];
                        Array.Copy(bDataopy, eart, val, 0, slen);
                        // Single-byte strings use the same ISO-8859-1 to UTF-8 step as
                        // getStringValue.
                        conv = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, val));
                    }
                    else if (p_data.RefType == 4127)
                    {
                        // Wide strings are decoded as UTF-16 straight from the buffer.
                        conv = Encoding.Unicode.GetString(bDataopy, eart, slen);
                    }
                    if (!string.IsNullOrEmpty(conv))
                    {
                        // Items are joined with "; ", with no separator before the first, so "a"
                        // and "b" give "a; b".
                        if (multiStr.ToString() == string.Empty)
                            multiStr.Append(conv);
                        else
                        {
                            multiStr.Append("; ");
                            multiStr.Append(conv);
                        }
                    }
                }
                p_strValue = multiStr.ToString();
            }
            catch (Exception ex)
            {
                // On error p_strValue stays empty, since the joined text is assigned only after
                // the loop finishes.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
        #endregion
    }
}
