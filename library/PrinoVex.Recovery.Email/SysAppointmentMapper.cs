/*
 * Turns one appointment row from a DataTable, along with its recipient and attachment collections,
 * into a filled-in AppointmentItem. The finished item is left on the parameter object's
 * m_objCalendar field. The constructor does all the work: it creates the item, resets its fields
 * to neutral defaults and reads recipients. It then copies the row's columns and hands the item to
 * a shared helper for recurrence and time zone before adding attachments.
 * readAppointmentProperties walks the row column by column through a switch on the column name,
 * turning text, numbers, dates and byte arrays into item properties. A column that fails is logged
 * through the shared PSTReaderManager log without stopping the mapping, and the parameter object
 * is the only state the steps share.
 */
using System;
using System.Data;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using log4net;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// The class declares no fields of its own, so the result is not kept on the mapper but on the
    /// parameter object the constructor receives.
    /// </summary>
    [Serializable]
    public class SysAppointmentMapper : SysMessagingMapper
    {
        /// <summary>
        /// Steps run in a fixed order. Defaults come first so any column the row lacks keeps a
        /// known value. Recipients are read before the properties because the "Sent To Address"
        /// case looks through the recipient list for the organizer. Recurrence and time zone are
        /// applied after the row has been copied, so they see the RecurrenceState and TimeZone
        /// values taken from it.
        /// </summary>
        internal SysAppointmentMapper(SysItemMapperParams p_oSysParams)
        {
            // One helper instance serves only the recurrence and time zone steps below and is
            // dropped at the end of the constructor.
            SysReader2CommanMethods _Reader2CommonMethods = new SysReader2CommanMethods();
            // A new item is created on every call and stored on the parameter object at once,
            // replacing whatever m_objCalendar held, so each later step and the caller work on
            // this same instance.
            p_oSysParams.m_objCalendar = new AppointmentItem();
            // Every field is reset here, so a later column that is missing, DBNull or empty leaves
            // the default below in place rather than a stale value.
            initialize(p_oSysParams.m_objCalendar);
            // Recipients come from m_Recipients on the parameter object; the shown code reads them
            // back through the item's Recipients property, which the "Sent To Address" case casts
            // entry by entry to DistListEntry.
            readRecipients(p_oSysParams.m_objCalendar, p_oSysParams.m_Recipients);
            // The bool result is ignored here. With a null row the method returns false before
            // touching any column, and the constructor still goes on to recurrence, time zone and
            // attachments with the defaults from initialize.
            readAppointmentProperties(p_oSysParams.m_objCalendar, p_oSysParams.m_objDataRow);
            // The item is passed through its GenericMessageItem view, the same base type this file
            // uses for IsDeleted, IPMClass and m_objIPMClassType.
            _Reader2CommonMethods.setRecuurence(p_oSysParams.m_objCalendar as GenericMessageItem);
            // The field itself is passed by ref, so if the helper assigns a different item to it,
            // readAttachments on the next line and the caller both see that replacement rather
            // than the item created above.
            _Reader2CommonMethods.setTimeZone(ref p_oSysParams.m_objCalendar);
            // Attachments are read last, onto the item that is already filled in.
            readAttachments(p_oSysParams.m_objCalendar, p_oSysParams.m_Attachments);
            // Clearing the local only drops this reference; the item it worked on stays reachable
            // through the parameter object.
            _Reader2CommonMethods = null;

        }

        /// <summary>
        /// Sets each listed property to a neutral value: null for text, DateTime.MinValue for
        /// times, false for flags, 0 for counts and a fixed member for each enum. Contacts,
        /// RecurrenceString, IsDeleted, ClipStart and ClipEnd are not in the list, so they keep
        /// whatever a new AppointmentItem holds until a column sets them.
        /// </summary>
        private void initialize(AppointmentItem p_oCalendar)
        {
            //Calendar fields
            p_oCalendar._Reserved4 = 0;
            p_oCalendar._Reserved5 = 0;
            p_oCalendar.AllDayEvent = false;
            p_oCalendar.AlternateRecipientAllowed = false;
            p_oCalendar.AutoForwarded = false;
            p_oCalendar.BCC = null;
            p_oCalendar.BillingInformation = null;
            p_oCalendar.Body = null;
            p_oCalendar.BodyFormat = olBodyFormat.olFormatUnspecified;
            p_oCalendar.BusyStatus = olBusyStatus.olFree;
            p_oCalendar.Categories = null;
            p_oCalendar.CC = null;
            p_oCalendar.Companies = null;
            p_oCalendar.ConferenceServerAllowExternal = false;
            p_oCalendar.ConferenceServerPassword = null;
            p_oCalendar.ConversationIndex = null;
            p_oCalendar.ConversationTopic = null;
            // Every date column that is absent, DBNull, empty or fails DateTime.Parse leaves its
            // field at DateTime.MinValue, so MinValue on the finished item means the row gave no
            // usable date for it.
            p_oCalendar.CreationTime = DateTime.MinValue;
            p_oCalendar.DeferredDeliveryTime = DateTime.MinValue;
            p_oCalendar.DeleteAfterSubmit = false;
            p_oCalendar.DownloadPictures = false;
            p_oCalendar.Duration = 0;
            p_oCalendar.End = DateTime.MinValue;
            p_oCalendar.EndInEndTimeZone = DateTime.MinValue;
            p_oCalendar.EndUTC = DateTime.MinValue;
            p_oCalendar.EntryID = null;
            p_oCalendar.ExpiryTime = DateTime.MinValue;
            // A Flags value of 1 has bit 1 set, which the "Flags" case reads as "already read".
            // This keeps the default consistent with UnRead = false further down.
            p_oCalendar.Flags = 1;
            p_oCalendar.FlagDueBy = DateTime.MinValue;
            p_oCalendar.FlagIcon = 0;
            p_oCalendar.FlagRequest = null;
            p_oCalendar.FlagStatus = olFlagStatus.olNoFlag;
            p_oCalendar.ForceUpdateToAllAttendees = false;
            p_oCalendar.GlobalAppointmentID = null;
            p_oCalendar.HidePaperClip = false;
            p_oCalendar.HTMLBody = null;
            // Normal importance survives unless "Importance Level" holds 0, 1 or 2. The two lines
            // after this give the item the appointment class text and the calendar class type.
            p_oCalendar.Importance = olImportance.olImportanceNormal;
            ((GenericMessageItem)p_oCalendar).IPMClass = "IPM.Appointment";
            ((GenericMessageItem)p_oCalendar).m_objIPMClassType = IPMClassType.IPM_CALENDAR;
            p_oCalendar.InternetCodepage = 0;
            p_oCalendar.IsOnlineMeeting = false;
            p_oCalendar.IsRecurring = false;
            p_oCalendar.LastModificationTime = DateTime.MinValue;
            p_oCalendar.Location = null;
            // olNonMeeting marks a plain appointment until the "Appointment Meeting Status" column
            // supplies a number.
            p_oCalendar.MeetingStatus = MeetingStatus.olNonMeeting;
            p_oCalendar.MeetingWorkspaceURL = null;
            p_oCalendar.Mileage = null;
            p_oCalendar.Modified = false;
            p_oCalendar.NetMeetingAutoStart = false;
            p_oCalendar.NetMeetingDocPathName = null;
            p_oCalendar.NetMeetingOrganizerAlias = null;
            p_oCalendar.NetMeetingServer = null;
            p_oCalendar.NetMeetingType = olNetMeetingType.olNetMeeting;
            p_oCalendar.NetShowURL = null;
            p_oCalendar.NoAging = false;
            p_oCalendar.OptionalAttendees = null;
            // Organizer stays null unless the "Sent To Address" case finds a recipient with flag
            // bit 2, and while it is null RequiredAttendees is never built.
            p_oCalendar.Organizer = null;
            p_oCalendar.OriginatorDeliveryReportRequested = false;
            p_oCalendar.OutlookInternalVersion = 0;
            p_oCalendar.OutlookVersion = null;
            p_oCalendar.ReadReceiptRequested = false;
            p_oCalendar.ReceivedByEntryID = null;
            p_oCalendar.ReceivedByName = null;
            p_oCalendar.ReceivedOnBehalfOfEntryID = null;
            p_oCalendar.ReceivedOnBehalfOfName = null;
            p_oCalendar.ReceivedTime = DateTime.MinValue;
            p_oCalendar.RecipientReassignmentProhibited = false;
            p_oCalendar.ReminderMinutesBeforeStart = 0;
            p_oCalendar.ReminderOverrideDefault = false;
            p_oCalendar.ReminderPlaySound = false;
            p_oCalendar.ReminderSet = false;
            p_oCalendar.ReminderSoundFile = null;
            p_oCalendar.ReminderTime = DateTime.MinValue;
            p_oCalendar.ReplyRecipientNames = null;
            p_oCalendar.ReplyTime = DateTime.MinValue;
            // RequiredAttendees starts null and is later built with +=; in C# null plus a string
            // gives that string, so the first append needs no special case.
            p_oCalendar.RequiredAttendees = null;
            p_oCalendar.Resources = null;
            p_oCalendar.ResponseRequested = false;
            p_oCalendar.ResponseStatus = olResponseStatus.olResponseNone;
            p_oCalendar.RTFBody = null;
            p_oCalendar.SendAsICal = false;
            p_oCalendar.SenderEmailAddress = null;
            p_oCalendar.SenderEmailType = null;
            p_oCalendar.SenderEntryID = null;
            p_oCalendar.SenderName = null;
            p_oCalendar.Sensitivity = olSensitivity.olNormal;
            // Items built here default to sent. Only the "Submit date" column changes the matching
            // SentOn time.
            p_oCalendar.Sent = true;
            // An item can therefore be marked sent while SentOn is still MinValue, whenever the
            // row has no usable "Submit date".
            p_oCalendar.SentOn = DateTime.MinValue;
            p_oCalendar.SentOnBehalfOfEmailAddress = null;
            p_oCalendar.SentOnBehalfOfEmailType = null;
            p_oCalendar.SentOnBehalfOfEntryID = null;
            p_oCalendar.SentOnBehalfOfName = null;

            p_oCalendar.Size = 0;
            p_oCalendar.Start = DateTime.MinValue;
            p_oCalendar.StartInStartTimeZone = DateTime.MinValue;
            p_oCalendar.StartUTC = DateTime.MinValue;
            // Subject stays null, not an empty string, when the row has no "Email Subject" text.
            p_oCalendar.Subject = null;

            p_oCalendar.Submitted = false;
            p_oCalendar.To = null;
            // UnRead changes only in the "Flags" case, which sets it to the inverse of bit 1.
            p_oCalendar.UnRead = false;
            p_oCalendar.VotingOptions = null;
            p_oCalendar.VotingResponse = null;
            p_oCalendar.MeetingRequestWasSent = false;
            p_oCalendar.ApptColor = 0;
            p_oCalendar.IntendedBusyStatus = olBusyStatus.olFree;
            p_oCalendar.ApptCounterProposalDuration = 0;
            p_oCalendar.ApptAuxFlags = 0;
            p_oCalendar.ApptCounterProposal = false;
            p_oCalendar.ApptProposalNum = 0;
            p_oCalendar.AllowNewTimeProposal = false;
            // RecurrenceType has a daily default even when the item does not recur. IsRecurring is
            // worked out separately at the end of readAppointmentProperties.
            p_oCalendar.RecurrenceType = olRecurrenceType.olRecursDaily;
            // A null RecurrenceState is what makes IsRecurring end up false; only the "Appointment
            // Recurrence" column can set it.
            p_oCalendar.RecurrenceState = (System.String)null;
            // TimeZone stays null unless the "Time Zone" column supplies text, and setTimeZone in
            // the constructor runs only after that column has been read.
            p_oCalendar.TimeZone = (System.String)null;

            p_oCalendar.ApptUnsendableRecips = 0;
            // The default of an enum type is the member with value 0, whatever its name; TaskMode
            // below is reset the same way.
            p_oCalendar.AutoStartWhen = default(olAutoStartWhen);
            p_oCalendar.AppointmentSequenceNumber = 0;
            p_oCalendar.CommonStart = DateTime.MinValue;
            p_oCalendar.CommonEnd = DateTime.MinValue;
            p_oCalendar.TaskMode = default(olTaskMode);
            p_oCalendar.ReplyRequested = false;



        }


        /// <summary>
        /// Copies each known column of the row onto the appointment. It returns false only when the
        /// row is null, and then the item keeps its defaults. Column names are matched exactly,
        /// including case and spelling, and unknown columns are ignored.
        /// </summary>
        private bool readAppointmentProperties(AppointmentItem p_oCalendar, DataRow p_objDataRow)
        {
            // Receives the decoded text from LzfuDecoderVersion2 in the "RTF Compressed Body"
            // case, which then stores it as RTFBody.
            string _strContentId = string.Empty;
            string _MS_OXCICAL_value = string.Empty;
            // The null test comes before the class type is set, so a null row leaves the item
            // exactly as initialize left it.
            if (p_objDataRow == null)
                return false;
            ((GenericMessageItem)p_oCalendar).m_objIPMClassType = IPMClassType.IPM_CALENDAR;
            // Each column has its own try/catch. A bad value, such as a failed cast or a date that
            // will not parse, is logged and skipped. That field keeps its default and the other
            // columns are still copied.
            foreach (DataColumn _colProp in p_objDataRow.Table.Columns)
            {
                // The empty check, the switch and each cast or parse for one column all sit inside
                // this one try, so no exception from a column reaches the constructor.
                try
                {
                    // A DBNull value or a value whose text is empty never overwrites a default.
                    if (p_objDataRow[_colProp] == DBNull.Value || (string.IsNullOrEmpty(p_objDataRow[_colProp].ToString())))
                    {
                        // Text made only of spaces is not empty and still reaches the switch; for
                        // example, "  " in "Email Subject" is passed on to TrimString.
                        continue;
                    }
                
            // Only cases that call DateTime.Parse or cast directly, such as (Boolean) or (byte[]),
            // can throw on a bad value here. The text cases call ToString on a value that is
            // already known not to be DBNull.
            switch (_colProp.ColumnName)
            {
                        // (Boolean) unboxes, so the column must hold a bool; an int 1 or the
                        // string "1" throws InvalidCastException, which is logged and leaves
                        // IsDeleted unset, unlike the "1" test the other boolean columns use.
                        case "IsDeleted":
                            ((GenericMessageItem)p_oCalendar).IsDeleted = (Boolean)p_objDataRow[_colProp];
                            break;
                        case "All Day Appointment":
                            // Boolean columns count as true only when their text is exactly "1".
                            // Any other value gives false, including "True" from a bool column.
                            p_oCalendar.AllDayEvent = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "PrAlternate Recipient Allowed":
                            p_oCalendar.AlternateRecipientAllowed = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Billing Information":
                            // Text columns take the value's ToString(), so a numeric value such as
                            // 42 is stored as "42".
                            p_oCalendar.BillingInformation = p_objDataRow[_colProp].ToString();
                            break;
                        case "Plain Text Email Body":
                            p_oCalendar.Body = p_objDataRow[_colProp].ToString();
                            break;
                        case "Body Format":
                            // ConvertToInt results are cast to the enum without a range check, so
                            // an undefined number is stored as is.
                            p_oCalendar.BodyFormat = (olBodyFormat)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment Shows As":
                            // The number is cast without a check, like Body Format above;
                            // IntendedBusyStatus comes from its own column and is not copied from
                            // this one.
                            p_oCalendar.BusyStatus = (olBusyStatus)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Keywords":
                            p_oCalendar.Categories = p_objDataRow[_colProp].ToString();
                            break;
                        case "Task Companies":
                            p_oCalendar.Companies = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment conference server allow external":
                            p_oCalendar.ConferenceServerAllowExternal = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment Conference server password":
                            p_oCalendar.ConferenceServerPassword = p_objDataRow[_colProp].ToString();
                            break;
                        case "Contacts":
                            // Contacts is not reset in initialize, and this column is the only
                            // place in this file that sets it.
                            p_oCalendar.Contacts = p_objDataRow[_colProp].ToString();
                            break;
                        case "Conversation Index":
                            try
                            {
                                // Only raw bytes are converted. A value of any other type leaves
                                // ConversationIndex null, and any error here is swallowed without
                                // logging.
                                if (p_objDataRow[_colProp].GetType().ToString().Equals("system.byte[]", StringComparison.OrdinalIgnoreCase))
                                    p_oCalendar.ConversationIndex = BitConverter.ToString((byte[])p_objDataRow[_colProp]).Replace("-", "");
                            }
                            catch { }

                            break;

                        case "Conversation Topic":

                            p_oCalendar.ConversationTopic = p_objDataRow[_colProp].ToString();
                            break;

                        case "Creation Date":
                            // The loop's guard has already excluded DBNull and empty text, so this
                            // test always passes and the result rests on DateTime.Parse, which
                            // reads the text with the current culture's date format.
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.CreationTime = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Appointment Duration":
                            // Duration is stored as given and is not checked against Start and
                            // End.
                            p_oCalendar.Duration = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment End":
                            // A DateTime value in the column becomes current-culture text through
                            // ToString() and is parsed back, so fractions of a second are dropped
                            // on the way.
                            p_oCalendar.End = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;

                        case "Appointment Reminder Time":
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.FlagDueBy = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "PR_FLAG_ICON":
                            // FlagIcon takes ConvertToInt's result for this column directly, as
                            // the other integer fields do.
                            p_oCalendar.FlagIcon = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "FollowUp":
                            p_oCalendar.FlagRequest = p_objDataRow[_colProp].ToString();
                            break;
                        case "Flags":
                            int _intFlag = ConvertToInt(p_objDataRow, _colProp);
                            int _intFlagStatus = 0;
                            // Bit 1 (value 1) means read. For example, Flags = 9 has bit 1 set, so
                            // UnRead is false, while Flags = 8 gives UnRead = true.
                            if ((_intFlag & 1) == 1)
                                _intFlagStatus = _intFlagStatus | 1;
                            // Setting unread Status
                            p_oCalendar.UnRead = ((_intFlag & 1) == 1) ? false : true;
                            _intFlagStatus = (_intFlag & 8) == 8
                                      ? _intFlagStatus | 8 : _intFlagStatus;
                            // The whole flag value is stored as it is. The bits are only tested to
                            // set UnRead.
                            p_oCalendar.Flags = _intFlag;
                            break;
                        case "Hide Attachments":

                            p_oCalendar.HidePaperClip = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "HTML Email Body":
                            // The stored bytes are read with the row's "Internet Code Page", or as
                            // ISO-8859-1 when there is none, and re-encoded as UTF-8. The column
                            // must hold a byte array, or the cast throws.
                            int _iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                            // Encoding.Convert to UTF-8 followed by UTF8.GetString gives the same
                            // text as decoding the bytes with the source encoding, so HTMLBody
                            // ends up as ordinary .NET text.
                            p_oCalendar.HTMLBody = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(_iCodePage > 0 ? System.Text.Encoding.GetEncoding(_iCodePage) : System.Text.Encoding.GetEncoding("iso-8859-1"), System.Text.Encoding.UTF8, (System.Byte[])p_objDataRow[_colProp]));
                            break;
                        case "Importance Level":
                            int _imp = ConvertToInt(p_objDataRow, _colProp);
                            // Only 0, 1 and 2 are accepted. Any other number leaves the Normal
                            // default set in initialize.
                            switch (_imp)
                            {
                                case 2:
                                case 1:
                                case 0:
                                    // The cast keeps the number, so 0, 1 and 2 map to the enum
                                    // members with those values.
                                    p_oCalendar.Importance = (olImportance)_imp;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "Internet Code Page":
                            // The code page is only stored here; the HTML case reads it from the
                            // row itself.
                            p_oCalendar.InternetCodepage = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment Is Online Meeting":
                            p_oCalendar.IsOnlineMeeting = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment Is Recurring":
                            p_oCalendar.IsRecurring = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Modification Date":
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.LastModificationTime = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Appointment Location":
                            p_oCalendar.Location = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment Meeting Status":
                            p_oCalendar.MeetingStatus = (MeetingStatus)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        // Only the class text is replaced. m_objIPMClassType was set to
                        // IPM_CALENDAR at the start of this method, so a row with different class
                        // text still yields a calendar-typed item.
                        case "IPM Class":
                            ((GenericMessageItem)p_oCalendar).IPMClass = p_objDataRow[_colProp].ToString();
                            break;
                        case "Mileage":
                            p_oCalendar.Mileage = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment net meeting auto start":
                            p_oCalendar.NetMeetingAutoStart = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment net meeting document pathname":
                            p_oCalendar.NetMeetingDocPathName = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment net meeting organizer alias":
                            p_oCalendar.NetMeetingOrganizerAlias = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment net meeting server":
                            p_oCalendar.NetMeetingServer = p_objDataRow[_colProp].ToString();
                            break;
                        case "Appointment net meeting type":
                            p_oCalendar.NetMeetingType = (olNetMeetingType)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment net show URL":
                            p_oCalendar.NetShowURL = p_objDataRow[_colProp].ToString();
                            break;
                        case "No Aging":
                            p_oCalendar.NoAging = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "CC Addresses":
                            // The CC list fills both OptionalAttendees and CC with the same text.
                            p_oCalendar.OptionalAttendees = p_objDataRow[_colProp].ToString();
                            p_oCalendar.CC = p_objDataRow[_colProp].ToString();
                            break;
                        case "Global Delivery Report":
                            p_oCalendar.OriginatorDeliveryReportRequested = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Outllok Internal Version":
                            p_oCalendar.OutlookInternalVersion = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Outlook Version":
                            p_oCalendar.OutlookVersion = p_objDataRow[_colProp].ToString();
                            break;
                        case "Read Receipt":
                            p_oCalendar.ReadReceiptRequested = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Outlook Recipient Structure Name":
                            // The recipient structure name goes to ReceivedByName. No case sets
                            // ReceivedByEntryID, ReceivedOnBehalfOfName or
                            // ReceivedOnBehalfOfEntryID, so they stay null.
                            p_oCalendar.ReceivedByName = p_objDataRow[_colProp].ToString();
                            break;
                        case "Date":
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.ReceivedTime = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Reassignment Prohibited":
                            p_oCalendar.RecipientReassignmentProhibited = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment Recurrence":
                            // Recurrence data may come as bytes or as text. Bytes are stored as
                            // dash-free hex, for example { 0x04, 0x30 } becomes "0430". Text is
                            // stored unchanged. Any other type leaves RecurrenceState null.
                            if (p_objDataRow[_colProp].GetType() == typeof(byte[]))
                            {
                                p_oCalendar.RecurrenceState = (byte[])p_objDataRow[_colProp] == null ? "" : BitConverter.ToString((byte[])p_objDataRow[_colProp]).Replace("-", "");
                            }
                            else if(p_objDataRow[_colProp].GetType()==typeof(string) && !string.IsNullOrEmpty((string)p_objDataRow[_colProp]))
                                p_oCalendar.RecurrenceState = (string)p_objDataRow[_colProp];
                            break;
                        case "Reminder Minutes Before Appointment Start":
                            // The number of minutes is stored as given, with no range check.
                            p_oCalendar.ReminderMinutesBeforeStart = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Reminder Alarm":
                            p_oCalendar.ReminderSet = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Reminder Time":
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.ReminderTime = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Sent To Address":
                            // To always takes the full text, even when no organizer is found and
                            // RequiredAttendees stays null.
                            p_oCalendar.To = p_objDataRow[_colProp].ToString();
                            int _index = 0;

                            // This runs only if Recipients was filled by readRecipients before
                            // this method ran. Otherwise only To is set here.
                            if (p_oCalendar.Recipients != null)
                            {
                                _index = 0;
                                while (_index < p_oCalendar.Recipients.Count)
                                {
                                    // The organizer is the first recipient whose flags text parses
                                    // to a number with bit 2 set. Text that does not parse counts
                                    // as 0.
                                    DistListEntry _DistListEntry = (DistListEntry)p_oCalendar.Recipients[_index];
                                    int _iflags = 0;
                                    int.TryParse(_DistListEntry.flags, out _iflags);
                                    // For example, flags text "3" gives 3 & 2 = 2, so that entry
                                    // becomes organizer, while "1" gives 0 and the search goes on;
                                    // once one entry matches, later ones are not examined.
                                    if ((_iflags & 2) == 2)
                                    {
                                        p_oCalendar.Organizer = _DistListEntry.Name;
                                        break;
                                    }
                                    _index++;
                                }
                                // To is split on ';'. Parts equal to the organizer name, compared
                                // with CompareTo, are left out of RequiredAttendees. Each part
                                // except the last is followed by a ';'.
                                string[] _strInternetAddress = p_oCalendar.To.Split(';');
                                // String.Split always returns at least one element, so the Length
                                // test always holds and the Organizer test decides. To "A;B;C"
                                // with organizer "B" gives RequiredAttendees "A;C", while To "A;B"
                                // gives "A;", keeping the separator because A was not the last
                                // part.
                                if (_strInternetAddress.Length > 0 && p_oCalendar.Organizer != null)
                                {
                                    _index = 0;
                                    while (_index < _strInternetAddress.Length)
                                    {
                                        // CompareTo is culture-sensitive and case-sensitive, with
                                        // no trimming, so in "A; B" the part " B" does not equal
                                        // an organizer "B" and stays in the list.
                                        if (_strInternetAddress[_index].CompareTo(p_oCalendar.Organizer) != 0)
                                        {
                                            if (_index + 1 < _strInternetAddress.Length)
                                                p_oCalendar.RequiredAttendees += _strInternetAddress[_index] + ";";
                                            else
                                                p_oCalendar.RequiredAttendees += _strInternetAddress[_index];
                                        }

                                        _index++;
                                    }
                                }
                            }
                            break;
                        case "BCC Addresses":
                            // The BCC list fills both Resources and BCC with the same text.
                            p_oCalendar.Resources = p_objDataRow[_colProp].ToString();
                            p_oCalendar.BCC = p_objDataRow[_colProp].ToString();
                            break;
                        case "Response Requested":
                            p_oCalendar.ResponseRequested = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment response status":
                            // The response status number is cast without a check, like the other
                            // enum columns handled here.
                            p_oCalendar.ResponseStatus = (olResponseStatus)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "RTF Compressed Body":
                            // The decoded RTF comes back through the out parameter and is stored
                            // as RTFBody. The column must hold a byte array, or the cast throws
                            // and is logged.
                            LzfuDecoderVersion2((byte[])p_objDataRow[_colProp], out _strContentId);
                            // RTFBody gets whatever text the out parameter holds after the call;
                            // any return value of the call is not used.
                            p_oCalendar.RTFBody = _strContentId;
                            break;
                        case "Appointment send as ICal":
                            p_oCalendar.SendAsICal = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Second Sender Address":
                            p_oCalendar.SenderEmailAddress = p_objDataRow[_colProp].ToString();
                            break;
                        case "Second Sender Access Method":
                            p_oCalendar.SenderEmailType = p_objDataRow[_colProp].ToString();
                            break;
                        case "Second Sender Structure":
                            // EntryID bytes are stored as upper-case hex with no dashes. The same
                            // applies to "Sender Structure" below.
                            p_oCalendar.SenderEntryID = (byte[])p_objDataRow[_colProp] == null ? "" : BitConverter.ToString((byte[])p_objDataRow[_colProp]).Replace("-", "");
                            break;
                        case "Second Sender Structure Name":
                            p_oCalendar.SenderName = p_objDataRow[_colProp].ToString();
                            break;
                        case "Sensitivity":
                            int _sensivity = ConvertToInt(p_objDataRow, _colProp);
                            // Only 0 to 3 are accepted. Any other number keeps the olNormal
                            // default.
                            switch (_sensivity)
                            {
                                case 3:
                                case 0:
                                case 1:
                                case 2:
                                    p_oCalendar.Sensitivity = (olSensitivity)_sensivity;
                                    break;
                                default:
                                    break;
                            }
                            break;
                        case "Submit date":
                            if (p_objDataRow[_colProp] != DBNull.Value && p_objDataRow[_colProp].ToString() != "")
                                p_oCalendar.SentOn = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Sender Address":
                            // The "Sender ..." columns fill the SentOnBehalfOf fields, while the
                            // "Second Sender ..." columns above fill the Sender fields.
                            p_oCalendar.SentOnBehalfOfEmailAddress = p_objDataRow[_colProp].ToString();
                            break;
                        case "Sender Access Method":
                            p_oCalendar.SentOnBehalfOfEmailType = p_objDataRow[_colProp].ToString();
                            break;
                        case "Sender Structure":
                            p_oCalendar.SentOnBehalfOfEntryID = (byte[])p_objDataRow[_colProp] == null ? "" : BitConverter.ToString((byte[])p_objDataRow[_colProp]).Replace("-", "");
                            break;
                        case "Sender Structure Name":
                            p_oCalendar.SentOnBehalfOfName = p_objDataRow[_colProp].ToString();
                            break;
                        case "Message Size":
                            p_oCalendar.Size = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment Start":
                            // Start is parsed as given. This method sets neither StartUTC nor
                            // StartInStartTimeZone, and End likewise leaves EndUTC and
                            // EndInEndTimeZone at MinValue.
                            p_oCalendar.Start = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Email Subject":
                            // The subject goes through TrimString before it is stored.
                            p_oCalendar.Subject = TrimString(p_objDataRow[_colProp].ToString());
                            break;

                        case "Appointment meeting request was sent":
                            p_oCalendar.MeetingRequestWasSent = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Label For Appointment":
                            // The label number is stored as ApptColor without conversion.
                            p_oCalendar.ApptColor = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Intended busy status":
                            p_oCalendar.IntendedBusyStatus = (olBusyStatus)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment counter proposal duration":
                            p_oCalendar.ApptCounterProposalDuration = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment auxillary flags":
                            p_oCalendar.ApptAuxFlags = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment counter proposal":
                            p_oCalendar.ApptCounterProposal = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;

                        case "Appointment proposal number":
                            p_oCalendar.ApptProposalNum = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment allow new time proposal":
                            p_oCalendar.AllowNewTimeProposal = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                        case "Appointment Recurrence type":
                            // The number replaces the daily default from initialize and is cast
                            // without a check.
                            p_oCalendar.RecurrenceType = (olRecurrenceType)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment Recurrence Description":
                            // RecurrenceString is not reset in initialize and has no other setter
                            // here, and its text plays no part in deciding IsRecurring.
                            p_oCalendar.RecurrenceString = (System.String)p_objDataRow[_colProp].ToString();
                            break;
                        case "Time Zone":
                            p_oCalendar.TimeZone = (System.String)p_objDataRow[_colProp].ToString();
                            break;
                        case "Recurrence Start Time":
                            // ClipStart and ClipEnd are not reset in initialize, so without these
                            // columns they keep whatever value AppointmentItem gives them.
                            p_oCalendar.ClipStart = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Recurrence End Time":
                            // ClipEnd is parsed the same way as ClipStart, with the current
                            // culture's date format.
                            p_oCalendar.ClipEnd = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Appointment ApptUnsendableRecips":
                            p_oCalendar.ApptUnsendableRecips = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment auto start when":
                            // The number is cast to olAutoStartWhen without a check, replacing the
                            // value-0 default.
                            p_oCalendar.AutoStartWhen = (olAutoStartWhen)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Appointment sequence number":
                            p_oCalendar.AppointmentSequenceNumber = ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Common Time Start":
                            // CommonStart and CommonEnd are parsed like the other dates; a value
                            // that fails to parse leaves MinValue.
                            p_oCalendar.CommonStart = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Common Time End":
                            p_oCalendar.CommonEnd = DateTime.Parse(p_objDataRow[_colProp].ToString());
                            break;
                        case "Task Mode":
                            // The number is cast to olTaskMode without a check, replacing the
                            // value-0 default.
                            p_oCalendar.TaskMode = (olTaskMode)ConvertToInt(p_objDataRow, _colProp);
                            break;
                        case "Reply Requested":
                            p_oCalendar.ReplyRequested = p_objDataRow[_colProp].ToString() == "1" ? true : false;
                            break;
                       default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at Fatal level with the column name, message and stack
                    // trace, but processing goes on to the next column.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + _colProp.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(ex.Message);
                    PSTReaderManager.m_objLogFile.Fatal(ex.StackTrace);
                }
            }
            // IsRecurring is decided here, after every column has been copied, and it overrides
            // the "Appointment Is Recurring" column. Any RecurrenceState that is not null, even an
            // empty string, makes the item recurring.
            if (p_oCalendar != null && p_oCalendar.RecurrenceState != null)
                p_oCalendar.IsRecurring = true;
            else
                p_oCalendar.IsRecurring = false;

            // Returns true whenever the row was not null, even if every column failed or none
            // matched a case, so the result tells the caller only whether a row was present.
            return true;
        }
    }
}
