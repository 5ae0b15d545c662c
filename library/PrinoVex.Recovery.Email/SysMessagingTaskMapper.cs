/*
 * Builds a task item from one row of a data table of named columns, for the messaging item layer.
 * The constructor makes a new TaskItem and stores it in the mapper parameters. It resets every
 * listed property to an empty default, then copies each non-empty column of the row into the
 * matching property, then runs the shared recurrence step and reads attachments in that order.
 * Column values are converted one column at a time. A column that fails to convert is logged and
 * skipped, so the item keeps its default for that property and the rest of the row is still read.
 */
using System;
using System.Data;
using System.Text;

using log4net;
using System.Runtime.CompilerServices;
using TORTEZA.SysMessagingItems;
namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Marked serializable so mapper instances can go through .NET serialization along with the
    /// base SysMessagingMapper.
    /// </summary>
    [Serializable]
    public class SysMessagingTaskMapper : SysMessagingMapper
    {
        /// <summary>
        /// Initialize new obj of type SysMessagingTaskMapper
        /// </summary>
        /// <param name="p_oSysParams"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SysMessagingTaskMapper(SysItemMapperParams p_oSysParams)
        {
            // The helper is made here only for the recurrence step further down.
            TORTEZA.SysReader2Helper.SysReader2CommanMethods objCmnComm = new TORTEZA.SysReader2Helper.SysReader2CommanMethods();
            // The new item is written back into p_oSysParams, so the caller gets the finished task
            // through the same parameter object it passed in, not through this mapper.
            p_oSysParams.m_objTask = new TORTEZA.SysMessagingItems.TaskItem();
            // Defaults must be set before reading the row: readTaskProperties skips empty and
            // DBNull cells, so any property without a value in the row keeps the value set here.
            initialize(p_oSysParams.m_objTask);
            // The bool result is not checked. With a null row the task keeps only its defaults and
            // the later steps still run.
            this.readTaskProperties(p_oSysParams.m_objTask, p_oSysParams.m_objDataRow);
            // Runs after the row is read, so it sees RecurrenceState and IsRecurring as
            // readTaskProperties left them.
            objCmnComm.setRecuurence(p_oSysParams.m_objTask);
            // Attachments are read last, from p_oSysParams.m_Attachments, onto the same task
            // object.
            this.readAttachments(p_oSysParams.m_objTask, p_oSysParams.m_Attachments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void initialize(TORTEZA.SysMessagingItems.TaskItem p_oTask)
        {
            p_oTask._Reserved4 = 0;
            p_oTask._Reserved5 = 0;
            p_oTask.ActualWork = 0;
            p_oTask.AlternateRecipientAllowed = false;
            p_oTask.AutoForwarded = false;
            p_oTask.BCC = null;
            p_oTask.BillingInformation = null;
            p_oTask.Body = null;
            p_oTask.BodyFormat = 0;
            p_oTask.CardData = null;
            p_oTask.Categories = null;
            p_oTask.CC = null;
            p_oTask.Companies = null;
            p_oTask.Complete = false;
            p_oTask.ContactNames = null;
            p_oTask.ConversationIndex = null;
            p_oTask.ConversationTopic = null;
            p_oTask.CreationTime = DateTime.MinValue;
            p_oTask.DateCompleted = DateTime.MinValue;
            p_oTask.DeferredDeliveryTime = DateTime.MinValue;
            p_oTask.DelegationState = 0;
            p_oTask.Delegator = null;
            p_oTask.DeleteAfterSubmit = false;
            p_oTask.DownloadPictures = false;
            p_oTask.DueDate = DateTime.MinValue;
            p_oTask.EntryID = null;
            p_oTask.ExpiryTime = DateTime.MinValue;
            // Flags starts at 1 rather than 0. Under the bit rules in readTaskProperties, bit 0x1
            // means the item is read.
            p_oTask.Flags = 1;
            p_oTask.FlagDueBy = DateTime.MinValue;
            p_oTask.FlagIcon = 0;
            p_oTask.FlagRequest = null;
            p_oTask.FlagStatus = 0;
            p_oTask.HidePaperClip = false;
            p_oTask.HTMLBody = null;
            // Importance starts at 1. readTaskProperties only replaces it with 0, 1 or 2, so any
            // other stored value leaves 1 in place.
            p_oTask.Importance = 1;
            // Both the class string and the class type are set to the task kind. A row with an
            // "IPM Class" column can later replace the string but not the type.
            p_oTask.IPMClass = "IPM.Task";
            p_oTask.m_objIPMClassType = TORTEZA.SysMessagingItems.IPMClassType.Task;
            p_oTask.InternetCodepage = 0;
            p_oTask.IsRecurring = false;
            p_oTask.LastModificationTime = DateTime.MinValue;
            p_oTask.Mileage = null;
            p_oTask.Modified = false;
            p_oTask.NoAging = false;
            p_oTask.Ordinal = 0;
            p_oTask.OriginatorDeliveryReportRequested = false;
            p_oTask.OutlookInternalVersion = 0;
            p_oTask.OutlookVersion = null;
            p_oTask.Owner = null;
            p_oTask.Ownership = 0;
            p_oTask.PercentComplete = 0;
            p_oTask.ReadReceiptRequested = false;
            p_oTask.ReceivedByEntryID = null;
            p_oTask.ReceivedByName = null;
            p_oTask.ReceivedOnBehalfOfEntryID = null;
            p_oTask.ReceivedOnBehalfOfName = null;
            p_oTask.ReceivedTime = DateTime.MinValue;
            p_oTask.RecipientReassignmentProhibited = false;
            p_oTask.ReminderOverrideDefault = false;
            p_oTask.ReminderPlaySound = false;
            p_oTask.ReminderSet = false;
            p_oTask.ReminderSoundFile = null;
            p_oTask.ReminderTime = DateTime.MinValue;
            p_oTask.ReplyRecipientNames = null;
            p_oTask.Role = null;
            p_oTask.RTFBody = null;
            p_oTask.SchedulePlusPriority = null;
            p_oTask.SenderEmailAddress = null;
            p_oTask.SenderEmailType = null;
            p_oTask.SenderEntryID = null;
            p_oTask.SenderName = null;
            p_oTask.Sensitivity = 0;
            p_oTask.SentOn = DateTime.MinValue;
            p_oTask.SentOnBehalfOfEmailAddress = null;
            p_oTask.SentOnBehalfOfEmailType = null;
            p_oTask.SentOnBehalfOfEntryID = null;
            p_oTask.SentOnBehalfOfName = null;
            p_oTask.Size = 0;
            p_oTask.StartDate = DateTime.MinValue;
            // NotStarted is also what a row without a usable "Task Status" value ends with.
            p_oTask.Status = TORTEZA.SysMessagingItems.Status.NotStarted;
            p_oTask.StatusOnCompletionRecipients = null;
            p_oTask.StatusUpdateRecipients = null;
            p_oTask.Subject = null;
            p_oTask.Submitted = false;
            p_oTask.TeamTask = false;
            p_oTask.To = null;
            p_oTask.TotalWork = 0;
            p_oTask.UnRead = false;
            p_oTask.VotingOptions = null;
            p_oTask.VotingResponse = null;
            p_oTask.ReminderMinutesBeforeStart = 0;
            p_oTask.Private = false;
            p_oTask.CommonStart = DateTime.MinValue;
            p_oTask.CommonEnd = DateTime.MinValue;
            p_oTask.TaskMode = 0;
            p_oTask.TaskState = 0;
            p_oTask.TaskUpdates = false;
            p_oTask.TaskSOC = false;
            p_oTask.TaskNoCompute = false;
            p_oTask.TaskFFixOffline = false;
            p_oTask.ChangeCount = 0;
            p_oTask.Priority = 0;
            p_oTask.TaskFCreator = false;
            // Recurrence is cleared here. It is the recurrence step run after the row is read that
            // deals with it afterwards.
            p_oTask.Recurrence = null;
            p_oTask.TaskHistory = 0;
            p_oTask.TaskDeadOccur = false;
            p_oTask.TaskResetReminder = false;
            p_oTask.TaskAccepted = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool readTaskProperties(TORTEZA.SysMessagingItems.TaskItem p_oTask, DataRow p_objDataRow)
        {
            string s = string.Empty;
            string s1 = string.Empty;
            if (p_objDataRow == null)
                return false;
            // Set again here so the class type is the task kind even if the item did not come
            // through initialize.
            p_oTask.m_objIPMClassType = IPMClassType.Task;
            foreach (DataColumn dc in p_objDataRow.Table.Columns)
            {
                // The try wraps one column at a time. A bad cast or parse in one cell stops only
                // that column, and the loop goes on to the next.
                try
                {
                    // Cells holding DBNull or text that is empty are skipped, so the default from
                    // initialize stays. This check also keeps the cases below from seeing DBNull.
                    if (p_objDataRow[dc] == DBNull.Value || string.IsNullOrEmpty(p_objDataRow[dc].ToString()))
                        continue;

                    switch (dc.ColumnName)
                    {
                        case "IsDeleted":
                            // A direct cast: the cell must hold a real bool. Any other type
                            // throws, is logged, and IsDeleted stays as it was.
                            p_oTask.IsDeleted = (bool)p_objDataRow[dc];
                            break;
                        case "Task Actual work":
                            p_oTask.ActualWork = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "PrAlternate Recipient Allowed":
                            // As in every flag-like column below, only the exact text "1" gives
                            // true. Any other text, including "True" from a bool cell, gives
                            // false.
                            p_oTask.AlternateRecipientAllowed = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "BCC Addresses":
                            p_oTask.BCC = p_objDataRow[dc].ToString();
                            break;
                        case "Billing Information":
                            p_oTask.BillingInformation = p_objDataRow[dc].ToString();
                            break;
                        case "Plain Text Email Body":
                            p_oTask.Body = p_objDataRow[dc].ToString();
                            break;
                        case "Body Format":
                            p_oTask.BodyFormat = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Keywords":
                            p_oTask.Categories = p_objDataRow[dc].ToString();
                            break;
                        case "CC Addresses":
                            p_oTask.CC = p_objDataRow[dc].ToString();
                            break;
                        case "Task Companies":
                            p_oTask.Companies = p_objDataRow[dc].ToString();
                            break;
                        case "Task Complete":
                            p_oTask.Complete = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Contacts":
                            p_oTask.Contacts = p_objDataRow[dc].ToString();
                            break;
                        case "Conversation Index":
                            p_oTask.ConversationIndex = p_objDataRow[dc].ToString();
                            break;
                        case "Conversation Topic":
                            p_oTask.ConversationTopic = p_objDataRow[dc].ToString();
                            break;
                        // DateTime.Parse uses the current culture. Text in another layout throws,
                        // is logged, and the date stays at DateTime.MinValue.
                        case "Creation Date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.CreationTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Task Date Completed":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.DateCompleted = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Task Delegation State":
                            p_oTask.DelegationState = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task Delegator":
                            p_oTask.Delegator = p_objDataRow[dc].ToString();
                            break;
                        case "Task Due Date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.DueDate = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        // The appointment reminder column is stored in FlagDueBy on the task.
                        case "Appointment Reminder Time":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.FlagDueBy = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;

                        case "PR_FLAG_ICON":
                            p_oTask.FlagIcon = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "FollowUp":
                            p_oTask.FlagRequest = p_objDataRow[dc].ToString();
                            break;
                        // Two bits of the stored flags set two item states, each inverted. Bit 0x1
                        // set gives UnRead false, and bit 0x8 set gives Sent false. For example,
                        // flags 9 (0x1|0x8) gives UnRead false and Sent false, while flags 0 gives
                        // both true. The full value is also kept in Flags.
                        case "Flags":
                            Int32 flags = this.ConvertToInt(p_objDataRow, dc);
                            Int32 flagMod = 0;
                            if ((flags & 0x1) == 0x1)
                            {
                                flagMod |= 0x1;
                            }
                            p_oTask.UnRead = ((flags & 0x1) == 0x1) ? false : true;
                            if ((flags & 0x8) == 0x8)
                            {
                                flagMod |= 0x8;
                            }
                            p_oTask.Sent = ((flags & 0x8) == 0x8) ? false : true;
                            p_oTask.Flags = flags;
                            break;
                        case "Hide Attachments":
                            p_oTask.HidePaperClip = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        // The "Internet Code Page" column is read directly here, so this works
                        // whatever order the two columns have in the table. A code page unknown to
                        // the platform makes GetEncoding throw, which is logged and leaves
                        // HTMLBody null. A cell that is not a byte array fails the cast the same
                        // way.
                        case "HTML Email Body":
                            // The column must hold a byte array; its bytes are read with the row's
                            // "Internet Code Page", or as ISO-8859-1 when there is none, and turned
                            // into a UTF-8 string.
                            int iCodePage = p_objDataRow.Table.Columns.Contains("Internet Code Page") ? this.ConvertToInt(p_objDataRow, p_objDataRow.Table.Columns["Internet Code Page"]) : 0;
                            p_oTask.HTMLBody = System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Convert(iCodePage > 0 ? System.Text.Encoding.GetEncoding(iCodePage) : System.Text.Encoding.GetEncoding("iso-8859-1"),
                    System.Text.Encoding.UTF8, (byte[])p_objDataRow[dc]));
                            break;
                        case "Importance Level":
                            // Only 0, 1 and 2 are taken. Any other number, such as 5, leaves
                            // Importance at its prior value, which is 1 after initialize.
                            Int32 importance = this.ConvertToInt(p_objDataRow, dc);
                            switch (importance)
                            {
                                case 2:
                                case 1:
                                case 0:
                                    p_oTask.Importance = importance;
                                    break;
                            }
                            break;
                        case "Internet Code Page":
                            p_oTask.InternetCodepage = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Appointment Is Recurring":
                            // This value does not last: the step after the loop sets IsRecurring
                            // again from RecurrenceState.
                            p_oTask.IsRecurring = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Modification Date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.LastModificationTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "IPM Class":
                            p_oTask.IPMClass = p_objDataRow[dc].ToString();
                            break;
                        case "Mileage":
                            p_oTask.Mileage = p_objDataRow[dc].ToString();
                            break;
                        case "No Aging":
                            p_oTask.NoAging = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task Ordinal":
                            p_oTask.Ordinal = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Global Delivery Report":
                            p_oTask.OriginatorDeliveryReportRequested = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Outllok Internal Version":
                            p_oTask.OutlookInternalVersion = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Outlook Version":
                            p_oTask.OutlookVersion = p_objDataRow[dc].ToString();
                            break;
                        case "Task Owner":
                            p_oTask.Owner = p_objDataRow[dc].ToString();
                            break;
                        case "Task Ownership":
                            p_oTask.Ownership = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task Percent Complete":
                            // The stored value is a fraction scaled to a whole percent and
                            // truncated. For example, "0.75" becomes 75 and "0.5" becomes 50.
                            // float.Parse uses the current culture's decimal separator, so text
                            // written with another separator throws and is logged, and
                            // PercentComplete stays 0.
                            float fPer = float.Parse(p_objDataRow[dc].ToString());
                            p_oTask.PercentComplete = (int)(fPer * 100);
                            break;
                        case "Read Receipt":
                            p_oTask.ReadReceiptRequested = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.ReceivedTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Reassignment Prohibited":
                            p_oTask.RecipientReassignmentProhibited = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Reminder Alarm":
                            p_oTask.ReminderSet = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Reminder Time":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.ReminderTime = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Task Role":
                            p_oTask.Role = p_objDataRow[dc].ToString();
                            break;
                        case "RTF Compressed Body":

                            // The compressed RTF bytes go through the inherited decoder, and its
                            // out string becomes RTFBody. A cell that is not a byte array fails
                            // the cast and is logged.
                            this.LzfuDecoderVersion2((byte[])p_objDataRow[dc], out s1);
                            p_oTask.RTFBody = s1;
                            break;
                        case "Second Sender Address":
                            p_oTask.SenderEmailAddress = p_objDataRow[dc].ToString();
                            break;
                        case "Second Sender Access Method":
                            p_oTask.SenderEmailType = p_objDataRow[dc].ToString();
                            break;
                        case "Second Sender Structure":
                            // Entry identifiers are stored as hex text without separators.
                            // BitConverter writes uppercase pairs joined by dashes, so bytes
                            // {0x0A, 0xFF} give "0A-FF", then "0AFF". The same form is used for
                            // the other structure columns and for the recurrence blob.
                            p_oTask.SenderEntryID = ((((byte[])p_objDataRow[dc]) == null) ? "" :
                        BitConverter.ToString((byte[])p_objDataRow[dc]).Replace("-", ""));
                            break;
                        case "Second Sender Structure Name":
                            p_oTask.SenderName = p_objDataRow[dc].ToString();
                            break;
                        case "Sensitivity":
                            // Only 0 to 3 are taken. Other numbers leave Sensitivity at 0 from
                            // initialize.
                            Int32 sensitivity = this.ConvertToInt(p_objDataRow, dc);
                            switch (sensitivity)
                            {
                                case 3:
                                case 0:
                                case 1:
                                case 2:
                                    p_oTask.Sensitivity = sensitivity;
                                    break;
                            }
                            break;
                        case "Submit date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.SentOn = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Sender Address":
                            p_oTask.SentOnBehalfOfEmailAddress = p_objDataRow[dc].ToString();
                            break;
                        case "Sender Access Method":
                            p_oTask.SentOnBehalfOfEmailType = p_objDataRow[dc].ToString();
                            break;
                        case "Sender Structure":
                            p_oTask.SentOnBehalfOfEntryID = ((((byte[])p_objDataRow[dc]) == null) ? "" :
                        BitConverter.ToString((byte[])p_objDataRow[dc]).Replace("-", ""));
                            break;
                        case "Sender Structure Name":
                            p_oTask.SentOnBehalfOfName = p_objDataRow[dc].ToString();
                            break;
                        case "Message Size":
                            p_oTask.Size = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task Start Date":
                            if (p_objDataRow[dc] != DBNull.Value)
                                if ((p_objDataRow[dc].ToString() != ""))
                                    p_oTask.StartDate = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Task Status":
                            // Numbers 0 to 4 map in order to NotStarted, Inprogress, Complete,
                            // WaitingonotherPerson and Deferred. Any other number, such as 7,
                            // leaves the status as it was.
                            Int32 status = this.ConvertToInt(p_objDataRow, dc);
                            switch (status)
                            {
                                case 2:
                                case 4:
                                case 1:
                                case 0:
                                case 3:
                                    // This inner try only wraps enum assignments for values
                                    // already limited to 0 to 4. Any exception it swallows is not
                                    // logged, unlike the outer handler.
                                    try
                                    {
                                        switch (status)
                                        {
                                            case 0: p_oTask.Status = TORTEZA.SysMessagingItems.Status.NotStarted; break;
                                            case 1: p_oTask.Status = TORTEZA.SysMessagingItems.Status.Inprogress; break;
                                            case 2: p_oTask.Status = TORTEZA.SysMessagingItems.Status.Complete; break;
                                            case 3: p_oTask.Status = TORTEZA.SysMessagingItems.Status.WaitingonotherPerson; break;
                                            case 4: p_oTask.Status = TORTEZA.SysMessagingItems.Status.Deferred; break;
                                        }
                                    }
                                    catch (Exception) { }
                                    break;
                            }
                            break;
                        case "Email Subject":
                            // The subject goes through the inherited TrimString before it is
                            // stored.
                            p_oTask.Subject = this.TrimString(p_objDataRow[dc].ToString());
                            break;
                        case "Task TeamTask":
                            p_oTask.TeamTask = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Sent To Address":
                            p_oTask.To = p_objDataRow[dc].ToString();
                            break;
                        case "Task Total Work":
                            p_oTask.TotalWork = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Reminder Minutes Before Appointment Start":
                            p_oTask.ReminderMinutesBeforeStart = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Private flag":
                            p_oTask.Private = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Common Time Start":
                            // These two dates have no extra checks, but the empty-cell skip at the
                            // top of the loop still covers them. Parse failures are logged like
                            // the others.
                            p_oTask.CommonStart = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Common Time End":
                            p_oTask.CommonEnd = DateTime.Parse(p_objDataRow[dc].ToString());
                            break;
                        case "Task Mode":
                            p_oTask.TaskMode = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task TaskState":
                            p_oTask.TaskState = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task TaskUpdates":
                            p_oTask.TaskUpdates = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task TaskSOC":
                            p_oTask.TaskSOC = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task TaskNoCompute":
                            p_oTask.TaskNoCompute = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task TaskFFixOffline":
                            p_oTask.TaskFFixOffline = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task ChangeCount":
                            p_oTask.ChangeCount = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Priority":
                            // Only -1, 0 and 1 are kept as they are. Anything else becomes 0; for
                            // example, 2 becomes 0.
                            switch (this.ConvertToInt(p_objDataRow, dc))
                            {
                                case -1: p_oTask.Priority = -1; break;
                                case 0: p_oTask.Priority = 0; break;
                                case 1: p_oTask.Priority = 1; break;
                                default: p_oTask.Priority = 0; break;
                            }
                            break;
                        case "Task Accepted":
                            p_oTask.TaskAccepted = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task Reset Reminder":
                            p_oTask.TaskResetReminder = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task Dead Occur":
                            p_oTask.TaskDeadOccur = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                        case "Task History":
                            p_oTask.TaskHistory = this.ConvertToInt(p_objDataRow, dc);
                            break;
                        case "Task Recurrence":
                            // RecurrenceState is only assigned here, and only for a non-empty
                            // cell. That decides IsRecurring after the loop.
                            p_oTask.RecurrenceState = (((byte[])p_objDataRow[dc]) == null) ? "" :
                                    BitConverter.ToString((byte[])p_objDataRow[dc]).Replace("-", "");
                            break;
                        case "Task FCreator":
                            p_oTask.TaskFCreator = ((p_objDataRow[dc].ToString() == "1") ? true : false);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Three fatal entries are written per failed column: the column name, the
                    // message and the stack trace. The loop then goes on with the next column.
                    PSTReaderManager.m_objLogFile.Fatal("Error for column : " + dc.ColumnName);
                    PSTReaderManager.m_objLogFile.Fatal(e.Message);
                    PSTReaderManager.m_objLogFile.Fatal(e.StackTrace);
                }
            }
            // Runs after all columns are read, so it overrides any "Appointment Is Recurring"
            // value. The task counts as recurring exactly when RecurrenceState is not null, which
            // for a new item means a "Task Recurrence" cell was read, unless TaskItem starts that
            // property with a value of its own.
            if (p_oTask != null && null != p_oTask.RecurrenceState)
                p_oTask.IsRecurring = true;
            else
                p_oTask.IsRecurring = false;
            // Reached after any number of per-column failures. The only false result is the
            // null-row return at the top.
            return true;
        }


    }
}
