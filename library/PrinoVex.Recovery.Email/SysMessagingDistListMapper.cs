/*
 * Builds a DistListItem from one DataRow whose column names label its properties, and stores the
 * item in the SysItemMapperParams object passed to the constructor. The constructor fixes the
 * order of work. initialize gives each property it touches a default, then readDistListProperties
 * overwrites those whose column holds a non-empty value, and readAttachments runs last with the
 * row's attachments. The "DistList Members" and "DistList OneOffMembers" columns hold hex text,
 * which readMembers parses into binary records and appends as DistListEntry objects to one shared
 * Members list. A failing column is logged and skipped, so the item keeps that property's default.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.IO;
using TORTEZA.SysMessagingItems;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public class SysMessagingDistListMapper : SysMessagingMapper
    {
        /// <summary>
        /// Does the whole mapping at construction time. The new item is stored in
        /// p_objSysItemParams.m_objDistList before any reading starts. Defaults are written before
        /// the row is read, so absent or empty columns keep them.
        /// </summary>
        internal SysMessagingDistListMapper( SysItemMapperParams p_objSysItemParams )
        {
            p_objSysItemParams.m_objDistList = new DistListItem();
            initialize( p_objSysItemParams.m_objDistList );
            readDistListProperties( p_objSysItemParams.m_objDistList , p_objSysItemParams.m_objDataRow );
            readAttachments( p_objSysItemParams.m_objDistList , p_objSysItemParams.m_Attachments );
        }

        /// <summary>
        /// Initialize the DistListItem
        /// Any default value can be set here.
        /// </summary>
        private void initialize(DistListItem p_oDistList)
        {
            // Strings default to null, times to DateTime.MinValue and numbers mostly to zero. A
            // column replaces one of these values only when that column is present and holds a
            // non-empty value.
            p_oDistList._Reserved4 = 0;
            p_oDistList._Reserved5 = 0;
            p_oDistList.AlternateRecipientAllowed = false;
            p_oDistList.AutoForwarded = false;
            p_oDistList.BCC = null;
            p_oDistList.BillingInformation = null;
            p_oDistList.Body = null;
            p_oDistList.BodyFormat = 0;
            p_oDistList.Categories = null;
            p_oDistList.CC = null;
            p_oDistList.Companies = null;
            p_oDistList.ConversationIndex = null;
            p_oDistList.ConversationTopic = null;
            p_oDistList.CreationTime = DateTime.MinValue;
            p_oDistList.DeferredDeliveryTime = DateTime.MinValue;
            p_oDistList.DeleteAfterSubmit = false;
            p_oDistList.Department = null;
            p_oDistList.DownloadPictures = false;
            p_oDistList.EntryID = null;
            p_oDistList.ExpiryTime = DateTime.MinValue;
            p_oDistList.FileAs = null;
            p_oDistList.FileUnderId = 0;
            // Flags 1, together with the UnRead false and Sent true set below, matches how
            // readDistListProperties decodes a Flags value. With bit 1 set the item reads as not
            // unread, and with bit 8 clear it reads as sent.
            p_oDistList.Flags = 1;
            p_oDistList.FlagDueBy = DateTime.MinValue;
            p_oDistList.FlagIcon = 0;
            p_oDistList.FlagRequest = null;
            p_oDistList.FlagStatus = 0;
            p_oDistList.HidePaperClip = false;
            p_oDistList.HTMLBody = null;
            p_oDistList.IMAddress = null;
            // The item starts as a contact class. The "IPM Class" column can replace the IPMClass
            // string, but m_objIPMClassType stays IPM_CONTACT.
            p_oDistList.IPMClass = "IPM.Contact";
            p_oDistList.m_objIPMClassType = IPMClassType.IPM_CONTACT;
            // Importance stays 1 when the "Importance Level" column holds a number outside 0 to 2.
            p_oDistList.Importance = 1;
            p_oDistList.InternetCodepage = 0;
            p_oDistList.Journal = false;
            p_oDistList.Language = null;
            p_oDistList.LastModificationTime = DateTime.MinValue;
            p_oDistList.MemberCount = 0;
            p_oDistList.Members = null;
            p_oDistList.MessageClass = null;
            p_oDistList.Mileage = null;
            p_oDistList.Modified = false;
            p_oDistList.Mileage = null;
            p_oDistList.Modified = false;
            p_oDistList.NoAging = false;
            p_oDistList.OriginatorDeliveryReportRequested = false;
            p_oDistList.OutlookInternalVersion = 0;
            p_oDistList.OutlookVersion = null;
            p_oDistList.ReadReceiptRequested = false;
            p_oDistList.ReceivedByEntryID = null;
            p_oDistList.ReceivedByName = null;
            p_oDistList.ReceivedOnBehalfOfEntryID = null;
            p_oDistList.ReceivedOnBehalfOfName = null;
            p_oDistList.ReceivedTime = DateTime.MinValue;
            p_oDistList.RecipientReassignmentProhibited = false;
            p_oDistList.ReferredBy = null;
            p_oDistList.ReminderOverrideDefault = false;
            p_oDistList.ReminderPlaySound = false;
            p_oDistList.ReminderSet = false;
            p_oDistList.ReminderSoundFile = null;
            p_oDistList.ReminderTime = DateTime.MinValue;
            p_oDistList.ReplyRecipientNames = null;
            p_oDistList.RTFBody = null;
            p_oDistList.SenderEmailAddress = null;
            p_oDistList.SenderEmailType = null;
            p_oDistList.SenderEntryID = null;
            p_oDistList.SenderName = null;
            p_oDistList.Sensitivity = 0;
            p_oDistList.Sent = true;
            p_oDistList.SentOn = DateTime.MinValue;
            p_oDistList.SentOnBehalfOfEmailAddress = null;
            p_oDistList.SentOnBehalfOfEmailType = null;
            p_oDistList.SentOnBehalfOfEntryID = null;
            p_oDistList.SentOnBehalfOfName = null;
            p_oDistList.Size = 0;
            p_oDistList.Subject = null;
            p_oDistList.Submitted = false;
            p_oDistList.Title = null;
            p_oDistList.To = null;
            p_oDistList.UnRead = false;
            p_oDistList.VotingOptions = null;
            p_oDistList.VotingResponse = null;
            
            // Properties such as CheckSum, DLName, Contacts, Private, Priority and the Business
            // ones get no default here. They keep whatever a new DistListItem starts with until a
            // column sets them.
            p_oDistList.ReplyRequested = false;
            p_oDistList.ResponseRequested = false;
            p_oDistList.ReminderMinutesBeforeStart = 0;
            p_oDistList.TaskMode = 0;
            p_oDistList.AddressCountryCode = null;
            p_oDistList.Location = null;
        }

        /// <summary>
        /// Turns an even-length hex string into bytes, two characters per byte, so "0A1F" gives
        /// {0x0A, 0x1F}. Null or odd-length input returns null. A pair that is not hex ends the
        /// loop through the empty catch. The earlier bytes are kept and that byte and every later
        /// one stay zero, so "0AZZ1F" gives {0x0A, 0x00, 0x00}.
        /// </summary>
        private byte[] HexString2Bytes(string hexString)
        {
            if (hexString == null) return null;
            int lenString = hexString.Length;
            if (lenString % 2 == 1) return null;
            int nNumByte = lenString / 2;
            byte[] byteRet = new byte[nNumByte];
            try
            {
                for (int n = 0; n != nNumByte; ++n)
                {
                    byteRet[n] = (byte)int.Parse(
                        hexString.Substring(n * 2, 2),
                        System.Globalization.NumberStyles.HexNumber);
                }
            }
            catch (Exception)
            {
            }
            return byteRet;
        }

        /// <summary>
        /// Read specific contact properties from the specific rows in the table.
        /// </summary>
        /// <param name="p_oDistList">DistListItem object</param>
        /// <param name="p_objDataRow">Row containg the item</param>
        /// <returns>true if able to read the properties else false</returns>
        private bool readDistListProperties(DistListItem p_oDistList, DataRow p_objDataRow)
        {
            string MessageBodyText = string.Empty;
            string AttachmentData = string.Empty;
            // Returns false only for a null row. Once a row exists the method returns true however
            // many columns fail, because each failure is caught and logged inside the loop.
            if (p_objDataRow == null)
                return false;
            p_oDistList.m_objIPMClassType = IPMClassType.IPM_CONTACT;
            // Columns are taken in the table's order and each is handled on its own. A name that
            // matches no case below is ignored, and the match is exact and case-sensitive. A throw
            // in one case is logged under that column's name, the property keeps its earlier
            // value, and the loop moves on.
            foreach (DataColumn column in p_objDataRow.Table.Columns)
            {
                try
                {
                    // DBNull and any value whose text is empty are skipped, so an empty column
                    // never clears a default.
                    if (p_objDataRow[column] != System.DBNull.Value && !String.IsNullOrEmpty(p_objDataRow[column].ToString()))
                    {
                        switch (column.ColumnName)
                        {
                            case "PrAlternate Recipient Allowed":
                                // Flag columns like this one are true only when the cell's text is
                                // exactly "1". The values "0", "true" and "-1" all give false.
                                p_oDistList.AlternateRecipientAllowed = p_objDataRow[column].ToString() == "1"
                                                                          ? true
                                                                          : false;
                                break;
                            case "BCC Addresses":
                                p_oDistList.BCC = p_objDataRow[column].ToString();
                                break;
                            case "Billing Information":
                                p_oDistList.BillingInformation = p_objDataRow[column].ToString();
                                break;
                            case "Plain Text Email Body":
                                p_oDistList.Body = p_objDataRow[column].ToString();
                                break;
                            case "Body Format":
                                p_oDistList.BodyFormat = ConvertToInt(p_objDataRow, column);
                                break;
                            case "Keywords":
                                p_oDistList.Categories = p_objDataRow[column].ToString();
                                break;
                            case "CC Addresses":
                                p_oDistList.CC = p_objDataRow[column].ToString();
                                break;
                            case "Distlist CheckSum":
                                p_oDistList.CheckSum = ConvertToInt(p_objDataRow, column);
                                break;
                            case "Task Companies":
                                p_oDistList.Companies = p_objDataRow[column].ToString();
                                break;
                            case "Contacts":
                                p_oDistList.Contacts = p_objDataRow[column].ToString();
                                break;
                            case "Conversation Index":
                                try
                                {
                                    // Only a byte[] cell is used, checked by its type name. Its
                                    // bytes become uppercase hex without separators, so {0x01,
                                    // 0xAB} gives "01AB". A cell of another type leaves
                                    // ConversationIndex null, and the inner catch stops a failure
                                    // here from reaching the log.
                                    if (p_objDataRow[column].GetType().ToString().Equals("system.byte[]", StringComparison.OrdinalIgnoreCase))
                                        p_oDistList.ConversationIndex = BitConverter.ToString((byte[])p_objDataRow[column]).Replace("-", "");
                                }
                                catch { }
                                break;
                            case "Conversation Topic":
                                p_oDistList.ConversationTopic = p_objDataRow[column].ToString();
                                break;
                            case "Creation Date":
                                // DateTime.Parse reads the text with the current culture. Text it
                                // cannot read throws and is logged, and the time stays at
                                // DateTime.MinValue. The other date columns below work the same
                                // way.
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.CreationTime = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "DistList DLName":
                                p_oDistList.DLName = p_objDataRow[column].ToString();
                                break;
                            // The column name and the property differ here. This column fills
                            // FlagDueBy, while the "Reminder Time" column fills ReminderTime.
                            case "Appointment Reminder Time":
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.FlagDueBy = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "PR_FLAG_ICON":
                                p_oDistList.FlagIcon = ConvertToInt(p_objDataRow, column);
                                break;
                            case "FollowUp":
                                p_oDistList.FlagRequest = p_objDataRow[column].ToString();
                                break;
                            case "Flags":
                                // With bit 1 set the item reads as not unread, and with bit 8 set
                                // as not sent; the raw value is kept as well. For example, 9 (bits
                                // 1 and 8) gives UnRead false and Sent false, and 0 gives UnRead
                                // true and Sent true.
                                int nFlags = ConvertToInt(p_objDataRow, column);
                                p_oDistList.UnRead = ((nFlags & 1) == 1 ? 0 : 1) == 1;
                                p_oDistList.Sent = ((nFlags & 8) == 8 ? 0 : 1) == 1;
                                p_oDistList.Flags = nFlags;
                                break;
                            case "Hide Attachments":
                                p_oDistList.HidePaperClip = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "HTML Email Body":
                                // The cell must be a byte array, otherwise the cast throws. The
                                // bytes are read with the row's "Internet Code Page", or as
                                // ISO-8859-1 when there is none.
                                int iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                                // Encoding.Convert re-encodes the cell's bytes from the chosen
                                // code page to UTF-8, and GetString decodes those bytes into the
                                // HTML text. An unknown code page number makes GetEncoding throw,
                                // which is logged and leaves HTMLBody null.
                                p_oDistList.HTMLBody = System.Text.Encoding.UTF8.GetString(
                                    System.Text.Encoding.Convert(iCodePage > 0 ? System.Text.Encoding.GetEncoding(iCodePage) : System.Text.Encoding.GetEncoding("iso-8859-1"), System.Text.Encoding.UTF8, (byte[])(p_objDataRow[column])));
                                break;
                            case "Importance Level":
                                // Only 0, 1 and 2 are taken. Any other number leaves Importance at
                                // its default of 1 and is not logged.
                                int nImportanceflags = ConvertToInt(p_objDataRow, column);
                                switch (nImportanceflags)
                                {
                                    case 0:
                                    case 1:
                                    case 2:
                                        p_oDistList.Importance = nImportanceflags;
                                        break;
                                }
                                break;
                            // The HTML case reads the code page straight from the row. It
                            // therefore gets the value whether this column comes before or after
                            // the HTML column.
                            case "Internet Code Page":
                                p_oDistList.InternetCodepage = ConvertToInt(p_objDataRow, column);
                                break;
                            case "Modification Date":
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.LastModificationTime = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "IPM Class":
                                p_oDistList.IPMClass = p_objDataRow[column].ToString();
                                break;
                            case "DistList Members":
                                // The cast needs a string cell, and any other type throws and is
                                // logged. This column and "DistList OneOffMembers" both append to
                                // the same Members list. When both are present, the list holds the
                                // entries of both, in column order.
                                readMembers((string)p_objDataRow[column], ref p_oDistList);
                                break;
                            case "Mileage":
                                p_oDistList.Mileage = p_objDataRow[column].ToString();
                                break;
                            case "No Aging":
                                p_oDistList.NoAging = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "DistList OneOffMembers":
                                readMembers((string)p_objDataRow[column], ref p_oDistList);
                                break;
                            case "Global Delivery Report":
                                p_oDistList.OriginatorDeliveryReportRequested = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Outllok Internal Version":
                                p_oDistList.OutlookInternalVersion = ConvertToInt(p_objDataRow, column);
                                break;
                            case "Outlook Version":
                                p_oDistList.OutlookVersion = p_objDataRow[column].ToString();
                                break;
                            case "Read Receipt":
                                p_oDistList.ReadReceiptRequested = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Outlook Recipient Structure Name":
                                p_oDistList.ReceivedByName = p_objDataRow[column].ToString();
                                break;
                            case "Date":
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.ReceivedTime = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "Reassignment Prohibited":
                                p_oDistList.RecipientReassignmentProhibited = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Reminder Alarm":
                                p_oDistList.ReminderSet = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Reminder Time":
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.ReminderTime = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "RTF Compressed Body":
                                string rtfBody;
                                // The cell must be a byte[], or the cast throws and is logged. The
                                // decoded text comes back through the out argument and replaces
                                // the null default.
                                LzfuDecoderVersion2((byte[])p_objDataRow[column], out rtfBody);
                                p_oDistList.RTFBody = rtfBody;
                                break;
                            case "Second Sender Address":
                                p_oDistList.SenderEmailAddress = p_objDataRow[column].ToString();
                                break;
                            case "Second Sender Access Method":
                                p_oDistList.SenderEmailType = p_objDataRow[column].ToString();
                                break;
                            case "Second Sender Structure":
                                // Stored as uppercase hex text of the byte[] cell, as with
                                // Conversation Index. Here, though, a cell of another type throws
                                // at the cast and is logged.
                                p_oDistList.SenderEntryID = (byte[])(p_objDataRow[column]) == null ? "" : BitConverter.ToString((byte[])p_objDataRow[column]).Replace("-", "");
                                break;
                            case "Second Sender Structure Name":
                                p_oDistList.SenderName = p_objDataRow[column].ToString();
                                break;
                            case "Sensitivity":
                                // Only 0 to 3 are taken. Any other number leaves Sensitivity at 0.
                                int nSensitivityflags = ConvertToInt(p_objDataRow, column);
                                switch (nSensitivityflags)
                                {
                                    case 0:
                                    case 1:
                                    case 2:
                                    case 3:
                                        p_oDistList.Sensitivity = nSensitivityflags;
                                        break;
                                }
                                break;
                            case "Submit date":
                                if (p_objDataRow[column] != System.DBNull.Value && p_objDataRow[column].ToString() != "")
                                    p_oDistList.SentOn = DateTime.Parse(p_objDataRow[column].ToString());
                                break;
                            case "Sender Address":
                                p_oDistList.SentOnBehalfOfEmailAddress = p_objDataRow[column].ToString();
                                break;
                            case "Sender Access Method":
                                p_oDistList.SentOnBehalfOfEmailType = p_objDataRow[column].ToString();
                                break;
                            case "Sender Structure":
                                p_oDistList.SentOnBehalfOfEntryID = (byte[])(p_objDataRow[column]) == null ? "" : BitConverter.ToString((byte[])p_objDataRow[column]).Replace("-", "");
                                break;
                            case "Sender Structure Name":
                                p_oDistList.SentOnBehalfOfName = p_objDataRow[column].ToString();
                                break;
                            case "Message Size":
                                p_oDistList.Size = ConvertToInt(p_objDataRow, column);
                                break;
                            case "Email Subject":
                                p_oDistList.Subject = p_objDataRow[column].ToString();
                                break;
                            case "Sent To Address":
                                p_oDistList.To = p_objDataRow[column].ToString();
                                break;
                            case "Reminder Minutes Before Appointment Start":
                                // Unlike the ConvertToInt columns, this column and the other
                                // Int32.Parse columns below need a string cell that holds a plain
                                // integer. "15" works, but "15.0" or a numeric cell type throws
                                // and is logged.
                                p_oDistList.ReminderMinutesBeforeStart = Int32.Parse((string)p_objDataRow[column]);
                                break;
                            case "Private flag":
                                p_oDistList.Private = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Task Mode":
                                p_oDistList.TaskMode = Int32.Parse((string)p_objDataRow[column]);
                                break;
                            case "Full Name":
                                p_oDistList.FileAs = p_objDataRow[column].ToString();
                                break;
                            case "ABP ArrayType":
                                p_oDistList.ABPArrayType = Int32.Parse((string)p_objDataRow[column]);
                                break;
                            case "Contact Is Journal":
                                p_oDistList.Journal = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Contact File UnderId":
                                p_oDistList.FileUnderId = Int32.Parse((string)p_objDataRow[column]);
                                break;
                            case "IM Address":
                                p_oDistList.IMAddress = p_objDataRow[column].ToString();
                                break;
                            case "Contact Referred By":
                                p_oDistList.ReferredBy = (string)p_objDataRow[column];
                                break;
                            case "Contact Department":
                                p_oDistList.Department = p_objDataRow[column].ToString();
                                break;
                            case "Address Country Code":
                                p_oDistList.AddressCountryCode = p_objDataRow[column].ToString();
                                break;
                            case "Business City":
                                p_oDistList.BusinessCity = p_objDataRow[column].ToString();
                                break;
                            case "Business Country":
                                p_oDistList.BusinessCountry = p_objDataRow[column].ToString();
                                break;
                            case "Business State":
                                p_oDistList.BusinessState = p_objDataRow[column].ToString();
                                break;
                            case "Company Name":
                                p_oDistList.Company = p_objDataRow[column].ToString();
                                break;
                            case "Department":
                                p_oDistList.DepartmentName = p_objDataRow[column].ToString();
                                break;
                            // Column names and property names differ in places. "Title" fills
                            // DisplayNamePrefix and "Job Title" fills Title. "Full Name" fills
                            // FileAs. "Contact Department" fills Department, while "Department"
                            // fills DepartmentName.
                            case "Title":
                                p_oDistList.DisplayNamePrefix = p_objDataRow[column].ToString();
                                break;
                            case "Contact Keywords":
                                p_oDistList.Keyword2 = p_objDataRow[column].ToString();
                                break;
                            case "Language":
                                p_oDistList.Language = p_objDataRow[column].ToString();
                                break;
                            case "Location":
                                p_oDistList.Location = p_objDataRow[column].ToString();
                                break;
                            case "Priority":
                                p_oDistList.Priority = Int32.Parse((string)p_objDataRow[column]);
                                break;
                            case "Reply Requested":
                                p_oDistList.ReplyRequested = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Response Requested":
                                p_oDistList.ResponseRequested = p_objDataRow[column].ToString() == "1" ? true : false;
                                break;
                            case "Email Subject Prefix":
                                p_oDistList.SubjectPrefix = p_objDataRow[column].ToString();
                                break;
                            case "Job Title":
                                p_oDistList.Title = p_objDataRow[column].ToString();
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Each failure writes three Fatal entries: the column name, the message and
                    // the stack trace. The exception is not rethrown.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + column.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                    PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            return true;
        }

        /// <summary>
        /// Works like HexString2Bytes but accepts a "0x" prefix and has no catch. A non-hex pair
        /// throws FormatException to the caller, and a null text throws on Length. The even-length
        /// check runs before the prefix is removed, which still works because the prefix has two
        /// characters. So "0x0A1F" passes and gives {0x0A, 0x1F}, and "0x0A1" fails with byteArray
        /// left null.
        /// </summary>
        private bool ParseHexString(string text, out byte[] byteArray)
        {
            byteArray = null;
            if (text.Length % 2 != 0)
                return false;

            if (text.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                text = text.Substring(2);
            }
            int Count = text.Length / 2;
            byteArray = new byte[Count];

            for (int i = 0; i < Count; i++)
            {
                byteArray[i] = byte.Parse(text.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }

            return true;
        }

        /// <summary>
        /// Parses one hex-encoded member blob and appends its entries to p_oDistList.Members. The
        /// blob holds a little-endian Int32 count, then that many Int32 offsets, then the records
        /// those offsets point to. MemberCount is kept equal to Members.Count on every path.
        /// </summary>
        private void readMembers(string p_data, ref DistListItem p_oDistList)
        {
            if (null == p_oDistList.Members)
                p_oDistList.Members = new ArrayList();
            // Set before the empty-data return, so MemberCount matches the list even when this
            // column adds nothing.
            p_oDistList.MemberCount = p_oDistList.Members.Count;

            if (string.IsNullOrEmpty(p_data)) return;

            int intLen = (p_data.Length/2) + ((p_data.Length/2 == 0) ? 0 : 1);

            byte[] dataByteArray = new byte[intLen];

            // ParseHexString is called outside the try below. A non-hex character therefore throws
            // back to readDistListProperties, which logs it for this column.
            if (!ParseHexString(p_data, out dataByteArray)) return;

            byte[] tempByteArray = null;
            MemoryStream input = null;
            BinaryReader binReader = null;
            MemoryStream detailedInfo = null;
            BinaryReader infoReader = null;

            ArrayList arrOffsets = null;
            int itemCount = 0;
            int index = 0;
            int startOffset = 0;
            int endOffset = 0;
            int lastOffset = 0;

            string dataString = string.Empty;
            StringBuilder sb = new StringBuilder();

            // A blob of fewer than 4 bytes cannot even hold the count.
            if (dataByteArray == null || dataByteArray.Length < 4)
                return;

            // This outer catch silences failures in the header. A bad count or offset table adds
            // no entries and logs nothing.
            try
            {
                input = new MemoryStream(dataByteArray);
                binReader = new BinaryReader(input);
                itemCount = binReader.ReadInt32();

                // The count and its offset table must leave at least one byte after the table.
                // With 2 items the table ends at byte 12, so the blob needs 13 bytes or more. A
                // negative count passes this check, but it yields no offsets and is rejected
                // below.
                if (itemCount * 4 + 4 >= dataByteArray.Length)
                    return;

                arrOffsets = new ArrayList();
                for (int i = 0; i < itemCount; i++)
                {
                    index = binReader.ReadInt32();
                    // An offset is kept only if it is above zero, points inside the blob, and
                    // (after the first) is higher than the last one kept. Offsets 12, 60, 50 keep
                    // 12 and 60 and drop 50.
                    if (index > 0 && index < dataByteArray.Length && (index > lastOffset || i == 0))
                    {
                        arrOffsets.Add(index);
                        lastOffset = index;
                    }
                }

                // One dropped offset makes the counts differ, so no entry at all is added from
                // this blob.
                if (itemCount != arrOffsets.Count)  //ignore corrupt offset data
                    return;

                for (int i = 0; i < arrOffsets.Count; i++)
                {
                    // This try covers one record. A record that throws, such as one shorter than
                    // the byte positions read from it, is skipped silently and the remaining
                    // records are still read.
                    try
                    {
                        // Despite its name, endOffset holds the record's length. Each record runs
                        // from its offset to the next offset, and the last one runs to the end of
                        // the blob. A 100-byte blob with offsets 12 and 60 gives a 48-byte record
                        // at 12 and a 40-byte record at 60.
                        startOffset = (int)arrOffsets[i];
                        if (i == arrOffsets.Count - 1)
                            endOffset = dataByteArray.Length - (int)arrOffsets[i];
                        else
                            endOffset = (int)arrOffsets[i + 1] - (int)arrOffsets[i];

                        if (endOffset <= 0)
                            continue;

                        // Each record is copied into its own array, so the fixed positions 20, 24
                        // and 45 used below count from the record's first byte.
                        tempByteArray = new byte[endOffset];
                        Array.Copy(dataByteArray, startOffset, tempByteArray, 0, endOffset);

                        detailedInfo = new MemoryStream(tempByteArray);
                        infoReader = new BinaryReader(detailedInfo);

                        // The first four bytes are read as entryID. The reader then jumps to byte
                        // 20 for two 16-bit values, nextOffset and flag, which decide how the
                        // record's text is read. A record shorter than 24 bytes throws here and is
                        // skipped.
                        int entryID = infoReader.ReadInt32();
                        detailedInfo.Seek(20, SeekOrigin.Begin);

                        UInt16 nextOffset = (UInt16)infoReader.ReadInt16();
                        UInt16 flag = (UInt16)infoReader.ReadInt16();

                        //MessageClass - (probably an AddressBook Provider ID - so ignore it if it's MS's default value of 1
                        if (endOffset == 45 /*Not unicode*/ && entryID == 0 /*EntryID is zero, which means it cant be edited/deleted*/ && nextOffset == 0x00 && flag == 0x00)
                        {
                            ;//ignore MessageClass
                        }
                        else
                        {
                            dataString = null;

                            // Flag bit 0x8000 means UTF-16 text from byte 24, and bit 0x0001 means
                            // ASCII text from byte 24. With neither bit set, the record is a wrapped
                            // entry ID, its type in the low 4 bits of byte 20: a wrapped one-off
                            // (type 0) has UTF-16 text from byte 45; one of a contact or list holds
                            // no text (its name and address are in the one-off members) and is
                            // skipped. A record shorter than its start byte throws and is skipped.
                            if ((flag & 0x8000) == 0x8000)
                                dataString = Encoding.Unicode.GetString(tempByteArray, 24, tempByteArray.Length - 24);
                            else if ((flag & 0x0001) == 0x0001)
                                dataString = Encoding.ASCII.GetString(tempByteArray, 24, tempByteArray.Length - 24);
                            else if ((nextOffset & 0x0F) != 0)
                                continue;
                            else
                            {
                                dataString = Encoding.Unicode.GetString(tempByteArray, 0x2d, tempByteArray.Length - 0x2d);
                            }

                            // new char[1] holds one NUL character, so the text splits at each
                            // '\0'. "List\0SMTP\0addr\0" gives "List", "SMTP", "addr" and an empty
                            // last piece.
                            string[] entryInfo = dataString.Split(new char[1]);

                            DistListEntry entry = new DistListEntry();
                            // The first three pieces become Name, Type and EmailID, in that order.
                            // With fewer pieces the later fields stay unset, and pieces past the
                            // third are dropped. A text with no NUL becomes the Name alone.
                            if (entryInfo.Length >= 3)
                            {
                                entry.Name = entryInfo[0];
                                entry.Type = entryInfo[1];
                                entry.EmailID = entryInfo[2];
                            }
                            else if (entryInfo.Length == 2)
                            {
                                entry.Name = entryInfo[0];
                                entry.Type = entryInfo[1];
                            }
                            else
                            {
                                entry.Name = entryInfo[0];
                            }

                            p_oDistList.Members.Add(entry);
                            p_oDistList.MemberCount++;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
