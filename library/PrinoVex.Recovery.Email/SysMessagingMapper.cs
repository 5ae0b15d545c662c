/*
 * Turns raw message data into TORTEZA.SysMessagingItems objects. One method decodes a stored RTF
 * body from a blob with a 16-byte header, two copy rows of recipient and attachment DataTables
 * onto a GenericMessageItem, and two string helpers strip leading control characters and expand
 * recipient display names into "Name <address>" form. The methods share no fields and work only on
 * their arguments, but getEmailAddrFrmRecipientNames looks names up in the item's Recipients list,
 * so readRecipients must fill that list first. Most methods swallow exceptions and signal failure
 * through a bool result, a null out value or by returning the input unchanged.
 */
using System;

namespace PrinoVex.Recovery.Email
{
    using System.Collections;
    using System.Data;
    using System.Text;

    using TORTEZA.SysMessagingItems;

    [Serializable]
    public class SysMessagingMapper
    {
        /// <summary>
        /// The 16-byte header holds compressed size, uncompressed size, signature and CRC, read as
        /// Int32s by BinaryReader. Returns true with the text in p_StrValue for the compressed
        /// signature or the MELA signature. Returns false with a null string for any other
        /// signature, or when any step throws, for example on a blob shorter than 16 bytes.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool LzfuDecoderVersion2(byte[] p_InBufferArr, out string p_StrValue)
        {
            p_StrValue = null;
            bool rtf = false;
            try
            {
                // Preset dictionary text: decoding starts with these bytes already at the front of
                // the 4096-byte ring, so back-references in the first items can point into it.
                string dictionary = @"{\rtf1\ansi\mac\deff0\deftab720{\fonttbl;}{\f0\fnil \froman \fswiss \fmodern \fscript \fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\colortbl\red0\green0\blue0" + "\n\r\\par " + @"\pard\plain\f0\fs20\b\i\u\tab\tx";
                System.IO.MemoryStream mstm = new System.IO.MemoryStream(p_InBufferArr);
                System.IO.BinaryReader reader = new System.IO.BinaryReader(mstm);
                int cSize = reader.ReadInt32();      // size after first item == size of file - 4
                int uncompressedLen = reader.ReadInt32();
                int signature = reader.ReadInt32();
                int CRC32 = reader.ReadInt32();

                byte[] uncompBuff;

                if (signature == 0x75465A4C)
                {
                    // Each flag byte with its 8 items (at most 17 input bytes) yields at most
                    // 8 * 17 output bytes, so the output never exceeds 8 bytes per input byte.
                    long maxUncompressedLen = (long)Math.Max(p_InBufferArr.Length - 16, 0) * 8;
                    // The header's uncompressed size is capped by the bound above. A negative
                    // header size makes this allocation throw, which the outer catch turns into a
                    // false result.
                    uncompBuff = new byte[uncompressedLen < maxUncompressedLen ? uncompressedLen : (int)maxUncompressedLen];

                    int uncompBuffIndex = 0;

                    byte[] dict = new byte[4096];
                                        
                    System.Exception ex;
                    try
                    {
                        // The preset text is plain ASCII, so its UTF-8 byte count equals
                        // dictionary.Length and the copy fills exactly the front of the ring.
                        byte[] input = System.Text.Encoding.UTF8.GetBytes(dictionary);
                        System.Array.Copy(input, 0, dict, 0, dictionary.Length);
                    }
                    catch (System.Exception exx)
                    {
                        ex = exx;
                    }

                    // New bytes go into the ring right after the preset text, and the write
                    // position wraps at 4096.
                    int dictIndex = dictionary.Length;

                    int p = 16; //skip header and CRC
                    // Each round reads one flag byte and up to 8 items. Decoding stops when the
                    // input is nearly used up or the output buffer is full. Reading past the end
                    // of the input inside a round throws, and the outer catch then returns false.
                    while (p < p_InBufferArr.Length - 2 && uncompBuffIndex < uncompBuff.Length)
                    {
                        int flag = (p_InBufferArr[p++] & 0xFF);
                        for (int i = 0; i < 8 && uncompBuffIndex < uncompBuff.Length; i++)
                        {
                            // Flag bits are used lowest first: a set bit means a 2-byte
                            // back-reference and a clear bit means one literal byte.
                            bool bit = ((flag & 1) == 1);
                            flag = flag >> 1;

                            if (bit)
                            {
                                int hi = (p_InBufferArr[p++] & 0xFF);
                                int lo = (p_InBufferArr[p++] & 0xFF);
                                // The two bytes form a 12-bit ring offset and a 4-bit length plus
                                // 2, so a run copies 2 to 17 bytes. For hi 0x12 and lo 0x34, the
                                // offset is 0x120 | 0x3 = 291 and the length is 4 + 2 = 6.
                                int offset = (hi << 4) | (lo >> 4);
                                int length = (lo & 0xF) + 2;

                                try
                                {
                                    // Each copied byte is also appended to the ring, so a run may
                                    // read bytes it has just written. Both positions wrap at 4096.
                                    int dp = offset;
                                    for (int j = 0; j < length && uncompBuffIndex < uncompBuff.Length; j++)
                                    {
                                        uncompBuff[uncompBuffIndex++] = dict[dp];
                                        dict[dictIndex] = dict[dp];
                                        dictIndex++;
                                        dictIndex %= 4096;
                                        dp++;
                                        dp %= 4096;
                                    }
                                }
                                catch (System.Exception exx)
                                {
                                    ex = exx;
                                }
                            }
                            else
                            {
                                // A literal goes both to the output and into the ring, so later
                                // back-references can reach it.
                                dict[dictIndex] = p_InBufferArr[p];
                                dictIndex++;
                                dictIndex %= 4096;
                                uncompBuff[uncompBuffIndex++] = p_InBufferArr[p++];
                            }
                        }
                    }

                    // The whole buffer is decoded with Encoding.Default, so bytes never written
                    // stay zero and are decoded as well.
                    p_StrValue = System.Text.Encoding.Default.GetString(uncompBuff);
                    rtf = true;
                }
                else if (signature == 0x414C454D)
                { // "MELA" - uncompressed RTF fragment
                    // The MELA payload is everything after the 16-byte header, taken as is without
                    // using the header's size fields.
                    uncompBuff = new byte[p_InBufferArr.Length - 16];
                    System.Array.Copy(p_InBufferArr, 16, uncompBuff, 0, p_InBufferArr.Length - 16);
                    p_StrValue = System.Text.Encoding.Default.GetString(uncompBuff);
                    rtf = true;
                }
            }
            catch(System.Exception)
            {
                
            }

            return rtf;
        }
        
        #region Data Row to Mail Item Mapper
        /// <summary>
        /// Converts the column value into an integer
        /// </summary>
        /// <param name="p_objDataRow">DataRow whose particular column needs to convert</param>
        /// <param name="col">Column whose needs to convert</param>
        /// <returns>integer Item Value</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected int ConvertToInt(DataRow p_objDataRow, DataColumn col)
        {
            Int32 intValue;
            // Convert.ToString turns DBNull into an empty string. Null cells and any text that is
            // not a whole Int32, such as "12.5", therefore give 0, because TryParse leaves its out
            // value at 0 on failure.
            Int32.TryParse(Convert.ToString(p_objDataRow[col]), out intValue);
            return intValue;
        }


        /// <summary>
        /// Read Receipients from the Recipients table
        /// </summary>
        /// <param name="p_objGenericMsgItem">Generic Message Item</param>
        /// <param name="p_Recipients">Recipients Table</param>
        /// <returns>True/False</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected bool readRecipients(GenericMessageItem p_objGenericMsgItem, DataTable p_Recipients)
        {
            // Returns false and leaves the item untouched when the item or table is missing, or
            // when the table has no rows.
            if(p_objGenericMsgItem == null || p_Recipients == null || p_Recipients.Rows.Count == 0)
                return false;

            try
            {
                // Any existing Recipients list is replaced, so calling this twice does not
                // accumulate entries.
                p_objGenericMsgItem.Recipients = new ArrayList();
            }
            catch(System.Exception)
            {
            }

            DistListEntry oRecipient;
            foreach(DataRow oRecipientRow in p_Recipients.Rows)
            {
                oRecipient = new DistListEntry();
                // Each field is copied only when its column exists and the cell is not DBNull. The
                // casts expect string cells; any other cell type throws out of this method, since
                // the loop has no catch.
                if( oRecipientRow.Table.Columns.Contains("3001") && oRecipientRow["3001"] != System.DBNull.Value)
                    oRecipient.Name = (string)oRecipientRow["3001"];
                if(oRecipientRow.Table.Columns.Contains("5FFD") && oRecipientRow["5FFD"] != System.DBNull.Value) 
                    oRecipient.flags = (string)oRecipientRow["5FFD"];
                if(oRecipientRow.Table.Columns.Contains("3002") && oRecipientRow["3002"] != System.DBNull.Value)
                    oRecipient.Type = (string)oRecipientRow["3002"];
                if(oRecipientRow.Table.Columns.Contains("3003") && oRecipientRow["3003"] != System.DBNull.Value)
                    oRecipient.EmailID = (string)oRecipientRow["3003"];
                if(oRecipientRow.Table.Columns.Contains("FFF") && oRecipientRow["FFF"] != System.DBNull.Value) 
                    oRecipient.EntryID = (string)oRecipientRow["FFF"];
                
                // Every row adds one entry, even when none of its columns were set.
                p_objGenericMsgItem.Recipients.Add(oRecipient);
            }

            return true;
        }
        
        /// <summary>
        /// Read Attachments from the Attachments table
        /// </summary>
        /// <param name="p_objGenericMsgItem">Generic Message Item</param>
        /// <param name="p_Attachments">Attachments Table</param>
        /// <returns>True/False</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected bool readAttachments(GenericMessageItem p_objGenericMsgItem, DataTable p_Attachments)
        {
            // Returns false only for a missing or empty table. Otherwise it returns true, even
            // when no row produced an attachment.
            if(p_Attachments == null)
                return false;

            if (p_Attachments.Rows.Count == 0)
                return false;

            Attachment oAttach;
            SysMessagingAttachmentMapper objAttach;
            foreach (DataRow oAttachRow in p_Attachments.Rows)
            {
                oAttach = null;
                // The mapper constructor receives oAttach by ref and is the only place it can be
                // set. When it stays null, the row is skipped.
                objAttach = new SysMessagingAttachmentMapper(ref oAttach, oAttachRow);
                try
                {
                    if(p_objGenericMsgItem.Attachments == null)
                        p_objGenericMsgItem.Attachments = new ArrayList();

                    // Only attachments carrying byte content or an embedded message are kept.
                    if(oAttach != null && (oAttach.AsArray != null || null != oAttach.EmbeddedMessage))
                    {
                        if (oAttach.FileSize == 0 && null != oAttach.EmbeddedMessage)
                        {
                            // The match is on the exact runtime type name in lower case, so a
                            // subclass of these item types falls through and keeps FileSize 0.
                            switch(oAttach.EmbeddedMessage.GetType().ToString().ToLower())
                            {
                                case "torteza.sysmessagingitems.contactitem":
                                    ContactItem oContact = (ContactItem)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oContact.Size;
                                    break;

                                case "torteza.sysmessagingitems.appointmentitem":
                                    AppointmentItem oAppointment = (AppointmentItem)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oAppointment.Size;
                                    break;

                                case "torteza.sysmessagingitems.noteitem":
                                    NoteItem oNote = (NoteItem)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oNote.Size;
                                    break;

                                case "torteza.sysmessagingitems.journalitem":
                                    JournalItem oJournal = (JournalItem)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oJournal.Size;
                                    break;

                                case "torteza.sysmessagingitems.taskitem":
                                    TaskItem oTask = (TaskItem)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oTask.Size;
                                    break;

                                case "torteza.sysmessagingitems.mail":
                                    Mail oMail = (Mail)oAttach.EmbeddedMessage;
                                    oAttach.FileSize = oMail.Size;
                                    break;
                            }
                        }

                        // The attachment ID is the row's "ID" cell as text. A table without that
                        // column throws here, and like any failure in this row it is swallowed, so
                        // the row is skipped.
                        AttachmentID oID = new AttachmentID();
                        oID.m_strAttachmentID = oAttachRow["ID"].ToString();
                        oAttach.Attachment_ID = oID;

                        p_objGenericMsgItem.Attachments.Add(oAttach);
                    }
                }
                catch(System.Exception)
                {
                }
            }

            return true;
        }

        /// <summary>
        /// Trims the String
        /// </summary>
        /// <param name="p_strToTrim">String which needs to Trim</param>
        /// <returns>string</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal string TrimString(string p_strToTrim)
        {
            int i = 0;
            char[] arrayChar = null;
            try
            {
                if (p_strToTrim != null)
                {
                    arrayChar = p_strToTrim.ToCharArray();

                    while (i < arrayChar.Length)
                    {
                        if (!char.IsControl(arrayChar[i]))
                        {
                            break;
                        }
                        i++;
                    }

                    if (i < arrayChar.Length)
                        Array.Copy(arrayChar, i, arrayChar, 0, arrayChar.Length - i);

                    return new string(arrayChar, 0, arrayChar.Length - i);
                }
                return p_strToTrim;
            }
            catch (System.Exception)
            {
                return p_strToTrim;
            }
        }
        
        /// <summary>
        /// Rewrites a ';'-separated name list, appending " &lt;address&gt;" to each name found in
        /// the item's Recipients whose EmailID contains "@". For "Ann; Bob" with a recipient Ann
        /// whose EmailID is E, the result is "Ann &lt;E&gt;;Bob;". p_strToUpdate must not be null,
        /// because Split is called outside any catch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected string getEmailAddrFrmRecipientNames(GenericMessageItem p_objGeneric, string p_strToUpdate)
        {
            string toFrom = p_strToUpdate;

            string[] emailAddresses = toFrom.Split(';');
            StringBuilder strTotalIds = new StringBuilder();
            for(int nCnt = 0; nCnt < emailAddresses.Length; nCnt++)
            {
                try
                {
                    string strName = emailAddresses[nCnt].Trim();
                    bool bFound = false;
                    // If Recipients is null, the lookup throws and the outer catch drops that name
                    // entirely from the rebuilt list.
                    for(int nRcpt = 0; nRcpt < p_objGeneric.Recipients.Count; nRcpt++)
                    {
                        try
                        {
                            string strSearchName = null;
                            string strID = null;
                            if(null != p_objGeneric.Recipients[nRcpt])
                            {
                                if(!string.IsNullOrEmpty(((DistListEntry)p_objGeneric.Recipients[nRcpt]).Name))
                                    strSearchName = ((DistListEntry)p_objGeneric.Recipients[nRcpt]).Name.Trim();
                                if(!string.IsNullOrEmpty(((DistListEntry)p_objGeneric.Recipients[nRcpt]).EmailID))
                                    strID = ((DistListEntry)p_objGeneric.Recipients[nRcpt]).EmailID;
                            }
                            // strID is only read once the names match. A matching recipient with
                            // an empty EmailID leaves strID null, so IndexOf throws and the inner
                            // catch moves on to the next recipient.
                            if(strSearchName == strName && -1 != strID.IndexOf("@"))
                            {
                                strTotalIds.Append(strName);
                                // A name that already contains "@" is written once, without
                                // repeating the address.
                                if(-1 == strName.IndexOf("@"))
                                    strTotalIds.Append(" <" + ((DistListEntry)p_objGeneric.Recipients[nRcpt]).EmailID + ">;");
                                else
                                    strTotalIds.Append(";");
                                bFound = true;
                                break;
                            }
                        }
                        catch 
                        {}
                    }
                    // Unmatched names, including empty pieces from doubled or trailing ';', are
                    // kept as they are.
                    if(!bFound)
                        strTotalIds.Append(strName + ";");
                }
                catch
                {}

            }
            // The rebuilt list replaces the input only when it is longer. For example, "Ann; Bob"
            // with no matches rebuilds to "Ann;Bob;", which has the same length of 8, so the
            // original is returned.
            if(strTotalIds.Length > p_strToUpdate.Length)
                p_strToUpdate = strTotalIds.ToString();

            return p_strToUpdate;
        }
        #endregion
    }
}
