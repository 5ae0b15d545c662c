/*
 * Builds a sticky-note item from one data row of named columns and its attachments, storing the
 * result on the parameter object rather than on the mapper. The constructor first gives every
 * property a neutral default, then lets each recognised, non-empty column overwrite its property,
 * then reads attachments with the inherited readAttachments. Values are converted per column: "1"
 * strings become booleans, some integers are kept only inside an accepted set, byte arrays become
 * hex strings or decoded text, and date text goes through DateTime.Parse. A column that fails to
 * convert is logged and skipped, so its property keeps the default set earlier.
 */
using System;
using System.Data;
using TORTEZA.SysMessagingItems;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    [Serializable]
    public class SysMessagingNoteMapper : SysMessagingMapper
    {
        /// <summary>
        /// The caller gets the note through p_oSysParams.m_objNote, which is replaced here with a
        /// fresh NoteItem. The order matters: defaults must be written before the row is read, or
        /// initialize would erase the column values, and attachments are read last. The bool
        /// returned by readNoteProperties is ignored, so a null row still yields a note holding
        /// only defaults.
        /// </summary>
        internal SysMessagingNoteMapper(SysItemMapperParams p_oSysParams)
        {
            p_oSysParams.m_objNote = new NoteItem();
            initialize(p_oSysParams.m_objNote);
            readNoteProperties(p_oSysParams.m_objNote, p_oSysParams.m_objDataRow);
            readAttachments(p_oSysParams.m_objNote, p_oSysParams.m_Attachments);
        }

        /// <summary>
        /// Sets every property listed here to a neutral value so that columns absent from the row,
        /// or skipped as empty or failing, leave a known state. Most values are null, false, zero
        /// or DateTime.MinValue, which stands for a time that was never set. Flags, Importance and
        /// Priority default to 1, and IPMClass defaults to "IPM.StickyNote" with the matching
        /// StickyNote class type.
        /// </summary>
        private void initialize(NoteItem p_oNote)
        {
            p_oNote._Reserved4 = 0;
            p_oNote._Reserved5 = 0;
            p_oNote.AlternateRecipientAllowed = false;
            p_oNote.AutoForwarded = false;
            p_oNote.BCC = null;
            p_oNote.BillingInformation = null;
            p_oNote.Body = null;
            p_oNote.BodyFormat = 0;
            p_oNote.Categories = null;
            p_oNote.CC = null;
            p_oNote.Color = 0;
            p_oNote.Companies = null;
            p_oNote.ConversationIndex = null;
            p_oNote.ConversationTopic = null;
            p_oNote.CreationTime = DateTime.MinValue;
            p_oNote.DeferredDeliveryTime = DateTime.MinValue;
            p_oNote.DeleteAfterSubmit = false;
            p_oNote.DownloadPictures = false;
            p_oNote.EntryID = null;
            p_oNote.ExpiryTime = DateTime.MinValue;
            p_oNote.Flags = 1;
            p_oNote.FlagDueBy = DateTime.MinValue;
            p_oNote.FlagIcon = 0;
            p_oNote.FlagRequest = null;
            p_oNote.FlagStatus = 0;
            p_oNote.Height = 0;
            p_oNote.HidePaperClip = false;
            p_oNote.HTMLBody = null;
            p_oNote.Importance = 1;
            p_oNote.IPMClass = "IPM.StickyNote";
            p_oNote.m_objIPMClassType = IPMClassType.StickyNote;
            p_oNote.InternetCodepage = 0;
            p_oNote.LastModificationTime = DateTime.MinValue;
            p_oNote.Left = 0;
            p_oNote.Mileage = null;
            p_oNote.Modified = false;
            p_oNote.NoAging = false;
            p_oNote.OriginatorDeliveryReportRequested = false;
            p_oNote.OutlookInternalVersion = 0;
            p_oNote.OutlookVersion = null;
            p_oNote.ReadReceiptRequested = false;
            p_oNote.ReceivedByEntryID = null;
            p_oNote.ReceivedByName = null;
            p_oNote.ReceivedOnBehalfOfEntryID = null;
            p_oNote.ReceivedOnBehalfOfName = null;
            p_oNote.ReceivedTime = DateTime.MinValue;
            p_oNote.RecipientReassignmentProhibited = false;
            p_oNote.ReminderOverrideDefault = false;
            p_oNote.ReminderPlaySound = false;
            p_oNote.ReminderSet = false;
            p_oNote.ReminderSoundFile = null;
            p_oNote.ReminderTime = DateTime.MinValue;
            p_oNote.ReplyRecipientNames = null;
            p_oNote.RTFBody = null;
            p_oNote.SenderEmailAddress = null;
            p_oNote.SenderEmailType = null;
            p_oNote.SenderEntryID = null;
            p_oNote.SenderName = null;
            p_oNote.Sensitivity = 0;
            p_oNote.Sent = false;
            p_oNote.SentOn = DateTime.MinValue;
            p_oNote.SentOnBehalfOfEmailAddress = null;
            p_oNote.SentOnBehalfOfEmailType = null;
            p_oNote.SentOnBehalfOfEntryID = null;
            p_oNote.SentOnBehalfOfName = null;
            p_oNote.Size = 0;
            p_oNote.Subject = null;
            p_oNote.Submitted = false;
            p_oNote.To = null;
            p_oNote.Top = 0;
            p_oNote.UnRead = false;
            p_oNote.VotingOptions = null;
            p_oNote.VotingResponse = null;
            p_oNote.Width = 0;
            p_oNote.TaskMode = 0;
            p_oNote.Priority = 1;
            p_oNote.HasAttachment = false;
        }

        /// <summary>
        /// Walks every column of the row's table and copies the ones it recognises into the note.
        /// It returns false only for a null row, leaving the note untouched, and otherwise returns
        /// true. Each column is converted inside its own try block, so one bad value does not stop
        /// the remaining columns.
        /// </summary>
        private bool readNoteProperties(NoteItem p_oNote, DataRow p_objDataRow)
        {
            string sEntryIdString  = string.Empty;
            string sSenderEntryIdString = string.Empty;

            if (p_objDataRow == null)
                return false;

            // The class type is set to StickyNote here and is not changed by the "IPM Class"
            // column below, which only replaces the IPMClass string. The two can therefore differ
            // when a row carries another class name.
            p_oNote.m_objIPMClassType = IPMClassType.StickyNote;
            foreach (DataColumn p_objColumn in p_objDataRow.Table.Columns)
            {
                try
                {
                    // A DBNull or any value whose text is empty is skipped, so the property keeps
                    // its default. An empty "Email Subject", for example, leaves Subject null
                    // rather than "".
                    if (p_objDataRow[p_objColumn] == DBNull.Value || string.IsNullOrEmpty(p_objDataRow[p_objColumn].ToString()))
                    {
                        continue;
                    }
                    // Column names must match exactly as written, case and spacing included. A
                    // column with any other name reaches the default branch and is ignored.
                    switch (p_objColumn.ColumnName)
                    {
                        #region Reader Column Name

                        case "IsDeleted":
                            // The value is cast straight to bool, so a column holding text or a
                            // number throws here; the catch below logs it and IsDeleted stays
                            // unset.
                            p_oNote.IsDeleted = (bool)p_objDataRow[p_objColumn];
                            break;
                        case "PrAlternate Recipient Allowed":
                            // Only the exact text "1" gives true; "0", "True" or any other text
                            // gives false. The other "1"-style boolean columns below follow the
                            // same rule.
                            p_oNote.AlternateRecipientAllowed = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;                        
                        case "BCC Addresses":
                            p_oNote.BCC = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Billing Information":
                            p_oNote.BillingInformation = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Plain Text Email Body":
                            p_oNote.Body = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Body Format":
                            p_oNote.BodyFormat = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Keywords":
                            p_oNote.Categories = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "CC Addresses":
                            p_oNote.CC = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Note Color":
                            p_oNote.Color = ConvertToInt(p_objDataRow, p_objColumn);
                            // Colours outside 0 to 4 are replaced by 3. A stored 7 or -1 becomes
                            // 3, while 0 through 4 are kept as read.
                            p_oNote.Color = (p_oNote.Color < 0 || p_oNote.Color > 4) ? 3 : p_oNote.Color;
                            break;
                        case "Task Companies":
                            p_oNote.Companies = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Contacts":
                            p_oNote.Contacts = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Conversation Index":
                            p_oNote.ConversationIndex = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Conversation Topic":
                            p_oNote.ConversationTopic = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Creation Date":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.CreationTime = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "Appointment Reminder Time":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.FlagDueBy = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "PR_FLAG_ICON":
                            p_oNote.FlagIcon = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "FollowUp":
                            p_oNote.FlagRequest = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Flags":
                            // Only bits 1 and 8 of the stored value are carried into Flags, and
                            // each also sets an inverse boolean. For 9, Flags becomes 9 with
                            // UnRead and Sent both false; for 6, Flags becomes 0 and both are
                            // true. Without this column Flags stays at its default of 1 while
                            // UnRead and Sent stay false.
                            int flagValue = ConvertToInt(p_objDataRow, p_objColumn);
                            int flagValueConverted = 0;
                            if ((flagValue & 1) == 1)
                                flagValueConverted |= 1;
                            p_oNote.UnRead = ((flagValue & 1) == 1 ? false : true);
                            flagValueConverted = ((flagValue & 8) == 8 ? flagValueConverted | 8 : flagValueConverted);
                            p_oNote.Sent = ((flagValue & 8) == 8 ? false : true);
                            p_oNote.Flags = flagValueConverted;
                            break;
                        case "Note Height":
                            p_oNote.Height = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Hide Attachments":
                            p_oNote.HidePaperClip = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;
                        case "HTML Email Body":
                            // Decodes the stored bytes with the row's "Internet Code Page", or as
                            // Latin-1 when there is none. A column that does not hold a byte array
                            // throws on the cast, and the note keeps a null HTMLBody.
                            int iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                            p_oNote.HTMLBody = Encoding.UTF8.GetString(Encoding.Convert(iCodePage > 0 ? Encoding.GetEncoding(iCodePage) : Encoding.GetEncoding("iso-8859-1"), Encoding.UTF8, (byte[])p_objDataRow[p_objColumn]));
                            break;
                        case "Importance Level":
                            int importance = ConvertToInt(p_objDataRow, p_objColumn);
                            // Only 0, 1 and 2 are accepted; any other number leaves Importance at
                            // its default of 1.
                            if (importance == 2 ||
                                importance == 1 ||
                                importance == 0)
                                p_oNote.Importance = importance;
                            break;
                        case "Internet Code Page":
                            p_oNote.InternetCodepage = ConvertToInt(p_objDataRow, p_objColumn);
                            break;                       
                        case "Modification Date":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.LastModificationTime = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "Note Left":
                            p_oNote.Left = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "IPM Class":
                            p_oNote.IPMClass = p_objDataRow[p_objColumn].ToString();
                            break;                       
                        case "Mileage":
                            p_oNote.Mileage = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "No Aging":
                            p_oNote.NoAging = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;
                        case "Global Delivery Report":
                            p_oNote.OriginatorDeliveryReportRequested = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;                        
                        // This case is reached only by a column with exactly this spelling.
                        case "Outllok Internal Version":
                            p_oNote.OutlookInternalVersion = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Outlook Version":
                            p_oNote.OutlookVersion = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Read Receipt":
                            p_oNote.ReadReceiptRequested = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;                       
                        case "Date":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.ReceivedTime = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "Reassignment Prohibited":
                            p_oNote.RecipientReassignmentProhibited = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;
                        case "Reminder Alarm":
                            p_oNote.ReminderSet = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;
                        case "Reminder Time":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.ReminderTime = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "RTF Compressed Body":
                            string decompressedRTFBody;
                            // The column must hold a byte array; the cast throws otherwise and
                            // RTFBody stays null. The byte array is handed to LzfuDecoderVersion2,
                            // and the string it returns through the out parameter becomes RTFBody.
                            LzfuDecoderVersion2((byte[])p_objDataRow[p_objColumn], out decompressedRTFBody);
                            p_oNote.RTFBody = decompressedRTFBody;
                            break;
                        case "Second Sender Address":
                            p_oNote.SenderEmailAddress = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Second Sender Access Method":
                            p_oNote.SenderEmailType = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Second Sender Structure":
                            // The bytes become uppercase hex with the dashes from BitConverter
                            // removed, so {0x0A, 0xFF} becomes "0AFF". A value that is not a byte
                            // array throws on the cast and is logged.
                            p_oNote.SenderEntryID = ((byte[])p_objDataRow[p_objColumn] == null) ? "" : BitConverter.ToString((byte[])p_objDataRow[p_objColumn]).Replace("-", "");
                            break;
                        case "Second Sender Structure Name":
                            p_oNote.SenderName = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Sensitivity":
                            int sensitiveValue = ConvertToInt(p_objDataRow, p_objColumn);
                            // Only 0 through 3 are accepted; any other number leaves Sensitivity
                            // at 0.
                            if (sensitiveValue == 3 ||
                                sensitiveValue == 0 ||
                                sensitiveValue == 1 ||
                                sensitiveValue == 2)
                                p_oNote.Sensitivity = sensitiveValue;
                            break;
                        case "Submit date":
                            if (p_objDataRow[p_objColumn] != DBNull.Value && p_objDataRow[p_objColumn].ToString() != "")
                                p_oNote.SentOn = DateTime.Parse(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "Sender Address":
                            p_oNote.SentOnBehalfOfEmailAddress = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Sender Access Method":
                            p_oNote.SentOnBehalfOfEmailType = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Sender Structure":
                            // Same hex conversion as "Second Sender Structure", stored as
                            // SentOnBehalfOfEntryID.
                            p_oNote.SentOnBehalfOfEntryID = ((byte[])p_objDataRow[p_objColumn] == null) ? "" : BitConverter.ToString((byte[])p_objDataRow[p_objColumn]).Replace("-", "");
                            break;
                        case "Sender Structure Name":
                            p_oNote.SentOnBehalfOfName = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Message Size":
                            p_oNote.Size = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Email Subject":
                            p_oNote.Subject = TrimString(p_objDataRow[p_objColumn].ToString());
                            break;
                        case "Sent To Address":
                            p_oNote.To = p_objDataRow[p_objColumn].ToString();
                            break;
                        case "Note Top":
                            p_oNote.Top = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Note Width":
                            p_oNote.Width = ConvertToInt(p_objDataRow, p_objColumn);
                            break;
                        case "Task Mode":
                            // The value is cast to string before parsing, so a column holding a
                            // number rather than text throws an InvalidCastException, and
                            // non-numeric text throws a FormatException. Either way the catch logs
                            // it and TaskMode stays 0; Priority below behaves the same and stays
                            // 1.
                            p_oNote.TaskMode = Int32.Parse((string)p_objDataRow[p_objColumn]);
                            break;
                        case "Priority":
                            p_oNote.Priority = Int32.Parse((string)p_objDataRow[p_objColumn]);
                            break;
                        case "Has Attachment":
                            p_oNote.HasAttachment = ((p_objDataRow[p_objColumn].ToString() == "1") ? true : false);
                            break;
                        
                        #endregion  
                        // Unrecognised columns are ignored without logging.
                        default:
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Logs the failing column name, the message and the stack trace through the
                    // shared static log, then moves on to the next column. The property being set
                    // keeps whatever value it had before this column.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + p_objColumn.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(e.Message);
                    PSTReaderManager.m_objLogFile.Fatal(e.StackTrace);
                }
            }
            // True means the row was walked, not that every column converted; failures appear only
            // in the log.
            return true;
        }
    }
}
