/*
 * Builds one Mail object from a single DataRow of message properties, plus recipient and
 * attachment data, and returns it through the params object given to the constructor. The
 * constructor runs a fixed sequence: initialize sets defaults, readRecipients fills recipient
 * data, and readMailProperties maps each known column onto the mail and then derives fields that
 * depend on several columns. After that the message class is forced, readAttachments runs, and a
 * hash of the finished mail is stored both in Md5Value and on the mail. readMailProperties works
 * in two phases: a per-column loop in which each column is converted on its own and failures are
 * logged, then a pass that decodes byte HTML bodies with the row's code page, infers the body
 * format, formats the sender and resolves To, CC and BCC. Because that second pass reads values
 * set anywhere in the loop, column order only matters where two columns write the same field.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysMessagingHelper;
using System.Data;


namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The class does all of its work in the constructor, so each instance maps exactly one row
    /// into one Mail.
    /// </summary>
    [Serializable()]
    public class SysMessagingMailMapper : SysMessagingMapper
    {
        /// <summary>
        /// Used only by the constructor, to produce the hash of the finished mail.
        /// </summary>
        MailManipulator f_oMailMapping;
        /// <summary>
        /// Holds the hash of the mail built by this instance. It is null until the hash step runs,
        /// and the same value is copied onto the mail's MD5 property.
        /// </summary>
        string Md5Value;
        /// <summary>
        /// The params object is both input and output: m_Recipients, m_objDataRow and m_Attachments
        /// are read from it, and m_objMail is replaced with the newly built mail. Being internal,
        /// this constructor can only be called from this assembly.
        /// </summary>
        internal SysMessagingMailMapper(SysItemMapperParams p_objSysItemParams)
        {
            // Created fresh for each mapping, so no hashing state is shared between instances.
            f_oMailMapping = new MailManipulator();
            Md5Value = null;
            
            #region map mail properties
            
            // A new Mail is created and stored on the params object, so the caller reads the
            // result from there.
            p_objSysItemParams.m_objMail = new Mail();
            // Defaults are set first, so every later reader only overwrites fields it actually
            // finds.
            initialize(p_objSysItemParams.m_objMail);
            // Recipients are read before the properties, because readMailProperties uses
            // p_objMail.Recipients to resolve the To, CC and BCC names.
            readRecipients(p_objSysItemParams.m_objMail,p_objSysItemParams.m_Recipients);
            // The bool result is not used here. Column errors are logged inside the method, but an
            // exception from its post-loop steps would leave this constructor before MessageClass,
            // attachments and the hash are set.
            readMailProperties(p_objSysItemParams.m_objMail, p_objSysItemParams.m_objDataRow);
            // MessageClass is set after the property read, so it is always "IPM.Note" whatever the
            // row held.
            p_objSysItemParams.m_objMail.MessageClass = "IPM.Note";
            // Attachments are read before the hash is taken, so the hash sees the mail as it
            // stands after this step.
            readAttachments(p_objSysItemParams.m_objMail, p_objSysItemParams.m_Attachments);
            
            if (p_objSysItemParams.m_objMail != null)
                Md5Value = f_oMailMapping.GetMD5Value(p_objSysItemParams.m_objMail);
            
            // The computed hash is written back onto the mail object.
            p_objSysItemParams.m_objMail.MD5 = Md5Value;
            
            #endregion


        }
        
/// <summary>
        /// Read the properties of an Message
        /// </summary>
        /// <param name="p_objMail">Reference to Message Object to be updated</param>
        /// <param name="p_objDataRow">Data row containing Message property values</param>
        private bool readMailProperties(Mail p_objMail, DataRow p_objDataRow)
        {
            // Declared here but not read in the rest of this method.
            string strEmail = string.Empty;
            string strDisplayName = string.Empty;
            // The class type is fixed to IPM_NOTE whatever the row holds. The "IPM Class" column
            // below only changes the IPMClass string, not this type.
            p_objMail.m_objIPMClassType = IPMClassType.IPM_NOTE;
            // Each column is handled in its own try block, so a column that fails to convert is
            // logged and the rest of the row is still read.
            foreach (DataColumn dcType in p_objDataRow.Table.Columns)
            {
                // The try covers both the empty-value check and the conversion, so an exception
                // thrown by any case is logged against this column name and the loop moves on to
                // the next column.
                try
                {
                    // Null, DBNull and empty values are skipped, so the defaults from initialize
                    // stay in place for them.
                    if (p_objDataRow[dcType.ColumnName] == System.DBNull.Value || p_objDataRow[dcType.ColumnName].ToString() == null ||
                        p_objDataRow[dcType.ColumnName].ToString() == string.Empty)
                    {
                        continue;
                    }
                    // Column names are matched exactly, with case and spelling as written in each
                    // case label. Any column with no matching label falls to the default branch
                    // and changes nothing.
                    switch (dcType.ColumnName)
                    {
                        case "Task Due Date":
                            {
                                // A due date that fails to parse is dropped silently, and
                                // FlagDueBy keeps DateTime.MinValue.
                                try
                                {
                                    // DateTime.Parse uses the current culture, so the same text
                                    // can parse differently on machines with different regional
                                    // settings.
                                    p_objMail.FlagDueBy = DateTime.Parse(p_objDataRow[dcType].ToString());
                                }
                                catch { }
                            } break;
                        case "IsDeleted":
                            {
                                // The direct cast only works when the cell holds a boolean. Any
                                // other type throws, the outer catch logs it, and IsDeleted keeps
                                // its prior value.
                                p_objMail.IsDeleted = (bool)p_objDataRow[dcType];
                            }
                            break;
                        case "PrAlternate Recipient Allowed":
                            {
                                // Only the text "1" counts as true. Any other non-empty value
                                // gives false. The other "== "1"" flags below follow the same
                                // rule.
                                p_objMail.AlternateRecipientAllowed = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        // This is the raw list text. Once the loop ends it is passed through
                        // getEmailAddrFrmRecipientNames when recipients are present.
                        case "BCC Addresses":
                            {
                                p_objMail.BCC = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Billing Information":
                            {
                                p_objMail.BillingInformation = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Plain Text Email Body":
                            {
                                p_objMail.Body = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Body Prefix":
                            {
                                p_objMail.BodyPrefix = p_objDataRow[dcType].ToString();
                            }
                            break;
                        // A non-zero value set here stops the body format from being inferred
                        // after the loop. A value that converts to 0 leaves inference on.
                        case "Body Format":
                            {
                                p_objMail.BodyFormat = ConvertToInt(p_objDataRow, dcType);
                            }
                            break;
                        case "Keywords":
                            {
                                p_objMail.Categories = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "CC Addresses":
                            {
                                p_objMail.CC = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Task Companies":
                            {
                                p_objMail.Companies = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Contacts":
                            {
                                p_objMail.Contacts = p_objDataRow[dcType].ToString();
                            }
                            break;
                        // Any exception in this case is swallowed locally, so a bad value here is
                        // neither logged nor stops the row.
                        case "Conversation Index":
                            {
                                try
                                {
                                    // For a byte array GetType().ToString() gives "System.Byte[]",
                                    // which matches case-insensitively. Any other type leaves
                                    // ConversationIndex at its null default.
                                    String dataType = p_objDataRow[dcType].GetType().ToString();
                                    // Only byte-array values are turned into hex. Bytes 0x01 and
                                    // 0xAB become "01AB" once the dashes are removed.
                                    if (dataType.Equals("system.byte[]", StringComparison.OrdinalIgnoreCase))
                                        p_objMail.ConversationIndex = BitConverter.ToString((byte[])p_objDataRow[dcType]).Replace("-", "");

                                }
                                catch { }
                            }
                            break;
                        case "Conversation Topic":
                            {
                                p_objMail.ConversationTopic = p_objDataRow[dcType].ToString();
                            }
                            break;
                        // There is no local try here, unlike the due date. A value DateTime.Parse
                        // rejects goes to the outer catch and is logged, and CreationTime keeps
                        // DateTime.MinValue.
                        case "Creation Date":
                            {
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.CreationTime = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "PrEntry ID":
                            {
                                p_objMail.EntryID = p_objDataRow[dcType].ToString();
                            }
                            break;
                        // This column and "Reminder Time" both write ReminderTime, so whichever
                        // comes later in column order wins.
                        case "Appointment Reminder Time":
                            {
                                // Uses the same parse rule as "Reminder Time" below. A parse
                                // failure here is logged by the outer catch and leaves any earlier
                                // ReminderTime in place.
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.ReminderTime = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "PR_FLAG_ICON":
                            {
                                // The icon number is stored as ConvertToInt returns it, with no
                                // range check.
                                p_objMail.FlagIcon = ConvertToInt(p_objDataRow, dcType);
                            }
                            break;
                        case "FollowUp":
                            {
                                // Stored as text, and kept apart from FlagStatus, which comes from
                                // the "PR_FLAG_STATUS" column.
                                p_objMail.FlagRequest = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Flags":  //setting message status
                            {
                                // Flags are stored as read. UnRead is the inverse of the read bit,
                                // and Sent is the inverse of the unsent bit.
                                int flags = ConvertToInt(p_objDataRow, dcType);
                                int intFlagStatus = 0;
                                intFlagStatus = ((flags) & (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ) == (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ ? intFlagStatus | (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ : intFlagStatus | 0;
                                p_objMail.UnRead = ((flags) & (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ) == (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ ? false : true;
                                intFlagStatus = ((flags) & (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_UNSENT) == (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_UNSENT ? intFlagStatus | (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_UNSENT : intFlagStatus;
                                p_objMail.Sent = ((flags) & (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_UNSENT) == (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_UNSENT ? false : true;
                                // The raw value is kept whole, replacing the default from
                                // initialize, so any bits other than read and unsent are not lost.
                                p_objMail.Flags = flags;
                            }
                            break;
                        case "PR_FLAG_STATUS":
                            {
                                // Only the complete bit, the marked bit and bit 8 are kept. For
                                // example, a raw 0x0F keeps just those bits and drops the rest.
                                int flagstatus = ConvertToInt(p_objDataRow, dcType);
                                int intFlagStatus = 0;
                                intFlagStatus = ((flagstatus) & (int)olFlagStatus.olFlagComplete) == (int)olFlagStatus.olFlagComplete ? intFlagStatus | (int)olFlagStatus.olFlagComplete : intFlagStatus | 0;
                                intFlagStatus = ((flagstatus) & (int)olFlagStatus.olFlagMarked) == (int)olFlagStatus.olFlagMarked ? intFlagStatus | (int)olFlagStatus.olFlagMarked : intFlagStatus | 0;
                                intFlagStatus = ((flagstatus) & 8) == 8 ? intFlagStatus | 8 : intFlagStatus | 0;
                                p_objMail.FlagStatus = intFlagStatus;
                            }
                            break;
                        case "Hide Attachments":
                            {
                                p_objMail.HidePaperClip = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        // Values that are neither byte[] nor string are ignored, which leaves
                        // HTMLBody null.
                        case "HTML Email Body":
                            {
                                // A byte body is only stored here and decoded after the loop. A
                                // string body is used as it is.
                                if (p_objDataRow[dcType] is byte[])
                                    p_objMail.ByteArrHtmlBody = (byte[])p_objDataRow[dcType];
                                else if (p_objDataRow[dcType] is string)
                                    p_objMail.HTMLBody = System.Convert.ToString(p_objDataRow[dcType]);
                            }
                            break;
                        case "Importance Level":
                            {
                                // The value is checked against the enum before it is stored,
                                // unlike the plain integer columns such as "Message Size".
                                int iValue = ConvertToInt(p_objDataRow, dcType);
                                // Values outside the three known importance levels are ignored, so
                                // Importance keeps the Normal default.
                                switch (iValue)
                                {
                                    case (int)Mail.Importance_Level_Enum.olImportanceHigh:
                                    case (int)Mail.Importance_Level_Enum.olImportanceLow:
                                    case (int)Mail.Importance_Level_Enum.olImportanceNormal:
                                        {
                                            p_objMail.Importance = iValue;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case "Internet Code Page":
                            {
                                // Only stored here. It is used after the loop to decode a byte
                                // HTML body, so its position relative to the body column does not
                                // matter.
                                p_objMail.InternetCodepage = ConvertToInt(p_objDataRow, dcType);
                            }
                            break;
                        case "Modification Date":
                            {
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.LastModificationTime = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "IPM Class":
                            {
                                // Overwrites the "IPM.Note" default string. The constructor later
                                // sets MessageClass to "IPM.Note" no matter what this holds.
                                p_objMail.IPMClass = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Mileage":
                            {
                                p_objMail.Mileage = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "No Aging":
                            {
                                p_objMail.NoAging = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        case "Global Delivery Report":
                            {
                                p_objMail.OriginatorDeliveryReportRequested = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        case "Outllok Internal Version":
                            {
                                p_objMail.OutlookInternalVersion = ConvertToInt(p_objDataRow, dcType);
                            }
                            break;
                        case "Outlook Version":
                            {
                                p_objMail.OutlookVersion = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Read Receipt":
                            {
                                p_objMail.ReadReceiptRequested = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        case "Outlook Recipient Structure Name":
                            {
                                p_objMail.ReceivedByName = p_objDataRow[dcType].ToString();
                            }
                            break;
                        // This column feeds ReceivedDateTime, while "Submit date" below feeds
                        // SentOn.
                        case "Date":
                            {
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.ReceivedDateTime = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "Reassignment Prohibited":
                            {
                                p_objMail.RecipientReassignmentProhibited = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        case "Reminder Alarm":
                            {
                                // Only the text "1" sets the reminder. ReminderTime is filled from
                                // its own columns whatever this flag says.
                                p_objMail.ReminderSet = p_objDataRow[dcType].ToString() == "1" ? true : false;
                            }
                            break;
                        case "Reminder Time":
                            {
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.ReminderTime = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "RTF Compressed Body":
                            {
                                // Only non-empty byte arrays are decompressed. The decoder output
                                // replaces RTFBody.
                                if (p_objDataRow[dcType].GetType() == typeof(System.Byte[]))
                                {
                                    // An empty array is skipped, so RTFBody stays null and cannot
                                    // make the body-format inference choose 3.
                                    var objByteArrRTFBody = (byte[])p_objDataRow[dcType];
                                    if (!(objByteArrRTFBody == null || objByteArrRTFBody.Length <= 0))
                                    {
                                        String strRtfDecompressed;
                                        // The decoded text comes back through the out parameter
                                        // and overwrites RTFBody with no further check.
                                        GenericMessageItem.LzfuDecoderVersion2(objByteArrRTFBody, out strRtfDecompressed);
                                        p_objMail.RTFBody = strRtfDecompressed;
                                    }
                                }
                            }
                            break;
                        case "Second Sender Address":
                            {
                                // This raw address may be rewritten after the loop, where it is
                                // combined with SenderName.
                                p_objMail.SenderEmailAddress = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Second Sender Access Method":
                            {
                                p_objMail.SenderEmailType = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Second Sender Structure":
                            {
                                // The structure bytes are stored as hex with no dashes, e.g. {
                                // 0x00, 0x1F } becomes "001F".
                                p_objMail.SenderEntryID = (((byte[])(p_objDataRow[dcType])) != null) ? BitConverter.ToString((byte[])(p_objDataRow[dcType])).Replace("-", "") : "";
                            }
                            break;
                        case "Second Sender Structure Name":
                            {
                                p_objMail.SenderName = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Sensitivity":
                            {
                                // Converted the same way as the importance value, and checked
                                // against the four sensitivity levels before it is stored.
                                int iValue = ConvertToInt(p_objDataRow, dcType);
                                // Values outside the four known sensitivity levels are ignored, so
                                // Sensitivity keeps the Normal default.
                                switch (iValue)
                                {
                                    case (int)Mail.Message_Sensitivity_Level.Normal:
                                    case (int)Mail.Message_Sensitivity_Level.Personal:
                                    case (int)Mail.Message_Sensitivity_Level.Private:
                                    case (int)Mail.Message_Sensitivity_Level.Confidential:
                                        {
                                            p_objMail.Sensitivity = iValue;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                        case "Submit date":
                            {
                                if (!(p_objDataRow[dcType] == System.DBNull.Value) && (p_objDataRow[dcType].ToString() != ""))
                                    p_objMail.SentOn = DateTime.Parse(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "Sender Address":
                            {
                                // The "Sender ..." columns fill the SentOnBehalfOf fields, while
                                // the "Second Sender ..." columns fill the Sender fields.
                                p_objMail.SentOnBehalfOfEmailAddress = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Sender Access Method":
                            {
                                p_objMail.SentOnBehalfOfEmailType = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Sender Structure":
                            {
                                // Same hex conversion as "Second Sender Structure". A cell of a
                                // different type throws and is logged.
                                p_objMail.SentOnBehalfOfEntryID = (((byte[])(p_objDataRow[dcType])) != null) ? BitConverter.ToString((byte[])(p_objDataRow[dcType])).Replace("-", "") : "";
                            }
                            break;
                        case "Sender Structure Name":
                            {
                                p_objMail.SentOnBehalfOfName = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Message Size":
                            {
                                // Stored as ConvertToInt returns it. It is not checked against the
                                // real body or attachment sizes.
                                p_objMail.Size = ConvertToInt(p_objDataRow, dcType);
                            }
                            break;
                        case "Email Subject":
                            {
                                // The subject goes through TrimString rather than being stored
                                // raw.
                                p_objMail.Subject = TrimString(p_objDataRow[dcType].ToString());
                            }
                            break;
                        case "Sent To Address":
                            {
                                // Raw recipient text. Like CC and BCC, it is resolved against the
                                // recipients after the loop.
                                p_objMail.To = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email InetAcctID":
                            {
                                p_objMail.InetAcctID = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email InetAcctName":
                            {
                                p_objMail.InetAcctName = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email RemoteEID":
                            {
                                // There is no null test here. A cell of any type other than byte[]
                                // makes the cast throw, and the outer catch logs it.
                                p_objMail.RemoteEID = BitConverter.ToString((byte[])(p_objDataRow[dcType])).Replace("-", "");
                            }
                            break;
                        case "x-mailer":
                            {
                                p_objMail.XMailer = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email NextSendAcct":
                            {
                                p_objMail.NextSendAcct = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email PrimarySendAcct":
                            {
                                p_objMail.PrimarySentAcct = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Email Header":
                            {
                                // Kept as the full header text. It is searched for a "From: " line
                                // after the loop when no sender was found.
                                p_objMail.TransportMessageHeader = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "Message ID":
                            {
                                p_objMail.InternetMessageID = p_objDataRow[dcType].ToString();
                            }
                            break;
                        case "PR_LIST_UNSUBSCRIBE_W":
                            {
                                p_objMail.ListUnsubscribe = p_objDataRow[dcType].ToString();
                            }
                            break;

                        default:
                            break;
                    }

                }
                catch (Exception excep)
                {
                    // Three entries are written per failure: the column name, the exception
                    // message and the stack trace. The loop then continues with the next column.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + dcType.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(excep.Message);
                    PSTReaderManager.m_objLogFile.Fatal(excep.StackTrace);
                }
            }
            // This block is outside the per-column try. If GetEncoding rejects the stored code
            // page, the exception leaves this method and is not logged by the column handler.
            if (p_objMail.ByteArrHtmlBody != null && p_objMail.ByteArrHtmlBody.Length > 0)
            {
                // A code page of -1 means no usable code page, so the bytes are read as iso-8859-1
                // in the else branch. The default from initialize is 0, which GetEncoding maps to
                // the system ANSI code page.
                if (p_objMail.InternetCodepage != -1)
                {
                    // Byte HTML bodies are decoded here, after the column loop, because the
                    // "Internet Code Page" column may come after the body column in table order.
                    p_objMail.HTMLBody = ASCIIEncoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding
                                    (p_objMail.InternetCodepage), ASCIIEncoding.UTF8, p_objMail.ByteArrHtmlBody));
                    // Zero characters at positions 1 and 3 suggest two-byte text such as UTF-16,
                    // where "<h" arrives as '<', '\0', 'h', '\0'. The body is then read again as
                    // Unicode.
                    if (p_objMail.HTMLBody.Length > 3 && p_objMail.HTMLBody[1] == 0 && p_objMail.HTMLBody[3] == 0)
                    {
                        // The bytes are converted from the code page to UTF-8 exactly as before,
                        // and only the final reading changes from UTF-8 to UTF-16.
                        p_objMail.HTMLBody = ASCIIEncoding.Unicode.GetString(Encoding.Convert(Encoding.GetEncoding
                                                    (p_objMail.InternetCodepage), ASCIIEncoding.UTF8, p_objMail.ByteArrHtmlBody));
                        // If the Unicode reading still shows zeros at positions 1 and 3, the body
                        // goes back to the first UTF-8 reading.
                        if (p_objMail.HTMLBody.Length > 3 && p_objMail.HTMLBody[1] == 0 && p_objMail.HTMLBody[3] == 0)
                        {
                            p_objMail.HTMLBody = ASCIIEncoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding
                                                    (p_objMail.InternetCodepage), ASCIIEncoding.UTF8, p_objMail.ByteArrHtmlBody));
                        }
                    }
                }
                else
                {
                    // iso-8859-1 maps each byte to exactly one character, so any byte sequence
                    // decodes without error. For example, byte 0xE9 becomes 'é'.
                    p_objMail.HTMLBody = ASCIIEncoding.UTF8.GetString(Encoding.Convert(Encoding.GetEncoding
                                    ("iso-8859-1"), ASCIIEncoding.UTF8, p_objMail.ByteArrHtmlBody));
                }
            }

            // BodyFormat is inferred only when no "Body Format" column set it. The checks run in a
            // fixed order, so an HTML body wins over an RTF body, and so on.
            if (0 == p_objMail.BodyFormat)
            {
                // With no body at all BodyFormat stays 0. HTML gives 2, RTF gives 3, and a plain
                // body or prefix gives 1.
                if (!string.IsNullOrEmpty(p_objMail.HTMLBody))
                    p_objMail.BodyFormat = 2;
                else if (!string.IsNullOrEmpty(p_objMail.RTFBody))
                    p_objMail.BodyFormat = 3;
                else if (!string.IsNullOrEmpty(p_objMail.Body) || !string.IsNullOrEmpty(p_objMail.BodyPrefix))
                    p_objMail.BodyFormat = 1;

            }
 // The swallowed catch means a failure while formatting the sender leaves both sender fields as
 // they were.
 try
            {
                // For example, a name without '@' and an address with '@' become "name <address>".
                // In every other case where the name is set, the else branch overwrites the
                // address with the name, even when the address was present.
                if (!String.IsNullOrEmpty(p_objMail.SenderName) && !String.IsNullOrEmpty(p_objMail.SenderEmailAddress)
                    && (!p_objMail.SenderName.Contains("@")) && (p_objMail.SenderEmailAddress.Contains("@")))
                    p_objMail.SenderEmailAddress = p_objMail.SenderName + " <" + p_objMail.SenderEmailAddress + ">";
                else if (!String.IsNullOrEmpty(p_objMail.SenderName)) p_objMail.SenderEmailAddress = p_objMail.SenderName;

            }
            catch { }

                    // Recipient lists are resolved only after the whole row is read, so To, CC and
                    // BCC already hold their final raw text.
                    if (p_objMail.Recipients != null)
                    {
                        // Each list is replaced with what getEmailAddrFrmRecipientNames returns
                        // for its raw text. Empty lists are left as they are.
                        if (!String.IsNullOrEmpty(p_objMail.To))
                            p_objMail.To = getEmailAddrFrmRecipientNames(p_objMail, p_objMail.To);
                        if (!String.IsNullOrEmpty(p_objMail.CC))
                            p_objMail.CC = getEmailAddrFrmRecipientNames(p_objMail, p_objMail.CC);
                        if (!String.IsNullOrEmpty(p_objMail.BCC))
                            p_objMail.BCC = getEmailAddrFrmRecipientNames(p_objMail, p_objMail.BCC);
                    }
                    // The header is parsed for a sender only when neither an address nor a name
                    // came out of the row or the step above.
                    if (String.IsNullOrEmpty(p_objMail.SenderEmailAddress) && String.IsNullOrEmpty(p_objMail.SenderName))
                    {
                        // The search is case-sensitive and needs the space, so a line starting
                        // "from: " or "From:" with no space is not found.
                        if (!String.IsNullOrEmpty(p_objMail.TransportMessageHeader) && p_objMail.TransportMessageHeader.Contains("From: "))
                        {
                            // This takes the text from the first "From: " to the end of that
                            // header line.
                            string strEmailAddress = p_objMail.TransportMessageHeader.Substring(p_objMail.TransportMessageHeader.IndexOf("From: "));
                            // Only CRLF counts as a line end. If none follows, the text runs to
                            // the end of the header.
                            int iLineEnd = strEmailAddress.IndexOf("\r\n");
                            if (iLineEnd >= 0)
                                strEmailAddress = strEmailAddress.Substring(0, iLineEnd);
                            // Drops the six characters of "From: ". For example, "From: Support
                            // Desk" leaves "Support Desk", which has no '@' and so becomes the
                            // sender name. A bare "From: " line leaves an empty string, which also
                            // goes to SenderName.
                            strEmailAddress = strEmailAddress.Substring(6);
                            // A value with '@' is treated as an address. Anything else, such as a
                            // bare display name, becomes the sender name.
                            if (!String.IsNullOrEmpty(strEmailAddress) && strEmailAddress.Contains("@"))
                                p_objMail.SenderEmailAddress = strEmailAddress;
                            else
                                p_objMail.SenderName = strEmailAddress;
                        }
                    }
            // This is the only return statement, so the result is always true when the method
            // returns normally.
            return true;
        }
        /// <summary>
        /// Initialize default values for a Message Object
        /// </summary>
        /// <param name="p_objMail">Reference of Message Object to be initialized</param>
        void initialize(Mail p_objMail)
        {
            #region initialize Message properties

            // Every field the mapper touches is set here, so a reused Mail object cannot carry
            // over values from another message.
            p_objMail._Reserved4 = 0;
            p_objMail._Reserved5 = 0;
            p_objMail.AlternateRecipientAllowed = false;
            p_objMail.AutoForwarded = false;
            p_objMail.BCC = null;
            p_objMail.BillingInformation = null;
            p_objMail.Body = null;
            p_objMail.BodyFormat = 0;
            p_objMail.Categories = null;
            p_objMail.CC = null;
            p_objMail.Companies = null;
            p_objMail.ConversationIndex = null;
            p_objMail.ConversationTopic = null;
            // DateTime.MinValue stands for "not set" on every date field. The parsers above
            // overwrite it only when a column parses.
            p_objMail.CreationTime = DateTime.MinValue;
            p_objMail.DeferredDeliveryTime = DateTime.MinValue;
            p_objMail.DeleteAfterSubmit = false;
            p_objMail.DownloadPictures = false;
            p_objMail.EntryID = null;
            p_objMail.ExpiryTime = DateTime.MinValue;
            // The default Flags has only the read bit set, while UnRead is false below. The two
            // stay consistent when no "Flags" column is present.
            p_objMail.Flags = (int)TORTEZA.SysMessagingItems.STATUS_FLAGS.MSGFLAG_READ;
            p_objMail.FlagDueBy = DateTime.MinValue;
            p_objMail.FlagIcon = 0;
            p_objMail.FlagRequest = null;
            // Kept when no "PR_FLAG_STATUS" column is present. When that column is present its
            // masked result replaces this value.
            p_objMail.FlagStatus = (int)olFlagStatus.olNoFlag;
            p_objMail.HidePaperClip = false;
            p_objMail.HTMLBody = null;
            // This default is what survives when the "Importance Level" column holds a value
            // outside the three accepted levels.
            p_objMail.Importance = (int)Mail.Importance_Level_Enum.olImportanceNormal;
            // The string and the class type below start out matching, but the "IPM Class" column
            // can later change only the string.
            p_objMail.IPMClass = "IPM.Note";
            p_objMail.m_objIPMClassType = TORTEZA.SysMessagingItems.IPMClassType.IPM_NOTE;
            // 0 here means no code page was read from the row. The HTML decoding step passes it to
            // GetEncoding as it is.
            p_objMail.InternetCodepage = 0;
            p_objMail.LastModificationTime = DateTime.MinValue;
            p_objMail.Mileage = null;
            p_objMail.Modified = false;
            p_objMail.NoAging = false;
            p_objMail.OriginatorDeliveryReportRequested = false;
            p_objMail.OutlookInternalVersion = 0;
            p_objMail.OutlookVersion = null;
            p_objMail.Parent = null;
            p_objMail.ReadReceiptRequested = false;
            p_objMail.ReceivedByEntryID = null;
            p_objMail.ReceivedByName = null;
            p_objMail.ReceivedOnBehalfOfEntryID = null;
            p_objMail.ReceivedOnBehalfOfName = null;
            p_objMail.ReceivedDateTime = DateTime.MinValue;
            p_objMail.RecipientReassignmentProhibited = false;
            p_objMail.ReminderOverrideDefault = false;
            p_objMail.ReminderPlaySound = false;
            p_objMail.ReminderSet = false;
            p_objMail.ReminderSoundFile = null;
            p_objMail.ReminderTime = DateTime.MinValue;
            p_objMail.ReplyRecipientNames = null;
            p_objMail.RTFBody = null;
            p_objMail.SenderEmailAddress = null;
            p_objMail.SenderEmailType = null;
            p_objMail.SenderEntryID = null;
            p_objMail.SenderName = null;
            // This is the value kept when "Sensitivity" holds a number outside the four accepted
            // levels.
            p_objMail.Sensitivity = (int)Mail.Message_Sensitivity_Level.Normal;
            // Sent starts true, which is also what the Flags case gives for a value without the
            // unsent bit.
            p_objMail.Sent = true;
            p_objMail.SentOn = DateTime.MinValue;
            p_objMail.SentOnBehalfOfEmailAddress = null;
            p_objMail.SentOnBehalfOfEmailType = null;
            p_objMail.SentOnBehalfOfEntryID = null;
            p_objMail.SentOnBehalfOfName = null;
            p_objMail.Size = 0;
            p_objMail.Subject = null;
            p_objMail.Submitted = null;
            p_objMail.To = null;
            // This stays false unless a "Flags" column without the read bit sets it to true.
            p_objMail.UnRead = false;
            p_objMail.VotingOptions = null;
            p_objMail.VotingResponse = null;
            p_objMail.InetAcctID = null;
            p_objMail.InetAcctName = null;
            p_objMail.RemoteEID = null;
            p_objMail.XMailer = null;
            p_objMail.NextSendAcct = null;
            p_objMail.PrimarySentAcct = null;
            p_objMail.TransportMessageHeader = null;
            p_objMail.InternetMessageID = null;
            p_objMail.ListUnsubscribe = null;
            #endregion
        }
    }
}
