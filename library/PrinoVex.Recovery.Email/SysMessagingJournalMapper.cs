/*
 * Builds one JournalItem from a DataRow describing a journal entry and stores it on the parameter
 * object the caller passes in. All the work happens in the constructor, in a fixed order: it
 * creates the item, resets its properties to defaults, copies the recognised columns from the row,
 * then adds the attachments through the base mapper. Column reading walks every column of the
 * row's table, skips null or empty values and matches each column name against a fixed set of
 * names, ignoring the rest. A failure on one column is logged and reading carries on with the
 * next, so that property keeps its default.
 */
using log4net;
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;
using TORTEZA.SysMessagingItems;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The class declares no fields of its own, and construction is the whole job; callers read the
    /// result from the params object, not from this instance.
    /// </summary>
    [Serializable]
    /// <summary>
    ///     Maps a data row of a Journal Entry to a <see cref="JournalItem"/>
    /// </summary>
    /// <remarks>
    ///      Usage : SysMessagingJournalMapper objJournal = new SysMessagingJournalMapper(<paramref name="p_oSysParams"/>) ; 
    /// </remarks>
    public class SysMessagingJournalMapper : SysMessagingMapper
    {

        /// <summary>
        ///     Constructor to Initialize Journal Mapper
        /// </summary>
        /// <param name="p_oSysParams">
        ///     <para> Holds the data row, the attachments and receives the Journal Item </para>
        /// </param>
        /// <remarks> 
        ///      Usage : SysMessagingJournalMapper objJournal = new SysMessagingJournalMapper(p_oSysParams) ; 
        /// </remarks>
        internal SysMessagingJournalMapper(SysItemMapperParams p_oSysParams)
        {
            // The new item goes onto the params object first, because the constructor has no other
            // way to hand it back; after construction the caller reads p_oSysParams.m_objJournal.
            p_oSysParams.m_objJournal = new JournalItem();
            // initialize must run before readJrnlProperties, because it overwrites every property
            // it touches; in the reverse order the values read from the row would be lost. Any
            // column that is missing, empty or fails to convert leaves the default set here.
            initialize(p_oSysParams.m_objJournal);
            // The returned flag is not checked here, so a null data row leaves the item holding
            // only the defaults from initialize.
            readJrnlProperties(p_oSysParams.m_objJournal, p_oSysParams.m_objDataRow);
            // Attachments are added last, through the base mapper's readAttachments, using the
            // attachment data carried on the same params object.
            readAttachments(p_oSysParams.m_objJournal, p_oSysParams.m_Attachments);
        }

        /// <summary>
        ///     Method to initalize Journal Class Members 
        /// </summary>
        /// <remarks> 
        ///      Usage : initalize(<paramref name="p_oJournal"/>) ; 
        /// </remarks>
        #region initialize
        private void initialize(JournalItem p_oJournal)
        {
            // Reference properties are reset to null, counters and codes to 0, booleans to false
            // and dates to DateTime.MinValue. A date that is still DateTime.MinValue after mapping
            // means no matching column was parsed.
            p_oJournal._Reserved4 = 0;
            p_oJournal._Reserved5 = 0;
            p_oJournal.AlternateRecipientAllowed = false;
            p_oJournal.AutoForwarded = false;
            p_oJournal.BCC = null;
            p_oJournal.BillingInformation = null;
            p_oJournal.Body = null;
            p_oJournal.BodyFormat = 0;
            p_oJournal.Categories = null;
            p_oJournal.CC = null;
            p_oJournal.Companies = null;
            p_oJournal.ContactNames = null;
            p_oJournal.ConversationIndex = null;
            p_oJournal.ConversationTopic = null;
            p_oJournal.CreationTime = DateTime.MinValue;
            p_oJournal.DeferredDeliveryTime = DateTime.MinValue;
            p_oJournal.DeleteAfterSubmit = false;
            p_oJournal.DocPosted = false;
            p_oJournal.DocPrinted = false;
            p_oJournal.DocRouted = false;
            p_oJournal.DocSaved = false;
            p_oJournal.DownloadPictures = false;
            p_oJournal.Duration = 0;
            p_oJournal.End = DateTime.MinValue;
            p_oJournal.EntryID = null;
            p_oJournal.ExpiryTime = DateTime.MinValue;
            // The item starts marked as read, matching UnRead = false further down; a "Flags"
            // column later replaces both values together.
            p_oJournal.Flags = (int)PR_MESSAGE_FLAGS.MSGFLAG_READ;
            p_oJournal.FlagDueBy = DateTime.MinValue;
            p_oJournal.FlagIcon = 0;
            p_oJournal.FlagRequest = null;
            p_oJournal.FlagStatus = 0;
            p_oJournal.HidePaperClip = false;
            p_oJournal.HTMLBody = null;
            // Importance and Sensitivity start at their normal levels, and readJrnlProperties
            // keeps those levels whenever the row holds a value outside its accepted set.
            p_oJournal.Importance = (int)DataMigration.Importance.IMPORTANCE_NORMAL;
            // An "IPM Class" column replaces this string, but m_objIPMClassType stays JOURNAL
            // whatever the row says.
            p_oJournal.IPMClass = "IPM.Activity";//Journal
            p_oJournal.m_objIPMClassType = IPMClassType.JOURNAL;//Journal
            p_oJournal.InternetCodepage = 0;
            p_oJournal.LastModificationTime = DateTime.MinValue;
            p_oJournal.MessageClass = null;
            p_oJournal.Mileage = null;
            p_oJournal.Modified = false;
            p_oJournal.NoAging = false;
            p_oJournal.OriginatorDeliveryReportRequested = false;
            p_oJournal.OutlookInternalVersion = 0;
            p_oJournal.OutlookVersion = null;
            p_oJournal.ReadReceiptRequested = false;
            p_oJournal.ReceivedByEntryID = null;
            p_oJournal.ReceivedByName = null;
            p_oJournal.ReceivedOnBehalfOfEntryID = null;
            p_oJournal.ReceivedOnBehalfOfName = null;
            p_oJournal.ReceivedTime = DateTime.MinValue;
            p_oJournal.RecipientReassignmentProhibited = false;
            p_oJournal.ReminderOverrideDefault = false;
            p_oJournal.ReminderPlaySound = false;
            p_oJournal.ReminderSet = false;
            p_oJournal.ReminderSoundFile = null;
            p_oJournal.ReminderTime = DateTime.MinValue;
            p_oJournal.ReplyRecipientNames = null;
            p_oJournal.RTFBody = null;
            p_oJournal.SenderEmailAddress = null;
            p_oJournal.SenderEmailType = null;
            p_oJournal.SenderEntryID = null;
            p_oJournal.SenderName = null;
            p_oJournal.Sensitivity = (int)Sensitivity.NORMAL;
            p_oJournal.SentOn = DateTime.MinValue;
            p_oJournal.SentOnBehalfOfEmailAddress = null;
            p_oJournal.SentOnBehalfOfEmailType = null;
            p_oJournal.SentOnBehalfOfEntryID = null;
            p_oJournal.SentOnBehalfOfName = null;
            p_oJournal.Size = 0;
            p_oJournal.Start = DateTime.MinValue;
            p_oJournal.Subject = null;
            p_oJournal.Submitted = false;
            p_oJournal.To = null;
            p_oJournal.Type = null;
            p_oJournal.UnRead = false;
            p_oJournal.VotingOptions = null;
            p_oJournal.VotingResponse = null;
            p_oJournal.ReminderMinutesBeforeStart = 0;
            p_oJournal.Private = false;
            p_oJournal.CommonStart = DateTime.MinValue;
            p_oJournal.CommonEnd = DateTime.MinValue;
            p_oJournal.TaskMode = 0;
            p_oJournal.TypeDescription = null;
            p_oJournal.LogFlags = 0;
            p_oJournal.Priority = 0;
        }
        #endregion

        /// <summary> 
        ///      Method to read journal properties For a Journal Entry 
        /// </summary>
        /// <remarks> 
        ///      Usage : readJrnlProperties(<paramref name="p_oJournal"/>, <paramref name="p_objDataRow"/>) ; 
        /// </remarks>
        #region readMessageProperties
        private bool readJrnlProperties(JournalItem p_oJournal, DataRow p_objDataRow)
        {
            // Receives the decoded text from LzfuDecoderVersion2 and is used only in the "RTF
            // Compressed Body" case.
            string JournalDecstr;
            string saveMsg = string.Empty;

            // A null row returns false before any property changes, so the item keeps its
            // defaults.
            if (p_objDataRow == null) return false;
            // The class type is set again here so the item is marked as a journal even when this
            // method runs without initialize.
            p_oJournal.m_objIPMClassType = IPMClassType.JOURNAL;

            // Columns are visited in the table's column order. That order matters only where two
            // columns write the same property: "Body Format" and "RTF Compressed Body" both set
            // BodyFormat, and whichever comes later in the table wins.
            foreach (DataColumn dc in p_objDataRow.Table.Columns)
            {
                // Each column gets its own try block, so a bad cast or an unparsable date affects
                // only that column's property and the loop moves on.
                try
                {
                    // DBNull values and values whose text is empty are skipped, so an empty column
                    // never clears a default. A byte array's ToString is its type name, so binary
                    // columns always get past this check.
                    if (p_objDataRow[dc] == System.DBNull.Value || String.IsNullOrEmpty(p_objDataRow[dc].ToString()))
                    {
                        continue;
                    }

                    // Matching is exact and case sensitive on the column name, spaces included, so
                    // the names below must match the row's schema exactly as they are written.
                    switch (dc.ColumnName)
                    {
                        case "IsDeleted":
                            // This is a direct cast, so the column must hold a real bool. Any
                            // other type throws InvalidCastException, which is logged, and
                            // IsDeleted keeps whatever value it had, because initialize does not
                            // reset it.
                            p_oJournal.IsDeleted = (bool)p_objDataRow[dc];
                            break;
                        case "PrAlternate Recipient Allowed":
                            // For these flag columns only the exact text "1" gives true. A bool
                            // column holding true has the text "True", and values such as "0", "2"
                            // or "True" all give false.
                            p_oJournal.AlternateRecipientAllowed = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "BCC Addresses":
                            p_oJournal.BCC = p_objDataRow[dc].ToString();
                            break;
                        case "Billing Information":
                            p_oJournal.BillingInformation = p_objDataRow[dc].ToString();
                            break;
                        case "Plain Text Email Body":
                            p_oJournal.Body = p_objDataRow[dc].ToString();
                            break;
                        case "Body Format":
                            // ConvertToInt comes from the base mapper and turns the cell into the
                            // integer stored on the item.
                            p_oJournal.BodyFormat = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Keywords":
                            p_oJournal.Categories = p_objDataRow[dc].ToString();
                            break;
                        case "CC Addresses":
                            p_oJournal.CC = p_objDataRow[dc].ToString();
                            break;
                        case "Task Companies":
                            p_oJournal.Companies = p_objDataRow[dc].ToString();
                            break;
                        case "Contacts":
                            p_oJournal.Contacts = p_objDataRow[dc].ToString();
                            break;
                        case "Conversation Index":
                            p_oJournal.ConversationIndex = p_objDataRow[dc].ToString();
                            break;
                        case "Conversation Topic":
                            p_oJournal.ConversationTopic = p_objDataRow[dc].ToString();
                            break;
                        case "Creation Date":
                            // DateTime.Parse uses the current thread culture, so the same date
                            // text can be read differently on machines with different regional
                            // settings. Text that cannot be parsed throws FormatException, which
                            // is caught and logged, and CreationTime stays at DateTime.MinValue.
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != "") && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.CreationTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Journal DocPosted":
                            p_oJournal.DocPosted = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Journal DocPrinted":
                            p_oJournal.DocPrinted = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Journal DocRouted":
                            p_oJournal.DocRouted = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Journal DocSaved":
                            p_oJournal.DocSaved = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Journal Duration":
                            p_oJournal.Duration = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "End Time stamp":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != "") && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.End = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Appointment Reminder Time":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != "") && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.FlagDueBy = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "PR_FLAG_ICON":
                            p_oJournal.FlagIcon = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "FollowUp":
                            p_oJournal.FlagRequest = p_objDataRow[dc].ToString();
                            break;
                        case "Flags":
                            // The raw flags integer drives two properties: UnRead is derived from
                            // the read bit and Flags keeps the whole value.
                            int messageFlags = ConvertToInt(p_objDataRow, dc);
                            int FlagStr = (int)PR_MESSAGE_FLAGS.MSGFLAG_NONE;

                            FlagStr = messageFlags & (int)PR_MESSAGE_FLAGS.MSGFLAG_READ;
                            // UnRead is the inverse of the read bit. A value with that bit set
                            // gives UnRead = false, and a value without it gives UnRead = true.
                            p_oJournal.UnRead = (messageFlags & (int)PR_MESSAGE_FLAGS.MSGFLAG_READ) == (int)PR_MESSAGE_FLAGS.MSGFLAG_READ ? false : true;
                            FlagStr |= (messageFlags & (int)PR_MESSAGE_FLAGS.MSGFLAG_UNSENT) == (int)PR_MESSAGE_FLAGS.MSGFLAG_UNSENT ? (int)PR_MESSAGE_FLAGS.MSGFLAG_UNSENT : (int)PR_MESSAGE_FLAGS.MSGFLAG_NONE;

                            // The full value is stored unchanged, including any bits other than
                            // read and unsent.
                            p_oJournal.Flags = messageFlags;
                            break;
                        case "Hide Attachments":
                            p_oJournal.HidePaperClip = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "HTML Email Body":
                            // The code page is read straight from the "Internet Code Page" column
                            // of the same row, so the result does not depend on column order. If
                            // that column is absent or its value is 0 or less, ISO-8859-1 is used.
                            int iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                            // The cell must be a byte array; any other type throws and is logged.
                            // The bytes are re-encoded from the source code page to UTF-8 and then
                            // decoded to a string, so for code page 1252 the Windows-1252 bytes
                            // end up as the matching .NET text. A code page that
                            // Encoding.GetEncoding does not know throws, and HTMLBody stays null.
                            p_oJournal.HTMLBody = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(iCodePage > 0 ? System.Text.Encoding.GetEncoding(iCodePage) : System.Text.Encoding.GetEncoding("iso-8859-1"), System.Text.Encoding.UTF8, (byte[])p_objDataRow[dc]));
                            break;
                        case "Importance Level":
                            int importance = ConvertToInt(p_objDataRow, dc);
                            // Only the three defined importance levels are accepted. Any other
                            // number is dropped silently and the item keeps normal importance.
                            if (importance == (int)DataMigration.Importance.IMPORTANCE_LOW ||
                                importance == (int)DataMigration.Importance.IMPORTANCE_NORMAL ||
                                importance == (int)DataMigration.Importance.IMPORTANCE_HIGH)
                            {
                                p_oJournal.Importance = importance;
                            }
                            break;
                        case "Internet Code Page":
                            p_oJournal.InternetCodepage = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Modification Date":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != "") && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.LastModificationTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "IPM Class":
                            p_oJournal.IPMClass = p_objDataRow[dc].ToString();
                            break;
                        case "Mileage":
                            p_oJournal.Mileage = p_objDataRow[dc].ToString();
                            break;
                        case "No Aging":
                            p_oJournal.NoAging = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Global Delivery Report":
                            p_oJournal.OriginatorDeliveryReportRequested = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        // The case label must match the column name character for character as it
                        // is spelled here, or this value is never read.
                        case "Outllok Internal Version":
                            p_oJournal.OutlookInternalVersion = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Outlook Version":
                            p_oJournal.OutlookVersion = p_objDataRow[dc].ToString();
                            break;
                        case "Read Receipt":
                            p_oJournal.ReadReceiptRequested = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Outlook Recipient Structure Name":
                            p_oJournal.ReceivedByName = p_objDataRow[dc].ToString();
                            break;
                        case "Date":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.ReceivedTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Reassignment Prohibited":                            
                            p_oJournal.RecipientReassignmentProhibited = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Reminder Alarm":
                            p_oJournal.ReminderSet = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;
                        case "Reminder Time":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != "") && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.ReminderTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "RTF Compressed Body":
                            // The compressed RTF bytes are decoded by the base mapper's
                            // LzfuDecoderVersion2. BodyFormat is then forced to rich text,
                            // overriding a "Body Format" column read earlier, although a later one
                            // would override this again.
                            LzfuDecoderVersion2((byte[])p_objDataRow[dc], out JournalDecstr);
                            p_oJournal.RTFBody = JournalDecstr;
                            p_oJournal.BodyFormat = (int)OlBodyFormat.olFormatRichText;
                            break;
                        case "Second Sender Address":
                            p_oJournal.SenderEmailAddress = p_objDataRow[dc].ToString();
                            break;
                        case "Second Sender Access Method":
                            p_oJournal.SenderEmailType = p_objDataRow[dc].ToString();
                            break;
                        case "Second Sender Structure":
                            // The entry ID bytes become an uppercase hex string without
                            // separators: BitConverter.ToString turns bytes 0A FF 10 into
                            // "0A-FF-10", and the Replace call makes that "0AFF10".
                            p_oJournal.SenderEntryID = ((byte[])p_objDataRow[dc]) == null ? "" : BitConverter.ToString(((byte[])p_objDataRow[dc])).Replace("-", "");
                            break;
                        case "Second Sender Structure Name":
                            p_oJournal.SenderName = p_objDataRow[dc].ToString();
                            break;
                        case "Sensitivity":
                            int sensitivity = ConvertToInt(p_objDataRow, dc);
                            // Only the four defined sensitivity levels are accepted; any other
                            // value leaves Sensitivity at normal.
                            if (sensitivity == (int)Sensitivity.NORMAL ||
                                sensitivity == (int)Sensitivity.PERSONAL ||
                                sensitivity == (int)Sensitivity.PRIVATE ||
                                sensitivity == (int)Sensitivity.CONFIDENTIAL)
                            {
                                p_oJournal.Sensitivity = sensitivity;
                            }
                            break;
                        case "Submit date":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.SentOn = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Sender Address":
                            p_oJournal.SentOnBehalfOfEmailAddress = p_objDataRow[dc].ToString();
                            break;
                        case "Sender Access Method":
                            p_oJournal.SentOnBehalfOfEmailType = p_objDataRow[dc].ToString();
                            break;
                        case "Sender Structure":
                            // This uses the same hex conversion as "Second Sender Structure", here
                            // for the entry ID the item was sent on behalf of.
                            p_oJournal.SentOnBehalfOfEntryID = ((byte[])p_objDataRow[dc]) == null ? "" : BitConverter.ToString(((byte[])p_objDataRow[dc])).Replace("-", "");
                            break;
                        case "Sender Structure Name":
                            p_oJournal.SentOnBehalfOfName = p_objDataRow[dc].ToString();
                            break;                        
                        case "Message Size":
                            p_oJournal.Size = ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Start Time stamp":
                            if ((p_objDataRow[dc] != DBNull.Value) && (p_objDataRow[dc].ToString() != ""))
                                p_oJournal.Start = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Email Subject":
                            // The subject passes through the base mapper's TrimString before it is
                            // stored.
                            p_oJournal.Subject = TrimString(p_objDataRow[dc].ToString());
                            break;
                        case "Sent To Address":
                            p_oJournal.To = p_objDataRow[dc].ToString();
                            break;
                        case "Journal Entry Type":
                            p_oJournal.Type = p_objDataRow[dc].ToString();
                            break;
                        case "Reminder Minutes Before Appointment Start":
                            p_oJournal.ReminderMinutesBeforeStart = ConvertToInt(p_objDataRow, dc);
                            break;

                        case "Private flag":                           
                            p_oJournal.Private = p_objDataRow[dc].ToString() == "1" ? true : false;
                            break;

                        case "Common Time Start":
                            // The only guard on this parse is the empty and DBNull check at the
                            // top of the loop; unparsable text throws and is logged like the other
                            // dates.
                            p_oJournal.CommonStart = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;

                        case "Common Time End":
                            p_oJournal.CommonEnd = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;

                        case "Task Mode":
                            p_oJournal.TaskMode = ConvertToInt(p_objDataRow, dc);
                            break;

                        case "Journal Entry Type Description":
                            p_oJournal.TypeDescription = p_objDataRow[dc].ToString();
                            break;

                        case "Journal LogFlags":
                            p_oJournal.LogFlags = ConvertToInt(p_objDataRow, dc);
                            break;

                        case "Priority":
                            p_oJournal.Priority = ConvertToInt(p_objDataRow, dc);
                            break;

                        // Columns without a case here are ignored, so extra columns in the source
                        // table do no harm.
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // The failure goes to the static logger on PSTReaderManager as three entries:
                    // the column name, the exception message and the stack trace. The property
                    // keeps its previous value.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + dc.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                    PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                }
            }

            // The method returns true whenever the row was not null, even if some columns failed
            // and were only logged.
            return true;
        }
        #endregion
    
    }
}
