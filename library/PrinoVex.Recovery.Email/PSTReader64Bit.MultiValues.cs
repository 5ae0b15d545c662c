/*
 * Decodes a multi-valued property of a PST message into one string. getMultiValue accepts four
 * property type codes and fetches the raw bytes through getBinaryValue. Types 0x1102 and 0x1003
 * come back as hex text. The two string types are parsed as an entry count, then that many start
 * offsets, then the string data; each slice is decoded and the non-empty results are joined with
 * "; ". Any layout check that fails leaves the output empty, and exceptions are logged rather than
 * rethrown.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace PrinoVex.Recovery.Email
{
    public partial class PSTReader64Bit : PSTReaderManager
    {
        #region Reading MultiValue Value
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getMultiValue(ref MessageItem p_contItemObj, ref MessageItem.listdata p_data, ref string p_strValue)
        {
            try
            {
                // Reset first so every early return below hands the caller an empty string.
                p_strValue = string.Empty;

                if (p_data.RefType != 0x101E && p_data.RefType != 0x101F && p_data.RefType != 0x1102 && p_data.RefType != 0x1003) // 4126, 4127, 4354, 4099
                {
                    return;
                }
                byte[] bytValue = null;
                MemoryStream memStr = null;
                BinaryReader bReader = null;
                ArrayList AddressList = null;

                int iNumberOfEntries = 0;
                int iOffSet = 0;
                int iLength = 0;
                int iHeapCreator = 0;
                int iCounter = 0;

                string strValue = string.Empty;
                StringBuilder strbValue = new StringBuilder();

                //Getting the binary Value
                getBinaryValue(ref p_contItemObj, ref p_data, ref bytValue);

                // Fewer than 4 bytes cannot hold the leading entry count.
                if (bytValue == null || bytValue.Length < 4)
                {
                    return;
                }
                if (p_data.RefType == 4354 || p_data.RefType == 4099)
                {
                    // Hex with the dashes removed, e.g. bytes 0x0A, 0xFF give "0AFF".
                    p_strValue = bytValue != null ? System.BitConverter.ToString(bytValue).Replace("-", "") : "";
                    return;
                }

                // Read the Binary Value into reader.
                memStr = new MemoryStream(bytValue);
                bReader = new BinaryReader(memStr);
                // Read the Number of Entries
                iNumberOfEntries = bReader.ReadInt32();
                // The count and offset table must end before the buffer does, e.g. 2 entries use 4
                // + 2 * 4 = 12 bytes, so the buffer needs at least 13.
                if (!((iNumberOfEntries * 4) + 4 < bytValue.Length))
                {
                    return;
                }
                AddressList = new ArrayList();

                // Read the Offsets into a Array list.
                for (iCounter = 0; iCounter < iNumberOfEntries; iCounter++)
                {
                    iLength = bReader.ReadInt32();
                    // An offset is kept only if it lies inside the buffer and is strictly greater
                    // than the previous kept one.
                    if (iLength > 0 && iLength < bytValue.Length && (iLength > iOffSet || iCounter == 0))
                    {
                        AddressList.Add(iLength);
                        iOffSet = iLength;
                    }
                }

                // Any dropped offset means the table is inconsistent, so the whole value is
                // discarded.
                if (!(iNumberOfEntries == AddressList.Count))
                {
                    return;
                }
                for (iCounter = 0; iCounter < AddressList.Count; iCounter++)
                {
                    iLength = (int)AddressList[iCounter];
                    // Each item runs to the next offset and the last runs to the buffer end, e.g.
                    // offsets 12 and 20 in a 30-byte buffer give lengths 8 and 10.
                    if (iCounter == AddressList.Count - 1)
                        iHeapCreator = bytValue.Length - (int)AddressList[iCounter];
                    else
                        iHeapCreator = (int)AddressList[iCounter + 1] - (int)AddressList[iCounter];

                    if (p_data.RefType == 0x101E) // ANSI string
                    {
                        byte[] dest = new byte[iHeapCreator];
                        Array.Copy(bytValue, iLength, dest, 0, iHeapCreator);
                        // Each byte is read as a Latin-1 character, round-tripped through UTF-8
                        // bytes and decoded back.
                        strValue = Encoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, dest));
                    }
                    else if (p_data.RefType == 0x101F) // Unicode
                    {
                        // Decoded as UTF-16 little-endian.
                        strValue = Encoding.Unicode.GetString(bytValue, iLength, iHeapCreator);
                    }
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        // The separator goes only between items, so empty strings never add a
                        // stray "; ".
                        if (strbValue.ToString() == string.Empty)
                        {
                            strbValue.Append(strValue);
                        }
                        else
                        {
                            strbValue.Append("; ");
                            strbValue.Append(strValue);
                        }
                    }
                }

                p_strValue = strbValue.ToString();
            }
            catch (Exception ex)
            {
                // After a failure the caller is left with the empty string set at the start.
                m_objLogFile.Fatal(ex.Message);
                m_objLogFile.Fatal(ex.StackTrace);
            }
        }
        #endregion
    }
}
